/*
 * Wraps a native optional 64-bit integer; makeOptional and none build owning wrappers, isPresent
 * and get forward the handle, and Dispose hands it to delete_optionalInt64 at most once.
 */
namespace Common {

using global::System;
using global::System.Runtime.InteropServices;

public class optionalInt64 : global::System.IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal optionalInt64(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(optionalInt64 obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~optionalInt64() {
    Dispose();
  }

  public virtual void Dispose() {
    // Under the lock, a zero handle or a cleared flag turns Dispose into a no-op beyond
    // suppressing finalization.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CommonDotNet.delete_optionalInt64(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual long get() {
    // The long is returned directly, and no pending-exception check follows this call.
    long ret = CommonDotNet.optionalInt64_get(swigCPtr);
    return ret;
  }

  public virtual bool isPresent() {
    bool ret = CommonDotNet.optionalInt64_isPresent(swigCPtr);
    return ret;
  }

  public static optionalInt64 makeOptional(long v) {
    optionalInt64 ret = new optionalInt64(CommonDotNet.optionalInt64_makeOptional(v), true);
    return ret;
  }

  public static optionalInt64 none() {
    optionalInt64 ret = new optionalInt64(CommonDotNet.optionalInt64_none(), true);
    return ret;
  }

  public optionalInt64() : this(CommonDotNet.new_optionalInt64(), true) {
  }

}

}
