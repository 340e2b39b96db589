/*
 * Exposes a native map from uint keys to VectorUint8 values, reached through swigCPtr, as a .NET
 * IDictionary by forwarding size, lookup, insert, removal and clearing to static CommonDotNet
 * calls. Keys builds a managed list by walking a native iterator from create_iterator_begin
 * through get_next_key to destroy_iterator. Values, CopyTo and the nested enumerator all start
 * from that key list and fetch each value through the indexer, so each value costs one native
 * lookup. The enumerator records Count when it is created and stops once the live Count differs,
 * so edits that keep the size unchanged go unnoticed. After Dispose the handle is zero, and later
 * calls pass that zero handle on.
 */
namespace Common {

using global::System;
using global::System.Runtime.InteropServices;

public class MapUint32VectorUint8 : global::System.IDisposable, global::System.Collections.Generic.IDictionary< uint, VectorUint8>, global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair< uint, VectorUint8 > > {
  /// <summary>
  /// Handle to the native map, replaced by a zero handle in Dispose; getCPtr returns it so other
  /// wrappers can pass this map into native calls.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True when Dispose must hand the handle to delete_MapUint32VectorUint8; both public
  /// constructors set it, and the internal constructor takes it from its caller.
  /// </summary>
  protected bool swigCMemOwn;

  internal MapUint32VectorUint8(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(MapUint32VectorUint8 obj) {
    // A null wrapper maps to a zero handle rather than throwing, which lets the copy constructor
    // accept null here.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~MapUint32VectorUint8() {
    // The finalizer reuses Dispose, and the cleared flag and zeroed handle stop a second run from
    // deleting again.
    Dispose();
  }

  public virtual void Dispose() {
    // The lock serializes concurrent Dispose calls; clearing swigCMemOwn before the delete and
    // zeroing the handle afterwards turns any later call into a no-op.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CommonDotNet.delete_MapUint32VectorUint8(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // Suppression runs even when the handle was already zero, so any explicit Dispose stops the
      // finalizer from running later.
      GC.SuppressFinalize(this);
    }
  }

    public  VectorUint8 this[ uint key ] {
        get {
            // getitem wraps the returned pointer with ownership false, so disposing that
            // VectorUint8 never deletes it, and it rethrows any pending native exception.
            return getitem(key);
        }
        set {
            setitem(key, value);
        }
    }

    public bool TryGetValue(uint key, out VectorUint8 value) {
        // Makes two native calls, ContainsKey then the indexer; a missing key returns false with
        // value null and never reaches getitem.
        if (this.ContainsKey(key)) {
            value = this[key];
            return true;
        }
        value = null;
        return false;
    }

    public int Count {
        get {
            // The native size is unsigned; in the default unchecked context a count above
            // int.MaxValue turns negative when cast.
            return (int)size();
        }
    }

    public bool IsReadOnly {
        get {
            return false;
        }
    }

    public global::System.Collections.Generic.ICollection< uint > Keys {
        get {
            global::System.Collections.Generic.ICollection< uint > keys = new global::System.Collections.Generic.List< uint>();
            // Count is read once and the iterator is advanced exactly that many times, so the map
            // must not change size while the loop runs.
            int size = this.Count;
            // An empty map skips iterator creation and returns an empty list.
            if (size > 0) {
                global::System.IntPtr iter = this.create_iterator_begin();
                for (int i = 0; i < size; i++) {
                    keys.Add(this.get_next_key(iter));
                }
                this.destroy_iterator(iter);
            }
            return keys;
        }
    }

    public global::System.Collections.Generic.ICollection<VectorUint8> Values {
        get {
            global::System.Collections.Generic.ICollection<VectorUint8> vals = new global::System.Collections.Generic.List<VectorUint8>();
            // The foreach uses MapUint32VectorUint8Enumerator, which works from a snapshot of the
            // keys and calls the indexer once per key.
            foreach (global::System.Collections.Generic.KeyValuePair< uint, VectorUint8 > pair in this) {
                vals.Add(pair.Value);
            }
            return vals;
        }
    }

    public void Add(global::System.Collections.Generic.KeyValuePair< uint, VectorUint8 > item) {
        Add(item.Key, item.Value);
    }

    public bool Remove(global::System.Collections.Generic.KeyValuePair< uint, VectorUint8 > item) {
        // Removes only when the key exists and Contains reports a matching value; otherwise it
        // returns false and leaves the map unchanged.
        if (Contains(item)) {
            return Remove(item.Key);
        } else {
            return false;
        }
    }

