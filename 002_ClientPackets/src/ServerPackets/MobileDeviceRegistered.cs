/*
 * Sends one Boolean telling the client whether its mobile device registration succeeded, written
 * and read as a single byte.
 */
using System;
using System.IO;

namespace ServerPackets
{
    public sealed class MobileDeviceRegistered : Packet
    {
        public override short Index
        {
            get { return (short)ServerPacketIds.MobileDeviceRegistered; }
        }

        public bool Success;

        protected override void ReadPacket(BinaryReader reader)
        {
            Success = reader.ReadBoolean();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Success);
        }
    }
}
