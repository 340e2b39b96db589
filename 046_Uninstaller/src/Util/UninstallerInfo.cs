/*
 * Snapshot of the directories and build number the uninstaller acts on. It is filled once in the
 * constructor from PathHelper and passed to custom actions such as DeletePcdStore.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Uninstaller.Util
{
    internal class UninstallerInfo
    {
        public string UninstallDir { get; }
        public string TopLevelDir { get; }
        public string Bdid { get; }
        public string AppDataMelvatoDir { get; }
        public string ProgramDataMelvatoDir { get; }
        public string ProgramDataMelvatoBdidDir { get; }

        public UninstallerInfo(string uninstallPath)
        {
            UninstallDir = PathHelper.RetrieveUninstallDir(uninstallPath);
            // Null when UninstallDir does not contain the generated top-level tail.
            TopLevelDir = PathHelper.RetrieveTopLevelDir(UninstallDir);
            Bdid = PathHelper.GetBdid();
            AppDataMelvatoDir = PathHelper.GetAppDataMelvatoDir();
            ProgramDataMelvatoDir = PathHelper.GetProgramDataMelvatoDir();
            ProgramDataMelvatoBdidDir = PathHelper.GetProgramDataMelvatoBdidDir();
        }

        public override string ToString()
        {
            // Lists every public property on its own line as tab, name, colon and value, printing
            // "(null)" for a null value such as a missing TopLevelDir.
            return string.Join(Environment.NewLine, GetType()
                .GetProperties()
                .Select(p => string.Format("\t{0}: {1}", p.Name, p.GetValue(this, null) ?? "(null)"))
                .ToList());
        }
    }
}
