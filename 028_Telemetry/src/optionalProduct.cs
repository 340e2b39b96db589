/*
 * Wraps a native optional value that may hold a Product. makeOptional builds one from a Product,
 * none and the default constructor build others, isPresent reports whether a value is held, and
 * get wraps the held Product. Every wrapper created here owns its native object.
 */
using System;
using System.Runtime.InteropServices;

namespace Telemetry {

public class optionalProduct : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal optionalProduct(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(optionalProduct obj) {
    // A null optionalProduct is passed to native code as a zero handle.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~optionalProduct() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          // Ownership is cleared first so the delete runs at most once.
          TelemetryDotNetSharedPINVOKE.delete_optionalProduct(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual Product get() {
    // The Product wrapper owns what the native call returned and needs its own Dispose.
    Product ret = new Product(TelemetryDotNetSharedPINVOKE.optionalProduct_get(swigCPtr), true);
    return ret;
  }

  public virtual bool isPresent() {
    bool ret = TelemetryDotNetSharedPINVOKE.optionalProduct_isPresent(swigCPtr);
    return ret;
  }

  public static optionalProduct makeOptional(Product v) {
    // A null v reaches native code as a zero handle; any native error is thrown right after the
    // call.
    optionalProduct ret = new optionalProduct(TelemetryDotNetSharedPINVOKE.optionalProduct_makeOptional(Product.getCPtr(v)), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static optionalProduct none() {
    optionalProduct ret = new optionalProduct(TelemetryDotNetSharedPINVOKE.optionalProduct_none(), true);
    return ret;
  }

  public optionalProduct() : this(TelemetryDotNetSharedPINVOKE.new_optionalProduct(), true) {
  }

}

}