    public bool Contains(global::System.Collections.Generic.KeyValuePair< uint, VectorUint8 > item) {
        // The value is fetched through the indexer, and getitem builds a new VectorUint8 wrapper
        // on each call before == compares it with item.Value.
        if (ContainsKey(item.Key) && this[item.Key] == item.Value) {
            return true;
        } else {
            return false;
        }
    }

    public void CopyTo(global::System.Collections.Generic.KeyValuePair<  uint, VectorUint8 >[] array) {
        CopyTo(array, 0);
    }

    /// <summary>
    /// Checks run in this order: null array, negative index, multi-dimensional array, then room;
    /// e.g. Count 3 with index 3 fails on a length-5 array because 3+3 &gt; 5, while index 2 fills
    /// slots 2 to 4.
    /// </summary>
    public void CopyTo(global::System.Collections.Generic.KeyValuePair< uint, VectorUint8 >[] array, int arrayIndex) {
      if (array == null)
        throw new global::System.ArgumentNullException("array");
      if (arrayIndex < 0)
        throw new global::System.ArgumentOutOfRangeException("arrayIndex", "Value is less than zero");
      if (array.Rank > 1)
        throw new global::System.ArgumentException("Multi dimensional array.", "array");
        // today we follow Stack's behavior, meaning we silently ignore when arrayIndex == array.Length && this.Count == 0
        if (arrayIndex+this.Count > array.Length)
            throw new global::System.ArgumentException("Number of elements to copy is too large.");

        // Keys are copied first, so slots follow the native iteration order and each value takes
        // one indexer lookup.
        global::System.Collections.Generic.IList<uint> keyList = new global::System.Collections.Generic.List< uint>(this.Keys);
        for (int i = 0; i < keyList.Count; i++) {
            uint currentKey = keyList[i];
            array.SetValue(new global::System.Collections.Generic.KeyValuePair<uint, VectorUint8>(currentKey, this[currentKey]), arrayIndex+i);
        }
    }

  global::System.Collections.Generic.IEnumerator<global::System.Collections.Generic.KeyValuePair< uint, VectorUint8 > > global::System.Collections.Generic.IEnumerable<global::System.Collections.Generic.KeyValuePair< uint, VectorUint8 > >.GetEnumerator() {
    return new MapUint32VectorUint8Enumerator(this);
  }

  global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator() {
    return new MapUint32VectorUint8Enumerator(this);
  }

  /// <summary>
  /// Every GetEnumerator overload returns the same enumerator type, and this public one lets
  /// foreach bind to it directly.
  /// </summary>
  public MapUint32VectorUint8Enumerator GetEnumerator() {
    return new MapUint32VectorUint8Enumerator(this);
  }

  // Type-safe enumerator
  /// Note that the IEnumerator documentation requires an InvalidOperationException to be thrown
  /// whenever the collection is modified. This has been done for changes in the size of the
  /// collection but not when one of the elements of the collection is modified as it is a bit
  /// tricky to detect unmanaged code that modifies the collection under our feet.
  public sealed class MapUint32VectorUint8Enumerator : global::System.Collections.IEnumerator, global::System.Collections.Generic.IEnumerator<global::System.Collections.Generic.KeyValuePair< uint, VectorUint8 >>
  {
    private MapUint32VectorUint8 collectionRef;
    /// <summary>
    /// Keys copied at construction; keys added or removed later are not reflected and are caught
    /// only through the size check.
    /// </summary>
    private global::System.Collections.Generic.IList<uint> keyCollection;
    /// <summary>
    /// -1 means before the first element, and MoveNext increments it before reading the key at that
    /// position.
    /// </summary>
    private int currentIndex;
    /// <summary>
    /// Boxed KeyValuePair for the current position; it is null before the first move and after any
    /// MoveNext that returns false.
    /// </summary>
    private object currentObject;
    /// <summary>
    /// Count at construction, compared with the live Count on each MoveNext and in Reset.
    /// </summary>
    private int currentSize;

    public MapUint32VectorUint8Enumerator(MapUint32VectorUint8 collection) {
      collectionRef = collection;
      keyCollection = new global::System.Collections.Generic.List<uint>(collection.Keys);
      currentIndex = -1;
      currentObject = null;
      currentSize = collectionRef.Count;
    }

    // Type-safe iterator Current
    public global::System.Collections.Generic.KeyValuePair< uint, VectorUint8 > Current {
      get {
        if (currentIndex == -1)
          throw new global::System.InvalidOperationException("Enumeration not started.");
        if (currentIndex > currentSize - 1)
          throw new global::System.InvalidOperationException("Enumeration finished.");
        // A false MoveNext clears currentObject without advancing currentIndex, so this branch
        // fires after any failed move, whether the size changed or the end was reached.
        if (currentObject == null)
          throw new global::System.InvalidOperationException("Collection modified.");
        return (global::System.Collections.Generic.KeyValuePair< uint, VectorUint8 >)currentObject;
      }
    }

