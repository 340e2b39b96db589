/*
 * Wraps native telemetry objects in managed classes. Each class holds a pointer to a native
 * instance and a flag saying whether the wrapper owns it. A managed call goes through
 * TelemetryDotNetSharedPINVOKE to native code; after most calls, any error the native side queued
 * in SWIGPendingException is rethrown as a managed exception. Dispose, which the finalizer also
 * runs, deletes the native instance only when it is owned, then zeroes the pointer. IConfiguration
 * and IOutOfBandProductParameterProvider can be subclassed in C#: their public constructors
 * register delegates so native code can call the overrides. The *SwigImpl classes expose their
 * native pointer to their interfaces through GetInterfaceCPtr.
 */
using System;
using System.Runtime.InteropServices;
using Common;

namespace Telemetry {

/// <summary>
/// Managed view of a native configuration object. A C# subclass that overrides the virtual getters
/// supplies configuration to native code; the internal constructor instead wraps an existing native
/// pointer.
/// </summary>
public class IConfiguration : IDisposable {
  /// <summary>
  /// Native pointer paired with this wrapper. It is zeroed once the wrapper is disposed, so any
  /// later call passes a zero pointer.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper must delete the native instance on Dispose. It is cleared before the
  /// deletion, so a second Dispose never deletes twice.
  /// </summary>
  private bool swigCMemOwnBase;

