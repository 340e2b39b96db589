/*
 * Wraps a native optional value that may hold a Factory. makeOptional builds one from a Factory,
 * none and the default constructor build others, isPresent tells whether a value is held, and get
 * wraps the held Factory. Each wrapper made here owns its native object and deletes it on Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace Telemetry {

public class optionalProductFactory : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal optionalProductFactory(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(optionalProductFactory obj) {
    // Null becomes a zero handle for native calls.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~optionalProductFactory() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // The flag is reset before the delete, so a repeated Dispose cannot free the object
          // again.
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_optionalProductFactory(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual Factory get() {
    // Returns a new owning Factory wrapper each call; dispose each one.
    Factory ret = new Factory(TelemetryDotNetSharedPINVOKE.optionalProductFactory_get(swigCPtr), true);
    return ret;
  }

  public virtual bool isPresent() {
    bool ret = TelemetryDotNetSharedPINVOKE.optionalProductFactory_isPresent(swigCPtr);
    return ret;
  }

  public static optionalProductFactory makeOptional(Factory v) {
    // Factory.getCPtr turns a null v into a zero handle; a pending native error is thrown after
    // the call.
    optionalProductFactory ret = new optionalProductFactory(TelemetryDotNetSharedPINVOKE.optionalProductFactory_makeOptional(Factory.getCPtr(v)), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static optionalProductFactory none() {
    optionalProductFactory ret = new optionalProductFactory(TelemetryDotNetSharedPINVOKE.optionalProductFactory_none(), true);
    return ret;
  }

  public optionalProductFactory() : this(TelemetryDotNetSharedPINVOKE.new_optionalProductFactory(), true) {
  }

}

}
