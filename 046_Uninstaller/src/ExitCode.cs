namespace Uninstaller
{
    /// <summary>
    /// Exit codes to return from the process
    /// </summary>
    enum ExitCode
    {
        /// <summary>
        /// A success was determined, result 0
        /// </summary>
        Success = 0,
        /// <summary>
        /// A general failure, result 1
        /// </summary>
        GeneralFailure = 1
    }
}
