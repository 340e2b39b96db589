/*
 * Wraps a native shutdown record reached through a handle and exposes its timestamp, report id and
 * uid. The native object is deleted by Dispose or the finalizer only when this wrapper owns it.
 * String reads copy the native text and then free the native buffer.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;
using Common;

public class OSUnexpectedShutdown : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal OSUnexpectedShutdown(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper gives a zero handle, so native calls receive a null pointer instead of
  /// dereferencing null here.
  /// </summary>
  internal static HandleRef getCPtr(OSUnexpectedShutdown obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~OSUnexpectedShutdown() {
    Dispose();
  }

  /// <summary>
  /// Ownership is cleared before the delete and the handle is zeroed after it, so a second call,
  /// such as the finalizer's, deletes nothing.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_OSUnexpectedShutdown(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// The cast drops fractional milliseconds: 1500.7 ms is sent as 1500. An error raised natively
  /// during construction is rethrown here.
  /// </summary>
  public OSUnexpectedShutdown(TimeSpan utcTimestamp, string reportId, string uid) : this(TelemetryDotNetSharedPINVOKE.new_OSUnexpectedShutdown((ulong)utcTimestamp.TotalMilliseconds, reportId, uid), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public TimeSpan utcTimestamp() {
    TimeSpan ret = TimeSpan.FromMilliseconds(TelemetryDotNetSharedPINVOKE.OSUnexpectedShutdown_utcTimestamp(swigCPtr));
    return ret;
  }

  public string reportId() {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.OSUnexpectedShutdown_reportId(swigCPtr);
    // The string is copied as UTF-16 before the buffer is freed on the following lines.
    string ret = Marshal.PtrToStringUni(cPtr);
    HandleRef ptrHandle = new HandleRef(null, cPtr);
    Common.CommonDotNet.DeleteArrayMemory(ptrHandle);
    return ret;
  }

  public string uid() {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.OSUnexpectedShutdown_uid(swigCPtr);
    string ret = Marshal.PtrToStringUni(cPtr);
    HandleRef ptrHandle = new HandleRef(null, cPtr);
    Common.CommonDotNet.DeleteArrayMemory(ptrHandle);
    return ret;
  }

}

}
