/*
 * Wraps a native optional point in time as milliseconds since the Unix epoch in UTC. makeOptional
 * converts a DateTime to that count, and get converts it back and returns local time. Instances
 * from makeOptional, none and the constructor own their pointer until Dispose.
 */
namespace Common {

using global::System;
using global::System.Runtime.InteropServices;

public class optionalChronoSystemClockTimePoint : global::System.IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal optionalChronoSystemClockTimePoint(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(optionalChronoSystemClockTimePoint obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~optionalChronoSystemClockTimePoint() {
    Dispose();
  }

  public virtual void Dispose() {
    // The lock, the ownership flag cleared before the delete, and the zeroed handle together keep
    // native deletion to a single call.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CommonDotNet.delete_optionalChronoSystemClockTimePoint(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual System.DateTime get() {
      System.DateTime time = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
      var ms = CommonDotNet.optionalChronoSystemClockTimePoint_get(swigCPtr);
      // The millisecond count is added to the UTC epoch and then shifted to local time; e.g. 1000
      // gives one second after the epoch, returned with Kind Local.
      time = time.AddMilliseconds(ms).ToLocalTime();
      return time;
  }

  public virtual bool isPresent() {
    bool ret = CommonDotNet.optionalChronoSystemClockTimePoint_isPresent(swigCPtr);
    return ret;
  }

  public static optionalChronoSystemClockTimePoint makeOptional(System.DateTime v) {
      // ToUniversalTime runs first, so a Local or Unspecified value is shifted by the machine
      // offset; times before the epoch give a negative difference that UInt64 cannot hold, and
      // fractional milliseconds are dropped by the cast.
      optionalChronoSystemClockTimePoint ret = new optionalChronoSystemClockTimePoint(CommonDotNet.optionalChronoSystemClockTimePoint_makeOptional((UInt64)(v.ToUniversalTime().Subtract(new System.DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc))).TotalMilliseconds), true);
      // A pending native exception is thrown after the owning wrapper is created.
      if (CommonDotNet.SWIGPendingException.Pending) throw CommonDotNet.SWIGPendingException.Retrieve();
      return ret;
  }

  public static optionalChronoSystemClockTimePoint none() {
    optionalChronoSystemClockTimePoint ret = new optionalChronoSystemClockTimePoint(CommonDotNet.optionalChronoSystemClockTimePoint_none(), true);
    return ret;
  }

  public optionalChronoSystemClockTimePoint() : this(CommonDotNet.new_optionalChronoSystemClockTimePoint(), true) {
  }

}

}
