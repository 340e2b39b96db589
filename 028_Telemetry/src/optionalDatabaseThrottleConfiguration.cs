/*
 * Wraps a native optional database throttle configuration. makeOptional(v) wraps v, none() and the
 * default constructor take no value, isPresent() reports presence, and get() hands back the
 * configuration as a new owned wrapper. The class is not sealed and get and isPresent are virtual,
 * so a subclass can change them while Dispose stays the shared cleanup path.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

using Common;

/// <summary>
/// Native optional of the throttle configuration kept in the database.
/// </summary>
public class optionalDatabaseThrottleConfiguration : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal optionalDatabaseThrottleConfiguration(IntPtr cPtr, bool cMemoryOwn) {
    // A cMemoryOwn of false leaves the native object to whoever created it, and Dispose then only
    // clears the pointer.
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(optionalDatabaseThrottleConfiguration obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~optionalDatabaseThrottleConfiguration() {
    Dispose();
  }

  /// <summary>
  /// Dispose is virtual, and the finalizer calls it, so an override must still release the native
  /// pointer or call this one.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_optionalDatabaseThrottleConfiguration(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual DatabaseThrottleConfiguration get() {
    // get() makes no presence or exception check, so test isPresent() before calling it.
    DatabaseThrottleConfiguration ret = new DatabaseThrottleConfiguration(TelemetryDotNetSharedPINVOKE.optionalDatabaseThrottleConfiguration_get(swigCPtr), true);
    return ret;
  }

  public virtual bool isPresent() {
    bool ret = TelemetryDotNetSharedPINVOKE.optionalDatabaseThrottleConfiguration_isPresent(swigCPtr);
    return ret;
  }

  public static optionalDatabaseThrottleConfiguration makeOptional(DatabaseThrottleConfiguration v) {
    optionalDatabaseThrottleConfiguration ret = new optionalDatabaseThrottleConfiguration(TelemetryDotNetSharedPINVOKE.optionalDatabaseThrottleConfiguration_makeOptional(DatabaseThrottleConfiguration.getCPtr(v)), true);
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static optionalDatabaseThrottleConfiguration none() {
    optionalDatabaseThrottleConfiguration ret = new optionalDatabaseThrottleConfiguration(TelemetryDotNetSharedPINVOKE.optionalDatabaseThrottleConfiguration_none(), true);
    return ret;
  }

  public optionalDatabaseThrottleConfiguration() : this(TelemetryDotNetSharedPINVOKE.new_optionalDatabaseThrottleConfiguration(), true) {
  }

}

}
