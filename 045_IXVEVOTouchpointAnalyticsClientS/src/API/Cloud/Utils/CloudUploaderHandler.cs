using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using IXVEVO.TouchpointAnalyticsClient.API.Cloud.Utils;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Handler;
using IXVEVO.TouchpointAnalyticsClient.Commons.Http;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using log4net;

namespace TouchpointAnalyticsClientAPI.Code.Cloud.Utils
{
    /// <summary>
    /// Sends the service's data files (encrypted JSON) to the cloud: files wait in a backlog shared
    /// by the whole service until a flush posts them to the upload endpoint ("cloud.uploadEndpoint"
    /// of the configuration); a file the endpoint took is deleted. The cloud tells the device to hold
    /// or stop through "cloud.controlInterventionLevel" of the configuration it serves.
    /// </summary>
    public class CloudUploaderHandler
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(CloudUploaderHandler));
        private const string MruIdentity = "CloudUploader.xml";
        private static readonly ConcurrentDictionary<string, FileInfo> _backlog = new ConcurrentDictionary<string, FileInfo>(StringComparer.OrdinalIgnoreCase);
        private static readonly object _flushLock = new object();

        /// <summary>
        /// The level of intervention the cloud asks for; NONE when it asks for none.
        /// </summary>
        public ControlInterventionLevel Authenticate()
        {
            try
            {
                string level = TaConfigurationFile.Instance.ReadString("cloud.controlInterventionLevel");
                if (!string.IsNullOrWhiteSpace(level) && Enum.TryParse(level.Trim(), true, out ControlInterventionLevel parsed))
                    return parsed;
            }
            catch (Exception ex)
            {
                LOG.Debug($"No control intervention level :: {ex.Message}");
            }
            return ControlInterventionLevel.NONE;
        }

        public void AddToBacklog(List<FileInfo> files)
        {
            foreach (FileInfo file in files ?? new List<FileInfo>())
            {
                if (file != null)
                    _backlog[file.FullName] = file;
            }
        }

        /// <summary>
        /// Posts every file of the backlog; those not taken stay for the next flush. Nothing is sent
        /// while the cloud asks for an intervention or no endpoint is configured.
        /// </summary>
        public void FlushBacklog()
        {
            lock (_flushLock)
            {
                string endpoint = null;
                try
                {
                    endpoint = TaConfigurationFile.Instance.ReadString("cloud.uploadEndpoint");
                }
                catch (Exception ex)
                {
                    LOG.Debug($"No upload endpoint :: {ex.Message}");
                }
                if (string.IsNullOrWhiteSpace(endpoint) || Authenticate() != ControlInterventionLevel.NONE)
                {
                    LOG.Info($"[{_backlog.Count}] file(s) kept for a later transfer.");
                    return;
                }

                foreach (FileInfo file in _backlog.Values)
                {
                    try
                    {
                        file.Refresh();
                        if (!file.Exists)
                        {
                            _backlog.TryRemove(file.FullName, out _);
                            continue;
                        }
                        var request = new RequestInfo { Endpoint = endpoint, HttpContent = new StringContent(File.ReadAllText(file.FullName), Encoding.UTF8, "application/octet-stream") };
                        if (request.PostRequest(MruIdentity, out HttpWebResponse response) && (int)response.StatusCode < 300)
                        {
                            file.DeleteFile();
                            _backlog.TryRemove(file.FullName, out _);
                            LOG.Info($"'{file.Name}' transferred.");
                        }
                        response?.Close();
                    }
                    catch (Exception ex)
                    {
                        LOG.Warn($"'{file.Name}' not transferred :: {ex.Message}");
                    }
                }
            }
        }
    }
}
