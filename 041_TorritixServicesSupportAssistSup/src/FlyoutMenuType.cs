namespace Torritix.Services.SupportAssist.SupportAssistUI
{
    /// <summary>
    /// Menu entries of the account flyout that MenuFlyoutView reports through OnFlyoutMenuClick.
    /// </summary>
    public enum FlyoutMenuType
    {
        PreferencesClick
    }
}
