/*
 * Has no body: both methods are empty, so Index alone is the request.
 */
using System.IO;

namespace ClientPackets;

public sealed class RequestIdleTask : Packet
{
    public override short Index => (short)ClientPacketIds.RequestIdleTask;

    protected override void ReadPacket(BinaryReader reader) { }
    protected override void WritePacket(BinaryWriter writer) { }
}
