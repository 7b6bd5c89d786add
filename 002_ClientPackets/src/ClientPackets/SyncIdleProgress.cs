/*
 * Has no body: both methods are empty, so the packet type given by Index is the whole message.
 */
using System.IO;

namespace ClientPackets;

public sealed class SyncIdleProgress : Packet
{
    public override short Index => (short)ClientPacketIds.SyncIdleProgress;

    protected override void ReadPacket(BinaryReader reader) { }
    protected override void WritePacket(BinaryWriter writer) { }
}
