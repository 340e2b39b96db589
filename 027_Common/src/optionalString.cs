/*
 * Wraps a native optional string. get copies the native UTF-16 buffer into a managed string and
 * then releases that buffer, while makeOptional passes a managed string in.
 */
namespace Common {

using global::System;
using global::System.Runtime.InteropServices;

public class optionalString : global::System.IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal optionalString(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(optionalString obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~optionalString() {
    Dispose();
  }

  public virtual void Dispose() {
    // Flag and handle are reset under the lock, so delete_optionalString runs at most once.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CommonDotNet.delete_optionalString(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

    public virtual  string get() {
        IntPtr ptr = CommonDotNet.optionalString_get(swigCPtr);
        // The buffer is read as null-terminated UTF-16; a zero pointer gives null from
        // PtrToStringUni.
        global::System.String _ret = Marshal.PtrToStringUni(ptr);
        HandleRef tmp_ptr = new HandleRef(null, ptr);
        // The buffer is released only after the managed copy exists, because the string is read
        // from that memory.
        CommonDotNet.DeleteArrayMemory(tmp_ptr);
        return _ret;
  }

  public virtual bool isPresent() {
    bool ret = CommonDotNet.optionalString_isPresent(swigCPtr);
    return ret;
  }

  public static optionalString makeOptional(string v) {
      optionalString ret = new optionalString(CommonDotNet.optionalString_makeOptional(v), true);
      // A pending native exception is thrown after the owning wrapper is created.
      if (CommonDotNet.SWIGPendingException.Pending) throw CommonDotNet.SWIGPendingException.Retrieve();
      return ret;
  }

  public static optionalString none() {
    optionalString ret = new optionalString(CommonDotNet.optionalString_none(), true);
    return ret;
  }

  public optionalString() : this(CommonDotNet.new_optionalString(), true) {
  }

}

}
