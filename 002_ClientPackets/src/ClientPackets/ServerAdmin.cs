/*
 * Admin packet laid out as a ushort Op, a uint RequestId, a 32-bit payload length and then that
 * many raw bytes. ReadPacket checks the length before reading the payload, and WritePacket emits
 * the length even when there is no payload.
 */
using System.IO;

namespace ClientPackets;

public sealed class ServerAdmin : Packet
{
    public override short Index => (short)ClientPacketIds.ServerAdmin;

    public ushort Op;
    public uint RequestId;
    public byte[] Payload = System.Array.Empty<byte>();

    protected override void ReadPacket(BinaryReader reader)
    {
        Op = reader.ReadUInt16();
        RequestId = reader.ReadUInt32();
        int length = reader.ReadInt32();
        // Throws InvalidDataException for a negative length or one above MaxPacketLength, so the
        // prefix can never size an oversized or impossible read.
        if (length < 0 || length > MaxPacketLength)
        {
            throw new InvalidDataException("ServerAdmin payload length out of range.");
        }

        // A zero length skips the read and reuses the shared empty array.
        Payload = length == 0 ? System.Array.Empty<byte>() : reader.ReadBytes(length);
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        writer.Write(Op);
        writer.Write(RequestId);
        // A null or empty Payload is written as length 0 with no bytes, which ReadPacket turns
        // back into an empty array.
        writer.Write(Payload?.Length ?? 0);
        if (Payload is { Length: > 0 })
        {
            writer.Write(Payload);
        }
    }
}
