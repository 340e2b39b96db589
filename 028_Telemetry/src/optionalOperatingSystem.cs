/*
 * Wraps a native optional holding a Windows operating-system record. makeOptional(v) stores v,
 * none() and the default constructor take no value, isPresent() is the test, and get() returns a
 * new owned Windows wrapper.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

using Common;

/// <summary>
/// Native optional operating-system record (the Windows details).
/// </summary>
public class optionalOperatingSystem : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal optionalOperatingSystem(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(optionalOperatingSystem obj) {
    // Passing null where an optionalOperatingSystem is expected sends a zero handle to native
    // code.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~optionalOperatingSystem() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_optionalOperatingSystem(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual Windows get() {
    // Each call makes a fresh owned wrapper, so every Windows object returned must be disposed
    // separately.
    Windows ret = new Windows(TelemetryDotNetSharedPINVOKE.optionalOperatingSystem_get(swigCPtr), true);
    return ret;
  }

  public virtual bool isPresent() {
    bool ret = TelemetryDotNetSharedPINVOKE.optionalOperatingSystem_isPresent(swigCPtr);
    return ret;
  }

  public static optionalOperatingSystem makeOptional(Windows v) {
    // The handle of v is read at call time, and a pending native exception from this call is
    // rethrown before the new wrapper is returned.
    optionalOperatingSystem ret = new optionalOperatingSystem(TelemetryDotNetSharedPINVOKE.optionalOperatingSystem_makeOptional(Windows.getCPtr(v)), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static optionalOperatingSystem none() {
    optionalOperatingSystem ret = new optionalOperatingSystem(TelemetryDotNetSharedPINVOKE.optionalOperatingSystem_none(), true);
    return ret;
  }

  public optionalOperatingSystem() : this(TelemetryDotNetSharedPINVOKE.new_optionalOperatingSystem(), true) {
  }

}

}
