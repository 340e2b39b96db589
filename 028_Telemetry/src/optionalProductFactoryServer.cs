/*
 * Wraps a native optional value that may hold a Server. makeOptional builds one from a Server,
 * none and the default constructor build others, isPresent reports whether a value is held, and
 * get wraps the held Server. Every wrapper created here owns its native object, which Dispose or
 * the finalizer deletes once.
 */
using System;
using System.Runtime.InteropServices;

namespace Telemetry {

public class optionalProductFactoryServer : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal optionalProductFactoryServer(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(optionalProductFactoryServer obj) {
    // A null wrapper reaches native code as a zero handle.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~optionalProductFactoryServer() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // Clearing ownership before the delete keeps it from running twice.
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_optionalProductFactoryServer(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual Server get() {
    // Each call returns a new Server wrapper that owns its native object and needs its own
    // Dispose.
    Server ret = new Server(TelemetryDotNetSharedPINVOKE.optionalProductFactoryServer_get(swigCPtr), true);
    return ret;
  }

  public virtual bool isPresent() {
    bool ret = TelemetryDotNetSharedPINVOKE.optionalProductFactoryServer_isPresent(swigCPtr);
    return ret;
  }

  public static optionalProductFactoryServer makeOptional(Server v) {
    // A null v becomes a zero handle, and any error the native call left pending is thrown before
    // the result is returned.
    optionalProductFactoryServer ret = new optionalProductFactoryServer(TelemetryDotNetSharedPINVOKE.optionalProductFactoryServer_makeOptional(Server.getCPtr(v)), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static optionalProductFactoryServer none() {
    optionalProductFactoryServer ret = new optionalProductFactoryServer(TelemetryDotNetSharedPINVOKE.optionalProductFactoryServer_none(), true);
    return ret;
  }

  public optionalProductFactoryServer() : this(TelemetryDotNetSharedPINVOKE.new_optionalProductFactoryServer(), true) {
  }

}

}
