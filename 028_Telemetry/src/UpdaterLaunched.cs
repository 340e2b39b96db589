/*
 * Wraps a native record that the updater started. It is created only from an existing pointer and
 * deleted on Dispose or finalization when owned.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

using Common;

/// <summary>
/// Updater record: the updater started; only native code creates one.
/// </summary>
public class UpdaterLaunched : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal UpdaterLaunched(IntPtr cPtr, bool cMemoryOwn) {
    // The HandleRef ties the pointer to this wrapper, keeping the wrapper alive for the length of
    // each native call that uses the handle.
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(UpdaterLaunched obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~UpdaterLaunched() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_UpdaterLaunched(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

}

}
