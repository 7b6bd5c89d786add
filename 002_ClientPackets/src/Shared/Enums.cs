/*
 * Defines the shared enumerations and constants that give names to game values: buff kinds, map
 * cells, classes, item grades and types, stats, milestones, languages, idle modes, directions, and
 * the numeric IDs of client and server packets. The file has no methods and no state. Each enum
 * only maps names to numbers, so a stored or transmitted number keeps its meaning only while the
 * member's value stays the same. The enums marked as flags combine their members bitwise.
 * IdleFeatures holds compile-time switches. The System import supplies the Flags attribute used on
 * several enums.
 */
using System;

namespace Shared;

/// <summary>
/// Most members take implicit values, so inserting, removing or reordering a member renumbers every
/// later member up to the next explicit value. Only the members at 100 and 400 have fixed numbers.
/// </summary>
public enum BuffType
{
    /// <summary>
    /// None is 0, the default of an unset BuffType field. The implicit run 0–99 ends at
    /// InstantPotTimer, so adding one member anywhere from here to InstantPotTimer pushes
    /// InstantPotTimer to 100. That value duplicates GameMaster, and the compiler allows duplicate
    /// enum values without an error.
    /// </summary>
    None,
    TemporalFlux,
    Hiding,
    Shroud,
    Haste,
    SwiftFeet,
    Fury,
    SoulShield,
    BlessedArmour,
    LightBody,
    UltimateEnhancer,
    FreedomOfMovement,
    RequiemOfFenris,
    LayHands,
    KnightsVowBuff,
    KnightsVowDebuff,
    KnightsShieldBuff,
    KnightsShieldDebuff,
    IronMaidenBuff,
    IronMaidenDebuff,
    ZinorsBlessing,
    HolyGround,
    Bless,
    ProtectionField,
    BrutalStrikes,
    HeartOfStone,
    Barbarian,
    PowerSurge,
    SteelCore,
    FrostShield,
    PowerSurgeActive,
    SteelCoreActive,
    FrostShieldActive,
    DefyDeath,
    DefyDeathActive,
    VolrunsFury,
    DivineProtection,
    BattleFervor,
    Rage,
    Frenzy,

    /// <summary>
    /// LastBreath is 40; the count carries on from Frenzy at 39 across the blank line.
    /// </summary>
    LastBreath,
    LastBreathDamage,
    AuraOfThorns,
    InvisibleCuirass,
    Curse,
    Enfeeblement,
    MoonLight,
    DarkBody,
    Concentration,
    VampireShot,
    PoisonShot,
    CounterAttack,
    MentalState,
    EnergyShield,
    MagicBooster,
    PetEnhancer,
    ImmortalSkin,
    MagicShield,
    HolyShieldSelf,
    HolyShield,
    BlessedShield,
    ClericShield,
    Fealty,
    DebuffFealty,
    ZinorsRebirth,
    ZinorsRebirthActive,
    SolariShield,
    HexdronsDistractionTimer,
    JerlotsStomp,
    TheWarBox,
    RetributionEmpowerment,
    RelentlessEndurance,
    RelentlessEndurancePassive,
    AnointedAura,
    AnointedAuraSelf,
    SmitefulAura,
    SmitefulAuraSelf,
    Fanaticism,
    FanaticismSelf,
    DeathWatch,
    DeathWatchSave,
    BladeOfPlague,
    BeltOfAbsolution,
    LuckyCoin0,
    LuckyCoin1,
    LuckyCoin2,
    LuckyCoin3,
    LuckyCoin4,
    Jarngreipr,
    BootsOfHaste,
    FenrissLivingMantle,
    BeltOfTheRift,
    PhantomBoots,
    MirrorOfDimensions,
    RepulsiveMask,
    HexdronsDiversion,
    GraspingRing,
    FeintBelt,
    SoulStone,
    InstantPotTimer,
    /// <summary>
    /// The explicit value restarts the count here, past the last member, so that no value is
    /// shared: 0 to 99 are the members above and 100 on the members from GameMaster. The next six
    /// members are 401 to 406.
    /// </summary>
    HornedArcherBuff = 400,
    ColdArcherBuff,
    GeneralMeowMeowShield,
    RhinoPriestDebuff,
    PowerBeadBuff,
    HornedWarriorShield,
    HornedCommanderShield,

