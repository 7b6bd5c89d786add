using System.IO;

namespace ClientPackets
{
    //Tell server i want to update rents window
    public sealed class GetRentedItems : Packet
    {
        /// <summary>
        /// Carries no fields; reading and writing consume zero bytes.
        /// </summary>
        public override short Index => (short)ClientPacketIds.GetRentedItems;
        protected override void ReadPacket(BinaryReader reader)
        {

        }

        protected override void WritePacket(BinaryWriter writer)
        {

        }
    }
}
