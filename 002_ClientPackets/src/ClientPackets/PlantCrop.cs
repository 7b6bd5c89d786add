/*
 * Client packet carrying a 32-bit PlotId followed by a 32-bit CropIndex, eight bytes that both
 * methods read and write in that order.
 */
using System.IO;

namespace ClientPackets;

public sealed class PlantCrop : Packet
{
    public override short Index => (short)ClientPacketIds.PlantCrop;
    public int PlotId;
    public int CropIndex;

    protected override void ReadPacket(BinaryReader reader)
    {
        PlotId = reader.ReadInt32();
        CropIndex = reader.ReadInt32();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        writer.Write(PlotId);
        writer.Write(CropIndex);
    }
}
