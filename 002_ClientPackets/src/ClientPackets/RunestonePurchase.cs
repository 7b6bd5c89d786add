/*
 * Client packet with a one-byte StatId followed by a 32-bit Count, five bytes in all, read and
 * written in the same order.
 */
using System.IO;

namespace ClientPackets;

public sealed class RunestonePurchase : Packet
{
    public override short Index => (short)ClientPacketIds.RunestonePurchase;

    public byte StatId;
    public int Count;

    protected override void ReadPacket(BinaryReader reader)
    {
        StatId = reader.ReadByte();
        Count = reader.ReadInt32();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        writer.Write(StatId);
        writer.Write(Count);
    }
}
