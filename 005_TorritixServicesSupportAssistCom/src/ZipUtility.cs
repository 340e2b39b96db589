/*
 * Packs files into zip packages built with System.IO.Packaging, and unpacks archives by running an
 * external executable from the assembly's folder. The three compress methods share one pattern:
 * open a package, turn each file path into a relative part URI, look up a content type in the
 * shared extension table and copy the file's bytes into a maximally compressed part. The extension
 * table is filled once by the static constructor, before any method runs, and after that it is
 * only read.
 */
namespace Torritix.Services.SupportAssist.CommonUtilities
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Packaging;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.SecurityUtility;
    using Torritix.Services.SupportAssist.UtilityFiles;

    using FileUtil = Torritix.Services.SupportAssist.UtilityFiles.FileUtility;

    /// <summary>
    /// Class for implementing zip utilities.
    /// </summary>
    public static class ZipUtility
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ZipUtility), string.Empty);
        /// <summary>
        /// Keys keep the leading dot, because Path.GetExtension returns it. The default comparer is
        /// ordinal, so ".XML" finds no entry.
        /// </summary>
        private static Dictionary<string, string> fileDict = new Dictionary<string, string>();

        static ZipUtility()
        {
            fileDict.Add(".xml", "text/xml");
            fileDict.Add(".txt", "text/plain");
            fileDict.Add(".rtf", "application/rtf");
            fileDict.Add(".gif", "image/gif");
            fileDict.Add(".jpeg", "image/jpeg");
            fileDict.Add(".tiff", "image/tiff");
            fileDict.Add(".pdf", "application/pdf");
            fileDict.Add(".doc", "text/richtext");
            fileDict.Add(".docx", "text/richtext");
            fileDict.Add(".ppt", "text/richtext");
            fileDict.Add(".xls", "text/richtext");
        }

        /// <summary>
        /// Method to Zip Folder
        /// </summary>
        /// <param name="rootDir">Directory with contents to be Zipped</param>
        /// <returns>Zip file path</returns>
        public static string CompressFolder(string rootDir)
        {
            string zipPackagePath = rootDir + ".zip";

            // FileMode.Create overwrites any existing zip of the same name. An exception from any
            // file leaves the method without returning a path.
            using (Package zipPackage = System.IO.Packaging.Package.Open(zipPackagePath.ToSafeFileName(), System.IO.FileMode.Create))
            {
                foreach (string filePath in DirectoryUtility.GetFiles(rootDir, "*.*", SearchOption.AllDirectories))
                {
                    // Replacing spaces keeps the length unchanged, so the root's length still
                    // marks where the relative part begins. For example, root "C:\Logs" and file
                    // "C:\Logs\a b.txt" give "\a_b.txt". Files named "a b.txt" and "a_b.txt" map
                    // to the same URI, and CreatePart throws on the second one.
                    Uri u = new Uri(filePath.Replace(' ', '_').Substring(rootDir.Length), UriKind.Relative);
                    string contentType = GetContentType(filePath);

                    PackagePart pkgPart = zipPackage.CreatePart(PackUriHelper.CreatePartUri(u), contentType, CompressionOption.Maximum);
                    byte[] bites = FileUtil.GetByteStream(filePath);
                    pkgPart.GetStream().Write(bites, 0, bites.Length);
                }
            }

            return zipPackagePath;
        }

        /// <summary>
        /// Method to Zip particular file
        /// </summary>
        /// <param name="filePath">Path of the file</param>
        /// <param name="rootDir">Directory</param>
        /// <returns>Zip file path</returns>
        public static string CompressFile(string filePath, string rootDir)
        {
            // The timestamp goes down to the second. Two calls within the same second open the
            // same package with OpenOrCreate, and adding the same file name again then makes
            // CreatePart throw.
            string zipPackagePath = Path.Combine(rootDir, "CustomerUpload_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip");

            using (Package zipPackage = System.IO.Packaging.Package.Open(zipPackagePath.ToSafeFileName(), System.IO.FileMode.OpenOrCreate))
            {
                // Only the file name is kept, not its folders, so the part sits at the root of the
                // package.
                Uri u = new Uri(Path.GetFileName(filePath.Replace(' ', '_')), UriKind.Relative);
                string contentType = GetContentType(filePath);

                PackagePart pkgPart = zipPackage.CreatePart(PackUriHelper.CreatePartUri(u), contentType, CompressionOption.Maximum);
                byte[] bites = FileUtil.GetByteStream(filePath);
                pkgPart.GetStream().Write(bites, 0, bites.Length);
            }

            return zipPackagePath;
        }

        /// <summary>
        /// Get mime type of file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetContentType(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            string extension = Path.GetExtension(fileName);
            // An unknown or missing extension gives an empty content type rather than an
            // exception.
            if (string.IsNullOrEmpty(extension) || (!fileDict.ContainsKey(extension)))
            {
                return string.Empty;
            }

            return fileDict[extension];
        }

        /// <summary>
        /// Method to compress hardware logs or PC-DR logs except telemetry 
        /// </summary>
        /// <param name="sourcePath">gsets source path to compress</param>
        /// <param name="rootDir">folder to creat zip at</param>
        /// <returns></returns>
        public static string CompressPcDrLogFolder(string sourcePath, string rootDir)
        {
            string zipPackagePath = Path.Combine(rootDir, "HardwareLogs.zip");
            try
            {
                //If the file already exist, delete the file to create new one
                if (File.Exists(zipPackagePath)) 
                {
                    // The old archive is deleted first. Otherwise OpenOrCreate would reopen it,
                    // and parts already in it would clash with the new ones.
                    File.Delete(zipPackagePath);
                }
                using (Package zipPackage = System.IO.Packaging.Package.Open(zipPackagePath.ToSafeFileName(), System.IO.FileMode.OpenOrCreate))
                {
                    foreach (string filePath in DirectoryUtility.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
                    {
                        FileInfo fInfo = new FileInfo(filePath);
                        // The file-name check ignores case. Names containing "telemetry" or
                        // "reaver" are left out, while every other file under the source tree is
                        // added.
                        if (!fInfo.Name.ToLower().Contains("telemetry") && !fInfo.Name.ToLower().Contains("reaver"))
                        {
                            Uri u = new Uri(filePath.Replace(' ', '_').Substring(sourcePath.Length), UriKind.Relative);
                            string contentType = GetContentType(filePath);

                            PackagePart pkgPart = zipPackage.CreatePart(PackUriHelper.CreatePartUri(u), contentType, CompressionOption.Maximum);
                            byte[] bites = FileUtil.GetByteStream(filePath);
                            pkgPart.GetStream().Write(bites, 0, bites.Length);
                        }
                    }
                }
            }
            catch (Exception)
            {                
                // Any failure, including a partly written package, is reported to the caller only
                // as an empty string and is not logged.
                return string.Empty;
            }

            return zipPackagePath;
        }

        /// <summary>
        /// Method to DeCompress File into given path
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="targetFolderName"></param>
        public static void DeCompressFile(string sourceFile, string targetFolderName)
        {
            Logger.Info(
                string.Format(
                    "Decompressing File/Folder....."));
            // The source and target paths are wrapped in quotes, so paths with spaces stay single
            // arguments.
            string args = "x \"" + sourceFile + "\" -o\"" + targetFolderName + "\" -y";
            try
            {
                string arg = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "7za.exe");
                string workingDirectory = Path.GetDirectoryName(sourceFile);
                // The process starts only if the executable passes the signature and subject
                // check. If the check fails, the method returns without logging anything.
                if (CertificateUtility.ValidateCertificateSignatureAndSubject(arg, null))
                {
                    IServiceWindowLauncher processLauncher = new ServiceWindowLauncher();
                    processLauncher.StartProcess(workingDirectory, arg, args, true, null);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so callers cannot tell a failed extraction from
                // a successful one.
                Logger.Error(
                    string.Format(
                        "Error occured while Decompressing file : {0} : {1}",
                        sourceFile,
                        ex.Message));
            }
        }
    }
}
