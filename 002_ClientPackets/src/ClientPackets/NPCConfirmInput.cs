/*
 * NPC input packet with three fields in a fixed order: a uint NPCID, then PageName, then Value,
 * each string length-prefixed.
 */
using System.IO;

namespace ClientPackets
{
    public sealed class NPCConfirmInput : Packet
    {
        public override short Index => (short)ClientPacketIds.NPCConfirmInput;

        public uint NPCID;
        public string PageName;
        public string Value;

        protected override void ReadPacket(BinaryReader reader)
        {

            NPCID = reader.ReadUInt32();
            PageName = reader.ReadString();
            Value = reader.ReadString();
        }

        /// <summary>
        /// BinaryWriter.Write throws on a null string, so PageName and Value must both be set
        /// before this runs.
        /// </summary>
        protected override void WritePacket(BinaryWriter writer)
        {

            writer.Write(NPCID);
            writer.Write(PageName);
            writer.Write(Value);
        }
    }

}
