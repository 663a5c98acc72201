/*
 * Connects to a named pipe on the local machine when constructed and sends text lines to it. If no
 * server accepts within 3000 ms, the constructor throws a TimeoutException.
 */
using System.IO;
using System.IO.Pipes;

namespace IxlaLix.ReportSystem.Common
{
    public class NamedPipeClient
    {
        NamedPipeClientStream pipeClient;
        StreamWriter sw;

        public NamedPipeClient(string name)
        {
            pipeClient = new NamedPipeClientStream(".", name, PipeDirection.InOut, PipeOptions.Asynchronous, System.Security.Principal.TokenImpersonationLevel.None);
            pipeClient.Connect(3000);
            sw = new StreamWriter(pipeClient);
            // AutoFlush pushes each line to the server as soon as SendMessage writes it.
            sw.AutoFlush = true;
        }

        public void SendMessage(string msg)
        {
            sw.WriteLine(msg);
        }
    }

}
