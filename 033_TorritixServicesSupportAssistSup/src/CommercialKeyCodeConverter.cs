/*
 * Commercial key-code converter: it clears the assembly name before handing field setup to the
 * base converter, and names AccessProviderCommercial.xml as its file through the GetFileName
 * override.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// CommercialKeyCodeConverter
    /// </summary>
    public class CommercialKeyCodeConverter:KeyCodeConverterBase
    {

        #region Static

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CommercialKeyCodeConverter), "");

        #endregion

        #region Methods
        
        /// <summary>
        /// SetFieldValue
        /// </summary>
        public override void SetFieldValue(string assemblyFullName = "")
        {
            // The assembly name is emptied first, while the assemblyFullName argument still goes
            // to the base unchanged.
            SetAssemblyName("");
            base.SetFieldValue(assemblyFullName);
        }

        internal override string GetFileName()
        {
            return "AccessProviderCommercial.xml";
        }
        #endregion

    }
}
