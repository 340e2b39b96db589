/*
 * Wraps a native view record built from an object id plus an optional tracking id, add-on version
 * and parent id, for use with ITelemetry.pushRecord(View). Each accessor reads one field back from
 * the native object. Optional fields come back as new owning wrappers, and the timestamp arrives
 * in milliseconds and is converted to a TimeSpan. Lifetime follows the swigCMemOwn and Dispose
 * pattern shared by the other wrappers.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

using Common;

public class View : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal View(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(View obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~View() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_View(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Errors raised while the native constructor runs are rethrown right after the wrapper is
  /// created.
  /// </summary>
  public View(string objectId, optionalString trackingId, optionalUint32 addonVersion, optionalString parentId) : this(TelemetryDotNetSharedPINVOKE.new_View(objectId, optionalString.getCPtr(trackingId), optionalUint32.getCPtr(addonVersion), optionalString.getCPtr(parentId)), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Copies the returned UTF-16 buffer into a managed string, then hands the buffer to
  /// CommonDotNet.DeleteArrayMemory, so every call copies once and releases once.
  /// </summary>
  public string objectId() {
    IntPtr ret = TelemetryDotNetSharedPINVOKE.View_objectId(swigCPtr);
    string objectPath = System.Runtime.InteropServices.Marshal.PtrToStringUni(ret);
    HandleRef objectPath_cleanup = new HandleRef(null, ret);
    CommonDotNet.DeleteArrayMemory(objectPath_cleanup);  return objectPath;
  }

  public optionalString trackingId() {
    optionalString ret = new optionalString(TelemetryDotNetSharedPINVOKE.View_trackingId(swigCPtr), true);
    return ret;
  }

  public optionalUint32 addonVersion() {
    optionalUint32 ret = new optionalUint32(TelemetryDotNetSharedPINVOKE.View_addonVersion(swigCPtr), true);
    return ret;
  }

  public optionalString parentId() {
    optionalString ret = new optionalString(TelemetryDotNetSharedPINVOKE.View_parentId(swigCPtr), true);
    return ret;
  }

  /// <summary>
  /// Native value is read as milliseconds: 1500 becomes a TimeSpan of 1.5 seconds.
  /// </summary>
  public TimeSpan utcTimestamp() {
    TimeSpan ret = TimeSpan.FromMilliseconds(TelemetryDotNetSharedPINVOKE.View_utcTimestamp(swigCPtr));
    return ret;
  }
}

}
