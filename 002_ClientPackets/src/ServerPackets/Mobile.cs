/*
 * Serializes the server-to-client packets for the mobile side: craft queue and farm status lists,
 * the idle task snapshot with its upgrade catalog, sync results, short success/message replies,
 * and the live idle combat frame. Each packet's WritePacket and ReadPacket must emit and consume
 * the same fields in the same order, because BinaryReader has no field tags and one misaligned
 * read shifts every later value. Collections travel as an Int32 count followed by that many
 * entries. Newer fields sit at the end and are guarded on the read side by end-of-stream checks or
 * one-byte markers, so a shorter payload parses with defaults for the missing tail.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ServerPackets
{
    /// <summary>
    /// Carries the craft queue as an Int32 count followed by each MobileCraftSlot in its own
    /// serialized form; ReadPacket appends to the existing Slots list rather than replacing it, so
    /// it expects a fresh instance.
    /// </summary>
    public sealed class CraftQueueStatus : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.CraftQueueStatus; } }

        public List<MobileCraftSlot> Slots = new List<MobileCraftSlot>();

        protected override void ReadPacket(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            // A count of zero skips the loop and leaves Slots empty.
            for (int i = 0; i < count; i++)
                Slots.Add(new MobileCraftSlot(reader));
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Slots.Count);
            foreach (var s in Slots) s.Save(writer);
        }
    }

    /// <summary>
    /// Same count-then-entries layout as the craft queue, with each plot parsed by MobileFarmPlot's
    /// reader constructor and written by its Save.
    /// </summary>
    public sealed class FarmStatus : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.FarmStatus; } }

        public List<MobileFarmPlot> Plots = new List<MobileFarmPlot>();

        protected override void ReadPacket(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                Plots.Add(new MobileFarmPlot(reader));
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Plots.Count);
            foreach (var p in Plots) p.Save(writer);
        }
    }

    /// <summary>
    /// One purchasable upgrade entry, carried inside IdleTaskStatus rather than sent alone; the
    /// reader constructor and Save mirror each other field for field.
    /// </summary>
    public sealed class IdleUpgradeEntry
    {
        public byte SkuId;
        public string Name = string.Empty;
        public string Description = string.Empty;
        public uint CreditCost;
        public int DurationDays;
        public byte Shelf;

        /// <summary>
        /// Parameterless constructor lets the sender fill the fields before calling Save.
        /// </summary>
        public IdleUpgradeEntry() { }

        public IdleUpgradeEntry(BinaryReader reader)
        {
            SkuId = reader.ReadByte();
            Name = reader.ReadString();
            Description = reader.ReadString();
            CreditCost = reader.ReadUInt32();
            DurationDays = reader.ReadInt32();
            // Shelf is read only while the underlying stream still has bytes, otherwise it stays
            // 0. The check looks at the whole stream, not this entry, so whenever more data
            // follows the entry the byte is always consumed.
            Shelf = reader.BaseStream.Position < reader.BaseStream.Length ? reader.ReadByte() : (byte)0;
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(SkuId);
            // Null strings are written as empty because BinaryWriter.Write(string) throws
            // ArgumentNullException on null; the reader therefore sees empty text, never null.
            writer.Write(Name ?? string.Empty);
            writer.Write(Description ?? string.Empty);
            writer.Write(CreditCost);
            writer.Write(DurationDays);
            // Shelf is always written, so entries produced by Save always carry the byte the
            // reader may look for.
            writer.Write(Shelf);
        }
    }

    /// <summary>
    /// Full snapshot of the idle task, its settings and entitlements. Fields up to AutoLootIntoBag
    /// are read unconditionally except the auto-cast priority list; MapFileName, the entitlements
    /// block and RepairCostMultiplier are read only when bytes remain, while WritePacket always
    /// writes all of them.
    /// </summary>
    public sealed class IdleTaskStatus : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.IdleTaskStatus; } }

        public byte TaskType;
        public string TaskName = string.Empty;
        public string ZoneId = string.Empty;
        public string ZoneDescription = string.Empty;
        public long AccumulatedReward;
        public long PendingExperience;
        public int AccumulatedKills;
        public int DeathCount;
        public bool IsPaused;
        public long StartedAtBinary;       // DateTime.UtcNow.ToBinary()
        public long LastAccruedBinary;     // DateTime.UtcNow.ToBinary()
        /// <summary>
        /// Declared here but first on the wire; only the order inside ReadPacket and WritePacket
        /// decides the layout, not the order of field declarations.
        /// </summary>
        public bool HasActiveTask;
        public List<IdleZoneEntry> AvailableZones = new List<IdleZoneEntry>();
        public List<byte> AutoCastSpells = new List<byte>();
        public List<byte> AutoCastPriority = new List<byte>();
        public List<string> RecentLogLines = new List<string>();

        // Live combat state.
        public ushort HP;
        public ushort MP;
        public bool LiveInWorld;
        public int HpPotionPercent;
        public int MpPotionPercent;
        public byte LootFilterMode;
        public bool StopOnNoPotions;
        public bool StopOnLowHp;
        public bool AutoResumeAfterDeath;
        public bool AutoLootIntoBag;

        // Appended map filename (for the mobile map pill, not a coordinate).
        public string MapFileName = string.Empty;

        // 1.67 — idle entitlements payload (appended with sentinel so 1.66 clients parse clean).
        public int DailyLimitSeconds;
        public int SecondsUsedToday;
        public List<string> ActiveEntitlements = new List<string>();
        public List<IdleUpgradeEntry> AvailableUpgrades = new List<IdleUpgradeEntry>();
        // 1.75 (Tier 7) — appended float; sentinel keeps 1.74 clients parsing clean.
        public float RepairCostMultiplier = 1f;

        protected override void ReadPacket(BinaryReader reader)
        {
            // Read order must match WritePacket exactly: flag, type byte, three strings, two Int64
            // totals, two Int32 counters, pause flag, two Int64 timestamps.
            HasActiveTask = reader.ReadBoolean();
            TaskType = reader.ReadByte();
            TaskName = reader.ReadString();
            ZoneId = reader.ReadString();
            ZoneDescription = reader.ReadString();
            AccumulatedReward = reader.ReadInt64();
            PendingExperience = reader.ReadInt64();
            AccumulatedKills = reader.ReadInt32();
            DeathCount = reader.ReadInt32();
            IsPaused = reader.ReadBoolean();
            StartedAtBinary = reader.ReadInt64();
            LastAccruedBinary = reader.ReadInt64();

            int zoneCount = reader.ReadInt32();
            // The list is replaced and presized to the count; a negative count makes the List
            // constructor throw ArgumentOutOfRangeException before any entry is read.
            AvailableZones = new List<IdleZoneEntry>(zoneCount);
            for (int i = 0; i < zoneCount; i++)
                AvailableZones.Add(new IdleZoneEntry(reader));

            int spellCount = reader.ReadInt32();
            AutoCastSpells = new List<byte>(spellCount);
            for (int i = 0; i < spellCount; i++)
                AutoCastSpells.Add(reader.ReadByte());

            // Auto-cast priority list, read only when bytes remain.
            AutoCastPriority = new List<byte>();
            // This guard only changes anything at the very end of the stream; a payload from
            // WritePacket always has the log list and combat fields after it, so this branch is
            // always taken.
            if (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                int priorityCount = reader.ReadInt32();
                for (int i = 0; i < priorityCount; i++)
                    AutoCastPriority.Add(reader.ReadByte());
            }

            int logCount = reader.ReadInt32();
            RecentLogLines = new List<string>(logCount);
            for (int i = 0; i < logCount; i++)
                RecentLogLines.Add(reader.ReadString());

            // These live combat fields have no guard, so the payload must include them; a stream
            // that ends here makes BinaryReader throw EndOfStreamException.
            HP = reader.ReadUInt16();
            MP = reader.ReadUInt16();
            LiveInWorld = reader.ReadBoolean();
            HpPotionPercent = reader.ReadInt32();
            MpPotionPercent = reader.ReadInt32();
            LootFilterMode = reader.ReadByte();
            StopOnNoPotions = reader.ReadBoolean();
            StopOnLowHp = reader.ReadBoolean();
            AutoResumeAfterDeath = reader.ReadBoolean();
            AutoLootIntoBag = reader.ReadBoolean();

            // Appended map filename for the mobile map pill; old clients ignore the tail.
            if (reader.BaseStream.Position < reader.BaseStream.Length)
                MapFileName = reader.ReadString();

            // 1.67 — appended entitlements payload with sentinel so old clients ignore the tail.
            if (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                // Reached when at least one byte remains after the map name; the block is then
                // read in full: two Int32 limits, a counted string list and a counted upgrade
                // list.
                DailyLimitSeconds = reader.ReadInt32();
                SecondsUsedToday = reader.ReadInt32();

                int ent = reader.ReadInt32();
                ActiveEntitlements = new List<string>(ent);
                for (int i = 0; i < ent; i++)
                    ActiveEntitlements.Add(reader.ReadString());

                // Each upgrade is parsed by IdleUpgradeEntry's reader constructor, whose Shelf
                // read depends on bytes left in the whole stream.
                int up = reader.ReadInt32();
                AvailableUpgrades = new List<IdleUpgradeEntry>(up);
                for (int i = 0; i < up; i++)
                    AvailableUpgrades.Add(new IdleUpgradeEntry(reader));
            }

            // 1.75 (Tier 7) — appended repair-cost multiplier.
            if (reader.BaseStream.Position + 4 <= reader.BaseStream.Length)
                RepairCostMultiplier = reader.ReadSingle();
        }

        /// <summary>
        /// Writes every section unconditionally, including the tail the reader treats as optional,
        /// so output from here round-trips all fields. TaskName, ZoneId, ZoneDescription and each
        /// log line are written without a null fallback and must be non-null; MapFileName and
        /// entitlement strings fall back to empty.
        /// </summary>
        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(HasActiveTask);
            writer.Write(TaskType);
            writer.Write(TaskName);
            writer.Write(ZoneId);
            writer.Write(ZoneDescription);
            writer.Write(AccumulatedReward);
            writer.Write(PendingExperience);
            writer.Write(AccumulatedKills);
            writer.Write(DeathCount);
            writer.Write(IsPaused);
            writer.Write(StartedAtBinary);
            writer.Write(LastAccruedBinary);

            writer.Write(AvailableZones.Count);
            foreach (var zone in AvailableZones)
                zone.Save(writer);
            writer.Write(AutoCastSpells.Count);
            foreach (var s in AutoCastSpells)
                writer.Write(s);
            // The priority count is written even when the list is empty (four zero bytes), keeping
            // the reader aligned for the log list that follows.
            writer.Write(AutoCastPriority.Count);
            foreach (var s in AutoCastPriority)
                writer.Write(s);
            writer.Write(RecentLogLines.Count);
            foreach (var line in RecentLogLines)
                writer.Write(line);

            writer.Write(HP);
            writer.Write(MP);
            writer.Write(LiveInWorld);
            writer.Write(HpPotionPercent);
            writer.Write(MpPotionPercent);
            writer.Write(LootFilterMode);
            writer.Write(StopOnNoPotions);
            writer.Write(StopOnLowHp);
            writer.Write(AutoResumeAfterDeath);
            writer.Write(AutoLootIntoBag);
            // Written with an empty fallback so the reader's MapFileName string read always finds
            // a valid length prefix.
            writer.Write(MapFileName ?? string.Empty);

            writer.Write(DailyLimitSeconds);
            writer.Write(SecondsUsedToday);
            writer.Write(ActiveEntitlements.Count);
            foreach (var e in ActiveEntitlements)
                writer.Write(e ?? string.Empty);
            writer.Write(AvailableUpgrades.Count);
            foreach (var u in AvailableUpgrades)
                u.Save(writer);

            // The final four bytes are the float the reader takes only when at least four bytes
            // remain.
            writer.Write(RepairCostMultiplier);
        }
    }

    /// <summary>
    /// Result of simulating a stretch of idle time: a fixed header of kills, gold, experience,
    /// simulated seconds and a report flag, then a counted list of log lines.
    /// </summary>
    public sealed class IdleSyncResult : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.IdleSyncResult; } }

        public int KillsGained;
        public long GoldGained;
        public long ExperienceGained;
        public int SecondsSimulated;
        public bool ShowOfflineReport;
        public List<string> LogLines = new List<string>();

        protected override void ReadPacket(BinaryReader reader)
        {
            KillsGained = reader.ReadInt32();
            GoldGained = reader.ReadInt64();
            ExperienceGained = reader.ReadInt64();
            SecondsSimulated = reader.ReadInt32();
            ShowOfflineReport = reader.ReadBoolean();
            // The count goes through ReadCount rather than a bare ReadInt32, while WritePacket
            // pairs it with a plain Int32 count.
            int count = ReadCount(reader, 1);
            LogLines = new List<string>(count);
            for (int i = 0; i < count; i++)
                LogLines.Add(reader.ReadString());
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(KillsGained);
            writer.Write(GoldGained);
            writer.Write(ExperienceGained);
            writer.Write(SecondsSimulated);
            writer.Write(ShowOfflineReport);
            // Log lines are written without a null fallback, so every entry must be a string.
            writer.Write(LogLines.Count);
            foreach (var line in LogLines)
                writer.Write(line);
        }
    }

    /// <summary>
    /// Success flag plus message; Message is written without a null fallback, so it must hold a
    /// string (empty is fine) before sending.
    /// </summary>
    public sealed class CompanionAttached : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.CompanionAttached; } }

        public bool Success;
        public string Message = string.Empty;

        protected override void ReadPacket(BinaryReader reader)
        {
            Success = reader.ReadBoolean();
            Message = reader.ReadString();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Success);
            writer.Write(Message);
        }
    }

    /// <summary>
    /// Same Boolean-then-string layout as CompanionAttached under its own packet id, with the same
    /// non-null rule for Message.
    /// </summary>
    public sealed class MobileActionResult : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.MobileActionResult; } }

        public bool Success;
        public string Message = string.Empty;

        protected override void ReadPacket(BinaryReader reader)
        {
            Success = reader.ReadBoolean();
            Message = reader.ReadString();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Success);
            writer.Write(Message);
        }
    }

    /// <summary>
    /// One frame of idle combat: a fixed core of session state, monster, player vitals, gains and
    /// counted events, followed by a chain of tagged extensions. The writer always emits markers 1,
    /// 2, 4, 5, 6 and 7 in that order; the reader checks each marker in sequence and stops at the
    /// first absent or unexpected one, leaving every later field at its default. Marker 3 is
    /// recognized only between the companions and Mp blocks, where its entries are consumed and
    /// discarded.
    /// </summary>
    public sealed class IdleCombatUpdate : Packet
    {
        public override short Index { get { return (short)ServerPacketIds.IdleCombatUpdate; } }

        public byte SessionState;
        public string StopReason = string.Empty;
        public string MonsterName = string.Empty;
        public ushort MonsterImage;
        public ushort MonsterLevel;
        public int MonsterHp;
        public int MonsterMaxHp;
        public ushort PlayerHp;
        public ushort PlayerMp;
        public ushort PlayerMaxHp;
        public ushort PlayerMaxMp;
        public int KillsGained;
        public long GoldGained;
        public long ExpGained;

        // Pet sprite (1.70 / Section 3.4) — appended with marker byte so 1.69 clients ignore the tail.
        public bool PetActive;
        public ushort PetMonsterImage;
        public int PetHp;
        public int PetMaxHp;
        /// <summary>
        /// Marker values must stay distinct and keep their place in the chain, since the reader
        /// compares each one byte against exactly one expected value.
        /// </summary>
        private const byte PetExtensionMarker = 1;

        // Companions — one per party slot (Luminous Portal group-idle rework).
        // Appended after the pet marker so 1.69 clients still parse cleanly.
        public List<IdleCombatCompanionEntry> Companions = new List<IdleCombatCompanionEntry>();
        private const byte CompanionExtensionMarker = 2;

        // Active buffs with remaining seconds so mobile renders a pill + countdown;
        // written after the player-buff marker.
        public List<IdleCombatBuffEntry> Buffs = new List<IdleCombatBuffEntry>();
        // Older buff block; its entries are skipped when present.
        private const byte BuffExtensionMarker = 3;

        // Per-companion Mp (1.72 Item 3) — appended after the companions block so the Companions
        // list keeps its original (pre-Mp-rework) binary layout. 1.71 clients skip the tail.
        private const byte CompanionMpExtensionMarker = 4;

        // Single Monster-slot poison indicator — mirrors the solo shell's
        // CombatAddDebuff(SpellPoison/CloakOfKill). Appended after the Mp marker so 1.72
        // clients skip the trailing byte; bit 0 = green poison, bit 1 = red (cloak of kill).
        private const byte MonsterDebuffExtensionMarker = 5;
        /// <summary>
        /// Both poison flags share one byte on the wire.
        /// </summary>
        public bool MonsterGreenPoison;
        public bool MonsterRedPoison;

        // Marker for the Buffs block, appended after the debuffs marker.
        private const byte PlayerBuffExtensionMarker = 6;

        // Per-companion slot buffs ("slot index" + that companion's buffs) so mobile shows the
        // right remaining-seconds pills on each companion card. Appended after the player-buff
        // block so older clients skip the entire sub-block.
        private const byte CompanionBuffExtensionMarker = 7;
        public List<IdleCombatCompanionBuffEntry> CompanionBuffs = new List<IdleCombatCompanionBuffEntry>();

        /// <summary>
        /// Combat events travel in the fixed core, before any extension marker.
        /// </summary>
        public List<IdleCombatEventEntry> Events = new List<IdleCombatEventEntry>();

        protected override void ReadPacket(BinaryReader reader)
        {
            SessionState = reader.ReadByte();
            StopReason = reader.ReadString();
            MonsterName = reader.ReadString();
            MonsterImage = reader.ReadUInt16();
            MonsterLevel = reader.ReadUInt16();
            MonsterHp = reader.ReadInt32();
            MonsterMaxHp = reader.ReadInt32();
            PlayerHp = reader.ReadUInt16();
            PlayerMp = reader.ReadUInt16();
            PlayerMaxHp = reader.ReadUInt16();
            PlayerMaxMp = reader.ReadUInt16();
            KillsGained = reader.ReadInt32();
            GoldGained = reader.ReadInt64();
            ExpGained = reader.ReadInt64();
            int eventCount = ReadCount(reader, 1);
            Events = new List<IdleCombatEventEntry>(eventCount);
            for (int i = 0; i < eventCount; i++)
                Events.Add(new IdleCombatEventEntry(reader));

            // Defaults so a 1.69 packet (no extension) parses with PetActive=false.
            PetActive = false;
            PetMonsterImage = 0;
            PetHp = 0;
            PetMaxHp = 0;
            // Companions and Buffs are replaced before any extension is read, so an early return
            // leaves them empty rather than holding entries from an earlier read of this instance.
            Companions = new List<IdleCombatCompanionEntry>();
            Buffs = new List<IdleCombatBuffEntry>();

            // No byte left after the events means no extensions at all.
            if (reader.BaseStream.Position >= reader.BaseStream.Length)
                return;

            // Any first marker other than the pet marker ends parsing, even if more data follows.
            byte marker = reader.ReadByte();

            // Optional pet extension (1.70): read 1 + 2 + 4 + 4 = 11 bytes if present.
            if (marker != PetExtensionMarker)
                return;

            // A truncated pet block is skipped entirely, so the read never fails partway through
            // it.
            if (reader.BaseStream.Position + 1 + 2 + 4 + 4 > reader.BaseStream.Length)
                return;

            PetActive = reader.ReadBoolean();
            PetMonsterImage = reader.ReadUInt16();
            PetHp = reader.ReadInt32();
            PetMaxHp = reader.ReadInt32();

            // Optional companions extension (1.71): a count-prefixed list.
            if (reader.BaseStream.Position >= reader.BaseStream.Length)
                return;

            // A byte other than the companion marker ends parsing with Companions left empty.
            if (reader.ReadByte() != CompanionExtensionMarker)
                return;

            int companionCount = reader.ReadInt32();
            Companions = new List<IdleCombatCompanionEntry>(companionCount);
            for (int i = 0; i < companionCount; i++)
                Companions.Add(new IdleCombatCompanionEntry(reader));

            // Optional older buffs block; its entries are read and skipped.
            if (reader.BaseStream.Position >= reader.BaseStream.Length)
                return;

            // This byte is either the old buff marker or already the Mp marker; it is kept in
            // buffMarker so the Mp check below works in both cases.
            byte buffMarker = reader.ReadByte();

            if (buffMarker == BuffExtensionMarker)
            {
                if (reader.BaseStream.Position + 4 > reader.BaseStream.Length)
                    return;

                // Entries are built only to move the stream past them; Buffs is filled later from
                // the player-buff block.
                int buffCount = reader.ReadInt32();
                for (int i = 0; i < buffCount; i++)
                    new IdleCombatBuffEntry(reader);

                if (reader.BaseStream.Position >= reader.BaseStream.Length)
                    return;

                // After the old block, the following byte replaces buffMarker so the Mp check sees
                // the marker that comes next.
                buffMarker = reader.ReadByte();
            }

            // Optional per-companion Mp extension (1.72 / Item 3).
            if (buffMarker != CompanionMpExtensionMarker)
                return;

            if (reader.BaseStream.Position + 4 > reader.BaseStream.Length)
                return;

            int mpListCount = reader.ReadInt32();
            for (int i = 0; i < mpListCount; i++)
            {
                // Each pair is 8 bytes, Mp then MaxMp as Int32; a short tail ends the loop quietly
                // instead of throwing.
                if (reader.BaseStream.Position + 8 > reader.BaseStream.Length)
                    break;

                int mp = reader.ReadInt32();
                int maxMp = reader.ReadInt32();
                // Pairs map to companions by position: pairs beyond Companions.Count are read and
                // dropped, and companions past the pair count are not touched here.
                if (i < Companions.Count)
                {
                    Companions[i].Mp = mp;
                    Companions[i].MaxMp = maxMp;
                }
            }

            // Optional Monster-slot debuff indicators (1.72 / poison pill).
            if (reader.BaseStream.Position >= reader.BaseStream.Length)
                return;

            if (reader.ReadByte() != MonsterDebuffExtensionMarker)
                return;

            if (reader.BaseStream.Position + 1 > reader.BaseStream.Length)
                return;

            // Example: flags 0x03 set both booleans, 0x02 sets only MonsterRedPoison, 0x00 clears
            // both.
            byte debuffFlags = reader.ReadByte();
            MonsterGreenPoison = (debuffFlags & 0x01) != 0;
            MonsterRedPoison = (debuffFlags & 0x02) != 0;

            // Optional player-buff extension.
            if (reader.BaseStream.Position >= reader.BaseStream.Length)
                return;

            if (reader.ReadByte() != PlayerBuffExtensionMarker)
                return;

            int playerBuffCount = ReadCount(reader, 9);
            Buffs = new List<IdleCombatBuffEntry>(playerBuffCount);
            for (int i = 0; i < playerBuffCount; i++)
                Buffs.Add(new IdleCombatBuffEntry(reader));

            // Optional companion-buff extension — one record per companion slot.
            if (reader.BaseStream.Position >= reader.BaseStream.Length)
                return;

            if (reader.ReadByte() != CompanionBuffExtensionMarker)
                return;

            int compBuffCount = ReadCount(reader, 10);
            CompanionBuffs = new List<IdleCombatCompanionBuffEntry>(compBuffCount);
            for (int i = 0; i < compBuffCount; i++)
            {
                // Each record is a slot byte followed by one buff, so a companion with several
                // buffs appears in several records sharing the same slot.
                var slot = reader.ReadByte();
                CompanionBuffs.Add(new IdleCombatCompanionBuffEntry
                {
                    Slot = slot,
                    Buff = new IdleCombatBuffEntry(reader)
                });
            }
        }

        /// <summary>
        /// Writes the core and then every extension with its marker, always in the order the reader
        /// expects; the old marker-3 block is never written. Companions goes out twice, full
        /// entries after marker 2 and Mp/MaxMp pairs after marker 4, both using the same Count so
        /// the reader's positional matching lines up.
        /// </summary>
        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(SessionState);
            // Empty fallbacks here keep BinaryWriter.Write(string) from throwing on null names.
            writer.Write(StopReason ?? string.Empty);
            writer.Write(MonsterName ?? string.Empty);
            writer.Write(MonsterImage);
            writer.Write(MonsterLevel);
            writer.Write(MonsterHp);
            writer.Write(MonsterMaxHp);
            writer.Write(PlayerHp);
            writer.Write(PlayerMp);
            writer.Write(PlayerMaxHp);
            writer.Write(PlayerMaxMp);
            writer.Write(KillsGained);
            writer.Write(GoldGained);
            writer.Write(ExpGained);
            writer.Write(Events.Count);
            foreach (var entry in Events)
                entry.Save(writer);
            writer.Write(PetExtensionMarker);
            writer.Write(PetActive);
            writer.Write(PetMonsterImage);
            writer.Write(PetHp);
            writer.Write(PetMaxHp);
            writer.Write(CompanionExtensionMarker);
            writer.Write(Companions.Count);
            foreach (var c in Companions)
                c.Save(writer);
            writer.Write(CompanionMpExtensionMarker);
            // Same count as the companion block above, so pair i lands on companion i when read
            // back.
            writer.Write(Companions.Count);
            foreach (var c in Companions)
            {
                writer.Write(c.Mp);
                writer.Write(c.MaxMp);
            }

            writer.Write(MonsterDebuffExtensionMarker);
            // Example: green only gives 0x01, red only 0x02, both 0x03.
            byte debuffFlags = 0;
            if (MonsterGreenPoison)
                debuffFlags |= 0x01;
            if (MonsterRedPoison)
                debuffFlags |= 0x02;
            writer.Write(debuffFlags);

            writer.Write(PlayerBuffExtensionMarker);
            writer.Write(Buffs.Count);
            foreach (var b in Buffs)
                b.Save(writer);

            writer.Write(CompanionBuffExtensionMarker);
            writer.Write(CompanionBuffs.Count);
            foreach (var b in CompanionBuffs)
            {
                // The slot byte goes first because the reader takes it before building the buff
                // entry.
                writer.Write(b.Slot);
                b.Buff.Save(writer);
            }
        }
    }
}
