namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// Request and results of IServiceWindowLauncher.LaunchProcessAndReadStdOutputUI. Like the out-parameter
    /// form, it waits for the process and hides its window unless told otherwise.
    /// </summary>
    public class LaunchProcessArguments : ILaunchProcessArguments
    {
        public string ExePath { get; set; }
        public string Arguments { get; set; }
        public string Output { get; set; }
        public string Error { get; set; }
        public string ExitCode { get; set; }
        public int ErrorCode { get; set; }
        public bool WaitForExit { get; set; } = true;
        public bool NoWindow { get; set; } = true;
    }
}
