/*
 * Asks the server to give one item the look of another: the target's UInt64 unique id, followed by
 * a whole serialized UserItem for the look.
 */
using System.IO;

namespace ClientPackets;

/// <summary>Gives the item TargetItemUniqueID the look of the known item TransmogifyItemtarget.</summary>
public sealed class TransmogifyItem : Packet
{
    public override short Index => (short)ClientPacketIds.TransmogifyItem;

    public ulong TargetItemUniqueID;
    public UserItem TransmogifyItemtarget = new UserItem();

    protected override void ReadPacket(BinaryReader reader)
    {
        TargetItemUniqueID = reader.ReadUInt64();
        // UserItem(reader) reads UniqueID, the ItemInfo and Look, in the order UserItem.Save
        // writes them.
        TransmogifyItemtarget = new UserItem(reader);
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        // A null look is written as a default UserItem, so the reader still finds a complete item.
        writer.Write(TargetItemUniqueID);
        (TransmogifyItemtarget ?? new UserItem()).Save(writer);
    }
}