  /// <summary>
  /// Wraps an existing native pointer and registers no overrides; cMemoryOwn decides whether
  /// Dispose deletes it.
  /// </summary>
  internal IConfiguration(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Turns a possibly null wrapper into the handle passed to native calls, giving a zero pointer
  /// for null.
  /// </summary>
  internal static HandleRef getCPtr(IConfiguration obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Finalizer path: runs the same Dispose, so an owning wrapper that was never disposed still
  /// frees its native instance when it is collected.
  /// </summary>
  ~IConfiguration() {
    Dispose();
  }

  /// <summary>
  /// The lock on this stops two concurrent Dispose calls from both deleting the native instance. A
  /// pointer the wrapper does not own is just forgotten, and SuppressFinalize runs on every call.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnBase) {
          swigCMemOwnBase = false;
          TelemetryDotNetSharedPINVOKE.delete_IConfiguration(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual uint uploadFailureRetryCount() {
    uint ret = TelemetryDotNetSharedPINVOKE.IConfiguration_uploadFailureRetryCount(swigCPtr);
// Native errors are queued during the call instead of crossing the boundary; this check rethrows
// them once the call has returned, and most wrapped calls in this file repeat it.
if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual optionalChronoMilliseconds uploadTimeout() {
    // The returned native optional is wrapped with ownership true, so disposing the result frees
    // it. The wrapper is built before the pending check, so if an error is thrown it is left to
    // the finalizer.
    optionalChronoMilliseconds ret = new optionalChronoMilliseconds(TelemetryDotNetSharedPINVOKE.IConfiguration_uploadTimeout(swigCPtr), true);
if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool storeThrottledRecords() {
    bool ret = TelemetryDotNetSharedPINVOKE.IConfiguration_storeThrottledRecords(swigCPtr);
if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual optionalChronoMilliseconds uploadCachedThresholdTime() {
    optionalChronoMilliseconds ret = new optionalChronoMilliseconds(TelemetryDotNetSharedPINVOKE.IConfiguration_uploadCachedThresholdTime(swigCPtr), true);
if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual optionalChronoMilliseconds storeCachedThresholdTime() {
    optionalChronoMilliseconds ret = new optionalChronoMilliseconds(TelemetryDotNetSharedPINVOKE.IConfiguration_storeCachedThresholdTime(swigCPtr), true);
if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual optionalChronoMilliseconds uploadDatabaseThresholdTime() {
    optionalChronoMilliseconds ret = new optionalChronoMilliseconds(TelemetryDotNetSharedPINVOKE.IConfiguration_uploadDatabaseThresholdTime(swigCPtr), true);
if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Creates and owns a new native instance, then connects the overrides. The chained constructor
  /// runs first, so swigCPtr is already set when SwigDirectorConnect passes it to native code.
  /// </summary>
  public IConfiguration() : this(TelemetryDotNetSharedPINVOKE.new_IConfiguration(), true) {
    SwigDirectorConnect();
  }

  /// <summary>
  /// For each of the six virtual methods, a delegate is created only when the runtime type
  /// overrides that method. Delegates left null are passed as null: a subclass that overrides only
  /// uploadTimeout sends one delegate and five nulls.
  /// </summary>
  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("uploadFailureRetryCount", swigMethodTypes0)) swigDelegate0 = new SwigDelegateIConfiguration_0(SwigDirectoruploadFailureRetryCount);
    if (SwigDerivedClassHasMethod("uploadTimeout", swigMethodTypes1)) swigDelegate1 = new SwigDelegateIConfiguration_1(SwigDirectoruploadTimeout);
    if (SwigDerivedClassHasMethod("storeThrottledRecords", swigMethodTypes2)) swigDelegate2 = new SwigDelegateIConfiguration_2(SwigDirectorstoreThrottledRecords);
    if (SwigDerivedClassHasMethod("uploadCachedThresholdTime", swigMethodTypes3)) swigDelegate3 = new SwigDelegateIConfiguration_3(SwigDirectoruploadCachedThresholdTime);
    if (SwigDerivedClassHasMethod("storeCachedThresholdTime", swigMethodTypes4)) swigDelegate4 = new SwigDelegateIConfiguration_4(SwigDirectorstoreCachedThresholdTime);
    if (SwigDerivedClassHasMethod("uploadDatabaseThresholdTime", swigMethodTypes5)) swigDelegate5 = new SwigDelegateIConfiguration_5(SwigDirectoruploadDatabaseThresholdTime);
    // Keeping the delegates in fields rather than locals ties their lifetime to this object, so
    // the garbage collector cannot reclaim them while this wrapper is alive.
    TelemetryDotNetSharedPINVOKE.IConfiguration_director_connect(swigCPtr, swigDelegate0, swigDelegate1, swigDelegate2, swigDelegate3, swigDelegate4, swigDelegate5);
  }

  /// <summary>
  /// Looks up the instance method with this name and exact parameter list on the runtime type,
  /// public or not. IsSubclassOf is false for IConfiguration itself, so only a method declared in a
  /// derived class counts.
  /// </summary>
  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo methodInfo = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(IConfiguration));
    return hasDerivedMethod;
  }

  /// <summary>
  /// Director entry points: native callbacks land here and call the virtual method, which
  /// dispatches to the C# override.
  /// </summary>
  private uint SwigDirectoruploadFailureRetryCount() {
    return uploadFailureRetryCount();
  }

  /// <summary>
  /// Returns the raw native pointer behind the override's result, or zero if the override returned
  /// null. The managed wrapper of that result keeps its own ownership flag.
  /// </summary>
  private IntPtr SwigDirectoruploadTimeout() {
    return optionalChronoMilliseconds.getCPtr(uploadTimeout()).Handle;
  }

  private bool SwigDirectorstoreThrottledRecords() {
    return storeThrottledRecords();
  }

  private IntPtr SwigDirectoruploadCachedThresholdTime() {
    return optionalChronoMilliseconds.getCPtr(uploadCachedThresholdTime()).Handle;
  }

  private IntPtr SwigDirectorstoreCachedThresholdTime() {
    return optionalChronoMilliseconds.getCPtr(storeCachedThresholdTime()).Handle;
  }

  private IntPtr SwigDirectoruploadDatabaseThresholdTime() {
    return optionalChronoMilliseconds.getCPtr(uploadDatabaseThresholdTime()).Handle;
  }

  /// <summary>
  /// Delegate types for the callbacks: plain values are returned directly and optionals as native
  /// pointers.
  /// </summary>
  public delegate uint SwigDelegateIConfiguration_0();
  public delegate IntPtr SwigDelegateIConfiguration_1();
  public delegate bool SwigDelegateIConfiguration_2();
  public delegate IntPtr SwigDelegateIConfiguration_3();
  public delegate IntPtr SwigDelegateIConfiguration_4();
  public delegate IntPtr SwigDelegateIConfiguration_5();

  /// <summary>
  /// Empty type arrays make the reflection lookup match only the parameterless overload.
  /// </summary>
  private static Type[] swigMethodTypes0 = new Type[] {  };
  private static Type[] swigMethodTypes1 = new Type[] {  };
  private static Type[] swigMethodTypes2 = new Type[] {  };
  private static Type[] swigMethodTypes3 = new Type[] {  };
  private static Type[] swigMethodTypes4 = new Type[] {  };
  private static Type[] swigMethodTypes5 = new Type[] {  };
  /// <summary>
  /// Each stays null until SwigDirectorConnect finds an override for its method.
  /// </summary>
  private SwigDelegateIConfiguration_0 swigDelegate0;
  private SwigDelegateIConfiguration_1 swigDelegate1;
  private SwigDelegateIConfiguration_2 swigDelegate2;
  private SwigDelegateIConfiguration_3 swigDelegate3;
  private SwigDelegateIConfiguration_4 swigDelegate4;
  private SwigDelegateIConfiguration_5 swigDelegate5;
}

/// <summary>
/// Managed handle to a native configuration parser. It has only an internal constructor, so
/// instances come from native pointers and take no C# overrides.
/// </summary>
public class IConfigurationParserProviderSwigImpl : IConfigurationParserProvider, IDisposable {
  private HandleRef swigCPtr;
  private bool swigCMemOwnBase;

  internal IConfigurationParserProviderSwigImpl(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IConfigurationParserProviderSwigImpl obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IConfigurationParserProviderSwigImpl() {
    Dispose();
  }

  /// <summary>
  /// Follows the same ownership and locking rules as IConfiguration.Dispose.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnBase) {
          swigCMemOwnBase = false;
          TelemetryDotNetSharedPINVOKE.delete_IConfigurationParserProviderSwigImpl(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Hidden from editor listings. It asks native code for the pointer to use when this object is
  /// passed as the interface, and pairs that pointer with this so the wrapper stays alive during
  /// the call.
  /// </summary>
  [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
  HandleRef IConfigurationParserProvider.GetInterfaceCPtr() {
    return new HandleRef(this, TelemetryDotNetSharedPINVOKE.IConfigurationParserProviderSwigImpl_IConfigurationParserProvider_GetInterfaceCPtr(swigCPtr.Handle));
  }

  public virtual IThrottleConfigurationProvider parseConfiguration(string xml) {
    // Passes the XML text to the native parser. A zero result gives null; any other pointer
    // becomes an IThrottleConfigurationProvider that frees the native object when disposed.
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.IConfigurationParserProviderSwigImpl_parseConfiguration(swigCPtr, xml);
    IThrottleConfigurationProvider ret = (cPtr == IntPtr.Zero) ? null : new IThrottleConfigurationProvider(cPtr, true);
if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }
}

/// <summary>
/// Managed handle to a native database provider, created only from a native pointer.
/// </summary>
public class IDatabaseProviderSwigImpl : IDatabaseProvider, IDisposable {
  private HandleRef swigCPtr;
  private bool swigCMemOwnBase;

  internal IDatabaseProviderSwigImpl(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IDatabaseProviderSwigImpl obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IDatabaseProviderSwigImpl() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnBase) {
          swigCMemOwnBase = false;
          TelemetryDotNetSharedPINVOKE.delete_IDatabaseProviderSwigImpl(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
  HandleRef IDatabaseProvider.GetInterfaceCPtr() {
    return new HandleRef(this, TelemetryDotNetSharedPINVOKE.IDatabaseProviderSwigImpl_IDatabaseProvider_GetInterfaceCPtr(swigCPtr.Handle));
  }

  /// <summary>
  /// Hands native code the vector's pointer, or zero if data is null, and returns the bool that
  /// native code reports.
  /// </summary>
  public virtual bool storeData(VectorUint8 data) {
    bool ret = TelemetryDotNetSharedPINVOKE.IDatabaseProviderSwigImpl_storeData(swigCPtr, VectorUint8.getCPtr(data));
if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual optionalBool dataUploadEnabled() {
    // The wrapper itself is never null; whether the optional holds a value is decided on the
    // native side.
    optionalBool ret = new optionalBool(TelemetryDotNetSharedPINVOKE.IDatabaseProviderSwigImpl_dataUploadEnabled(swigCPtr), true);
if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool setDataUploadEnabled(bool dataUploadEnabled) {
    // Sends the new flag to native code and returns its reported outcome.
    bool ret = TelemetryDotNetSharedPINVOKE.IDatabaseProviderSwigImpl_setDataUploadEnabled(swigCPtr, dataUploadEnabled);
if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual optionalString systemId() {
    // Owning wrapper around the native optional string, built before the pending-error check.
    optionalString ret = new optionalString(TelemetryDotNetSharedPINVOKE.IDatabaseProviderSwigImpl_systemId(swigCPtr), true);
if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual optionalBool storeThrottledRecordsEnabled() {
    optionalBool ret = new optionalBool(TelemetryDotNetSharedPINVOKE.IDatabaseProviderSwigImpl_storeThrottledRecordsEnabled(swigCPtr), true);
if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual optionalChronoSystemClockTimePoint internalLastRecordBufferReadTime() {
    // Same pattern with an optional time point: the result is owned and wrapped before errors are
    // checked.
    optionalChronoSystemClockTimePoint ret = new optionalChronoSystemClockTimePoint(TelemetryDotNetSharedPINVOKE.IDatabaseProviderSwigImpl_internalLastRecordBufferReadTime(swigCPtr), true);
if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }
}

/// <summary>
/// Managed handle to the native global data provider, created only from a native pointer.
/// </summary>
public class IGlobalDataProviderSwigImpl : IGlobalDataProvider, IDisposable {
  private HandleRef swigCPtr;
  private bool swigCMemOwnBase;

  internal IGlobalDataProviderSwigImpl(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IGlobalDataProviderSwigImpl obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IGlobalDataProviderSwigImpl() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnBase) {
          swigCMemOwnBase = false;
          TelemetryDotNetSharedPINVOKE.delete_IGlobalDataProviderSwigImpl(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
  HandleRef IGlobalDataProvider.GetInterfaceCPtr() {
    return new HandleRef(this, TelemetryDotNetSharedPINVOKE.IGlobalDataProviderSwigImpl_IGlobalDataProvider_GetInterfaceCPtr(swigCPtr.Handle));
  }

  public virtual Global globalData() {
    // Each call wraps a new owning Global around the returned pointer, with no zero check.
    Global ret = new Global(TelemetryDotNetSharedPINVOKE.IGlobalDataProviderSwigImpl_globalData(swigCPtr), true);
if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }
}

/// <summary>
/// Event record holding a type, an event name and an optional description, all stored natively.
/// Unlike the other wrappers, its ownership flag is protected, so subclasses can see it.
/// </summary>
public class InstallUninstall : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal InstallUninstall(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(InstallUninstall obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~InstallUninstall() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_InstallUninstall(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// The native object is created from the arguments first, with a null description passed as a
  /// zero pointer. A pending native error is thrown only after the wrapper exists, so the finalizer
  /// still cleans it up.
  /// </summary>
  public InstallUninstall(string type, string evt, optionalString description) : this(TelemetryDotNetSharedPINVOKE.new_InstallUninstall(type, evt, optionalString.getCPtr(description)), true) {
if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public TimeSpan utcTimestamp() {
    // The native value is read as milliseconds: 1500 becomes a TimeSpan of 1.5 seconds. No
    // pending-error check follows.
    TimeSpan ret = TimeSpan.FromMilliseconds(TelemetryDotNetSharedPINVOKE.InstallUninstall_utcTimestamp(swigCPtr));
    return ret;
  }

  public string type() {
    // The native UTF-16 string is copied into a managed string first, and its native buffer is
    // freed afterwards; doing it the other way round would read freed memory.
    IntPtr tempPtrRet = TelemetryDotNetSharedPINVOKE.InstallUninstall_type(swigCPtr);
    string ret = Marshal.PtrToStringUni(tempPtrRet);
    HandleRef __tempPtr = new HandleRef(null,tempPtrRet);
    CommonDotNet.DeleteArrayMemory(__tempPtr);
    return ret;
  }

  public string evt() {
    // Same copy-then-free steps as type().
    IntPtr tempPtrRet = TelemetryDotNetSharedPINVOKE.InstallUninstall_evt(swigCPtr);
    string ret = Marshal.PtrToStringUni(tempPtrRet);
    HandleRef __tempPtr=new HandleRef(null,tempPtrRet);
    CommonDotNet.DeleteArrayMemory(__tempPtr);
    return ret;
  }

  public optionalString description() {
    // Owning wrapper around the native optional, with no zero check and no pending-error check.
    optionalString ret = new optionalString(TelemetryDotNetSharedPINVOKE.InstallUninstall_description(swigCPtr), true);
    return ret;
  }
}

/// <summary>
/// Provider of a string-to-string parameter map. A C# subclass that overrides parameters is called
/// back from native code.
/// </summary>
public class IOutOfBandProductParameterProvider : IDisposable {
  private HandleRef swigCPtr;
  private bool swigCMemOwnBase;

  internal IOutOfBandProductParameterProvider(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IOutOfBandProductParameterProvider obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IOutOfBandProductParameterProvider() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnBase) {
          swigCMemOwnBase = false;
          TelemetryDotNetSharedPINVOKE.delete_IOutOfBandProductParameterProvider(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual MapStringString parameters() {
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.IOutOfBandProductParameterProvider_parameters(swigCPtr);
    // A zero native pointer yields null; otherwise the map is wrapped as owned.
    MapStringString ret = (cPtr == IntPtr.Zero) ? null : new MapStringString(cPtr, true);
if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Owns a new native instance and registers the override, in the same order as IConfiguration.
  /// </summary>
  public IOutOfBandProductParameterProvider() : this(TelemetryDotNetSharedPINVOKE.new_IOutOfBandProductParameterProvider(), true) {
    SwigDirectorConnect();
  }

  private void SwigDirectorConnect() {
    // This class has only one overridable method; without an override the delegate stays null and
    // null is passed to native code.
    if (SwigDerivedClassHasMethod("parameters", swigMethodTypes0)) swigDelegate0 = new SwigDelegateIOutOfBandProductParameterProvider_0(SwigDirectorparameters);
    TelemetryDotNetSharedPINVOKE.IOutOfBandProductParameterProvider_director_connect(swigCPtr, swigDelegate0);
  }

  /// <summary>
  /// Same derived-declaration test as in IConfiguration, checked against this class.
  /// </summary>
  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo methodInfo = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(IOutOfBandProductParameterProvider));
    return hasDerivedMethod;
  }

  private IntPtr SwigDirectorparameters() {
    // Returns the native pointer behind the override's map, or zero if the override returned null.
    return MapStringString.getCPtr(parameters()).Handle;
  }

  public delegate IntPtr SwigDelegateIOutOfBandProductParameterProvider_0();

  private static Type[] swigMethodTypes0 = new Type[] {  };
  /// <summary>
  /// Held in a field so the delegate lives as long as this object.
  /// </summary>
  private SwigDelegateIOutOfBandProductParameterProvider_0 swigDelegate0;
}

/// <summary>
/// Managed handle to the native out-of-band provider, created only from a native pointer.
/// </summary>
public class IOutOfBandProviderSwigImpl : IOutOfBandProvider, IDisposable {
  private HandleRef swigCPtr;
  private bool swigCMemOwnBase;

  internal IOutOfBandProviderSwigImpl(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IOutOfBandProviderSwigImpl obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IOutOfBandProviderSwigImpl() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnBase) {
          swigCMemOwnBase = false;
          TelemetryDotNetSharedPINVOKE.delete_IOutOfBandProviderSwigImpl(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
  HandleRef IOutOfBandProvider.GetInterfaceCPtr() {
    return new HandleRef(this, TelemetryDotNetSharedPINVOKE.IOutOfBandProviderSwigImpl_IOutOfBandProvider_GetInterfaceCPtr(swigCPtr.Handle));
  }

  public virtual bool checkGetRequestAllowed() {
    // Returns the native answer directly once the pending-error check passes; issueGetRequest
    // below works the same way.
    bool ret = TelemetryDotNetSharedPINVOKE.IOutOfBandProviderSwigImpl_checkGetRequestAllowed(swigCPtr);
if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool issueGetRequest() {
    bool ret = TelemetryDotNetSharedPINVOKE.IOutOfBandProviderSwigImpl_issueGetRequest(swigCPtr);
if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }
}

/// <summary>
/// Managed handle to the native record buffer, created only from a native pointer.
/// </summary>
public class IRecordBufferProviderSwigImpl : IRecordBufferProvider, IDisposable {
  private HandleRef swigCPtr;
  private bool swigCMemOwnBase;

  internal IRecordBufferProviderSwigImpl(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IRecordBufferProviderSwigImpl obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IRecordBufferProviderSwigImpl() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnBase) {
          swigCMemOwnBase = false;
          TelemetryDotNetSharedPINVOKE.delete_IRecordBufferProviderSwigImpl(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
  HandleRef IRecordBufferProvider.GetInterfaceCPtr() {
    return new HandleRef(this, TelemetryDotNetSharedPINVOKE.IRecordBufferProviderSwigImpl_IRecordBufferProvider_GetInterfaceCPtr(swigCPtr.Handle));
  }

  public virtual bool writeRecordData(VectorUint8 data) {
    // Passes the vector's native pointer, or zero when data is null.
    bool ret = TelemetryDotNetSharedPINVOKE.IRecordBufferProviderSwigImpl_writeRecordData(swigCPtr, VectorUint8.getCPtr(data));
if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool writeBatchRecordData(VectorVectorUint8 data) {
    // The batch variant sends a whole vector of byte vectors in one native call.
    bool ret = TelemetryDotNetSharedPINVOKE.IRecordBufferProviderSwigImpl_writeBatchRecordData(swigCPtr, VectorVectorUint8.getCPtr(data));
if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }
}

}
