/*
 * Wraps a native record of two optional strings, a release version and a build number. Both are
 * set once by the constructor and read back through accessors that each return a new owning
 * optionalString. Dispose deletes the native object only when swigCMemOwn is set, and the
 * finalizer routes through the same method.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

using Common;

public class Windows : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Windows(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Windows obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~Windows() {
    Dispose();
  }

  /// <summary>
  /// Locking, and clearing swigCMemOwn before the delete, keep a repeated or concurrent Dispose
  /// from deleting twice.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_Windows(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Any error raised in the native constructor is rethrown, so the caller never receives the
  /// instance.
  /// </summary>
  public Windows(optionalString releaseVersion, optionalString buildNumber) : this(TelemetryDotNetSharedPINVOKE.new_Windows(optionalString.getCPtr(releaseVersion), optionalString.getCPtr(buildNumber)), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public optionalString releaseVersion() {
    optionalString ret = new optionalString(TelemetryDotNetSharedPINVOKE.Windows_releaseVersion(swigCPtr), true);
    return ret;
  }

  public optionalString buildNumber() {
    optionalString ret = new optionalString(TelemetryDotNetSharedPINVOKE.Windows_buildNumber(swigCPtr), true);
    return ret;
  }
}

}
