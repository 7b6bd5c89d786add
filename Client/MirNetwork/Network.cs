using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Client.MirScenes;

namespace Client.MirNetwork
{
    /// <summary>
    /// The TCP connection to the server named in the settings. The socket thread only queues what
    /// arrives; Process hands it to the active scene on the client's loop.
    /// </summary>
    public static class Network
    {
        private static readonly ConcurrentQueue<Packet> ReceiveList = new ConcurrentQueue<Packet>();
        private static TcpClient _client;

        public static bool Connected { get; private set; }

        /// <summary>Why the last connection failed or ended; null while none has.</summary>
        public static string Failure { get; private set; }

        public static void Connect()
        {
            Disconnect();
            Failure = null;
            TcpClient client = _client = new TcpClient();
            new Thread(() => Run(client)) { IsBackground = true, Name = "Network" }.Start();
        }

        private static void Run(TcpClient client)
        {
            try
            {
                client.Connect(Settings.IPAddress, Settings.Port);
                Connected = true;
                Packet.ReadStream(client.GetStream(), true, ReceiveList.Enqueue);
                throw new IOException("The server closed the connection.");
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException || ex is InvalidDataException)
            {
                if (client != _client) return;
                Failure = ex is IOException && ex.InnerException is SocketException inner ? inner.Message : ex.Message;
                Connected = false;
            }
        }

        public static void Disconnect()
        {
            TcpClient client = _client;
            _client = null;
            Connected = false;
            client?.Close();
        }

        public static void Enqueue(Packet p)
        {
            TcpClient client = _client;
            if (!Connected || client == null) return;
            byte[] data = p.GetPacketBytes();
            try
            {
                lock (client)
                    client.GetStream().Write(data, 0, data.Length);
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                Failure = ex.Message;
                Connected = false;
            }
        }

        /// <summary>Hands each received packet to the active scene; called on the client's loop.</summary>
        public static void Process()
        {
            while (ReceiveList.TryDequeue(out Packet p))
                MirScene.ActiveScene?.ProcessPacket(p);
        }
    }
}
