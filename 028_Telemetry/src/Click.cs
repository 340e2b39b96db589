/*
 * Wraps a native click record identified by object and parent ids, with an action name and an
 * optional tracking id, add-on version, description and metadata. The constructor sends required
 * strings directly and optional values by handle, then owns the native object and rethrows any
 * pending native exception. String getters copy a native UTF-16 buffer into a managed string and
 * free the buffer, optional getters return new owning wrappers, and the timestamp is read as
 * milliseconds. The constructor takes no timestamp, so utcTimestamp reports whatever the native
 * object holds.
 */
using System;
using System.Runtime.InteropServices;

namespace Telemetry {

public class Click : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Click(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Click obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~Click() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_Click(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Unlike in Addon and AddonAction, the add-on version here is an optionalUint32 and may be null.
  /// A null version, like any other null optional argument, is sent as a zero handle.
  /// </summary>
  public Click(string objectId, string parentId, Common.optionalString trackingId, Common.optionalUint32 addonVersion, string action, Common.optionalString description, Common.optionalMapStringString metadata) : this(TelemetryDotNetSharedPINVOKE.new_Click(objectId, parentId, Common.optionalString.getCPtr(trackingId), Common.optionalUint32.getCPtr(addonVersion), action, Common.optionalString.getCPtr(description), Common.optionalMapStringString.getCPtr(metadata)), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public string objectId() {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.Click_objectId(swigCPtr);
    string ret = Marshal.PtrToStringUni(cPtr);
    HandleRef pCNativeMemory = new HandleRef(null, cPtr);
    // Freed only after the copy is made; calling DeleteArrayMemory first would make PtrToStringUni
    // read released memory.
    Common.CommonDotNet.DeleteArrayMemory(pCNativeMemory);
    return ret;
  }

  public string parentId() {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.Click_parentId(swigCPtr);
    string ret = Marshal.PtrToStringUni(cPtr);
    HandleRef pCNativeMemory = new HandleRef(null, cPtr);
    Common.CommonDotNet.DeleteArrayMemory(pCNativeMemory);
    return ret;
  }

  public Common.optionalString trackingId() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Click_trackingId(swigCPtr), true);
    return ret;
  }

  public Common.optionalUint32 addonVersion() {
    Common.optionalUint32 ret = new Common.optionalUint32(TelemetryDotNetSharedPINVOKE.Click_addonVersion(swigCPtr), true);
    return ret;
  }

  public string action() {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.Click_action(swigCPtr);
    string ret = Marshal.PtrToStringUni(cPtr);
    HandleRef pCNativeMemory = new HandleRef(null, cPtr);
    Common.CommonDotNet.DeleteArrayMemory(pCNativeMemory);
    return ret;
  }

  public Common.optionalString description() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Click_description(swigCPtr), true);
    return ret;
  }

  public TimeSpan utcTimestamp() {
    // Native milliseconds become a TimeSpan, so 250 gives a quarter of a second.
    TimeSpan ret = TimeSpan.FromMilliseconds(TelemetryDotNetSharedPINVOKE.Click_utcTimestamp(swigCPtr));
    return ret;
  }

  public Common.optionalMapStringString metadata() {
    Common.optionalMapStringString ret = new Common.optionalMapStringString(TelemetryDotNetSharedPINVOKE.Click_metadata(swigCPtr), true);
    return ret;
  }

}

}
