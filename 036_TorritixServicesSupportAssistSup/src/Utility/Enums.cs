namespace Torritix.Services.SupportAssist.SupportAssistDeployment.Utility
{
    /// <summary>
    /// Values of the Action argument. The names are upper case because the upper-cased argument is
    /// matched against them (CommandLineArgs, Deployment.StartDeployment).
    /// </summary>
    public enum ActionValue
    {
        INSTALL,
        UNINSTALL,
        SWITCH
    }

    /// <summary>
    /// The argument names the program accepts, matched upper-cased against the keys of the command line.
    /// </summary>
    public enum CommandLineArgsName
    {
        ACTION,
        FACTORY
    }
}
