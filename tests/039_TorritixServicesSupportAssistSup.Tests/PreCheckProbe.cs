/*
 * Gives the pre-check handler a migration tool answer in which every check passes except network
 * and battery. Then it reads what reaches the UI over three rounds. The first round takes what the
 * answer itself sent. Each later round first calls SendUnProcessedMessageToUi on the pre-check
 * API, as the UI does after showing an error. Every message is described with its header status
 * and its Category, or "-" when it has none.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    public sealed partial class HandlerProbe
    {
        /// <summary>
        /// The migration tool's pre-check answer with the network and battery checks failed: the
        /// errors the UI is shown, one at a time, each time the pending ones are sent.
        /// </summary>
        public string[] PreCheckErrors()
        {
            PreCheckHandler handler = container.Resolve<PreCheckHandler>();
            // The API interface resolves to the same single instance as the class, if one class
            // implements both, because RegisterOwnClasses maps interfaces onto class
            // registrations.
            IPreCheckHandlerApi api = container.Resolve<IPreCheckHandlerApi>();
            // The drain clears older messages before the answer is sent.
            engine.Take();
            var result = new PreCheckResultCDM
            {
                OS = new PreCheckStatusCDM { Success = true },
                Locale = new PreCheckStatusCDM { Success = true },
                Firewall = new PreCheckStatusCDM { Success = true },
                Network = new NetworkPreCheckCDM { Success = false, FailureCode = "101" },
                Battery = new PreCheckStatusCDM { Success = false, FailureCode = "1" },
                Applications = new ApplicationsPreCheckCDM { Success = true, ApplicationsList = new List<string>() },
                LoggedInUserInfo = new LoggedUserInfoResult { ProfileName = @"OLDPC\ada", AccountPicture = "ada.png" },
            };
            // The result travels as a JSON string under PreCheckResultCDM, beside the job id, the
            // component name and two flags.
            handler.MigrationResponse(Request(ClientSource.CDM, "PreCheck", "MigrationResponse", new Dictionary<string, object>
            {
                { "PreCheckResultCDM", JsonConvert.SerializeObject(result) },
                { "JobID", "job-1" },
                { "Component", "PreCheck" },
                { "NewPC", false },
                { "PreCheckSuccess", false },
            }, false));
            var read = new List<string>();
            // The UI asks again after each error it showed.
            for (int shown = 0; shown < 3; shown++)
            {
                if (shown > 0)
                {
                    // This call is skipped in the first round, which reads only what
                    // MigrationResponse sent.
                    api.SendUnProcessedMessageToUi();
                }
                foreach (KeyValuePair<string, BaseModel> message in engine.Take())
                {
                    IDictionary<string, object> body = message.Value.MessageHeader.Message;
                    read.Add(RecordingEngine.Describe(message) + " " + message.Value.MessageHeader.Status + " " + (body.ContainsKey("Category") ? body["Category"] : "-"));
                }
            }
            return read.ToArray();
        }
    }
}
