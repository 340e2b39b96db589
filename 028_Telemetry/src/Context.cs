/*
 * Tells a System context from a User one; an unset value defaults to System, which is 0.
 */
namespace Telemetry {
 public enum Context {
  System,
  User
}
}
