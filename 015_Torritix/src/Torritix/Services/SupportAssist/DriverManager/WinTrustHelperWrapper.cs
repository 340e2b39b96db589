/*
 * Exposes the WinTrust enums from eSupport.Common.Client.Core as lists of member names, plus thin
 * entry points that construct, dispose or call its WinTrust helper types. Each enum method builds
 * a new list on every call from Enum.GetNames, so callers may change the result freely. The Invoke
 * methods keep no state between calls.
 */
using System;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.DriverManager
{
    public class WinTrustHelperWrapper
    {
        public List<string> WinTrustDataUIChoice()
        {
            List<string> uiChoice = new List<string>();
            foreach (string value in Enum.GetNames(typeof(eSupport.Common.Client.Core.WinTrustDataUIChoice)))
            {
                uiChoice.Add(value.ToString());
            }
            return uiChoice;
        }
        public List<string> WinTrustDataRevocationChecks()
        {
            List<string> revocationChecks = new List<string>();
            foreach (string value in Enum.GetNames(typeof(eSupport.Common.Client.Core.WinTrustDataRevocationChecks)))
            {
                revocationChecks.Add(value.ToString());
            }
            return revocationChecks;

        }
        public List<string> WinTrustDataChoice()
        {
            List<string> dataChoices = new List<string>();
            foreach (string value in Enum.GetNames(typeof(eSupport.Common.Client.Core.WinTrustDataChoice)))
            {
                dataChoices.Add(value.ToString());
            }
            return dataChoices;
        }
        public List<string> WinTrustDataStateAction()
        {
            List<string> stateActons = new List<string>();
            foreach (string value in Enum.GetNames(typeof(eSupport.Common.Client.Core.WinTrustDataStateAction)))
            {
                stateActons.Add(value.ToString());
            }
            return stateActons;
        }
        public List<string> WinTrustDataProvFlags()
        {
            List<string> provFlags = new List<string>();
            // Each single-bit member appears once by name; combined values are not listed because
            // only declared names are returned.
            foreach (string value in Enum.GetNames(typeof(eSupport.Common.Client.Core.WinTrustDataProvFlags)))
            {
                provFlags.Add(value.ToString());
            }
            return provFlags;
        }
        public List<string> WinTrustDataUIContext()
        {
            List<string> uiContext = new List<string>();

            foreach (string value in Enum.GetNames(typeof(eSupport.Common.Client.Core.WinTrustDataUIContext)))
            {
                uiContext.Add(value.ToString());
            }
            return uiContext;

        }
        public List<string> WinVerifyTrustResult()
        {
            List<string> verifyTrustResults = new List<string>() ;
            // Names follow unsigned value order, not declaration order, so SignatureOrFileCorrupt
            // (0x80096010) comes right after Success, and SubjectCertExpired (0x800b0101) comes
            // after FileNotSigned (0x800b0100).
            foreach (string value in Enum.GetNames(typeof(eSupport.Common.Client.Core.WinVerifyTrustResult)))
            {
                verifyTrustResults.Add(value.ToString());
            }
            return verifyTrustResults;
        }
        /// <summary>
        /// Creates a WinTrustFileInfo for filePath and releases it at once, calling Dispose(true)
        /// when disposing is true and the parameterless Dispose otherwise; the return value is
        /// always the disposing argument, not a signature check result.
        /// </summary>
        public bool InvokeWinTrustFileInfo(bool disposing, string filePath)
        {
            eSupport.Common.Client.Core.WinTrustFileInfo winTrust = new eSupport.Common.Client.Core.WinTrustFileInfo(filePath);
            if(disposing)
            {
                winTrust.Dispose(disposing);
                return disposing;
            }
            else
            {
                winTrust.Dispose();
                return disposing;
            }
        }

        /// <summary>
        /// Follows the same pattern one level up: the file info is wrapped in a WinTrustData, only
        /// that wrapper is disposed, and the disposing argument is returned.
        /// </summary>
        public bool InvokeWinTrustData(bool disposing, string fileLocation)
        {
            eSupport.Common.Client.Core.WinTrustFileInfo winTrust = new eSupport.Common.Client.Core.WinTrustFileInfo(fileLocation);
            eSupport.Common.Client.Core.WinTrustData winTrustData = new eSupport.Common.Client.Core.WinTrustData(winTrust);
            if (disposing)
            {
                winTrustData.Dispose(disposing);
                return disposing;
            }
            else
            {
                winTrustData.Dispose();
                return disposing;
            }
        }
        /// <summary>
        /// Passes the path straight to WinTrustHelper.VerifyEmbeddedSignature and returns its
        /// result unchanged.
        /// </summary>
        public bool InvokeWinTrustHelper(string fileLocation)
        {
            return eSupport.Common.Client.Core.WinTrustHelper.VerifyEmbeddedSignature(fileLocation);
        }
    }
}
