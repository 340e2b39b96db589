/*
 * Supplies fixed product strings through static read-only properties that hold no state: each
 * getter returns a literal, the directory tail is a fixed name, the two name properties return
 * empty strings and the five scheduled-task names return null.
 */
using System;
using NLog;

namespace Uninstaller
{
    /// <summary>
    /// This class is used to retrieve constant built by codegenconfig via the codegenconstants assembly
    /// </summary>
    internal class CodegenConstants
    {
        public static String CodegenUninstallProductName
        {
            get
            {
                return String.Empty;
            }
        }
        public static String CodegenShortcutStartmenuName
        {
            get
            {
                return String.Empty;
            }
        }
        public static String CodegenTopLevelDirectoryTail
        {
            get
            {
                return "MelvaTo";
            }
        }
        /// <summary>
        /// Returns null rather than an empty string, so any caller that formats, compares or
        /// dereferences this name must check for null first; the four task properties below behave
        /// the same way.
        /// </summary>
        public static String CodegenScheduledTaskMeldanixDataUploadTask
        {
            get
            {
                return null;
            }
        }
        public static String CodegenScheduledTaskMeldanixEventLauncherTask
        {
            get
            {
                return null;
            }
        }
        public static String CodegenScheduledTaskPelviMexBackgroundMonitorTask
        {
            get
            {
                return null;
            }
        }
        public static String CodegenScheduledTaskSystemToolsDailyTest
        {
            get
            {
                return null;
            }
        }
        public static String CodegenScheduledTaskMELDANIXUpdaterTask
        {
            get
            {
                return null;
            }
        }
    }
}
