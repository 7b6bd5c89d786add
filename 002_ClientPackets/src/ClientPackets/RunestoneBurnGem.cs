/*
 * Client packet whose body is one unsigned 64-bit UniqueID, eight bytes read and written
 * identically.
 */
using System.IO;

namespace ClientPackets;

public sealed class RunestoneBurnGem : Packet
{
    public override short Index => (short)ClientPacketIds.RunestoneBurnGem;

    public ulong UniqueID;

    protected override void ReadPacket(BinaryReader reader)
    {
        UniqueID = reader.ReadUInt64();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        writer.Write(UniqueID);
    }
}
