/*
 * Rental packet carrying two 32-bit integers, From then To, in the same layout as
 * DepositRentalItem.
 */
using System.IO;

namespace ClientPackets
{
    public sealed class RetrieveRentalItem : Packet
    {
        public override short Index => (short)ClientPacketIds.RetrieveRentalItem;

        /// <summary>
        /// Both methods process From before To; swapping either order would exchange the two values
        /// on the wire.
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
