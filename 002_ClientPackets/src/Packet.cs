using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Base of every wire message. A frame is an Int32 length (the whole frame, these four bytes
/// included), the Int16 Index, then the body that WritePacket writes.
/// </summary>
public abstract class Packet
{
    /// <summary>Largest body a frame may carry; admin payloads run far above 64 KB.</summary>
    public const int MaxPacketLength = 16 * 1024 * 1024;
    private const int HeaderLength = 6;

    private static readonly Dictionary<short, Func<Packet>> ClientTypes = Factory("ClientPackets");
    private static readonly Dictionary<short, Func<Packet>> ServerTypes = Factory("ServerPackets");

    public abstract short Index { get; }

    protected abstract void ReadPacket(BinaryReader reader);
    protected abstract void WritePacket(BinaryWriter writer);

    private static Dictionary<short, Func<Packet>> Factory(string space)
    {
        return typeof(Packet).Assembly.GetTypes()
            .Where(t => t.Namespace == space && !t.IsAbstract && typeof(Packet).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
            .Select(t => (Func<Packet>)(() => (Packet)Activator.CreateInstance(t)))
            .ToDictionary(make => make().Index);
    }

    /// <summary>Makes the packet with this index: a client packet, or a server one when fromServer.</summary>
    public static Packet Create(short index, bool fromServer)
    {
        return (fromServer ? ServerTypes : ClientTypes).TryGetValue(index, out Func<Packet> make) ? make() : null;
    }

    public byte[] GetPacketBytes()
    {
        using MemoryStream stream = new MemoryStream();
        using BinaryWriter writer = new BinaryWriter(stream);
        writer.Write(0);
        writer.Write(Index);
        WritePacket(writer);
        writer.Flush();
        byte[] data = stream.ToArray();
        BitConverter.GetBytes(data.Length).CopyTo(data, 0);
        return data;
    }

    /// <summary>
    /// Reads the first frame of data[0..count). Returns null, with used 0, while the frame has not
    /// fully arrived; a length out of range or an unknown index throws InvalidDataException.
    /// </summary>
    public static Packet ReceivePacket(byte[] data, int count, out int used, bool fromServer)
    {
        used = 0;
        if (count < 4) return null;
        int length = BitConverter.ToInt32(data, 0);
        if (length < HeaderLength || length - HeaderLength > MaxPacketLength)
            throw new InvalidDataException("Packet length out of range: " + length);
        if (count < length) return null;

        short index = BitConverter.ToInt16(data, 4);
        Packet packet = Create(index, fromServer) ?? throw new InvalidDataException("Unknown packet index: " + index);
        // The reader ends exactly at this frame's end, so optional tails see only their own bytes.
        using (BinaryReader reader = new BinaryReader(new MemoryStream(data, HeaderLength, length - HeaderLength, false)))
            packet.ReadPacket(reader);
        used = length;
        return packet;
    }

    /// <summary>
    /// Reads frames from the stream until it ends, handing on each packet as its frame completes.
    /// A bad frame throws InvalidDataException.
    /// </summary>
    public static void ReadStream(Stream stream, bool fromServer, Action<Packet> received)
    {
        byte[] buffer = new byte[8192];
        int count = 0;
        while (true)
        {
            if (count == buffer.Length) Array.Resize(ref buffer, buffer.Length * 2);
            int read = stream.Read(buffer, count, buffer.Length - count);
            if (read <= 0) return;
            count += read;

            Packet packet;
            while ((packet = ReceivePacket(buffer, count, out int used, fromServer)) != null)
            {
                count -= used;
                Buffer.BlockCopy(buffer, used, buffer, 0, count);
                received(packet);
            }
        }
    }

    /// <summary>Reads an Int32 count, refusing one that is negative or needs more bytes than remain.</summary>
    protected static int ReadCount(BinaryReader reader, int minBytesPerItem)
    {
        int count = reader.ReadInt32();
        long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
        if (count < 0 || (long)count * minBytesPerItem > remaining)
            throw new InvalidDataException("Item count out of range: " + count);
        return count;
    }
}