    /// <summary>
    /// Counting on from 100, this run reaches Agility at 174, Impact at 200, RunestoneMatrix at 271
    /// and CalmMind at 383, and ends with ElementalBarrier at 388. Eleven more members fit, taking
    /// 389 to 399. A twelfth would land on 400 and share HornedArcherBuff's value, and the compiler
    /// would not report it.
    /// </summary>
    GameMaster = 100,
    General,
    Exp,
    Drop,
    Gold,
    BagWeight,
    Transform,
    RelationshipEXP,
    Mentee,
    Mentor,
    Guild,
    Prison,
    Rested,
    MeditativeAura,
    MeditativeAuraSelf,
    BerserkersCharge,
    StalwartShield,
    LayHandsActive,
    ForgedBond,
    ForgedBondSelf,
    FastRun,
    EtherealStep,
    EtherealStepTele,
    EtherealStepPassive,
    AimedShotCooldown,
    PowerShotCooldown,
    GraspingShotCooldown,
    IceShotCooldown,
    ReactiveHealing,
    ReactiveHealingSelf,
    ManaBurn,
    DimVision,
    CreateRefreshmentsCD,
    Blindness,
    SteadfastAura,
    SteadfastAuraSelf,
    TheHunt,
    TheGauntlet,
    BloodBather,
    Silence,
    Antidote,
    Immortal,
    ObscuringMist,
    GravitationSinkholeCoolDown,
    LionDance,
    SoulScythe,
    DaggerFlurry,
    ConcussiveBurst,
    ConcussiveBurstDebuff,
    HardenedCore,
    BladeOfShock,
    BladeRite,
    ConsecutiveShots,
    ConsecutiveShotsSelf,
    TorrentialRainCoolDown,
    BlessingOfTheForgeCoolDown,
    NimbleFingers,
    SteepedInMagic,
    StrengthenedBack,
    GnarledArms,
    Finesse,
    SmithysPhysique,
    GreenFinger,
    HardenedBody,
    OreStorage,
    DwarvenStout,
    CraftedImpact,
    CraftedMagic,
    CraftedTaoist,
    CraftedStorm,
    CraftedHealthAid,
    CraftedManaAid,
    CraftedDefence,
    CraftedMagicDefence,

    Agility,
    Accuracy,
    HPDrain,
    MagicResist,
    PoisonResist,
    PoisonReocvery,
    Slow,
    PoisonAttack,
    HPRegen,
    MPRegen,
    Weight,
    CriticalRate,
    CriticalDamage,

    CraftedAgility,
    CraftedAccuracy,
    CraftedHPDrain,
    CraftedMagicResist,
    CraftedPoisonResist,
    CraftedPoisonReocvery,
    CraftedSlow,
    CraftedPoisonAttack,
    CraftedHPRegen,
    CraftedMPRegen,
    CraftedWeight,
    CraftedCriticalRate,
    CraftedCriticalDamage,

    Impact,
    Magic,
    Taoist,
    Storm,
    HealthAid,
    ManaAid,
    Defence,
    MagicDefence,
    WonderDrug,
    Knapsack,
    Lucky,
    PassWithoutATrace,
    SlayingBlades,
    Alacrity,
    AlacrityActive,
    ImprovedCritical,
    MagicBlood,
    BoundEquipment,

    InnateMagic,
    EldritchStrike,
    EldritchStrikeDebuff,
    WarMagic,

