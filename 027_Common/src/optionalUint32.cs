/*
 * Wraps a native optional uint behind swigCPtr; makeOptional, none and the constructor give owning
 * wrappers, and get and isPresent forward the handle to CommonDotNet.
 */
namespace Common {

using global::System;
using global::System.Runtime.InteropServices;

public class optionalUint32 : global::System.IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal optionalUint32(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(optionalUint32 obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~optionalUint32() {
    Dispose();
  }

  public virtual void Dispose() {
    // Only the first Dispose with ownership reaches delete_optionalUint32, because the flag is
    // cleared first and the handle zeroed after.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CommonDotNet.delete_optionalUint32(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual uint get() {
    uint ret = CommonDotNet.optionalUint32_get(swigCPtr);
    return ret;
  }

  public virtual bool isPresent() {
    bool ret = CommonDotNet.optionalUint32_isPresent(swigCPtr);
    return ret;
  }

  public static optionalUint32 makeOptional(uint v) {
    // Unlike the string and time variants, this factory has no pending-exception check after the
    // native call.
    optionalUint32 ret = new optionalUint32(CommonDotNet.optionalUint32_makeOptional(v), true);
    return ret;
  }

  public static optionalUint32 none() {
    optionalUint32 ret = new optionalUint32(CommonDotNet.optionalUint32_none(), true);
    return ret;
  }

  public optionalUint32() : this(CommonDotNet.new_optionalUint32(), true) {
  }

}

}
