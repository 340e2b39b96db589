namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    /// <summary>
    /// Takes a command name and returns the response as a raw string that callers must parse.
    /// </summary>
    public interface IClientRequestUtility
    {
        /// <summary>
        /// To get WebApi Response with command.
        /// </summary>
        /// <param name="commandName"></param>
        /// <returns></returns>
        string GetWebApiResponseByCommand(string commandName);
    }
}
