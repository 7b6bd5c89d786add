/*
 * Client packet with a one-byte SkuId followed by a 32-bit Days count. That is five bytes, and
 * both methods keep the same order.
 */
using System.IO;

namespace ClientPackets;

public sealed class PurchaseIdleUpgrade : Packet
{
    public override short Index => (short)ClientPacketIds.PurchaseIdleUpgrade;

    public byte SkuId;
    public int Days;

    protected override void ReadPacket(BinaryReader reader)
    {
        SkuId = reader.ReadByte();
        Days = reader.ReadInt32();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        writer.Write(SkuId);
        writer.Write(Days);
    }
}
