/*
 * Holds a native shared future that yields an optional map of strings to seconds, and get() waits
 * until that value is set. An owned pointer is deleted by Dispose, or by the finalizer when
 * Dispose was never called.
 */
namespace Common {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native std::shared_future of an optional map of record type to seconds; get() waits until the
/// value is there.
/// </summary>
public class SharedFutureOptionalMapStringSeconds : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal SharedFutureOptionalMapStringSeconds(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SharedFutureOptionalMapStringSeconds obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~SharedFutureOptionalMapStringSeconds() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // The flag is cleared before the native delete, so a second Dispose, whether from code
          // or from the finalizer, never deletes twice.
          swigCMemOwn = false;
          CommonDotNet.delete_SharedFutureOptionalMapStringSeconds(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public optionalMapStringSeconds get() {
    optionalMapStringSeconds ret = new optionalMapStringSeconds(CommonDotNet.SharedFutureOptionalMapStringSeconds_get(swigCPtr), true);
    // If the native call left a pending exception, it is rethrown here as a .NET exception instead
    // of returning the result.
    if (CommonDotNet.SWIGPendingException.Pending) throw CommonDotNet.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
