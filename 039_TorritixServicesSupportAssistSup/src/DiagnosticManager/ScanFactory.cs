/*
 * Builds a linked chain of scan flow steps for one scan type, using the injected step generator,
 * and runs the chain one step at a time. Root is the head of the chain. Each ExecuteFactory call
 * walks the Sucessor links, finds the first step whose status is still New and runs that step.
 * When no New step is left, it marks the factory finished on the shared scanning info and clears
 * the job ids. Use the four-argument InitializeFactory before ExecuteFactory, because the
 * finishing branch reads _scanningInfo and only that overload sets it.
 */
using Unity;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    public class ScanFactory : IScanFactory
    {
        private IScanFlowInformation _scanningInfo;
        #region Public Properties

        [Dependency]
        public IPcDrScanStepGenerator ScanStepGenerator { get; set; }

        public ScanFactoryType FactoryName { get; set; }
        public IFlowRunner Root { get; set; }

        public IScanFlowInformation ScanningInfo => _scanningInfo;

        /// <summary>
        /// Walks from Root along Sucessor links and returns the first step still marked New. It
        /// returns null when Root is null or every step has left New. For example, with
        /// A(Completed) → B(New) → C(New), it returns B.
        /// </summary>
        public IFlowRunner GetNextFlowStep
        {
            get
            {
                if (Root == null)
                {
                    return null;
                }
                IFlowRunner current = Root;
                do
                {
                    if (current.FlowStatus == FlowExecutionStatus.New)
                    {
                        return current;
                    }
                    current = current.Sucessor;
                } while (current != null);
                return null;
            }
        }

        public LaunchContext ScanLaunchContext { get; set; }
        #endregion Public Properties

        public DiagnosticScanInformation TriggerScanInfo { get; set; }

        public void InitializeFactory(ScanFactoryType scanType, LaunchContext launchPoint)
        {
            FactoryName = scanType;
            ScanLaunchContext = launchPoint;
            // The generator receives whatever TriggerScanInfo holds at this moment. The
            // four-argument overload assigns it before calling here, and this overload alone
            // leaves it unchanged.
            Root = ScanStepGenerator.GetScanFactory(scanType, launchPoint, TriggerScanInfo);
        }

        public void InitializeFactory(ScanFactoryType scanType, LaunchContext launchPoint, IScanFlowInformation scanningInfo, DiagnosticScanInformation triggerScanInformation)
        {
            // The shared info and trigger info are stored before delegating, so the chain is
            // generated with this call's trigger info.
            _scanningInfo = scanningInfo;
            TriggerScanInfo = triggerScanInformation;
            InitializeFactory(scanType, launchPoint);
        }

        public void ExecuteFactory(ScanFactoryType scanFactory)
        {
            // The step to run comes only from the chain's statuses; the scanFactory argument does
            // not choose it.
            IFlowRunner nextFlowStep = GetNextFlowStep;
            // A null result means no step is New any more, so the whole chain counts as finished.
            if (nextFlowStep == null)
            {
                _scanningInfo.BaseInfo.FactoryExecutionCompleted = true;
                _scanningInfo.BaseInfo.ScanningJobIdInformation.Clear();
                return;
            }
            // Only one step runs per call; further steps need another call, such as
            // ResumeExecution. The exception is a cancelled step, which hands on to its successor
            // itself.
            nextFlowStep.ExecuteFlowStep();
        }

        public void ResumeExecution()
        {
            // Re-enters ExecuteFactory with the stored type, which picks up the next step still
            // New.
            ExecuteFactory(FactoryName);
        }
    }
}
