/*
 * Hands out a Global object through globalData, next to a hidden HandleRef accessor.
 */
namespace Telemetry {
using System.Runtime.InteropServices;
using System.ComponentModel;

public interface IGlobalDataProvider {

  [EditorBrowsable(EditorBrowsableState.Never)]
  HandleRef GetInterfaceCPtr();

  Global globalData();
}
}
