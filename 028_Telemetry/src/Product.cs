/*
 * Wraps a native product record built from an optional product factory value. The wrapper owns
 * that native record and frees it once through Dispose or the finalizer.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

public class Product : global::System.IDisposable {
  internal HandleRef swigCPtr;
  /// <summary>
  /// Delete runs only while this is true. It is protected so subclasses can see ownership.
  /// </summary>
  protected bool swigCMemOwn;

  internal Product(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Product obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~Product() {
    // Routes finalization into Dispose so the native record is freed even without an explicit
    // call.
    Dispose();
  }

  public virtual void Dispose() {
    // The lock, together with clearing the flag before delete, keeps the native record from being
    // freed twice.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_Product(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Native construction runs first, and the new pointer is adopted with ownership. A pending
  /// native error then throws from the constructor.
  /// </summary>
  public Product(Telemetry.optionalProductFactory factory) : this(TelemetryDotNetSharedPINVOKE.new_Product(Telemetry.optionalProductFactory.getCPtr(factory)), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public Telemetry.optionalProductFactory factory() {
    // Each call wraps a fresh native result that the returned object owns, so every returned value
    // holds native memory until it is disposed or collected.
    Telemetry.optionalProductFactory ret = new Telemetry.optionalProductFactory(TelemetryDotNetSharedPINVOKE.Product_factory(swigCPtr), true);
    return ret;
  }

}

}
