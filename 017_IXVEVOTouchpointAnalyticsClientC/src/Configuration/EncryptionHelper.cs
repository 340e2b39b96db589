/*
 * Encrypts JSON text to a single file and reads it back decrypted, using CryptoUtils for both
 * directions. Save records whether valid JSON was received and whether it reached disk. Read
 * returns the plain text, or an empty string on any failure. In test mode with AlreadyDecrypted
 * set, Read returns the file content without decrypting it.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Security;
using IXVEVO.TouchpointAnalyticsClient.Commons.Test;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using log4net;
using System;
using System.IO;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration
{
    public class EncryptionHelper
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(EncryptionHelper));
        /// <summary>
        /// Fixed at construction; Save writes to this path and Read reads from it.
        /// </summary>
        private readonly string _fileToProcess;

        public bool JsonSaved { get; private set; }
        public bool HasVaildJson { get; private set; }

        public string ValidJsonData { get; private set; }

        public EncryptionHelper(string fullName)
        {
            _fileToProcess = fullName;
        }

        internal bool Save(string validatedJson)
        {
            try
            {
                // Null or empty input returns false without touching the file or any of the flags.
                if (string.IsNullOrEmpty(validatedJson))
                {
                    LOG.Debug("Nothing to be saved. Save to bail the execution.");
                    return false;
                }
                LOG.Debug("Configuration file was successfully encrypted");
                var encryptedString = CryptoUtils.EncryptString(validatedJson);
                // These are set before the write. If WriteAllText throws an IOException,
                // HasVaildJson and ValidJsonData stay set while JsonSaved remains false.
                HasVaildJson = true;
                ValidJsonData = validatedJson;
                LOG.Debug("Configuration file was successfully saved to disk");
                File.WriteAllText(_fileToProcess, encryptedString);
                JsonSaved = true;
                return true;
            }
            catch (IOException io)
            {
                LOG.Error($"Unable to save encrypt. Reason: {io.Message}");
                return false;
            }
            catch (Exception ex)
            {
                LOG.Error($"Unable to encrypt the received json object. Local file won't be saved. Reason: {ex.Message}");
            }
            return false;
        }

        internal string Read()
        {
            try
            {
                var content = FileSystemUtils.ReadLineWithPermission(_fileToProcess);

                // Test mode with AlreadyDecrypted set returns the file content as stored.
                if (TestingProperties.Instance.TestMode &&
                    TestingProperties.Instance.AlreadyDecrypted)
                {
                    return content;
                }
                return CryptoUtils.DecryptString(content);
            }
            catch (Exception)
            {
                // Any read or decrypt failure yields an empty string, so callers cannot tell a
                // missing file from unreadable content.
                return string.Empty;
            }
        }

    }
}
