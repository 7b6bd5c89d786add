/*
 * Client packet carrying a single length-prefixed target name string as its whole body.
 */
using System.IO;

namespace ClientPackets;

public sealed class CancelGuildBounty : Packet
{
    public override short Index => (short)ClientPacketIds.CancelGuildBounty;

    public string TargetName = string.Empty;

    protected override void ReadPacket(BinaryReader reader)
    {
        TargetName = reader.ReadString();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        // A null TargetName is written as empty, because BinaryWriter.Write throws on a null
        // string.
        writer.Write(TargetName ?? string.Empty);
    }
}
