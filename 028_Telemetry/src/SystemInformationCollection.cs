/*
 * Wraps a native object built from an optional tracking id, an optional version and a vector of
 * file archives, and reads values back through TelemetryDotNetSharedPINVOKE. The public
 * constructor creates and owns the native object. Dispose, also run by the finalizer, deletes it
 * once when owned and then zeroes the handle. Only the constructor checks for pending native
 * exceptions; the getters do not.
 */
namespace Telemetry {
using global::System;
using global::System.Runtime.InteropServices;

public class SystemInformationCollection : global::System.IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// Protected, so subclasses can read or change whether Dispose deletes the native object.
  /// </summary>
  protected bool swigCMemOwn;

  internal SystemInformationCollection(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SystemInformationCollection obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~SystemInformationCollection() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_SystemInformationCollection(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// The three arguments are passed as native pointers, and a null argument becomes a zero pointer
  /// through getCPtr; a pending native error is thrown after the owning wrapper is built.
  /// </summary>
  public SystemInformationCollection(Common.optionalString addonTrackingId, Common.optionalUint32 addonVersion, VectorFileArchive fileArchives) : this(TelemetryDotNetSharedPINVOKE.new_SystemInformationCollection(Common.optionalString.getCPtr(addonTrackingId), Common.optionalUint32.getCPtr(addonVersion), VectorFileArchive.getCPtr(fileArchives)), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public TimeSpan utcTimestamp() {
    // The native value is read as milliseconds and cast to double, so a value of 1500 becomes a
    // span of 1.5 seconds; it is returned as a TimeSpan without any date conversion.
    TimeSpan ret = TimeSpan.FromMilliseconds((double)TelemetryDotNetSharedPINVOKE.SystemInformationCollection_utcTimestamp(swigCPtr));
    return ret;
  }

  public Common.optionalString addonTrackingId() {
    // Each getter wraps its native result with ownership, so disposing the returned object frees
    // that result.
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.SystemInformationCollection_addonTrackingId(swigCPtr), true);
    return ret;
  }

  public Common.optionalUint32 addonVersion() {
    Common.optionalUint32 ret = new Common.optionalUint32(TelemetryDotNetSharedPINVOKE.SystemInformationCollection_addonVersion(swigCPtr), true);
    return ret;
  }

  public VectorFileArchive fileArchives() {
    VectorFileArchive ret = new VectorFileArchive(TelemetryDotNetSharedPINVOKE.SystemInformationCollection_fileArchives(swigCPtr), true);
    return ret;
  }

}

}
