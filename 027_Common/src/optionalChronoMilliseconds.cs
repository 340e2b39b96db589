/*
 * Wraps a native optional duration and converts between milliseconds on the native side and
 * TimeSpan on the managed side; instances from makeOptional, none and the constructor own their
 * pointer, and Dispose releases it once.
 */
namespace Common {

using global::System;
using global::System.Runtime.InteropServices;

public class optionalChronoMilliseconds : global::System.IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal optionalChronoMilliseconds(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(optionalChronoMilliseconds obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~optionalChronoMilliseconds() {
    Dispose();
  }

  public virtual void Dispose() {
    // Ownership is cleared before delete_optionalChronoMilliseconds and the handle is zeroed, so
    // repeated or finalizer-driven Dispose calls do nothing further.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CommonDotNet.delete_optionalChronoMilliseconds(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual System.TimeSpan get() {
      // The native count is read as milliseconds; e.g. 1500 becomes a TimeSpan of 1.5 seconds.
      global::System.TimeSpan _ret = TimeSpan.FromMilliseconds(CommonDotNet.optionalChronoMilliseconds_get(swigCPtr));
      return _ret;
  }

  public virtual bool isPresent() {
    bool ret = CommonDotNet.optionalChronoMilliseconds_isPresent(swigCPtr);
    return ret;
  }

  public static optionalChronoMilliseconds makeOptional(System.TimeSpan v) {
      // TotalMilliseconds is a double cast to UInt64, so fractions are dropped (1.7 ms passes 1),
      // and spans must be non-negative because negatives are outside the UInt64 range.
      optionalChronoMilliseconds ret = new optionalChronoMilliseconds(CommonDotNet.optionalChronoMilliseconds_makeOptional((UInt64)v.TotalMilliseconds), true);
      if (CommonDotNet.SWIGPendingException.Pending) throw CommonDotNet.SWIGPendingException.Retrieve();
      return ret;
  }

  public static optionalChronoMilliseconds none() {
    optionalChronoMilliseconds ret = new optionalChronoMilliseconds(CommonDotNet.optionalChronoMilliseconds_none(), true);
    return ret;
  }

  public optionalChronoMilliseconds() : this(CommonDotNet.new_optionalChronoMilliseconds(), true) {
  }

}

}
