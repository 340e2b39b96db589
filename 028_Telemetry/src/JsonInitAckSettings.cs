/*
 * Builds a native record of Init acknowledgement settings from a log level and optional values,
 * and deletes it on Dispose or finalization when this wrapper owns it.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

using Common;

/// <summary>
/// The settings an Init message was acknowledged with, as a telemetry record.
/// </summary>
public class JsonInitAckSettings : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal JsonInitAckSettings(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(JsonInitAckSettings obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~JsonInitAckSettings() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_JsonInitAckSettings(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// The Context level is passed as its int value and each optional as its native handle. A null
  /// optional becomes a zero handle, and this wrapper owns the new record.
  /// </summary>
  public JsonInitAckSettings(Context osLogLevel, optionalString osLogBackDays, optionalString proxyType, optionalBool encrypted, optionalBool sendTopSecretDataToCache, optionalBool backupAll, optionalBool restoreAll, optionalBool serviceTagCheck, optionalString scanPath) : this(TelemetryDotNetSharedPINVOKE.new_JsonInitAckSettings((int)osLogLevel, optionalString.getCPtr(osLogBackDays), optionalString.getCPtr(proxyType), optionalBool.getCPtr(encrypted), optionalBool.getCPtr(sendTopSecretDataToCache), optionalBool.getCPtr(backupAll), optionalBool.getCPtr(restoreAll), optionalBool.getCPtr(serviceTagCheck), optionalString.getCPtr(scanPath)), true) {
    // A pending native exception from construction is rethrown here, after the wrapper already
    // holds the pointer.
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
