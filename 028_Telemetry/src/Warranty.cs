/*
 * Wraps a native warranty record holding an awrReturnData string and an optional end date, ship
 * date and country, for ITelemetry.pushRecord(Warranty). The constructor hands all four values to
 * native code in one call. Each accessor then reads one back; optional fields return as new owning
 * optionalString wrappers that delete their native object when disposed.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

using Common;

public class Warranty : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Warranty(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Warranty obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~Warranty() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_Warranty(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Dates travel as optionalString, so no date format is checked on the managed side.
  /// </summary>
  public Warranty(string awrReturnData, optionalString endDate, optionalString shipDate, optionalString country) : this(TelemetryDotNetSharedPINVOKE.new_Warranty(awrReturnData, optionalString.getCPtr(endDate), optionalString.getCPtr(shipDate), optionalString.getCPtr(country)), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Milliseconds from native code become a TimeSpan, a duration rather than a DateTime, so callers
  /// must convert it themselves.
  /// </summary>
  public TimeSpan utcTimestamp() {
    TimeSpan ret = TimeSpan.FromMilliseconds(TelemetryDotNetSharedPINVOKE.Warranty_utcTimestamp(swigCPtr));
    return ret;
  }

  /// <summary>
  /// The string is copied into managed memory before the native buffer goes to
  /// CommonDotNet.DeleteArrayMemory, so the returned value stays valid afterwards.
  /// </summary>
  public string awrReturnData() {
    IntPtr ret = TelemetryDotNetSharedPINVOKE.Warranty_awrReturnData(swigCPtr);
    string objectPath = System.Runtime.InteropServices.Marshal.PtrToStringUni(ret);
    HandleRef objectPath_cleanup = new HandleRef(null, ret);
    CommonDotNet.DeleteArrayMemory(objectPath_cleanup);  return objectPath;
  }

  public optionalString endDate() {
    optionalString ret = new optionalString(TelemetryDotNetSharedPINVOKE.Warranty_endDate(swigCPtr), true);
    return ret;
  }

  public optionalString shipDate() {
    optionalString ret = new optionalString(TelemetryDotNetSharedPINVOKE.Warranty_shipDate(swigCPtr), true);
    return ret;
  }

  public optionalString country() {
    optionalString ret = new optionalString(TelemetryDotNetSharedPINVOKE.Warranty_country(swigCPtr), true);
    return ret;
  }
}

}
