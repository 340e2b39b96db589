/*
 * Names archive file types; UNKNOWN is 0, the default, and ZIP is 1.
 */
namespace Telemetry {
public enum ArchiveFileType {
  UNKNOWN,
  ZIP
}
}
