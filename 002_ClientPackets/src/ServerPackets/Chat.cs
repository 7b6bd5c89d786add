/*
 * Carries one server chat line as a single length-prefixed string.
 */
using System.IO;

namespace ServerPackets
{
    /// <summary>A line for the player's chat box, as one string.</summary>
    public sealed class Chat : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.Chat; } }

        public string Message = string.Empty;

        protected override void ReadPacket(BinaryReader reader)
        {
            Message = reader.ReadString();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            // A null Message is written as an empty string, so the frame never lacks the field.
            writer.Write(Message ?? string.Empty);
        }
    }
}
