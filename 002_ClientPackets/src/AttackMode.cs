/// <summary>
/// Byte-backed attack modes numbered implicitly, from Peace at 0 to All at 5.
/// </summary>
public enum AttackMode : byte
{
    Peace,
    Group,
    Guild,
    EnemyGuild,
    RedBrown,
    All
}
