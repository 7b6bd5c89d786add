using System.IO;

namespace ClientPackets
{
    //Renting Feature
    //Sent by Owner Locking Rental Amount
    public sealed class ItemRentalLockFee : Packet
    {
        /// <summary>
        /// Carries no amount; among these packets only ItemRentalFee sends the fee value.
        /// </summary>
        public override short Index => (short)ClientPacketIds.ItemRentalLockFee;

        protected override void ReadPacket(BinaryReader reader)
        {

        }

        protected override void WritePacket(BinaryWriter writer)
        {

        }
    }
}
