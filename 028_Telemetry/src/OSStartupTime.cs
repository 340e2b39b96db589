/*
 * Holds a native startup timing record: a UTC timestamp, optional boot, driver, device and service
 * durations, and an optional app count. The public constructor sends all eight values to
 * new_OSStartupTime, each getter reads one back through the shared handle, and Dispose deletes the
 * native record once when this wrapper owns it. Objects returned by getters own their native
 * values and are disposed separately.
 */
using System;
using System.Runtime.InteropServices;

namespace Telemetry {

public class OSStartupTime : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// Set to true by the public constructor; the internal constructor takes it from the caller.
  /// </summary>
  protected bool swigCMemOwn;

  internal OSStartupTime(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(OSStartupTime obj) {
    // A null wrapper is sent to native code as a zero handle.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~OSStartupTime() {
    // Runs only if Dispose was never called, since Dispose suppresses finalization.
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // Clearing the flag first keeps the delete from being repeated.
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_OSStartupTime(swigCPtr);
        }
        // A zero handle makes every later Dispose skip the delete.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// The timestamp is cast to whole milliseconds, so 3.7 ms is sent as 3; null optionals go as zero
  /// handles.
  /// </summary>
  public OSStartupTime(System.TimeSpan utcTimestamp, Common.optionalChronoMilliseconds bootTimeTotal, Common.optionalChronoMilliseconds bootTimeToDesktop, Common.optionalChronoMilliseconds bootTimeToDesktopToIdle, Common.optionalUint32 bootNumApps, Common.optionalChronoMilliseconds driversTime, Common.optionalChronoMilliseconds devicesTime, Common.optionalChronoMilliseconds servicesTime) : this(TelemetryDotNetSharedPINVOKE.new_OSStartupTime((System.UInt64)utcTimestamp.TotalMilliseconds, Common.optionalChronoMilliseconds.getCPtr(bootTimeTotal), Common.optionalChronoMilliseconds.getCPtr(bootTimeToDesktop), Common.optionalChronoMilliseconds.getCPtr(bootTimeToDesktopToIdle), Common.optionalUint32.getCPtr(bootNumApps), Common.optionalChronoMilliseconds.getCPtr(driversTime), Common.optionalChronoMilliseconds.getCPtr(devicesTime), Common.optionalChronoMilliseconds.getCPtr(servicesTime)), true) {
    // A failure left by the native constructor is thrown here, so the caller never receives the
    // instance.
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public System.TimeSpan utcTimestamp() {
    // Converts stored milliseconds back: 2500 becomes 2.5 seconds.
    System.TimeSpan ret = System.TimeSpan.FromMilliseconds(TelemetryDotNetSharedPINVOKE.OSStartupTime_utcTimestamp(swigCPtr));
    return ret;
  }

  public Common.optionalChronoMilliseconds bootTimeTotal() {
    Common.optionalChronoMilliseconds ret = new Common.optionalChronoMilliseconds(TelemetryDotNetSharedPINVOKE.OSStartupTime_bootTimeTotal(swigCPtr), true);
    return ret;
  }

  public Common.optionalChronoMilliseconds bootTimeToDesktop() {
    Common.optionalChronoMilliseconds ret = new Common.optionalChronoMilliseconds(TelemetryDotNetSharedPINVOKE.OSStartupTime_bootTimeToDesktop(swigCPtr), true);
    return ret;
  }

  public Common.optionalChronoMilliseconds bootTimeToDesktopToIdle() {
    Common.optionalChronoMilliseconds ret = new Common.optionalChronoMilliseconds(TelemetryDotNetSharedPINVOKE.OSStartupTime_bootTimeToDesktopToIdle(swigCPtr), true);
    return ret;
  }

  public Common.optionalUint32 bootNumApps() {
    // The app count comes back as an optional uint32 wrapper that owns its native value.
    Common.optionalUint32 ret = new Common.optionalUint32(TelemetryDotNetSharedPINVOKE.OSStartupTime_bootNumApps(swigCPtr), true);
    return ret;
  }

  public Common.optionalChronoMilliseconds driversTime() {
    Common.optionalChronoMilliseconds ret = new Common.optionalChronoMilliseconds(TelemetryDotNetSharedPINVOKE.OSStartupTime_driversTime(swigCPtr), true);
    return ret;
  }

  public Common.optionalChronoMilliseconds devicesTime() {
    Common.optionalChronoMilliseconds ret = new Common.optionalChronoMilliseconds(TelemetryDotNetSharedPINVOKE.OSStartupTime_devicesTime(swigCPtr), true);
    return ret;
  }

  public Common.optionalChronoMilliseconds servicesTime() {
    // Like every getter here, this returns a new owning wrapper per call.
    Common.optionalChronoMilliseconds ret = new Common.optionalChronoMilliseconds(TelemetryDotNetSharedPINVOKE.OSStartupTime_servicesTime(swigCPtr), true);
    return ret;
  }

}

}
