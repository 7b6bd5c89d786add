/// <summary>
/// Gives ten achievement kinds the fixed numbers 1 through 10, leaving zero unassigned to any
/// member.
/// </summary>
public enum AchievementId
{
    FirstBlood = 1,
    MonsterSlayer100 = 2,
    MonsterSlayer1000 = 3,
    BossHunter10 = 4,
    PlayerKiller10 = 5,
    WarVeteran25 = 6,
    Survivor = 7,
    QuestCompleter50 = 8,
    GoldHoarder1M = 9,
    ArtifactCollector5 = 10,
}
