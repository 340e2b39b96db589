/*
 * Builds support packages as folders under the working directory's reports folder, one per batch
 * id, and later finds files in them and zips them. A batch id is the local time as a 14-digit
 * year-to-second stamp, and every path for a batch is rebuilt from it and the device's service
 * tag. Each Create*Package method follows the same order: root folder, DDV folder, PcDoctor
 * folder, activity logs moved in from the folders GetFolderPath names, then metadata JSON, with
 * log and manual packages also copying older DDV files into an archive. GetCompressedZipFile and
 * the Get*File methods read a package back by batch id. Settings and device details come from the
 * injected DataAccess and DDVSettings, which must be set before any of these calls.
 */
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using System;
using System.IO;
using System.Linq;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// Derived classes supply MaskDdvSummary and can override GetFolderPath, the folder-building
    /// steps and the public package methods.
    /// </summary>
    public abstract class SupportAssistPackageBase : ISupportAssistPackage
    {
        #region Private Fields

        /// <summary>
        /// Matches alert files both in a package's DDV folder and in the DDV data directory;
        /// summary lookups use "*DCSA*.xml" and then drop names with an "Alerts" segment.
        /// </summary>
        private const string AlertFilesExpression = "*DCSA_Alerts*.xml";

        /// <summary>
        /// Shared by every instance; used for progress messages and to record exceptions that the
        /// package methods catch instead of rethrowing.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SupportAssistPackageBase), "");

        /// <summary>
        /// Set by CreateDDVFolderStructure to the alert file path it wrote in the current package,
        /// so it holds the path from the most recent call on this instance.
        /// </summary>
        internal string destDDVAlertFile;

        /// <summary>
        /// Set by CreateDDVFolderStructure to the summary path it wrote, either a copy that keeps
        /// the source name or an empty placeholder.
        /// </summary>
        internal string destDDVSummaryFile;

        #endregion Private Fields

        #region Constructors

        protected SupportAssistPackageBase()
        {
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Marked for Unity property injection; its DDVDataDirectory is the source for the latest
        /// summary file and for the archived DDV files.
        /// </summary>
        [Dependency]
        public IDDVSettings DDVSettings
        {
            get;
            set;
        }

        /// <summary>
        /// Injected by Unity; supplies the working directory setting, the PcDoctor file name
        /// settings and the device service tag used in every folder and file name.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Argument checks throw to the caller, while any failure once building starts is logged
        /// and turns into an empty return value instead of a batch id.
        /// </summary>
        public virtual string CreateDDVPackage(string ddvAlertFileName, string ddvSummaryFileName)
        {
            Logger.Info("Creating DDV package");

            if (string.IsNullOrEmpty(ddvAlertFileName))
            {
                throw new ArgumentNullException(nameof(ddvAlertFileName));
            }

            // Only an alert file that exists is accepted; the summary name may be empty, in which
            // case the latest summary from the DDV data directory or an empty placeholder is used.
            if ((!(string.IsNullOrEmpty(ddvAlertFileName))) && (!(File.Exists(ddvAlertFileName))))
            {
                throw new FileNotFoundException("DDV Alert File is not found");
            }

            try
            {
                // A new 14-digit local timestamp names the batch; two packages started within the
                // same second get the same id and so the same folder.
                string batchId = DateTime.Now.ToString("yyyyMMddHHmmss");

                // false keeps the plain folder name without the "_log" suffix, which is the name
                // GetDDVAlertFile and the other lookups rebuild from the batch id.
                string rootDir = CreateRootDirectoryStructure(batchId, false);
               
                CreateDDVFolderStructure(rootDir, ddvAlertFileName, ddvSummaryFileName, batchId);
               
                // Empty names make CreatePcDoctorStructure write empty placeholder files, so the
                // PcDoctor lookups still find a file in every DDV package.
                CreatePcDoctorStructure(rootDir, string.Empty, string.Empty, batchId);
               
                CreateActivityLogStructure(rootDir);
                
                CreateMetaData(rootDir);
                
                return batchId;
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to create DDV package", ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// With a batch id the PcDoctor files are added to that batch's folder, which is created if
        /// missing; without one a new batch is started with DDV placeholders first. The id used is
        /// returned, or an empty string on failure.
        /// </summary>
        public virtual string CreatePCDoctorPackage(string pcdrSysInfoFileName, string pcdrDiagsInfoFileName, string batchId)
        {
            try
            {
                Logger.Info("CreatePcDoctorPackage");
              
                string rootDir;
                if (!string.IsNullOrEmpty(batchId))
                {
                    // The DDV folder is not rebuilt here, so whatever a previous CreateDDVPackage
                    // call put there for this batch stays in place.
                    rootDir = CreateRootDirectoryStructure(batchId, false);
                    
                }
                else
                {
                    batchId = DateTime.Now.ToString("yyyyMMddHHmmss");
                    
                    rootDir = CreateRootDirectoryStructure(batchId, false);
                   
                    // Empty names give an empty alert placeholder and the latest summary file, or
                    // a summary placeholder if there is none.
                    CreateDDVFolderStructure(rootDir, string.Empty, string.Empty, batchId);
                   
                }

                Logger.Info("CreatePcDoctorStructure");
                CreatePcDoctorStructure(rootDir, pcdrSysInfoFileName, pcdrDiagsInfoFileName, batchId);
                Logger.Info("CreateActivityLogStructure");
                CreateActivityLogStructure(rootDir);
                Logger.Info("CreateMetaData");
                CreateMetaData(rootDir);
                
                return batchId;
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to create PC Doctor package", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns a new batch id after building a full package plus archived DDV files from the
        /// last numberOfDays days. When isDiagsFile is false the folder gets the "_log" suffix,
        /// matching GetCompressedZipFile called with logPackage true.
        /// </summary>
        public virtual string CreateLogPackage(int numberOfDays, bool isDiagsFile = false)
        {
            try
            {
                string batchId = DateTime.Now.ToString("yyyyMMddHHmmss");
                string rootDir = CreateRootDirectoryStructure(batchId, !isDiagsFile);
               
                CreateDDVFolderStructure(rootDir, string.Empty, string.Empty, batchId);
              
                // The PcDoctor source paths come from app settings; if either is empty
                // CreatePcDoctorStructure writes an empty file in its place.
                string pcDoctorSysInfoFileName = DataAccess.GetAppSettingValue(Persistence.Helpers.EAppSetting.UdtPCDoctorSysInfoFileName);
                // Each setting is passed in the position of the file it names: the sys info
                // setting in the sys info position, and the diags setting in the diags position.
                string pcDoctorDiagsInfoFileName = DataAccess.GetAppSettingValue(Persistence.Helpers.EAppSetting.UdtPCDoctorDiagsFileName);


                CreatePcDoctorStructure(rootDir, pcDoctorSysInfoFileName, pcDoctorDiagsInfoFileName, batchId);
                CreateActivityLogStructure(rootDir);
               
                CreateMetaData(rootDir);
               
                // Runs after the DDV folder exists, since the archive goes into its Archive
                // subfolder.
                AppendArchiveDDVDataToPackage(rootDir, numberOfDays);
                return batchId;
            }
            catch (Exception)
            {
                // The caught exception is not passed on to the logger, so only this message is
                // recorded and the caller gets an empty string.
                Logger.Error("Unexpected Error Occurred");
            }
            return string.Empty;
        }

        /// <summary>
        /// Gathers text logs from the ClickFeed and Driver folders and JSON from the CDM folder
        /// into a separate ClickFeed package, then zips it. Returns the zip path, or null when
        /// neither source folder exists or any step fails.
        /// </summary>
        public virtual string CreateClickFeedLogAndCompressedZipFile(string batchId, bool IsOnDemand)
        {
            Logger.Info("BEGIN : Creating ClickFeedLog And CompressingZipFile");
            
            try
            {
                // Builds the folder name from the batch id given, under the ClickFeed folder
                // rather than reports; IsOnDemand false adds "_log".
                string rootDir = CreateClickFeedRootDirectoryStructure(batchId, IsOnDemand);
                string clikFeedFileLocation = GetFolderPath("ClickFeed");
                string driverLogFilesLocation = GetFolderPath("Driver");
                string cdmLogFileLocation = GetFolderPath("CDM");
                // With the base GetFolderPath returning null, Directory.Exists is false for both,
                // so this class on its own always returns null here.
                if (!Directory.Exists(clikFeedFileLocation) && !Directory.Exists(driverLogFilesLocation))
                {
                    return null;
                }
                // Both folders are read even if only one exists; a missing or null path makes this
                // throw, and the catch below turns that into a null result.
                FileInfo[] clickFeedLogs = new DirectoryInfo(clikFeedFileLocation).GetFiles("*.txt");
                if (clickFeedLogs != null)
                {
                    foreach (var clikFeedLogFile in clickFeedLogs.Where(clikFeedLogFile => clikFeedLogFile != null))
                    {
                        FileUtility.CopyFile(clikFeedLogFile.FullName, Path.Combine(rootDir, "ClickStream") + "/" + clikFeedLogFile.Name);
                    }
                }
                FileInfo[] driverLogs = new DirectoryInfo(driverLogFilesLocation).GetFiles("*.txt");
                if (driverLogs != null)
                {
                    foreach (var driverLogFile in driverLogs.Where(driverLogFile => driverLogFile != null))
                    {
                        FileUtility.CopyFile(driverLogFile.FullName, Path.Combine(rootDir, "Driver") + "/" + driverLogFile.Name);
                    }
                }
                // The CDM folder is optional, unlike the two above; when it is missing the package
                // simply has no CDM files.
                if (cdmLogFileLocation != null && Directory.Exists(cdmLogFileLocation))
                {
                    FileInfo[] cdmLogs = new DirectoryInfo(cdmLogFileLocation).GetFiles("*.json");
                    if (cdmLogs != null)
                    {
                        foreach (var cdmLogFile in cdmLogs.Where(cdmLogFile => cdmLogFile != null))
                        {
                            FileUtility.CopyFile(cdmLogFile.FullName, Path.Combine(rootDir, "CDM") + "/" + cdmLogFile.Name);
                        }
                    }
                }

                // Each JSON file the utility lists for the root folder is moved to the root's top
                // level before compressing.
                foreach (var metaDataFile in GetFileInfosForJson(rootDir).Where(metaDataFile => metaDataFile != null))
                {
                    FileUtility.MoveFile(metaDataFile.FullName, rootDir + "/" + metaDataFile.Name);
                }
                ZipUtility.CompressFolder(rootDir);
                Logger.Info("END : Creating ClickFeedLog And CompressingZipFile");
                // This assumes CompressFolder writes the archive next to the folder as rootDir +
                // ".zip", the same name GetCompressedZipFile checks for.
                return rootDir + ".zip";
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to append CreateClickFeedLogAndCompressedZipFile activity log Archive data to the package", ex);
                return null;
            }
        }


        /// <summary>
        /// Builds the same content as a log package but without the "_log" suffix, then adds the
        /// file at path and, when isSoftwareFileExists is true, up to three logs from the SRE
        /// folder into Software. Returns the batch id or an empty string on failure.
        /// </summary>
        public virtual string CreateManualPackage(int numberOfDays, string path, bool isSoftwareFileExists)
        {
            try
            {
                string batchId = DateTime.Now.ToString("yyyyMMddHHmmss");
                string rootDir = CreateRootDirectoryStructure(batchId, false);

                CreateDDVFolderStructure(rootDir, string.Empty, string.Empty, batchId);

                string pcDoctorSysInfoFileName = DataAccess.GetAppSettingValue(Persistence.Helpers.EAppSetting.UdtPCDoctorSysInfoFileName);
                string pcDoctorDiagsInfoFileName = DataAccess.GetAppSettingValue(Persistence.Helpers.EAppSetting.UdtPCDoctorDiagsFileName);


                CreatePcDoctorStructure(rootDir, pcDoctorSysInfoFileName, pcDoctorDiagsInfoFileName, batchId);
                CreateActivityLogStructure(rootDir);

                CreateMetaData(rootDir);

                AppendArchiveDDVDataToPackage(rootDir, numberOfDays);

                string file = Path.GetFileName(path);
                // The file keeps its own name at the top of the package folder, next to
                // SupportAssistClientInfo.xml.
                FileUtility.CopyFile(path, rootDir + "\\" + file);

                if (isSoftwareFileExists)
                {
                    // Each of the three logs is copied only if it exists in that folder, so any
                    // subset can end up in the package.
                    string json = GetFolderPath("SRE");
                    if (File.Exists(Path.Combine(json, "JSONFromTorritix.Log")))
                    {
                        FileUtility.CopyFile(json + "\\JSONFromTorritix.Log", rootDir + "\\Software\\JSONFromTorritix.Log");
                    }
                    if (File.Exists(Path.Combine(json, "JSONFromSRE.Log")))
                    {
                        FileUtility.CopyFile(json + "\\JSONFromSRE.Log", rootDir + "\\Software\\JSONFromSRE.Log");
                    }                    
                    if (File.Exists(Path.Combine(json, "ExceptionLog.Log")))
                    {
                        FileUtility.CopyFile(json + "\\ExceptionLog.Log", rootDir + "\\Software\\ExceptionLog.Log");
                    }                    
                }
                return batchId;
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected Error Occurred while creating manual Package :  ", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Maps an activity name such as "ToolKit" or "CDM" to its source folder. Here it returns
        /// null, and every step that checks Directory.Exists on the result then skips its copy or
        /// move.
        /// </summary>
        public virtual string GetFolderPath(string activity)
        {
            return null;
        }

        /// <summary>
        /// Throws when the batch folder, its DDV folder or any alert file is missing; the error is
        /// logged and rethrown. With several matches the first one the utility returns is used.
        /// </summary>
        public string GetDDVAlertFile(string batchId)
        {
            if (string.IsNullOrEmpty(batchId))
            {
                throw new ArgumentNullException(nameof(batchId));
            }

            try
            {
                // GetFileFromReportstDirectory throws rather than return an empty array, so index
                // 0 always has an element here.
                return GetFileFromReportstDirectory(batchId, "DDV", AlertFilesExpression)[0];
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Unable to get DDV Alert file for the given batchId {0} : {1}", batchId, ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Returns the first match whose path has no "Alerts" segment when split on underscores, or
        /// null when every match has one. For example "TAG_DCSA_Alerts_1.xml" splits to TAG, DCSA,
        /// Alerts, 1.xml and is skipped, while "TAG_DCSA_1.xml" is returned.
        /// </summary>
        public string GetDDVSummaryFile(string batchId)
        {
            if (string.IsNullOrEmpty(batchId))
            {
                throw new ArgumentNullException(nameof(batchId));
            }

            try
            {
                return GetFileFromReportstDirectory(batchId, "DDV", "*DCSA*.xml").FirstOrDefault(x => !x.Split('_').Contains("Alerts"));
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Unable to get DDV Summary file for the given batchId {0} : {1}", batchId, ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Matches the "{tag}_PCDR_Diagnostic_{batch}.xml" name that CreatePcDoctorStructure
        /// writes, so any PcDoctor or log package has one.
        /// </summary>
        public string GetPCDoctorDiagsFile(string batchId)
        {
            if (string.IsNullOrEmpty(batchId))
            {
                throw new ArgumentNullException(nameof(batchId));
            }

            try
            {
                return GetFileFromReportstDirectory(batchId, "PcDoctor", "*PCDR_Diagnostic*.xml")[0];
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Unable to get PC Doctor Diags file for the given batchId {0} : {1}", batchId, ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Matches the "{tag}_PCDR_SysInfo_{batch}.xml" name written by CreatePcDoctorStructure;
        /// missing folders or files throw after logging.
        /// </summary>
        public string GetPCDoctorSysInfoFile(string batchId)
        {
            if (string.IsNullOrEmpty(batchId))
            {
                throw new ArgumentNullException(nameof(batchId));
            }

            try
            {
                return GetFileFromReportstDirectory(batchId, "PcDoctor", "*PCDR_SysInfo*.xml")[0];
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Unable to get PC Sys Info file for the given batchId {0} : {1}", batchId, ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Returns the zip for a batch, building it only once: if rootDir + ".zip" already exists
        /// it is returned as is, with no new log file added. Any failure, including a missing
        /// folder, is logged and gives an empty string.
        /// </summary>
        public string GetCompressedZipFile(string batchId, bool logPackage)
        {
            if (string.IsNullOrEmpty(batchId))
            {
                throw new ArgumentNullException(nameof(batchId));
            }

            try
            {
                string rootDir = GetRootDirectoryFromTimeStamp(batchId);
                if(logPackage)
                {
                    // Log packages are built with the "_log" suffix, so the flag must match how
                    // the batch was created or the folder is not found.
                    rootDir = rootDir + "_log";
                }
                if (!Directory.Exists(rootDir))
                {
                    throw new FileNotFoundException(string.Format("Root Directory {0} corresponding to the batchId {1} doesnt exist", rootDir, batchId));
                }

                string zipFilePath = rootDir + ".zip";

                if (File.Exists(zipFilePath))
                {
                    return zipFilePath;
                }
                // The latest application log is added before compressing so it is part of the zip;
                // later calls reuse the zip and skip this step.
                AppendLogFileToPackage(batchId, rootDir);

                return ZipUtility.CompressFolder(rootDir);
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to create zip package", ex);
                return string.Empty;
            }
        }

        #endregion Public Methods

        #region Internal Methods

        /// <summary>
        /// Called on each archived summary copy, after the copy is written and before the next file
        /// is handled.
        /// </summary>
        internal abstract void MaskDdvSummary(string destinationFileName);

        /// <summary>
        /// Creates "{tag}_SupportAssistClient_{batch}" under reports, adding "_log" for log
        /// packages. The empty SupportAssistClientInfo.xml is created only if absent, so calling
        /// this again for an existing batch leaves that file alone.
        /// </summary>
        internal string CreateRootDirectoryStructure(string batchId, bool logPackage)
        {
            string reportsDir = DataAccess.GetAppSettingValue(Persistence.Helpers.EAppSetting.WorkingDirectory) + "/reports";
            DeviceDetails deviceDetails = DataAccess.GetDeviceDetails();
            string packageRootDir = Path.Combine(reportsDir, string.Format("{0}_SupportAssistClient_{1}", deviceDetails.ServiceTag, batchId));
            if (logPackage)
            {
                packageRootDir = packageRootDir + "_log";
            }
            DirectoryUtility.CreateDirectory(packageRootDir);

            string clientInfoXMLFile = Path.Combine(packageRootDir, "SupportAssistClientInfo.xml");
            if (!File.Exists(clientInfoXMLFile))
            {
                FileUtility.CreateFile(clientInfoXMLFile);
            }
            return packageRootDir;
        }

        /// <summary>
        /// Names ClickFeed folders "SupportAssist_{tag}_{batch}", so they never collide with report
        /// folders. Note the suffix rule is reversed from CreateRootDirectoryStructure: "_log" is
        /// added when IsOnDemand is false.
        /// </summary>
        internal virtual string CreateClickFeedRootDirectoryStructure(string batchId, bool IsOnDemand)
        {
            string reportsDir = DataAccess.GetAppSettingValue(Persistence.Helpers.EAppSetting.WorkingDirectory) + "/ClickFeed";
            DeviceDetails deviceDetails = DataAccess.GetDeviceDetails();

            string packageRootDir = Path.Combine(reportsDir, string.Format("SupportAssist_{0}_{1}", deviceDetails.ServiceTag, batchId));
            if (!IsOnDemand)
            {
                packageRootDir = packageRootDir + "_log";
            }
            
            DirectoryUtility.CreateDirectory(packageRootDir);
            // Only Driver and ClickStream subfolders are created here; CDM files are copied to a
            // CDM path under the same root.
            DirectoryUtility.CreateDirectory(Path.Combine(packageRootDir, "Driver"));
            DirectoryUtility.CreateDirectory(Path.Combine(packageRootDir, "ClickStream"));
            return packageRootDir;
        }

        /// <summary>
        /// Fills the DDV folder with one alert file and one summary file, copying given sources or
        /// writing empty placeholders, and records both targets in the instance fields.
        /// </summary>
        internal virtual void CreateDDVFolderStructure(string rootDir, string ddvAlertFileName, string ddvSummaryFileName, string batchId)
        {
            if (string.IsNullOrEmpty(rootDir))
            {
                throw new ArgumentNullException(nameof(rootDir));
            }

            string ddvDir = Path.Combine(rootDir, "DDV");
            DirectoryUtility.CreateDirectory(ddvDir);

            // Earlier files are cleared only when a real alert file is supplied; an empty name
            // keeps whatever is already in the folder.
            if (!(string.IsNullOrEmpty(ddvAlertFileName)))
            {
                DirectoryUtility.DeleteFilesInDirectory(ddvDir);
            }
            string serviceTag = DataAccess.GetDeviceDetails().ServiceTag;

            //Copy the alert file to DDV folder
            string destAlertFileName = string.Format("{0}_DCSA_Alerts_{1}.xml", serviceTag, batchId);
            // The alert copy is always renamed to "{tag}_DCSA_Alerts_{batch}.xml", which
            // AlertFilesExpression matches.
            destDDVAlertFile = Path.Combine(ddvDir, destAlertFileName);
            if (string.IsNullOrEmpty(ddvAlertFileName))
            {
                FileUtility.CreateFile(destDDVAlertFile);
            }
            else
            {
                FileUtility.CopyFile(ddvAlertFileName, destDDVAlertFile);
            }

            // An empty summary name falls back to the newest summary in the DDV data directory, or
            // stays empty if none is found.
            if (string.IsNullOrEmpty(ddvSummaryFileName))
                ddvSummaryFileName = GetLatestDDVSummaryFile();

            // A copied summary keeps its source name, so its batch part can differ from this batch
            // id; only the placeholder is named "{tag}_DCSA_{batch}.xml".
            string destDDVSummaryFileName = string.IsNullOrEmpty(ddvSummaryFileName) ? string.Format("{0}_DCSA_{1}.xml", serviceTag, batchId) : Path.GetFileName(ddvSummaryFileName);
            destDDVSummaryFile = Path.Combine(ddvDir, destDDVSummaryFileName);
            if (string.IsNullOrEmpty(ddvSummaryFileName))
            {
                FileUtility.CreateFile(destDDVSummaryFile);
                return;
            }
            FileUtility.CopyFile(ddvSummaryFileName, destDDVSummaryFile);
        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// Newest first by creation time; callers that move every file do not depend on the order.
        /// </summary>
        private IOrderedEnumerable<FileInfo> GetFileInfos(string folderPath)
        {
            return DirectoryUtility.GetFileInfos(folderPath).OrderByDescending(f => f.CreationTime);
        }

        /// <summary>
        /// Get Bulked JSON Files based on the creation time
        /// </summary>
        private IOrderedEnumerable<FileInfo> GetFileInfosForJson(string folderPath)
        {
            // Ordering matters to CreateToolKitActiveLog, which takes only the first, newest
            // entry.
            return DirectoryUtility.GetFileInfosForJson(folderPath).OrderByDescending(f => f.CreationTime);
        }

        /// <summary>
        /// Moves, rather than copies, every file from the ExtendedLogs source into the package, so
        /// the source is emptied and the same files do not go into a later package. Errors are
        /// logged, not thrown.
        /// </summary>
        private void CreateExtendedLogs(string rootDir)
        {
            try
            {
                string activityLogDir = Path.Combine(rootDir, "ExtendedLogs");
                // The target folder is created before the source check, so the package has an
                // empty ExtendedLogs folder even when there is nothing to move.
                DirectoryUtility.CreateDirectory(activityLogDir);

                string extendedLogsFilePath = GetFolderPath("ExtendedLogs");
                if (!Directory.Exists(extendedLogsFilePath))
                {
                    return;
                }

                var extendedLogs = GetFileInfos(extendedLogsFilePath);
                if (extendedLogs != null)
                {
                    foreach (var extendedLogFile in extendedLogs.Where(x => x != null))
                    {
                        FileUtility.MoveFile(extendedLogFile.FullName, activityLogDir + "/" + extendedLogFile.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to append Extended log Archive data to the package", ex);
            }
        }

        /// <summary>
        /// Only the newest JSON file is moved, under a new name; older ones stay in the source
        /// folder for later packages.
        /// </summary>
        private void CreateToolKitActiveLog(string rootDir)
        {
            try
            {
                string softwareDir = Path.Combine(rootDir, "Software");
                string toolKitDir = Path.Combine(softwareDir, "Toolkit");
                DirectoryUtility.CreateDirectory(toolKitDir);

                string toolKitFilePath = GetFolderPath("ToolKit");
                if (!Directory.Exists(toolKitFilePath))
                {
                    return;
                }

                var fileInfos = GetFileInfosForJson(toolKitFilePath).FirstOrDefault();
                // Six fractional-second digits keep names distinct when several packages are built
                // within the same second.
                string fileName = "Toolkit_"+DateTime.Now.ToString("yyyyMMddHHmmssffffff")+".json";
                if (fileInfos != null)
                {
                    FileUtility.MoveFile(fileInfos.FullName, toolKitDir + "/" + fileName);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to append Toolkit activity log Archive data to the package", ex);
            }
        }

        /// <summary>
        /// Moves all JSON files from the CleanFiles source into Software/CleanFiles; the empty
        /// target folder exists even when the source does not.
        /// </summary>
        private void CreateCleanFilesActiveLog(string rootDir)
        {
            try
            {
                string softwareDir = Path.Combine(rootDir, "Software");
                string cleanFilesDir = Path.Combine(softwareDir, "CleanFiles");
                DirectoryUtility.CreateDirectory(cleanFilesDir);

                string cleanFilesPath = GetFolderPath("CleanFiles");
                if (!Directory.Exists(cleanFilesPath))
                {
                    return;
                }

                var cleanFileLog = GetFileInfosForJson(cleanFilesPath);
                if (cleanFileLog != null)
                {
                    foreach (var cleanLogFile in cleanFileLog.Where(cleanLogFile => cleanLogFile != null))
                    {
                        FileUtility.MoveFile(cleanLogFile.FullName, cleanFilesDir + "/" + cleanLogFile.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to append CleanFiles activity log Archive data to the package", ex);
            }
        }

        /// <summary>
        /// Same move pattern, but the Hardware folder sits at the package root, not under Software.
        /// </summary>
        private void CreateHardwareFilesLog(string rootDir)
        {
            try
            {
                string hardwareFilesDir = Path.Combine(rootDir, "Hardware");
                DirectoryUtility.CreateDirectory(hardwareFilesDir);

                string hardwareFilesPath = GetFolderPath("Hardware");
                if (!Directory.Exists(hardwareFilesPath))
                {
                    return;
                }

                var hardwareFilesLog = GetFileInfosForJson(hardwareFilesPath);
                if (hardwareFilesLog != null)
                {
                    foreach (var logFile in hardwareFilesLog.Where(logFile => logFile != null))
                    {
                        FileUtility.MoveFile(logFile.FullName, hardwareFilesDir + "/" + logFile.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to append HardwareFiles activity log Archive data to the package", ex);
            }
        }

        /// <summary>
        /// Moves all Network JSON files into Software/Network; the variable name aside, the target
        /// is the Network folder.
        /// </summary>
        private void CreateNetworkActiveLog(string rootDir)
        {
            try
            {
                string softwareDir = Path.Combine(rootDir, "Software");
                string toolKitDir = Path.Combine(softwareDir, "Network");
                DirectoryUtility.CreateDirectory(toolKitDir);

                string networkFilePath = GetFolderPath("Network");
                if (!Directory.Exists(networkFilePath))
                {
                    return;
                }

                var networkLog = GetFileInfosForJson(networkFilePath);
                if (networkLog != null)
                {
                    foreach (var networkLogFile in networkLog.Where(networkLogFile => networkLogFile != null))
                    {
                        FileUtility.MoveFile(networkLogFile.FullName, toolKitDir + "/" + networkLogFile.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to append Network activity log Archive data to the package", ex);
            }
        }

        /// <summary>
        /// Moves all Performance JSON files into Software/Performance, emptying the source folder.
        /// </summary>
        private void CreatePerformanceActiveLog(string rootDir)
        {
            try
            {
                string softwareDir = Path.Combine(rootDir, "Software");
                string performanceDir = Path.Combine(softwareDir, "Performance");
                DirectoryUtility.CreateDirectory(performanceDir);

                string performanceFilePath = GetFolderPath("Performance");
                if (!Directory.Exists(performanceFilePath))
                {
                    return;
                }

                var performanceLog = GetFileInfosForJson(performanceFilePath);
                if (performanceLog != null)
                {
                    foreach (var performanceLogFile in performanceLog.Where(performanceLogFile => performanceLogFile != null))
                    {
                        FileUtility.MoveFile(performanceLogFile.FullName, performanceDir + "/" + performanceLogFile.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to append Performance activity log Archive data to the package", ex);
            }
        }

        /// <summary>
        /// Moves all AV JSON files into Software/AV; the Performance-named variables here refer to
        /// the AV folders.
        /// </summary>
        private void CreateAvActiveLog(string rootDir)
        {
            try
            {
                string softwareDir = Path.Combine(rootDir, "Software");
                string performanceDir = Path.Combine(softwareDir, "AV");
                DirectoryUtility.CreateDirectory(performanceDir);

                string performanceFilePath = GetFolderPath("AV");
                if (!Directory.Exists(performanceFilePath))
                {
                    return;
                }

                var performanceLog = GetFileInfosForJson(performanceFilePath);
                if (performanceLog != null)
                {
                    foreach (var performanceLogFile in performanceLog.Where(performanceLogFile => performanceLogFile != null))
                    {
                        FileUtility.MoveFile(performanceLogFile.FullName, performanceDir + "/" + performanceLogFile.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to append AV activity log Archive data to the package", ex);
            }
        }

        /// <summary>
        /// Moves all DIY JSON files into Software/DIY, leaving the empty target when there is no
        /// source.
        /// </summary>
        private void CreateDiyActiveLog(string rootDir)
        {
            try
            {
                string softwareDir = Path.Combine(rootDir, "Software");
                string diyDir = Path.Combine(softwareDir, "DIY");
                DirectoryUtility.CreateDirectory(diyDir);

                string diyFilePath = GetFolderPath("DIY");
                if (!Directory.Exists(diyFilePath))
                {
                    return;
                }

                var diyLog = GetFileInfosForJson(diyFilePath);
                if (diyLog != null)
                {
                    foreach (var diyLogFile in diyLog.Where(diyLogFile => diyLogFile != null))
                    {
                        FileUtility.MoveFile(diyLogFile.FullName, diyDir + "/" + diyLogFile.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to append DIY activity log Archive data to the package", ex);
            }
        }

        /// <summary>
        /// Runs each activity step in turn; every step catches its own errors, so a failure in one
        /// still lets the ones after it run.
        /// </summary>
        private void CreateActivityLogStructure(string rootDir)
        {
            try
            {
                if (string.IsNullOrEmpty(rootDir))
                {
                    throw new ArgumentNullException(nameof(rootDir));
                }

                CreateToolKitActiveLog(rootDir);
                CreateCleanFilesActiveLog(rootDir);
                CreateNetworkActiveLog(rootDir);
                CreatePerformanceActiveLog(rootDir);
                CreateAvActiveLog(rootDir);
                CreateDiyActiveLog(rootDir);
                CreateHardwareFilesLog(rootDir);
                CreateExtendedLogs(rootDir);
                // PcDoctor log folder contents are added by compressing them into the package, not
                // by moving files.
                CreatePCDoctorLogFiles(rootDir);

            }
            catch (Exception ex)
            {
                Logger.Error("Unable to append activity log Archive data to the package", ex);
            }
        }

        /// <summary>
        /// Finds the logs folder of the PcDoctor install under common application data by taking
        /// the first path segment that is all digits. For example, a subfolder PCDr\7 gives
        /// PCDr\7\logs.
        /// </summary>
        private void CreatePCDoctorLogFiles(string rootDir)
        {
            try
            {
                string mainfldrPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PCDr");
                // This throws if the PCDr folder does not exist; the catch logs it and the package
                // is built without these logs.
                var folderPath = Directory.GetDirectories(mainfldrPath);
                string pcdrVersionLog = string.Empty;
                if (folderPath.Any())
                {
                    // If no segment is all digits the result is null, and the path below becomes
                    // PCDr\logs.
                    pcdrVersionLog = folderPath.SelectMany(s => s.Split(Path.DirectorySeparatorChar)).Where(x => x.All(char.IsDigit)).FirstOrDefault();
                    string pcDoctorLogFilesLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PCDr" + @"\" + pcdrVersionLog + @"\logs");
                    if (Directory.Exists(pcDoctorLogFilesLocation))
                    {
                        // The logs are only compressed when the package folder exists.
                        if (!Directory.Exists(rootDir)) return;
                        ZipUtility.CompressPcDrLogFolder(pcDoctorLogFilesLocation, rootDir);
                    }
                    else
                    {
                        Logger.Info("Unable to find PCDR log file path");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to append Extended log Archive data to the package", ex);
            }
        }

        /// <summary>
        /// Moves the software activity JSON files to the package root, replacing a file of the same
        /// name left by an earlier call so the move does not collide.
        /// </summary>
        private void CreateMetaData(string rootDir)
        {
            try
            {
                string softwareActivityLogFilePath = GetFolderPath("SoftwareActivity");
                // With the base GetFolderPath this gets a null path; any exception it causes is
                // caught below and only logged.
                var softwareActivityLogs = GetFileInfosForJson(softwareActivityLogFilePath);

                foreach (FileInfo softwareActivityLogFile in softwareActivityLogs.Where(metaDataFile => metaDataFile != null))
                {
                    var fileName = rootDir + "/" + softwareActivityLogFile.Name;
                    if (File.Exists(fileName))
                    {
                        Logger.Info(string.Format("{0} already exists, hence deleting it", fileName));
                        FileUtility.DeleteFile(fileName);
                    }
                    if (!File.Exists(fileName))
                    {
                        FileUtility.MoveFile(softwareActivityLogFile.FullName, fileName);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to CreateMetaData to the package", ex);
            }
        }

        /// <summary>
        /// Rebuilds the folder name CreateRootDirectoryStructure uses for a batch, without the
        /// "_log" suffix and without creating anything.
        /// </summary>
        private string GetRootDirectoryFromTimeStamp(string batchId)
        {
            string reportsDir = DataAccess.GetAppSettingValue(Persistence.Helpers.EAppSetting.WorkingDirectory) + @"\reports";
            DeviceDetails deviceDetails = DataAccess.GetDeviceDetails();

            return Path.Combine(reportsDir, string.Format("{0}_SupportAssistClient_{1}", deviceDetails.ServiceTag, batchId));
        }

        /// <summary>
        /// Lists files matching the pattern directly in one subfolder of a batch folder. Throws
        /// FileNotFoundException for a missing batch folder, missing subfolder or no match, so a
        /// returned array always has at least one entry.
        /// </summary>
        private string[] GetFileFromReportstDirectory(string batchId, string reportsFolderName, string searchPattern)
        {
            string rootDir = GetRootDirectoryFromTimeStamp(batchId);
            if (!Directory.Exists(rootDir))
            {
                throw new FileNotFoundException(string.Format("Root Directory {0} corresponding to the batchId {1} doesnt exist", rootDir, batchId));
            }

            string reportDir = Path.Combine(rootDir, reportsFolderName).ToSafeFileName();
            if (!Directory.Exists(reportDir))
            {
                throw new FileNotFoundException(string.Format("Report Directory {0} doesnt exist", reportDir));
            }

            string[] files = DirectoryUtility.GetFiles(reportDir, searchPattern, SearchOption.TopDirectoryOnly);

            if (files == null || files.Length == 0)
            {
                throw new FileNotFoundException(string.Format("File {0} doesnt exist in the reports folder {1}", searchPattern, reportDir));
            }

            return files.ToArray();
        }

        /// <summary>
        /// Returns the full path of the newest summary in the DDV data directory by creation time,
        /// leaving out names with an "Alerts" segment. Gives an empty string when there is none or
        /// the lookup fails.
        /// </summary>
        private string GetLatestDDVSummaryFile()
        {
            try
            {
                //Get the latest Summary File
                var summaryFile = DirectoryUtility.GetFileInfos(DDVSettings.DDVDataDirectory, "*DCSA*.xml")
                                                                .Where(x => !x.Name.Split('_').Contains("Alerts"))
                                                                 .OrderByDescending(f => f.CreationTime).FirstOrDefault();
                return summaryFile != null ? summaryFile.FullName : string.Empty;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception has been thrown while getting Latest DDV File Summary:", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes the SysInfo and Diagnostic files for a batch into PcDoctor, copying each given
        /// source or creating an empty file, under names the PcDoctor lookups match.
        /// </summary>
        private void CreatePcDoctorStructure(string rootDir, string pcdrSysInfoFileName, string pcdrDiagsInfoFileName, string batchId)
        {
            if (string.IsNullOrEmpty(rootDir))
            {
                throw new ArgumentNullException(nameof(rootDir));
            }

            string serviceTag = DataAccess.GetDeviceDetails().ServiceTag;
            string pcdrDir = Path.Combine(rootDir, "PcDoctor");
            DirectoryUtility.CreateDirectory(pcdrDir);
            Logger.Info(pcdrDir.ToString() + " created");

            // The folder is cleared only when both sources are given; with one or none, files from
            // an earlier call stay and the target names are overwritten or created.
            if (!string.IsNullOrEmpty(pcdrSysInfoFileName) && !string.IsNullOrEmpty(pcdrDiagsInfoFileName))
            {
                DirectoryUtility.DeleteFilesInDirectory(pcdrDir);
            }


            string sysInfoFileName = string.Format("{0}_PCDR_SysInfo_{1}.xml", serviceTag, batchId);
            string destSysInfoFileName = Path.Combine(pcdrDir, sysInfoFileName);
            if (sysInfoFileName != null)
            { Logger.Info(sysInfoFileName.ToString()); }
            if (destSysInfoFileName != null)
            { Logger.Info(destSysInfoFileName.ToString()); }
            if (string.IsNullOrEmpty(pcdrSysInfoFileName))
            {
                Logger.Info("Creating PcDR sys info file");
                FileUtility.CreateFile(destSysInfoFileName);

            }
            else
            {
                Logger.Info("Copying PcDR sys info file");
                FileUtility.CopyFile(pcdrSysInfoFileName, destSysInfoFileName);
            }
            string diagsFileName = string.Format("{0}_PCDR_Diagnostic_{1}.xml", serviceTag, batchId);
            string destDiagsInfoFileName = Path.Combine(pcdrDir, diagsFileName);
            if (string.IsNullOrEmpty(pcdrDiagsInfoFileName))
            {
                Logger.Info("Creating PcDR diags info file");
                FileUtility.CreateFile(destDiagsInfoFileName);

            }
            else
            {
                Logger.Info("Copying PcDR diags info file");
                FileUtility.CopyFile(pcdrDiagsInfoFileName, destDiagsInfoFileName);
            }
        }

        /// <summary>
        /// Picks the application log with the latest write time, not creation time, so the file
        /// still being written wins. Returns an empty string when there is none or on error.
        /// </summary>
        private string GetMostRecentLogFile()
        {
            try
            {
                string appLogsDir = DataAccess.GetAppSettingValue(Persistence.Helpers.EAppSetting.WorkingDirectory) + @"/logs/ApplicationLogs";

                if (string.IsNullOrEmpty(appLogsDir)) return null;
                var fileInfo = DirectoryUtility.GetFileInfos(appLogsDir).OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
                if (fileInfo != null)
                {
                    return fileInfo.FullName;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to get latest log file", ex);
                return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Copies older DDV files into DDV/Archive, newest first, with numberOfDays used both as
        /// the age limit in days and as the most files per kind. For numberOfDays 3 that means at
        /// most 3 summaries and 3 alerts, each created within the last 3 days.
        /// </summary>
        private void AppendArchiveDDVDataToPackage(string rootDir, int numberOfDays)
        {
            try
            {
                var ddvSummaryFilesInfo = DirectoryUtility.GetFileInfos(DDVSettings.DDVDataDirectory, "*DCSA*.xml")
                                                            .Where(x => !x.Name.Split('_').Contains("Alerts"))
                                                             .OrderByDescending(f => f.CreationTime);

                var ddvAlertFilesInfo = DirectoryUtility.GetFileInfos(DDVSettings.DDVDataDirectory, AlertFilesExpression)
                                                        .OrderByDescending(f => f.CreationTime);

                string archiveDir = Path.Combine(Path.Combine(rootDir, "DDV"), "Archive");
                DirectoryUtility.CreateDirectory(archiveDir);

                // The latest summary is skipped in the loop, since CreateDDVFolderStructure
                // already placed it in the DDV folder.
                var latestSummaryFilePath = GetLatestDDVSummaryFile();

                int totalArchivedFile = 0;
                foreach (var ddvSummaryFileInfo in ddvSummaryFilesInfo)
                {
                    if (string.Compare(latestSummaryFilePath, ddvSummaryFileInfo.FullName, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        // Because the list is newest first, the first file that is too old ends
                        // the loop; every file after it is older still.
                        if (((DateTime.Now - ddvSummaryFileInfo.CreationTime).TotalDays > numberOfDays) || totalArchivedFile >= numberOfDays)
                            break;
                        if (!string.IsNullOrEmpty(ddvSummaryFileInfo.FullName))
                        {
                            string destFileName = Path.Combine(archiveDir, ddvSummaryFileInfo.Name);
                            FileUtility.CopyFile(ddvSummaryFileInfo.FullName, destFileName);
                            // Each archived summary is masked in the package copy only; the source
                            // in the DDV data directory is not passed on.
                            MaskDdvSummary(destFileName);
                            totalArchivedFile++;
                        }
                    }
                }
                // The count is reset so alerts get their own limit, separate from summaries.
                totalArchivedFile = 0;
                foreach (var ddvAlertFileInfo in ddvAlertFilesInfo)
                {
                    if (((DateTime.Now - ddvAlertFileInfo.CreationTime).TotalDays > numberOfDays) || totalArchivedFile >= numberOfDays)
                        break;
                    if (!string.IsNullOrEmpty(ddvAlertFileInfo.FullName))
                    {
                        FileUtility.CopyFile(ddvAlertFileInfo.FullName, Path.Combine(archiveDir, ddvAlertFileInfo.Name));
                        totalArchivedFile++;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to append DDV Archive data to the package", ex);
            }
        }


        /// <summary>
        /// Copies the latest application log into the package as
        /// "{tag}_SupportAssistAgent_{batch}.log", and the update service log too while the shared
        /// flag is set. Any failure is logged, leaving the package without them.
        /// </summary>
        private void AppendLogFileToPackage(string batchId, string rootDir)
        {
            try
            {
                //Get the latest log file from the current logs folder.
                string latestLogFile = GetMostRecentLogFile();
                if (string.IsNullOrEmpty(latestLogFile))
                    return;
                //Copy it to the current package folder
                if (string.IsNullOrEmpty(batchId))
                    return;
                if (string.IsNullOrEmpty(rootDir)) return;

                string serviceTag = DataAccess.GetDeviceDetails().ServiceTag;
                string destLogFile = Path.Combine(rootDir, string.Format("{0}_SupportAssistAgent_{1}.log", serviceTag, batchId));
                FileUtility.CopyFile(latestLogFile, destLogFile);

                if (ApplicationConstant.LogFileUploadForEsupport)
                {
                    //Get Update log file and copy it also into the package
                    string updateLogFile = GetBDBLogFile();
                    string destBDBLogFile = Path.Combine(rootDir, string.Format("{0}_TorritixUpdateService_{1}.log", serviceTag, batchId));
                    FileUtility.CopyFile(updateLogFile, destBDBLogFile);
                    // The flag is cleared after one copy, so only the next package built after it
                    // is set gets the update log.
                    ApplicationConstant.LogFileUploadForEsupport = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Unable to append latest log file to package : {0}", batchId), ex);
            }
        }

        /// <summary>
        /// Builds a fixed path to Service.log under common application data without checking that
        /// it exists; a missing file makes the caller's copy fail inside its own catch.
        /// </summary>
        private string GetBDBLogFile()
        {
            try
            {
                string updateLogFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "UpdateService", "Log");

                if (string.IsNullOrEmpty(updateLogFilePath)) return null;
                return Path.Combine(updateLogFilePath, "Service.log");
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to get latest Torritix Update log file", ex);
                return string.Empty;
            }
        }
        #endregion Private Methods
    }
}
