using System.IO;

namespace ServerPackets
{
    /// <summary>
    /// The reply to a ClientPackets.ServerAdmin request, with the request's Op and RequestId (0 for
    /// what the server sends unasked): UInt16 Op, UInt32 RequestId, Boolean Ok, the error text, then
    /// the payload as an Int32 length and its bytes.
    /// </summary>
    public sealed class ServerAdmin : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.ServerAdmin; } }

        public ushort Op;
        public uint RequestId;
        public bool Ok;
        public string Error = string.Empty;
        public byte[] Payload = System.Array.Empty<byte>();

        protected override void ReadPacket(BinaryReader reader)
        {
            Op = reader.ReadUInt16();
            RequestId = reader.ReadUInt32();
            Ok = reader.ReadBoolean();
            Error = reader.ReadString();
            int length = reader.ReadInt32();
            if (length < 0 || length > reader.BaseStream.Length - reader.BaseStream.Position)
                throw new InvalidDataException("ServerAdmin payload length out of range.");
            Payload = reader.ReadBytes(length);
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Op);
            writer.Write(RequestId);
            writer.Write(Ok);
            writer.Write(Error ?? string.Empty);
            writer.Write(Payload?.Length ?? 0);
            if (Payload != null) writer.Write(Payload);
        }
    }
}
