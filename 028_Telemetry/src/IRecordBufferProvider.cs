/*
 * Takes record bytes, either one record or a batch, and each write returns a bool.
 */
namespace Telemetry {
using System.Runtime.InteropServices;
using System.ComponentModel;

public interface IRecordBufferProvider {

  [EditorBrowsable(EditorBrowsableState.Never)]
  HandleRef GetInterfaceCPtr();

  bool writeRecordData(Common.VectorUint8 data);
  /// <summary>
  /// The batch form takes a vector of byte vectors instead of a single byte vector.
  /// </summary>
  bool writeBatchRecordData(VectorVectorUint8 data);
}
}
