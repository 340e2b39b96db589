/*
 * Public contract of the telemetry client. It has one pushRecord overload per record type, such as
 * views, clicks, crashes, and updater and OS timing events. It also has a helper that builds and
 * pushes an error record from loose fields, an upload of stored records returning bool, and
 * shutdown. GetInterfaceCPtr is hidden from editors and returns the HandleRef that implementations
 * pass across the interop boundary.
 */
namespace Telemetry {
using System.Runtime.InteropServices;
using System.ComponentModel;

using Common;

public interface ITelemetry {

  [EditorBrowsable(EditorBrowsableState.Never)]
  HandleRef GetInterfaceCPtr();

  void shutdown();

  void pushRecord(ClientEvent record);

  void pushRecord(Click record);

  void pushRecord(ErrorRecord record);

  void pushRecord(ExceptionRecord record);

  void pushRecord(InstallUninstall record);

  void pushRecord(View record);

  void pushRecord(Addon record);

  void pushRecord(AddonAction record);

  void pushRecord(Warranty record);

  void pushRecord(JsonError record);

  void pushRecord(JsonInitAckSettings record);

  void pushRecord(JsonMessage record);

  void pushRecord(JsonNotification record);

  void pushRecord(Alert record);

  void pushRecord(ApplicationCrash record);

  void pushRecord(DriverIssue record);

  void pushRecord(OSCrash record);

  void pushRecord(OSHibernateTime record);

  void pushRecord(OSShutdownTime record);

  void pushRecord(OSSleepTime record);

  void pushRecord(OSStartupTime record);

  void pushRecord(OSUnexpectedShutdown record);

  void pushRecord(UpdaterLaunched record);

  void pushRecord(UpdaterAvailableProductUpdate record);

  void pushRecord(UpdaterDownloadProductUpdate record);

  void pushRecord(UpdaterExecuteInstaller record);

  void pushRecord(SystemInformationCollection record);

  /// <summary>
  /// Only component is a plain string; every other field is an optional wrapper, so callers can
  /// leave source, code, message, description and details unset.
  /// </summary>
  void createAndPushRecordError(string component, optionalString source, optionalInt64 code, optionalString message, optionalString description, optionalString details);

  bool uploadStoredRecords();

}
}
