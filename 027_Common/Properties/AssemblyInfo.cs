using System.Runtime.CompilerServices;

// 028's bindings build Common optionals and maps from native pointers (internal constructors and getCPtr).
[assembly: InternalsVisibleTo("Telemetry")]
