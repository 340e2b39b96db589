/*
 * Holds determination values numbered 0 to 5 in declared order, with DETERMINATION_FALSE as 0.
 */
namespace Telemetry {
public enum DeterminationType {
  DETERMINATION_FALSE,
  DETERMINATION_TRUE,
  NONE,
  LOW,
  MEDIUM,
  HIGH
}
}
