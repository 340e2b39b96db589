namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Keys of the remote-assist passcode answer to the UI.
    /// </summary>
    public enum TorritixConnectMessage
    {
        Passcode,
        PcDrEula,
        IsOpenCase
    }
}
