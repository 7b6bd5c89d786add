using System.IO;

namespace ClientPackets
{
    //Renting Feature
    //Tell server to start renting process sent fee i want to charge
    public sealed class ItemRentalFee : Packet
    {
        public override short Index => (short)ClientPacketIds.ItemRentalFee;
        /// <summary>
        /// Unsigned 32-bit, so the fee cannot be negative; its range is 0 to 4,294,967,295.
        /// </summary>
        public uint Amount;
        protected override void ReadPacket(BinaryReader reader)
        {

            Amount = reader.ReadUInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {

            writer.Write(Amount);
        }
    }
}
