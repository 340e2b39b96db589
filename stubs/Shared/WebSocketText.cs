// Shared by the engine stand-ins that link it (stubs/SRE, stubs/CDM, stubs/PcDrEngine): reads the agent's
// messages from their websocket connection to it.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;

internal static class WebSocketText
{
    /// <summary>
    /// The next text message; null when the agent closes or the connection fails.
    /// </summary>
    public static string Receive(WebSocket socket)
    {
        var buffer = new byte[65536];
        using (var message = new MemoryStream())
        {
            while (true)
            {
                WebSocketReceiveResult result;
                try
                {
                    result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                }
                catch (Exception)
                {
                    return null;
                }
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    return null;
                }
                message.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    return Encoding.UTF8.GetString(message.ToArray());
                }
            }
        }
    }
}
