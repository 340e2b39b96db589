/*
 * Wraps a native optional time point kept as milliseconds since the Unix epoch, with get returning
 * local time and makeOptional accepting any DateTime. The converting code matches the system-clock
 * variant, and every factory and the constructor produce owning wrappers.
 */
namespace Common {

using global::System;
using global::System.Runtime.InteropServices;

public class optionalChronoTimePoint : global::System.IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal optionalChronoTimePoint(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(optionalChronoTimePoint obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~optionalChronoTimePoint() {
    Dispose();
  }

  public virtual void Dispose() {
    // Flag and handle are reset under the instance lock, so only the first Dispose reaches
    // delete_optionalChronoTimePoint.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CommonDotNet.delete_optionalChronoTimePoint(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual System.DateTime get() {
      System.DateTime time = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
      var ms = CommonDotNet.optionalChronoTimePoint_get(swigCPtr);
      // A native value of 60000 yields one minute past the UTC epoch, then ToLocalTime applies the
      // machine's offset.
      time = time.AddMilliseconds(ms).ToLocalTime();
      return time;
  }

  public virtual bool isPresent() {
    bool ret = CommonDotNet.optionalChronoTimePoint_isPresent(swigCPtr);
    return ret;
  }

  public static optionalChronoTimePoint makeOptional(System.DateTime v) {
      // Converting to UTC before subtracting the epoch means a round trip through get returns the
      // same instant but with Kind Local; e.g. a value 2.5 ms after the epoch is stored as 2.
      optionalChronoTimePoint ret = new optionalChronoTimePoint(CommonDotNet.optionalChronoTimePoint_makeOptional((UInt64)(v.ToUniversalTime().Subtract(new System.DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc))).TotalMilliseconds), true);
      if (CommonDotNet.SWIGPendingException.Pending) throw CommonDotNet.SWIGPendingException.Retrieve();
      return ret;
  }

  public static optionalChronoTimePoint none() {
    optionalChronoTimePoint ret = new optionalChronoTimePoint(CommonDotNet.optionalChronoTimePoint_none(), true);
    return ret;
  }

  public optionalChronoTimePoint() : this(CommonDotNet.new_optionalChronoTimePoint(), true) {
  }

}

}
