/*
 * Lists kinds of addon record; UNKNOWN comes first, so it is the default value 0.
 */
namespace Telemetry {
public enum AddonRecordType {
  UNKNOWN,
  TARGET,
  TRIGGER,
  DOWNLOAD
}
}
