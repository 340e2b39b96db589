/*
 * Holds a native sleep timing record with a UTC timestamp and optional suspend and resume
 * durations. The constructor sends them to new_OSSleepTime, the getters read them back, and
 * Dispose deletes the native record if this wrapper owns it.
 */
using System;
using System.Runtime.InteropServices;

namespace Telemetry {

public class OSSleepTime : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal OSSleepTime(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    // Passing this keeps the wrapper alive for the length of any native call that receives the
    // handle.
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(OSSleepTime obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~OSSleepTime() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // Ownership is dropped before the delete so the delete cannot run twice.
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_OSSleepTime(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// utcTimestamp.TotalMilliseconds is truncated by the cast: 1999.9 ms is sent as 1999.
  /// </summary>
  public OSSleepTime(System.TimeSpan utcTimestamp, Common.optionalChronoMilliseconds suspendTime, Common.optionalChronoMilliseconds resumeTime) : this(TelemetryDotNetSharedPINVOKE.new_OSSleepTime((System.UInt64)utcTimestamp.TotalMilliseconds, Common.optionalChronoMilliseconds.getCPtr(suspendTime), Common.optionalChronoMilliseconds.getCPtr(resumeTime)), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public System.TimeSpan utcTimestamp() {
    // Milliseconds from native come back as a TimeSpan: 1999 gives 1.999 seconds.
    System.TimeSpan ret = System.TimeSpan.FromMilliseconds(TelemetryDotNetSharedPINVOKE.OSSleepTime_utcTimestamp(swigCPtr));
    return ret;
  }

  public Common.optionalChronoMilliseconds suspendTime() {
    Common.optionalChronoMilliseconds ret = new Common.optionalChronoMilliseconds(TelemetryDotNetSharedPINVOKE.OSSleepTime_suspendTime(swigCPtr), true);
    return ret;
  }

  public Common.optionalChronoMilliseconds resumeTime() {
    // The new wrapper owns what was returned and must be disposed separately.
    Common.optionalChronoMilliseconds ret = new Common.optionalChronoMilliseconds(TelemetryDotNetSharedPINVOKE.OSSleepTime_resumeTime(swigCPtr), true);
    return ret;
  }

}

}
