/*
 * Wraps a native global data provider that is publicly obtained only through the static create
 * factory from a database provider. It exposes itself to native code as an IGlobalDataProvider
 * interface pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Telemetry {

public class DefaultGlobalDataProvider : IGlobalDataProvider, IDisposable {
  private HandleRef swigCPtr;
  private bool swigCMemOwnBase;

  internal DefaultGlobalDataProvider(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(DefaultGlobalDataProvider obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~DefaultGlobalDataProvider() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnBase) {
          swigCMemOwnBase = false;
          TelemetryDotNetSharedPINVOKE.delete_DefaultGlobalDataProvider(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
  HandleRef IGlobalDataProvider.GetInterfaceCPtr() {
    // Asks native code to convert this object's pointer into its IGlobalDataProvider interface
    // pointer, wrapped together with this object so it stays reachable during the call.
    return new HandleRef(this, TelemetryDotNetSharedPINVOKE.DefaultGlobalDataProvider_IGlobalDataProvider_GetInterfaceCPtr(swigCPtr.Handle));
  }

  public static DefaultGlobalDataProvider create(IDatabaseProvider databaseProvider) {
    // A null provider is sent as a zero handle. A zero result returns null instead of a wrapper;
    // otherwise the new wrapper owns the native object.
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.DefaultGlobalDataProvider_create((databaseProvider == null)? new HandleRef(null, IntPtr.Zero) : ((IDatabaseProvider)databaseProvider).GetInterfaceCPtr());
    DefaultGlobalDataProvider ret = (cPtr == IntPtr.Zero) ? null : new DefaultGlobalDataProvider(cPtr, true);
    return ret;
  }

  public virtual Global globalData() {
    Global ret = new Global(TelemetryDotNetSharedPINVOKE.DefaultGlobalDataProvider_globalData(swigCPtr), true);
    // Checked after the Global wrapper is built, so on error that wrapper is dropped without being
    // returned.
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
