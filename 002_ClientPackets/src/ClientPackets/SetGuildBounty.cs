/*
 * Bounty packet carrying a length-prefixed TargetName followed by a 32-bit unsigned Gold amount.
 */
using System.IO;

namespace ClientPackets;

public sealed class SetGuildBounty : Packet
{
    public override short Index => (short)ClientPacketIds.SetGuildBounty;

    public string TargetName = string.Empty;
    public uint Gold;

    protected override void ReadPacket(BinaryReader reader)
    {
        TargetName = reader.ReadString();
        Gold = reader.ReadUInt32();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        // Writes empty for a null TargetName, since BinaryWriter.Write throws on null strings.
        writer.Write(TargetName ?? string.Empty);
        writer.Write(Gold);
    }
}
