/*
 * Wraps a native upload provider specialised from IUploadProvider, forwarding proxy setup, single
 * uploads and batch uploads to the native object. Each instance holds two native handles: its own
 * pointer here and an upcast pointer held by the base class. Dispose releases its own pointer
 * first and then delegates to the base. Every forwarding method rethrows any native error left
 * pending by the call.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

public class S3UploadProvider : IUploadProvider {
  /// <summary>
  /// Pointer to the native object as this class's own type. It is kept separate from the base
  /// class's upcast pointer.
  /// </summary>
  internal HandleRef swigCPtr;
  /// <summary>
  /// Ownership flag for the derived pointer only. The base class tracks ownership of its upcast
  /// pointer on its own.
  /// </summary>
  internal bool swigCMemOwnDerived;

  /// <summary>
  /// The base constructor runs first and receives an upcast of the same native pointer with
  /// ownership true. Only after that are the derived handle and flag set.
  /// </summary>
  internal S3UploadProvider(IntPtr cPtr, bool cMemoryOwn) : base(TelemetryDotNetSharedPINVOKE.S3UploadProvider_SWIGSmartPtrUpcast(cPtr), true) {
    swigCMemOwnDerived = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(S3UploadProvider obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~S3UploadProvider() {
    // Finalization goes through Dispose, which also runs base.Dispose, so both handles are
    // released.
    Dispose();
  }

  public override void Dispose() {
    // Releases the derived pointer under the lock, clearing the flag before the delete so it
    // cannot be freed twice.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnDerived) {
          swigCMemOwnDerived = false;
          TelemetryDotNetSharedPINVOKE.delete_S3UploadProvider(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
      // Called after the derived cleanup so the base can release its upcast pointer. Skipping it
      // would leave that handle and its ownership untouched.
      base.Dispose();
    }
  }

  /// <summary>
  /// All five strings go to native construction, and the result is adopted with ownership. A
  /// pending native error throws out of the constructor.
  /// </summary>
  public S3UploadProvider(string accessKey, string secretKey, string regionName, string bucketName, string keyPrefix) : this(TelemetryDotNetSharedPINVOKE.new_S3UploadProvider__SWIG_0(accessKey, secretKey, regionName, bucketName, keyPrefix), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Parameterless form. Construction still goes through the native side, and the wrapper owns the
  /// result.
  /// </summary>
  public S3UploadProvider() : this(TelemetryDotNetSharedPINVOKE.new_S3UploadProvider__SWIG_1(), true) {
  }

  public override void setProxy(Proxy proxy) {
    // Passes the proxy's native handle. A null proxy becomes a zero handle through Proxy.getCPtr.
    TelemetryDotNetSharedPINVOKE.S3UploadProvider_setProxy(swigCPtr, Proxy.getCPtr(proxy));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public override bool uploadData(Common.VectorUint8 data, Common.optionalChronoMilliseconds optTimeout) {
    // Overload with an optional timeout. Both arguments go over as native handles, and the native
    // bool is returned unless an error is pending.
    bool ret = TelemetryDotNetSharedPINVOKE.S3UploadProvider_uploadData__SWIG_0(swigCPtr, Common.VectorUint8.getCPtr(data), Common.optionalChronoMilliseconds.getCPtr(optTimeout));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool uploadData(Common.VectorUint8 data) {
    // Same as the timeout overload but without passing a timeout.
    bool ret = TelemetryDotNetSharedPINVOKE.S3UploadProvider_uploadData__SWIG_1(swigCPtr, Common.VectorUint8.getCPtr(data));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override Common.MapUint32VectorUint8 buildUploadDataBatch(Common.MapUint32VectorUint8 data) {
    // The returned map wraps a native result that this wrapper owns. It must be disposed, or left
    // to the finalizer, to free it.
    Common.MapUint32VectorUint8 ret = new Common.MapUint32VectorUint8(TelemetryDotNetSharedPINVOKE.S3UploadProvider_buildUploadDataBatch(swigCPtr, Common.MapUint32VectorUint8.getCPtr(data)), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override Common.VectorUint32 uploadDataBatch(Common.MapUint32VectorUint8 data, Common.optionalChronoMilliseconds optTimeout) {
    // Returns an owning wrapper over a native vector of unsigned 32-bit values built from the
    // uint32-keyed batch map.
    Common.VectorUint32 ret = new Common.VectorUint32(TelemetryDotNetSharedPINVOKE.S3UploadProvider_uploadDataBatch__SWIG_0(swigCPtr, Common.MapUint32VectorUint8.getCPtr(data), Common.optionalChronoMilliseconds.getCPtr(optTimeout)), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override Common.VectorUint32 uploadDataBatch(Common.MapUint32VectorUint8 data) {
    // Timeout-free form of uploadDataBatch. The result wrapper likewise owns its native vector.
    Common.VectorUint32 ret = new Common.VectorUint32(TelemetryDotNetSharedPINVOKE.S3UploadProvider_uploadDataBatch__SWIG_1(swigCPtr, Common.MapUint32VectorUint8.getCPtr(data)), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
