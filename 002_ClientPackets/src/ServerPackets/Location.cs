/*
 * Server packets for map positions: the cell the compass points at, and the player's own cell,
 * each sent as two Int32 coordinates.
 */
using System.IO;

namespace ServerPackets
{
    /// <summary>The cell the compass points to, or Enabled false to turn it off.</summary>
    public sealed class SetCompass : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.SetCompass; } }

        /// <summary>
        /// X and Y are written as Int32 in that order, and read back the same way.
        /// </summary>
        public int X, Y;
        public bool Enabled;

        protected override void ReadPacket(BinaryReader reader)
        {
            X = reader.ReadInt32();
            Y = reader.ReadInt32();
            // Enabled comes after the coordinates, so X and Y are sent even when the compass is
            // being turned off.
            Enabled = reader.ReadBoolean();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(X);
            writer.Write(Y);
            writer.Write(Enabled);
        }
    }

    /// <summary>The cell the player stands on.</summary>
    public sealed class UserLocation : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.UserLocation; } }

        public int X, Y;

        protected override void ReadPacket(BinaryReader reader)
        {
            X = reader.ReadInt32();
            Y = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(X);
            writer.Write(Y);
        }
    }
}
