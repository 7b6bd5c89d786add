/*
 * Client packet carrying one 32-bit character index. ReadPacket and WritePacket handle the same
 * four bytes, so the two sides stay in step.
 */
using System.IO;

namespace ClientPackets;

public sealed class AttachCompanion : Packet
{
    public override short Index => (short)ClientPacketIds.AttachCompanion;
    public int CharacterIndex;

    protected override void ReadPacket(BinaryReader reader)
    {
        CharacterIndex = reader.ReadInt32();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        writer.Write(CharacterIndex);
    }
}
