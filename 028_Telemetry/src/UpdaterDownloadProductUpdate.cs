/*
 * Wraps a native record for a downloaded product update. It is built from a pointer with an
 * ownership flag and released through Dispose or the finalizer.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

using Common;

/// <summary>
/// Updater record: a product update was downloaded; only native code creates one.
/// </summary>
public class UpdaterDownloadProductUpdate : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal UpdaterDownloadProductUpdate(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Gives calls in this assembly the raw handle, and a null wrapper yields a zero pointer instead
  /// of throwing.
  /// </summary>
  internal static HandleRef getCPtr(UpdaterDownloadProductUpdate obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~UpdaterDownloadProductUpdate() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_UpdaterDownloadProductUpdate(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

}

}
