/// <summary>
/// Byte-sized awakening kinds: None is 0, then DC 1 through HPMP 6.
/// </summary>
public enum AwakeType : byte
{
    None = 0,
    DC,
    MC,
    SC,
    AC,
    MAC,
    HPMP,
};
