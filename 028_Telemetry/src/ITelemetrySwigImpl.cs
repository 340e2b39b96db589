/*
 * Exposes a native telemetry object to managed code by holding its pointer and forwarding each
 * call to a native entry point. Every call passes the held handle plus the argument's own handle,
 * then checks the pending-exception slot and rethrows whatever the native side left there, so a
 * native failure surfaces as a managed exception once the call returns. The wrapper may or may not
 * own the native memory. Dispose, called directly or from the finalizer, deletes the native object
 * only when this wrapper owns it, and then zeroes the handle. The many pushRecord overloads differ
 * only in the record type and the numbered entry point they reach.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

public class ITelemetrySwigImpl : ITelemetry, IDisposable {
  /// <summary>
  /// Handle to the native object. The HandleRef ties it to this wrapper, so the wrapper stays
  /// reachable until a native call that uses it completes; it is set to a zero handle by Dispose.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper is responsible for deleting the native object; it is cleared just
  /// before deletion so the delete happens once.
  /// </summary>
  private bool swigCMemOwnBase;

  /// <summary>
  /// Internal, so only the interop layer builds wrappers from raw pointers; cMemoryOwn decides
  /// whether Dispose later frees the native object.
  /// </summary>
  internal ITelemetrySwigImpl(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Used when a wrapper is passed as an argument: a null wrapper becomes a zero handle instead of
  /// throwing, so a null record reaches native code as a null pointer.
  /// </summary>
  internal static HandleRef getCPtr(ITelemetrySwigImpl obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Finalizer path for wrappers that were never disposed explicitly; Dispose suppresses
  /// finalization, so this does not run again after an explicit Dispose.
  /// </summary>
  ~ITelemetrySwigImpl() {
    Dispose();
  }

  /// <summary>
  /// Safe to call more than once: a second call finds the zero handle and skips deletion. The lock
  /// serialises an explicit Dispose against the finalizer or another thread. A non-owning wrapper
  /// only forgets its pointer and leaves the native object to its owner.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnBase) {
          // Cleared before the delete call, so a re-entrant Dispose on the same thread, which the
          // lock does not block, cannot delete the same pointer twice.
          swigCMemOwnBase = false;
          TelemetryDotNetSharedPINVOKE.delete_ITelemetrySwigImpl(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // Runs even when the handle was already zero, so disposing an already released wrapper still
      // takes it off the finalization queue.
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Hidden from editor completion and, as an explicit interface implementation, reachable only
  /// through an ITelemetry reference.
  /// </summary>
  [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
  HandleRef ITelemetry.GetInterfaceCPtr() {
    // Asks the native side for this object's pointer viewed as the interface, and wraps it with
    // this as the holder, so the wrapper stays reachable during any native call the handle is
    // passed to.
    return new HandleRef(this, TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_ITelemetry_GetInterfaceCPtr(swigCPtr.Handle));
  }

  /// <summary>
  /// Forwards to the native shutdown; a native failure is rethrown here rather than returned.
  /// </summary>
  public virtual void shutdown() {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_shutdown(swigCPtr);
    // This check must follow the native call directly; without it, an error the native side stored
    // would go unreported by this call.
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Each pushRecord overload hands the record's native pointer to its own type-specific entry
  /// point; a null record is passed as a zero handle by getCPtr.
  /// </summary>
  public virtual void pushRecord(ClientEvent record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_0(swigCPtr, ClientEvent.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(Click record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_1(swigCPtr, Click.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(ErrorRecord record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_2(swigCPtr, ErrorRecord.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(ExceptionRecord record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_3(swigCPtr, ExceptionRecord.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(InstallUninstall record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_4(swigCPtr, InstallUninstall.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(View record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_5(swigCPtr, View.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(Addon record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_6(swigCPtr, Addon.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(AddonAction record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_7(swigCPtr, AddonAction.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(Warranty record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_8(swigCPtr, Warranty.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(JsonError record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_9(swigCPtr, JsonError.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(JsonInitAckSettings record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_10(swigCPtr, JsonInitAckSettings.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(JsonMessage record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_11(swigCPtr, JsonMessage.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(JsonNotification record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_12(swigCPtr, JsonNotification.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(Alert record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_13(swigCPtr, Alert.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(ApplicationCrash record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_14(swigCPtr, ApplicationCrash.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(DriverIssue record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_15(swigCPtr, DriverIssue.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(OSCrash record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_16(swigCPtr, OSCrash.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(OSHibernateTime record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_17(swigCPtr, OSHibernateTime.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(OSShutdownTime record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_18(swigCPtr, OSShutdownTime.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(OSSleepTime record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_19(swigCPtr, OSSleepTime.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(OSStartupTime record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_20(swigCPtr, OSStartupTime.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(OSUnexpectedShutdown record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_21(swigCPtr, OSUnexpectedShutdown.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(UpdaterLaunched record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_22(swigCPtr, UpdaterLaunched.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(UpdaterAvailableProductUpdate record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_23(swigCPtr, UpdaterAvailableProductUpdate.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(UpdaterDownloadProductUpdate record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_24(swigCPtr, UpdaterDownloadProductUpdate.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(UpdaterExecuteInstaller record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_25(swigCPtr, UpdaterExecuteInstaller.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pushRecord(SystemInformationCollection record) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_pushRecord__SWIG_26(swigCPtr, SystemInformationCollection.getCPtr(record));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Builds and pushes an error record in one call. component is a plain required string, while
  /// every other field is an optional wrapper that becomes a zero handle when passed as null.
  /// </summary>
  public virtual void createAndPushRecordError(string component, Common.optionalString source, Common.optionalInt64 code, Common.optionalString message, Common.optionalString description, Common.optionalString details) {
    TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_createAndPushRecordError(swigCPtr, component, Common.optionalString.getCPtr(source), Common.optionalInt64.getCPtr(code), Common.optionalString.getCPtr(message), Common.optionalString.getCPtr(description), Common.optionalString.getCPtr(details));
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual bool uploadStoredRecords() {
    // The native result is held until after the exception check, so if the native call fails the
    // caller gets the exception and never sees the returned flag.
    bool ret = TelemetryDotNetSharedPINVOKE.ITelemetrySwigImpl_uploadStoredRecords(swigCPtr);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
