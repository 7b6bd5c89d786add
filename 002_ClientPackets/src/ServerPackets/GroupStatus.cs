using System.Collections.Generic;
using System.IO;

namespace ServerPackets
{
    /// <summary>
    /// The player's group: an Int32 count, then each member. An empty list means the group ended.
    /// </summary>
    public sealed class GroupStatus : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.GroupStatus; } }

        public sealed class Member
        {
            public string Name = string.Empty;
            public string MapTitle = string.Empty;
            public byte HpPercent;
            public byte MpPercent;
        }

        public List<Member> Members = new List<Member>();

        protected override void ReadPacket(BinaryReader reader)
        {
            // Two strings and two bytes make at least four bytes a member.
            int count = ReadCount(reader, 4);
            Members = new List<Member>(count);
            for (int i = 0; i < count; i++)
                Members.Add(new Member
                {
                    Name = reader.ReadString(),
                    MapTitle = reader.ReadString(),
                    HpPercent = reader.ReadByte(),
                    MpPercent = reader.ReadByte()
                });
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Members.Count);
            foreach (Member m in Members)
            {
                writer.Write(m.Name ?? string.Empty);
                writer.Write(m.MapTitle ?? string.Empty);
                writer.Write(m.HpPercent);
                writer.Write(m.MpPercent);
            }
        }
    }
}
