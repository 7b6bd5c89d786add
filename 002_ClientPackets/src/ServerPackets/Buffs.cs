using System.IO;

namespace ServerPackets
{
    /// <summary>
    /// A buff the player gained (or renewed, when one of its type is held): its type, whether it
    /// is permanent or paused, the milliseconds it has left, and what it adds to each stat (see
    /// ItemInfo.Stats).
    /// </summary>
    public sealed class AddBuff : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.AddBuff; } }

        public BuffType Type;
        public bool Infinite, Paused;
        public long Remaining;
        public int[] Stats = new int[0];

        protected override void ReadPacket(BinaryReader reader)
        {
            Type = (BuffType)reader.ReadInt32();
            Infinite = reader.ReadBoolean();
            Paused = reader.ReadBoolean();
            Remaining = reader.ReadInt64();
            Stats = ItemInfo.ReadStats(reader);
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write((int)Type);
            writer.Write(Infinite);
            writer.Write(Paused);
            writer.Write(Remaining);
            ItemInfo.WriteStats(writer, Stats);
        }
    }

    /// <summary>The player's buff of this type is gone.</summary>
    public sealed class RemoveBuff : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.RemoveBuff; } }

        public BuffType Type;

        protected override void ReadPacket(BinaryReader reader)
        {
            Type = (BuffType)reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write((int)Type);
        }
    }

    /// <summary>The player's buff of this type stopped or went on, with the milliseconds it has left.</summary>
    public sealed class PauseBuff : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.PauseBuff; } }

        public BuffType Type;
        public bool Paused;
        public long Remaining;

        protected override void ReadPacket(BinaryReader reader)
        {
            Type = (BuffType)reader.ReadInt32();
            Paused = reader.ReadBoolean();
            Remaining = reader.ReadInt64();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write((int)Type);
            writer.Write(Paused);
            writer.Write(Remaining);
        }
    }
}
