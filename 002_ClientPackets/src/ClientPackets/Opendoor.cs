/*
 * Door packet whose whole body is one byte, DoorIndex, so only doors 0 to 255 can be named.
 */
using System.IO;

namespace ClientPackets
{
    public sealed class Opendoor : Packet
    {
        public override short Index => (short)ClientPacketIds.Opendoor;

        public byte DoorIndex;
        protected override void ReadPacket(BinaryReader reader)
        {
            DoorIndex = reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(DoorIndex);
        }
    }
}
