using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities.Notification;
using Torritix.Services.SupportAssist.Logger;
using System;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    /// <summary>
    /// Relays UI events to the shared-memory mapping used by user-journey tests. Outside that
    /// environment every call ends at the logged IOException.
    /// </summary>
    public class UserJourneyTest
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(UserJourneyTest));

        private static MemoryMappedFileCommunicator memoryMappedCommunicator;
        /// <summary>
        /// Stays false until UserJourneyConnectionSetup copies the setting, so messages are dropped
        /// before then.
        /// </summary>
        private static bool UserJournyTestsInitialized;

        /// <summary>
        /// Method to check for in-mem user journey test.
        /// </summary>
        public static void UserJourneyConnectionSetup()
        {
            UserJournyTestsInitialized = ApplicationConfiguration.AppSettings.IsUserJourneyTestsInitialized;
        }

        /// <summary>
        /// Initialize MMF communication to monitor UI related internal events for the user journey test cases.
        /// </summary>
        /// <param name="message"></param>
        public static void InitializeUserJourneryMMFCommunication(string message)
        {
            try
            {
                // The mapping is opened once and reused for the life of the process.
                if (memoryMappedCommunicator == null)
                {
                    memoryMappedCommunicator = new MemoryMappedFileCommunicator(System.IO.MemoryMappedFiles.MemoryMappedFile.OpenExisting("UserJourneyTest_mmfc"));
                }

                // Positions are reset before every write, so each message is written from offset 0
                // over the previous one.
                memoryMappedCommunicator.ReadPosition = 5000000;
                memoryMappedCommunicator.WritePosition = 0;

                memoryMappedCommunicator.Write(message);
            }
            catch (System.IO.IOException e)
            {
                // FileNotFoundException derives from IOException, so a missing
                // "UserJourneyTest_mmfc" mapping lands here.
                Logger.Error(string.Format("Memory not initialized in Test Environment. Error details {0})", e.Message));
            }
        }

        /// <summary>
        /// On receiving event from each components, It checks and executes for in-mem user journey test scenario.
        /// </summary>
        /// <param name="message"></param>
        public static void OnMessageReceived(string message)
        {
            if (UserJournyTestsInitialized)
            {
                InitializeUserJourneryMMFCommunication(message);
            }
        }
    }
}
