/*
 * Wraps a native optional value that may hold a Site. makeOptional builds one from a Site, none
 * and the default constructor build others, isPresent tells whether a value is held, and get wraps
 * the held Site. Each wrapper created here owns its native object and deletes it once on Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace Telemetry {

public class optionalProductFactorySite : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal optionalProductFactorySite(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(optionalProductFactorySite obj) {
    // Null maps to a zero handle when passed to native calls.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~optionalProductFactorySite() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // The ownership flag is cleared first, so the delete happens only once.
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_optionalProductFactorySite(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual Site get() {
    // Each call yields a new owning Site wrapper that must be disposed separately.
    Site ret = new Site(TelemetryDotNetSharedPINVOKE.optionalProductFactorySite_get(swigCPtr), true);
    return ret;
  }

  public virtual bool isPresent() {
    bool ret = TelemetryDotNetSharedPINVOKE.optionalProductFactorySite_isPresent(swigCPtr);
    return ret;
  }

  public static optionalProductFactorySite makeOptional(Site v) {
    // Site.getCPtr sends a null v as a zero handle; a pending native error is thrown after the
    // call.
    optionalProductFactorySite ret = new optionalProductFactorySite(TelemetryDotNetSharedPINVOKE.optionalProductFactorySite_makeOptional(Site.getCPtr(v)), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static optionalProductFactorySite none() {
    optionalProductFactorySite ret = new optionalProductFactorySite(TelemetryDotNetSharedPINVOKE.optionalProductFactorySite_none(), true);
    return ret;
  }

  public optionalProductFactorySite() : this(TelemetryDotNetSharedPINVOKE.new_optionalProductFactorySite(), true) {
  }

}

}
