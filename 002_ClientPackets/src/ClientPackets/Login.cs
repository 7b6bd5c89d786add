/*
 * Carries the login request: two length-prefixed strings, account name first and password second,
 * both read back in that same order.
 */
using System.IO;

namespace ClientPackets;

/// <summary>
/// The account name, then the password, as two strings.
/// </summary>
public sealed class Login : Packet
{
    public override short Index => (short)ClientPacketIds.Login;

    public string AccountID = string.Empty;
    public string Password = string.Empty;

    protected override void ReadPacket(BinaryReader reader)
    {
        AccountID = reader.ReadString();
        Password = reader.ReadString();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        // Null fields go out as empty strings, so the reader always finds two strings.
        writer.Write(AccountID ?? string.Empty);
        writer.Write(Password ?? string.Empty);
    }
}
