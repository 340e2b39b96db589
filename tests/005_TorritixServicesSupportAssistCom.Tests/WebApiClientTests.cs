/*
 * Runs WebApiClient against a one-request HttpListener on a loopback port to check the request
 * path, the body and how the reply is handled. It also runs the client against a port with nothing
 * listening to check what a failed call returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Torritix.Services.SupportAssist.CommonUtilities;
using Xunit;

namespace CommonUtilities.Tests
{
    public class WebApiClientTests
    {
        /// <summary>
        /// Binding port 0 lets the system choose a free port, whose number is read before the
        /// listener is stopped.
        /// </summary>
        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void InvokeWebAPI_PostsCommandToLocalApi_AndReturnsReply()
        {
            int port = FreePort();
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                string path = null, body = null;
                // Serves exactly one request on a worker thread, records its path and body, and
                // replies with the JSON string "true" including its quotes.
                Task server = Task.Run(() =>
                {
                    HttpListenerContext ctx = listener.GetContext();
                    path = ctx.Request.Url.AbsolutePath;
                    body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    byte[] reply = Encoding.UTF8.GetBytes("\"true\"");
                    ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                    ctx.Response.Close();
                });

                // The host and port are passed as strings.
                IWebApiClient client = new WebApiClient(new SupportAssistKeyProvider(), "127.0.0.1", port.ToString());
                string result = client.InvokeWebAPI(new SAWebApiCommand { ApiName = "HandleUIInstance", ApiArg = new List<string> { "ActivateUI" } });

                // Waiting on the server task ensures path and body were written before they are
                // checked; the 30 seconds bound the wait.
                Assert.True(server.Wait(TimeSpan.FromSeconds(30)));
                Assert.Equal("/api/HandleUIInstance", path);
                // ApiArg goes out as a JSON array in the body, and ApiName becomes the last
                // segment of /api/.
                Assert.Equal("[\"ActivateUI\"]", body);
                // The reply was a quoted JSON string, so "true" without quotes shows the client
                // strips the JSON quoting.
                Assert.Equal("true", result);
            }
        }

        [Fact]
        public void InvokeWebAPI_NoServer_GivesEmptyText()
        {
            IWebApiClient client = new WebApiClient(new SupportAssistKeyProvider(), "127.0.0.1", FreePort().ToString());
            // With nothing listening on the port, InvokeWebAPI returns the empty string instead of
            // throwing.
            Assert.Equal(string.Empty, client.InvokeWebAPI(new SAWebApiCommand { ApiName = "CheckIfTDScanIsInProgress" }));
        }
    }
}
