/*
 * Renting packet sent by the renter that has no body; both methods are empty, so Index alone
 * carries the meaning.
 */
using System.IO;

namespace ClientPackets
{
    //Renting Feature
    //Sent by Renter Locking Item 
    public sealed class ItemRentalLockItem : Packet
    {
        public override short Index => (short)ClientPacketIds.ItemRentalLockItem;

        protected override void ReadPacket(BinaryReader reader)
        {

        }

        protected override void WritePacket(BinaryWriter writer)
        {

        }
    }
}
