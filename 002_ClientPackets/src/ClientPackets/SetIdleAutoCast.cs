/*
 * Client packet carrying a one-byte Spell id followed by an Enabled flag written as one byte, two
 * bytes in all.
 */
using System.IO;

namespace ClientPackets;

public sealed class SetIdleAutoCast : Packet
{
    public override short Index => (short)ClientPacketIds.SetIdleAutoCast;

    public byte Spell;
    public bool Enabled;

    protected override void ReadPacket(BinaryReader reader)
    {
        Spell = reader.ReadByte();
        Enabled = reader.ReadBoolean();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        writer.Write(Spell);
        writer.Write(Enabled);
    }
}
