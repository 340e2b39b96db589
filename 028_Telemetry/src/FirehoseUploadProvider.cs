/*
 * Wraps a native upload provider that sends byte data, singly or in batches, with optional
 * timeouts and proxy settings. Construction yields two handles: the base IUploadProvider wrapper
 * gets an upcast pointer and this class keeps the original one, each with its own ownership flag.
 * Every call goes through the original pointer and then raises any error the native side left
 * pending before the result is returned. Dispose deletes the derived native object first and then
 * lets the base class release its own handle.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

/**
 * @brief FirehoseUploadProvider upload provider
 *
 * Use this upload provider to upload telemetry data to AWS using Kinesis.
 */
public class FirehoseUploadProvider : IUploadProvider {
  private HandleRef swigCPtr;
  /// <summary>
  /// Covers only the pointer held in this class; the base wrapper was given the upcast pointer with
  /// ownership of its own.
  /// </summary>
  private bool swigCMemOwnDerived;

  /// <summary>
  /// The base wrapper always receives ownership true, even when cMemoryOwn is false, so only
  /// swigCMemOwnDerived reflects the caller's flag.
  /// </summary>
  internal FirehoseUploadProvider(IntPtr cPtr, bool cMemoryOwn) : base(TelemetryDotNetSharedPINVOKE.FirehoseUploadProvider_SWIGSmartPtrUpcast(cPtr), true) {
    swigCMemOwnDerived = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(FirehoseUploadProvider obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~FirehoseUploadProvider() {
    Dispose();
  }

  public override void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnDerived) {
          swigCMemOwnDerived = false;
          TelemetryDotNetSharedPINVOKE.delete_FirehoseUploadProvider(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
      // The base class is disposed last, after the derived handle has been zeroed, and still
      // inside this lock.
      base.Dispose();
    }
  }

  /**
   * @brief Constructor
   *
   * @param accessKey the AWS access key id
   *
   * @param secretKey the AWS secret access key
   *
   * @param deliveryStream the firehose delivery stream name
   */
  public FirehoseUploadProvider(string accessKey, string secretKey, string deliveryStream) : this(TelemetryDotNetSharedPINVOKE.new_FirehoseUploadProvider__SWIG_0(accessKey, secretKey, deliveryStream), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public FirehoseUploadProvider() : this(TelemetryDotNetSharedPINVOKE.new_FirehoseUploadProvider__SWIG_1(), true) {
  }

  /**
   * @brief Set the proxy configuration
   *
   * @param proxy the proxy configuration
   */
  public override void setProxy(Proxy proxy) {
    TelemetryDotNetSharedPINVOKE.FirehoseUploadProvider_setProxy(swigCPtr, Proxy.getCPtr(proxy));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  /**
   * @brief Upload provider to Firehose
   *
   * @data a byte array
   *
   * @timeout timeout for upload
   *
   * @result boolean on success/failure.
   */
  public override bool uploadData(Common.VectorUint8 data, Common.optionalChronoMilliseconds optTimeout) {
    bool ret = TelemetryDotNetSharedPINVOKE.FirehoseUploadProvider_uploadData__SWIG_0(swigCPtr, Common.VectorUint8.getCPtr(data), Common.optionalChronoMilliseconds.getCPtr(optTimeout));
    // The pending-error check runs before ret is returned, so a native error surfaces as an
    // exception and the boolean result is discarded.
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// This overload calls a native entry point that takes no timeout argument, rather than passing
  /// an empty optional.
  /// </summary>
  public override bool uploadData(Common.VectorUint8 data) {
    bool ret = TelemetryDotNetSharedPINVOKE.FirehoseUploadProvider_uploadData__SWIG_1(swigCPtr, Common.VectorUint8.getCPtr(data));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override Common.MapUint32VectorUint8 buildUploadDataBatch(Common.MapUint32VectorUint8 data) {
    // Returns a new map wrapper marked as owner; the input map is passed by handle and stays with
    // the caller's wrapper, which the caller still disposes.
    Common.MapUint32VectorUint8 ret = new Common.MapUint32VectorUint8(TelemetryDotNetSharedPINVOKE.FirehoseUploadProvider_buildUploadDataBatch(swigCPtr, Common.MapUint32VectorUint8.getCPtr(data)), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override Common.VectorUint32 uploadDataBatch(Common.MapUint32VectorUint8 data, Common.optionalChronoMilliseconds optTimeout) {
    // The result vector is wrapped with ownership, so each call hands the caller one more native
    // object to dispose.
    Common.VectorUint32 ret = new Common.VectorUint32(TelemetryDotNetSharedPINVOKE.FirehoseUploadProvider_uploadDataBatch__SWIG_0(swigCPtr, Common.MapUint32VectorUint8.getCPtr(data), Common.optionalChronoMilliseconds.getCPtr(optTimeout)), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override Common.VectorUint32 uploadDataBatch(Common.MapUint32VectorUint8 data) {
    Common.VectorUint32 ret = new Common.VectorUint32(TelemetryDotNetSharedPINVOKE.FirehoseUploadProvider_uploadDataBatch__SWIG_1(swigCPtr, Common.MapUint32VectorUint8.getCPtr(data)), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
