/*
 * Reads access key codes from an embedded XML resource and appends them to the key mapping.
 * SetFieldValue clears the assembly name before the base logic runs. The base class then calls
 * AppendKeys, which deserializes the resource for the stored assembly name and adds each entry to
 * the mapper it was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DomainModel.Serializer;
using Torritix.Services.SupportAssist.Logger;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    public class PromanageKeyCodeConverter : KeyCodeConverterBase
    {
        private static readonly ILogger Logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Adds key value mapper information to corresponding xml node in key code mapping xml file
        /// </summary>
        public override void SetFieldValue(string assemblyFullName = "")
        {
            //To Avoid Appending ProMange Keys in SupportAssist.
            SetAssemblyName(string.Empty);
            // Runs after the assembly name has been cleared, so the key lookup sees an empty name
            // unless it is set again.
            base.SetFieldValue(assemblyFullName);
        }

        internal override void AppendKeys(KeyValueMapperInfo keyValueMapperInfo)
        {
            AppendProMangeKeys(keyValueMapperInfo);
        }

        internal override string GetFileName()
        {
            // The resource file name passed to the base when the embedded XML is read.
            return "AccessProviderProManage.xml";
        }

        private void AppendProMangeKeys(KeyValueMapperInfo serverKeysInfo)
        {
            // A null mapper is left alone; a mapper with a null list gets an empty list so entries
            // can be added.
            if (serverKeysInfo == null)
            {
                return;
            }

            if (serverKeysInfo.KeyValue == null)
            {
                serverKeysInfo.KeyValue = new List<PropInfo>();
            }

            // Uses the assembly name held by the base; an empty name yields an empty mapper and
            // nothing is appended.
            KeyValueMapperInfo proManageKeyCodes = GetProMangeKeys(assemblyName);

            if (proManageKeyCodes?.KeyValue == null || proManageKeyCodes.KeyValue.Count <= 0)
            {
                return;
            }

            foreach (PropInfo property in proManageKeyCodes.KeyValue)
            {
                // Entries are added as they are, with no check for keys already present.
                serverKeysInfo.KeyValue.Add(property);
            }
        }


        private KeyValueMapperInfo GetProMangeKeys(string assemblyFullName)
        {
            KeyValueMapperInfo keyValueInfo = new KeyValueMapperInfo();

            try
            {
                // Returns the fresh empty mapper when there is no assembly name or no file name.
                // If deserialization throws, that same empty mapper is returned after logging.
                if (string.IsNullOrEmpty(assemblyFullName) || string.IsNullOrEmpty(GetFileName()))
                {
                    return keyValueInfo;
                }

                Logger.Debug("Fetching ProManage access code started.");
                keyValueInfo = SerializeDeserializeUtility<KeyValueMapperInfo>.DeSerialize(GetResourceXmlFile(assemblyFullName));

                Logger.Debug("Fetching ProManage access code done successfully.");
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error occured while fetching ProManage access code. {0}", ex.Message));
            }

            return keyValueInfo;
        }
    }
}
