using System.IO;

namespace ClientPackets
{
    //Renting Feature
    //Tell server renting is active and send me a list of players that can rent from me 
    public sealed class ItemRentalRequest : Packet
    {
        /// <summary>
        /// Zero-byte body, so no player or item detail is sent; only the id matters.
        /// </summary>
        public override short Index => (short)ClientPacketIds.ItemRentalRequest;

        protected override void ReadPacket(BinaryReader reader)
        {

        }

        protected override void WritePacket(BinaryWriter writer)
        {

        }
    }
}
