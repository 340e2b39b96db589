/*
 * Runs the detect service as a console process. Main calls Start, which starts the logger thread,
 * binds an HttpListener to the first listed port that opens, and hands that listener to a
 * background Listen loop. Listen queues each request to the thread pool. There Reply takes the
 * last path segment as the job name, and Answer maps the job to a diagnostics or configuration
 * call. Reply then writes the returned text with a status code and content type chosen from the
 * outcome.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using eSupport.Common.Client.Service.Global;
using eSupport.Common.Client.Service.ResponseModels;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.DetectAdminService;
using Torritix.Services.SupportAssist.DetectAdminService.Diagnostics;
using Torritix.Services.SupportAssist.DetectAdminService.Properties;

namespace eSupport.Common.Client.Service
{
    /// <summary>
    /// The detect service's HTTP host: listens on the first free port of the resources' ListeningPorts at
    /// ListeningUrl (http://localhost:{port}/ESupportDetectCore/) and answers GET /ESupportDetectCore/{job}?{arguments}:
    /// the diagnostics jobs through DiagnosticWrapper (XML or JSON text as it returns it) and the configuration
    /// jobs through ConfigurationManager (a ServiceResponse as JSON). It also runs the DSDLogger queue.
    /// </summary>
    public static class DetectServiceHost
    {
        public static void Main()
        {
            // Start either returns a started listener or throws, so the printed prefix names the
            // port actually bound.
            HttpListener listener = Start();
            Console.WriteLine("Listening on " + listener.Prefixes.First());
            // The logger and listener threads are both background threads, so without this endless
            // sleep the process would exit at once.
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts the logger queue and the listener; the listener's prefix tells the port taken.
        /// </summary>
        public static HttpListener Start()
        {
            new Thread(DSDLogger.Instance.LoggerMonitor) { IsBackground = true, Name = "DSDLogger" }.Start();
            // ListeningPorts is parsed as an XML element whose value attribute holds a
            // comma-separated list. Ports are tried in that order, with surrounding spaces
            // trimmed.
            foreach (string port in XElement.Parse(Resources.ListeningPorts).Attribute("value").Value.Split(','))
            {
                var listener = new HttpListener();
                listener.Prefixes.Add(string.Format(Resources.ListeningUrl, port.Trim()));
                try
                {
                    listener.Start();
                }
                catch (Exception)
                {
                    // Taken by another program: try the next port.
                    listener.Close();
                    continue;
                }
                new Thread(() => Listen(listener)) { IsBackground = true, Name = "ESupportDetectCore" }.Start();
                return listener;
            }
            // Reached only when every listed port failed to start.
            throw new InvalidOperationException("No free port in " + Resources.ListeningPorts);
        }

        private static void Listen(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request arrives and throws once the listener is
                    // stopped or closed, which ends this thread.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // context is declared inside the loop, so each queued closure keeps its own
                // request. A slow job does not hold up accepting the next request.
                ThreadPool.QueueUserWorkItem(_ => Reply(context));
            }
        }

        private static void Reply(HttpListenerContext context)
        {
            // The path excludes the query string. For example, /ESupportDetectCore/GetSystemInfo/
            // is trimmed to /ESupportDetectCore/GetSystemInfo, and the next line keeps
            // GetSystemInfo.
            string job = context.Request.Url.AbsolutePath.TrimEnd('/');
            job = job.Substring(job.LastIndexOf('/') + 1);
            string text;
            try
            {
                text = Answer(job, context.Request.QueryString);
                // A null answer gives 404: an unmatched job, or a job call that itself returned
                // null.
                context.Response.StatusCode = text == null ? 404 : 200;
            }
            catch (Exception ex)
            {
                // Any exception from the job becomes a 500 whose JSON body carries the exception's
                // message and type name, with isAlive still set true.
                text = JsonConvert.SerializeObject(new ServiceResponse { isAlive = true, Exception = { Message = ex.Message, Type = ex.GetType().Name } });
                context.Response.StatusCode = 500;
            }
            // A null answer is sent as the plain text "Unknown job" followed by the job name.
            byte[] body = Encoding.UTF8.GetBytes(text ?? "Unknown job " + job);
            // Text starting with "<" is taken as XML. Everything else, including the 404 text, is
            // labelled as JSON.
            context.Response.ContentType = (text ?? string.Empty).StartsWith("<") ? Resources.ResponseHeaderValue3 : "application/json; charset=utf-8";
            context.Response.Headers[Resources.ResponseHeader1] = Resources.ResponseHeaderValue1;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static string Answer(string job, NameValueCollection query)
        {
            switch (job)
            {
                case "GetSystemInfo": return Diagnostics.GetSystemInfo(query["lang"]);
                case "GetSystemInfoWithAppCrashInfo": return Diagnostics.GetSystemInfoWithAppCrashInfo(query["lang"]);
                case "GetAlertsAndNotifications": return Diagnostics.GetAlertsAndNotifications(query["lang"]);
                case "StartDiagnosisFlow":
                    // Absent hardware, software and lang become empty strings. Convert.ToInt64 of
                    // a missing browserPId gives 0, while a non-numeric one throws and ends as a
                    // 500.
                    return Diagnostics.StartDiagnosisFlow(query["hardware"] ?? string.Empty, query["software"] ?? string.Empty, query["lang"] ?? string.Empty, Convert.ToInt64(query["browserPId"]));
                case "ExecuteSoftwareFixes": return Diagnostics.ExecuteSoftwareFixes(query["issues"], Convert.ToInt64(query["browserPId"]));
                // Only this job's result is serialized here; the other diagnostics calls already
                // return text.
                case "CancelDiagScan": return JsonConvert.SerializeObject(Diagnostics.CancelDiagScan());
                case "PerformInstallation": return Diagnostics.PerformInstallation(Convert.ToInt64(query["browserPId"]));
                case "ExecuteTip": return Diagnostics.ExecuteTip(query["tipGuid"]);
                case "LaunchTool": return Diagnostics.LaunchTool(query["tool"], query["language"]);
                case "RebootSystem": return Diagnostics.RebootSystem(query["sessionId"]);
                // The configuration jobs' results are wrapped by Data in a successful
                // ServiceResponse.
                case "GetCurrentConfiguration": return Data(ConfigurationManager.GetCurrentConfiguration());
                case "GetSystemInformation": return Data(ConfigurationManager.getSystemInformation());
                case "GetDeviceDriverInfoFromSA": return Data(ConfigurationManager.GetDeviceDriverInfoFromSA());
                case "GetHardwareAlertsInformation": return Data(ConfigurationManager.GetHardwareAlertsInformation());
                // Job names match case-sensitively, so any other spelling falls here and returns
                // 404.
                default: return null;
            }
        }

        /// <summary>
        /// A new wrapper for each request: each keeps its own log text and reply.
        /// </summary>
        private static IDiagnosticsWrapper Diagnostics => DiagnosticWrapper.GetDiagnostics();

        private static string Data(object data)
        {
            return JsonConvert.SerializeObject(new ServiceResponse { isAlive = true, success = true, data = data });
        }
    }
}
