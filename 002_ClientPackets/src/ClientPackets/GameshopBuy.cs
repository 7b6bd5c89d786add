/*
 * Game shop purchase packet: a 32-bit GIndex followed by a one-byte Quantity, five bytes in all.
 * Both methods keep that order.
 */
using System.IO;

namespace ClientPackets
{
    public sealed class GameshopBuy : Packet
    {
        public override short Index => (short)ClientPacketIds.GameshopBuy;

        public int GIndex;
        /// <summary>
        /// As a byte, the quantity can only range from 0 to 255.
        /// </summary>
        public byte Quantity;

        protected override void ReadPacket(BinaryReader reader)
        {
            GIndex = reader.ReadInt32();
            Quantity = reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(GIndex);
            writer.Write(Quantity);
        }
    }
}
