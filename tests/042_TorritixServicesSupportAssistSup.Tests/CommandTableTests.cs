/*
 * Tests the static CommandTable. Load fills every CommandMapping property from the shipped file,
 * and the test checks a set of known message and command pairs. Load rejects a file that names an
 * entry the table lacks, and GetDIYCommand maps step codes to command names.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Xunit;

namespace SupportAssistUtilities.Tests
{
    public class CommandTableTests
    {
        [Fact]
        public void Load_FillsEveryEntryFromTheShippedFile_WithThePairsTheHandlersSpell()
        {
            // With no argument, Load reads the shipped file.
            CommandTable.Load();

            // Reflection collects every public static CommandMapping property. The count must
            // match 234, so adding or removing an entry means updating this number.
            var entries = typeof(CommandTable).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(CommandMapping)).ToList();
            Assert.Equal(234, entries.Count);
            foreach (var entry in entries)
            {
                var mapping = (CommandMapping)entry.GetValue(null);
                // The property name is used as the failure message, so it shows which entry is
                // empty.
                Assert.True(mapping != null && !string.IsNullOrEmpty(mapping.MessageID) && !string.IsNullOrEmpty(mapping.Command), entry.Name);
            }

            // Pairs the handlers also write out as literals for the same messages.
            Assert.Equal(("SoftwareScan", "CancelScan"), Pair(CommandTable.SoftwareScanCancelScan));
            Assert.Equal(("CancelJob", "Stop"), Pair(CommandTable.PcDrCancelJob));
            Assert.Equal(("Terminate", "Session"), Pair(CommandTable.TerminateHandler));
            Assert.Equal(("Terminate", "ShutDownSRE"), Pair(CommandTable.SRETerminateHandler));
            Assert.Equal(("HwDeviceList", "GetSysInfo"), Pair(CommandTable.HwDeviceListHandler));
            Assert.Equal(("Security", "ScanUIStatus"), Pair(CommandTable.SecurityScanUIStatusHandler));
            Assert.Equal(("UIInstance", "Redirect"), Pair(CommandTable.InstanceRedirect));
            Assert.Equal(("Notifications", "Get"), Pair(CommandTable.PcDrGetNotificationHandler));
            Assert.Equal(("HardwareDiags", "RunDiagnostics"), Pair(CommandTable.RunDiagnostics));
            // CleanFilesHandler.Ack tells a scan ack by its command "SCAN".
            Assert.Equal("SCAN", CommandTable.CleanFilesScanHandler.Command.ToUpper());
            // The error handler's fallback redirect must not collide with a scan's status message.
            Assert.NotEqual(Pair(CommandTable.InstanceRedirect), Pair(CommandTable.CleanFilesFixUIStatusSREHandler));
            // The enum member's numeric value is expected to stay 106.
            Assert.Equal(106, (int)CommandTable.HardwareDiagsInformation.HardwareDiagsBlock);
        }

        [Fact]
        public void Load_RejectsAnEntryTheTableDoesNotHold()
        {
            string path = Path.Combine(Path.GetTempPath(), "ct-" + Guid.NewGuid().ToString("N") + ".xml");
            // The file's single entry has a Name that matches no property of the table.
            File.WriteAllText(path, "<CommandTable><Entry Name=\"NoSuchHandler\" MessageID=\"X\" Command=\"Y\" /></CommandTable>");
            try
            {
                // The InvalidDataException must name the unknown entry.
                var error = Assert.Throws<InvalidDataException>(() => CommandTable.Load(path));
                Assert.Contains("NoSuchHandler", error.Message);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// "DIY1.3" is expected to map to a named command, while unknown codes, the lower-case
        /// "diy1.1" and null are expected to give "Error".
        /// </summary>
        [Theory]
        [InlineData("DIY1.3", "WirelessNetworksAvilable")]
        [InlineData("DIY000", "Success")]
        [InlineData("DIY001", "Error")]
        [InlineData("diy1.1", "Error")]
        [InlineData(null, "Error")]
        public void GetDIYCommand_MapsTheStepCodeAndSendsUnknownCodesToTheErrorCommand(string info, string expected)
        {
            // Each case loads the table before looking up the code.
            CommandTable.Load();

            Assert.Equal(expected, CommandTable.GetDIYCommand(info));
        }

        /// <summary>
        /// Returning a tuple lets Assert.Equal compare both fields at once.
        /// </summary>
        private static (string, string) Pair(CommandMapping mapping) => (mapping.MessageID, mapping.Command);
    }
}
