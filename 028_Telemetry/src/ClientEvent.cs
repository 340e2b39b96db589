/*
 * Wraps a native client event made from a component name, a second string argument, and an
 * optional description and details. Construction creates and owns the native object and rethrows
 * any exception left pending. Getters copy strings out, return new owning optionalString wrappers,
 * and read the timestamp as milliseconds. No timestamp is passed in, so utcTimestamp reports the
 * value held natively.
 */
using System;
using System.Runtime.InteropServices;

namespace Telemetry {

public class ClientEvent : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ClientEvent(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ClientEvent obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ClientEvent() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_ClientEvent(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// component and arg1 are plain strings sent as they are, while a null description or details
  /// becomes a zero handle.
  /// </summary>
  public ClientEvent(string component, string arg1, Common.optionalString description, Common.optionalString details) : this(TelemetryDotNetSharedPINVOKE.new_ClientEvent(component, arg1, Common.optionalString.getCPtr(description), Common.optionalString.getCPtr(details)), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public TimeSpan utcTimestamp() {
    TimeSpan ret = TimeSpan.FromMilliseconds(TelemetryDotNetSharedPINVOKE.ClientEvent_utcTimestamp(swigCPtr));
    return ret;
  }

  public string component() {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.ClientEvent_component(swigCPtr);
    string ret = Marshal.PtrToStringUni(cPtr);
    HandleRef pCNativeMemory = new HandleRef(null, cPtr);
    Common.CommonDotNet.DeleteArrayMemory(pCNativeMemory);
    return ret;
  }

  /// <summary>
  /// Copies the native string into a managed one and only then frees the native buffer, in the same
  /// way as component.
  /// </summary>
  public string _event() {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.ClientEvent__event(swigCPtr);
    string ret = Marshal.PtrToStringUni(cPtr);
    HandleRef pCNativeMemory = new HandleRef(null, cPtr);
    Common.CommonDotNet.DeleteArrayMemory(pCNativeMemory);
    return ret;
  }

  public Common.optionalString description() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.ClientEvent_description(swigCPtr), true);
    return ret;
  }

  public Common.optionalString details() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.ClientEvent_details(swigCPtr), true);
    return ret;
  }

}

}
