/*
 * Wraps a native vector of 32-bit unsigned ids that is filled with Add and read by index or by
 * enumeration, each access being a separate native call. Public constructors create and own an
 * empty native vector, and the enumerable constructor then appends the items one at a time, in
 * order.
 */
namespace Common {

using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Native std::vector&lt;uint32_t&gt;: the ids of the records an upload accepted.
/// </summary>
public class VectorUint32 : IDisposable, IEnumerable<uint> {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal VectorUint32(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(VectorUint32 obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~VectorUint32() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CommonDotNet.delete_VectorUint32(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public VectorUint32() : this(CommonDotNet.new_VectorUint32(), true) {
  }

  public VectorUint32(IEnumerable<uint> items) : this() {
    foreach (uint item in items) Add(item);
  }

  public int Count {
    get { return (int)CommonDotNet.VectorUint32_size(swigCPtr); }
  }

  public uint this[int index] {
    get {
      // If the native call left a pending exception, it is thrown here and the value read is not
      // returned.
      uint ret = CommonDotNet.VectorUint32_getitem(swigCPtr, index);
      if (CommonDotNet.SWIGPendingException.Pending) throw CommonDotNet.SWIGPendingException.Retrieve();
      return ret;
    }
  }

  public void Add(uint x) {
    CommonDotNet.VectorUint32_Add(swigCPtr, x);
  }

  public IEnumerator<uint> GetEnumerator() {
    // Each step calls Count and the indexer natively, so a vector of 3 ids costs 4 size calls and
    // 3 item calls.
    for (int i = 0; i < Count; i++) yield return this[i];
  }

  IEnumerator IEnumerable.GetEnumerator() {
    return GetEnumerator();
  }

}

}
