/*
 * Wraps a native list of VectorUint8 byte vectors behind a .NET list-like API. Each operation
 * forwards swigCPtr to a TelemetryDotNetSharedPINVOKE function. Most calls then check
 * SWIGPendingException, so an error raised on the native side is rethrown as a .NET exception.
 * Ownership is tracked by swigCMemOwn: the public constructors, GetRange and Repeat create owning
 * wrappers that delete their native storage in Dispose, while wrappers built from a borrowed
 * pointer do not. Enumeration reads through the indexer and detects only changes in element count.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

using Common;

using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
public class VectorVectorUint8 : IDisposable, IEnumerable, IEnumerable<VectorUint8> {
  /// <summary>
  /// Native pointer paired with this wrapper; replaced by a zero handle once disposed, after which
  /// every forwarded call passes IntPtr.Zero.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True when Dispose must call delete_VectorVectorUint8; cleared before that call so a second
  /// Dispose cannot repeat it.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// Wraps an existing pointer as-is; cMemoryOwn decides whether Dispose deletes it.
  /// </summary>
  internal VectorVectorUint8(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Returns a zero handle for null, so a null argument to AddRange, InsertRange, SetRange or the
  /// copy constructor reaches native code as IntPtr.Zero.
  /// </summary>
  internal static HandleRef getCPtr(VectorVectorUint8 obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Finalizer route into Dispose, which suppresses further finalization so the delete runs at most
  /// once.
  /// </summary>
  ~VectorVectorUint8() {
    Dispose();
  }

  /// <summary>
  /// The lock keeps a concurrent Dispose and finalizer from both deleting. Non-owning wrappers only
  /// drop the pointer: getitem results are created with cMemoryOwn false, so disposing one leaves
  /// the element inside the list.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_VectorVectorUint8(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }


    /// <summary>
    /// Chains to the parameterless constructor for an empty native list, then appends with Add; an
    /// element that is not a VectorUint8 makes the foreach cast throw InvalidCastException.
    /// </summary>
    public VectorVectorUint8(System.Collections.ICollection c) : this() {
      if (c == null)
        throw new ArgumentNullException("c");
      foreach (VectorUint8 element in c) {
        this.Add(element);
      }
    }

    public bool IsFixedSize {
      get {
        return false;
      }
    }

    public bool IsReadOnly {
      get {
        return false;
      }
    }

  /// <summary>
  /// The getter returns a non-owning wrapper from getitem, not a copy; the setter forwards to
  /// setitem. Native errors from either surface through SWIGPendingException.
  /// </summary>
  public VectorUint8 this[int index]  {
    get {
      return getitem(index);
    }
    set {
      setitem(index, value);
    }
  }

    /// <summary>
    /// The setter rejects values below Count before reserving: with 5 elements, Capacity = 3 throws
    /// ArgumentOutOfRangeException, while Capacity = 10 calls reserve(10).
    /// </summary>
    public int Capacity {
      get {
        return (int)capacity();
      }
      set {
        if (value < size())
          throw new System.ArgumentOutOfRangeException("Capacity");
        reserve((uint)value);
      }
    }

    /// <summary>
    /// Reads the native size on every access; nothing is cached on the managed side.
    /// </summary>
    public int Count {
      get {
        return (int)size();
      }
    }

    public bool IsSynchronized {
      get {
        return false;
      }
    }

    public void CopyTo(VectorUint8[] array)
    {
      CopyTo(0, array, 0, this.Count);
    }

    public void CopyTo(VectorUint8[] array, int arrayIndex)
    {
      CopyTo(0, array, arrayIndex, this.Count);
    }

    /// <summary>
    /// Validates all arguments before copying anything, so a throwing call leaves array unchanged.
    /// Example: with Count 4, index 2 and count 3 throw because 2+3 &gt; 4. Each slot receives
    /// getitemcopy, an owning wrapper, unlike the indexer's view.
    /// </summary>
    public void CopyTo(int index, VectorUint8[] array, int arrayIndex, int count)
    {
      if (array == null)
        throw new System.ArgumentNullException("array");
      if (index < 0)
        throw new System.ArgumentOutOfRangeException("index", "Value is less than zero");
      if (arrayIndex < 0)
        throw new System.ArgumentOutOfRangeException("arrayIndex", "Value is less than zero");
      if (count < 0)
        throw new System.ArgumentOutOfRangeException("count", "Value is less than zero");
      if (array.Rank > 1)
        throw new System.ArgumentException("Multi dimensional array.", "array");
      if (index+count > this.Count || arrayIndex+count > array.Length)
        throw new System.ArgumentException("Number of elements to copy is too large.");
      for (int i=0; i<count; i++)
        array.SetValue(getitemcopy(index+i), arrayIndex+i);
    }

    /// <summary>
    /// Both interface forms return the same enumerator type as the public GetEnumerator.
    /// </summary>
    IEnumerator<VectorUint8> System.Collections.Generic.IEnumerable<VectorUint8>.GetEnumerator() {
      return new VectorVectorUint8Enumerator(this);
    }
    IEnumerator IEnumerable.GetEnumerator() {
      return new VectorVectorUint8Enumerator(this);
    }

    /// <summary>
    /// Strongly typed public overload lets foreach bind here directly rather than through the
    /// interfaces.
    /// </summary>
    public VectorVectorUint8Enumerator GetEnumerator() {
      return new VectorVectorUint8Enumerator(this);
    }

    // Type-safe enumerator
    /// Note that the IEnumerator documentation requires an InvalidOperationException to be thrown
    /// whenever the collection is modified. This has been done for changes in the size of the
    /// collection but not when one of the elements of the collection is modified as it is a bit
    /// tricky to detect unmanaged code that modifies the collection under our feet.
    public sealed class VectorVectorUint8Enumerator : IEnumerator
      , IEnumerator<VectorUint8>
      , IDisposable
    {
      private VectorVectorUint8 collectionRef;
      private int currentIndex;
      /// <summary>
      /// Element read by the last successful MoveNext; null before the start, after a failed
      /// MoveNext, and after Reset or Dispose.
      /// </summary>
      private object currentObject;
      /// <summary>
      /// Count captured at construction; MoveNext stops as soon as the live Count differs from it.
      /// </summary>
      private int currentSize;

      /// <summary>
      /// currentIndex -1 marks the position before the first element.
      /// </summary>
      public VectorVectorUint8Enumerator(VectorVectorUint8 collection) {
        collectionRef = collection;
        currentIndex = -1;
        currentObject = null;
        currentSize = collectionRef.Count;
      }

      // Type-safe iterator Current
      public VectorUint8 Current {
        // Throws unless MoveNext last returned true; any null currentObject left by a failed
        // MoveNext is reported as Collection modified.
        get {
          if (currentIndex == -1)
            throw new InvalidOperationException("Enumeration not started.");
          if (currentIndex > currentSize - 1)
            throw new InvalidOperationException("Enumeration finished.");
          if (currentObject == null)
            throw new InvalidOperationException("Collection modified.");
          return (VectorUint8)currentObject;
        }
      }

      // Type-unsafe IEnumerator.Current
      object IEnumerator.Current {
        get {
          return Current;
        }
      }

      /// <summary>
      /// Advances only while the next index is in range and the live Count still equals the
      /// snapshot. Example: snapshot 3, and an Add during iteration makes Count 4, so the next call
      /// returns false even though elements remain. Each element comes from the indexer, so it is a
      /// non-owning view into the list.
      /// </summary>
      public bool MoveNext() {
        int size = collectionRef.Count;
        bool moveOkay = (currentIndex+1 < size) && (size == currentSize);
        if (moveOkay) {
          currentIndex++;
          currentObject = collectionRef[currentIndex];
        } else {
          currentObject = null;
        }
        return moveOkay;
      }

      /// <summary>
      /// Clears the position first, then throws if Count changed; the snapshot is never refreshed,
      /// so after a size change every Reset throws.
      /// </summary>
      public void Reset() {
        currentIndex = -1;
        currentObject = null;
        if (collectionRef.Count != currentSize) {
          throw new InvalidOperationException("Collection modified.");
        }
      }

      /// <summary>
      /// Only clears the position; the collection is not touched.
      /// </summary>
      public void Dispose() {
        currentIndex = -1;
        currentObject = null;
      }
    }



  public VectorVectorUint8() : this(TelemetryDotNetSharedPINVOKE.new_VectorVectorUint8__SWIG_0(), true) {
  }

  /// <summary>
  /// A null other reaches native code as a zero handle via getCPtr; any pending native error is
  /// rethrown once the wrapper exists.
  /// </summary>
  public VectorVectorUint8(VectorVectorUint8 other) : this(TelemetryDotNetSharedPINVOKE.new_VectorVectorUint8__SWIG_1(VectorVectorUint8.getCPtr(other)), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public VectorVectorUint8(int capacity) : this(TelemetryDotNetSharedPINVOKE.new_VectorVectorUint8__SWIG_2(capacity), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }


  /// <summary>
  /// Wraps the result with cMemoryOwn true, so disposing it deletes that pointer; CopyTo relies on
  /// this form.
  /// </summary>
  private VectorUint8 getitemcopy(int index) {
    VectorUint8 ret = new VectorUint8(TelemetryDotNetSharedPINVOKE.VectorVectorUint8_getitemcopy(swigCPtr, index), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Wraps the result with cMemoryOwn false: disposing it deletes nothing, and the wrapper holds no
  /// reference to this list.
  /// </summary>
  private VectorUint8 getitem(int index) {
    VectorUint8 ret = new VectorUint8(TelemetryDotNetSharedPINVOKE.VectorVectorUint8_getitem(swigCPtr, index), false);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  private void setitem(int index, VectorUint8 val) {
    TelemetryDotNetSharedPINVOKE.VectorVectorUint8_setitem(swigCPtr, index, VectorUint8.getCPtr(val));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public void AddRange(VectorVectorUint8 values) {
    TelemetryDotNetSharedPINVOKE.VectorVectorUint8_AddRange(swigCPtr, VectorVectorUint8.getCPtr(values));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// A zero native pointer yields null instead of a wrapper; the pending-exception check still runs
  /// afterwards.
  /// </summary>
  public VectorVectorUint8 GetRange(int index, int count) {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.VectorVectorUint8_GetRange(swigCPtr, index, count);
    VectorVectorUint8 ret = (cPtr == IntPtr.Zero) ? null : new VectorVectorUint8(cPtr, true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public void Insert(int index, VectorUint8 x) {
    TelemetryDotNetSharedPINVOKE.VectorVectorUint8_Insert(swigCPtr, index, VectorUint8.getCPtr(x));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public void InsertRange(int index, VectorVectorUint8 values) {
    TelemetryDotNetSharedPINVOKE.VectorVectorUint8_InsertRange(swigCPtr, index, VectorVectorUint8.getCPtr(values));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public void RemoveAt(int index) {
    TelemetryDotNetSharedPINVOKE.VectorVectorUint8_RemoveAt(swigCPtr, index);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public void RemoveRange(int index, int count) {
    TelemetryDotNetSharedPINVOKE.VectorVectorUint8_RemoveRange(swigCPtr, index, count);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Same null-on-zero-pointer handling as GetRange, but static: only value's pointer and count are
  /// sent.
  /// </summary>
  public static VectorVectorUint8 Repeat(VectorUint8 value, int count) {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.VectorVectorUint8_Repeat(VectorUint8.getCPtr(value), count);
    VectorVectorUint8 ret = (cPtr == IntPtr.Zero) ? null : new VectorVectorUint8(cPtr, true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Unlike the ranged overload, no SWIGPendingException check follows this call.
  /// </summary>
  public void Reverse() {
    TelemetryDotNetSharedPINVOKE.VectorVectorUint8_Reverse__SWIG_0(swigCPtr);
  }

  public void Reverse(int index, int count) {
    TelemetryDotNetSharedPINVOKE.VectorVectorUint8_Reverse__SWIG_1(swigCPtr, index, count);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public void SetRange(int index, VectorVectorUint8 values) {
    TelemetryDotNetSharedPINVOKE.VectorVectorUint8_SetRange(swigCPtr, index, VectorVectorUint8.getCPtr(values));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public void Clear() {
    TelemetryDotNetSharedPINVOKE.VectorVectorUint8_Clear(swigCPtr);
  }

  public void Add(VectorUint8 x) {
    TelemetryDotNetSharedPINVOKE.VectorVectorUint8_Add(swigCPtr, VectorUint8.getCPtr(x));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Backs Count and the lower-bound check in the Capacity setter.
  /// </summary>
  private uint size() {
    uint ret = TelemetryDotNetSharedPINVOKE.VectorVectorUint8_size(swigCPtr);
    return ret;
  }

  private uint capacity() {
    uint ret = TelemetryDotNetSharedPINVOKE.VectorVectorUint8_capacity(swigCPtr);
    return ret;
  }

  private void reserve(uint n) {
    TelemetryDotNetSharedPINVOKE.VectorVectorUint8_reserve(swigCPtr, n);
  }

}

}
