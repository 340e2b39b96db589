/*
 * Manages the Windows scheduled task that runs the installer's auto-update, along with a separate
 * patch-update task that it only deletes. To create the task, it picks a random start date and
 * hour, builds a task definition object and serializes it to an XML file in the system temp
 * folder. It then runs SCHTASKS.exe with /Create /XML through the injected launcher.
 * ApplicationConfiguration.AppSettings.IsCommercial, read at each call, selects the task name,
 * description and extra installer argument, so creation and deletion use the same name only while
 * that flag keeps its value. Every public method logs and swallows exceptions rather than
 * throwing.
 */
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using Unity;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Xml.Serialization;

namespace Torritix.Services.SupportAssist.ApplicationSettings
{
    /// <summary>
    /// Represents class used to create and delete scheduled tasks
    /// </summary>
    public class Scheduler : IScheduler
    {
        #region Private Variables

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(Scheduler));
        private const string TaskAuthor = "Torritix, Inc.";
        /// <summary>
        /// Joined with the caller's install directory to form the command that the task runs.
        /// </summary>
        private const string TaskExecutableName = "SupportAssistInstaller.exe";
        private const string TaskDescription = "Torritix SupportAssistAgent Auto Update Task Scheduler";
        /// <summary>
        /// First argument passed to the installer; commercial installs append a second one.
        /// </summary>
        private const string TaskExecutableParam = "AutoUpdate";
        /// <summary>
        /// This name and the commercial one below are used both to create and to delete the task,
        /// so changing either leaves a task created under the old name in place.
        /// </summary>
        private const string AutoUpdateScheduledTaskName = "Torritix SupportAssistAgent AutoUpdate";
        private const string AutoUpdateScheduledTaskNameCommercial = "Torritix SupportAssist for Business Client AutoUpdate";
        private const string TaskDescriptionCommercial = "Torritix SupportAssist for Business Client Auto Update Task Scheduler";

        #endregion

        /// <summary>
        /// Gets or sets service window launcher.
        /// </summary>
        [Dependency]
        public IServiceWindowLauncher ServiceWindowLauncher { get; set; }

        #region public methods

        /// <summary>
        /// To delete ScheduledTask.
        /// </summary>
        public void DeletePatchUpdateScheduledTask()
        {
            // Any failure, including SCHTASKS.exe not being found, is logged and not rethrown, so
            // callers cannot tell whether the task was removed.
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                // Only a bare file name is given, so the process is resolved the way Process.Start
                // resolves names, not through ServiceWindowLauncher and
                // Environment.SystemDirectory as in the other two methods.
                startInfo.FileName = "SCHTASKS.exe";
                startInfo.Arguments = @"/delete /tn ""Torritix SupportAssistAgent Patch Update"" /f"; //Tn- ScheduledTaskName, /f- Force Delete
                startInfo.UseShellExecute = false;

                using (Process process = Process.Start(startInfo))
                {
                    // Blocks until SCHTASKS.exe ends; its exit code is not read, so a task that
                    // did not exist causes no log entry.
                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Some Error occured while executing the SCHTASK delete command. Exception {0}", ex));
            }
        }

