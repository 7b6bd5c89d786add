// Stand-in for the game server's weekly leaderboards and inspect: the players of
// data/leaderboard.txt are made at start (accounts with password "password"), each character keeps
// a weekly tally per metric (1 Gold, 2 Experience, 3 Boss Kills), grown by the console
// ("tally NAME METRIC AMOUNT"), ranked on ClientPackets.GetWeeklyLeaderboard; ClientPackets.Inspect
// answers a character's name, class, level and equipment.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    public sealed class Standing
    {
        public MirClass Class;
        public readonly long[] Tally = new long[4];
        public List<string> Equipment = new();
    }

    public static partial class Program
    {
        const int LeaderboardSize = 100, TopRanks = 20;

        /// <summary>Each character's class, weekly tallies and equipment, by character name.</summary>
        static readonly Dictionary<string, Standing> Standings = new(StringComparer.OrdinalIgnoreCase);

        static void SeedLeaderboard()
        {
            foreach (string[] f in ReadData("leaderboard.txt", f => f))
            {
                Account account = NewAccount(f[0], "password", "127.0.0.1");
                account.Characters[0].Level = int.Parse(f[2]);
                if (f[3].Length > 0) Guilds[f[0]] = f[3];
                Standing standing = StandingOf(f[0]);
                standing.Class = (MirClass)Enum.Parse(typeof(MirClass), f[1]);
                for (int m = 1; m <= 3; m++) standing.Tally[m] = long.Parse(f[3 + m]);
                standing.Equipment = f[7].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
        }

        static Standing StandingOf(string name)
        {
            if (!Standings.TryGetValue(name, out Standing standing)) Standings[name] = standing = new Standing();
            return standing;
        }

        static void Tally(string[] args)
        {
            if (args.Length < 3 || !byte.TryParse(args[1], out byte metric) || metric < 1 || metric > 3 || !long.TryParse(args[2], out long amount))
            {
                Log("Usage: tally NAME METRIC(1 gold, 2 experience, 3 boss kills) AMOUNT");
                return;
            }
            long total;
            lock (Lock) total = StandingOf(args[0]).Tally[metric] += amount;
            Log(args[0] + "'s weekly " + (WeeklyLeaderboardRegistry.TryGet(metric, out WeeklyLeaderboardDefinition definition) ? definition.DisplayName : "score") + " is now " + total);
        }

        static ServerPackets.WeeklyLeaderboard Leaderboard(Connection c, byte metric)
        {
            // The week ends when the next Monday begins.
            int days = ((int)DayOfWeek.Monday - (int)DateTime.Today.DayOfWeek + 7) % 7;
            // A date of no kind: ToBinary of a local one would be negative, which reads as no date.
            ServerPackets.WeeklyLeaderboard board = new() { MetricId = metric, WeekEndBinary = new DateTime(DateTime.Today.AddDays(days == 0 ? 7 : days).Ticks).ToBinary() };
            if (metric < 1 || metric > 3) return board;
            lock (Lock)
            {
                List<(Character Character, long Score)> ranked = Accounts.Values.SelectMany(a => a.Characters)
                    .Select(ch => (ch, Standings.TryGetValue(ch.Info.Name, out Standing s) ? s.Tally[metric] : 0L))
                    .Where(x => x.Item2 > 0).OrderByDescending(x => x.Item2).ThenBy(x => x.ch.Info.Name).ToList();
                board.Listings = ranked.Take(LeaderboardSize).Select(x => new WeeklyLeaderboardEntry
                {
                    PlayerId = x.Character.Info.Index, Name = x.Character.Info.Name, Class = StandingOf(x.Character.Info.Name).Class, Score = x.Score,
                }).ToList();
                int mine = ranked.FindIndex(x => x.Character == c.Character);
                board.MyRank = mine >= 0 && mine < TopRanks ? mine + 1 : 0;
                board.MyScore = c.Character != null ? StandingOf(c.Character.Info.Name).Tally[metric] : 0;
            }
            return board;
        }

        static void Inspect(Connection c, ClientPackets.Inspect p)
        {
            ServerPackets.PlayerInspect reply = null;
            lock (Lock)
            {
                Character ch = Accounts.Values.SelectMany(a => a.Characters).FirstOrDefault(x => x.Info.Index == p.ObjectID);
                if (ch != null)
                {
                    Standing standing = StandingOf(ch.Info.Name);
                    reply = new ServerPackets.PlayerInspect { ObjectID = p.ObjectID, Name = ch.Info.Name, Class = standing.Class, Level = (ushort)ch.Level, Equipment = Games.TryGetValue(ch, out GameState g) ? g.User.Worn.Select(i => i.FriendlyName).ToList() : standing.Equipment.ToList() };
                }
            }
            Send(c, (Packet)reply ?? new ServerPackets.Chat { Message = "That player cannot be found." });
        }
    }
}
