/*
 * Item restriction flags packed in a short. Each member owns one bit, from bit 0 up to bit 14, so
 * several restrictions combine with bitwise OR; for example, DontDrop | DontSell is 6.
 */
using System;

[Flags]
public enum BindMode : short
{
    None = 0,
    DontDeathdrop = 1 << 0,
    DontDrop = 1 << 1,
    DontSell = 1 << 2,
    DontStore = 1 << 3,
    DontTrade = 1 << 4,
    DontRepair = 1 << 5,
    DontUpgrade = 1 << 6,
    DestroyOnDrop = 1 << 7,
    BreakOnDeath = 1 << 8,
    BindOnEquip = 1 << 9,
    NoSRepair = 1 << 10,
    NoWeddingRing = 1 << 11,
    UnableToRent = 1 << 12,
    UnableToDisassemble = 1 << 13,
    NoMail = 1 << 14
}
