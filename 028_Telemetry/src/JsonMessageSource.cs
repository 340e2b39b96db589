/*
 * Names where a JSON message comes from: CORE is 0 and PCDR is 1.
 */
namespace Telemetry {
public enum JsonMessageSource {
  CORE,
  PCDR
}
}
