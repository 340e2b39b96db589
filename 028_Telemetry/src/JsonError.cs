/*
 * Wraps a native JSON error record. Building one from a message string creates an owned native
 * object, and the accessors read its timestamp and message back.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

public class JsonError : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal JsonError(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(JsonError obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~JsonError() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_JsonError(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public JsonError(string jsonMessage) : this(TelemetryDotNetSharedPINVOKE.new_JsonError(jsonMessage), true) {
    // A native failure during construction is rethrown here, after the owning wrapper has already
    // been built around the returned pointer.
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public TimeSpan utcTimestamp() {
    // The native value is read as a count of milliseconds; for example, 1500 becomes a TimeSpan of
    // 1.5 seconds.
    TimeSpan ret = TimeSpan.FromMilliseconds((double)TelemetryDotNetSharedPINVOKE.JsonError_utcTimestamp(swigCPtr));
    return ret;
  }

  public string jsonMessage() {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.JsonError_jsonMessage(swigCPtr);
    // The native text is read as UTF-16 and copied into a managed string before the native buffer
    // is released, so the returned string outlives that buffer; a null pointer yields null.
    string ret = (cPtr == IntPtr.Zero) ? null : Marshal.PtrToStringUni(cPtr);
    Common.CommonDotNet.DeleteArrayMemory(new HandleRef(null, cPtr));
    return ret;
  }
}

}
