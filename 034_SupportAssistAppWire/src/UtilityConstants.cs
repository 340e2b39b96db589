/*
 * Enumerations of the request keys used with the UI and of the four states a notification can be
 * in, from valid to invalid.
 */
namespace SupportAssistAppWire
{
    public enum UIRequestKey
    {
        SetUpWebSocket,
        AutoUpgrade,
        Is10S,
        CloseUI,
        localhost,
        IsAlive,
        ServiceStatus,
        IsWPFUIRunning,
        InvokeWebSocket,
        InvokeWebSocketUI,
        GetLaunchArguments,
        ValidateUrl
    }

    public enum ENotificationStatus
    {
        Valid,
        Expired,
        Completed,
        InValid,
    }

}
