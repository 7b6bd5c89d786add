/*
 * Defines the server replies for the connection, account, login, character selection and
 * game-start flow. Each packet returns a fixed id through Index and mirrors its fields in
 * ReadPacket and WritePacket, most carrying a single result or reason byte whose meaning is set by
 * the code that handles it. The ban replies share one layout, a reason string followed by an
 * expiry time as an Int64 DateTime binary value, and the character list and new-character replies
 * embed SelectInfo records serialized by that type.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ServerPackets
{
    /// <summary>
    /// Heartbeat with one Int64 Time value; ReadPacket and WritePacket move exactly eight bytes.
    /// </summary>
    public sealed class KeepAlive : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.KeepAlive; } }
        public long Time;

        public KeepAlive()
        {
        }

        protected override void ReadPacket(BinaryReader reader)
        {
            Time = reader.ReadInt64();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Time);
        }
    }

    /// <summary>
    /// The body is empty: the packet id alone carries the meaning, so both read and write do
    /// nothing.
    /// </summary>
    public sealed class Connected : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.Connected; } }

        public Connected()
        {
        }

        protected override void ReadPacket(BinaryReader reader)
        {
        }

        protected override void WritePacket(BinaryWriter writer)
        {
        }
    }

    /// <summary>
    /// Single result byte in reply to the client's version check.
    /// </summary>
    public sealed class ClientVersion : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.ClientVersion; } }
        public byte Result;

        public ClientVersion()
        {
        }

        protected override void ReadPacket(BinaryReader reader)
        {
            Result = reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Result);
        }
    }

    /// <summary>
    /// Single reason byte; the packet has no text, so any message shown for it is chosen by the
    /// receiver.
    /// </summary>
    public sealed class Disconnect : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.Disconnect; } }
        public byte Reason;

        public Disconnect()
        {
        }

        protected override void ReadPacket(BinaryReader reader)
        {
            Reason = reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Reason);
        }
    }

    /// <summary>
    /// One result byte; the same layout is used by ChangePassword, Login, NewCharacter and
    /// DeleteCharacter under their own ids.
    /// </summary>
    public sealed class NewAccount : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.NewAccount; } }
        public byte Result;

        public NewAccount()
        {
        }

        protected override void ReadPacket(BinaryReader reader)
        {
            Result = reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Result);
        }
    }

    public sealed class ChangePassword : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.ChangePassword; } }
        public byte Result;

        public ChangePassword()
        {
        }

        protected override void ReadPacket(BinaryReader reader)
        {
            Result = reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Result);
        }
    }

    /// <summary>
    /// Reason comes before the expiry on the wire in both methods; Reason is written without a null
    /// fallback and must be non-null.
    /// </summary>
    public sealed class ChangePasswordBanned : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.ChangePasswordBanned; } }
        public DateTime ExpiryDate;
        public string Reason = string.Empty;

        public ChangePasswordBanned()
        {
        }

        protected override void ReadPacket(BinaryReader reader)
        {
            Reason = reader.ReadString();
            // DateTime.FromBinary restores the value produced by ToBinary, including its
            // DateTimeKind, so a UTC expiry stays UTC after the round trip.
            ExpiryDate = DateTime.FromBinary(reader.ReadInt64());
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Reason);
            writer.Write(ExpiryDate.ToBinary());
        }
    }

    public sealed class Login : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.Login; } }
        public byte Result;

        public Login()
        {
        }

        protected override void ReadPacket(BinaryReader reader)
        {
            Result = reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Result);
        }
    }

    /// <summary>
    /// Same reason-then-expiry layout as ChangePasswordBanned, so the two must change together if
    /// either does.
    /// </summary>
    public sealed class LoginBanned : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.LoginBanned; } }
        public DateTime ExpiryDate;
        public string Reason = string.Empty;

        public LoginBanned()
        {
        }

        protected override void ReadPacket(BinaryReader reader)
        {
            Reason = reader.ReadString();
            ExpiryDate = DateTime.FromBinary(reader.ReadInt64());
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Reason);
            writer.Write(ExpiryDate.ToBinary());
        }
    }

    /// <summary>
    /// Character list as an Int32 count then one SelectInfo per character; ReadPacket appends to
    /// Characters, so a count of zero leaves it empty.
    /// </summary>
    public sealed class LoginSuccess : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.LoginSuccess; } }
        public List<SelectInfo> Characters = new List<SelectInfo>();

        public LoginSuccess()
        {
        }

        protected override void ReadPacket(BinaryReader reader)
        {
            int count = reader.ReadInt32();

            for (int i = 0; i < count; i++)
                Characters.Add(new SelectInfo(reader));
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Characters.Count);
            for (int i = 0; i < Characters.Count; i++)
                Characters[i].Save(writer);
        }
    }

    public sealed class NewCharacter : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.NewCharacter; } }
        public byte Result;

        public NewCharacter()
        {
        }

        protected override void ReadPacket(BinaryReader reader)
        {
            Result = reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Result);
        }
    }

    /// <summary>
    /// CharInfo has no initializer, so it must be assigned before WritePacket; calling Save on a
    /// null CharInfo throws NullReferenceException.
    /// </summary>
    public sealed class NewCharacterSuccess : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.NewCharacterSuccess; } }
        public SelectInfo CharInfo;

        public NewCharacterSuccess()
        {
        }

        protected override void ReadPacket(BinaryReader reader)
        {
            CharInfo = new SelectInfo(reader);
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            CharInfo.Save(writer);
        }
    }

    public sealed class DeleteCharacter : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.DeleteCharacter; } }
        public byte Result;

        public DeleteCharacter()
        {
        }

        protected override void ReadPacket(BinaryReader reader)
        {
            Result = reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Result);
        }
    }

    /// <summary>
    /// Int32 index of the removed character, four bytes on the wire.
    /// </summary>
    public sealed class DeleteCharacterSuccess : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.DeleteCharacterSuccess; } }
        public int CharacterIndex;

        public DeleteCharacterSuccess()
        {
        }

        protected override void ReadPacket(BinaryReader reader)
        {
            CharacterIndex = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(CharacterIndex);
        }
    }

    /// <summary>
    /// Result byte then a Resolution Int32; both are always sent, whatever Result holds.
    /// </summary>
    public sealed class StartGame : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.StartGame; } }
        public byte Result;
        public int Resolution;

        public StartGame()
        {
        }

        protected override void ReadPacket(BinaryReader reader)
        {
            Result = reader.ReadByte();
            Resolution = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Result);
            writer.Write(Resolution);
        }
    }

    /// <summary>
    /// Uses the same reason-then-expiry layout as the other ban replies.
    /// </summary>
    public sealed class StartGameBanned : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.StartGameBanned; } }
        public DateTime ExpiryDate;
        public string Reason = string.Empty;

        public StartGameBanned()
        {
        }

        protected override void ReadPacket(BinaryReader reader)
        {
            Reason = reader.ReadString();
            ExpiryDate = DateTime.FromBinary(reader.ReadInt64());
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Reason);
            writer.Write(ExpiryDate.ToBinary());
        }
    }

    /// <summary>
    /// The wait is given as an Int64 count of milliseconds.
    /// </summary>
    public sealed class StartGameDelay : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.StartGameDelay; } }
        public long Milliseconds;

        public StartGameDelay()
        {
        }

        protected override void ReadPacket(BinaryReader reader)
        {
            Milliseconds = reader.ReadInt64();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Milliseconds);
        }
    }
}
