/*
 * Wraps a native server description built from five optional strings: version, operating system,
 * group, config and phase. The constructor passes them to the native side. Each accessor returns a
 * new wrapper that owns the native value the call returns, and the server itself frees its native
 * record once through Dispose or the finalizer.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

public class Server : global::System.IDisposable {
  internal HandleRef swigCPtr;
  /// <summary>
  /// Native delete runs only while this is true.
  /// </summary>
  protected bool swigCMemOwn;

  internal Server(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Server obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~Server() {
    // Finalization reuses Dispose so the native record is freed even if Dispose is never called.
    Dispose();
  }

  public virtual void Dispose() {
    // The lock, plus clearing the flag before delete, prevents a double free from concurrent or
    // repeated disposal.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_Server(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Each optional string is passed as its native handle. The constructed record is adopted with
  /// ownership, and a pending native error throws.
  /// </summary>
  public Server(Common.optionalString version, Common.optionalString operatingSystem, Common.optionalString group, Common.optionalString config, Common.optionalString phase) : this(TelemetryDotNetSharedPINVOKE.new_Server(Common.optionalString.getCPtr(version), Common.optionalString.getCPtr(operatingSystem), Common.optionalString.getCPtr(group), Common.optionalString.getCPtr(config), Common.optionalString.getCPtr(phase)), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public Common.optionalString version() {
    // Each call creates a separate owning wrapper, so reading a field repeatedly allocates native
    // values that each need disposal or finalization.
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Server_version(swigCPtr), true);
    return ret;
  }

  public Common.optionalString operatingSystem() {
    // Same owning-wrapper pattern as version().
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Server_operatingSystem(swigCPtr), true);
    return ret;
  }

  public Common.optionalString group() {
    // Owning wrapper over the native group value, created anew on each call.
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Server_group(swigCPtr), true);
    return ret;
  }

  public Common.optionalString config() {
    // Owning wrapper over the native config value, created anew on each call.
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Server_config(swigCPtr), true);
    return ret;
  }

  public Common.optionalString phase() {
    // Owning wrapper over the native phase value, created anew on each call.
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Server_phase(swigCPtr), true);
    return ret;
  }

}

}
