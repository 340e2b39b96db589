/*
 * Wraps a native upload provider and lets a managed subclass stand in for it. Calls made from
 * managed code go straight to the native entry points and rethrow any pending native exception.
 * When a subclass is built through the public constructor, the native object is created and owned
 * here. The connect step then registers a delegate for each overload the subclass overrides, so
 * native calls to those methods land in the managed override. Incoming native arguments are
 * wrapped without ownership, and results go back to native code as raw handles.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

public class IUploadProvider : IDisposable {
  private HandleRef swigCPtr;
  private bool swigCMemOwnBase;

  internal IUploadProvider(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IUploadProvider obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IUploadProvider() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnBase) {
          swigCMemOwnBase = false;
          TelemetryDotNetSharedPINVOKE.delete_IUploadProvider(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual void setProxy(Proxy proxy) {
    TelemetryDotNetSharedPINVOKE.IUploadProvider_setProxy(swigCPtr, Proxy.getCPtr(proxy));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual bool uploadData(Common.VectorUint8 data, Common.optionalChronoMilliseconds timeout) {
    bool ret = TelemetryDotNetSharedPINVOKE.IUploadProvider_uploadData__SWIG_0(swigCPtr, Common.VectorUint8.getCPtr(data), Common.optionalChronoMilliseconds.getCPtr(timeout));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool uploadData(Common.VectorUint8 data) {
    bool ret = TelemetryDotNetSharedPINVOKE.IUploadProvider_uploadData__SWIG_1(swigCPtr, Common.VectorUint8.getCPtr(data));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual Common.MapUint32VectorUint8 buildUploadDataBatch(Common.MapUint32VectorUint8 data) {
    Common.MapUint32VectorUint8 ret = new Common.MapUint32VectorUint8(TelemetryDotNetSharedPINVOKE.IUploadProvider_buildUploadDataBatch(swigCPtr, Common.MapUint32VectorUint8.getCPtr(data)), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual Common.VectorUint32 uploadDataBatch(Common.MapUint32VectorUint8 data, Common.optionalChronoMilliseconds timeout) {
    Common.VectorUint32 ret = new Common.VectorUint32(TelemetryDotNetSharedPINVOKE.IUploadProvider_uploadDataBatch__SWIG_0(swigCPtr, Common.MapUint32VectorUint8.getCPtr(data), Common.optionalChronoMilliseconds.getCPtr(timeout)), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual Common.VectorUint32 uploadDataBatch(Common.MapUint32VectorUint8 data) {
    Common.VectorUint32 ret = new Common.VectorUint32(TelemetryDotNetSharedPINVOKE.IUploadProvider_uploadDataBatch__SWIG_1(swigCPtr, Common.MapUint32VectorUint8.getCPtr(data)), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Delegate shapes for native-to-managed calls, one for each virtual overload in declaration
  /// order; arguments and results cross as raw pointers, except uploadData's flag, which crosses as
  /// bool.
  /// </summary>
  public delegate void SwigDelegateIUploadProvider_0(IntPtr proxy);
  public delegate bool SwigDelegateIUploadProvider_1(IntPtr data, IntPtr timeout);
  public delegate bool SwigDelegateIUploadProvider_2(IntPtr data);
  public delegate IntPtr SwigDelegateIUploadProvider_3(IntPtr data);
  public delegate IntPtr SwigDelegateIUploadProvider_4(IntPtr data, IntPtr timeout);
  public delegate IntPtr SwigDelegateIUploadProvider_5(IntPtr data);

  /// <summary>
  /// Kept in fields so each delegate stays reachable for as long as this object does; a collected
  /// delegate would leave native code calling through a dead function pointer. Slots for methods
  /// that are not overridden stay null.
  /// </summary>
  private SwigDelegateIUploadProvider_0 swigDelegate0;
  private SwigDelegateIUploadProvider_1 swigDelegate1;
  private SwigDelegateIUploadProvider_2 swigDelegate2;
  private SwigDelegateIUploadProvider_3 swigDelegate3;
  private SwigDelegateIUploadProvider_4 swigDelegate4;
  private SwigDelegateIUploadProvider_5 swigDelegate5;

  /// <summary>
  /// Creates a new native object owned by this wrapper, then connects the overrides right after
  /// creation.
  /// </summary>
  public IUploadProvider() : this(TelemetryDotNetSharedPINVOKE.new_IUploadProvider(), true) {
    SwigDirectorConnect();
  }

  private void SwigDirectorConnect() {
    // Each check fills at most one slot. A subclass that overrides setProxy gets a non-null
    // delegate, while a class that only inherits it leaves the slot null when connecting.
    if (SwigDerivedClassHasMethod("setProxy", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateIUploadProvider_0(SwigDirectorsetProxy);
    if (SwigDerivedClassHasMethod("uploadData", swigMethodTypes1))
      swigDelegate1 = new SwigDelegateIUploadProvider_1(SwigDirectoruploadData__SWIG_0);
    // The two uploadData overloads share a name, so only the parameter-type arrays tell them
    // apart; a subclass that overrides just the one-argument form fills only swigDelegate2.
    if (SwigDerivedClassHasMethod("uploadData", swigMethodTypes2))
      swigDelegate2 = new SwigDelegateIUploadProvider_2(SwigDirectoruploadData__SWIG_1);
    if (SwigDerivedClassHasMethod("buildUploadDataBatch", swigMethodTypes3))
      swigDelegate3 = new SwigDelegateIUploadProvider_3(SwigDirectorbuildUploadDataBatch);
    if (SwigDerivedClassHasMethod("uploadDataBatch", swigMethodTypes4))
      swigDelegate4 = new SwigDelegateIUploadProvider_4(SwigDirectoruploadDataBatch__SWIG_0);
    if (SwigDerivedClassHasMethod("uploadDataBatch", swigMethodTypes5))
      swigDelegate5 = new SwigDelegateIUploadProvider_5(SwigDirectoruploadDataBatch__SWIG_1);
    // The six slots are passed by position, so reordering them here would bind overrides to the
    // wrong native method.
    TelemetryDotNetSharedPINVOKE.IUploadProvider_director_connect(swigCPtr, swigDelegate0, swigDelegate1, swigDelegate2, swigDelegate3, swigDelegate4, swigDelegate5);
  }

  /// <summary>
  /// Looks up the overload with exactly these parameter types on the runtime type and reports
  /// whether it was declared below this base class. For a plain IUploadProvider the declaring type
  /// is the base itself, so the result is false; for a subclass overriding uploadDataBatch(map),
  /// the declaring type is the subclass, so the result is true.
  /// </summary>
  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo methodInfo = this.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(IUploadProvider));
    return hasDerivedMethod;
  }

  /// <summary>
  /// Callback targets. Each one wraps the incoming native pointers with ownership set to false, so
  /// disposing these temporary wrappers never frees memory the native caller still holds, and then
  /// dispatches through the virtual method to the override.
  /// </summary>
  private void SwigDirectorsetProxy(IntPtr proxy) {
    setProxy(new Proxy(proxy, false));
  }

  private bool SwigDirectoruploadData__SWIG_0(IntPtr data, IntPtr timeout) {
    return uploadData(new Common.VectorUint8(data, false), new Common.optionalChronoMilliseconds(timeout, false));
  }

  private bool SwigDirectoruploadData__SWIG_1(IntPtr data) {
    return uploadData(new Common.VectorUint8(data, false));
  }

  private IntPtr SwigDirectorbuildUploadDataBatch(IntPtr data) {
    // The returned wrapper's raw handle goes back to native code; a null result from the override
    // becomes a zero pointer through getCPtr.
    return Common.MapUint32VectorUint8.getCPtr(buildUploadDataBatch(new Common.MapUint32VectorUint8(data, false))).Handle;
  }

  private IntPtr SwigDirectoruploadDataBatch__SWIG_0(IntPtr data, IntPtr timeout) {
    return Common.VectorUint32.getCPtr(uploadDataBatch(new Common.MapUint32VectorUint8(data, false), new Common.optionalChronoMilliseconds(timeout, false))).Handle;
  }

  private IntPtr SwigDirectoruploadDataBatch__SWIG_1(IntPtr data) {
    return Common.VectorUint32.getCPtr(uploadDataBatch(new Common.MapUint32VectorUint8(data, false))).Handle;
  }

  /// <summary>
  /// Static, so they are initialised before any constructor runs and are ready when
  /// SwigDirectorConnect reads them. Each array lists one overload's parameter types for the
  /// reflection lookup; types3 and types5 hold the same type but are paired with different method
  /// names.
  /// </summary>
  private static Type[] swigMethodTypes0 = new Type[] { typeof(Proxy) };
  private static Type[] swigMethodTypes1 = new Type[] { typeof(Common.VectorUint8), typeof(Common.optionalChronoMilliseconds) };
  private static Type[] swigMethodTypes2 = new Type[] { typeof(Common.VectorUint8) };
  private static Type[] swigMethodTypes3 = new Type[] { typeof(Common.MapUint32VectorUint8) };
  private static Type[] swigMethodTypes4 = new Type[] { typeof(Common.MapUint32VectorUint8), typeof(Common.optionalChronoMilliseconds) };
  private static Type[] swigMethodTypes5 = new Type[] { typeof(Common.MapUint32VectorUint8) };
}

}
