/*
 * Wraps a native out-of-band provider object behind a managed handle. The static create overloads
 * pass the database, global-data and optional product-parameter providers across the interop
 * boundary as native handles, and the instance methods forward to the native object. The wrapper
 * owns the native object it receives from create, and Dispose, or the finalizer, releases it
 * exactly once. The two request methods rethrow on the managed side any exception the native call
 * left pending.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

public class OutOfBandProvider : global::System.IDisposable, IOutOfBandProvider {
  /// <summary>
  /// Native pointer for this object. Wrapping it in a HandleRef keeps this wrapper reachable until
  /// each interop call that receives it returns. It is reset to zero once disposed.
  /// </summary>
  internal HandleRef swigCPtr;
  /// <summary>
  /// Ownership flag. Dispose calls the native delete only while this is true, so a wrapper built
  /// with cMemoryOwn false never frees the native object.
  /// </summary>
  internal bool swigCMemOwnBase;

  /// <summary>
  /// Callers pass true only when the native side has handed over the object, as every create
  /// overload here does.
  /// </summary>
  internal OutOfBandProvider(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(OutOfBandProvider obj) {
    // A null wrapper maps to a zero handle, so null can be passed to native calls that accept an
    // absent object.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// The finalizer reuses Dispose, so an undisposed wrapper still releases its native object when
  /// it is collected.
  /// </summary>
  ~OutOfBandProvider() {
    Dispose();
  }

  public virtual void Dispose() {
    // The lock stops Dispose and the finalizer, or two threads, from deleting the same native
    // pointer twice.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnBase) {
          // The flag is cleared before the delete, so a repeated Dispose finds nothing left to
          // free.
          swigCMemOwnBase = false;
          TelemetryDotNetSharedPINVOKE.delete_OutOfBandProvider(swigCPtr);
        }
        // The handle is zeroed even for non-owning wrappers, so later calls see a null native
        // pointer rather than a stale one.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // Once the native side is released, the finalizer has nothing left to do.
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Hidden from editor completion because this member exists only for interop plumbing.
  /// </summary>
  [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
  HandleRef Telemetry.IOutOfBandProvider.GetInterfaceCPtr() {
    // Asks the native side for the pointer to this object's interface view, which can differ from
    // swigCPtr. The result is tied to this wrapper to keep it alive.
    HandleRef ret = new HandleRef(this, TelemetryDotNetSharedPINVOKE.OutOfBandProvider_IOutOfBandProvider_GetInterfaceCPtr(swigCPtr.Handle));
    return ret;
  }

  public static OutOfBandProvider create(Telemetry.IDatabaseProvider databaseProvider, Telemetry.IGlobalDataProvider globalDataProvider, bool overrideAlwaysAllowRequests) {
    // A null provider becomes a zero handle. A non-null one supplies its own interface pointer
    // rather than its class pointer.
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.OutOfBandProvider_create__SWIG_0(databaseProvider == null ? new HandleRef(null, IntPtr.Zero) : databaseProvider.GetInterfaceCPtr(), globalDataProvider == null ? new HandleRef(null, IntPtr.Zero) : globalDataProvider.GetInterfaceCPtr(), overrideAlwaysAllowRequests);
    // A zero native result yields null instead of a wrapper around a null pointer. Otherwise the
    // wrapper takes ownership.
    OutOfBandProvider ret = (cPtr == IntPtr.Zero) ? null : new OutOfBandProvider(cPtr, true);
    return ret;
  }

  public static OutOfBandProvider create(Telemetry.IDatabaseProvider databaseProvider, Telemetry.IGlobalDataProvider globalDataProvider) {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.OutOfBandProvider_create__SWIG_1(databaseProvider == null ? new HandleRef(null, IntPtr.Zero) : databaseProvider.GetInterfaceCPtr(), globalDataProvider == null ? new HandleRef(null, IntPtr.Zero) : globalDataProvider.GetInterfaceCPtr());
    OutOfBandProvider ret = (cPtr == IntPtr.Zero) ? null : new OutOfBandProvider(cPtr, true);
    return ret;
  }

  public static OutOfBandProvider create(Telemetry.IOutOfBandProductParameterProvider parameterProvider, Telemetry.IDatabaseProvider databaseProvider, Telemetry.IGlobalDataProvider globalDataProvider, bool overrideAlwaysAllowRequests) {
    // The parameter provider is converted through its class's getCPtr. The other two providers go
    // through their interface pointers.
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.OutOfBandProvider_create__SWIG_2(IOutOfBandProductParameterProvider.getCPtr(parameterProvider), databaseProvider == null ? new HandleRef(null, IntPtr.Zero) : databaseProvider.GetInterfaceCPtr(), globalDataProvider == null ? new HandleRef(null, IntPtr.Zero) : globalDataProvider.GetInterfaceCPtr(), overrideAlwaysAllowRequests);
    OutOfBandProvider ret = (cPtr == IntPtr.Zero) ? null : new OutOfBandProvider(cPtr, true);
    return ret;
  }

  public static OutOfBandProvider create(Telemetry.IOutOfBandProductParameterProvider parameterProvider, Telemetry.IDatabaseProvider databaseProvider, Telemetry.IGlobalDataProvider globalDataProvider) {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.OutOfBandProvider_create__SWIG_3(IOutOfBandProductParameterProvider.getCPtr(parameterProvider), databaseProvider == null ? new HandleRef(null, IntPtr.Zero) : databaseProvider.GetInterfaceCPtr(), globalDataProvider == null ? new HandleRef(null, IntPtr.Zero) : globalDataProvider.GetInterfaceCPtr());
    OutOfBandProvider ret = (cPtr == IntPtr.Zero) ? null : new OutOfBandProvider(cPtr, true);
    return ret;
  }

  public static OutOfBandProvider create(Telemetry.IOutOfBandProductParameterProvider parameterProvider, Telemetry.IDatabaseProvider databaseProvider, Telemetry.IGlobalDataProvider globalDataProvider, string requestUrl, bool overrideAlwaysAllowRequests) {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.OutOfBandProvider_create__SWIG_4(IOutOfBandProductParameterProvider.getCPtr(parameterProvider), databaseProvider == null ? new HandleRef(null, IntPtr.Zero) : databaseProvider.GetInterfaceCPtr(), globalDataProvider == null ? new HandleRef(null, IntPtr.Zero) : globalDataProvider.GetInterfaceCPtr(), requestUrl, overrideAlwaysAllowRequests);
    OutOfBandProvider ret = (cPtr == IntPtr.Zero) ? null : new OutOfBandProvider(cPtr, true);
    // An error raised inside the native call is only recorded there. This check turns it into a
    // managed exception before the new wrapper is returned.
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static OutOfBandProvider create(Telemetry.IOutOfBandProductParameterProvider parameterProvider, Telemetry.IDatabaseProvider databaseProvider, Telemetry.IGlobalDataProvider globalDataProvider, string requestUrl) {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.OutOfBandProvider_create__SWIG_5(IOutOfBandProductParameterProvider.getCPtr(parameterProvider), databaseProvider == null ? new HandleRef(null, IntPtr.Zero) : databaseProvider.GetInterfaceCPtr(), globalDataProvider == null ? new HandleRef(null, IntPtr.Zero) : globalDataProvider.GetInterfaceCPtr(), requestUrl);
    OutOfBandProvider ret = (cPtr == IntPtr.Zero) ? null : new OutOfBandProvider(cPtr, true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool checkGetRequestAllowed() {
    // Forwards to the native object. A pending native error is rethrown instead of returning the
    // bool.
    bool ret = TelemetryDotNetSharedPINVOKE.OutOfBandProvider_checkGetRequestAllowed(swigCPtr);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool issueGetRequest() {
    // Same pattern as checkGetRequestAllowed: the native bool is returned only if no native error
    // is pending.
    bool ret = TelemetryDotNetSharedPINVOKE.OutOfBandProvider_issueGetRequest(swigCPtr);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
