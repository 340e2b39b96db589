using System.IO;

namespace eSupport.Common.Utilities
{
    /// <summary>
    /// File clean-up after a request: both calls do nothing when the path is empty or absent.
    /// </summary>
    public static class Master
    {
        public static void DeleteFile(string path)
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
                File.Delete(path);
        }

        public static void DeleteFolders(string path, bool recursive)
        {
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                Directory.Delete(path, recursive);
        }
    }
}
