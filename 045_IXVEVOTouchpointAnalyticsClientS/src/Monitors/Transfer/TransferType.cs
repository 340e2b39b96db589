/*
 * Lists two transfer choices, Synched and Random, numbered 0 and 1 by default.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Transfer
{
    public enum TransferType
    {
        Synched,
        Random
    }
}
