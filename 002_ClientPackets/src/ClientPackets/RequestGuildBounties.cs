/*
 * Has no body: both methods are empty, so the packet type given by Index is the whole request.
 */
using System.IO;

namespace ClientPackets;

public sealed class RequestGuildBounties : Packet
{
    public override short Index => (short)ClientPacketIds.RequestGuildBounties;

    protected override void ReadPacket(BinaryReader reader) { }
    protected override void WritePacket(BinaryWriter writer) { }
}
