/*
 * Client packet with a one-byte StatId followed by a 32-bit Count, five bytes in the same layout
 * as RunestonePurchase.
 */
using System.IO;

namespace ClientPackets;

public sealed class RunestoneSell : Packet
{
    public override short Index => (short)ClientPacketIds.RunestoneSell;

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
