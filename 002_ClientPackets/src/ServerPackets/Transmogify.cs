using System.Collections.Generic;
using System.IO;

namespace ServerPackets
{
    /// <summary>The player's credits, then the looks it knows for items and for armour (each an Int32 count of items).</summary>
    public sealed class TransmogifyInfo : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.TransmogifyInfo; } }

        public uint Credit;
        public List<UserItem> Items = new List<UserItem>(), Armours = new List<UserItem>();

        protected override void ReadPacket(BinaryReader reader)
        {
            Credit = reader.ReadUInt32();
            Items = UserInformation.ReadItems(reader);
            Armours = UserInformation.ReadItems(reader);
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Credit);
            foreach (List<UserItem> items in new[] { Items, Armours })
            {
                writer.Write(items.Count);
                foreach (UserItem item in items) item.Save(writer);
            }
        }
    }

    /// <summary>Opens a transmogify window, as an NPC does: the armour one, or the one for other items.</summary>
    public sealed class OpenTransmogify : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.OpenTransmogify; } }

        public bool Armour;

        protected override void ReadPacket(BinaryReader reader)
        {
            Armour = reader.ReadBoolean();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Armour);
        }
    }
}
