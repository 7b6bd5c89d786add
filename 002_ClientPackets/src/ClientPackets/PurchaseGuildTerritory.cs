using System.IO;

namespace ClientPackets;

/// <summary>Buys the territory that the guild Owner holds, with the buyer's guild gold.</summary>
public sealed class PurchaseGuildTerritory : Packet
{
    public override short Index => (short)ClientPacketIds.PurchaseGuildTerritory;

    public string Owner = string.Empty;

    protected override void ReadPacket(BinaryReader reader)
    {
        Owner = reader.ReadString();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        writer.Write(Owner ?? string.Empty);
    }
}
