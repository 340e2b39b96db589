/*
 * Wraps a native vector of UTF-16 strings that .NET code fills with Add and reads by index or by
 * enumeration. Each read is a native call that returns a buffer, which is copied into a managed
 * string and then freed. Public constructors own the native vector, and the internal one lets
 * other bindings wrap a pointer with or without ownership.
 */
namespace Common {

using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Native vector of UTF-16 strings (stack traces, parameters, arguments).
/// </summary>
public class String_Vector : IDisposable, IEnumerable<string> {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal String_Vector(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper maps to a zero handle, and that is what native calls receive for a null
  /// argument.
  /// </summary>
  internal static HandleRef getCPtr(String_Vector obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~String_Vector() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CommonDotNet.delete_String_Vector(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public String_Vector() : this(CommonDotNet.new_String_Vector(), true) {
  }

  public String_Vector(IEnumerable<string> items) : this() {
    foreach (string item in items) Add(item);
  }

  public int Count {
    get { return (int)CommonDotNet.String_Vector_size(swigCPtr); }
  }

  public string this[int index] {
    get {
      IntPtr cPtr = CommonDotNet.String_Vector_getitem(swigCPtr, index);
      // The characters are copied into a managed string first, because the native buffer is
      // released on the next line.
      string ret = Marshal.PtrToStringUni(cPtr);
      CommonDotNet.DeleteArrayMemory(new HandleRef(null, cPtr));
      if (CommonDotNet.SWIGPendingException.Pending) throw CommonDotNet.SWIGPendingException.Retrieve();
      return ret;
    }
  }

  public void Add(string x) {
    CommonDotNet.String_Vector_Add(swigCPtr, x);
  }

  public IEnumerator<string> GetEnumerator() {
    // Count is read again on each step, so strings added during enumeration are also yielded.
    for (int i = 0; i < Count; i++) yield return this[i];
  }

  IEnumerator IEnumerable.GetEnumerator() {
    return GetEnumerator();
  }

}

}
