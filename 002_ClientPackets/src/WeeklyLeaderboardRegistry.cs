/*
 * Holds a fixed lookup of weekly leaderboard metrics keyed by their byte value, filled once by the
 * static constructor with three definitions that all sort descending.
 */
using System.Collections.Generic;

/// <summary>The dialog numbers the metrics 1 Gold, 2 Experience, 3 Boss Kills.</summary>
public enum WeeklyLeaderboardMetric : byte
{
    GoldEarned = 1,
    ExpEarned = 2,
    BossKills = 3,
}

public sealed class WeeklyLeaderboardDefinition
{
    public WeeklyLeaderboardMetric Id;
    public string Key = string.Empty;
    public string DisplayName = string.Empty;
    public bool SortDescending = true;
}

public static class WeeklyLeaderboardRegistry
{
    /// <summary>
    /// Keyed by byte so TryGet(byte) can look up a raw value directly; any byte other than 1, 2 or
    /// 3 finds nothing and returns false.
    /// </summary>
    private static readonly Dictionary<byte, WeeklyLeaderboardDefinition> ById = new();

    /// <summary>
    /// Runs once before any member of the class is first used, so TryGet and All always see the
    /// three definitions.
    /// </summary>
    static WeeklyLeaderboardRegistry()
    {
        Register(WeeklyLeaderboardMetric.GoldEarned, "gold_earned", "Gold");
        Register(WeeklyLeaderboardMetric.ExpEarned, "exp_earned", "Experience");
        Register(WeeklyLeaderboardMetric.BossKills, "boss_kills", "Boss Kills");
    }

    private static void Register(WeeklyLeaderboardMetric id, string key, string displayName)
    {
        WeeklyLeaderboardDefinition definition = new()
        {
            Id = id,
            Key = key,
            DisplayName = displayName,
            SortDescending = true
        };
        // Indexer assignment replaces an existing definition for the same id instead of throwing,
        // so a repeated Register keeps the last one.
        ById[(byte)id] = definition;
    }

    public static bool TryGet(byte id, out WeeklyLeaderboardDefinition definition)
    {
        return ById.TryGetValue(id, out definition);
    }

    public static bool TryGet(WeeklyLeaderboardMetric id, out WeeklyLeaderboardDefinition definition)
    {
        return ById.TryGetValue((byte)id, out definition);
    }

    /// <summary>
    /// Returns the dictionary's live value collection, not a copy.
    /// </summary>
    public static IEnumerable<WeeklyLeaderboardDefinition> All => ById.Values;
}
