/*
 * Carries the hero mode the player picked, sent as a single byte that ReadPacket casts back to
 * HeroClass without checking it.
 */
using System.IO;

namespace ClientPackets;

/// <summary>The mode the player picked for the hero.</summary>
public sealed class ChangeHeroMode : Packet
{
    public override short Index => (short)ClientPacketIds.ChangeHeroMode;

    public HeroClass Mode;

    protected override void ReadPacket(BinaryReader reader)
    {
        Mode = (HeroClass)reader.ReadByte();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        // Only values from 0 to 255 survive the byte cast.
        writer.Write((byte)Mode);
    }
}
