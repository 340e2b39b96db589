/*
 * Wraps a native customer record with one optional value, creating and owning the native object in
 * its constructor and handing the value back as a new owning wrapper on each read.
 */
using System;
using System.Runtime.InteropServices;

namespace Telemetry {

/// <summary>
/// Holds a single optionalCustomerTorritix value.
/// </summary>
public class Customer : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Customer(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Customer obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~Customer() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_Customer(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// A null torritix is sent as a zero handle; any exception the native constructor left pending is
  /// thrown right after.
  /// </summary>
  public Customer(optionalCustomerTorritix torritix) : this(TelemetryDotNetSharedPINVOKE.new_Customer(optionalCustomerTorritix.getCPtr(torritix)), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public optionalCustomerTorritix torritix() {
    // The returned wrapper owns its native object, so the caller should dispose it.
    optionalCustomerTorritix ret = new optionalCustomerTorritix(TelemetryDotNetSharedPINVOKE.Customer_torritix(swigCPtr), true);
    return ret;
  }

}

}