    WriteMagic,
    StayWithMe,
    Tactician,
    FearsomePresence,
    ThickOfIt,
    ThickOfItActive,
    BlessingOfTheForge,
    BlessingOfTheForgeSelf,
    OathOfProtection,
    GloriousBounty,
    LegendaryFeast,
    LegendaryFeastCoolDown,
    BloodBond,
    HemoglobinParasite,
    BloodPerception,
    SoulBind,
    LifeVesselActive,
    LifeVessel,
    UnstableAnomaly,
    UnstableAnomalyActive,
    MagicalNegationAura,
    MagicalNegationAuraCastedBuffCooldown,
    WildMagic,
    WildMagic2,
    TemporalWarp,
    MirrorImage,
    MirrorImagePassive,
    EvasiveManeuver,
    EvasiveManeuverCooldown,
    EvasiveManeuverPassive,
    ShadowSwap,
    ShadowSwapPassive,
    CounterSpell,
    CounterSpellSave,
    SiegeMode,
    PlagueLord,
    BattleStandard,
    WarpSpeed,
    Disarm,
    Crippled,
    UpCloseAndPersonal,
    Session,
    OneMoreRun,
    BeastUprising,
    HuntersSeason,
    PlayerKiller,
    SurvivalInstinct,
    AscensionBuff,
    LMSAward,
    // Crafting Building Buffs
    RunestoneMatrix,
    ApprenticesFocus,
    MaterialEfficiency,
    SteadyHands,
    MasterCrafter,
    InspiredCreation,
    BulkProduction,
    LegendaryTouch,
    TimeWarpCrafting,
    AncientKnowledge,
    PerfectImbuement,
    DismantlersEye,
    // Crafter Specialization Buffs
    ResourcefulCrafter,
    EmergencyRepairs,
    ApprenticeNetwork,
    PortableWorkshop,
    QualityAssurance,
    MerchantsReputation,
    BattleCraftsman,
    MasterworkAura,
    LegendaryArtisan,
    // Miner Buffs
    KeenEye,
    EfficientExtraction,
    IronGrip,
    VeinSense,
    DeepPockets,
    LuckyStrike,
    GemFinder,
    VeteransResistance,
    Motherlode,
    MasterProspector,
    // Defender Buffs
    UnshakeableCore,
    TunnelVision,
    StoneSkin,
    EarthsBlessing,
    SeismicAwareness,
    TectonicResilience,
    GemstoneLuck,
    MountainsEndurance,
    OreTransmutation,
    EarthWarden,
    // Blacksmith Buffs
    ForgeAffinity,
    TemperedSteel,
    PreciseHammering,
    ReinforcedEdges,
    HeatTreatment,
    MasterworkForging,
    AnvilsBlessing,
    LegendaryBlacksmith,
    SoulBinding,
    RunicInscription,
    // Forger Buffs
    CombatForger,
    WeaponSynergy,
    ArmorExpertise,
    CriticalTempering,
    ForgesFury,
    BlacksmithsPride,
    Metallurgist,
    AnvilsEcho,
    WeaponMaster,
    Titanforged,
    // Naturalist Buffs
    NaturesBounty,
    BotanicalKnowledge,
    SwiftHarvest,
    RareBloom,
    EssenceExtraction,
    SymbioticGrowth,
    ToxicImmunity,
    HerbalistsWisdom,
    LivingGarden,
    // Mushroomist Buffs
    AlchemicalMastery,
    NaturalRemedy,
    AntidoteBlood,
    HerbalAlchemy,
    DruidsGift,
    PoisonersTouch,
    HerbalistsClarity,
    NaturesShield,
    SymbioticLink,
    WildernessSurvival,
    Lifeblood,
    // Angler Buffs
    PatientAngler,
    LuckyLine,
    MasterBaiter,
    DeepSeaExperience,
    TrophyHunter,
    FishWhisperer,
    AquaticSense,
    NetMastery,
    LegendaryCatch,
    OceansBlessing,
    // FishingAngler Buffs
    PatientMind,
    AnglersReflexes,
    AquaticAdaptation,
    FishersCalm,
    DeepFocus,
    TidalFortune,
    MaritimeResilience,
    LuckyCatchCombat,
    OceansBounty,
    SeaSerpentsBlessing,
    // Master/Ascension Active Buffs
    QualityAssuranceActive,
    ForgesFuryActive,
    // Ascension – Berserker (3rd Job)
    Conviction,
    ShieldOfFaith,
    ZinorsShield,
    DelayDamage,
    SureStrike,
    // Ascension – Swordsman (3rd Job)
    Charge,
    PhazeShift,
    HandOfVirtue,
    CelestialShield,
    // Ascension – Monk (3rd Job)
    CalmMind,

