/*
 * Decides whether the arguments handed to this process may be parsed as a JWT, by checking the
 * process that launched it. AllowedToParseToken first needs a non-empty argument table. It then
 * finds the parent process and its executable path, and verifies that file's signature against an
 * embedded key string, falling back to the external-app check. Last, it matches the parent's
 * lower-cased name against the JwtArgParserInfo settings: the single Techpulse process name when
 * the installer's deployers include "tpm", otherwise the whitelist. A failing step or an exception
 * yields false.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums;
using IXVEVO.TouchpointAnalyticsClient.Commons.Security;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    public sealed class ArgumentSenderHelper
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ArgumentSenderHelper));

        /// <summary>
        /// Argument table keyed by input type; the constructor swaps a null table for an empty one,
        /// so it is not null after construction.
        /// </summary>
        private readonly ConcurrentDictionary<InputAgrsTypeEnum, string> _argskeyValuePair;

        /// <summary>
        /// Its Value is read only at the final name checks, after the parent process has passed the
        /// signature checks.
        /// </summary>
        private readonly LazyFunc<JwtArgParserInfo> _jwtArgParserInfo;

        public ArgumentSenderHelper(LazyFunc<JwtArgParserInfo> jwtArgParserInfo, ConcurrentDictionary<InputAgrsTypeEnum, string> argsKeyValuePair)
        {
            _argskeyValuePair = argsKeyValuePair ?? new ConcurrentDictionary<InputAgrsTypeEnum, string>();
            _jwtArgParserInfo = jwtArgParserInfo;
        }

        public bool AllowedToParseToken()
        {
            try
            {
                if (_argskeyValuePair == null || _argskeyValuePair.Count() == 0)
                {
                    LOG.Info("No argument passed.");
                    return false;
                }

                Process _process = ProcessUtils.GetParentProcess();
                if (_process == null)
                {
                    LOG.Debug("Parent process can't be Null/Empty.");
                    return false;
                }

                // A null path becomes empty, so the one whitespace check below rejects both cases.
                string _parentProcessExePath = ProcessUtils.GetExecutablePath(_process) ?? string.Empty;
                LOG.Debug(string.Format("Parent Process Name :: [{0}], ID :: [{1}], Path :: [{2}].",
                    _process.ProcessName, _process.Id, _parentProcessExePath));

                if (string.IsNullOrWhiteSpace(_parentProcessExePath))
                {
                    LOG.Debug(string.Format("Process exe path is empty/null, for process Name [{0}], Id [{1}]", _process.ProcessName, _process.Id));
                    return false;
                }

                FileInfo _exeFile = new FileInfo(_parentProcessExePath);
                // The second argument is a fixed embedded string given to the signature check; if
                // that check fails, VerifyExternalApp is tried before the process is rejected.
                bool _isVerified = SecurityUtils.VerifyFileSignature(_exeFile, "ltIeoabx6sZpCYtMVqVijvLX1V5z13IUSHfe0f+k9Ugu4Oe831hjLbAgZytxD/QcC6VXJRphRf8TaXgeKUMHKQ==");
                if (!_isVerified)
                {
                    LOG.Debug("Checking Signature of [" + _exeFile?.FullName + "] from VerifyExternalApp");
                    _isVerified = SecurityUtils.VerifyExternalApp(_exeFile);
                }
                if (!_isVerified)
                {
                    LOG.Debug("Unable to verify Process [" + _process.ProcessName + "] exe at path [" + _exeFile?.FullName + "]");
                    return false;
                }
                // The name from the arguments is only a hint: e.g. argument "Foo" against parent
                // "bar" gives "bar", so the decision below always rests on the real parent's
                // trimmed, lower-cased name.
                string _processName = GetParentProcessNameFromAgr();
                if (string.IsNullOrWhiteSpace(_processName) || _processName != _process.ProcessName.Trim().ToLower())
                {
                    _processName = _process.ProcessName.Trim().ToLower();
                    LOG.Debug("Process name from argumnet is missing or does not match. Consider [" + _processName + "] as parent process name from argument");
                }
                LOG.Debug("Parent Process Name :: [" + _processName + "]");

                // Both sides are lower-cased, so the deployer test does not depend on case.
                bool _techpulseDeployer = TaInstallerUtils.GetDeployersValueInToLower().Contains("TPM".ToLower());

                LOG.Info(string.Format("Is TPM Deployer..?? :: [{0}]", _techpulseDeployer));

                // With the "TPM" deployer only the configured Techpulse process name passes, and
                // the whitelist is not consulted.
                if (_techpulseDeployer && (_processName == _jwtArgParserInfo.Value.TechpulseProcessName))
                {
                    LOG.Debug("Allowed to parse jwt token, as deployer is [TPM] and argument send from [" + _processName + "]");
                    return true;
                }

                // Without that deployer the name must be in the whitelist, and the Techpulse name
                // gets no special treatment.
                if (!_techpulseDeployer && _jwtArgParserInfo.Value.WhitelistedProcessName.Contains(_processName))
                {
                    LOG.Debug("[" + _processName + "] is avail in ParentProcess whitelist");
                    LOG.Debug("Allowed to parse jwt token, argument send from [" + _processName + "]");
                    return true;
                }

                LOG.Debug("Not allowed to parse jwt token, ProcessName [" + _processName + "]");

                return false;
            }
            catch (Exception _exp)
            {
                // Any exception, such as one from reading the parent process or the parser
                // settings, is logged as a warning and denies parsing.
                LOG.Warn("Error in AllowedToParseToken :: " + _exp.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the ParentProcessName argument lower-cased and trimmed, or empty when the key is
        /// absent or its value is null, so the caller needs only one IsNullOrWhiteSpace test.
        /// </summary>
        private string GetParentProcessNameFromAgr()
        {
            if (!_argskeyValuePair.TryGetValue(InputAgrsTypeEnum.ParentProcessName, out string _parentProcessName))
            {
                _parentProcessName = string.Empty;
                LOG.Debug(string.Format("Table has no value for key :: [{0}]", InputAgrsTypeEnum.ParentProcessName));
            }
            return (_parentProcessName ?? string.Empty).ToLower().Trim();
        }
    }
}
