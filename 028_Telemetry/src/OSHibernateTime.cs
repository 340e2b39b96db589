/*
 * Holds a native hibernate timing record: the public constructor passes a UTC timestamp and four
 * optional millisecond durations to new_OSHibernateTime. The getters read them back through the
 * shared handle. Dispose releases the native record when this wrapper owns it.
 */
using System;
using System.Runtime.InteropServices;

namespace Telemetry {

public class OSHibernateTime : IDisposable {
  /// <summary>
  /// Handle to the native record; a zero handle marks the wrapper as already disposed.
  /// </summary>
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal OSHibernateTime(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(OSHibernateTime obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~OSHibernateTime() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // The flag is reset first, so the delete call below runs at most once per wrapper.
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_OSHibernateTime(swigCPtr);
        }
        // The handle is cleared even when the wrapper does not own the object, so no later call
        // reaches the old pointer.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Fractions of a millisecond in utcTimestamp are dropped by the UInt64 cast: 2.9 ms is stored as
  /// 2.
  /// </summary>
  public OSHibernateTime(System.TimeSpan utcTimestamp, Common.optionalChronoMilliseconds suspendTime, Common.optionalChronoMilliseconds resumeTime, Common.optionalChronoMilliseconds hibernateReadTime, Common.optionalChronoMilliseconds hibernateWriteTime) : this(TelemetryDotNetSharedPINVOKE.new_OSHibernateTime((System.UInt64)utcTimestamp.TotalMilliseconds, Common.optionalChronoMilliseconds.getCPtr(suspendTime), Common.optionalChronoMilliseconds.getCPtr(resumeTime), Common.optionalChronoMilliseconds.getCPtr(hibernateReadTime), Common.optionalChronoMilliseconds.getCPtr(hibernateWriteTime)), true) {
    // Raises any exception the native constructor left pending, before the caller can use the
    // instance.
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public System.TimeSpan utcTimestamp() {
    System.TimeSpan ret = System.TimeSpan.FromMilliseconds(TelemetryDotNetSharedPINVOKE.OSHibernateTime_utcTimestamp(swigCPtr));
    return ret;
  }

  public Common.optionalChronoMilliseconds suspendTime() {
    // Each call wraps a new owning object around the native result; dispose it when done.
    Common.optionalChronoMilliseconds ret = new Common.optionalChronoMilliseconds(TelemetryDotNetSharedPINVOKE.OSHibernateTime_suspendTime(swigCPtr), true);
    return ret;
  }

  public Common.optionalChronoMilliseconds resumeTime() {
    Common.optionalChronoMilliseconds ret = new Common.optionalChronoMilliseconds(TelemetryDotNetSharedPINVOKE.OSHibernateTime_resumeTime(swigCPtr), true);
    return ret;
  }

  public Common.optionalChronoMilliseconds hibernateReadTime() {
    Common.optionalChronoMilliseconds ret = new Common.optionalChronoMilliseconds(TelemetryDotNetSharedPINVOKE.OSHibernateTime_hibernateReadTime(swigCPtr), true);
    return ret;
  }

  public Common.optionalChronoMilliseconds hibernateWriteTime() {
    Common.optionalChronoMilliseconds ret = new Common.optionalChronoMilliseconds(TelemetryDotNetSharedPINVOKE.OSHibernateTime_hibernateWriteTime(swigCPtr), true);
    return ret;
  }

}

}
