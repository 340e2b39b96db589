/*
 * Wraps a native JSON message record that .NET code cannot create, because the only constructor is
 * internal and takes an existing pointer. Dispose or the finalizer deletes it when owned.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

using Common;

/// <summary>
/// A JSON message record; only native code creates one.
/// </summary>
public class JsonMessage : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal JsonMessage(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(JsonMessage obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~JsonMessage() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        // A non-owned wrapper only drops the pointer, and the native object stays with its owner.
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_JsonMessage(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

}

}
