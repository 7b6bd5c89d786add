/*
 * Client packet carrying a one-byte rank index, so only values 0 to 255 can be sent.
 */
using System.IO;

namespace ClientPackets;

public sealed class GetRanking : Packet
{
    public override short Index => (short)ClientPacketIds.GetRanking;

    public byte RankIndex;

    protected override void ReadPacket(BinaryReader reader)
    {
        RankIndex = reader.ReadByte();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        writer.Write(RankIndex);
    }
}
