/*
 * Buff behaviour bit flags in a byte, bits 0 to 3, combinable with OR.
 */
using System;

[Flags]
public enum BuffProperty : byte
{
    None = 0,
    RemoveOnDeath = 1 << 0,
    RemoveOnExit = 1 << 1,
    Debuff = 1 << 2,
    PauseInSafeZone = 1 << 3,
}
