/*
 * Wraps a native parameter set of six optional strings, each read and written directly through
 * native accessor calls. The public constructor creates the native object and owns it, so Dispose
 * or the finalizer deletes it. Getters return wrappers marked as not owning the pointer they hold.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;
using Common;

public class OutOfBandParameters : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal OutOfBandParameters(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Returns a zero handle for a null wrapper instead of reading a field of null.
  /// </summary>
  internal static HandleRef getCPtr(OutOfBandParameters obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~OutOfBandParameters() {
    Dispose();
  }

  /// <summary>
  /// Ownership is cleared before deletion and the handle is zeroed afterwards, so repeated calls,
  /// including the finalizer's, do no further native work. GC.SuppressFinalize runs even when
  /// nothing was owned.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_OutOfBandParameters(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public Common.optionalString model {
    set {
      // Only the value's native handle is passed. This wrapper keeps no managed reference to the
      // value.
      TelemetryDotNetSharedPINVOKE.OutOfBandParameters_model_set(swigCPtr, Common.optionalString.getCPtr(value));
    } 
    get {
      IntPtr cPtr = TelemetryDotNetSharedPINVOKE.OutOfBandParameters_model_get(swigCPtr);
      // A zero pointer maps to null. Otherwise the new wrapper is built with ownership false, so
      // the native field stays owned by this object rather than by the returned wrapper.
      Common.optionalString ret = (cPtr == IntPtr.Zero) ? null : new Common.optionalString(cPtr, false);
      return ret;
    } 
  }

  /// <summary>
  /// Same pattern as model: it writes through the value's handle and reads back a non-owning
  /// wrapper or null.
  /// </summary>
  public Common.optionalString os {
    set {
      TelemetryDotNetSharedPINVOKE.OutOfBandParameters_os_set(swigCPtr, Common.optionalString.getCPtr(value));
    } 
    get {
      IntPtr cPtr = TelemetryDotNetSharedPINVOKE.OutOfBandParameters_os_get(swigCPtr);
      Common.optionalString ret = (cPtr == IntPtr.Zero) ? null : new Common.optionalString(cPtr, false);
      return ret;
    } 
  }

  public Common.optionalString build {
    set {
      TelemetryDotNetSharedPINVOKE.OutOfBandParameters_build_set(swigCPtr, Common.optionalString.getCPtr(value));
    } 
    get {
      IntPtr cPtr = TelemetryDotNetSharedPINVOKE.OutOfBandParameters_build_get(swigCPtr);
      Common.optionalString ret = (cPtr == IntPtr.Zero) ? null : new Common.optionalString(cPtr, false);
      return ret;
    } 
  }

  public Common.optionalString upload {
    set {
      TelemetryDotNetSharedPINVOKE.OutOfBandParameters_upload_set(swigCPtr, Common.optionalString.getCPtr(value));
    } 
    get {
      IntPtr cPtr = TelemetryDotNetSharedPINVOKE.OutOfBandParameters_upload_get(swigCPtr);
      Common.optionalString ret = (cPtr == IntPtr.Zero) ? null : new Common.optionalString(cPtr, false);
      return ret;
    } 
  }

  public Common.optionalString guid {
    set {
      TelemetryDotNetSharedPINVOKE.OutOfBandParameters_guid_set(swigCPtr, Common.optionalString.getCPtr(value));
    } 
    get {
      IntPtr cPtr = TelemetryDotNetSharedPINVOKE.OutOfBandParameters_guid_get(swigCPtr);
      Common.optionalString ret = (cPtr == IntPtr.Zero) ? null : new Common.optionalString(cPtr, false);
      return ret;
    } 
  }

  public Common.optionalString serial {
    set {
      TelemetryDotNetSharedPINVOKE.OutOfBandParameters_serial_set(swigCPtr, Common.optionalString.getCPtr(value));
    } 
    get {
      IntPtr cPtr = TelemetryDotNetSharedPINVOKE.OutOfBandParameters_serial_get(swigCPtr);
      Common.optionalString ret = (cPtr == IntPtr.Zero) ? null : new Common.optionalString(cPtr, false);
      return ret;
    } 
  }

  /// <summary>
  /// Passing true for ownership makes this wrapper responsible for deleting the native object
  /// created here.
  /// </summary>
  public OutOfBandParameters() : this(TelemetryDotNetSharedPINVOKE.new_OutOfBandParameters(), true) {
  }

}

}
