/*
 * Wraps a native JSON notification record obtained as a pointer from other bindings, since no
 * public constructor exists. Disposal is the only thing it exposes.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

using Common;

/// <summary>
/// A JSON notification record; only native code creates one.
/// </summary>
public class JsonNotification : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal JsonNotification(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(JsonNotification obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~JsonNotification() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_JsonNotification(swigCPtr);
        }
        // Zeroing the handle makes later Dispose calls and the finalizer skip the native delete,
        // even for a wrapper that never owned the object.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

}

}
