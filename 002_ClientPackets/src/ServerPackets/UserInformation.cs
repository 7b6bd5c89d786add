using System.Collections.Generic;
using System.IO;

namespace ServerPackets
{
    /// <summary>
    /// The player's character, or with Hero its hero (and the hero's mode): base stats (see
    /// ItemInfo.Stats), the items in the bag and the items worn. Sent at the start and again when
    /// they change.
    /// </summary>
    public sealed class UserInformation : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.UserInformation; } }

        public bool Hero;
        public HeroClass Mode;
        public int[] Stats = new int[0];
        public List<UserItem> Inventory = new List<UserItem>(), Equipment = new List<UserItem>();

        protected override void ReadPacket(BinaryReader reader)
        {
            Hero = reader.ReadBoolean();
            Mode = (HeroClass)reader.ReadByte();
            Stats = ItemInfo.ReadStats(reader);
            Inventory = ReadItems(reader);
            Equipment = ReadItems(reader);
        }

        public static List<UserItem> ReadItems(BinaryReader reader)
        {
            // An id, a name, a type, a grade, a unique mode, a stat count and a look make at least 19 bytes an item.
            int count = ReadCount(reader, 19);
            List<UserItem> items = new List<UserItem>(count);
            for (int i = 0; i < count; i++) items.Add(new UserItem(reader));
            return items;
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Hero);
            writer.Write((byte)Mode);
            ItemInfo.WriteStats(writer, Stats);
            foreach (List<UserItem> items in new[] { Inventory, Equipment })
            {
                writer.Write(items.Count);
                foreach (UserItem item in items) item.Save(writer);
            }
        }
    }
}
