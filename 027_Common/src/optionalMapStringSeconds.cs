/*
 * Wraps a native optional map from strings to durations. get returns a new owning
 * MapStringChronoSeconds on each call, and makeOptional takes the map by handle.
 */
namespace Common {

using global::System;
using global::System.Runtime.InteropServices;

public class optionalMapStringSeconds : global::System.IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal optionalMapStringSeconds(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(optionalMapStringSeconds obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~optionalMapStringSeconds() {
    Dispose();
  }

  public virtual void Dispose() {
    // Clearing swigCMemOwn before delete_optionalMapStringSeconds means a second Dispose or the
    // finalizer skips deletion.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CommonDotNet.delete_optionalMapStringSeconds(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual MapStringChronoSeconds get() {
    // Each call wraps the returned pointer with ownership true, so every map returned here needs
    // its own disposal, separate from this optional.
    MapStringChronoSeconds ret = new MapStringChronoSeconds(CommonDotNet.optionalMapStringSeconds_get(swigCPtr), true);
    return ret;
  }

  public virtual bool isPresent() {
    bool ret = CommonDotNet.optionalMapStringSeconds_isPresent(swigCPtr);
    return ret;
  }

  public static optionalMapStringSeconds makeOptional(MapStringChronoSeconds v) {
    // The map goes in through getCPtr, so null becomes a zero handle; a pending native exception
    // is thrown after the owning wrapper exists.
    optionalMapStringSeconds ret = new optionalMapStringSeconds(CommonDotNet.optionalMapStringSeconds_makeOptional(MapStringChronoSeconds.getCPtr(v)), true);
    if (CommonDotNet.SWIGPendingException.Pending) throw CommonDotNet.SWIGPendingException.Retrieve();
    return ret;
  }

  public static optionalMapStringSeconds none() {
    optionalMapStringSeconds ret = new optionalMapStringSeconds(CommonDotNet.optionalMapStringSeconds_none(), true);
    return ret;
  }

  public optionalMapStringSeconds() : this(CommonDotNet.new_optionalMapStringSeconds(), true) {
  }

}

}
