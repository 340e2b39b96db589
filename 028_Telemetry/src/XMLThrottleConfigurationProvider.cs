/*
 * Throttle configuration provider built from a database provider and a URL; it exposes timeWindow
 * as a shared future of an optional string-to-seconds map. Each instance keeps two native
 * pointers. The base IThrottleConfigurationProvider holds an upcast pointer it is told to own.
 * swigCPtr holds the derived pointer, which is owned according to swigCMemOwnDerived. Dispose
 * deletes the derived one and then calls base.Dispose for the other.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

using Common;

public class XMLThrottleConfigurationProvider : IThrottleConfigurationProvider {
  private HandleRef swigCPtr;
  private bool swigCMemOwnDerived;

  /// <summary>
  /// The upcast pointer is passed to the base with ownership true regardless of cMemoryOwn.
  /// </summary>
  internal XMLThrottleConfigurationProvider(IntPtr cPtr, bool cMemoryOwn) : base(TelemetryDotNetSharedPINVOKE.XMLThrottleConfigurationProvider_SWIGSmartPtrUpcast(cPtr), true) {
    swigCMemOwnDerived = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// new hides the base getCPtr, so this returns the derived pointer rather than the upcast one.
  /// </summary>
  internal static new HandleRef getCPtr(XMLThrottleConfigurationProvider obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~XMLThrottleConfigurationProvider() {
    Dispose();
  }

  /// <summary>
  /// The derived delete runs before base.Dispose, both inside the same lock.
  /// </summary>
  public override void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnDerived) {
          swigCMemOwnDerived = false;
          TelemetryDotNetSharedPINVOKE.delete_XMLThrottleConfigurationProvider(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
      base.Dispose();
    }
  }

  /// <summary>
  /// A null dbProvider becomes a zero handle instead of a GetInterfaceCPtr call; url is passed
  /// unchanged.
  /// </summary>
  public XMLThrottleConfigurationProvider(IDatabaseProvider dbProvider, string url) : this(TelemetryDotNetSharedPINVOKE.new_XMLThrottleConfigurationProvider(dbProvider == null ? new HandleRef(null, IntPtr.Zero) : dbProvider.GetInterfaceCPtr(), url), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Each call wraps a new owning SharedFutureOptionalMapStringSeconds; pending native errors are
  /// rethrown before it is returned.
  /// </summary>
  public override SharedFutureOptionalMapStringSeconds timeWindow() {
    SharedFutureOptionalMapStringSeconds ret = new SharedFutureOptionalMapStringSeconds(TelemetryDotNetSharedPINVOKE.XMLThrottleConfigurationProvider_timeWindow(swigCPtr), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }
}

}
