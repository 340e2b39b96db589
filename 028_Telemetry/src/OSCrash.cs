/*
 * Wraps a native crash record behind a handle. The public constructor sends a timestamp, report
 * id, code, parameter list and optional dump and driver values to
 * TelemetryDotNetSharedPINVOKE.new_OSCrash, and each getter reads one value back through the same
 * handle. Objects returned by the getters own what the native call handed back, so each one needs
 * its own Dispose. Dispose, or the finalizer as a fallback, deletes the native record once.
 */
using System;
using System.Runtime.InteropServices;

namespace Telemetry {

public class OSCrash : IDisposable {
  /// <summary>
  /// Native pointer paired with this wrapper; it becomes a zero handle after Dispose, which later
  /// Dispose calls test for.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// When true, Dispose deletes the native object; the public constructor passes true.
  /// </summary>
  protected bool swigCMemOwn;

  internal OSCrash(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    // Pairing the pointer with this keeps the wrapper reachable while a native call using swigCPtr
    // runs, so the finalizer cannot free the object mid-call.
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(OSCrash obj) {
    // A null wrapper becomes a zero handle, which is what the native side receives for a missing
    // argument.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~OSCrash() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // Ownership is cleared before the delete, so no later Dispose can delete the same object
          // again.
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_OSCrash(swigCPtr);
        }
        // Zeroing the handle turns every later Dispose into a no-op; a non-owning wrapper only
        // drops its pointer here.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// utcTimestamp is sent as whole milliseconds, because the UInt64 cast truncates
  /// TotalMilliseconds: 15007 ticks is 1.5007 ms and becomes 1. Null optional arguments go over as
  /// zero handles through getCPtr.
  /// </summary>
  public OSCrash(System.TimeSpan utcTimestamp, string reportId, string code, Common.String_Vector parameters, Common.optionalString dumpPath, Common.optionalChronoMilliseconds bsodTimestamp, Common.optionalString probableCauseDevice, Common.optionalString probableCauseDriver, Common.optionalUint32 probableCauseDriverTimestamp, Common.optionalString probableCauseDriverChecksum, Common.optionalString currentDriver, Common.optionalUint32 currentDriverTimestamp, Common.optionalString currentDriverChecksum, Common.optionalString currentDriverVersion, Common.optionalString currentDriverVendor) : this(TelemetryDotNetSharedPINVOKE.new_OSCrash((System.UInt64)utcTimestamp.TotalMilliseconds, reportId, code, Common.String_Vector.getCPtr(parameters), Common.optionalString.getCPtr(dumpPath), Common.optionalChronoMilliseconds.getCPtr(bsodTimestamp), Common.optionalString.getCPtr(probableCauseDevice), Common.optionalString.getCPtr(probableCauseDriver), Common.optionalUint32.getCPtr(probableCauseDriverTimestamp), Common.optionalString.getCPtr(probableCauseDriverChecksum), Common.optionalString.getCPtr(currentDriver), Common.optionalUint32.getCPtr(currentDriverTimestamp), Common.optionalString.getCPtr(currentDriverChecksum), Common.optionalString.getCPtr(currentDriverVersion), Common.optionalString.getCPtr(currentDriverVendor)), true) {
    // A failure reported by the native constructor is thrown here, so the caller gets the
    // exception instead of the new instance.
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public System.TimeSpan utcTimestamp() {
    // Reverses the constructor's conversion: a stored 1500 comes back as 1.5 seconds, and any
    // sub-millisecond part was already lost.
    System.TimeSpan ret = System.TimeSpan.FromMilliseconds(TelemetryDotNetSharedPINVOKE.OSCrash_utcTimestamp(swigCPtr));
    return ret;
  }

  public string reportId() {
    IntPtr retArrayHandle = TelemetryDotNetSharedPINVOKE.OSCrash_reportId(swigCPtr);
    // The UTF-16 text is copied into a managed string before the native buffer is released, so the
    // release must stay after this line. A zero pointer yields null.
    String ret = Marshal.PtrToStringUni(retArrayHandle);
    HandleRef optionalArrayHandleRef = new HandleRef(null, retArrayHandle);
    Common.CommonDotNet.DeleteArrayMemory(optionalArrayHandleRef);
    return ret;
  }

  public string code() {
    IntPtr retArrayHandle = TelemetryDotNetSharedPINVOKE.OSCrash_code(swigCPtr);
    String ret = Marshal.PtrToStringUni(retArrayHandle);
    HandleRef optionalArrayHandleRef = new HandleRef(null, retArrayHandle);
    Common.CommonDotNet.DeleteArrayMemory(optionalArrayHandleRef);
    return ret;
  }

  public Common.String_Vector parameters() {
    // The returned wrapper owns the native object it was given and deletes it on Dispose, so each
    // call yields a separate object for the caller to dispose.
    Common.String_Vector ret = new Common.String_Vector(TelemetryDotNetSharedPINVOKE.OSCrash_parameters(swigCPtr), true);
    return ret;
  }

  public Common.optionalString dumpPath() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.OSCrash_dumpPath(swigCPtr), true);
    return ret;
  }

  public Common.optionalChronoMilliseconds bsodTimestamp() {
    Common.optionalChronoMilliseconds ret = new Common.optionalChronoMilliseconds(TelemetryDotNetSharedPINVOKE.OSCrash_bsodTimestamp(swigCPtr), true);
    return ret;
  }

  public Common.optionalString probableCauseDevice() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.OSCrash_probableCauseDevice(swigCPtr), true);
    return ret;
  }

  public Common.optionalString probableCauseDriver() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.OSCrash_probableCauseDriver(swigCPtr), true);
    return ret;
  }

  public Common.optionalUint32 probableCauseDriverTimestamp() {
    // Optional uint32 and millisecond values use their own wrapper types but follow the same
    // ownership rule as the strings.
    Common.optionalUint32 ret = new Common.optionalUint32(TelemetryDotNetSharedPINVOKE.OSCrash_probableCauseDriverTimestamp(swigCPtr), true);
    return ret;
  }

  public Common.optionalString probableCauseDriverChecksum() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.OSCrash_probableCauseDriverChecksum(swigCPtr), true);
    return ret;
  }

  public Common.optionalString currentDriver() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.OSCrash_currentDriver(swigCPtr), true);
    return ret;
  }

  public Common.optionalUint32 currentDriverTimestamp() {
    Common.optionalUint32 ret = new Common.optionalUint32(TelemetryDotNetSharedPINVOKE.OSCrash_currentDriverTimestamp(swigCPtr), true);
    return ret;
  }

  public Common.optionalString currentDriverChecksum() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.OSCrash_currentDriverChecksum(swigCPtr), true);
    return ret;
  }

  public Common.optionalString currentDriverVersion() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.OSCrash_currentDriverVersion(swigCPtr), true);
    return ret;
  }

  public Common.optionalString currentDriverVendor() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.OSCrash_currentDriverVendor(swigCPtr), true);
    return ret;
  }

}

}
