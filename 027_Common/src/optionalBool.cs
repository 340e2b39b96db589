/*
 * Wraps a native optional bool behind swigCPtr; makeOptional, none and the parameterless
 * constructor each create an owning wrapper over a new native pointer, and get and isPresent
 * forward to CommonDotNet, where the result of get is decided when no value is present.
 */
namespace Common {

using global::System;
using global::System.Runtime.InteropServices;

public class optionalBool : global::System.IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal optionalBool(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(optionalBool obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~optionalBool() {
    Dispose();
  }

  public virtual void Dispose() {
    // Clearing ownership before delete_optionalBool and zeroing the handle under the lock let the
    // finalizer and explicit calls both run Dispose without deleting twice.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CommonDotNet.delete_optionalBool(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual bool get() {
    bool ret = CommonDotNet.optionalBool_get(swigCPtr);
    return ret;
  }

  public virtual bool isPresent() {
    bool ret = CommonDotNet.optionalBool_isPresent(swigCPtr);
    return ret;
  }

  public static optionalBool makeOptional(bool v) {
    optionalBool ret = new optionalBool(CommonDotNet.optionalBool_makeOptional(v), true);
    return ret;
  }

  public static optionalBool none() {
    optionalBool ret = new optionalBool(CommonDotNet.optionalBool_none(), true);
    return ret;
  }

  public optionalBool() : this(CommonDotNet.new_optionalBool(), true) {
  }

}

}
