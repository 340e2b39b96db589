/*
 * Wraps a native optional int behind swigCPtr; all three creation paths own their native pointer,
 * isPresent and get forward to CommonDotNet, and Dispose releases the pointer once.
 */
namespace Common {

using global::System;
using global::System.Runtime.InteropServices;

public class optionalInt : global::System.IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal optionalInt(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(optionalInt obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~optionalInt() {
    Dispose();
  }

  public virtual void Dispose() {
    // Ownership is cleared before delete_optionalInt and the handle zeroed, so finalizer and
    // explicit calls never delete twice.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CommonDotNet.delete_optionalInt(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual int get() {
    int ret = CommonDotNet.optionalInt_get(swigCPtr);
    return ret;
  }

  public virtual bool isPresent() {
    bool ret = CommonDotNet.optionalInt_isPresent(swigCPtr);
    return ret;
  }

  public static optionalInt makeOptional(int v) {
    // The wrapper owns the pointer returned for v, so the caller must dispose it or leave it to
    // the finalizer.
    optionalInt ret = new optionalInt(CommonDotNet.optionalInt_makeOptional(v), true);
    return ret;
  }

  public static optionalInt none() {
    optionalInt ret = new optionalInt(CommonDotNet.optionalInt_none(), true);
    return ret;
  }

  public optionalInt() : this(CommonDotNet.new_optionalInt(), true) {
  }

}

}
