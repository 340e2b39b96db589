namespace Torritix.Services.SupportAssist.ApplicationSettings
{
    /// <summary>
    /// Represents class used to create and delete scheduled tasks
    /// </summary>
    public interface IScheduler
    {
        /// <summary>
        /// To create AutoUpdate ScheduledTask.
        /// </summary>
        void CreateRandomizeAutoUpdateTaskSchedule(string installDir);

        /// <summary>
        /// To delete ScheduledTask.
        /// </summary>
        void DeletePatchUpdateScheduledTask();

        /// <summary>
        /// To delete AutoUpdate ScheduledTask.
        /// </summary>
        void DeleteAutoUpdateScheduledTask();
    }
}
