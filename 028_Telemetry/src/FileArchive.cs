/*
 * Wraps a native file archive holding a file type, a list of zip file names and raw file content.
 * The constructor sends the type as an integer, the name vector as a handle, and the byte array
 * with a separate byte count to the native constructor. The getters return the stored values as
 * new owning wrappers, and Dispose deletes the owned native object once.
 */
namespace Telemetry {

using System;
using System.Runtime.InteropServices;

public class FileArchive : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal FileArchive(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(FileArchive obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~FileArchive() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TelemetryDotNetSharedPINVOKE.delete_FileArchive(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// fileType is sent as its integer value, so the enum's numeric values must match the ones the
  /// native side expects. fileContent and fileContentSize are passed through exactly as given.
  /// </summary>
  public FileArchive(ArchiveFileType fileType, Common.String_Vector zipFileNames, byte[] fileContent, uint fileContentSize) : this(TelemetryDotNetSharedPINVOKE.new_FileArchive((int)fileType, Common.String_Vector.getCPtr(zipFileNames), fileContent, fileContentSize), true) {
    if (TelemetryDotNetSharedPINVOKE.SWIGPendingException.Pending) throw TelemetryDotNetSharedPINVOKE.SWIGPendingException.Retrieve();
  }

  public ArchiveFileType fileType() {
    ArchiveFileType ret = (ArchiveFileType)TelemetryDotNetSharedPINVOKE.FileArchive_fileType(swigCPtr);
    return ret;
  }

  public Common.String_Vector zipFileNames() {
    Common.String_Vector ret = new Common.String_Vector(TelemetryDotNetSharedPINVOKE.FileArchive_zipFileNames(swigCPtr), true);
    return ret;
  }

  public Common.VectorUint8 fileContent() {
    Common.VectorUint8 ret = new Common.VectorUint8(TelemetryDotNetSharedPINVOKE.FileArchive_fileContent(swigCPtr), true);
    return ret;
  }

}

}
