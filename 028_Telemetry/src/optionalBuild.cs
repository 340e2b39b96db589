/*
 * Wraps a native optional Build record. makeOptional(v) wraps v, none() and the default
 * constructor take no value, isPresent() is the test, and get() returns the value as a new owned
 * Build. Every instance owns its native object except one wrapped from a pointer with ownership
 * false.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

using Common;

/// <summary>
/// Native optional Build record.
/// </summary>
public class optionalBuild : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal optionalBuild(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(optionalBuild obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~optionalBuild() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_optionalBuild(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Nothing here checks for presence or for a pending native exception, so call isPresent() first.
  /// </summary>
  public virtual Build get() {
    Build ret = new Build(TelemetryDotNetSharedPINVOKE.optionalBuild_get(swigCPtr), true);
    return ret;
  }

  public virtual bool isPresent() {
    bool ret = TelemetryDotNetSharedPINVOKE.optionalBuild_isPresent(swigCPtr);
    return ret;
  }

  public static optionalBuild makeOptional(Build v) {
    // A null Build is passed as a zero handle, and a pending native exception from this call is
    // rethrown before returning.
    optionalBuild ret = new optionalBuild(TelemetryDotNetSharedPINVOKE.optionalBuild_makeOptional(Build.getCPtr(v)), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static optionalBuild none() {
    optionalBuild ret = new optionalBuild(TelemetryDotNetSharedPINVOKE.optionalBuild_none(), true);
    return ret;
  }

  public optionalBuild() : this(TelemetryDotNetSharedPINVOKE.new_optionalBuild(), true) {
  }

}

}
