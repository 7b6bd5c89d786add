/*
 * Client packet carrying the chosen language as a single byte.
 */
using System.IO;

namespace ClientPackets;

public sealed class SetLanguage : Packet
{
    public override short Index => (short)ClientPacketIds.SetLanguage;

    public ClientLanguage Language;

    protected override void ReadPacket(BinaryReader reader)
    {
        // The raw byte goes through ClientLanguageCodes.FromByte instead of being cast directly,
        // while WritePacket casts the enum straight back to a byte.
        Language = ClientLanguageCodes.FromByte(reader.ReadByte());
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        writer.Write((byte)Language);
    }
}
