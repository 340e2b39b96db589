/*
 * Holds a native pointer with no operations of its own and no Dispose, so it never frees what it
 * points to.
 */
namespace Telemetry {
using global::System;
using global::System.Runtime.InteropServices;

public class SWIGTYPE_p_boost__optionalT_telemetry__records__operatingSystem__Linux_t {
  private HandleRef swigCPtr;

  /// <summary>
  /// futureUse is never read; only the pointer is stored.
  /// </summary>
  internal SWIGTYPE_p_boost__optionalT_telemetry__records__operatingSystem__Linux_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Gives subclasses a wrapper whose handle is zero.
  /// </summary>
  protected SWIGTYPE_p_boost__optionalT_telemetry__records__operatingSystem__Linux_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_boost__optionalT_telemetry__records__operatingSystem__Linux_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
