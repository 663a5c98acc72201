/*
 * Listens on a named pipe for one client at a time and raises MessageReceived once per text line
 * received. Start begins an asynchronous wait for a connection. When a client connects, the
 * callback reads lines until the client closes its end, then disconnects and calls Start again for
 * the next client. Dispose closes the stream, and the pending wait then ends with an exception
 * that the callback catches before returning. Handlers run on the callback's thread, not on the
 * caller's.
 */
using System;
using System.IO;
using System.IO.Pipes;

namespace IxlaLix.ReportSystem.Common
{
    public class NamedPipeServer
    {
        public event Action<string> MessageReceived;
        NamedPipeServerStream pipeServer;
        public NamedPipeServer(string name)
        {
            // A maximum of 1 instance means only one server stream with this name can exist at a
            // time.
            pipeServer = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
        }

        public void Start()
        {
            pipeServer.BeginWaitForConnection(ar =>
            {
                // The stream is the state object passed as the last argument to
                // BeginWaitForConnection.
                NamedPipeServerStream pipeServer = (NamedPipeServerStream)ar.AsyncState;
                try
                {
                    pipeServer.EndWaitForConnection(ar);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (IOException)
                {
                    return;
                }
                StreamReader sr = new StreamReader(pipeServer);
                while (true)
                {
                    // ReadLine returns null once the client closes its end, which ends the read
                    // loop.
                    string msg = sr.ReadLine();
                    if (msg == null)
                        break;
                    OnMessageReceived(msg);
                }
                try
                {
                    // The stream must be disconnected before it can wait for a new client. If
                    // Dispose has already run, the resulting exception is swallowed and listening
                    // stops.
                    pipeServer.Disconnect();
                    Start();
                }
                catch (ObjectDisposedException)
                {
                }
            }, pipeServer);
        }

        public void Dispose()
        {
            pipeServer.Dispose();
        }

        private void OnMessageReceived(string msg)
        {
            Action<string> handler = MessageReceived;
            if (handler != null)
                handler(msg);
        }
    }

}
