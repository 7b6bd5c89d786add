/*
 * Client packet whose body is one TaskType byte, so only values 0 to 255 can be sent.
 */
using System.IO;

namespace ClientPackets;

public sealed class StartIdleTask : Packet
{
    public override short Index => (short)ClientPacketIds.StartIdleTask;

    public byte TaskType;

    protected override void ReadPacket(BinaryReader reader)
    {
        TaskType = reader.ReadByte();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        writer.Write(TaskType);
    }
}
