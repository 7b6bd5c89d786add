/*
 * Idle guardrail settings sent as two 32-bit percentages, one LootFilterMode byte and four
 * booleans, each written as one byte. That makes 13 bytes in all.
 */
using System.IO;

namespace ClientPackets;

public sealed class SetIdleGuardrails : Packet
{
    public override short Index => (short)ClientPacketIds.SetIdleGuardrails;

    public int HpPotionPercent;
    public int MpPotionPercent;
    public byte LootFilterMode;
    public bool StopOnNoPotions;
    public bool StopOnLowHp;
    public bool AutoResumeAfterDeath;
    public bool AutoLootIntoBag;

    /// <summary>
    /// The field order here must match WritePacket exactly, because the fields carry no tags;
    /// swapping two booleans would swap their meanings on the other side.
    /// </summary>
    protected override void ReadPacket(BinaryReader reader)
    {
        HpPotionPercent = reader.ReadInt32();
        MpPotionPercent = reader.ReadInt32();
        LootFilterMode = reader.ReadByte();
        StopOnNoPotions = reader.ReadBoolean();
        StopOnLowHp = reader.ReadBoolean();
        AutoResumeAfterDeath = reader.ReadBoolean();
        AutoLootIntoBag = reader.ReadBoolean();
    }

    protected override void WritePacket(BinaryWriter writer)
    {
        writer.Write(HpPotionPercent);
        writer.Write(MpPotionPercent);
        writer.Write(LootFilterMode);
        writer.Write(StopOnNoPotions);
        writer.Write(StopOnLowHp);
        writer.Write(AutoResumeAfterDeath);
        writer.Write(AutoLootIntoBag);
    }
}
