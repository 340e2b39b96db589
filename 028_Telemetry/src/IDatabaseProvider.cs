/*
 * Contract handed to XMLThrottleConfigurationProvider, whose constructor passes only its
 * GetInterfaceCPtr handle to native code; members store bytes and expose optional flags, an id and
 * a read time.
 */
namespace Telemetry {
using System.Runtime.InteropServices;
using System.ComponentModel;

using Common;

public interface IDatabaseProvider {

  [EditorBrowsable(EditorBrowsableState.Never)]
  HandleRef GetInterfaceCPtr();

  bool storeData(VectorUint8 data);

  optionalBool dataUploadEnabled();

  bool setDataUploadEnabled(bool dataUploadEnabled);

  optionalString systemId();

  optionalBool storeThrottledRecordsEnabled();

  optionalChronoSystemClockTimePoint internalLastRecordBufferReadTime();

}
}