    InstantHealCooldown,
    Newbie,
    ClearRing,
    // Faction Skills
    Skill,
    // Elemental Barrier
    ElementalBarrier,
}

public enum CellAttribute : byte
{
    /// <summary>
    /// Walk is 0 and so the default of an unset CellAttribute. The byte base type limits this enum
    /// to values 0–255.
    /// </summary>
    Walk,
    HighWall,
    LowWall
}

[Flags]
public enum GMOptions : byte
{
    /// <summary>
    /// Members combine with the bitwise OR operator; for example, GameMaster | Superman is 5. Test
    /// a member with a bitwise AND or with HasFlag. HasFlag(None) is always true because None is 0.
    /// </summary>
    None = 0,
    GameMaster = 1 << 0,
    Observer = 1 << 1,
    Superman = 1 << 2
}

[Flags]
public enum LevelEffects : byte
{
    /// <summary>
    /// These flags combine the same way; for example, Mist | BlueDragon is 5 and all three together
    /// make 7.
    /// </summary>
    None = 0,
    Mist = 1 << 0,
    RedDragon = 1 << 1,
    BlueDragon = 1 << 2
}

public enum MirGender : byte
{
    Male,
    Female
}

public enum MirClass : byte
{
    /// <summary>
    /// Values run 0–19 in declaration order. Warrior, Wizard and Taoist are 0, 1 and 2, matching
    /// HeroClass, so a cast between the two enums maps those three by name.
    /// </summary>
    Warrior,
    Wizard,
    Taoist,
    Assassin,
    Archer,
    Barbarian,
    Knight,
    Cleric,
    Paladin,
    Magus,
    Cryomancer,
    Rogue,
    ArcaneTrickster,
    Arbalester,
    HorizonWalker,
    EldritchKnight,
    Sanguinemancer,
    WildMage,
    Commander,
    BattleSmith
}

public enum HeroClass : byte
{
    /// <summary>
    /// A cast from HeroClass to MirClass keeps the class name. A MirClass value above 2 cast to
    /// HeroClass gives a number with no named member.
    /// </summary>
    Warrior,
    Wizard,
    Taoist
}

public enum ItemGrade : byte
{
    /// <summary>
    /// None is 0 and the default. The values follow declaration order, so comparing grades with
    /// &lt; or &gt; follows that order. For example, Superior (9) is greater than Artifact (5).
    /// </summary>
    None,
    Common,
    Rare,
    Legendary,
    Mythical,
    Artifact,
    ItemGradeBlessingOfTheForge,
    Peerless,
    VeryRare,
    Superior,
}

/// <summary>What an item is, and so where it is worn.</summary>
public enum ItemType : byte
{
    /// <summary>
    /// Nothing is 0, so the default of an unset ItemType is no type.
    /// </summary>
    Nothing,
    Weapon,
    Armour,
    Necklace,
    Bracelet,
    Ring,
    Artefact,
    Horse,
    Pets,
}

/// <summary>The special powers an item may have; an item with any is unique.</summary>
[System.Flags]
public enum SpecialItemMode : short
{
    /// <summary>
    /// The highest flag, Artifact, is 1 &lt;&lt; 12 in a signed 16-bit base. Bits 13 and 14 are
    /// still free below the sign bit. All thirteen flags together make 8191.
    /// </summary>
    None = 0,
    Paralize = 1,
    Teleport = 2,
    Clearring = 4,
    Protection = 8,
    Revival = 16,
    Muscle = 32,
    Flame = 64,
    Healing = 128,
    Probe = 256,
    Skill = 512,
    NoDuraLoss = 1024,
    Blink = 2048,
    Artifact = 4096,
}

public enum CodexStat : byte
{
    /// <summary>
    /// The implicit values run 0–7 in declaration order, so inserting a member renumbers every
    /// member after it.
    /// </summary>
    MaxDC,
    MaxSC,
    MaxMC,
    MaxHP,
    MaxAC,
    MaxMAC,
    MagicResist,
    PoisonResist,
}

