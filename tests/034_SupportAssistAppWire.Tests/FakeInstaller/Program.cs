using System;
using System.IO;
using System.Reflection;

namespace FakeInstaller
{
    /// <summary>
    /// Stands in for SupportAssistInstaller.exe: notes where it ran from in the file FAKE_INSTALLER_LOG names, and exits.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            File.WriteAllText(Environment.GetEnvironmentVariable("FAKE_INSTALLER_LOG"), "installed from " + Assembly.GetEntryAssembly().Location);
        }
    }
}
