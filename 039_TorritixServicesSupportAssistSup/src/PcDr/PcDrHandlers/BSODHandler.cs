/*
 * Handles a message that carries BSOD records and either records a diagnostic result for an
 * individual scan or sends a run-diagnostics request with a chosen script. Details reads JobID and
 * a JSON list of BSODs from the message dictionary and takes the newest record by Date. In the
 * individual-scan flow it builds a one-entry DiagLog, merges it into the DiagLog held by
 * DiagnosticsScanManager.ScanningInfo.BaseInfo, writes that log to XML, saves a DiagHistory row,
 * then closes the UI and resumes the scan. In other flows it fills TriggerScanInfo.ScriptList from
 * troubleshooting-step parameters and sends the first entry through RunPcDrScript, and Ack either
 * updates the job id or sends the default script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Unity;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.DiagnosticDataProvider;
using Torritix.Services.SupportAssist.DiagnosticDataProvider.Generated;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.PcDrHandlers
{
    /// <summary>
    /// Keeps no per-message fields of its own; all state it changes lives in the injected
    /// DiagnosticsScanManager (ScanningInfo, TriggerScanInfo) and in the static
    /// ApplicationConstant.BSODFixAction collection, so concurrent calls would share that state.
    /// </summary>
    public class BSODHandler : IRequestHandler, IAckHandler
    {    
       /// <summary>
       /// One logger is shared by every instance of the handler.
       /// </summary>
       private static readonly ILogger Logger = LogManager.GetLogger(typeof (BSODHandler), "");

        /// <summary>
        /// Unity fills these [Dependency] properties after construction, so a handler created
        /// outside the container has null services and every method would throw on first use.
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { set; get; }
        
        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public IDiagnosticDataReader DiagnosticDataReader { get; set; }

        /// <summary>
        /// A non-null Message is treated as carrying job information, while a null Message sends
        /// the default script. Any exception, including a null response or header, is logged and
        /// not rethrown.
        /// </summary>
        public void Ack(BaseModel response)
        {
            try
            {
                if (response.MessageHeader.Message != null)
                {
                    // The whole response is passed on; how the job id is read from it is left to
                    // UpdateCurrentJobId.
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.UpdateCurrentJobId(response);
                }
                else
                {
                    RunPcDrScript(SupportAssistProcessor.GetPcdrScriptMapping());
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing Ack request", ex);
            }
        }
        /// <summary>
        /// Always ends in one of three ways: the individual-scan result is recorded and the scan
        /// resumed, a script request is sent, or the catch block recovers along the same split.
        /// </summary>
        public void Details(BaseModel response)
        {
            try
            {
                Logger.Info($"Message received for  MessageID-{response.MessageHeader.MessageID} and Command-{response.MessageHeader.Command}");
                // The acknowledgement goes out before the payload is parsed, so the sender is
                // acknowledged even when parsing below fails.
                if (response.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(response);
                    Logger.Info("Ack send for Message: " + response.MessageHeader.MessageID + " and Command: " +
                                response.MessageHeader.Command);
                }
                // details is created here and never reassigned, so the null test on it further
                // down always holds; only the BSODs checks decide the branch.
                var details = new BsodDetails();
                if (response.MessageHeader.Message != null)
                {

                    // A missing JobID becomes an empty string; the value is not read again in this
                    // method.
                    details.JobID = response.MessageHeader.Message.ContainsKey(EBSODScan.JobID.ToString()) ? response.MessageHeader.Message[EBSODScan.JobID.ToString()].ToString() : "";

                    if (response.MessageHeader.Message.ContainsKey(EBSODScan.BSODs.ToString()))
                    {
                        // The stored value is turned to text and parsed as JSON; malformed text
                        // throws into the catch, and the literal null gives a null list, which is
                        // handled as no BSODs.
                        details.BSODs =
                           JsonConvert.DeserializeObject<List<BSOD>>(response.MessageHeader.Message[EBSODScan.BSODs.ToString()].ToString());
                    }
                }
                // The default mapping is kept as the fallback script for the paths that do not
                // pick one from the troubleshooting steps.
                var script = SupportAssistProcessor.GetPcdrScriptMapping();


                // Count > 0 is required so that First() below cannot throw on an empty list.
                if (details != null && details.BSODs != null && details.BSODs.Count > 0)
                {

                    // Only the individual-scan flow records a result here; every other flow,
                    // including a null TriggerScanInfo, goes on to run a script.
                    if (DiagnosticsScanManager.TriggerScanInfo != null && DiagnosticsScanManager.TriggerScanInfo.DiagnosticFlowType == DiagnosticFlowType.IndividualScanTask)
                    {

                        DiagLog diagLog = new DiagLog();
                        diagLog.DiagInfo = new DiagInfoType[1];
                        // Newest crash by Date; OrderByDescending is stable, so among equal dates
                        // the earliest in the list wins.
                        BSOD bsod = details.BSODs.OrderByDescending(x => x.Date).First();
                        // A Warning entry is built only when troubleshooting steps exist; a BSOD
                        // without steps is reported as Passed in the else branch.
                        if (bsod != null && bsod.TroubleshootingSteps != null)
                        {
                          diagLog.DiagInfo[0] = new DiagInfoType();
                          diagLog.DiagInfo[0].SoftwareDiagnostic= new SoftwareDiagnosticType[1];
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0] = new SoftwareDiagnosticType();
                          // The same category GUID and name are written in all three result builds
                          // in this method, so merged entries for this check share one identity.
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].GUID = "PCDoctor.AddOns.Dsc.Categories.SoftwareDiagnostic.BSODTroubleshooting";
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].TestResult = new TestResultType ();
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].TestResult.Value = "Warning";
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].TestResult.EnglishResult = "Warning";
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].name = "BSODTroubleshooting";
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues = new IssueType[1];
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0] = new IssueType();
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].Name = bsod.Key;
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].Description = bsod.Message;
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].Status = StatusForFixActionType.Failed;
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData = new IssueDataType();
                          // Slots 0 to 7 are fixed and each bug-check parameter gets one extra
                          // slot; for example, 4 parameters give 12 entries, with indices 8 to 11
                          // holding parameter1 to parameter4. A null BugCheckParams throws here.
                          var parameterCount = 8 + bsod.BugCheckParams.Count();
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters = new ParameterDefinitionType[parameterCount];
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[0] = new ParameterDefinitionType();
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[0].Name = "Triggered";
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[0].Value = "False";
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[1] = new ParameterDefinitionType();
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[1].Name = "bugcheckcode";
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[1].Value = bsod.BugCheckCode;
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[2] = new ParameterDefinitionType();
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[2].Name = "device";
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[2].Value = bsod.Device;
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[3] = new ParameterDefinitionType();
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[3].Name = "probablecausedriver";
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[3].Value = bsod.Driver;
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[4] = new ParameterDefinitionType();
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[4].Name = "currentdrivercompanyname";
                          // The company name is set to a single space, not left null or empty.
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[4].Value = " ";
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[5] = new ParameterDefinitionType();
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[5].Name = "parameters";
                            // Joins the parameters into slot 5 with ", ": ["0x1","0x2","0x3"]
                            // gives "0x1, 0x2, 0x3". The first value is copied without a separator
                            // because Value starts null, and any value reached while the text is
                            // still empty is also copied without one, so ["", "0x2"] gives "0x2".
                            for (int i = 0; i < bsod.BugCheckParams.Count(); i++)
                            {
                                     if (string.IsNullOrEmpty(diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[5].Value))
                                    {
                                        diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[5].Value = bsod.BugCheckParams[i];
                                    }
                                    else
                                    {
                                        diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[5].Value = diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[5].Value + ", " + bsod.BugCheckParams[i];
                                    }
                            }
                            // Slots 6 and 7 are filled after the loop but still sit inside the
                            // fixed range, so the per-parameter slots that follow start at index
                            // 8.
                            diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[6] = new ParameterDefinitionType();
                            diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[6].Name = "reportid";
                            diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[6].Value = bsod.ReportID;
                            diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[7] = new ParameterDefinitionType();
                            diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[7].Name = "driverversion";
                            diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[7].Value = bsod.CurrentDriverVersion;


                          // Each parameter is also stored on its own, numbered from 1, in the
                          // slots that follow the eight fixed ones.
                          for (int i = 0; i < bsod.BugCheckParams.Count(); i++){
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[i + 8] = new ParameterDefinitionType();
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[i + 8].Name = "parameter" + (i + 1);
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].Issues[0].IssueData.Parameters[i + 8].Value = bsod.BugCheckParams[i];
                          }
                          // Keeps steps whose lowercased TaskType equals the NoDeviceTask mapping
                          // and that have at least one parameter; the comparison is ordinal, so
                          // the mapping value has to match the lowercased text exactly. A step
                          // with a null TaskType throws.
                          var steps = bsod.TroubleshootingSteps.Where(x => x.TaskType.ToLower().Equals(SupportAssistProcessor.GetPcdrScriptMapping(DiagnosticFlowType.NoDeviceTask)) && x.Parameters != null && x.Parameters.Count > 0).ToList();

                          // ToList never returns null, so this block always runs; with no matching
                          // steps it leaves an empty FixActions array.
                          if (steps != null)
                          {
                            diagLog.DiagInfo[0].SoftwareDiagnostic[0].FixActions = new FixActionType[steps.Count()];
                          for (int i = 0; i < steps.Count(); i++)
                          {
                            diagLog.DiagInfo[0].SoftwareDiagnostic[0].FixActions[i] = new FixActionType();
                            // The step's TaskType is used directly as the fix action GUID, and
                            // IssueNames ties the action to the issue created above through
                            // bsod.Key.
                            diagLog.DiagInfo[0].SoftwareDiagnostic[0].FixActions[i].GUID = steps[i].TaskType;
                            diagLog.DiagInfo[0].SoftwareDiagnostic[0].FixActions[i].Description = steps[i].TipMessage;
                            diagLog.DiagInfo[0].SoftwareDiagnostic[0].FixActions[i].IssueNames = bsod.Key;
                            diagLog.DiagInfo[0].SoftwareDiagnostic[0].FixActions[i].Status = StatusForFixActionType.Failed;
                              foreach (var param in steps[i].Parameters)
                              {
                           // Every parameter of every kept step is appended to the shared static
                           // BSODFixAction collection; this method only adds to it, so repeated
                           // BSOD messages accumulate entries there.
                           ApplicationConstant.BSODFixAction.Add(param);
                              } 
                          }
                           }
                        }
                        else
                        {
                          // No troubleshooting steps: a Passed entry with no issues or fix actions
                          // is recorded even though a BSOD was found.
                          diagLog.DiagInfo[0] = new DiagInfoType();
                          diagLog.DiagInfo[0].SoftwareDiagnostic= new SoftwareDiagnosticType[1];
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0] = new SoftwareDiagnosticType();
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].GUID = "PCDoctor.AddOns.Dsc.Categories.SoftwareDiagnostic.BSODTroubleshooting";
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].TestResult = new TestResultType ();
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].TestResult.Value = "Passed";
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].TestResult.EnglishResult = "Pass";
                          diagLog.DiagInfo[0].SoftwareDiagnostic[0].name = "BSODTroubleshooting";
                        }


                        // Earlier results in the run are kept: the existing DiagInfo array is
                        // copied to a list, the new entry appended and the array replaced. An
                        // existing DiagLog whose DiagInfo is null would throw here.
                        if (DiagnosticsScanManager.ScanningInfo.BaseInfo.DiagLog != null)
                        {
                            var diagInfos = DiagnosticsScanManager.ScanningInfo.BaseInfo.DiagLog.DiagInfo.ToList();
                            diagInfos.AddRange(diagLog.DiagInfo.ToList());
                            DiagnosticsScanManager.ScanningInfo.BaseInfo.DiagLog.DiagInfo = diagInfos.ToArray();
                        }
                        else
                        {
                            DiagnosticsScanManager.ScanningInfo.BaseInfo.DiagLog = diagLog;
                        }

                        // Every individual scan writes to the same file name, so the file is
                        // rewritten each time with the whole merged log.
                        String path = DataAccess.GetAppSettingValue(EAppSetting.SOSResultsDirectory) + "\\reports\\MultipleIndividualScanResult.xml";
                        // Writes the cumulative DiagLog held by the scan manager, not just the
                        // entry built in this call.
                        DiagnosticDataReader.WriteDiagnostic(path, DiagnosticsScanManager.ScanningInfo.BaseInfo.DiagLog);

                        // The history row describes only this call's entry, read from index 0 of
                        // the local diagLog.
                        var diagHistory = new DiagHistory();
                        diagHistory.ScriptResult = diagLog.DiagInfo[0].SoftwareDiagnostic[0].TestResult.EnglishResult;
                        diagHistory.ScriptResultKey = diagLog.DiagInfo[0].SoftwareDiagnostic[0].TestResult.Value;
                        diagHistory.ScriptFullResultsLocation = path;
                        // No script ran in this flow, so the duration is recorded as "0".
                        diagHistory.ScriptDuration = "0";
                    

                        // TriggerScanInfo was already checked as non-null to enter this branch, so
                        // the fallback value is not reached here.
                        diagHistory.SourceType =DiagnosticsScanManager.TriggerScanInfo != null
                            ? DiagnosticsScanManager.TriggerScanInfo.DiagnosticFlowType.ToString()
                            : DiagnosticFlowType.IndividualScanTask.ToString();
                        diagHistory.LaunchContext = LaunchContext.QuickTest.ToString();
                        diagHistory.IndividualScanType = "BSOD";
                        DataAccess.SaveDiagHistoryDetails(diagHistory);
                        // The result path is handed on before the UI is closed and the scan is
                        // resumed; this same order of steps recurs in the no-BSOD branch.
                        HandlerUtility.ConstructESupportResponse(path, 0);
                        HandlerUtility.CloseUI(DiagnosticsScanManager.TriggerScanInfo.DiagnosticFlowType.ToString());
                        DiagnosticsScanManager.ResumeScan();


                    }
                    else
                    {
                        // Non-individual flow with BSODs: the same newest-by-Date choice as above.
                        BSOD bsod = details.BSODs.OrderByDescending(x => x.Date).First();
                        if (bsod != null && bsod.TroubleshootingSteps != null)
                        {
                            // result is a lazy query, never null, so the null test always passes;
                            // the filter runs while it is enumerated, and each kept step
                            // contributes its whole Parameters list.
                            var result = from x in bsod.TroubleshootingSteps.Where(x => x.TaskType.ToLower().Equals(SupportAssistProcessor.GetPcdrScriptMapping(DiagnosticFlowType.NoDeviceTask)) && x.Parameters != null && x.Parameters.Count > 0)
                                         select x.Parameters;
                            if (result != null)
                                foreach(var paraList in result)
                                {
                                  foreach(String para in paraList)
                                { 
                                    // Parameters are appended to the existing ScriptList rather
                                    // than replacing it; a null TriggerScanInfo or ScriptList
                                    // throws into the catch.
                                    DiagnosticsScanManager.TriggerScanInfo.ScriptList.Add(para);
                                }
                            }
                            // The first entry in the list is run, so earlier items take
                            // precedence: with ["a"] already present and a step adding "b", script
                            // becomes "a". When the list is still empty, the default mapping from
                            // above is kept.
                            if(DiagnosticsScanManager.TriggerScanInfo.ScriptList.Any())
                            {
                            	script = DiagnosticsScanManager.TriggerScanInfo.ScriptList.FirstOrDefault();
                            }
                        }
                        else
                        {
                            // No troubleshooting steps: the list is replaced with just the default
                            // mapping, which then becomes the script to run.
                            DiagnosticsScanManager.TriggerScanInfo.ScriptList = new List<string> { SupportAssistProcessor.GetPcdrScriptMapping()};
							script = DiagnosticsScanManager.TriggerScanInfo.ScriptList.FirstOrDefault();
                        }
                        Logger.Info(string.Format("Running script is {0}", script));
                        RunPcDrScript(script);
                    }
                }
                else
                    
                {
                   // No BSODs were reported: an individual scan records a Passed result, while
                   // every other flow runs the default script.
                   if (DiagnosticsScanManager.TriggerScanInfo != null && DiagnosticsScanManager.TriggerScanInfo.DiagnosticFlowType == DiagnosticFlowType.IndividualScanTask)
                    {

                        // Same Passed entry as the no-steps build above, followed by the same
                        // merge, write, history and resume steps.
                        DiagLog diagLog = new DiagLog();
                        diagLog.DiagInfo = new DiagInfoType[1];
                        diagLog.DiagInfo[0] = new DiagInfoType();
                        diagLog.DiagInfo[0].SoftwareDiagnostic= new SoftwareDiagnosticType[1];
                        diagLog.DiagInfo[0].SoftwareDiagnostic[0] = new SoftwareDiagnosticType();
                        diagLog.DiagInfo[0].SoftwareDiagnostic[0].GUID = "PCDoctor.AddOns.Dsc.Categories.SoftwareDiagnostic.BSODTroubleshooting";
                        diagLog.DiagInfo[0].SoftwareDiagnostic[0].TestResult = new TestResultType ();
                        diagLog.DiagInfo[0].SoftwareDiagnostic[0].TestResult.Value = "Passed";
                        diagLog.DiagInfo[0].SoftwareDiagnostic[0].TestResult.EnglishResult = "Pass";
                        diagLog.DiagInfo[0].SoftwareDiagnostic[0].name = "BSODTroubleshooting";

                        if (DiagnosticsScanManager.ScanningInfo.BaseInfo.DiagLog != null)
                        {
                            var diagInfos = DiagnosticsScanManager.ScanningInfo.BaseInfo.DiagLog.DiagInfo.ToList();
                            diagInfos.AddRange(diagLog.DiagInfo.ToList());
                            DiagnosticsScanManager.ScanningInfo.BaseInfo.DiagLog.DiagInfo = diagInfos.ToArray();
                        }
                        else
                        {
                            DiagnosticsScanManager.ScanningInfo.BaseInfo.DiagLog = diagLog;
                        }

                        String path = DataAccess.GetAppSettingValue(EAppSetting.SOSResultsDirectory) + "\\reports\\MultipleIndividualScanResult.xml";
                        DiagnosticDataReader.WriteDiagnostic(path, DiagnosticsScanManager.ScanningInfo.BaseInfo.DiagLog);

                        var diagHistory = new DiagHistory();
                        diagHistory.ScriptResult = diagLog.DiagInfo[0].SoftwareDiagnostic[0].TestResult.EnglishResult;
                        diagHistory.ScriptResultKey = diagLog.DiagInfo[0].SoftwareDiagnostic[0].TestResult.Value;
                        diagHistory.ScriptFullResultsLocation = path;
                        diagHistory.ScriptDuration = "0";
                    

                        diagHistory.SourceType =DiagnosticsScanManager.TriggerScanInfo != null
                            ? DiagnosticsScanManager.TriggerScanInfo.DiagnosticFlowType.ToString()
                            : DiagnosticFlowType.IndividualScanTask.ToString();
                        diagHistory.LaunchContext = LaunchContext.QuickTest.ToString();
                        diagHistory.IndividualScanType = "BSOD";
                        DataAccess.SaveDiagHistoryDetails(diagHistory);
                        HandlerUtility.ConstructESupportResponse(path, 0);
                        HandlerUtility.CloseUI(DiagnosticsScanManager.TriggerScanInfo.DiagnosticFlowType.ToString());
                        DiagnosticsScanManager.ResumeScan();
                    }
                    else
					{
                        // Any scripts already queued are discarded; the list now holds only the
                        // default mapping.
                        DiagnosticsScanManager.TriggerScanInfo.ScriptList = new List<string> { SupportAssistProcessor.GetPcdrScriptMapping()};
                        script = DiagnosticsScanManager.TriggerScanInfo.ScriptList.FirstOrDefault();
                        Logger.Info(string.Format("Running script is {0}", script));
                        RunPcDrScript(script);


                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a null TriggerScanInfo in the script paths, ends here;
                // the exception is logged and the flow continues: an individual scan closes and
                // resumes, otherwise the default script runs.
                Logger.Error("Some error occurred while getting bsod details from pcdr.", ex);
                // Recovery runs in its own try, so a failure while closing, resuming or sending
                // the script is only logged and never leaves the method.
                try
                {
                    if (DiagnosticsScanManager.TriggerScanInfo != null && DiagnosticsScanManager.TriggerScanInfo.DiagnosticFlowType == DiagnosticFlowType.IndividualScanTask)
                    {
                        HandlerUtility.CloseUI(DiagnosticsScanManager.TriggerScanInfo.DiagnosticFlowType.ToString());
                        DiagnosticsScanManager.ResumeScan();
                    }
                    else
                    {
                        RunPcDrScript(SupportAssistProcessor.GetPcdrScriptMapping());
                    }
                }
                catch (Exception innerEx)
                {
                    Logger.Error("Exception occurred while continuing the bsod flow", innerEx);
                }

            }
        }

        /// <summary>
        /// Builds a fresh run-diagnostics request and adds the parent process id, the parent window
        /// handle and the script name before sending it. Both ids are read from the shared
        /// BaseInfo, so it needs ScanningInfo to be set up first.
        /// </summary>
        private void RunPcDrScript(string script)
        {
            BaseModel response = GetHardwareTestMessage();
            // Dictionary.Add throws on a repeated key; the message dictionary is new on each call,
            // so these three keys cannot collide.
            response.MessageHeader.Message.Add(ERunDiags.ParentPID.ToString(), DiagnosticsScanManager.ScanningInfo.BaseInfo.PID);
            response.MessageHeader.Message.Add(ERunDiags.ParentWindowHandle.ToString(), DiagnosticsScanManager.ScanningInfo.BaseInfo.ParentWindowHandle);
            response.MessageHeader.Message.Add(ERunDiags.Script.ToString(), script);
            WorkflowEngineManager.SendResponse(response);
        }
        /// <summary>
        /// Builds a request addressed to the PCDrHandler target with AckRequired set; the message
        /// id and command come from CommandTable, and the Message dictionary starts empty on each
        /// call so callers can add keys to it.
        /// </summary>
        private BaseModel GetHardwareTestMessage()
        {
            return new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.UI,
                    Target = ClientSource.PCDrHandler,
                    Version = "1.0.0.0",
                    MessageType = MessageType.Request,
                    AckRequired = true
                },

                MessageHeader = new MessageHeader
                {
                    MessageID = CommandTable.PcDrHardwareTestRunDiags.MessageID,
                    Command = CommandTable.PcDrHardwareTestRunDiags.Command,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };
        }
    }
}
