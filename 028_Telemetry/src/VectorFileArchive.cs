/*
 * Wraps a native vector of file archive records: Add passes a record's handle in, and the indexer
 * wraps each result as a new owned record. It has no enumerator, so callers loop from 0 to Count.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

using Common;

/// <summary>
/// Native vector of FileArchive records (the files a system-information record carries).
/// </summary>
public class VectorFileArchive : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal VectorFileArchive(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(VectorFileArchive obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~VectorFileArchive() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_VectorFileArchive(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public VectorFileArchive() : this(TelemetryDotNetSharedPINVOKE.new_VectorFileArchive(), true) {
  }

  public int Count {
    get { return (int)TelemetryDotNetSharedPINVOKE.VectorFileArchive_size(swigCPtr); }
  }

  public FileArchive this[int index] {
    get {
      // Each read wraps the returned pointer as owned, so disposing the result deletes that native
      // object. Reading the same index twice leaves you holding two wrappers.
      FileArchive ret = new FileArchive(TelemetryDotNetSharedPINVOKE.VectorFileArchive_getitemcopy(swigCPtr, index), true);
      if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }
  }

  public void Add(FileArchive x) {
    // A null record is passed as a zero handle.
    TelemetryDotNetSharedPINVOKE.VectorFileArchive_Add(swigCPtr, FileArchive.getCPtr(x));
  }

}

}
