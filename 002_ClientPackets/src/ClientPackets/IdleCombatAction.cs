/*
 * Client packet whose body is a single byte, ActionType, limiting it to 0 to 255.
 */
using System.IO;

namespace ClientPackets;

public sealed class IdleCombatAction : Packet
{
    public override short Index => (short)ClientPacketIds.IdleCombatAction;

    public byte ActionType;

    protected override void ReadPacket(BinaryReader reader)
    {
        ActionType = reader.ReadByte();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        writer.Write(ActionType);
    }
}
