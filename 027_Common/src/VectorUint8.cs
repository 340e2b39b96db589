/*
 * Wraps a native byte vector that is built with Add and read back by index, by enumeration or by
 * CopyTo. Every byte crosses the native boundary in its own call, so reading N bytes takes N item
 * calls plus the size checks.
 */
namespace Common {

using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Native std::vector&lt;uint8_t&gt;: record data and upload batches.
/// </summary>
public class VectorUint8 : IDisposable, IEnumerable<byte> {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal VectorUint8(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(VectorUint8 obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~VectorUint8() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CommonDotNet.delete_VectorUint8(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // This runs even when the handle was already zero, so the finalizer never runs again on a
      // disposed wrapper.
      GC.SuppressFinalize(this);
    }
  }

  public VectorUint8() : this(CommonDotNet.new_VectorUint8(), true) {
  }

  public VectorUint8(IEnumerable<byte> items) : this() {
    foreach (byte item in items) Add(item);
  }

  public int Count {
    get { return (int)CommonDotNet.VectorUint8_size(swigCPtr); }
  }

  public byte this[int index] {
    get {
      byte ret = CommonDotNet.VectorUint8_getitem(swigCPtr, index);
      if (CommonDotNet.SWIGPendingException.Pending) throw CommonDotNet.SWIGPendingException.Retrieve();
      return ret;
    }
  }

  public void Add(byte x) {
    CommonDotNet.VectorUint8_Add(swigCPtr, x);
  }

  /// <summary>
  /// The array must hold at least Count bytes. With Count 3 it fills array[0] to array[2] and
  /// leaves later slots untouched, and a shorter array throws IndexOutOfRangeException partway
  /// through.
  /// </summary>
  public void CopyTo(byte[] array) {
    for (int i = 0; i < Count; i++) array[i] = this[i];
  }

  public IEnumerator<byte> GetEnumerator() {
    for (int i = 0; i < Count; i++) yield return this[i];
  }

  IEnumerator IEnumerable.GetEnumerator() {
    return GetEnumerator();
  }

}

}
