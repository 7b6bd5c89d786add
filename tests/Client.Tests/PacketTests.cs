/*
 * Checks packet framing in both directions. Every concrete packet type in the ClientPackets and
 * ServerPackets namespaces is created by reflection, written with GetPacketBytes, read back with
 * ReceivePacket and then written again, byte for byte. A frame is a four-byte total length, a
 * two-byte packet index and the body; the Frame helper builds frames this way by hand to feed in
 * bad lengths, counts and indexes, which must raise InvalidDataException. Partial frames must
 * yield no packet and consume nothing. The last test checks that WeeklyLeaderboardRegistry finds
 * each board both by byte and by metric.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Shared;
using Xunit;

namespace Client.Tests
{
    public class PacketTests
    {
        /// <summary>
        /// Only types that are not abstract are taken, and each is made through its parameterless
        /// constructor, so a packet type without one would make Activator throw here.
        /// </summary>
        private static Packet[] AllPackets(string space) => typeof(Packet).Assembly.GetTypes()
            .Where(t => t.Namespace == space && !t.IsAbstract && typeof(Packet).IsAssignableFrom(t))
            .Select(t => (Packet)Activator.CreateInstance(t)).ToArray();

        private static Packet Read(byte[] frame, bool fromServer)
        {
            // fromServer tells ReceivePacket which side sent the frame. used must cover the whole
            // frame, so no trailing byte is left unread.
            Packet packet = Packet.ReceivePacket(frame, frame.Length, out int used, fromServer);
            Assert.Equal(frame.Length, used);
            return packet;
        }

        [Theory]
        [InlineData("ClientPackets", false)]
        [InlineData("ServerPackets", true)]
        public void EveryPacketIsMadeFromItsIndexAndRoundTrips(string space, bool fromServer)
        {
            Packet[] packets = AllPackets(space);
            Assert.NotEmpty(packets);
            foreach (Packet packet in packets)
            {
                // Fields without a default (NewCharacterSuccess.CharInfo) must be set before writing.
                foreach (FieldInfo field in packet.GetType().GetFields().Where(f => f.GetValue(packet) == null))
                    field.SetValue(packet, field.FieldType == typeof(string) ? "" : Activator.CreateInstance(field.FieldType));

                // The written bytes are the reference: the packet read back must write the very
                // same bytes, which also covers fields the asserts don't name.
                byte[] frame = packet.GetPacketBytes();
                Packet back = Read(frame, fromServer);
                Assert.IsType(packet.GetType(), back);
                Assert.Equal(frame, back.GetPacketBytes());
            }
        }

        [Fact]
        public void FilledListsAndTailsComeBackEqual()
        {
            // Lists, a buff nested inside a companion buff and a later bool are all filled, so a
            // field read out of order would shift the bytes after it.
            var update = new ServerPackets.IdleCombatUpdate { MonsterName = "Hen", MonsterRedPoison = true };
            update.Companions.Add(new IdleCombatCompanionEntry { Name = "Pet", Hp = 5, Mp = 7, MaxMp = 9 });
            update.Buffs.Add(new IdleCombatBuffEntry { Name = "Haste", RemainingSeconds = 30 });
            update.CompanionBuffs.Add(new IdleCombatCompanionBuffEntry { Slot = 1, Buff = new IdleCombatBuffEntry { Name = "Bless" } });
            var back = (ServerPackets.IdleCombatUpdate)Read(update.GetPacketBytes(), true);
            Assert.Equal(7, back.Companions[0].Mp);
            Assert.True(back.MonsterRedPoison);
            Assert.Equal("Bless", back.CompanionBuffs[0].Buff.Name);
            Assert.Equal(update.GetPacketBytes(), back.GetPacketBytes());
        }

        [Fact]
        public void FrameThatHasNotFullyArrivedWaits()
        {
            byte[] frame = new ClientPackets.Login { AccountID = "abc", Password = "pw" }.GetPacketBytes();
            byte[] twoFrames = frame.Concat(frame).ToArray();
            // Every length from 0 up to one byte short of a full frame must give null with nothing
            // consumed, so a caller can wait for more data and retry with the same buffer.
            for (int count = 0; count < frame.Length; count++)
            {
                Assert.Null(Packet.ReceivePacket(twoFrames, count, out int used, false));
                Assert.Equal(0, used);
            }
            // Three bytes of the second frame are present as well; only the first frame is taken,
            // and used stops at its end.
            var login = (ClientPackets.Login)Packet.ReceivePacket(twoFrames, frame.Length + 3, out int first, false);
            Assert.Equal(frame.Length, first);
            Assert.Equal("abc", login.AccountID);
        }

        [Fact]
        public void LargeAdminPayloadPassesTheFraming()
        {
            // 300 * 1024 = 307,200 bytes. The last byte is set to 9, so a read that was cut short
            // would differ at the tail.
            var admin = new ClientPackets.ServerAdmin { Op = 3, Payload = new byte[300 * 1024] };
            admin.Payload[admin.Payload.Length - 1] = 9;
            var back = (ClientPackets.ServerAdmin)Read(admin.GetPacketBytes(), false);
            Assert.Equal(admin.Payload, back.Payload);
        }

        private static byte[] Frame(ClientPacketIds index, Action<BinaryWriter> body)
        {
            // Builds a frame by hand: a zero placeholder for the length, the index as a short,
            // then the body. The placeholder is then overwritten with the whole length, header
            // included, so a body of 14 bytes gives a length of 20.
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(0);
            writer.Write((short)index);
            body(writer);
            byte[] data = stream.ToArray();
            BitConverter.GetBytes(data.Length).CopyTo(data, 0);
            return data;
        }

        [Fact]
        public void ServerAdminLengthOutOfRangeIsRefused()
        {
            // -1 and one past Packet.MaxPacketLength lie just outside the allowed payload length
            // on either side.
            foreach (int length in new[] { -1, Packet.MaxPacketLength + 1 })
            {
                // The length is the third field of the body, after a ushort and a uint; only the
                // length varies.
                byte[] frame = Frame(ClientPacketIds.ServerAdmin, w => { w.Write((ushort)1); w.Write(2u); w.Write(length); });
                Assert.Throws<InvalidDataException>(() => Read(frame, false));
            }
        }

        [Fact]
        public void ReadCountOutOfRangeIsRefused()
        {
            // Two bytes follow the count: three one-byte spells need more than remain.
            foreach (int count in new[] { -1, 3 })
            {
                byte[] frame = Frame(ClientPacketIds.SetIdleAutoCastPriority, w => { w.Write(count); w.Write((byte)4); w.Write((byte)5); });
                Assert.Throws<InvalidDataException>(() => Read(frame, false));
            }
        }

        [Fact]
        public void BadFrameLengthAndUnknownIndexAreRefused()
        {
            // Four bytes that declare a length of 5, fewer than the six bytes the length and index
            // take up, so the frame is refused rather than waited on.
            Assert.Throws<InvalidDataException>(() => Packet.ReceivePacket(BitConverter.GetBytes(5), 4, out _, false));
            // The index 999 is expected to match no client packet, while the frame around it is
            // otherwise well formed.
            byte[] unknown = Frame((ClientPacketIds)999, w => { });
            Assert.Throws<InvalidDataException>(() => Read(unknown, false));
        }
    }

    public class WeeklyLeaderboardRegistryTests
    {
        [Fact]
        public void ByteAndMetricFindTheSameDefinition()
        {
            // Ids 1 to 3, with the key and display name each one must carry.
            var expected = new[] { ((byte)1, "gold_earned", "Gold"), ((byte)2, "exp_earned", "Experience"), ((byte)3, "boss_kills", "Boss Kills") };
            foreach (var (id, key, name) in expected)
            {
                Assert.True(WeeklyLeaderboardRegistry.TryGet(id, out var byByte));
                Assert.True(WeeklyLeaderboardRegistry.TryGet((WeeklyLeaderboardMetric)id, out var byMetric));
                // Both lookups must return the same definition object, not equal copies.
                Assert.Same(byByte, byMetric);
                Assert.Equal(key, byByte.Key);
                Assert.Equal(name, byByte.DisplayName);
            }
            // Byte 0 has no definition.
            Assert.False(WeeklyLeaderboardRegistry.TryGet((byte)0, out _));
        }
    }
}
