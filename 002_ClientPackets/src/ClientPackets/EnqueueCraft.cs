/*
 * Client packet carrying one 32-bit recipe index, read and written as the same four bytes.
 */
using System.IO;

namespace ClientPackets;

public sealed class EnqueueCraft : Packet
{
    public override short Index => (short)ClientPacketIds.EnqueueCraft;

    public int RecipeIndex;

    protected override void ReadPacket(BinaryReader reader)
    {
        RecipeIndex = reader.ReadInt32();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        writer.Write(RecipeIndex);
    }
}
