/*
 * Defines small wire entries that other packets nest inside their bodies. Each entry that has a
 * reader constructor reads its fields in the same order that Save writes them. Changing one side
 * without the other shifts every later field of the enclosing frame. The parameterless
 * constructors let a sender fill the fields before calling Save, and null strings are saved as
 * empty ones.
 */
using System.IO;

/// <summary>Entries that the mobile and idle packets carry; each reads and saves its fields in order.</summary>
public sealed class SelectInfo
{
    public int Index;
    public string Name = string.Empty;

    public SelectInfo() { }

    /// <summary>
    /// Reads at least five bytes: a four-byte Int32, then a string whose length prefix takes at
    /// least one byte.
    /// </summary>
    public SelectInfo(BinaryReader reader)
    {
        Index = reader.ReadInt32();
        Name = reader.ReadString();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(Index);
        writer.Write(Name ?? string.Empty);
    }
}

public sealed class MobileCraftSlot
{
    public int RecipeIndex;
    public long FinishBinary;

    public MobileCraftSlot() { }

    /// <summary>
    /// Always consumes exactly twelve bytes: a four-byte Int32, then an eight-byte Int64.
    /// </summary>
    public MobileCraftSlot(BinaryReader reader)
    {
        RecipeIndex = reader.ReadInt32();
        FinishBinary = reader.ReadInt64();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(RecipeIndex);
        writer.Write(FinishBinary);
    }
}

public sealed class MobileFarmPlot
{
    public int CropIndex;
    public long ReadyBinary;

    public MobileFarmPlot() { }

    /// <summary>
    /// Uses the same fixed twelve-byte layout as MobileCraftSlot: an Int32 index, then an Int64.
    /// </summary>
    public MobileFarmPlot(BinaryReader reader)
    {
        CropIndex = reader.ReadInt32();
        ReadyBinary = reader.ReadInt64();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(CropIndex);
        writer.Write(ReadyBinary);
    }
}

public sealed class IdleZoneEntry
{
    public string ZoneId = string.Empty;

    public IdleZoneEntry() { }

    public IdleZoneEntry(BinaryReader reader)
    {
        // An empty ZoneId still takes one byte, the zero length prefix.
        ZoneId = reader.ReadString();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(ZoneId ?? string.Empty);
    }
}

/// <summary>One combat log line; at least one byte on the wire.</summary>
public sealed class IdleCombatEventEntry
{
    public string Text = string.Empty;

    public IdleCombatEventEntry() { }

    public IdleCombatEventEntry(BinaryReader reader)
    {
        Text = reader.ReadString();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(Text ?? string.Empty);
    }
}

/// <summary>Mp and MaxMp travel in IdleCombatUpdate's own Mp block, not in this layout.</summary>
public sealed class IdleCombatCompanionEntry
{
    public string Name = string.Empty;
    public int Hp, MaxHp;
    public int Mp, MaxMp;

    public IdleCombatCompanionEntry() { }

    /// <summary>
    /// Mp and MaxMp are not read here, so after reading they stay 0.
    /// </summary>
    public IdleCombatCompanionEntry(BinaryReader reader)
    {
        Name = reader.ReadString();
        Hp = reader.ReadInt32();
        MaxHp = reader.ReadInt32();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(Name ?? string.Empty);
        writer.Write(Hp);
        writer.Write(MaxHp);
    }
}

/// <summary>A buff with its remaining seconds; at least nine bytes on the wire.</summary>
public sealed class IdleCombatBuffEntry
{
    public string Name = string.Empty;
    public int RemainingSeconds;
    public int Stacks;

    public IdleCombatBuffEntry() { }

    public IdleCombatBuffEntry(BinaryReader reader)
    {
        // Nine bytes at the least: one prefix byte for an empty Name, plus two four-byte Int32s.
        Name = reader.ReadString();
        RemainingSeconds = reader.ReadInt32();
        Stacks = reader.ReadInt32();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(Name ?? string.Empty);
        writer.Write(RemainingSeconds);
        writer.Write(Stacks);
    }
}

/// <summary>IdleCombatUpdate writes the slot byte, then the buff.</summary>
public sealed class IdleCombatCompanionBuffEntry
{
    public byte Slot;
    /// <summary>
    /// Starts as an empty entry, so Buff.Save can run before any buff is assigned.
    /// </summary>
    public IdleCombatBuffEntry Buff = new IdleCombatBuffEntry();
}
