/*
 * Wraps a native provider object, reached through a HandleRef, that serves as both a database
 * provider and a record buffer provider. Each method passes the handle to a matching
 * TelemetryDotNetSharedPINVOKE function. Most then check SWIGPendingException and rethrow any
 * error the native side left pending. The create overloads return owning wrappers, or null when
 * the native side returns a zero pointer. Dispose, also run by the finalizer, deletes an owned
 * native object once and then zeroes the handle, so any later call passes a zero handle.
 */
namespace Telemetry {
using global::System;
using global::System.Runtime.InteropServices;

public class SQLiteDatabaseAndRecordBufferProvider : IDatabaseProvider, IRecordBufferProvider, global::System.IDisposable {
  /// <summary>
  /// Native object pointer; HandleRef keeps this wrapper reachable for the length of each native
  /// call it is passed to, and it holds zero once disposed.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper must delete the native object; Dispose clears it before deleting so a
  /// repeated Dispose cannot delete twice.
  /// </summary>
  private bool swigCMemOwnBase;

  /// <summary>
  /// cMemoryOwn decides whether Dispose deletes the native object; every create overload passes
  /// true.
  /// </summary>
  internal SQLiteDatabaseAndRecordBufferProvider(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper maps to a zero handle, so native functions receive a null pointer instead of
  /// the caller getting a NullReferenceException.
  /// </summary>
  internal static HandleRef getCPtr(SQLiteDatabaseAndRecordBufferProvider obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Frees an owned native object even if the caller never calls Dispose.
  /// </summary>
  ~SQLiteDatabaseAndRecordBufferProvider() {
    Dispose();
  }

  public virtual void Dispose() {
    // Locking on the instance stops an explicit Dispose and another Dispose call on it from both
    // deleting the native object.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnBase) {
          swigCMemOwnBase = false;
          TelemetryDotNetSharedPINVOKE.delete_SQLiteDatabaseAndRecordBufferProvider(swigCPtr);
        }
        // The handle is zeroed whether or not it was owned, so this wrapper stops referring to the
        // native object either way.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // Once disposed, finalization would only repeat a no-op, so it is skipped.
      GC.SuppressFinalize(this);
    }
  }

