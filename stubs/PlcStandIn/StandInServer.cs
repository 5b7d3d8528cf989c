// Stands in for a PLC's TCP port: the common part of the loopback PLC stand-ins. It listens on
// 127.0.0.1, accepts clients in the background and answers each request frame with one write.
using System.Net;
using System.Net.Sockets;

namespace PlcStandIn
{
    public abstract class StandInServer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private readonly object _answerLock = new object();

        /// <summary>The port really bound (a free one when 0 was given).</summary>
        public int Port { get; }

        protected StandInServer(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        /// <summary>Reads one whole request frame; throws at the end of the stream.</summary>
        protected abstract byte[] ReadFrame(Stream stream);

        /// <summary>The reply to one request frame, or null to send nothing.</summary>
        protected abstract byte[] Answer(byte[] frame);

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    lock (_clients) _clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }       // listener stopped
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using NetworkStream stream = client.GetStream();
                while (true)
                {
                    byte[] frame = ReadFrame(stream);
                    byte[] reply;
                    lock (_answerLock) reply = Answer(frame);
                    if (reply != null) stream.Write(reply, 0, reply.Length); // one write per reply
                }
            }
            catch (Exception) { }             // client gone or server disposed
            finally
            {
                lock (_clients) _clients.Remove(client);
                client.Close();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_clients)
            {
                foreach (TcpClient client in _clients) client.Close();
                _clients.Clear();
            }
        }
    }
}