public enum MilestoneId : int
{
    // Combat
    MonsterKills = 1001,
    BossKills = 1002,
    PlayerKills = 1003,
    WarKills = 1004,
    Deaths = 1005,
    KillStreak = 1006,
    LongestKillStreak = 1007,
    LastDeathUtc = 1008,
    LongestSurvivalSeconds = 1009,

    // Peak Stats
    PeakMaxAC = 2001,
    PeakMaxMAC = 2002,
    PeakMaxDC = 2003,
    PeakMaxMC = 2004,
    PeakMaxSC = 2005,
    PeakMaxHP = 2006,
    PeakMaxMP = 2007,

    // Progress
    QuestsCompleted = 3001,
    AscensionWeeksCompleted = 3002,
    TotalExpEarned = 3003,

    // Economy
    GoldEarnedLifetime = 4001,
    GoldSpentLifetime = 4002,
    PeakGoldHeld = 4003,
    ArtifactsPickedUp = 3004,
    ArtifactsEquipped = 3005,
    RunestonesEarnedLifetime = 5001,
}

public enum MilestoneKind : byte
{
    /// <summary>
    /// The values are explicit here and in MilestoneCategory, so reordering members leaves the
    /// stored numbers unchanged.
    /// </summary>
    Counter = 0,
    Peak = 1,
    Timestamp = 2,
    Streak = 3,
}

public enum MilestoneCategory : byte
{
    Combat = 0,
    Stats = 1,
    Progress = 2,
    Economy = 3,
}

public enum ClientLanguage : byte
{
    /// <summary>
    /// English is 0 and the default. Appending a language at the end keeps every existing number,
    /// while inserting one shifts the members after it.
    /// </summary>
    English,
    French,
    German,
    Spanish,
    ChineseSimplified,
    Korean,
    Arabic,
    Chinese,
    Italian,
}

public enum ConnectionClientKind : byte
{
    /// <summary>
    /// Unknown is 0, so an unset field reads as Unknown rather than as a real client kind.
    /// </summary>
    Unknown = 0,
    Desktop = 1,
    Mobile = 2,
}

public static class IdleFeatures
{
    /// <summary>
    /// These are const fields, so each value is compiled into every place that uses it. An assembly
    /// that references this one sees a change only after it is rebuilt. An if statement on a false
    /// constant has its body treated as unreachable code.
    /// </summary>
    public const bool OfflineCatchUpEnabled = false;
    public const bool IdleStatusPollingEnabled = false;
    public const bool RealStatCombatEnabled = true;
}

public enum IdleGameMode : byte
{
    /// <summary>
    /// None is 0 and the default. Zone and Mining are explicit values.
    /// </summary>
    None = 0,
    Zone = 1,
    Mining = 2,
}

public enum GMMenuListType : byte
{
    Items,
    Monsters,
    Maps,
    Players
}

public enum MarketItemType : byte
{
    /// <summary>
    /// Consign is 0 here but 1 in MarketPanelType, whose first member is Market. A cast between the
    /// two enums therefore shifts every name by one; for example, MarketItemType.Auction (1)
    /// becomes MarketPanelType.Consign.
    /// </summary>
    Consign,
    Auction,
    GameShop
}

public enum MarketPanelType : byte
{
    Market,
    Consign,
    Auction,
    GameShop
}

public enum DefenceType : byte
{
    /// <summary>
    /// None is declared last at 6, so the default of an unset DefenceType is ACAgility (0), not
    /// None.
    /// </summary>
    ACAgility,
    AC,
    MACAgility,
    MAC,
    Agility,
    Repulsion,
    None
}

public enum DamageType : byte
{
    /// <summary>
    /// Hit is 0, so a DamageType field that is never assigned reads as Hit.
    /// </summary>
    Hit,
    Miss,
    Critical,
    Negated,
    Dodged,
    Healed,
    Immortal,
    Resisted,
    ForgedBond
}

public enum LightSetting : byte
{
    Normal,
    Dawn,
    Day,
    Evening,
    Night
}

