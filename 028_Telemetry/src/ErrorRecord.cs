/*
 * Wraps a native error record with a required component name and optional source, code, message,
 * description and details. The public constructor hands these to the native constructor and owns
 * the pointer it returns. No timestamp is passed in, yet utcTimestamp still reads one back from
 * the native object. Each getter calls one native accessor, and Dispose, run directly or by the
 * finalizer, deletes the native object once and zeroes the handle.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

public class ErrorRecord : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ErrorRecord(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ErrorRecord obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ErrorRecord() {
    Dispose();
  }

  public virtual void Dispose() {
    // The lock serialises Dispose calls on the same object. The zero-handle test means a repeat
    // call does nothing but call SuppressFinalize again.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_ErrorRecord(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public ErrorRecord(string component, Common.optionalString source, Common.optionalInt64 code, Common.optionalString message, Common.optionalString description, Common.optionalString details) : this(TelemetryDotNetSharedPINVOKE.new_ErrorRecord(component, Common.optionalString.getCPtr(source), Common.optionalInt64.getCPtr(code), Common.optionalString.getCPtr(message), Common.optionalString.getCPtr(description), Common.optionalString.getCPtr(details)), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public TimeSpan utcTimestamp() {
    // The native value is converted to double and read as milliseconds, so a raw 1500 gives a
    // TimeSpan of 1.5 seconds.
    TimeSpan ret = TimeSpan.FromMilliseconds((double)TelemetryDotNetSharedPINVOKE.ErrorRecord_utcTimestamp(swigCPtr));
    return ret;
  }

  public string component() {
	IntPtr result = TelemetryDotNetSharedPINVOKE.ErrorRecord_component(swigCPtr);
	string ret = Marshal.PtrToStringUni(result);
	HandleRef pResult = new HandleRef(null, result);
	Common.CommonDotNet.DeleteArrayMemory(pResult);
	return ret;
  }

  public Common.optionalString source() {
    // The true flag marks the returned wrapper as owner of the native object behind it, so the
    // caller is responsible for disposing it.
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.ErrorRecord_source(swigCPtr), true);
    return ret;
  }

  public Common.optionalInt64 code() {
    Common.optionalInt64 ret = new Common.optionalInt64(TelemetryDotNetSharedPINVOKE.ErrorRecord_code(swigCPtr), true);
    return ret;
  }

  public Common.optionalString message() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.ErrorRecord_message(swigCPtr), true);
    return ret;
  }

  public Common.optionalString description() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.ErrorRecord_description(swigCPtr), true);
    return ret;
  }

  public Common.optionalString details() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.ErrorRecord_details(swigCPtr), true);
    return ret;
  }

}

}
