/*
 * Wraps a native record announcing an available product update. It is made only from an existing
 * native pointer and offers nothing beyond disposal.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

using Common;

/// <summary>
/// Updater record: a product update is available; only native code creates one.
/// </summary>
public class UpdaterAvailableProductUpdate : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal UpdaterAvailableProductUpdate(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(UpdaterAvailableProductUpdate obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~UpdaterAvailableProductUpdate() {
    Dispose();
  }

  public virtual void Dispose() {
    // The lock keeps two concurrent Dispose calls from both passing the handle check and deleting
    // the record twice.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_UpdaterAvailableProductUpdate(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

}

}
