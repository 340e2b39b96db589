using System.ComponentModel;
using System.Threading;

namespace eSupport.Common.Client.DownloadManager
{
    /// <summary>
    /// BackgroundWorker whose DoWork thread can be aborted, so a blocked download can be stopped at
    /// once instead of waiting for it to poll CancellationPending.
    /// </summary>
    internal class AbortableBackgroundWorker : BackgroundWorker
    {
        public Thread oThread;

        protected override void OnDoWork(DoWorkEventArgs e)
        {

            // Captured before the handler runs; the Downloader only reports progress or runs the
            // download while this is set.
            oThread = Thread.CurrentThread;
            try
            {
                base.OnDoWork(e);
                
            }
            catch (ThreadAbortException)
            {
                // Marks the run as cancelled in the completed event instead of surfacing the abort
                // as an error.
                e.Cancel = true; //We must set Cancel property to true!
                // Without this the abort is re-raised at the end of the catch block and the worker
                // thread dies.
                Thread.ResetAbort();
            }
            finally
            {
                // The pool thread may run other work once the handler returns.
                oThread = null;
            }

        }

        public void Abort()
        {
            if (oThread != null)
            {
                oThread.Abort();
                // Cleared so a second Abort call does nothing and handlers see the worker as
                // finished.
                oThread = null;
            }
        }
    }
}
