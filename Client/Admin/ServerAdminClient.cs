using System;
using System.IO;
using Client.MirNetwork;
using C = ClientPackets;
using S = ServerPackets;

namespace Client.Admin
{
    /// <summary>
    /// Sends the server window's requests and hands their replies back, on the client's loop,
    /// through ResponseReceived.
    /// </summary>
    public static class ServerAdminClient
    {
        private static uint _lastRequestId;

        public static event Action<S.ServerAdmin> ResponseReceived;

        /// <summary>Writes the payload at once, sends the request and returns its id (never 0).</summary>
        public static uint Send(ServerAdminOp op, Action<BinaryWriter> write = null)
        {
            byte[] payload;
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                write?.Invoke(writer);
                writer.Flush();
                payload = stream.ToArray();
            }
            if (++_lastRequestId == 0) _lastRequestId = 1;
            Network.Enqueue(new C.ServerAdmin { Op = (ushort)op, RequestId = _lastRequestId, Payload = payload });
            return _lastRequestId;
        }

        /// <summary>Called by the game scene for each ServerAdmin packet.</summary>
        public static void Receive(S.ServerAdmin packet)
        {
            ResponseReceived?.Invoke(packet);
        }
    }
}
