/*
 * Wraps a native record of three optional strings, smbiosT208SysId, ppid and saaVersion. The
 * constructor creates and owns it, and it is read back through getters that each return a new
 * owning optionalString wrapper.
 */
using System;
using System.Runtime.InteropServices;

namespace Telemetry {

public class Torritix : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Torritix(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Torritix obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~Torritix() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      // A zero handle means Dispose already ran, so repeated calls do nothing beyond suppressing
      // finalization.
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_Torritix(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Each argument may be null and is then sent as a zero handle; the pending-exception check turns
  /// a native construction error into a managed exception.
  /// </summary>
  public Torritix(Common.optionalString smbiosT208SysId, Common.optionalString ppid, Common.optionalString saaVersion) : this(TelemetryDotNetSharedPINVOKE.new_Torritix(Common.optionalString.getCPtr(smbiosT208SysId), Common.optionalString.getCPtr(ppid), Common.optionalString.getCPtr(saaVersion)), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public Common.optionalString smbiosT208SysId() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Torritix_smbiosT208SysId(swigCPtr), true);
    return ret;
  }

  public Common.optionalString ppid() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Torritix_ppid(swigCPtr), true);
    return ret;
  }

  public Common.optionalString saaVersion() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Torritix_saaVersion(swigCPtr), true);
    return ret;
  }

}

}
