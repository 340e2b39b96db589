/*
 * Wraps a native optional string-to-string map. get builds an owning MapStringString from each
 * returned pointer, and makeOptional passes an existing map by handle.
 */
namespace Common {

using global::System;
using global::System.Runtime.InteropServices;

public class optionalMapStringString : global::System.IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal optionalMapStringString(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(optionalMapStringString obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~optionalMapStringString() {
    Dispose();
  }

  public virtual void Dispose() {
    // The lock plus the reset flag and handle keep delete_optionalMapStringString to one call
    // across explicit and finalizer-driven Dispose.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CommonDotNet.delete_optionalMapStringString(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual MapStringString get() {
    // Ownership true means the returned MapStringString deletes its own pointer when disposed,
    // independently of this optional.
    MapStringString ret = new MapStringString(CommonDotNet.optionalMapStringString_get(swigCPtr), true);
    return ret;
  }

  public virtual bool isPresent() {
    bool ret = CommonDotNet.optionalMapStringString_isPresent(swigCPtr);
    return ret;
  }

  public static optionalMapStringString makeOptional(MapStringString v) {
    // A null map reaches the native call as a zero handle through getCPtr.
    optionalMapStringString ret = new optionalMapStringString(CommonDotNet.optionalMapStringString_makeOptional(MapStringString.getCPtr(v)), true);
    if (CommonDotNet.SWIGPendingException.Pending) throw CommonDotNet.SWIGPendingException.Retrieve();
    return ret;
  }

  public static optionalMapStringString none() {
    optionalMapStringString ret = new optionalMapStringString(CommonDotNet.optionalMapStringString_none(), true);
    return ret;
  }

  public optionalMapStringString() : this(CommonDotNet.new_optionalMapStringString(), true) {
  }

}

}
