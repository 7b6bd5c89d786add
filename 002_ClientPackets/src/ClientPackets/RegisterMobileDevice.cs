/*
 * Client packet carrying two length-prefixed strings, DeviceToken followed by Platform.
 */
using System.IO;

namespace ClientPackets;

public sealed class RegisterMobileDevice : Packet
{
    public override short Index => (short)ClientPacketIds.RegisterMobileDevice;

    public string DeviceToken = string.Empty;
    public string Platform = string.Empty;

    protected override void ReadPacket(BinaryReader reader)
    {
        DeviceToken = reader.ReadString();
        Platform = reader.ReadString();
    }

    /// <summary>
    /// Both fields start as empty strings, but if either is later set to null, BinaryWriter.Write
    /// throws here.
    /// </summary>
    protected override void WritePacket(BinaryWriter writer)
    {
        writer.Write(DeviceToken);
        writer.Write(Platform);
    }
}