public enum DoorState : byte
{
    Closed,
    Opening,
    Open,
    Closing
}

public enum ConquestType : byte
{
    Request,
    Auto,
    Forced
}

public enum ConquestGame : byte
{
    CapturePalace,
    KingOfHill,
    Random,
    Classic,
    ControlPoints
}

public enum FishingSlot : byte
{
    /// <summary>
    /// The five slots are 0–4 in declaration order, with Hook at 0.
    /// </summary>
    Hook,
    Float,
    Bait,
    Finder,
    Reel
}

public enum IntelligentCreaturePickupMode : byte
{
    Automatic,
    SemiAutomatic
}

public enum PetMode : byte
{
    /// <summary>
    /// Both is 0, so the default mode allows both moving and attacking.
    /// </summary>
    Both,
    MoveOnly,
    AttackOnly,
    None
}

[Flags]
public enum Stat : ushort
{
    /// <summary>
    /// None is 0 &lt;&lt; 0, which is 0. All ORs bits 0 through 9 into 1023 (0x3FF), so a new stat
    /// bit must also be added to All. Bits 10 to 15 of the ushort are still free.
    /// </summary>
    None = 0 << 0,
    WeaponCritical = 1 << 0,
    WeaponAttackSpeed = 1 << 1,
    DC = 1 << 2,
    SC = 1 << 3,
    MC = 1 << 4,
    HP = 1 << 5,
    AC = 1 << 6,
    MAC = 1 << 7,
    Accuracy = 1 << 8,
    Agility = 1 << 9,
    All = WeaponCritical | WeaponAttackSpeed | DC | SC | MC | HP | AC | MAC | Accuracy | Agility
}

/// <summary>
/// Base archetypes of the character classes.
/// </summary>
public enum MirArchetype : byte
{
    /// <summary>
    /// These numbers do not follow MirClass, where Wizard is 1 and Taoist is 2. A direct cast
    /// therefore does not map classes to archetypes. For example, MirClass.Wizard (1) cast to this
    /// enum gives Warrior.
    /// </summary>
    Unknown = 0,
    Warrior = 1,
    Taoist = 2,
    Wizard = 3,
    Assassin = 4,
    Archer = 5
}

public enum UserLocationAction
{
    /// <summary>
    /// The implicit values run 0–4 on an int base, with Spawn as the default.
    /// </summary>
    Spawn,
    Move,
    Dash,
    Teleport,
    Dispel,
}

/// <summary>
/// Direction constants for 8 possible directions.
/// </summary>
public enum UserLocationDirectionArchetype : byte
{
    /// <summary>
    /// Read as numbers, the directions go clockwise from UP at 0 in 45-degree steps. The opposite
    /// direction is (d + 4) % 8; for example, LEFT 6 gives 2, which is RIGHT. The next direction
    /// clockwise is (d + 1) % 8; for example, UP_LEFT 7 gives 0, which is UP.
    /// </summary>
    UP = 0,
    DOWN = 4,
    RIGHT = 2,
    LEFT = 6,
    UP_LEFT = 7,
    UP_RIGHT = 1,
    DOWN_LEFT = 5,
    DOWN_RIGHT = 3
}

[Flags]
public enum RefinementStatus : byte
{
    /// <summary>
    /// Standard (0) means neither flag is set. A value of 3 is both Refineable and NoRefEffect.
    /// </summary>
    Standard = 0,
    Refineable = 1,
    NoRefEffect = 2
}

