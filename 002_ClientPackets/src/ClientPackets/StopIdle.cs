/*
 * Has no body: both methods are empty, so Index alone is the message.
 */
using System.IO;

namespace ClientPackets;

public sealed class StopIdle : Packet
{
    public override short Index => (short)ClientPacketIds.StopIdle;

    protected override void ReadPacket(BinaryReader reader) { }
    protected override void WritePacket(BinaryWriter writer) { }
}
