using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.UtilityFiles;
using Xunit;

namespace Torritix.Services.SupportAssist.UtilityFiles.Tests
{
    public class EnumTextTests
    {
        [Fact]
        public void EveryEnumNameRoundTripsAsText()
        {
            // The database and settings store these values by name: each name must parse back to itself.
            var enums = typeof(HttpRestVerb).Assembly.GetTypes()
                .Where(t => t.IsEnum && t.Namespace == "Torritix.Services.SupportAssist.UtilityFiles" && t != typeof(SystemUtility.OSVersion));
            var broken = new List<string>();
            foreach (Type type in enums)
            {
                foreach (string name in Enum.GetNames(type))
                {
                    if (Enum.Parse(type, name).ToString() != name)
                    {
                        broken.Add(type.Name + "." + name);
                    }
                }
            }
            Assert.Empty(broken);
            Assert.Equal(16299, (int)SystemUtility.OSVersion.WIN10RS3);
        }
    }

    public class SystemUtilityWmiTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "047-wmi-" + Guid.NewGuid().ToString("N"));

        public SystemUtilityWmiTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", null);
            Directory.Delete(_folder, true);
        }

        private void UseRepository(string osVersion, string biosManufacturer)
        {
            string file = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file,
                "<repository><namespace name=\"root\\CIMV2\">" +
                "<class name=\"Win32_OperatingSystem\"><instance><property name=\"Version\" type=\"string\">" + osVersion + "</property></instance></class>" +
                "<class name=\"Win32_BIOS\"><instance>" +
                "<property name=\"Manufacturer\" type=\"string\">" + biosManufacturer + "</property>" +
                "<property name=\"SMBIOSBIOSVersion\" type=\"string\">2.4.1</property>" +
                "<property name=\"ReleaseDate\" type=\"datetime\">20210305000000.000000+000</property>" +
                "</instance></class></namespace></repository>");
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", file);
        }

        [Fact]
        public void BiosDetailsAndOsBuildComeFromWmi()
        {
            UseRepository("10.0.16299", "Example Systems");
            Tuple<string, string, DateTime> bios = SystemUtility.GetBiosDetails();
            Assert.Equal("2.4.1", bios.Item1);
            Assert.Equal("Example Systems", bios.Item2);
            Assert.Equal(new DateTime(2021, 3, 5), bios.Item3.ToUniversalTime().Date);
            Assert.True(SystemUtility.IsUWPOS());
            Assert.False(SystemUtility.IsTorritixManufacturer());

            UseRepository("10.0.15063", "Example Systems");
            Assert.False(SystemUtility.IsUWPOS());
        }

        [Fact]
        public void OrdinaryMachineIsNotTheMakersHardware()
        {
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", null);
            Assert.False(string.IsNullOrEmpty(SystemUtility.GetBiosDetails().Item2));
            Assert.False(SystemUtility.IsTorritixManufacturer());
        }
    }

    public class ServiceWindowLauncherTests
    {
        [Fact]
        public void LaunchesProcessAndReadsItsOutput()
        {
            var arguments = new LaunchProcessArguments { ExePath = "/bin/sh", Arguments = "-c \"echo from-child; echo oops 1>&2; exit 3\"" };
            Assert.True(new ServiceWindowLauncher().LaunchProcessAndReadStdOutputUI(arguments));
            Assert.Equal("from-child", arguments.Output.Trim());
            Assert.Equal("oops", arguments.Error.Trim());
            Assert.Equal("3", arguments.ExitCode);
            Assert.Equal(7, new ServiceWindowLauncher().StartProcess("/bin", "sh", "-c \"exit 7\""));
        }

        [Fact]
        public void MissingProgramReportsItsErrorCodeThroughReflection()
        {
            // 009 and 010 reach the launcher by name and read the error code back from the argument array.
            Type launcher = typeof(IServiceWindowLauncher).Assembly.GetType("Torritix.Services.SupportAssist.UtilityFiles.ServiceWindowLauncher");
            MethodInfo method = launcher.GetMethod("LaunchProcessAndReadStdOutput");
            object[] parameters = { Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), null, null, null, null, 0, true, true };
            Assert.False((bool)method.Invoke(Activator.CreateInstance(launcher), parameters));
            Assert.Equal(2, (int)parameters[5]);
        }
    }

    public class CertificateUtilityTests
    {
        [Fact]
        public void UnsignedFileFailsTheSignatureCheck()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".exe");
            File.WriteAllBytes(file, new byte[] { 0x4D, 0x5A, 0x90, 0x00 });
            try
            {
                Assert.False(CertificateUtility.ValidateCertificateSignatureAndSubject(file));
                Assert.False(CertificateUtility.ValidateCertificateSignatureAndSubject(file, new List<string> { ".*" }));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }

    public class LoggerTests
    {
        [Fact]
        public void LoggerWritesItsFile()
        {
            string marker = "marker-" + Guid.NewGuid().ToString("N");
            LogManager.GetLogger(typeof(LoggerTests), "1.2.3").Info(marker);
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "ApplicationLogs");
            Assert.Contains(Directory.GetFiles(folder, "*.log"), f => ReadShared(f).Contains(marker));
        }

        private static string ReadShared(string file)
        {
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
