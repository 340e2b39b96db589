/*
 * Contract pairing a check on whether a GET request is allowed with a call that issues one; both
 * return bool.
 */
namespace Telemetry {
using System.Runtime.InteropServices;
using System.ComponentModel;

using Common;

public interface IOutOfBandProvider {

  [EditorBrowsable(EditorBrowsableState.Never)]
  HandleRef GetInterfaceCPtr();

  bool checkGetRequestAllowed();

  bool issueGetRequest();
}
}
