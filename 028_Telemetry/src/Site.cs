/*
 * Wraps a native site description made of six optional strings: site id, company, address, repair
 * activity, its detail and dongle status. The constructor hands them to the native side. Each
 * accessor wraps the returned native value in a new owning object, and Dispose or the finalizer
 * frees the site's own native record once.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

public class Site : global::System.IDisposable {
  internal HandleRef swigCPtr;
  /// <summary>
  /// While true, Dispose deletes the native record. It is cleared before the delete.
  /// </summary>
  protected bool swigCMemOwn;

  internal Site(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Site obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~Site() {
    // The finalizer routes into Dispose so an undisposed site still releases native memory.
    Dispose();
  }

  public virtual void Dispose() {
    // Serializes disposal with the finalizer and other threads, so a repeated call never frees the
    // same pointer twice.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_Site(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// The six optional strings travel as native handles. The resulting record is owned by this
  /// wrapper, and a pending native error throws from the constructor.
  /// </summary>
  public Site(Common.optionalString siteId, Common.optionalString company, Common.optionalString address, Common.optionalString repairActivity, Common.optionalString repairActivityDetail, Common.optionalString dongleStatus) : this(TelemetryDotNetSharedPINVOKE.new_Site(Common.optionalString.getCPtr(siteId), Common.optionalString.getCPtr(company), Common.optionalString.getCPtr(address), Common.optionalString.getCPtr(repairActivity), Common.optionalString.getCPtr(repairActivityDetail), Common.optionalString.getCPtr(dongleStatus)), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public Common.optionalString siteId() {
    // Every call yields a fresh wrapper that owns its native value, so repeated reads each add
    // native allocations until disposed.
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Site_siteId(swigCPtr), true);
    return ret;
  }

  public Common.optionalString company() {
    // Same owning-wrapper pattern as siteId().
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Site_company(swigCPtr), true);
    return ret;
  }

  public Common.optionalString address() {
    // Owning wrapper over the native address value, created anew on each call.
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Site_address(swigCPtr), true);
    return ret;
  }

  public Common.optionalString repairActivity() {
    // Owning wrapper over the native repair activity value, created anew on each call.
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Site_repairActivity(swigCPtr), true);
    return ret;
  }

  public Common.optionalString repairActivityDetail() {
    // Owning wrapper over the native repair activity detail value.
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Site_repairActivityDetail(swigCPtr), true);
    return ret;
  }

  public Common.optionalString dongleStatus() {
    // Owning wrapper over the native dongle status value, created anew on each call.
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Site_dongleStatus(swigCPtr), true);
    return ret;
  }

}

}
