using System.IO;

namespace ClientPackets
{
    //Renting Feature
    //Tell Server to Send period i want to rent item for
    public sealed class ItemRentalPeriod : Packet
    {
        public override short Index => (short)ClientPacketIds.ItemRentalPeriod;
        /// <summary>
        /// Unsigned, so a negative period cannot be encoded; zero days is still representable and
        /// not rejected here.
        /// </summary>
        public uint Days;
        protected override void ReadPacket(BinaryReader reader)
        {

            Days = reader.ReadUInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {

            writer.Write(Days);
        }
    }
}
