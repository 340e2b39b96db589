/*
 * Wraps a native global telemetry record. It bundles optional build, operating-system, customer
 * and product details, several system and board identifiers, and a map of extra attributes. One
 * constructor builds the record from all of these fields except the product, and the other starts
 * from an existing record and adds product specifics. Each getter wraps one native field in a new
 * owning wrapper, and Dispose deletes the owned native object once, whether it is called directly
 * or by the finalizer.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

/**
 * \brief Global telemetry event class
 */
public class Global : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// Set from the constructor argument. A wrapper created with false never deletes the native
  /// object, though Dispose still zeroes its handle.
  /// </summary>
  protected bool swigCMemOwn;

  internal Global(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Global obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~Global() {
    Dispose();
  }

  /// <summary>
  /// After the first call the handle is zero, so any later call only calls SuppressFinalize again.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_Global(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /**
   * \brief Initialization constructor
   */
  public Global(optionalBuild build, optionalOperatingSystem operatingSystem, optionalCustomer customer, Common.optionalString systemGuid, Common.optionalString systemSerial, Common.optionalString systemModel, Common.optionalString systemVersion, Common.optionalString systemFirmwareVersion, Common.optionalString boardSerial, Common.MapStringString otherAttributes) : this(TelemetryDotNetSharedPINVOKE.new_Global__SWIG_0(optionalBuild.getCPtr(build), optionalOperatingSystem.getCPtr(operatingSystem), optionalCustomer.getCPtr(customer), Common.optionalString.getCPtr(systemGuid), Common.optionalString.getCPtr(systemSerial), Common.optionalString.getCPtr(systemModel), Common.optionalString.getCPtr(systemVersion), Common.optionalString.getCPtr(systemFirmwareVersion), Common.optionalString.getCPtr(boardSerial), Common.MapStringString.getCPtr(otherAttributes)), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  /**
   * \brief Copy constructor adding product specifics member
   */
  public Global(Global global, optionalProduct productSpecifics) : this(TelemetryDotNetSharedPINVOKE.new_Global__SWIG_1(Global.getCPtr(global), optionalProduct.getCPtr(productSpecifics)), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public TimeSpan utcTimestamp() {
    // The stored timestamp is read as milliseconds, so a raw value of 60000 yields one minute.
    TimeSpan ret = TimeSpan.FromMilliseconds((double)TelemetryDotNetSharedPINVOKE.Global_utcTimestamp(swigCPtr));
    return ret;
  }

  /**
   * \brief Build-specific details
   */
  public optionalBuild build() {
    optionalBuild ret = new optionalBuild(TelemetryDotNetSharedPINVOKE.Global_build(swigCPtr), true);
    return ret;
  }

  /**
   * OS info
   */
  public optionalOperatingSystem operatingSystem() {
    optionalOperatingSystem ret = new optionalOperatingSystem(TelemetryDotNetSharedPINVOKE.Global_operatingSystem(swigCPtr), true);
    return ret;
  }

  /**
   * \brief Customer/partner
   */
  public optionalCustomer customer() {
    optionalCustomer ret = new optionalCustomer(TelemetryDotNetSharedPINVOKE.Global_customer(swigCPtr), true);
    return ret;
  }

  /**
   * \brief A place to store stuff that's specific to the product.  This can be any sufficiently complex data type.
   */
  public optionalProduct product() {
    // Returns the product specifics added by the copying constructor, wrapped as a new owner of
    // its native object.
    optionalProduct ret = new optionalProduct(TelemetryDotNetSharedPINVOKE.Global_product(swigCPtr), true);
    return ret;
  }

  public Common.optionalString systemGuid() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Global_systemGuid(swigCPtr), true);
    return ret;
  }

  public Common.optionalString systemSerial() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Global_systemSerial(swigCPtr), true);
    return ret;
  }

  public Common.optionalString systemModel() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Global_systemModel(swigCPtr), true);
    return ret;
  }

  public Common.optionalString systemVersion() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Global_systemVersion(swigCPtr), true);
    return ret;
  }

  public Common.optionalString systemFirmwareVersion() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Global_systemFirmwareVersion(swigCPtr), true);
    return ret;
  }

  public Common.optionalString boardSerial() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Global_boardSerial(swigCPtr), true);
    return ret;
  }

  /**
   * \brief Catch-all property bag
   */
  public Common.MapStringString otherAttributes() {
    // The map comes back in a new owning wrapper, so each call adds one more native object for the
    // caller to dispose.
    Common.MapStringString ret = new Common.MapStringString(TelemetryDotNetSharedPINVOKE.Global_otherAttributes(swigCPtr), true);
    return ret;
  }

}

}
