namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// Callers may omit the assembly name because it is optional.
    /// </summary>
    public interface IKeyCodeConverter
    {
        /// <summary>
        /// To Set Key Code field values
        /// </summary>
        /// <param name="assemblyFullName">Full Name of security utility dll</param>
        void SetFieldValue(string assemblyFullName = "");
    }
}
