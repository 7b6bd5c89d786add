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
    public const int HeaderLength = 6;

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
