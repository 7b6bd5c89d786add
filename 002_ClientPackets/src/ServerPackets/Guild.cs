/*
 * Server packets for guild data: the territory list, and the player's guild with its ranks and
 * each rank's members. Each list starts with an Int32 count that ReadCount checks against the
 * bytes left before anything is allocated. Null strings are written as empty ones, so every entry
 * keeps the shape the reader expects.
 */
using System.Collections.Generic;
using System.IO;

namespace ServerPackets
{
    /// <summary>The guild territories: an Int32 count, then each entry.</summary>
    public sealed class GuildTerritoryPage : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.GuildTerritoryPage; } }

        public sealed class Entry
        {
            public string MapTitle = string.Empty;
            public string Status = string.Empty;
            public string Owner = string.Empty;
            public string Leader = string.Empty;
            public uint Price;
        }

        public List<Entry> Entries = new List<Entry>();

        protected override void ReadPacket(BinaryReader reader)
        {
            // Four strings and a UInt32 make at least eight bytes an entry.
            int count = ReadCount(reader, 8);
            Entries = new List<Entry>(count);
            // Fields are read as MapTitle, Status, Owner, Leader, then Price, which must match the
            // order WritePacket uses; a count of 0 gives an empty list.
            for (int i = 0; i < count; i++)
                Entries.Add(new Entry { MapTitle = reader.ReadString(), Status = reader.ReadString(), Owner = reader.ReadString(), Leader = reader.ReadString(), Price = reader.ReadUInt32() });
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            // The count goes first so ReadPacket knows how many entries follow.
            writer.Write(Entries.Count);
            foreach (Entry e in Entries)
            {
                writer.Write(e.MapTitle ?? string.Empty);
                writer.Write(e.Status ?? string.Empty);
                writer.Write(e.Owner ?? string.Empty);
                writer.Write(e.Leader ?? string.Empty);
                writer.Write(e.Price);
            }
        }
    }

    /// <summary>The player's guild name ("" for none), then its ranks, each with its members' names.</summary>
    public sealed class GuildStatus : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.GuildStatus; } }

        public string GuildName = string.Empty;
        public List<GuildRank> Ranks = new List<GuildRank>();

        protected override void ReadPacket(BinaryReader reader)
        {
            // The guild name comes before the rank count; an empty name still takes one length
            // byte.
            GuildName = reader.ReadString();
            // An Int32 index, a name and a member count make at least nine bytes a rank.
            int count = ReadCount(reader, 9);
            Ranks = new List<GuildRank>(count);
            for (int i = 0; i < count; i++)
            {
                // Index is read before Name, matching the write order of rank.Index then
                // rank.Name.
                GuildRank rank = new GuildRank { Index = reader.ReadInt32(), Name = reader.ReadString() };
                // Each rank's member count is checked against the bytes left at that point; an
                // empty name is one length byte, so one byte per member is the least.
                int members = ReadCount(reader, 1);
                for (int m = 0; m < members; m++)
                    rank.Members.Add(new GuildMember { name = reader.ReadString() });
                Ranks.Add(rank);
            }
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(GuildName ?? string.Empty);
            writer.Write(Ranks.Count);
            foreach (GuildRank rank in Ranks)
            {
                writer.Write(rank.Index);
                writer.Write(rank.Name ?? string.Empty);
                // The member count precedes the names, so the reader knows where the next rank
                // begins.
                writer.Write(rank.Members.Count);
                foreach (GuildMember member in rank.Members)
                    writer.Write(member.name ?? string.Empty);
            }
        }
    }
}
