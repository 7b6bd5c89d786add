using System.IO;

/// <summary>
/// What an item is. Stats holds what it adds to each stat, indexed in the order of the client's
/// StatBreakdown.Kind.
/// </summary>
public sealed class ItemInfo
{
    public string Name = string.Empty;
    public ItemType Type;
    public ItemGrade Grade;
    public SpecialItemMode Unique;
    public int[] Stats = new int[0];

    public ItemInfo() { }

    public ItemInfo(BinaryReader reader)
    {
        Name = reader.ReadString();
        Type = (ItemType)reader.ReadByte();
        Grade = (ItemGrade)reader.ReadByte();
        Unique = (SpecialItemMode)reader.ReadInt16();
        Stats = ReadStats(reader);
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(Name ?? string.Empty);
        writer.Write((byte)Type);
        writer.Write((byte)Grade);
        writer.Write((short)Unique);
        WriteStats(writer, Stats);
    }

    /// <summary>An Int32 count, then each value.</summary>
    public static int[] ReadStats(BinaryReader reader)
    {
        int[] stats = new int[reader.ReadInt32()];
        for (int i = 0; i < stats.Length; i++) stats[i] = reader.ReadInt32();
        return stats;
    }

    public static void WriteStats(BinaryWriter writer, int[] stats)
    {
        stats ??= new int[0];
        writer.Write(stats.Length);
        foreach (int value in stats) writer.Write(value);
    }
}

/// <summary>One item a character holds: its own id, what it is, and the item it looks like ("" for itself).</summary>
public sealed class UserItem
{
    public ulong UniqueID;
    public ItemInfo Info = new ItemInfo();
    public string Look = string.Empty;

    public string FriendlyName => Info.Name;

    public UserItem() { }

    public UserItem(BinaryReader reader)
    {
        UniqueID = reader.ReadUInt64();
        Info = new ItemInfo(reader);
        Look = reader.ReadString();
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(UniqueID);
        Info.Save(writer);
        writer.Write(Look ?? string.Empty);
    }
}
