using System.Collections.Generic;
using System.IO;

namespace ServerPackets
{
    /// <summary>
    /// One metric's weekly ranking: the metric, an Int32 count of entries (player id, name, class,
    /// score), the player's own rank (0 when not listed) and score, and the week's end as DateTime.ToBinary.
    /// </summary>
    public sealed class WeeklyLeaderboard : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.WeeklyLeaderboard; } }

        public byte MetricId;
        public List<WeeklyLeaderboardEntry> Listings = new List<WeeklyLeaderboardEntry>();
        public int MyRank;
        public long MyScore;
        public long WeekEndBinary;

        protected override void ReadPacket(BinaryReader reader)
        {
            MetricId = reader.ReadByte();
            // An Int64, a string, a byte and an Int64 make at least 18 bytes an entry.
            int count = ReadCount(reader, 18);
            Listings = new List<WeeklyLeaderboardEntry>(count);
            for (int i = 0; i < count; i++)
                Listings.Add(new WeeklyLeaderboardEntry { PlayerId = reader.ReadInt64(), Name = reader.ReadString(), Class = (MirClass)reader.ReadByte(), Score = reader.ReadInt64() });
            MyRank = reader.ReadInt32();
            MyScore = reader.ReadInt64();
            WeekEndBinary = reader.ReadInt64();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(MetricId);
            writer.Write(Listings.Count);
            foreach (WeeklyLeaderboardEntry e in Listings)
            {
                writer.Write(e.PlayerId);
                writer.Write(e.Name ?? string.Empty);
                writer.Write((byte)e.Class);
                writer.Write(e.Score);
            }
            writer.Write(MyRank);
            writer.Write(MyScore);
            writer.Write(WeekEndBinary);
        }
    }

    /// <summary>The inspected player: id, name, class, level, then an Int32 count of equipped item names.</summary>
    public sealed class PlayerInspect : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.PlayerInspect; } }

        public uint ObjectID;
        public string Name = string.Empty;
        public MirClass Class;
        public ushort Level;
        public List<string> Equipment = new List<string>();

        protected override void ReadPacket(BinaryReader reader)
        {
            ObjectID = reader.ReadUInt32();
            Name = reader.ReadString();
            Class = (MirClass)reader.ReadByte();
            Level = reader.ReadUInt16();
            int count = ReadCount(reader, 1);
            Equipment = new List<string>(count);
            for (int i = 0; i < count; i++) Equipment.Add(reader.ReadString());
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(ObjectID);
            writer.Write(Name ?? string.Empty);
            writer.Write((byte)Class);
            writer.Write(Level);
            writer.Write(Equipment.Count);
            foreach (string item in Equipment) writer.Write(item ?? string.Empty);
        }
    }
}
