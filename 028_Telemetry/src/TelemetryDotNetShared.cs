/*
 * Static entry points that build a native telemetry instance from managed providers, shut the
 * library down and turn on logging.
 */
namespace Telemetry {
using global::System;
using global::System.Runtime.InteropServices;

public class TelemetryDotNetShared {
  public static ITelemetry createTelemetry(IConfiguration configuration, IOutOfBandProvider outOfBandProvider, IGlobalDataProvider globalDataProvider, IUploadProvider uploadProvider, IDatabaseProvider databaseProvider, IRecordBufferProvider recordBufferProvider) {
    // Interface arguments are converted with GetInterfaceCPtr and class arguments with getCPtr; a
    // null argument becomes a zero pointer either way. A zero result gives null, otherwise an
    // owning ITelemetrySwigImpl. No pending-error check follows.
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.createTelemetry__SWIG_0(IConfiguration.getCPtr(configuration), outOfBandProvider == null ? new HandleRef(null, IntPtr.Zero) : outOfBandProvider.GetInterfaceCPtr(), globalDataProvider == null ? new HandleRef(null, IntPtr.Zero) : globalDataProvider.GetInterfaceCPtr(), IUploadProvider.getCPtr(uploadProvider), databaseProvider == null ? new HandleRef(null, IntPtr.Zero) : databaseProvider.GetInterfaceCPtr(), recordBufferProvider == null ? new HandleRef(null, IntPtr.Zero) : recordBufferProvider.GetInterfaceCPtr());
    ITelemetry ret = (cPtr == IntPtr.Zero) ? null : new ITelemetrySwigImpl(cPtr, true);
    return ret;
  }

  public static ITelemetry createTelemetry(IConfiguration configuration, IOutOfBandProvider outOfBandProvider, IGlobalDataProvider globalDataProvider, IUploadProvider uploadProvider, IDatabaseProvider databaseProvider, IRecordBufferProvider recordBufferProvider, IThrottleConfigurationProvider throttleConfigurationProvider) {
    // Same conversion as above, plus a throttle configuration passed through getCPtr to a separate
    // native overload.
    IntPtr cPtr = TelemetryDotNetSharedPINVOKE.createTelemetry__SWIG_1(IConfiguration.getCPtr(configuration), outOfBandProvider == null ? new HandleRef(null, IntPtr.Zero) : outOfBandProvider.GetInterfaceCPtr(), globalDataProvider == null ? new HandleRef(null, IntPtr.Zero) : globalDataProvider.GetInterfaceCPtr(), IUploadProvider.getCPtr(uploadProvider), databaseProvider == null ? new HandleRef(null, IntPtr.Zero) : databaseProvider.GetInterfaceCPtr(), recordBufferProvider == null ? new HandleRef(null, IntPtr.Zero) : recordBufferProvider.GetInterfaceCPtr(), IThrottleConfigurationProvider.getCPtr(throttleConfigurationProvider));
    ITelemetry ret = (cPtr == IntPtr.Zero) ? null : new ITelemetrySwigImpl(cPtr, true);
    return ret;
  }

  public static void fullShutdownTelemetry() {
    // Forwards straight to native code with no pending-error check.
    TelemetryDotNetSharedPINVOKE.fullShutdownTelemetry();
  }

  public static void enableLogging(string loggingBaseDir) {
    TelemetryDotNetSharedPINVOKE.enableLogging(loggingBaseDir);
    // Unlike the other entry points here, this one rethrows a pending native error after the call.
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
