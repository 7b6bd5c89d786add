/// <summary>
/// Buff stacking rules numbered 0 through 7 in hex, with None as default.
/// </summary>
public enum BuffStackType : byte
{
	None = 0x00,
	ResetDuration = 0x01,
	StackDuration = 0x02,
	StackStat = 0x03,
	StackStatAndDuration = 0x04,
	Infinite = 0x05,
	ResetStat = 0x06,
	ResetStatAndDuration = 0x07
}
