/*
 * Wraps a native record that an installer was run. Only a native pointer can produce one, and
 * disposal frees it when owned.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

using Common;

/// <summary>
/// Updater record: an installer was run; only native code creates one.
/// </summary>
public class UpdaterExecuteInstaller : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal UpdaterExecuteInstaller(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(UpdaterExecuteInstaller obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~UpdaterExecuteInstaller() {
    // The finalizer reuses Dispose, so an owned record that is dropped without Dispose is still
    // deleted when collected.
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_UpdaterExecuteInstaller(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

}

}
