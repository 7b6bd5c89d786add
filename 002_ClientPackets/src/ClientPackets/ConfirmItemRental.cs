using System.IO;

namespace ClientPackets
{
    //Renting Feature
    //Sent By Owner To Confirm second stage of process
    public sealed class ConfirmItemRental : Packet
    {
        /// <summary>
        /// Zero-byte body; confirmation carries no fee, period or slot values.
        /// </summary>
        public override short Index => (short)ClientPacketIds.ConfirmItemRental;

        protected override void ReadPacket(BinaryReader reader)
        {

        }

        protected override void WritePacket(BinaryWriter writer)
        {

        }
    }
}
