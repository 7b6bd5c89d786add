// Stand-in for the game server's side of the player's character: its stats and items (seeded
// from data/items.txt), its hero, its buffs, its cell and its compass, all in memory. Console
// commands push what a game world would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Server
{
    public static partial class Program
    {
        // The stats, in the order of the client's StatBreakdown.Kind, as the data file and the commands name them.
        static readonly string[] StatNames = ("MaxHP MaxMP MinAC MaxAC MinMAC MaxMAC MinDC MaxDC MinMC MaxMC MinSC MaxSC CriticalRate CriticalDamage " +
            "AttackSpeed Accuracy Agility Luck MagicResist PoisonResist HealthRecovery SpellRecovery PoisonRecovery Holy Freezing PoisonAttack " +
            "MaxBagWeight MaxWearWeight MaxHandWeight").Split(' ');

        sealed class Sheet
        {
            public int[] Base = new int[StatNames.Length];
            public List<UserItem> Bag = new(), Worn = new();
        }

        sealed class HeldBuff
        {
            public ServerPackets.AddBuff Packet;
            public DateTime End;
        }

        sealed class GameState
        {
            public Sheet User = new(), Hero = new();
            public HeroClass Mode;
            public int X, Y;
            public readonly List<HeldBuff> Buffs = new();
        }

        static readonly Dictionary<Character, GameState> Games = new();
        static readonly Dictionary<string, ItemInfo> Items = new(StringComparer.OrdinalIgnoreCase);
        static string[] seed;
        static ulong nextItemId = 1;

        static void AddGameCommands()
        {
            seed = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "items.txt"));
            foreach (string[] w in seed.Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).Where(w => w.Length >= 3 && w[0] == "item"))
                Items[w[1]] = new ItemInfo
                {
                    Name = w[1],
                    Type = (ItemType)Enum.Parse(typeof(ItemType), w[2]),
                    Grade = (ItemGrade)Enum.Parse(typeof(ItemGrade), Token(w, "Grade", "None")),
                    Unique = (SpecialItemMode)Enum.Parse(typeof(SpecialItemMode), Token(w, "Unique", "None")),
                    Stats = ParseStats(w.Skip(3).Where(t => !t.StartsWith("Grade=") && !t.StartsWith("Unique="))),
                };

            // buff NAME TYPE SECONDS [STAT=N ...] gives a buff (0 seconds: permanent); buffs NAME COUNT SECONDS gives COUNT buffs of types not held.
            Commands["buff"] = args => Player(args, 3, "buff NAME TYPE SECONDS [STAT=N ...]", (c, g) =>
            {
                if (!Enum.TryParse(args[1], true, out BuffType type) || !int.TryParse(args[2], out int seconds)) { Log("No such buff or time: " + args[1] + " " + args[2]); return; }
                GiveBuff(c, g, type, seconds, ParseStats(args.Skip(3)));
            });
            Commands["buffs"] = args => Player(args, 3, "buffs NAME COUNT SECONDS", (c, g) =>
            {
                IEnumerable<BuffType> free = Enumerable.Range(1, 400).Select(i => (BuffType)i).Where(t => Enum.IsDefined(typeof(BuffType), t) && g.Buffs.All(b => b.Packet.Type != t));
                foreach (BuffType type in free.Take(int.Parse(args[1]))) GiveBuff(c, g, type, int.Parse(args[2]), new int[0]);
            });
            // unbuff NAME TYPE takes a buff away; pausebuff NAME TYPE stops its clock, or starts it again.
            Commands["unbuff"] = args => Player(args, 2, "unbuff NAME TYPE", (c, g) =>
            {
                HeldBuff held = Held(g, args[1]);
                if (held == null) return;
                g.Buffs.Remove(held);
                Send(c, new ServerPackets.RemoveBuff { Type = held.Packet.Type });
            });
            Commands["pausebuff"] = args => Player(args, 2, "pausebuff NAME TYPE", (c, g) =>
            {
                HeldBuff held = Held(g, args[1]);
                if (held == null || held.Packet.Infinite) return;
                ServerPackets.AddBuff b = held.Packet;
                b.Remaining = Left(held);
                b.Paused = !b.Paused;
                held.End = DateTime.Now.AddMilliseconds(b.Remaining);
                Send(c, new ServerPackets.PauseBuff { Type = b.Type, Paused = b.Paused, Remaining = b.Remaining });
            });
            // compass NAME X Y points the compass at a cell (compass NAME off turns it off); move NAME X Y puts the player on a cell.
            Commands["compass"] = args => Player(args, 2, "compass NAME X Y | compass NAME off", (c, g) =>
                Send(c, args[1] == "off" ? new ServerPackets.SetCompass() : new ServerPackets.SetCompass { X = int.Parse(args[1]), Y = int.Parse(args[2]), Enabled = true }));
            Commands["move"] = args => Player(args, 3, "move NAME X Y", (c, g) =>
            {
                g.X = int.Parse(args[1]);
                g.Y = int.Parse(args[2]);
                Send(c, new ServerPackets.UserLocation { X = g.X, Y = g.Y });
            });
            // equip NAME ITEM wears an item from the bag (one worn of its type goes back); unequip NAME ITEM puts a worn item in the bag.
            Commands["equip"] = args => Player(args, 2, "equip NAME ITEM", (c, g) => Move(c, g, g.User.Bag, g.User.Worn, args[1]));
            Commands["unequip"] = args => Player(args, 2, "unequip NAME ITEM", (c, g) => Move(c, g, g.User.Worn, g.User.Bag, args[1]));
        }

        static string Token(string[] words, string name, string otherwise) => words.FirstOrDefault(w => w.StartsWith(name + "="))?.Substring(name.Length + 1) ?? otherwise;

        static int[] ParseStats(IEnumerable<string> words)
        {
            int[] stats = new int[StatNames.Length];
            foreach (string[] pair in words.Select(w => w.Split('=')))
                stats[Array.IndexOf(StatNames, pair[0])] = int.Parse(pair[1]);
            return stats;
        }

        // Runs a command on the character of args[0] while it is in game, under Lock; a bad number prints the usage.
        static void Player(string[] args, int count, string usage, Action<Connection, GameState> act)
        {
            if (args.Length < count) { Log("Usage: " + usage); return; }
            lock (Lock)
            {
                Connection c = Connections.FirstOrDefault(x => x.InGame && string.Equals(x.Character?.Info.Name, args[0], StringComparison.OrdinalIgnoreCase));
                if (c == null) { Log("Not in game: " + args[0]); return; }
                try { act(c, State(c.Character)); }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException) { Log("Usage: " + usage); }
            }
        }

        // The character's state, made from the data file the first time; called under Lock.
        static GameState State(Character ch)
        {
            if (Games.TryGetValue(ch, out GameState g)) return g;
            Games[ch] = g = new GameState();
            foreach (string[] w in seed.Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).Where(w => w.Length > 0))
            {
                Sheet sheet = w[0] == "hero" ? g.Hero : g.User;
                string[] line = w[0] == "hero" ? w.Skip(1).ToArray() : w;
                if (line.Length == 0) continue;
                IEnumerable<UserItem> items = line.Skip(1).Select(n => new UserItem { UniqueID = nextItemId++, Info = Items[n] });
                if (line[0] == "base") sheet.Base = ParseStats(line.Skip(1));
                else if (line[0] == "wear") sheet.Worn.AddRange(items);
                else if (line[0] == "bag") sheet.Bag.AddRange(items);
                else if (line[0] == "at") { g.X = int.Parse(line[1]); g.Y = int.Parse(line[2]); }
            }
            return g;
        }

        static ServerPackets.UserInformation Information(GameState g, bool hero)
        {
            Sheet s = hero ? g.Hero : g.User;
            return new ServerPackets.UserInformation { Hero = hero, Mode = g.Mode, Stats = s.Base, Inventory = s.Bag.ToList(), Equipment = s.Worn.ToList() };
        }

        static long Left(HeldBuff held) => held.Packet.Paused ? held.Packet.Remaining : Math.Max(0, (long)(held.End - DateTime.Now).TotalMilliseconds);

        static HeldBuff Held(GameState g, string type)
        {
            HeldBuff held = g.Buffs.FirstOrDefault(b => b.Packet.Type.ToString().Equals(type, StringComparison.OrdinalIgnoreCase));
            if (held == null) Log("No such buff held: " + type);
            return held;
        }

        static void GiveBuff(Connection c, GameState g, BuffType type, int seconds, int[] stats)
        {
            g.Buffs.RemoveAll(b => b.Packet.Type == type);
            ServerPackets.AddBuff buff = new() { Type = type, Infinite = seconds <= 0, Remaining = seconds * 1000L, Stats = stats };
            g.Buffs.Add(new HeldBuff { Packet = buff, End = DateTime.Now.AddSeconds(seconds) });
            Send(c, buff);
        }

        static void Move(Connection c, GameState g, List<UserItem> from, List<UserItem> to, string name)
        {
            UserItem item = from.FirstOrDefault(i => i.FriendlyName.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (item == null) { Log("No such item there: " + name); return; }
            from.Remove(item);
            // Wearing an item takes off the one worn of its type.
            if (to == g.User.Worn)
                foreach (UserItem worn in to.Where(i => i.Info.Type == item.Info.Type).ToList()) { to.Remove(worn); from.Add(worn); }
            to.Add(item);
            Send(c, Information(g, false));
        }

        // After Process: the start sends the character, its hero, its cell and its buffs; the hero's mode is kept; a summon is answered.
        static void Game(Connection c, Packet p)
        {
            if (!c.InGame) return;
            lock (Lock)
            {
                GameState g = State(c.Character);
                switch (p)
                {
                    case ClientPackets.StartGame:
                        Send(c, Information(g, false));
                        Send(c, Information(g, true));
                        Send(c, new ServerPackets.UserLocation { X = g.X, Y = g.Y });
                        g.Buffs.RemoveAll(b => !b.Packet.Infinite && Left(b) <= 0);
                        foreach (HeldBuff b in g.Buffs)
                        {
                            b.Packet.Remaining = Left(b);
                            Send(c, b.Packet);
                        }
                        break;
                    case ClientPackets.ChangeHeroMode mode:
                        g.Mode = mode.Mode;
                        break;
                    case ClientPackets.Chat chat when chat.Message.Trim().Equals("@SUMMONHERO", StringComparison.OrdinalIgnoreCase):
                        Activity(c.Character.Info.Name + " summoned the hero");
                        Send(c, new ServerPackets.Chat { Message = "Your hero (" + g.Mode + ") is summoned." });
                        break;
                }
            }
        }
    }
}
