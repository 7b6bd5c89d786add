/*
 * Rental packet sent by the owner, carrying two 32-bit integers, From and then To. Both methods
 * keep that order, so the eight bytes line up on each side.
 */
using System.IO;

namespace ClientPackets
{
    //Renting Feature
    //Sent by Owner to Rent Item to Other Player
    public sealed class DepositRentalItem : Packet
    {
        public override short Index => (short)ClientPacketIds.DepositRentalItem;

        /// <summary>
        /// Read and written in declaration order, From first and To second.
        /// </summary>
        public int From;
        public int To;

        protected override void ReadPacket(BinaryReader reader)
        {
            From = reader.ReadInt32();
            To = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(From);
            writer.Write(To);
        }
    }
}
