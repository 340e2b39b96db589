/*
 * Wraps a native exception record built from a required message, optional source, data and source
 * details, and a string vector holding the stack trace. The constructor converts each wrapper
 * argument to its raw handle and keeps ownership of the native object returned. Getters read
 * single fields back, and Dispose releases the native object once, from an explicit call or from
 * the finalizer.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

public class ExceptionRecord : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ExceptionRecord(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ExceptionRecord obj) {
    // A null wrapper maps to a zero handle instead of throwing, so null arguments reach native
    // code as zero pointers.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ExceptionRecord() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_ExceptionRecord(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public ExceptionRecord(string message, Common.optionalString source, Common.String_Vector stackTrace, Common.optionalString data, Common.optionalString sourceDetails) : this(TelemetryDotNetSharedPINVOKE.new_ExceptionRecord(message, Common.optionalString.getCPtr(source), Common.String_Vector.getCPtr(stackTrace), Common.optionalString.getCPtr(data), Common.optionalString.getCPtr(sourceDetails)), true) {
    // A pending native error is raised only after this() has stored the pointer, so the partly
    // built wrapper is still finalized and disposed.
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public TimeSpan utcTimestamp() {
    TimeSpan ret = TimeSpan.FromMilliseconds((double)TelemetryDotNetSharedPINVOKE.ExceptionRecord_utcTimestamp(swigCPtr));
    return ret;
  }

  public string message() {
	IntPtr result = TelemetryDotNetSharedPINVOKE.ExceptionRecord_message(swigCPtr);
	string ret = Marshal.PtrToStringUni(result);
	HandleRef pResult = new HandleRef(null, result);
	Common.CommonDotNet.DeleteArrayMemory(pResult);
	return ret;
  }

  public Common.optionalString source() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.ExceptionRecord_source(swigCPtr), true);
    return ret;
  }

  public Common.String_Vector stackTrace() {
    // Each call builds a new String_Vector wrapper marked as owner, so every returned vector needs
    // its own disposal.
    Common.String_Vector ret = new Common.String_Vector(TelemetryDotNetSharedPINVOKE.ExceptionRecord_stackTrace(swigCPtr), true);
    return ret;
  }

  public Common.optionalString data() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.ExceptionRecord_data(swigCPtr), true);
    return ret;
  }

  public Common.optionalString sourceDetails() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.ExceptionRecord_sourceDetails(swigCPtr), true);
    return ret;
  }

}

}
