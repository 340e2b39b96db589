/*
 * Wraps a native build descriptor with four uint version parts, optional customer and variant
 * strings, and a debug flag. The constructor passes everything to native code and owns the result.
 * Numeric and bool getters return values directly, while string getters return new owning
 * optionalString wrappers.
 */
using System;
using System.Runtime.InteropServices;

namespace Telemetry {

public class Build : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// Decides whether Dispose deletes the native object; wrappers made through the internal
  /// constructor with false leave the deletion to whatever owns it.
  /// </summary>
  protected bool swigCMemOwn;

  internal Build(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Build obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~Build() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_Build(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // Runs whether or not a handle was released, so once Dispose has run the finalizer is
      // skipped.
      GC.SuppressFinalize(this);
    }
  }

  public Build(uint major, uint minor, uint buildId, uint revision, Common.optionalString customer, Common.optionalString variant, bool debugBuild) : this(TelemetryDotNetSharedPINVOKE.new_Build(major, minor, buildId, revision, Common.optionalString.getCPtr(customer), Common.optionalString.getCPtr(variant), debugBuild), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint major() {
    uint ret = TelemetryDotNetSharedPINVOKE.Build_major(swigCPtr);
    return ret;
  }

  public uint minor() {
    uint ret = TelemetryDotNetSharedPINVOKE.Build_minor(swigCPtr);
    return ret;
  }

  public uint buildId() {
    uint ret = TelemetryDotNetSharedPINVOKE.Build_buildId(swigCPtr);
    return ret;
  }

  public uint revision() {
    uint ret = TelemetryDotNetSharedPINVOKE.Build_revision(swigCPtr);
    return ret;
  }

  public Common.optionalString customer() {
    // A new wrapper is created on each call, so two calls give two objects that must each be
    // disposed.
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Build_customer(swigCPtr), true);
    return ret;
  }

  public Common.optionalString variant() {
    Common.optionalString ret = new Common.optionalString(TelemetryDotNetSharedPINVOKE.Build_variant(swigCPtr), true);
    return ret;
  }

  public bool debugBuild() {
    bool ret = TelemetryDotNetSharedPINVOKE.Build_debugBuild(swigCPtr);
    return ret;
  }

}

}
