/*
 * Client packet carrying one 32-bit farm plot id, read and written as the same four bytes.
 */
using System.IO;

namespace ClientPackets;

public sealed class HarvestCrop : Packet
{
    public override short Index => (short)ClientPacketIds.HarvestCrop;
    public int PlotId;

    protected override void ReadPacket(BinaryReader reader)
    {
        PlotId = reader.ReadInt32();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        writer.Write(PlotId);
    }
}
