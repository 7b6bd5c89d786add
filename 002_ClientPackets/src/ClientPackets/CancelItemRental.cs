using System.IO;

namespace ClientPackets
{
    //Renting Feature
    //Sent when any of the parties cancel the process
    public sealed class CancelItemRental : Packet
    {
        /// <summary>
        /// No fields; which party cancelled is not carried in the body.
        /// </summary>
        public override short Index => (short)ClientPacketIds.CancelItemRental;

        protected override void ReadPacket(BinaryReader reader)
        {

        }

        protected override void WritePacket(BinaryWriter writer)
        {

        }
    }
}
