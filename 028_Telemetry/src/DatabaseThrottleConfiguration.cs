/*
 * Wraps a native configuration with two optional string fields, optETag and optXMLContent, exposed
 * as read-write properties that go straight to native setters and getters.
 */
using System;
using System.Runtime.InteropServices;

namespace Telemetry {

public class DatabaseThrottleConfiguration : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal DatabaseThrottleConfiguration(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(DatabaseThrottleConfiguration obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~DatabaseThrottleConfiguration() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_DatabaseThrottleConfiguration(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public Common.optionalString optETag {
    set {
      // Setting null passes a zero handle to the native setter.
      TelemetryDotNetSharedPINVOKE.DatabaseThrottleConfiguration_optETag_set(swigCPtr, Common.optionalString.getCPtr(value));
    } 
    get {
      IntPtr cPtr = TelemetryDotNetSharedPINVOKE.DatabaseThrottleConfiguration_optETag_get(swigCPtr);
      // The getter wraps the native field pointer without ownership, so disposing the result frees
      // nothing. A zero pointer yields null, and each read makes a new wrapper.
      Common.optionalString ret = (cPtr == IntPtr.Zero) ? null : new Common.optionalString(cPtr, false);
      return ret;
    } 
  }

  public Common.optionalString optXMLContent {
    set {
      TelemetryDotNetSharedPINVOKE.DatabaseThrottleConfiguration_optXMLContent_set(swigCPtr, Common.optionalString.getCPtr(value));
    } 
    get {
      IntPtr cPtr = TelemetryDotNetSharedPINVOKE.DatabaseThrottleConfiguration_optXMLContent_get(swigCPtr);
      Common.optionalString ret = (cPtr == IntPtr.Zero) ? null : new Common.optionalString(cPtr, false);
      return ret;
    } 
  }

  /// <summary>
  /// Unlike the other constructors here, this one does not check for a pending native exception
  /// after creation.
  /// </summary>
  public DatabaseThrottleConfiguration() : this(TelemetryDotNetSharedPINVOKE.new_DatabaseThrottleConfiguration(), true) {
  }

}

}
