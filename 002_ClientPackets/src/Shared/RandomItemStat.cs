namespace Shared;

/// <summary>
/// One roll of random item stats. The balance editor copies its public fields, in this order, as
/// the keys of a new roll when the server sends none.
/// </summary>
public class RandomItemStat
{
    public byte AcChance, AcStepChance, AcMax;
    public byte DcChance, DcStepChance, DcMax;
    public byte DuraChance, DuraMax;
    public bool Cursed;
}
