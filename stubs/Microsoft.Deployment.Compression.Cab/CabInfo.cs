// Stand-in for the cabinet library's CabInfo/CabFileInfo (Microsoft.Deployment.Compression.Cab), which no
// registry serves: listing and unpacking are handed to the cabextract program (Debian package cabextract).
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Microsoft.Deployment.Compression.Cab
{
    public class CabFileInfo
    {
        internal CabFileInfo(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class CabInfo
    {
        private readonly string _path;

        public CabInfo(string path)
        {
            _path = path;
        }

        public DirectoryInfo Directory => new FileInfo(_path).Directory;

        public void Unpack(string destDirectory)
        {
            CabExtract("-q -d \"" + destDirectory + "\" \"" + _path + "\"");
        }

        public IList<CabFileInfo> GetFiles()
        {
            // cabextract -l prints a header, then "  size | date time | name" per file, then a summary.
            var files = new List<CabFileInfo>();
            foreach (string line in CabExtract("-l \"" + _path + "\"").Split('\n'))
            {
                string[] columns = line.Split('|');
                if (columns.Length == 3 && !columns[2].Trim().Equals("Name"))
                {
                    files.Add(new CabFileInfo(columns[2].Trim()));
                }
            }
            return files;
        }

        private static string CabExtract(string arguments)
        {
            var start = new ProcessStartInfo("cabextract", arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new IOException("cabextract failed on " + arguments);
                }
                return output;
            }
        }
    }
}
