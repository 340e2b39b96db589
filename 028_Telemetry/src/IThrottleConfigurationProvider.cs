/*
 * Wraps a native throttle-configuration provider, deletes the native object on Dispose only when
 * this wrapper owns it, and turns native errors into managed exceptions.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

public class IThrottleConfigurationProvider : IDisposable {
  private HandleRef swigCPtr;
  private bool swigCMemOwnBase;

  internal IThrottleConfigurationProvider(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IThrottleConfigurationProvider obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IThrottleConfigurationProvider() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnBase) {
          swigCMemOwnBase = false;
          TelemetryDotNetSharedPINVOKE.delete_IThrottleConfigurationProvider(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual Common.SharedFutureOptionalMapStringSeconds timeWindow() {
    // The result is wrapped with ownership set to true, so the caller's wrapper frees the returned
    // native future when it is disposed or finalized.
    Common.SharedFutureOptionalMapStringSeconds ret = new Common.SharedFutureOptionalMapStringSeconds(TelemetryDotNetSharedPINVOKE.IThrottleConfigurationProvider_timeWindow(swigCPtr), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
