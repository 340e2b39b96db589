/*
 * Watches for WMI start-ups and asks the injected commercial processor to verify the DDV process
 * when WMI started recently. SubscribeForWMIStart hooks the Application event log and also checks
 * once at subscribe time, so a start that happened before the hook is still seen. Each check has
 * its own try block, so a failed subscription does not stop the start-time check, and errors are
 * logged rather than thrown.
 */
using Torritix.Services.SupportAssist.Logger;
using Unity;
using System;
using System.Diagnostics;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Commercial
{
    public class CommercialServiceStart : ServiceStart
    {
        private EventLog _wmiEventLog;

        /// <summary>
        /// Filled by Unity property injection. The subscribe-time check and the event handler both
        /// call through it.
        /// </summary>
        [Dependency]
        public ISupportAssistCommercialProcessor SupportAssistCommercialProcessor { get; set; }       
        internal override void SubscribeForWMIStart()
        {
            try
            {
                // Listens to the Application event log for entries written by the WMI source; the
                // log is kept in a field, so its events keep coming for the service's life.
                EventLog eventLog = _wmiEventLog = new EventLog()
                {
                    Log = "Application",
                    Source = "WMI"
                };
                eventLog.EntryWritten += WMIEventStart;
                // Entries are raised only once this flag is true, so the handler is attached
                // before it is set.
                eventLog.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured on SubscribeForWMIStart: " + ex);
            }

            try
            {
                DateTime wmiStartTime = SupportAssistCommercialProcessor.WMIStartTime();
                // This is true when the recorded start is later than five minutes ago. At 10:00, a
                // start at 09:57 passes and one at 09:54 does not.
                if (DateTime.Now.AddMinutes(-5) < wmiStartTime)
                {
                    SupportAssistCommercialProcessor.VerifyDDVProcess();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured on  Checking WMIStart: " + ex);
            }
        }

        /// <summary>
        /// EntryWritten fires for entries written to the Application log, and the Source set on the
        /// EventLog does not narrow them. The message text is what picks out a WMI start here.
        /// </summary>
        private void WMIEventStart(object sender, EntryWrittenEventArgs e)
        {
            try
            {
                if (e.Entry.Message.Contains("started sucessfully"))
                {
                    SupportAssistCommercialProcessor.VerifyDDVProcess();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured on WMIEventStart: " + ex);
            }

            // This runs for each entry regardless of the message test. Any Application log entry
            // within five minutes of the recorded WMI start also triggers VerifyDDVProcess.
            try
            {
                DateTime wmiStartTime = SupportAssistCommercialProcessor.WMIStartTime();
                if (DateTime.Now.AddMinutes(-5) < wmiStartTime)
                {
                    SupportAssistCommercialProcessor.VerifyDDVProcess();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured on  Checking WMIStart: ", ex);
            }
        }
    }
}
