/*
 * Wraps a native alert holding a timestamp, a type, a key and a string map of values, and converts
 * between TimeSpan and native milliseconds at the boundary. Getters return copies of the strings
 * and new owning map wrappers.
 */
using System;
using System.Runtime.InteropServices;

namespace Telemetry {

public class Alert : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Alert(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Lets other wrappers pass an Alert to native calls; a null Alert becomes a zero handle.
  /// </summary>
  internal static HandleRef getCPtr(Alert obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~Alert() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_Alert(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// The TimeSpan is sent as whole milliseconds. TotalMilliseconds is cast to ulong, so 2.7 ms
  /// becomes 2 and the fraction is lost. A null values map is passed as a zero handle.
  /// </summary>
  public Alert(TimeSpan utcTimestamp, string type, string key, Common.MapStringString values) : this(TelemetryDotNetSharedPINVOKE.new_Alert((ulong)utcTimestamp.TotalMilliseconds, type, key, Common.MapStringString.getCPtr(values)), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public TimeSpan utcTimestamp() {
    // Reverses the constructor's conversion, so a native 1500 becomes a TimeSpan of 1.5 seconds.
    TimeSpan ret = TimeSpan.FromMilliseconds(TelemetryDotNetSharedPINVOKE.Alert_utcTimestamp(swigCPtr));
    return ret;
  }

  public string type() {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.Alert_type(swigCPtr);
    string ret = Marshal.PtrToStringUni(cPtr);
    HandleRef pCNativeMemory = new HandleRef(null, cPtr);
    Common.CommonDotNet.DeleteArrayMemory(pCNativeMemory);
    return ret;
  }

  public string key() {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.Alert_key(swigCPtr);
    string ret = Marshal.PtrToStringUni(cPtr);
    HandleRef pCNativeMemory = new HandleRef(null, cPtr);
    Common.CommonDotNet.DeleteArrayMemory(pCNativeMemory);
    return ret;
  }

  public Common.MapStringString values() {
    Common.MapStringString ret = new Common.MapStringString(TelemetryDotNetSharedPINVOKE.Alert_values(swigCPtr), true);
    return ret;
  }

}

}
