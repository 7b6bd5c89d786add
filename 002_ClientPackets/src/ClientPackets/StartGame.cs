using System.IO;

namespace ClientPackets;

/// <summary>
/// The Int32 index of the character to start, as LoginSuccess listed it.
/// </summary>
public sealed class StartGame : Packet
{
    public override short Index => (short)ClientPacketIds.StartGame;

    public int CharacterIndex;

    protected override void ReadPacket(BinaryReader reader)
    {
        CharacterIndex = reader.ReadInt32();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        writer.Write(CharacterIndex);
    }
}
