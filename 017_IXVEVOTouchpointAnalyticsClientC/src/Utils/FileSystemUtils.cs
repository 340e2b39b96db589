using System;
using System.IO;
using System.Text;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class FileSystemUtils
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(FileSystemUtils));

        /// <summary>
        /// The whole text of the file, read with sharing so that a writer in another process does
        /// not block it.
        /// </summary>
        public static string ReadLineWithPermission(FileInfo fileInfo)
        {
            return ReadLineWithPermission(fileInfo.FullName);
        }

        public static string ReadLineWithPermission(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Writes the text (encrypted with CryptoUtils unless plainText), replacing or appending to
        /// the file; false when the write failed.
        /// </summary>
        public static bool WriteLine(FileInfo fileInfo, string data, bool append = false, bool createParentDirectories = true, bool plainText = true)
        {
            try
            {
                if (createParentDirectories && fileInfo.Directory != null && !fileInfo.Directory.Exists)
                {
                    fileInfo.Directory.Create();
                }

                string content = plainText ? data : CryptoUtils.EncryptString(data);
                using (var stream = new FileStream(fileInfo.FullName, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read))
                using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
                {
                    writer.Write(content);
                }
                fileInfo.Refresh();
                return true;
            }
            catch (Exception ex)
            {
                LOG.Debug($"Unable to write '{fileInfo?.FullName}' :: {ex.Message}");
                return false;
            }
        }

        public static void WriteAllText(string path, string content)
        {
            File.WriteAllText(path, content, new UTF8Encoding(false));
        }

        /// <summary>
        /// Deletes the file if it is there; an IOException (file in use) is passed to the caller.
        /// </summary>
        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public static void DeleteFile(FileInfo file) => DeleteFile(file.FullName);

        public static bool FileExist(string path) => File.Exists(path);

        public static bool DirectoryExist(string path) => Directory.Exists(path);

        public static void CreateDirectory(string path) => Directory.CreateDirectory(path);
    }
}
