/*
 * Client packet whose whole body is one length-prefixed zone id string.
 */
using System.IO;

namespace ClientPackets;

public sealed class EnterIdleZone : Packet
{
    public override short Index => (short)ClientPacketIds.EnterIdleZone;

    public string ZoneId = string.Empty;

    protected override void ReadPacket(BinaryReader reader)
    {
        ZoneId = reader.ReadString();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        // Writes empty for a null ZoneId, since BinaryWriter.Write rejects null strings.
        writer.Write(ZoneId ?? string.Empty);
    }
}
