namespace Shared;

/// <summary>One player's row of a weekly leaderboard.</summary>
public sealed class WeeklyLeaderboardEntry
{
    public long PlayerId;
    public string Name = string.Empty;
    public MirClass Class;
    public long Score;
}
