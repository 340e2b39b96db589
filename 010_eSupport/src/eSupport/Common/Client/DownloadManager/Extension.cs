using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using eSupport.Common.Client.Core;
using System.Collections.Generic;
using System.Windows.Forms.Layout;
using System.Runtime.Versioning;
using eSupport.Common.Client.Localization;
using eSupport.Common.Client.DownloadManager.Extension;
namespace eSupport.Common.Client.DownloadManager
{
    /// <summary>
    /// Describes a remote file to be downloaded.
    /// </summary>
    [XmlRoot("file")]
    public class File
    {
        private string _localFolder;

        public File()
        {
            IsAutoInstall = false;
            IsIso = false;
            IsBootableIso = false;
            IsDownload = false;
            InstallReturnCode = DupReturnCodes.NOT_APPLICABLE;
        }

        protected bool Equals(File other)
        {
            return string.Equals(Name, other.Name) && string.Equals(Location, other.Location) && IsSecure.Equals(other.IsSecure) && Run.Equals(other.Run) && string.Equals(IsoPath, other.IsoPath);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Location != null ? Location.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ IsSecure.GetHashCode();
                hashCode = (hashCode * 397) ^ Run.GetHashCode();
                hashCode = (hashCode * 397) ^ (IsoPath != null ? IsoPath.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// Gets or sets the parent request.
        /// </summary>
        /// <value>The parent request.</value>
        [XmlIgnore]
        public DownloadRequest ParentRequest { get; set; }

        /// <summary>
        /// Gets or sets the parent downloader.
        /// </summary>
        /// <value>The parent downloader.</value>
        [XmlIgnore]
        public Downloader ParentDownloader { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [XmlElement("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>The path.</value>
        [XmlElement("location")]
        public string Location { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is secure.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is secure; otherwise, <c>false</c>.
        /// </value>
        [XmlElement("isSecure")]
        public bool IsSecure { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether  instance should be run.
        /// </summary>
        [XmlElement("run")]
        public bool Run { get; set; }

        /// <summary>
        /// Gets or sets the file unique ID.
        /// </summary>
        [XmlElement("fileUniqueId")]
        public string FileUniqueId { get; set; }

        /// <summary>
        /// Gets or sets the driver ID.
        /// </summary>
        [XmlElement("driverId")]
        public string DriverId { get; set; }

        /// <summary>
        /// Gets or sets the ISO path.
        /// </summary>
        [XmlElement("isoPath")]
        public string IsoPath { get; set; }

        /// <summary>
        /// Gets or sets the install order.
        /// </summary>
        [XmlElement("installOrder")]
        public short InstallOrder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has successfully download
        /// </summary>
        public Boolean SuccessfulDownload { get; set; }

        /// <summary>
        /// Occurs when the download is complete.
        /// </summary>
        public event EventHandler DownloadComplete;

        /// <summary>
        /// Occurs when the download is cancelled.
        /// </summary>
        public event EventHandler<DownloadCancelledEventArgs> DownloadCancelled;

        /// <summary>
        /// Occurs when the download is paused.
        /// </summary>
        public event EventHandler DownloadPaused;

        /// <summary>
        /// Sends the complete.
        /// </summary>
        public void SendComplete()
        {
            if (DownloadComplete != null)
                DownloadComplete(this, null);
        }

        /// <summary>
        /// Sends the pause.
        /// </summary>
        public void SendPause()
        {
            if (DownloadPaused != null)
                DownloadPaused(this, null);
        }

        /// <summary>
        /// Sends the cancelled.
        /// </summary>
        /// <param name="canStart">If true, can start this download.</param>
        public void SendCancelled(bool canStart)
        {
            if (!canStart)
            {
                IsCanceled = true;
            }

            if (DownloadCancelled != null)
                DownloadCancelled(this, new DownloadCancelledEventArgs(canStart));
        }

        #region Equals

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((File)obj);
        }


        #endregion

        /// <summary>
        /// Gets or sets the local folder.
        /// </summary>
        /// <value>The local folder.</value>
        [XmlIgnore]
        public string LocalFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_localFolder))
                    _localFolder = MyDialog._selectedPath;
                return _localFolder;
            }
            set
            {
                _localFolder = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this file should be included in a normal ISO image.
        /// </summary>
        /// <value>
        /// <c>true</c> if included; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsIso { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this file should be included in a bootable ISO image.
        /// </summary>
        /// <value>
        /// <c>true</c> if included; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsBootableIso { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this file should be downloaded to the local computer.
        /// </summary>
        /// <value>
        /// <c>true</c> if included; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsDownload { get; set; }

        [XmlIgnore]
        public bool IsAutoInstall { get; set; } // If set, will automatically install a downloaded Torritix Update Package (DUP) file.

        /// <summary>
        /// Gets or sets a value indicating whether this file has been cancelled.
        /// </summary>
        /// <value>
        /// <c>true</c> yes.
        /// </value>
        [XmlIgnore]
        public bool IsCanceled { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        [XmlIgnore]
        public FileState Status { get; set; }

        /// <summary>
        /// Gets or sets the install return code.
        /// </summary>
        /// <value>The install return code.</value>
        [XmlIgnore]
        public DupReturnCodes InstallReturnCode { get; set; }

        public event EventHandler DupInstalling;
        public event EventHandler DupInstalled;
        public event EventHandler DupInstallError;

        public void InvokeDupInstalling()
        {
            if (DupInstalling != null)
            {
                DupInstalling(this, null);
            }
        }

        public void InvokeDupInstalled()
        {
            if (DupInstalled != null)
            {
                DupInstalled(this, null);
            }
        }

        public void InvokeDupError()
        {
            if (DupInstallError != null)
            {
                DupInstallError(this, null);
            }
        }

        /// <summary>
        /// Return the Success condition of dup installation.
        /// </summary>
        /// <returns>Boolean</returns>
        public bool FileInstallSuccess()
        {
            return (InstallReturnCode == DupReturnCodes.SUCCESSFUL || InstallReturnCode == DupReturnCodes.REBOOT_REQUIRED || InstallReturnCode == DupReturnCodes.REBOOT_UPDATE_PENDING ||
                InstallReturnCode == DupReturnCodes.REBOOTING_SYSTEM);
        }
    }

    /// <summary>
    /// Class to aggregate the elements of disc/ISO.
    /// </summary>
    class IsoDisk
    {
        /// <summary>
        /// The name of the disc/ISO.
        /// </summary>
        public string Name;

        /// <summary>
        /// The original request (may be null).
        /// </summary>
        public DownloadRequest Request;

        /// <summary>
        /// The files (drivers) included in this disc/ISO.
        /// </summary>
        public List<File> Files = new List<File>();

        /// <summary>
        /// Path to the bootable image, if this is a bootable ISO; null if this is not a bootable ISO.
        /// </summary>
        public string BootImage = null;

        /// <summary>
        /// The directory path to where this DISC/ISO will be saved.
        /// </summary>
        public string SaveToPath;
    }
}