/// <summary>
/// Packet IDs for sending from client to server (outbound).
/// </summary>
public enum ClientPacketIds : short
{
    /// <summary>
    /// The values are explicit and run from 0 to 198 with no gaps, so the next free ID is 199. The
    /// short base allows values up to 32767.
    /// </summary>
    ClientVersion = 0,
    Disconnect = 1,
    KeepAlive = 2,
    NewAccount = 3,
    ChangePassword = 4,
    Login = 5,
    NewCharacter = 6,
    DeleteCharacter = 7,
    StartGame = 8,
    LogOut = 9,
    Turn = 10,
    Walk = 11,
    Run = 12,
    Chat = 13,
    MoveItem = 14,
    StoreItem = 15,
    SetKnownTransmogWeaponList = 16,
    SetKnownTransmogItemList = 17,
    SetKnownTransmogArmourList = 18,
    TakeBackItem = 19,
    MergeItem = 20,
    EquipItem = 21,
    RemoveItem = 22,
    EquipHeroItem = 23,
    RemoveHeroItem = 24,
    RemoveSlotItem = 25,
    SplitItem = 26,
    UseItem = 27,
    DropItem = 28,
    DepositRefineItem = 29,
    RetrieveRefineItem = 30,
    RefineCancel = 31,
    RefineItem = 32,
    CheckRefine = 33,
    ReplaceWedRing = 34,
    DepositTradeItem = 35,
    RetrieveTradeItem = 36,
    DepositDuelItem = 37,
    RetrieveDuelItem = 38,
    DropGold = 39,
    PickUp = 40,
    Inspect = 41,
    InspectHero = 42,
    ChangeAMode = 43,
    ChangePMode = 44,
    ChangeHeroMode = 45,
    ChangeTrade = 46,
    ChangeDuel = 47,
    Attack = 48,
    RangeAttack = 49,
    Harvest = 50,
    CallNPC = 51,
    BuyItem = 52,
    SellItem = 53,
    CraftItem = 54,
    RepairItem = 55,
    TransmogifyItem = 56,
    BuyItemBack = 57,
    SRepairItem = 58,
    MagicKey = 59,
    Magic = 60,
    SwitchGroup = 61,
    AddMember = 62,
    DellMember = 63,
    GroupInvite = 64,
    TownRevive = 65,
    SpellToggle = 66,
    ConsignItem = 67,
    MarketSearch = 68,
    MarketRefresh = 69,
    MarketPage = 70,
    MarketBuy = 71,
    MarketGetBack = 72,
    RequestUserName = 73,
    RequestChatItem = 74,
    EditGuildMember = 75,
    EditGuildNotice = 76,
    GuildInvite = 77,
    GuildNameReturn = 78,
    RequestGuildInfo = 79,
    GuildStorageGoldChange = 80,
    GuildStorageItemChange = 81,
    GuildWarReturn = 82,
    MarriageRequest = 83,
    MarriageReply = 84,
    ChangeMarriage = 85,
    DivorceRequest = 86,
    DivorceReply = 87,
    AddMentor = 88,
    MentorReply = 89,
    AllowMentor = 90,
    CancelMentor = 91,
    TradeRequest = 92,
    TradeReply = 93,
    TradeGold = 94,
    TradeConfirm = 95,
    TradeCancel = 96,
    DuelRequest = 97,
    DuelReply = 98,
    DuelGold = 99,
    DuelConfirm = 100,
    DuelCancel = 101,
    EquipSlotItem = 102,
    FishingCast = 103,
    FishingChangeAutocast = 104,
    AcceptQuest = 105,
    FinishQuest = 106,
    AbandonQuest = 107,
    ShareQuest = 108,
    AcceptReincarnation = 109,
    CancelReincarnation = 110,
    CombineItem = 111,
    SetConcentration = 112,
    AwakeningNeedMaterials = 113,
    AwakeningLockedItem = 114,
    Awakening = 115,
    DisassembleItem = 116,
    DowngradeAwakening = 117,
    ResetAddedItem = 118,
    SendMail = 119,
    ReadMail = 120,
    CollectParcel = 121,
    DeleteMail = 122,
    LockMail = 123,
    MailLockedItem = 124,
    MailCost = 125,
    UpdateIntelligentCreature = 126,
    IntelligentCreaturePickup = 127,
    EtherealStepTeleport = 128,
    AddFriend = 129,
    RemoveFriend = 130,
    RefreshFriends = 131,
    AddMemo = 132,
    GuildBuffUpdate = 133,
    NPCConfirmInput = 134,
    GameshopBuy = 135,
    ReportIssue = 136,
    GetRanking = 137,
    Opendoor = 138,
    GetRentedItems = 139,
    ItemRentalRequest = 140,
    ItemRentalFee = 141,
    ItemRentalPeriod = 142,
    DepositRentalItem = 143,
    RetrieveRentalItem = 144,
    CancelItemRental = 145,
    ItemRentalLockFee = 146,
    ItemRentalLockItem = 147,
    ConfirmItemRental = 148,
    ShadowSwap = 149,
    MoveItemToHeroInventory = 150,
    MoveItemFromHeroInventory = 151,
    RequestEventBossStats = 152,
    RegisterMobileDevice = 153,
    RequestCraftQueue = 154,
    EnqueueCraft = 155,
    ClaimCraft = 156,
    CancelCraft = 157,
    RequestFarmStatus = 158,
    PlantCrop = 159,
    HarvestCrop = 160,
    RequestIdleTask = 161,
    StartIdleTask = 162,
    ClaimIdleRewards = 163,
    AttachCompanion = 164,
    RequestIdleStatus = 165,
    EnterIdleZone = 166,
    StopIdle = 167,
    SyncIdleProgress = 168,
    SetIdleAutoCast = 169,
    SetIdleAutoCastPriority = 170,
    SetIdleGuardrails = 171,
    IdleCombatAction = 172,
    RequestMilestoneStatus = 173,
    RequestTitleStatus = 174,
    SetActiveTitle = 175,
    GetWeeklyLeaderboard = 176,
    PurchaseIdleUpgrade = 177,
    CollectParcelsAtPostOffice = 178,
    RequestRunestoneInfo = 179,
    RunestoneBurnGem = 180,
    RunestonePurchase = 181,
    SetLanguage = 182,
    RequestAchievementStatus = 183,
    RequestGuildBounties = 184,
    SetGuildBounty = 185,
    CancelGuildBounty = 186,
    RunestoneSell = 187,
    Observe = 188,
    ServerAdmin = 189,

