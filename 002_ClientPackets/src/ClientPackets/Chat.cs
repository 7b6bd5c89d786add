using System.IO;

namespace ClientPackets;

/// <summary>
/// A line the player says; one that starts with "@" is a command to the server.
/// </summary>
public sealed class Chat : Packet
{
    public override short Index => (short)ClientPacketIds.Chat;

    public string Message = string.Empty;

    protected override void ReadPacket(BinaryReader reader)
    {
        Message = reader.ReadString();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        writer.Write(Message ?? string.Empty);
    }
}
