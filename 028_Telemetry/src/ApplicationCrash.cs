/*
 * Wraps a native crash record made of a timestamp and seven optional strings describing the
 * crashing application, module, exception code, fault offset and uid. The constructor converts the
 * timestamp to whole milliseconds and hands each optional string to native code by handle. It then
 * takes ownership of the new native object and throws any exception the native side left pending.
 * Each getter returns a fresh owning optionalString wrapper, so callers should dispose them, and
 * Dispose on the crash itself deletes the native object at most once under a lock.
 */
using System;
using System.Runtime.InteropServices;

namespace Telemetry {

public class ApplicationCrash : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ApplicationCrash(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ApplicationCrash obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ApplicationCrash() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_ApplicationCrash(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Every optional parameter may be null, which getCPtr turns into a zero handle. The timestamp
  /// cast to ulong drops fractional milliseconds, so 10.9 ms is stored as 10.
  /// </summary>
  public ApplicationCrash(TimeSpan utcTimestamp, Common.optionalString appName, Common.optionalString appVersion, Common.optionalString moduleName, Common.optionalString moduleVersion, Common.optionalString exceptionCode, Common.optionalString faultOffset, Common.optionalString uid) : this(TelemetryDotNetSharedPINVOKE.new_ApplicationCrash((ulong)utcTimestamp.TotalMilliseconds, Common.optionalString.getCPtr(appName), Common.optionalString.getCPtr(appVersion), Common.optionalString.getCPtr(moduleName), Common.optionalString.getCPtr(moduleVersion), Common.optionalString.getCPtr(exceptionCode), Common.optionalString.getCPtr(faultOffset), Common.optionalString.getCPtr(uid)), true) {
    // Checked right after the native call, so an error raised during construction surfaces here as
    // a managed exception.
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public TimeSpan utcTimestamp() {
    // The native value is in milliseconds, so 60000 becomes a one-minute TimeSpan.
    TimeSpan ret = TimeSpan.FromMilliseconds(TelemetryDotNetSharedPINVOKE.ApplicationCrash_utcTimestamp(swigCPtr));
    return ret;
  }

  public Common.optionalString appName() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.ApplicationCrash_appName(swigCPtr), true);
    return ret;
  }

  public Common.optionalString appVersion() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.ApplicationCrash_appVersion(swigCPtr), true);
    return ret;
  }

  public Common.optionalString moduleName() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.ApplicationCrash_moduleName(swigCPtr), true);
    return ret;
  }

  public Common.optionalString moduleVersion() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.ApplicationCrash_moduleVersion(swigCPtr), true);
    return ret;
  }

  public Common.optionalString exceptionCode() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.ApplicationCrash_exceptionCode(swigCPtr), true);
    return ret;
  }

  public Common.optionalString faultOffset() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.ApplicationCrash_faultOffset(swigCPtr), true);
    return ret;
  }

  public Common.optionalString uid() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.ApplicationCrash_uid(swigCPtr), true);
    return ret;
  }

}

}
