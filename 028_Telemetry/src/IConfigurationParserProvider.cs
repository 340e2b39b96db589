/*
 * Turns an XML string into a throttle configuration provider through parseConfiguration.
 */
namespace Telemetry {
using System.Runtime.InteropServices;
using System.ComponentModel;

public interface IConfigurationParserProvider {

  /// <summary>
  /// Kept out of IntelliSense; the HandleRef pairs this object with a native handle.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  HandleRef GetInterfaceCPtr();

  IThrottleConfigurationProvider parseConfiguration(string xml);
}
}
