/*
 * Sends an ordered list of spell ids. The layout is a 32-bit count followed by one byte per spell,
 * so [3, 1, 7] becomes the count 3 and then the bytes 3, 1 and 7, seven bytes in all.
 */
using System.Collections.Generic;
using System.IO;

namespace ClientPackets;

public sealed class SetIdleAutoCastPriority : Packet
{
    public override short Index => (short)ClientPacketIds.SetIdleAutoCastPriority;

    public List<byte> SpellPriority = new();

    protected override void ReadPacket(BinaryReader reader)
    {
        int count = ReadCount(reader, 1);
        // Replaces any earlier list with a new one presized to the count that was read.
        SpellPriority = new List<byte>(count);
        for (int i = 0; i < count; i++)
        {
            SpellPriority.Add(reader.ReadByte());
        }
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        // The count is taken from the list itself, so it always matches the number of bytes that
        // follow.
        writer.Write(SpellPriority.Count);
        foreach (var spell in SpellPriority)
        {
            writer.Write(spell);
        }
    }
}
