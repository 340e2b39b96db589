/*
 * Wraps a native factory description made of an upload channel and optional site and server
 * values. The constructor passes the channel as an integer and the optional values as raw handles
 * to the native constructor, and the getters read them back. Dispose deletes the owned native
 * object once.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

/**
 * Factory class.
 */
public class Factory : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Factory(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Factory obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~Factory() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_Factory(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Members are passed to native code by position, DIRECT_AWS_S3 as 0 and PROXIED_NFS as 1, so
  /// reordering or inserting members changes the value the native side receives.
  /// </summary>
  public enum UploadChannel {
    DIRECT_AWS_S3,
    PROXIED_NFS
  }

  public Factory(Factory.UploadChannel channel, optionalProductFactorySite arg1, optionalProductFactoryServer arg2) : this(TelemetryDotNetSharedPINVOKE.new_Factory((int)channel, optionalProductFactorySite.getCPtr(arg1), optionalProductFactoryServer.getCPtr(arg2)), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public Factory.UploadChannel uploadChannel() {
    // The integer is cast back without a range check, so a native value such as 2 comes back as an
    // unnamed UploadChannel value.
    Factory.UploadChannel ret = (Factory.UploadChannel)TelemetryDotNetSharedPINVOKE.Factory_uploadChannel(swigCPtr);
    return ret;
  }

  public optionalProductFactorySite Site() {
    optionalProductFactorySite ret = new optionalProductFactorySite(TelemetryDotNetSharedPINVOKE.Factory_Site(swigCPtr), true);
    return ret;
  }

  public optionalProductFactoryServer server() {
    optionalProductFactoryServer ret = new optionalProductFactoryServer(TelemetryDotNetSharedPINVOKE.Factory_server(swigCPtr), true);
    return ret;
  }

}

}
