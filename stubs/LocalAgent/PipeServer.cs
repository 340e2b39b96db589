// Stand-in plumbing for the local agents (see TelemetryAgent.cs, RoomSystemAgent.cs): a named-pipe server
// that takes clients one line of text at a time and answers each line with the line the agent makes of it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace LocalAgent
{
    public abstract class PipeServer : IDisposable
    {
        private readonly List<NamedPipeServerStream> _open = new List<NamedPipeServerStream>();
        private volatile bool _stopped;
        private Thread _acceptor;

        protected PipeServer(string pipeName)
        {
            PipeName = pipeName;
        }

        public string PipeName { get; }

        /// <summary>
        /// The answer line to a line a client sent (null: no answer); client tells the connections apart.
        /// </summary>
        protected abstract string Answer(int client, string line);

        public PipeServer Start()
        {
            _acceptor = new Thread(Accept) { IsBackground = true, Name = PipeName + " acceptor" };
            _acceptor.Start();
            return this;
        }

        private void Accept()
        {
            int client = 0;
            while (!_stopped)
            {
                var pipe = new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                lock (_open)
                    _open.Add(pipe);
                try
                {
                    pipe.WaitForConnection();
                }
                catch (Exception)
                {
                    return;
                }
                int id = ++client;
                new Thread(() => Serve(id, pipe)) { IsBackground = true, Name = PipeName + " client " + id }.Start();
            }
        }

        private void Serve(int client, NamedPipeServerStream pipe)
        {
            try
            {
                using (pipe)
                using (var reader = new StreamReader(pipe, Encoding.UTF8, false, 4096, true))
                using (var writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true })
                {
                    string line;
                    while (!_stopped && (line = reader.ReadLine()) != null)
                    {
                        if (line.Trim().Length == 0)
                            continue;
                        string answer = Answer(client, line);
                        if (answer != null)
                            writer.WriteLine(answer);
                    }
                }
            }
            catch (Exception)
            {
                // The client went away.
            }
        }

        public void Dispose()
        {
            _stopped = true;
            lock (_open)
            {
                foreach (NamedPipeServerStream pipe in _open)
                    pipe.Dispose();
                _open.Clear();
            }
        }
    }
}