    MarketSellNow = 190,
    UnlockStorage = 191,
    SetStoragePassword = 192,
    SearchMap = 193,
    TeleportToNPC = 194,
    RequestWorldMap = 195,
    PurchaseGuildTerritory = 196,
    RequestMapInfo = 197,
    MapClickTeleport = 198,
}

/// <summary>
/// Packet IDs for sending from server to client (inbound). Each value is written out, so the
/// client and the server stand-in agree on them.
/// </summary>
public enum ServerPacketIds : short
{
    /// <summary>
    /// The values are explicit but not contiguous. They jump from 27 to 40 and from 45 to 60,
    /// leaving 28–39 and 46–59 with no member.
    /// </summary>
    Connected = 0,
    ClientVersion = 1,
    Disconnect = 2,
    KeepAlive = 3,
    NewAccount = 4,
    ChangePassword = 5,
    ChangePasswordBanned = 6,
    Login = 7,
    LoginBanned = 8,
    LoginSuccess = 9,
    NewCharacter = 10,
    NewCharacterSuccess = 11,
    DeleteCharacter = 12,
    DeleteCharacterSuccess = 13,
    StartGame = 14,
    StartGameBanned = 15,
    StartGameDelay = 16,
    MobileDeviceRegistered = 17,
    CraftQueueStatus = 18,
    FarmStatus = 19,
    IdleTaskStatus = 20,
    IdleSyncResult = 21,
    CompanionAttached = 22,
    MobileActionResult = 23,
    IdleCombatUpdate = 24,
    GroupStatus = 25,
    ServerAdmin = 26,
    Chat = 27,
    AddBuff = 40,
    RemoveBuff = 41,
    PauseBuff = 42,
    SetCompass = 43,
    UserLocation = 44,
    UserInformation = 45,
    GuildTerritoryPage = 60,
    GuildStatus = 61,
    WeeklyLeaderboard = 62,
    PlayerInspect = 63,
    TransmogifyInfo = 64,
    OpenTransmogify = 65,
}

/// <summary>The kind of panel an NPC window is.</summary>
public enum PanelType : byte
{
    /// <summary>
    /// The only member is None at 0, which is also the default of an unset PanelType.
    /// </summary>
    None,
}
