/// <summary>
/// Assigns each artifact effect a fixed integer, with None as zero and the named effects numbered 1
/// through 25 with no gaps. Because every member has an explicit number, reordering the lines keeps
/// the values, but renumbering one changes what a stored number means.
/// </summary>
public enum ArtifactEffect
{
    None = 0,
    GrudgeBringer = 1,
    HideBreakerCharm = 2,
    PetWardRobe = 3,
    DeckOfNumerousThings = 4,
    OmaLastHitCoin = 5,
    BoneCaptainsReach = 6,
    CorpseCompass = 7,
    FalseBottomSash = 8,
    RedMoonTorch = 9,
    UnshovedGreaves = 10,
    FirewallWalkersStaff = 11,
    SecondSkeletonToken = 12,
    FlamingChargeStone = 13,
    ShieldHoldCirclet = 14,
    TwinVenomBracelet = 15,
    SlowHideSlippers = 16,
    TrapSeePrism = 17,
    GroupYardHorn = 18,
    PkOilGuard = 19,
    BrownHourGlass = 20,
    AmuletOfUnspentPrayer = 21,
    ZumaChargeBand = 22,
    CheapBlinkDust = 23,
    HexadronsArmaments = 24,
    ExpKeepBand = 25,
}