    // Type-unsafe IEnumerator.Current
    object global::System.Collections.IEnumerator.Current {
      get {
        return Current;
      }
    }

    public bool MoveNext() {
        int size = collectionRef.Count;
      // Moves only while another snapshot key remains and the live count still matches; e.g. with
      // 3 recorded and 3 live, index 1 moves to 2, but with 4 live the move fails at once.
      bool moveOkay = (currentIndex+1 < size) && (size == currentSize);
      if (moveOkay) {
        currentIndex++;
        uint key = keyCollection[currentIndex];
          // The value comes from the indexer at each step, so removing one key and adding another
          // leaves the size check passing even if this snapshot key is gone.
          currentObject = new global::System.Collections.Generic.KeyValuePair<uint, VectorUint8>(key, collectionRef[key]);
      } else {
        currentObject = null;
      }
      return moveOkay;
    }

    public void Reset() {
      currentIndex = -1;
      currentObject = null;
      // Position is cleared before the size check, so on a size change Reset rewinds and then
      // throws.
      if (collectionRef.Count != currentSize) {
        throw new global::System.InvalidOperationException("Collection modified.");
      }
    }

      public void Dispose() {
          // Only rewinds the position; the enumerator holds no native handle of its own.
          currentIndex = -1;
          currentObject = null;
      }
  }

  public MapUint32VectorUint8() : this(CommonDotNet.new_MapUint32VectorUint8__SWIG_0(), true) {
  }

  /// <summary>
  /// getCPtr turns a null other into a zero handle, and a pending native exception is thrown after
  /// the owning wrapper is already built.
  /// </summary>
  public MapUint32VectorUint8(MapUint32VectorUint8 other) : this(CommonDotNet.new_MapUint32VectorUint8__SWIG_1(MapUint32VectorUint8.getCPtr(other)), true) {
    if (CommonDotNet.SWIGPendingException.Pending) throw CommonDotNet.SWIGPendingException.Retrieve();
  }

  private uint size() {
    uint ret = CommonDotNet.MapUint32VectorUint8_size(swigCPtr);
    return ret;
  }

  public bool empty() {
    bool ret = CommonDotNet.MapUint32VectorUint8_empty(swigCPtr);
    return ret;
  }

  public void Clear() {
    CommonDotNet.MapUint32VectorUint8_Clear(swigCPtr);
  }

  private VectorUint8 getitem(uint key) {
    VectorUint8 ret = new VectorUint8(CommonDotNet.MapUint32VectorUint8_getitem(swigCPtr, key), false);
    if (CommonDotNet.SWIGPendingException.Pending) throw CommonDotNet.SWIGPendingException.Retrieve();
    return ret;
  }

  private void setitem(uint key, VectorUint8 x) {
    // The value goes in by handle through VectorUint8.getCPtr, so a null value becomes a zero
    // handle.
    CommonDotNet.MapUint32VectorUint8_setitem(swigCPtr, key, VectorUint8.getCPtr(x));
    if (CommonDotNet.SWIGPendingException.Pending) throw CommonDotNet.SWIGPendingException.Retrieve();
  }

  public bool ContainsKey(uint key) {
    bool ret = CommonDotNet.MapUint32VectorUint8_ContainsKey(swigCPtr, key);
    return ret;
  }

  public void Add(uint key, VectorUint8 val) {
    CommonDotNet.MapUint32VectorUint8_Add(swigCPtr, key, VectorUint8.getCPtr(val));
    if (CommonDotNet.SWIGPendingException.Pending) throw CommonDotNet.SWIGPendingException.Retrieve();
  }

  public bool Remove(uint key) {
    bool ret = CommonDotNet.MapUint32VectorUint8_Remove(swigCPtr, key);
    return ret;
  }

  private IntPtr create_iterator_begin() {
    IntPtr ret = CommonDotNet.MapUint32VectorUint8_create_iterator_begin(swigCPtr);
    return ret;
  }

  private uint get_next_key(IntPtr swigiterator) {
    // Keys calls this once per element on the same iterator and expects a different key each time.
    uint ret = CommonDotNet.MapUint32VectorUint8_get_next_key(swigCPtr, swigiterator);
    return ret;
  }

  private void destroy_iterator(IntPtr swigiterator) {
    CommonDotNet.MapUint32VectorUint8_destroy_iterator(swigCPtr, swigiterator);
  }

}

}
