/*
 * Wraps a native proxy settings record whose host, port, user name and password are each optional
 * values. Properties read and write the native fields directly. Getters hand back non-owning
 * wrappers, while the proxy itself owns and frees its native record through Dispose or the
 * finalizer.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

public class Proxy : global::System.IDisposable {
  internal HandleRef swigCPtr;
  /// <summary>
  /// Only when this is true does Dispose call the native delete.
  /// </summary>
  protected bool swigCMemOwn;

  internal Proxy(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Proxy obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~Proxy() {
    // Finalization reuses Dispose so an undisposed proxy still frees its native record.
    Dispose();
  }

  public virtual void Dispose() {
    // Serializes disposal. The flag is cleared before delete so a second call cannot free the
    // record again.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_Proxy(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public Common.optionalString Host {
    set {
      // Writes through the given optional value's native handle. No managed copy is kept here.
      TelemetryDotNetSharedPINVOKE.Proxy_Host_set(swigCPtr, Common.optionalString.getCPtr(value));
    } 
    get {
      IntPtr cPtr = TelemetryDotNetSharedPINVOKE.Proxy_Host_get(swigCPtr);
      // The wrapper is created without ownership, so its Dispose never deletes the native value. A
      // zero pointer gives null.
      Common.optionalString ret = (cPtr == IntPtr.Zero) ? null : new Common.optionalString(cPtr, false);
      return ret;
    } 
  }

  public Common.optionalUint32 Port {
    set {
      TelemetryDotNetSharedPINVOKE.Proxy_Port_set(swigCPtr, Common.optionalUint32.getCPtr(value));
    } 
    get {
      IntPtr cPtr = TelemetryDotNetSharedPINVOKE.Proxy_Port_get(swigCPtr);
      // Same non-owning wrapping as Host, applied to the optional port value.
      Common.optionalUint32 ret = (cPtr == IntPtr.Zero) ? null : new Common.optionalUint32(cPtr, false);
      return ret;
    } 
  }

  public Common.optionalString UserName {
    set {
      TelemetryDotNetSharedPINVOKE.Proxy_UserName_set(swigCPtr, Common.optionalString.getCPtr(value));
    } 
    get {
      IntPtr cPtr = TelemetryDotNetSharedPINVOKE.Proxy_UserName_get(swigCPtr);
      // Non-owning wrapper, as for Host. A zero native pointer maps to null.
      Common.optionalString ret = (cPtr == IntPtr.Zero) ? null : new Common.optionalString(cPtr, false);
      return ret;
    } 
  }

  public Common.optionalString Password {
    set {
      TelemetryDotNetSharedPINVOKE.Proxy_Password_set(swigCPtr, Common.optionalString.getCPtr(value));
    } 
    get {
      IntPtr cPtr = TelemetryDotNetSharedPINVOKE.Proxy_Password_get(swigCPtr);
      // Non-owning wrapper over the native password field. A zero pointer maps to null.
      Common.optionalString ret = (cPtr == IntPtr.Zero) ? null : new Common.optionalString(cPtr, false);
      return ret;
    } 
  }

  /// <summary>
  /// Creates a native proxy with default field values and takes ownership of it.
  /// </summary>
  public Proxy() : this(TelemetryDotNetSharedPINVOKE.new_Proxy(), true) {
  }

}

}
