/*
 * Wraps a native record of an action taken on an add-on, built from a tracking id, a version, an
 * action name and optional details and metadata. Construction creates and owns the native object,
 * then rethrows any exception the native side left pending; getters copy each field out, and
 * Dispose releases the native object under a lock.
 */
using System;
using System.Runtime.InteropServices;

namespace Telemetry {

public class AddonAction : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal AddonAction(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(AddonAction obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~AddonAction() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_AddonAction(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Passing null for details or metadata sends a zero handle, since getCPtr maps null to
  /// IntPtr.Zero. The version here is a ulong, unlike the uint used by Addon.
  /// </summary>
  public AddonAction(string trackingId, ulong addonVersionr, string action, Common.optionalString details, Common.optionalMapStringString metadata) : this(TelemetryDotNetSharedPINVOKE.new_AddonAction(trackingId, addonVersionr, action, Common.optionalString.getCPtr(details), Common.optionalMapStringString.getCPtr(metadata)), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public string trackingId() {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.AddonAction_trackingId(swigCPtr);
    // The native buffer is copied into a managed string before DeleteArrayMemory frees it, so the
    // returned string stays valid afterwards.
    string ret = Marshal.PtrToStringUni(cPtr);
    HandleRef pCNativeMemory = new HandleRef(null, cPtr);
    Common.CommonDotNet.DeleteArrayMemory(pCNativeMemory);
    return ret;
  }

  public ulong addonVersion() {
    ulong ret = TelemetryDotNetSharedPINVOKE.AddonAction_addonVersion(swigCPtr);
    return ret;
  }

  public string action() {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.AddonAction_action(swigCPtr);
    string ret = Marshal.PtrToStringUni(cPtr);
    HandleRef pCNativeMemory = new HandleRef(null, cPtr);
    Common.CommonDotNet.DeleteArrayMemory(pCNativeMemory);
    return ret;
  }

  public Common.optionalString details() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.AddonAction_details(swigCPtr), true);
    return ret;
  }

  public TimeSpan utcTimestamp() {
    TimeSpan ret = TimeSpan.FromMilliseconds(TelemetryDotNetSharedPINVOKE.AddonAction_utcTimestamp(swigCPtr));
    return ret;
  }

  public Common.optionalMapStringString metadata() {
    // Each call returns a new owning wrapper; the caller should Dispose it to release the native
    // object it holds rather than waiting for the finalizer.
    Common.optionalMapStringString ret = new Common.optionalMapStringString(TelemetryDotNetSharedPINVOKE.AddonAction_metadata(swigCPtr), true);
    return ret;
  }

}

}
