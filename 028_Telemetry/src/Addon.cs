/*
 * Wraps a native add-on record: the public constructor creates the native object through the
 * interop layer and takes ownership of it, and each getter reads one field back across the
 * boundary. Strings come back as native UTF-16 buffers that are copied and then freed, optional
 * values come back as new owned wrappers, and the timestamp comes back as milliseconds. Dispose,
 * called directly or by the finalizer, deletes the native object once and then zeroes the handle,
 * so getter calls made after that pass a zero handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Telemetry {

public class Addon : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// When true, Dispose deletes the native object; the flag is cleared before the delete, so a
  /// second Dispose or the finalizer cannot delete it again.
  /// </summary>
  protected bool swigCMemOwn;

  internal Addon(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Addon obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~Addon() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_Addon(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public Addon(string trackingId, uint addonVersion, AddonRecordType recordType, DeterminationType determination, Common.optionalString reason) : this(TelemetryDotNetSharedPINVOKE.new_Addon(trackingId, addonVersion, (int)recordType, (int)determination, Common.optionalString.getCPtr(reason)), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public string trackingId() {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.Addon_trackingId(swigCPtr);
    string ret = Marshal.PtrToStringUni(cPtr);
    HandleRef pCNativeMemory = new HandleRef(null, cPtr);
    Common.CommonDotNet.DeleteArrayMemory(pCNativeMemory);
    return ret;
  }

  public uint addonVersion() {
    uint ret = TelemetryDotNetSharedPINVOKE.Addon_addonVersion(swigCPtr);
    return ret;
  }

  public AddonRecordType recordType() {
    AddonRecordType ret = (AddonRecordType)TelemetryDotNetSharedPINVOKE.Addon_recordType(swigCPtr);
    return ret;
  }

  public DeterminationType determination() {
    DeterminationType ret = (DeterminationType)TelemetryDotNetSharedPINVOKE.Addon_determination(swigCPtr);
    return ret;
  }

  public Common.optionalString reason() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Addon_reason(swigCPtr), true);
    return ret;
  }

  public TimeSpan utcTimestamp() {
    TimeSpan ret = TimeSpan.FromMilliseconds(TelemetryDotNetSharedPINVOKE.Addon_utcTimestamp(swigCPtr));
    return ret;
  }

}

}
