/*
 * Builds an ordered chain of flow runners for each kind of scan or fix request and returns the
 * runner at its head. GetScanFactory stores the trigger information on the instance, then picks
 * one private builder by ScanFactoryType. Each builder resolves its step runners from the Unity
 * container and passes every runner to ConstructFlowRunner together with the runner before it,
 * with null for the first. A per-call StringBuilder collects whatever those calls write, and it is
 * logged once the chain is complete. The TechDirect builders use the injected
 * HandlerUtilityWrapper, while the other builders use the static HandlerUtility. ScanningInfo and
 * TriggerScanInfo are the only instance state read while building, and both can change what the
 * chain contains.
 */
using Unity;
using System.Text;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.SupportAssistHandlers.TechDirectScan.FlowRunners;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{

    /// <summary>
    ///  Initializes and set up the enumeration steps.
    /// </summary>
    public class PcDrScanStepGenerator : IPcDrScanStepGenerator
    {
        #region Members
        /// <summary>
        ///  To log some useful information acquired during the flow runner and back it in a file.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(PcDrScanStepGenerator));
        #endregion
        #region Properties
        /// <summary>
        /// TDR info object.
        /// </summary>
        [Dependency]
        public IScanFlowInformation ScanningInfo { get; set; }
        /// <summary>
        /// property to hold IHandlerUtilityWrapper object
        /// </summary>
        [Dependency]
        public IHandlerUtilityWrapper HandlerUtilityWrapper { get; set; }
        /// <summary>
        /// To get PC-Doctor enumerationType
        /// </summary>
        public DiagnosticScanInformation TriggerScanInfo { get; set; }
        #endregion

        #region Function
        /// <summary>
        ///  Determine which set of flow steps to construct.
        /// </summary>
        /// <param name="scanType">Provides the type of scan currently used.</param>
        /// <param name="launchContext">Gives the container instance.</param>
        /// <param name="triggerScanInformation">Provides the trigger diagnostic information.</param>
        /// <returns>Returns the factory which holds the set of steps that are constructed<see cref="ScanFactoryType">
        /// the correct choice.</see></returns>
        public IFlowRunner GetScanFactory(ScanFactoryType scanType, LaunchContext launchContext,
            DiagnosticScanInformation triggerScanInformation)
        {
            // Stays null when scanType matches none of the cases below, so an unsupported type
            // gives the caller null rather than an exception.
            IFlowRunner result = null;
			// Assigned before the switch because GetHardwareTestFactory reads TriggerScanInfo
			// instead of taking it as a parameter; the value then stays on the instance until the
			// next call replaces it, including with null.
			TriggerScanInfo = triggerScanInformation;
            // Each case calls exactly one builder; the paired TechDirect cases share a builder and
            // differ only in the boolean that adds one optional step.
            switch (scanType)
            {
                // Example: with ScanningInfo reporting FORCE_ENUMERATION, this case yields pipe
                // client, then enumeration, then force enumeration, and the pipe client runner
                // comes back as the result.
                case ScanFactoryType.PcDrEnemuration:
                    result = GetPcDrEnumerationFactorySteps(scanType, launchContext);
                    break;
                case ScanFactoryType.CleanFilesFactory:
                    result = GetClenFilesFactorySteps(scanType, launchContext);
                    break;
                case ScanFactoryType.TunePerformanceFactory:
                    result = GetTunePerformanceFactorySteps(scanType, launchContext);
                    break;
                case ScanFactoryType.OptimizeNetworkFactory:
                    result = GetOptimizeNetworkFactorySteps(scanType, launchContext);
                    break;
                case ScanFactoryType.SecurityFactory:
                    result = GetSecurityFactorySteps(scanType, launchContext);
                    break;
                case ScanFactoryType.DIYTroubleShootFactory:
                    result = GetDIYTroubleShootFactory(scanType, launchContext);
                    break;
                case ScanFactoryType.HardwareTestFactory:
                    result = GetHardwareTestFactory(scanType, launchContext);
                    break;
                case ScanFactoryType.DriverAndDownloadFactory:
                    result = GetDriverAndDownloadFactory(scanType, launchContext);
                    break;
                // False leaves out the driver fix step, so the chain is the driver scan followed
                // by the TechDirect response, two steps.
                case ScanFactoryType.TechDirectDriverScanFactory:
                    result = GetTechDirectDriverScanFactorySteps(scanType, launchContext, false);
                    break;
                // True inserts the driver fix step between the scan and the response step, three
                // steps.
                case ScanFactoryType.TechDirectDriverFixFactory:
                    result = GetTechDirectDriverScanFactorySteps(scanType, launchContext, true);
                    break;
                case ScanFactoryType.TechDirectCleanFilesFactory:
                    result = GetTDCleanFilesFactorySteps(scanType, launchContext);
                    break;
                case ScanFactoryType.TechDirectOptimizeNetworkFactory:
                    result = GetTDOptimizeNetworkFactorySteps(scanType, launchContext);
                    break;
                // False skips the spyware step, giving six steps from the preconditions check to
                // the response.
                case ScanFactoryType.TechDirectAntiVirusCommandScanFactory:
                    result = GetTDAntiVirusOrSpywareFactorySteps(scanType, launchContext, false);
                    break;
                // True adds the spyware scan right after the antivirus scan, giving seven steps.
                case ScanFactoryType.TechDirectSpywareCommandScanFactory:
                    result = GetTDAntiVirusOrSpywareFactorySteps(scanType, launchContext, true);
                    break;
                case ScanFactoryType.TechDirectTunePerformanceFactory:
                    result = GetTDTunePerformanceFactorySteps(scanType, launchContext);
                    break;
                case ScanFactoryType.TechDirectHardwareTestFactory:
                    result = GetTDHardwareTestFactorySteps(scanType, launchContext);
                    break;
                // Any other enum value ends up here and leaves result null.
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// To constructs the enumeration service factory steps
        /// </summary>
        /// <param name="scanType">To identify scan type</param>
        /// <param name="launchContext">launchContext instance</param>
        /// <returns> Set of the constructed steps</returns>
        private IFlowRunner GetPcDrEnumerationFactorySteps(ScanFactoryType scanType, LaunchContext launchContext)
        {
            // Each builder logs the scan type before and after construction, so a log with only
            // the start line shows which chain failed partway through resolution or linking.
            Logger.Info($"factory construction started for: {scanType.ToString()}");
            // Handed to every ConstructFlowRunner call in this builder and read only for the final
            // log line, so it records whatever those calls write about the steps.
            StringBuilder sb = new StringBuilder();
            // The named pipe client runner is the head of this chain and is what this method
            // returns.
            var namePipeClientFlowRunner = UnityResolver.Container.Resolve<INamePipeClientFlowRunner>();
            // Null as the predecessor marks this runner as the first step.
            HandlerUtility.ConstructFlowRunner(null, namePipeClientFlowRunner, launchContext, sb);

            var enumrateFlowRunner = UnityResolver.Container.Resolve<IEnumerationFlowRunner>();
            // The enumeration runner is passed the pipe client as its predecessor, making it the
            // second step.
            HandlerUtility.ConstructFlowRunner(namePipeClientFlowRunner, enumrateFlowRunner, launchContext, sb);
            // ScanningInfo and its BaseInfo must be non-null here; only FORCE_ENUMERATION adds a
            // third step, and any other enumeration type leaves the chain at two runners.
            if (ScanningInfo.BaseInfo.PcDrEnumerationType == EnumerationType.FORCE_ENUMERATION)
            {
                var forceEnumrateFlowRunner = UnityResolver.Container.Resolve<IForceEnumerationFlowRunner>();
                // Linked after the plain enumeration runner, so force enumeration comes last and
                // does not replace the normal enumeration step.
                HandlerUtility.ConstructFlowRunner(enumrateFlowRunner, forceEnumrateFlowRunner, launchContext, sb);
            }
            Logger.Info($"constructing factory done for: {scanType.ToString()}");
            Logger.Info(string.Format("Factory  Step created as:{0}", sb.ToString()));
            // Returns the head, not the last runner built, whichever branch was taken.
            return namePipeClientFlowRunner;
        }

        /// <summary>
        /// To construct the CleanFilesFactorySteps.
        /// </summary>
        /// <param name="scanType">Used to identify the scantype.</param>
        /// <param name="launchContext">Holds the launch context instance.</param>
        /// <returns>Returns the ILaunchSREFlow instance.</returns>
        private IFlowRunner GetClenFilesFactorySteps(ScanFactoryType scanType, LaunchContext launchContext)
        {
            Logger.Info($"factory construction started for: {scanType.ToString()}");
            StringBuilder sb = new StringBuilder();

            // Launch, prep, scan and fix make four steps in that order; the launch runner is
            // passed null as predecessor and is returned as the head.
            var launchFlowRunner = UnityResolver.Container.Resolve<ILaunchSREFlow>();
            HandlerUtility.ConstructFlowRunner(null, launchFlowRunner, launchContext, sb);

            var prepStepFlowRunner = UnityResolver.Container.Resolve<IPrepStepFlow>();
            HandlerUtility.ConstructFlowRunner(launchFlowRunner, prepStepFlowRunner, launchContext, sb);

            var cleanFilesScanFlowRunner = UnityResolver.Container.Resolve<ICleanFilesScanFlow>();
            HandlerUtility.ConstructFlowRunner(prepStepFlowRunner, cleanFilesScanFlowRunner, launchContext, sb);

            var cleanFilesFixFlowRunner = UnityResolver.Container.Resolve<ICleanFilesFixFlow>();
            // The fix runner is passed the scan runner as predecessor, so it follows the scan
            // step.
            HandlerUtility.ConstructFlowRunner(cleanFilesScanFlowRunner, cleanFilesFixFlowRunner, launchContext, sb);

            Logger.Info($"constructing factory done for: {scanType.ToString()}");
            Logger.Info(string.Format("Factory  Step created as:{0}", sb.ToString()));
            return launchFlowRunner;
        }

        /// <summary>
        /// To construct the TunePerformanceFactorySteps.
        /// </summary>
        /// <param name="scanType">Used to identify the scantype.</param>
        /// <param name="launchContext">Holds the launch context instance.</param>
        /// <returns>Returns the ILaunchSREFlow instance.</returns>
        private IFlowRunner GetTunePerformanceFactorySteps(ScanFactoryType scanType, LaunchContext launchContext)
        {
            Logger.Info($"factory construction started for: {scanType.ToString()}");
            StringBuilder sb = new StringBuilder();

            // Same four-step shape as the clean-files chain, with the tune performance scan and
            // fix runners in the third and fourth positions.
            var launchFlowRunner = UnityResolver.Container.Resolve<ILaunchSREFlow>();
            HandlerUtility.ConstructFlowRunner(null, launchFlowRunner, launchContext, sb);

            var prepStepFlowRunner = UnityResolver.Container.Resolve<IPrepStepFlow>();
            HandlerUtility.ConstructFlowRunner(launchFlowRunner, prepStepFlowRunner, launchContext, sb);

            var tuneScanFlowRunner = UnityResolver.Container.Resolve<ITunePerformanceScanFlow>();
            HandlerUtility.ConstructFlowRunner(prepStepFlowRunner, tuneScanFlowRunner, launchContext, sb);

            var tunefixFlowRunner = UnityResolver.Container.Resolve<ITunePerformanceFixFlow>();
            HandlerUtility.ConstructFlowRunner(tuneScanFlowRunner, tunefixFlowRunner, launchContext, sb);

            Logger.Info($"constructing factory done for: {scanType.ToString()}");
            Logger.Info(string.Format("Factory  Step created as:{0}", sb.ToString()));
            return launchFlowRunner;
        }

        /// <summary>
        /// To construct the OptimizeNetworkFactorySteps.
        /// </summary>
        /// <param name="scanType">Used to identify the scantype.</param>
        /// <param name="launchContext">Holds the launch context instance.</param>
        /// <returns>Returns the ILaunchSREFlow instance.</returns>
        private IFlowRunner GetOptimizeNetworkFactorySteps(ScanFactoryType scanType, LaunchContext launchContext)
        {
            Logger.Info($"factory construction started for: {scanType.ToString()}");
            StringBuilder sb = new StringBuilder();

            // Same four-step shape again, with the network scan and fix runners after launch and
            // prep.
            var launchFlowRunner = UnityResolver.Container.Resolve<ILaunchSREFlow>();
            HandlerUtility.ConstructFlowRunner(null, launchFlowRunner, launchContext, sb);

            var prepStepFlowRunner = UnityResolver.Container.Resolve<IPrepStepFlow>();
            HandlerUtility.ConstructFlowRunner(launchFlowRunner, prepStepFlowRunner, launchContext, sb);

            var scanFlowRunner = UnityResolver.Container.Resolve<IOptimizeNetworkScanFlow>();
            HandlerUtility.ConstructFlowRunner(prepStepFlowRunner, scanFlowRunner, launchContext, sb);

            var fixFlowRunner = UnityResolver.Container.Resolve<IOptimizeNetworkFixFlow>();
            HandlerUtility.ConstructFlowRunner(scanFlowRunner, fixFlowRunner, launchContext, sb);

            Logger.Info($"constructing factory done for: {scanType.ToString()}");
            Logger.Info(string.Format("Factory  Step created as:{0}", sb.ToString()));
            return launchFlowRunner;
        }

        /// <summary>
        /// To construct the GetSecurityFactorySteps.
        /// </summary>
        /// <param name="scanType">Used to identify the scantype.</param>
        /// <param name="launchContext">Holds the launch context instance.</param>
        /// <returns>Returns the ILaunchSREFlow instance.</returns>
        private IFlowRunner GetSecurityFactorySteps(ScanFactoryType scanType, LaunchContext launchContext)
        {
            Logger.Info($"factory construction started for: {scanType.ToString()}");
            StringBuilder sb = new StringBuilder();
            // Only three steps here: launch, prep, then the security scan, with no fix runner
            // after it.
            var launchFlowRunner = UnityResolver.Container.Resolve<ILaunchSREFlow>();
            HandlerUtility.ConstructFlowRunner(null, launchFlowRunner, launchContext, sb);

            var prepStepFlowRunner = UnityResolver.Container.Resolve<IPrepStepFlow>();
            HandlerUtility.ConstructFlowRunner(launchFlowRunner, prepStepFlowRunner, launchContext, sb);

            var securityFlowRunner = UnityResolver.Container.Resolve<ISecurityScanFlow>();
            HandlerUtility.ConstructFlowRunner(prepStepFlowRunner, securityFlowRunner, launchContext, sb);

            Logger.Info($"constructing factory done for: {scanType.ToString()}");
            Logger.Info(string.Format("Factory  Step created as:{0}", sb.ToString()));
            return launchFlowRunner;
        }

        /// <summary>
        /// To construct the GetDIYTroubleShootFactory.
        /// </summary>
        /// <param name="scanType">Used to identify the scantype.</param>
        /// <param name="launchContext">Holds the launch context instance.</param>
        /// <returns>Returns the ILaunchSREFlow instance.</returns>
        private IFlowRunner GetDIYTroubleShootFactory(ScanFactoryType scanType, LaunchContext launchContext)
        {
            Logger.Info($"factory construction started for: {scanType.ToString()}");
            StringBuilder sb = new StringBuilder();
            var launchFlowRunner = UnityResolver.Container.Resolve<ILaunchSREFlow>();
            HandlerUtility.ConstructFlowRunner(null, launchFlowRunner, launchContext, sb);

            var prepStepFlowRunner = UnityResolver.Container.Resolve<IPrepStepFlow>();
            HandlerUtility.ConstructFlowRunner(launchFlowRunner, prepStepFlowRunner, launchContext, sb);
			// The troubleshoot runner is the last of three steps and is passed the prep runner as
			// predecessor.
			var diyTroubleShootFlowRunner = UnityResolver.Container.Resolve<IDIYTroubleShootFlow>();
            HandlerUtility.ConstructFlowRunner(prepStepFlowRunner, diyTroubleShootFlowRunner, launchContext, sb);

            Logger.Info($"constructing factory done for: {scanType.ToString()}");
            Logger.Info(string.Format("Factory  Step created as:{0}", sb.ToString()));
            return launchFlowRunner;
        }

        /// <summary>
        /// To construct the GetHardwareTestFactory.
        /// </summary>
        /// <param name="scanType">Used to identify the scantype.</param>
        /// <param name="launchContext">Holds the launch context instance.</param>
        /// <returns>Returns the HardwareTest instance.</returns>
        private IFlowRunner GetHardwareTestFactory(ScanFactoryType scanType, LaunchContext launchContext)
        {
            Logger.Info($"factory construction started for: {scanType.ToString()}");
            StringBuilder sb = new StringBuilder();
            // Starts with the same pipe client and enumeration pair as the enumeration chain but
            // never adds force enumeration, whatever ScanningInfo reports.
            var namePipeClientFlowRunner = UnityResolver.Container.Resolve<INamePipeClientFlowRunner>();
            HandlerUtility.ConstructFlowRunner(null, namePipeClientFlowRunner, launchContext, sb);
            var enumrateFlowRunner = UnityResolver.Container.Resolve<IEnumerationFlowRunner>();
            HandlerUtility.ConstructFlowRunner(namePipeClientFlowRunner, enumrateFlowRunner, launchContext, sb);

            var hwTestFlowRunner = UnityResolver.Container.Resolve<IHardwareTestFlowRunner>();
            // The hardware test runner follows enumeration as the third step.
            HandlerUtility.ConstructFlowRunner(enumrateFlowRunner, hwTestFlowRunner, launchContext, sb);

            // TriggerScanInfo comes from GetScanFactory; when it is null or its flow type is
            // anything but START_BOOT, the chain ends at the hardware test runner after three
            // steps. Example: START_BOOT gives pipe client, enumeration, hardware test, then
            // terminate PcDr.
            if (TriggerScanInfo != null && TriggerScanInfo.DiagnosticFlowType == DiagnosticFlowType.START_BOOT)
            {
                var terminatePcDrFlowRunner = UnityResolver.Container.Resolve<ITerminatePcDrFlowRunner>();
                HandlerUtility.ConstructFlowRunner(hwTestFlowRunner, terminatePcDrFlowRunner, launchContext, sb);
            }

            Logger.Info($"constructing factory done for: {scanType.ToString()}");
            Logger.Info(string.Format("Factory  Step created as:{0}", sb.ToString()));
            // The pipe client runner is returned as head whether or not the terminate step was
            // added.
            return namePipeClientFlowRunner;
        }
        /// <summary>
        /// To construct the GetDriverAndDownloadFactory.
        /// </summary>
        /// <param name="scanType">Used to identify the scantype.</param>
        /// <param name="launchContext">Holds the launch context instance.</param>
        /// <returns>Returns the DriversAndDownload instance.</returns>
        private IFlowRunner GetDriverAndDownloadFactory(ScanFactoryType scanType, LaunchContext launchContext)
        {
            Logger.Info($"factory construction started for: {scanType.ToString()}");
            StringBuilder sb = new StringBuilder();
            // Single-step chain: the runner is passed null as predecessor and is both head and
            // tail, so sb holds only what this one call writes.
            var driversAndDownloadFlowRunner = UnityResolver.Container.Resolve<IDriversAndDownloadFlowRunner>();
            HandlerUtility.ConstructFlowRunner(null, driversAndDownloadFlowRunner, launchContext, sb);

            Logger.Info($"constructing factory done for: {scanType.ToString()}");
            Logger.Info(string.Format("Factory  Step created as:{0}", sb.ToString()));
            return driversAndDownloadFlowRunner;
        }

        /// <summary>
        /// To construct the TDCleanFiles Steps
        /// </summary>
        /// <param name="scanType">Used to identify the scantype.</param>
        /// <param name="launchContext">Holds the launch context instance.</param>
        /// <returns>Returns the ILaunchSREFlow instance.</returns>
        private IFlowRunner GetTDCleanFilesFactorySteps(ScanFactoryType scanType, LaunchContext launchContext)
        {
            Logger.Info($"Steps construction started for: {scanType.ToString()}");
            StringBuilder sb = new StringBuilder();

            // Every step in this builder goes through the injected HandlerUtilityWrapper, so that
            // dependency must be set before this path runs.
            var launchFlowRunner = UnityResolver.Container.Resolve<ILaunchSREFlow>();
            HandlerUtilityWrapper.ConstructFlowRunner(null, launchFlowRunner, launchContext, sb);

            var prepStepFlowRunner = UnityResolver.Container.Resolve<IPrepStepFlow>();
            HandlerUtilityWrapper.ConstructFlowRunner(launchFlowRunner, prepStepFlowRunner, launchContext, sb);

            var cleanFilesScanFlowRunner = UnityResolver.Container.Resolve<ICleanFilesScanFlow>();
            HandlerUtilityWrapper.ConstructFlowRunner(prepStepFlowRunner, cleanFilesScanFlowRunner, launchContext, sb);

            var cleanFilesFixFlowRunner = UnityResolver.Container.Resolve<ICleanFilesFixFlow>();
            HandlerUtilityWrapper.ConstructFlowRunner(cleanFilesScanFlowRunner, cleanFilesFixFlowRunner, launchContext, sb);

            // After the same launch, prep, scan and fix steps as the plain clean-files chain, a
            // terminate step and then the TechDirect response step are appended, six steps in all.
            var terminateFlowRunner = UnityResolver.Container.Resolve<ITerminateSREFlowRunner>();
            HandlerUtilityWrapper.ConstructFlowRunner(cleanFilesFixFlowRunner, terminateFlowRunner, launchContext, sb);

            var techDirectResponseFlowRunner = UnityResolver.Container.Resolve<ITechDirectResponseFlowRunner>();
            // The response runner is the last step in each TechDirect chain built in this class.
            HandlerUtilityWrapper.ConstructFlowRunner(terminateFlowRunner, techDirectResponseFlowRunner, launchContext, sb);

            Logger.Info($"constructing factory done for: {scanType.ToString()}");
            Logger.Info(string.Format("Factory  Step created as:{0}", sb.ToString()));
            return launchFlowRunner;
        }

        /// <summary>
        /// To construct the TDOptimizeNetwork Steps
        /// </summary>
        /// <param name="scanType">Used to identify the scantype.</param>
        /// <param name="launchContext">Holds the launch context instance.</param>
        /// <returns>Returns the ILaunchSREFlow instance.</returns>
        private IFlowRunner GetTDOptimizeNetworkFactorySteps(ScanFactoryType scanType, LaunchContext launchContext)
        {
            Logger.Info($"factory construction started for: {scanType.ToString()}");
            StringBuilder sb = new StringBuilder();

            var launchFlowRunner = UnityResolver.Container.Resolve<ILaunchSREFlow>();
            // Also routed through HandlerUtilityWrapper, like the other TechDirect builders.
            HandlerUtilityWrapper.ConstructFlowRunner(null, launchFlowRunner, launchContext, sb);

            var prepStepFlowRunner = UnityResolver.Container.Resolve<IPrepStepFlow>();
            HandlerUtilityWrapper.ConstructFlowRunner(launchFlowRunner, prepStepFlowRunner, launchContext, sb);

            var scanFlowRunner = UnityResolver.Container.Resolve<IOptimizeNetworkScanFlow>();
            HandlerUtilityWrapper.ConstructFlowRunner(prepStepFlowRunner, scanFlowRunner, launchContext, sb);

            var fixFlowRunner = UnityResolver.Container.Resolve<IOptimizeNetworkFixFlow>();
            HandlerUtilityWrapper.ConstructFlowRunner(scanFlowRunner, fixFlowRunner, launchContext, sb);

            var terminateFlowRunner = UnityResolver.Container.Resolve<ITerminateSREFlowRunner>();
            // Terminate and response follow the network fix step, matching the TechDirect
            // clean-files chain: six steps headed by the launch runner.
            HandlerUtilityWrapper.ConstructFlowRunner(fixFlowRunner, terminateFlowRunner, launchContext, sb);

            var techDirectResponseFlowRunner = UnityResolver.Container.Resolve<ITechDirectResponseFlowRunner>();
            HandlerUtilityWrapper.ConstructFlowRunner(terminateFlowRunner, techDirectResponseFlowRunner, launchContext, sb);

            Logger.Info($"constructing factory done for: {scanType.ToString()}");
            Logger.Info(string.Format("Factory  Step created as:{0}", sb.ToString()));
            return launchFlowRunner;
        }

        /// <summary>
        /// To construct the TDAntiVirusOrSpywareFactorySteps Steps
        /// </summary>
        /// <param name="scanType">Used to identify the scantype.</param>
        /// <param name="launchContext">Holds the launch context instance.</param>
        /// <param name="isSpywareCommand">Whether the spyware scan step is added.</param>
        /// <returns>Returns the anti-virus preconditions instance.</returns>
        private IFlowRunner GetTDAntiVirusOrSpywareFactorySteps(ScanFactoryType scanType, LaunchContext launchContext, bool isSpywareCommand)
        {
            Logger.Info($"factory construction started for: {scanType.ToString()}");
            StringBuilder sb = new StringBuilder();

            // The preconditions runner is resolved first and passed null, so it heads the chain;
            // the launch step comes only after it.
            var scanAntiVirusPreConditionsMetFlowRunner = UnityResolver.Container.Resolve<ITechDirectScanAntiVirusPreConditionsMetFlowRunner>();
            HandlerUtilityWrapper.ConstructFlowRunner(null, scanAntiVirusPreConditionsMetFlowRunner, launchContext, sb);

            var launchSREFlowRunner = UnityResolver.Container.Resolve<ILaunchSREFlow>();
            HandlerUtilityWrapper.ConstructFlowRunner(scanAntiVirusPreConditionsMetFlowRunner, launchSREFlowRunner, launchContext, sb);

            var prepStepFlowRunner = UnityResolver.Container.Resolve<IPrepStepFlow>();
            HandlerUtilityWrapper.ConstructFlowRunner(launchSREFlowRunner, prepStepFlowRunner, launchContext, sb);

            var antivirusCommandScanFlowRunner = UnityResolver.Container.Resolve<ITechDirectAntivirusCommandScanFlow>();
            // The antivirus scan runner follows launch and prep as the fourth step in both
            // variants.
            HandlerUtilityWrapper.ConstructFlowRunner(prepStepFlowRunner, antivirusCommandScanFlowRunner, launchContext, sb);

            // Tracks the current tail so the terminate step is linked to whichever scan runner is
            // last.
            IFlowRunner lastStepFlowRunner = antivirusCommandScanFlowRunner;

            if (isSpywareCommand)
            {
                var spywareCommandScanFlowRunner = UnityResolver.Container.Resolve<ITechDirectSpywareCommandScanFlow>();
                HandlerUtilityWrapper.ConstructFlowRunner(antivirusCommandScanFlowRunner, spywareCommandScanFlowRunner, launchContext, sb);
                // Moves the tail forward; without this, terminate would be passed the antivirus
                // runner as predecessor, the same one the spyware runner was given.
                lastStepFlowRunner = spywareCommandScanFlowRunner;
            }

            var terminateSREFlowRunner = UnityResolver.Container.Resolve<ITerminateSREFlowRunner>();
            // Terminate is linked to the tail, then the response runner follows it as the final
            // step.
            HandlerUtilityWrapper.ConstructFlowRunner(lastStepFlowRunner, terminateSREFlowRunner, launchContext, sb);

            var techDirectResponseFlowRunner = UnityResolver.Container.Resolve<ITechDirectResponseFlowRunner>();
            HandlerUtilityWrapper.ConstructFlowRunner(terminateSREFlowRunner, techDirectResponseFlowRunner, launchContext, sb);

            Logger.Info($"constructing factory done for: {scanType.ToString()}");
            Logger.Info(string.Format("Factory  Step created as:{0}", sb.ToString()));
            // Returns the preconditions runner rather than the launch runner that the other
            // launch-based TechDirect builders return.
            return scanAntiVirusPreConditionsMetFlowRunner;
        }

        /// <summary>
        /// To construct the TDTunePerformanceFactorySteps Steps
        /// </summary>
        /// <param name="scanType">Used to identify the scantype.</param>
        /// <param name="launchContext">Holds the launch context instance.</param>
        /// <returns>Returns the ILaunchSREFlow instance.</returns>
        private IFlowRunner GetTDTunePerformanceFactorySteps(ScanFactoryType scanType, LaunchContext launchContext)
        {
            Logger.Info($"factory construction started for: {scanType.ToString()}");
            StringBuilder sb = new StringBuilder();
            var launchFlowRunner = UnityResolver.Container.Resolve<ILaunchSREFlow>();
            // The launch runner is passed null and becomes the head of a six-step chain.
            HandlerUtilityWrapper.ConstructFlowRunner(null, launchFlowRunner, launchContext, sb);

            var prepStepFlowRunner = UnityResolver.Container.Resolve<IPrepStepFlow>();
            HandlerUtilityWrapper.ConstructFlowRunner(launchFlowRunner, prepStepFlowRunner, launchContext, sb);

            var tuneScanFlowRunner = UnityResolver.Container.Resolve<ITunePerformanceScanFlow>();
            HandlerUtilityWrapper.ConstructFlowRunner(prepStepFlowRunner, tuneScanFlowRunner, launchContext, sb);

            var tunefixFlowRunner = UnityResolver.Container.Resolve<ITunePerformanceFixFlow>();
            HandlerUtilityWrapper.ConstructFlowRunner(tuneScanFlowRunner, tunefixFlowRunner, launchContext, sb);

            var terminateSREFlowRunner = UnityResolver.Container.Resolve<ITerminateSREFlowRunner>();
            // Terminate and response follow the tune fix step, as in the other TechDirect
            // launch-based chains.
            HandlerUtilityWrapper.ConstructFlowRunner(tunefixFlowRunner, terminateSREFlowRunner, launchContext, sb);

            var techDirectResponseFlowRunner = UnityResolver.Container.Resolve<ITechDirectResponseFlowRunner>();
            HandlerUtilityWrapper.ConstructFlowRunner(terminateSREFlowRunner, techDirectResponseFlowRunner, launchContext, sb);

            Logger.Info($"constructing factory done for: {scanType.ToString()}");
            Logger.Info(string.Format("Factory  Step created as:{0}", sb.ToString()));
            return launchFlowRunner;
        }
        /// <summary>
        /// To construct the TDHardwareTestFactorySteps.
        /// </summary>
        /// <param name="scanType">Used to identify the scantype.</param>
        /// <param name="launchContext">Holds the launch context instance.</param>
        /// <returns>Returns the HardwareTest instance.</returns>
        private IFlowRunner GetTDHardwareTestFactorySteps(ScanFactoryType scanType, LaunchContext launchContext)
        {
            Logger.Info($"factory construction started for: {scanType.ToString()}");
            StringBuilder sb = new StringBuilder();
            var namePipeClientFlowRunner = UnityResolver.Container.Resolve<INamePipeClientFlowRunner>();
            // The TechDirect hardware chain starts with the same pipe client and enumeration pair
            // as the plain hardware chain.
            HandlerUtilityWrapper.ConstructFlowRunner(null, namePipeClientFlowRunner, launchContext, sb);
            var enumrateFlowRunner = UnityResolver.Container.Resolve<IEnumerationFlowRunner>();
            HandlerUtilityWrapper.ConstructFlowRunner(namePipeClientFlowRunner, enumrateFlowRunner, launchContext, sb);

            var hwTestFlowRunner = UnityResolver.Container.Resolve<IHardwareTestFlowRunner>();
            HandlerUtilityWrapper.ConstructFlowRunner(enumrateFlowRunner, hwTestFlowRunner, launchContext, sb);
            // Unlike GetHardwareTestFactory, this builder always adds the terminate PcDr step and
            // does not read TriggerScanInfo; the five steps end with the response runner.
            var terminatePcDrFlowRunner = UnityResolver.Container.Resolve<ITerminatePcDrFlowRunner>();
            HandlerUtilityWrapper.ConstructFlowRunner(hwTestFlowRunner, terminatePcDrFlowRunner, launchContext, sb);

            var techDirectResponseFlowRunner = UnityResolver.Container.Resolve<ITechDirectResponseFlowRunner>();
            HandlerUtilityWrapper.ConstructFlowRunner(terminatePcDrFlowRunner, techDirectResponseFlowRunner, launchContext, sb);

            Logger.Info($"constructing factory done for: {scanType.ToString()}");
            Logger.Info(string.Format("Factory  Step created as:{0}", sb.ToString()));
            // The pipe client runner is returned as the head of the chain.
            return namePipeClientFlowRunner;
        }
        /// <summary>
        /// To construct Steps For GetTechDirect Driver ScanFactory
        /// </summary>
        /// <param name="scanType">Used to identify the scantype.</param>
        /// <param name="launchContext">Holds the launch context instance.</param>
        /// <param name="isDriverFixNeeded">Whether the driver fix step is added.</param>
        /// <returns>Returns the driver scan instance.</returns>
        private IFlowRunner GetTechDirectDriverScanFactorySteps(ScanFactoryType scanType, LaunchContext launchContext, bool isDriverFixNeeded)
        {
            Logger.Info("factory construction started for: " + scanType.ToString());
            StringBuilder sb = new StringBuilder();
            // The driver scan runner heads the chain and is returned whether or not the fix step
            // is added.
            var driverScanFlowRunner = UnityResolver.Container.Resolve<ITechDirectDriverScanFlowRunner>();
            // The scan and optional fix steps go through the static HandlerUtility, while the
            // response step below goes through the injected wrapper, so both must be usable on
            // this path.
            HandlerUtility.ConstructFlowRunner(null, driverScanFlowRunner, launchContext, sb);
            // Holds the current tail so the response step is linked to the fix runner when one is
            // built, and to the scan runner otherwise.
            IFlowRunner previousRunner = driverScanFlowRunner;
            if (isDriverFixNeeded)
            {
                var driverFixFlowRunner = UnityResolver.Container.Resolve<ITechDirectDriverFixFlowRunner>();
                HandlerUtility.ConstructFlowRunner(previousRunner, driverFixFlowRunner, launchContext, sb);
                previousRunner = driverFixFlowRunner;
            }
            var techDirectResponseFlowRunner = UnityResolver.Container.Resolve<ITechDirectResponseFlowRunner>();
            // The response step is always appended, so the chain has two steps without the fix and
            // three with it.
            HandlerUtilityWrapper.ConstructFlowRunner(previousRunner, techDirectResponseFlowRunner, launchContext, sb);
            Logger.Info("constructing factory done for: " + scanType.ToString());
            Logger.Info("Factory  Step created as:" + sb.ToString());
            return driverScanFlowRunner;

        }
        #endregion
    }
}
