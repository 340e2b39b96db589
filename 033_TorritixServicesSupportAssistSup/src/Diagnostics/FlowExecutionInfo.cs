namespace Torritix.Services.SupportAssist.Diagnostics.ScanFramework
{
    using System;

    /// <summary>
    /// What the scan framework reports when a flow of a diagnostics run ends ("FactoryExecutionCompleted"
    /// when the whole run is done).
    /// </summary>
    public class FlowExecutionInfo : EventArgs
    {
        public string FlowName { get; set; }
    }
}