        /// <summary>
        /// To create AutoUpdate ScheduledTask.
        /// </summary>
        public void CreateRandomizeAutoUpdateTaskSchedule(string installDir)
        {
            Logger.Info("CreateRandomizeAutoUpdateTaskSchedule() method called");  
            Logger.Info("Start creating task using SCHTASKS.exe");

            try
            {                
                WindowsIdentity current = WindowsIdentity.GetCurrent();
                // If no identity is returned, nothing is created and nothing is logged beyond the
                // two Info lines above.
                if (current != null)
                {
                    // The same date sets both the trigger's start boundary and its weekday, so the
                    // weekly repeat falls on the same day as the first run.
                    var autoUpdateStartDateTime = GetAutoUpdateTaskStartDate();
                    var task = new taskType
                    {
                        RegistrationInfo = new registrationInfoType
                        {
                            Author = TaskAuthor,
                            Date = DateTime.Now,
                            Description = ApplicationConfiguration.AppSettings.IsCommercial ? TaskDescriptionCommercial : TaskDescription
                        }
                    };

                    // One week interval plus a single weekday gives one run per week at the
                    // randomized hour.
                    weeklyScheduleType weeklySchedule = new weeklyScheduleType
                    {
                        DaysOfWeek = GetAutoUpdateScheduledDay(autoUpdateStartDateTime),
                        WeeksInterval = ((Byte)1)
                    };

                    task.Triggers = new triggersType
                    {
                        Items = new triggerBaseType[]
                        {
                            new calendarTriggerType
                            {
                                Enabled = true,
                                StartBoundary = autoUpdateStartDateTime,
                                Item = weeklySchedule
                            }
                        }
                    };

                    // The task may start on battery and keep running when power is unplugged.
                    // StartWhenAvailable lets a missed start run later, and ExecutionTimeLimit is
                    // an ISO 8601 duration of 72 hours.
                    task.Settings = new settingsType
                    {
                        DisallowStartIfOnBatteries = false,
                        StopIfGoingOnBatteries = false,
                        AllowHardTerminate = true,
                        StartWhenAvailable = true,
                        RunOnlyIfNetworkAvailable = false,
                        AllowStartOnDemand = true,
                        Enabled = true,
                        Hidden = false,
                        RunOnlyIfIdle = false,
                        WakeToRun = false,
                        ExecutionTimeLimit = "PT72H",
                        Priority = 4,
                        IdleSettings = new idleSettingsType
                        {
                            Duration = "PT0S",
                            StopOnIdleEnd = false,
                            RestartOnIdle = false
                        }
                    };

                    // The id "Author" must match the actions' Context below, since Task Scheduler
                    // runs the actions under the principal with that id. The group is the built-in
                    // Users SID with an interactive token, at the highest run level available.
                    task.Principals = new principalsType
                    {
                        Principal = new principalType
                        {
                            id = "Author",
                            RunLevel = runLevelType.HighestAvailable,
                            GroupId = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null).ToString(),
                            LogonType = logonType.InteractiveToken
                        }
                    };

                    // Example: installDir "C:\App" gives Command
                    // "C:\App\SupportAssistInstaller.exe". The arguments are "AutoUpdate" for
                    // consumer installs, or "AutoUpdate SupportAssistPCTool" when IsCommercial is
                    // true.
                    var triggerExecProperties = new execType
                    {
                        Command = Path.Combine(installDir, TaskExecutableName),
                        Arguments = TaskExecutableParam +
                            (!ApplicationConfiguration.AppSettings.IsCommercial ? string.Empty :
                                                                                    " " + EProjectType.SupportAssistPCTool.ToString()),
                        WorkingDirectory = installDir
                    };

                    task.Actions = new actionsType
                    {
                        Context = "Author",
                        Exec = new execType[] { triggerExecProperties }
                    };

                    // A fixed file name, so each call overwrites the previous definition.
                    var autoUpdateSchedulerXmlFile = Path.Combine(DirectoryUtility.GetSystemTempFolderPath(), "AutoUpdateScheduler.xml");

                    // If serialization fails, SCHTASKS.exe is not started and only the
                    // serializer's error is logged.
                    if (CreateAutoUpdateSchedulerXmlFile(task, autoUpdateSchedulerXmlFile))
                    {
                        var autoUpdateScheduledTaskName = ApplicationConfiguration.AppSettings.IsCommercial ?
                                                            AutoUpdateScheduledTaskNameCommercial :AutoUpdateScheduledTaskName;
                             
                       // The task name is quoted because it contains spaces; the XML path is not
                       // quoted.
                       string arg = string.Format("/Create /XML {0} /TN \"{1}\"", autoUpdateSchedulerXmlFile, autoUpdateScheduledTaskName);
                        int errorCode = ServiceWindowLauncher.StartProcess(Environment.SystemDirectory, "SCHTASKS.exe", arg);
                        // Only a return code of exactly 0 is logged as success; the task name and
                        // code are not logged.
                        Logger.Info("Creation of Auto Update Workflow Task Status " + (errorCode.ToString().Equals("0") ? "Success" : "Failed"));                        
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, unlike the delete methods, which log
                // the whole exception.
                Logger.Error(string.Format("An error was encountered while creating AutoUpdate task in scheduled tasks : {0}", ex.Message));
            }
        }

        /// <summary>
        /// To delete AutoUpdate ScheduledTask.
        /// </summary>
        public void DeleteAutoUpdateScheduledTask()
        {
            try
            {
                var autoUpdateScheduledTaskName = ApplicationConfiguration.AppSettings.IsCommercial ? AutoUpdateScheduledTaskNameCommercial : AutoUpdateScheduledTaskName;
                string arg = string.Format("/delete /tn \"{0}\" /f", autoUpdateScheduledTaskName); //Tn- ScheduledTaskName, /f- Force Delete
                // The launcher's return code is ignored, so a missing task and a successful delete
                // look the same.
                ServiceWindowLauncher.StartProcess(Environment.SystemDirectory, "SCHTASKS.exe", arg);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Some Error occured while executing the SCHTASK delete command. Exception {0}", ex));
            }
        }

        #endregion 

        #region Private methods

        /// <summary>
        /// Method which Gets Start Date for AutoUpdate Workflow Task
        /// </summary>       

        private DateTime GetAutoUpdateTaskStartDate()
        {
            try
            {
                // Next(1, 7) yields 1 to 6 days ahead and Next(9, 21) yields hours 9 to 20,
                // because the upper bound is exclusive. Example: now Monday 10:15:30, day offset
                // 3, hour 14 gives Thursday 14:15:30.
                var randomStartDate = new Random();
                var startDate = DateTime.Now.AddDays(randomStartDate.Next(1, 7));
                var startTimeHour = randomStartDate.Next(9, 21);

                // Minute and second come from the current time, so only the day and hour are
                // randomized.
                return new DateTime(startDate.Year, startDate.Month, startDate.Day, startTimeHour, startDate.Minute, startDate.Second);
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error occurred while creating Randomised Start Date for AutoUpdate Task.. Returning current Date +7 Days", ex);
            }
            // Reached only after an exception; this fallback keeps the current time of day.
            return DateTime.Now.AddDays(7);
        }

        /// <summary>
        /// Method which Gets Scheduled Day for AutoUpdate Workflow Task
        /// </summary>
        /// <param name="taskStartDate">DateTime value representing current date + random days from current date</param>
        /// <returns></returns>
        private daysOfWeekType GetAutoUpdateScheduledDay(DateTime taskStartDate)
        {
            // Task Scheduler XML marks a weekday by the presence of its element, so exactly one
            // member is set to an empty object.
            switch (taskStartDate.DayOfWeek)
            {                
                case DayOfWeek.Sunday:
                    return new daysOfWeekType
                    {
                        Sunday = new object()
                    };

                case DayOfWeek.Monday:
                    return new daysOfWeekType
                    {
                        Monday = new object()
                    };
                case DayOfWeek.Tuesday:
                    return new daysOfWeekType
                    {
                        Tuesday = new object()
                    };
                case DayOfWeek.Wednesday:
                    return new daysOfWeekType
                    {
                        Wednesday = new object()
                    };
                case DayOfWeek.Thursday:
                    return new daysOfWeekType
                    {
                        Thursday = new object()
                    };
                case DayOfWeek.Friday:
                    return new daysOfWeekType
                    {
                        Friday = new object()
                    };
                case DayOfWeek.Saturday:
                    return new daysOfWeekType
                    {
                        Saturday = new object()
                    };
                // DayOfWeek has seven named values, all matched above, so this branch applies only
                // to a value outside them.
                default:
                    return new daysOfWeekType
                    {
                        Thursday = new object()
                    };
            }
        }

        /// <summary>
        /// Method which Creates AutoUpdate Workflow Xml File
        /// </summary>
        /// <param name="task">TaskType object with all task definition</param>
        /// <param name="autoUpdateSchedulerXmlFile">AutoUpdateScheduler Xml File name</param>
        /// <returns></returns>
        private bool CreateAutoUpdateSchedulerXmlFile(taskType task, string autoUpdateSchedulerXmlFile)
        {
            try
            {
                // File exists, delete existing xml file
                if (File.Exists(autoUpdateSchedulerXmlFile))
                {
                    // Removed first so that a stale definition is never read if the new write
                    // fails partway.
                    FileUtility.DeleteFile(autoUpdateSchedulerXmlFile);
                }

                XmlSerializer xmlSerializer = new XmlSerializer(typeof(taskType));

                // Overwrites rather than appends, and writes UTF-16, the encoding Task Scheduler
                // XML files commonly use.
                using (TextWriter writer = new StreamWriter(autoUpdateSchedulerXmlFile, false, Encoding.Unicode))
                {
                    xmlSerializer.Serialize(writer, task);
                }

                return true;
            }
            catch (Exception exception)
            {
                Logger.Error("Unexpected error occurred while writing AutoUpdate Scheduler Xml File", exception);
            }
            // Reached only after an exception was logged; the caller treats false as a signal to
            // skip task creation.
            return false;
        }

        #endregion
    }
}
