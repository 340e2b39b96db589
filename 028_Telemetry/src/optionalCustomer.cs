/*
 * Wraps a native optional Customer record. none() and the default constructor take no value,
 * makeOptional(v) wraps one, and isPresent() is the test to use before get().
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

using Common;

/// <summary>
/// Native optional Customer record.
/// </summary>
public class optionalCustomer : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal optionalCustomer(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(optionalCustomer obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~optionalCustomer() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_optionalCustomer(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual Customer get() {
    // The returned Customer owns its pointer, so each get() yields a wrapper that deletes its
    // native object when disposed, apart from this optional.
    Customer ret = new Customer(TelemetryDotNetSharedPINVOKE.optionalCustomer_get(swigCPtr), true);
    return ret;
  }

  public virtual bool isPresent() {
    bool ret = TelemetryDotNetSharedPINVOKE.optionalCustomer_isPresent(swigCPtr);
    return ret;
  }

  public static optionalCustomer makeOptional(Customer v) {
    // Only makeOptional checks for a pending exception after its native call; get, isPresent and
    // none return without that check.
    optionalCustomer ret = new optionalCustomer(TelemetryDotNetSharedPINVOKE.optionalCustomer_makeOptional(Customer.getCPtr(v)), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static optionalCustomer none() {
    optionalCustomer ret = new optionalCustomer(TelemetryDotNetSharedPINVOKE.optionalCustomer_none(), true);
    return ret;
  }

  public optionalCustomer() : this(TelemetryDotNetSharedPINVOKE.new_optionalCustomer(), true) {
  }

}

}
