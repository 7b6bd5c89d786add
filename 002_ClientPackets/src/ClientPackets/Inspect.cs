using System.IO;

namespace ClientPackets;

/// <summary>Asks for a player's name, class, level and equipment; Ranking when asked from a ranking list.</summary>
public sealed class Inspect : Packet
{
    public override short Index => (short)ClientPacketIds.Inspect;

    public uint ObjectID;
    public bool Ranking;

    protected override void ReadPacket(BinaryReader reader)
    {
        ObjectID = reader.ReadUInt32();
        Ranking = reader.ReadBoolean();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        writer.Write(ObjectID);
        writer.Write(Ranking);
    }
}
