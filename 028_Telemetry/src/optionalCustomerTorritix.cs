/*
 * Wraps a native optional holding Torritix customer details. none() and the default constructor
 * take no value, makeOptional(v) wraps one, isPresent() is the test, and get() reads the value.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

using Common;

/// <summary>
/// Native optional Torritix customer details.
/// </summary>
public class optionalCustomerTorritix : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal optionalCustomerTorritix(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(optionalCustomerTorritix obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~optionalCustomerTorritix() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_optionalCustomerTorritix(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual Torritix get() {
    // Every call returns a new owned Torritix wrapper; dispose each one, or its finalizer will
    // delete the native object later.
    Torritix ret = new Torritix(TelemetryDotNetSharedPINVOKE.optionalCustomerTorritix_get(swigCPtr), true);
    return ret;
  }

  public virtual bool isPresent() {
    bool ret = TelemetryDotNetSharedPINVOKE.optionalCustomerTorritix_isPresent(swigCPtr);
    return ret;
  }

  public static optionalCustomerTorritix makeOptional(Torritix v) {
    // A null v is sent as a zero handle. If native code then sets a pending exception, it is
    // thrown before the already-built wrapper is returned, and that wrapper is left for its
    // finalizer.
    optionalCustomerTorritix ret = new optionalCustomerTorritix(TelemetryDotNetSharedPINVOKE.optionalCustomerTorritix_makeOptional(Torritix.getCPtr(v)), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static optionalCustomerTorritix none() {
    optionalCustomerTorritix ret = new optionalCustomerTorritix(TelemetryDotNetSharedPINVOKE.optionalCustomerTorritix_none(), true);
    return ret;
  }

  public optionalCustomerTorritix() : this(TelemetryDotNetSharedPINVOKE.new_optionalCustomerTorritix(), true) {
  }

}

}
