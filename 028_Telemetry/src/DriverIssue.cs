/*
 * Wraps a native driver-issue record so managed code can create one and read its fields back. The
 * public constructor passes the timestamp, device id and optional driver fields to the native
 * constructor and takes ownership of the pointer it returns, and each getter reads one field
 * through that pointer. Dispose, called directly or from the finalizer, deletes the native object
 * at most once and then zeroes the handle, so getters called later pass a zero handle.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

public class DriverIssue : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// True only when this wrapper must delete the native object; Dispose clears it before deleting,
  /// so a second Dispose cannot delete again.
  /// </summary>
  protected bool swigCMemOwn;

  internal DriverIssue(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(DriverIssue obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~DriverIssue() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_DriverIssue(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// The timestamp is sent as whole milliseconds, so a span of 1500.7 ms reaches the native
  /// constructor as 1500.
  /// </summary>
  public DriverIssue(TimeSpan utcTimestamp, string deviceId, Common.optionalUint32 driverProblemCode, Common.optionalString driverVendor, Common.optionalString driverVersion, Common.optionalString driverFilename) : this(TelemetryDotNetSharedPINVOKE.new_DriverIssue((ulong)utcTimestamp.TotalMilliseconds, deviceId, Common.optionalUint32.getCPtr(driverProblemCode), Common.optionalString.getCPtr(driverVendor), Common.optionalString.getCPtr(driverVersion), Common.optionalString.getCPtr(driverFilename)), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public TimeSpan utcTimestamp() {
    TimeSpan ret = TimeSpan.FromMilliseconds((double)TelemetryDotNetSharedPINVOKE.DriverIssue_utcTimestamp(swigCPtr));
    return ret;
  }

  public string deviceId() {
	IntPtr result = TelemetryDotNetSharedPINVOKE.DriverIssue_deviceId(swigCPtr);
	// The returned buffer is copied into a managed UTF-16 string before it is passed to
	// DeleteArrayMemory, so the buffer is never read after that call.
	string ret = Marshal.PtrToStringUni(result);
	HandleRef pResult = new HandleRef(null, result);
	Common.CommonDotNet.DeleteArrayMemory(pResult);
	return ret;
  }

  public Common.optionalUint32 driverProblemCode() {
    Common.optionalUint32 ret = new Common.optionalUint32(TelemetryDotNetSharedPINVOKE.DriverIssue_driverProblemCode(swigCPtr), true);
    return ret;
  }

  public Common.optionalString driverVendor() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.DriverIssue_driverVendor(swigCPtr), true);
    return ret;
  }

  public Common.optionalString driverVersion() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.DriverIssue_driverVersion(swigCPtr), true);
    return ret;
  }

  public Common.optionalString driverFilename() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.DriverIssue_driverFilename(swigCPtr), true);
    return ret;
  }

}

}
