/*
 * Client packet carrying a one-byte metric id (0 to 255), read and written as that single byte.
 */
using System.IO;

namespace ClientPackets;

public sealed class GetWeeklyLeaderboard : Packet
{
    public override short Index => (short)ClientPacketIds.GetWeeklyLeaderboard;

    public byte MetricId;

    protected override void ReadPacket(BinaryReader reader)
    {
        MetricId = reader.ReadByte();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        writer.Write(MetricId);
    }
}
