/*
 * Client packet carrying one 32-bit crafting slot id, read and written as the same four bytes.
 */
using System.IO;

namespace ClientPackets;

public sealed class ClaimCraft : Packet
{
    public override short Index => (short)ClientPacketIds.ClaimCraft;

    public int SlotId;

    protected override void ReadPacket(BinaryReader reader)
    {
        SlotId = reader.ReadInt32();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        writer.Write(SlotId);
    }
}
