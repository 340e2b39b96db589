/*
 * Wraps a native parser whose single operation, parseConfiguration, sends an XML string to native
 * code. It returns an owning optionalMapStringSeconds, a map from strings to seconds wrapped in an
 * optional. XMLThrottleConfigurationProvider exposes the same map type through its timeWindow
 * future.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

using Common;

public class XMLThrottleConfigurationParser : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal XMLThrottleConfigurationParser(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(XMLThrottleConfigurationParser obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~XMLThrottleConfigurationParser() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_XMLThrottleConfigurationParser(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// xml is passed as-is; any pending native error is rethrown instead of returning the result
  /// wrapper, which has already been created.
  /// </summary>
  public optionalMapStringSeconds parseConfiguration(string xml) {
    optionalMapStringSeconds ret = new optionalMapStringSeconds(TelemetryDotNetSharedPINVOKE.XMLThrottleConfigurationParser_parseConfiguration(swigCPtr, xml), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Unlike parseConfiguration, the parameterless constructor has no pending-exception check.
  /// </summary>
  public XMLThrottleConfigurationParser() : this(TelemetryDotNetSharedPINVOKE.new_XMLThrottleConfigurationParser(), true) {
  }
}

}
