/*
 * Checks ZipUtility's archive helpers on files in a private temporary folder. Each test writes
 * sample files with Write, calls one helper, and reads the result back through Entries and Read.
 * Folders are zipped beside themselves, and single files become CustomerUpload archives in a given
 * root; both turn spaces in entry names into underscores. CompressPcDrLogFolder drops telemetry
 * and reaver files and replaces an old archive. DeCompressFile must neither start an unsigned
 * executable nor extract anything.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Torritix.Services.SupportAssist.CommonUtilities;
using Xunit;

namespace CommonUtilities.Tests
{
    public class ZipUtilityTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder: the
        /// constructor creates it and Dispose removes it with all its contents.
        /// </summary>
        private readonly string _temp = Path.Combine(Path.GetTempPath(), "zip005_" + Guid.NewGuid().ToString("N"));

        public ZipUtilityTests()
        {
            Directory.CreateDirectory(_temp);
        }

        public void Dispose()
        {
            Directory.Delete(_temp, true);
        }

        private string Write(string relative, string text)
        {
            string path = Path.Combine(_temp, relative);
            // Missing parent folders are created first, so nested relative paths such as
            // logs/sub/report.xml can be written.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private static string[] Entries(string zip)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                // [Content_Types].xml is dropped if present and the names are sorted, so
                // comparisons depend only on the packed files and not on entry order.
                return archive.Entries.Select(e => e.FullName).Where(n => n != "[Content_Types].xml").OrderBy(n => n).ToArray();
            }
        }

        /// <summary>
        /// GetEntry returns null for a name that isn't in the archive, so Read then fails with a
        /// NullReferenceException.
        /// </summary>
        private static string Read(string zip, string entry)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            using (StreamReader reader = new StreamReader(archive.GetEntry(entry).Open()))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void CompressFolder_PacksEveryFile_WithSpacesAsUnderscores()
        {
            string root = Path.Combine(_temp, "logs");
            Write("logs/app log.txt", "one");
            Write("logs/sub/report.xml", "<r/>");

            string zip = ZipUtility.CompressFolder(root);

            // The archive goes beside the folder and takes the folder's name, here logs.zip.
            Assert.Equal(Path.Combine(_temp, "logs.zip"), zip);
            // The subfolder's file keeps its relative path with a forward slash, while the space
            // in "app log.txt" becomes an underscore.
            Assert.Equal(new[] { "app_log.txt", "sub/report.xml" }, Entries(zip));
            Assert.Equal("one", Read(zip, "app_log.txt"));
        }

        [Fact]
        public void CompressFolder_AgainOverAnExistingArchive_RebuildsIt()
        {
            string root = Path.Combine(_temp, "logs");
            Write("logs/app.txt", "one");
            ZipUtility.CompressFolder(root);
            Write("logs/app.txt", "two");

            // A second run over the same folder rebuilds the archive instead of adding to it:
            // there is one app.txt, holding the new text.
            string zip = ZipUtility.CompressFolder(root);

            Assert.Equal(new[] { "app.txt" }, Entries(zip));
            Assert.Equal("two", Read(zip, "app.txt"));
        }

        [Fact]
        public void CompressFile_PacksOneFileAsCustomerUpload_InRootDir()
        {
            string file = Write("in/my file.txt", "payload");

            string zip = ZipUtility.CompressFile(file, _temp);

            // The archive goes into the given root directory rather than the file's own folder.
            Assert.Equal(_temp, Path.GetDirectoryName(zip));
            Assert.StartsWith("CustomerUpload_", Path.GetFileName(zip));
            Assert.Equal(new[] { "my_file.txt" }, Entries(zip));
            Assert.Equal("payload", Read(zip, "my_file.txt"));
        }

        [Fact]
        public void CompressPcDrLogFolder_SkipsTelemetryAndReaverFiles_AndReplacesOldArchive()
        {
            string source = Path.Combine(_temp, "pcdr");
            Write("pcdr/scan.xml", "<scan/>");
            Write("pcdr/Telemetry.log", "t");
            Write("pcdr/sub/reaver_dump.txt", "r");
            // An old HardwareLogs.zip that isn't a zip at all; Entries could not open the result
            // unless CompressPcDrLogFolder replaced this file.
            Write("HardwareLogs.zip", "old");

            string zip = ZipUtility.CompressPcDrLogFolder(source, _temp);

            Assert.Equal(Path.Combine(_temp, "HardwareLogs.zip"), zip);
            // Telemetry.log at the top level and reaver_dump.txt in a subfolder are both left out.
            Assert.Equal(new[] { "scan.xml" }, Entries(zip));
        }

        [Fact]
        public void DeCompressFile_UnsignedSevenZip_IsNotRun()
        {
            // The executable is placed beside the ZipUtility assembly.
            string dir = Path.GetDirectoryName(typeof(ZipUtility).Assembly.Location);
            string sevenZip = Path.Combine(dir, "7za.exe");
            // An unsigned stand-in that would leave a marker in the target folder if it were started.
            File.WriteAllText(sevenZip, "#!/bin/sh\nfor a; do case \"$a\" in -o*) mkdir -p \"${a#-o}\"; touch \"${a#-o}/ran\";; esac; done\n");
            // chmod makes the script executable, so it could really run if DeCompressFile started
            // it.
            Process.Start("chmod", "+x \"" + sevenZip + "\"").WaitForExit(10000);
            string archive = Path.Combine(_temp, "a.zip");
            using (ZipArchive zip = ZipFile.Open(archive, ZipArchiveMode.Create))
            {
                zip.CreateEntry("inside.txt");
            }

            string target = Path.Combine(_temp, "out");
            try
            {
                ZipUtility.DeCompressFile(archive, target);
            }
            finally
            {
                // The script is removed even if DeCompressFile throws, so no later test finds it.
                File.Delete(sevenZip);
            }

            Assert.False(File.Exists(Path.Combine(target, "ran")));
            // Neither the marker nor the archive's own entry exists, so nothing was started and
            // nothing was extracted by other means.
            Assert.False(File.Exists(Path.Combine(target, "inside.txt")));
        }
    }
}
