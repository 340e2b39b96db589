/*
 * Holds a native shutdown timing record: the public constructor passes a UTC timestamp and four
 * optional millisecond durations to new_OSShutdownTime. The getters read them back through the
 * shared handle. Dispose deletes the native record when this wrapper owns it, and the finalizer
 * calls Dispose when no one else did.
 */
using System;
using System.Runtime.InteropServices;

namespace Telemetry {

public class OSShutdownTime : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// Decides whether Dispose deletes the native object or only forgets the pointer.
  /// </summary>
  protected bool swigCMemOwn;

  internal OSShutdownTime(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(OSShutdownTime obj) {
    // Null maps to a zero handle so it can be passed on as an empty native argument.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~OSShutdownTime() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // The flag is cleared before the delete, so a repeated Dispose cannot delete the object
          // twice.
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_OSShutdownTime(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // Runs even on a repeated Dispose; the finalizer is not needed once the handle is zero.
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// The timestamp becomes whole milliseconds: 1.5007 ms is sent as 1.
  /// </summary>
  public OSShutdownTime(System.TimeSpan utcTimestamp, Common.optionalChronoMilliseconds shutdownTime, Common.optionalChronoMilliseconds shutdownNotificationTime, Common.optionalChronoMilliseconds servicesTime, Common.optionalChronoMilliseconds kernelTime) : this(TelemetryDotNetSharedPINVOKE.new_OSShutdownTime((System.UInt64)utcTimestamp.TotalMilliseconds, Common.optionalChronoMilliseconds.getCPtr(shutdownTime), Common.optionalChronoMilliseconds.getCPtr(shutdownNotificationTime), Common.optionalChronoMilliseconds.getCPtr(servicesTime), Common.optionalChronoMilliseconds.getCPtr(kernelTime)), true) {
    // Native errors are turned into a managed exception here, after the native call returns.
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public System.TimeSpan utcTimestamp() {
    System.TimeSpan ret = System.TimeSpan.FromMilliseconds(TelemetryDotNetSharedPINVOKE.OSShutdownTime_utcTimestamp(swigCPtr));
    return ret;
  }

  public Common.optionalChronoMilliseconds shutdownTime() {
    // The returned wrapper owns its native object; every call creates another one to dispose.
    Common.optionalChronoMilliseconds ret = new Common.optionalChronoMilliseconds(TelemetryDotNetSharedPINVOKE.OSShutdownTime_shutdownTime(swigCPtr), true);
    return ret;
  }

  public Common.optionalChronoMilliseconds shutdownNotificationTime() {
    Common.optionalChronoMilliseconds ret = new Common.optionalChronoMilliseconds(TelemetryDotNetSharedPINVOKE.OSShutdownTime_shutdownNotificationTime(swigCPtr), true);
    return ret;
  }

  public Common.optionalChronoMilliseconds servicesTime() {
    Common.optionalChronoMilliseconds ret = new Common.optionalChronoMilliseconds(TelemetryDotNetSharedPINVOKE.OSShutdownTime_servicesTime(swigCPtr), true);
    return ret;
  }

  public Common.optionalChronoMilliseconds kernelTime() {
    Common.optionalChronoMilliseconds ret = new Common.optionalChronoMilliseconds(TelemetryDotNetSharedPINVOKE.OSShutdownTime_kernelTime(swigCPtr), true);
    return ret;
  }

}

}