  [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
  HandleRef IDatabaseProvider.GetInterfaceCPtr() {
    // Asks the native side for the pointer as an IDatabaseProvider; the returned HandleRef names
    // this wrapper as its holder, so the wrapper stays reachable while that handle is in use.
    return new HandleRef(this, TelemetryDotNetSharedPINVOKE.SQLiteDatabaseAndRecordBufferProvider_IDatabaseProvider_GetInterfaceCPtr(swigCPtr.Handle));
  }

  [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
  HandleRef IRecordBufferProvider.GetInterfaceCPtr() {
    // Same as above, but gives the pointer as an IRecordBufferProvider.
    return new HandleRef(this, TelemetryDotNetSharedPINVOKE.SQLiteDatabaseAndRecordBufferProvider_IRecordBufferProvider_GetInterfaceCPtr(swigCPtr.Handle));
  }

  /// <summary>
  /// Overloads differ only in how many trailing arguments they pass; each native variant takes
  /// exactly the arguments its overload gives.
  /// </summary>
  public static SQLiteDatabaseAndRecordBufferProvider create(string databaseName, Common.optionalString optSystemId, bool defaultOptIn) {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.SQLiteDatabaseAndRecordBufferProvider_create__SWIG_0(databaseName, Common.optionalString.getCPtr(optSystemId), defaultOptIn);
    // A zero pointer yields null rather than a wrapper around nothing.
    SQLiteDatabaseAndRecordBufferProvider ret = (cPtr == IntPtr.Zero) ? null : new SQLiteDatabaseAndRecordBufferProvider(cPtr, true);
    // Native errors are recorded instead of crossing the boundary; this check raises the recorded
    // one as a .NET exception.
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static SQLiteDatabaseAndRecordBufferProvider create(string databaseName, Common.optionalString optSystemId) {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.SQLiteDatabaseAndRecordBufferProvider_create__SWIG_1(databaseName, Common.optionalString.getCPtr(optSystemId));
    SQLiteDatabaseAndRecordBufferProvider ret = (cPtr == IntPtr.Zero) ? null : new SQLiteDatabaseAndRecordBufferProvider(cPtr, true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static SQLiteDatabaseAndRecordBufferProvider create(string databaseName) {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.SQLiteDatabaseAndRecordBufferProvider_create__SWIG_2(databaseName);
    SQLiteDatabaseAndRecordBufferProvider ret = (cPtr == IntPtr.Zero) ? null : new SQLiteDatabaseAndRecordBufferProvider(cPtr, true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The byte vector is passed by its native pointer, and the native bool result is returned
  /// unchanged.
  /// </summary>
  public virtual bool storeData(Common.VectorUint8 data) {
    bool ret = TelemetryDotNetSharedPINVOKE.SQLiteDatabaseAndRecordBufferProvider_storeData(swigCPtr, Common.VectorUint8.getCPtr(data));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual Common.optionalBool dataUploadEnabled() {
    // The wrapper is created with ownership, so disposing it frees the native optional returned by
    // this call.
    Common.optionalBool ret = new Common.optionalBool(TelemetryDotNetSharedPINVOKE.SQLiteDatabaseAndRecordBufferProvider_dataUploadEnabled(swigCPtr), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool setDataUploadEnabled(bool dataUploadEnabled) {
    bool ret = TelemetryDotNetSharedPINVOKE.SQLiteDatabaseAndRecordBufferProvider_setDataUploadEnabled(swigCPtr, dataUploadEnabled);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual Common.optionalString systemId() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.SQLiteDatabaseAndRecordBufferProvider_systemId(swigCPtr), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual Common.optionalBool storeThrottledRecordsEnabled() {
    Common.optionalBool ret = new Common.optionalBool(TelemetryDotNetSharedPINVOKE.SQLiteDatabaseAndRecordBufferProvider_storeThrottledRecordsEnabled(swigCPtr), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns an optional time point that this wrapper owns; an empty optional means the native side
  /// supplied no time.
  /// </summary>
  public virtual Common.optionalChronoSystemClockTimePoint internalLastRecordBufferReadTime() {
    Common.optionalChronoSystemClockTimePoint ret = new Common.optionalChronoSystemClockTimePoint(TelemetryDotNetSharedPINVOKE.SQLiteDatabaseAndRecordBufferProvider_internalLastRecordBufferReadTime(swigCPtr), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool internalStoreThrottledData(Common.VectorUint8 data) {
    bool ret = TelemetryDotNetSharedPINVOKE.SQLiteDatabaseAndRecordBufferProvider_internalStoreThrottledData(swigCPtr, Common.VectorUint8.getCPtr(data));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Both strings are passed as they are; the result is the native success flag.
  /// </summary>
  public bool storeThrottleConfiguration(string etag, string xmlContent) {
    bool ret = TelemetryDotNetSharedPINVOKE.SQLiteDatabaseAndRecordBufferProvider_storeThrottleConfiguration(swigCPtr, etag, xmlContent);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The returned optional configuration is owned by the wrapper and is independent of this
  /// provider's Dispose.
  /// </summary>
  public optionalDatabaseThrottleConfiguration readThrottleConfiguration() {
    optionalDatabaseThrottleConfiguration ret = new optionalDatabaseThrottleConfiguration(TelemetryDotNetSharedPINVOKE.SQLiteDatabaseAndRecordBufferProvider_readThrottleConfiguration(swigCPtr), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool writeRecordData(Common.VectorUint8 data) {
    bool ret = TelemetryDotNetSharedPINVOKE.SQLiteDatabaseAndRecordBufferProvider_writeRecordData(swigCPtr, Common.VectorUint8.getCPtr(data));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Takes a vector of byte vectors and passes all of it in a single native call.
  /// </summary>
  public virtual bool writeBatchRecordData(VectorVectorUint8 data) {
    bool ret = TelemetryDotNetSharedPINVOKE.SQLiteDatabaseAndRecordBufferProvider_writeBatchRecordData(swigCPtr, VectorVectorUint8.getCPtr(data));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
