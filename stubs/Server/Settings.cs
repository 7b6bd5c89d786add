// Stand-in for the game server's settings behind the server window's Config panel, its monsters,
// analytics, bug reports and experience lists. All are read at start from the files in data/
// (settings.txt, monsters.txt, economy.txt, exp.txt, bugs/) and edited in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Client.Admin;

namespace Server
{
    public static partial class Program
    {
        sealed class Monster
        {
            public int Index;
            public string Name;
            public long[] Stats;
        }

        // A property, so that data read by the static fields of any file finds it set.
        static string DataFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        // settings.txt: "[Config]" and "[Page N]" sections of Name|Type|Value lines.
        static readonly Dictionary<string, List<(string Name, string Type, string Value)>> Pages = ReadPages();
        static List<(string Name, string Type, string Value)> Config => Pages["Config"];
        // monsters.txt columns after index and name, in the list reply's order: HP, MinDC, MaxDC, Exp, Effect, Level,
        // ViewRange, CoolEye, MinAC, MaxAC, MinMAC, MaxMAC, MinMC, MaxMC, MinSC, MaxSC, Accuracy, Agility, AttackSpeed,
        // MoveSpeed; each written in this many bytes.
        static readonly int[] MonsterWidths = { 4, 2, 2, 4, 1, 2, 1, 1, 2, 2, 2, 2, 2, 2, 2, 2, 1, 1, 2, 2 };
        // The Monster record's field of each column.
        static readonly string[] MonsterFields = "HP MinDC MaxDC Experience Effect Level ViewRange CoolEye MinAC MaxAC MinMAC MaxMAC MinMC MaxMC MinSC MaxSC Accuracy Agility AttackSpeed MoveSpeed".Split(' ');
        // The columns a TuneMonster record carries, in its order (Exp is not tuned).
        static readonly int[] TunedColumns = { 0, 4, 5, 6, 7, 8, 9, 10, 11, 1, 2, 12, 13, 14, 15, 16, 17, 18, 19 };
        static readonly List<Monster> Monsters = Lines("monsters.txt").Select(l => l.Split('|'))
            .Select(p => new Monster { Index = int.Parse(p[0]), Name = p[1], Stats = p.Skip(2).Select(long.Parse).ToArray() }).ToList();
        // economy.txt: hours ago|kind|monster or NPC|map|gold (minted above 0, burned below 0).
        static readonly List<(int Hours, string Kind, string Who, string Map, long Gold)> Economy = Lines("economy.txt").Select(l => l.Split('|'))
            .Select(p => (int.Parse(p[0]), p[1], p[2], p[3], long.Parse(p[4]))).ToList();
        // exp.txt: kind|exp,exp,... for the kinds 0 to 6.
        static readonly Dictionary<int, List<long>> ExpLists = Lines("exp.txt").Select(l => l.Split('|'))
            .ToDictionary(p => int.Parse(p[0]), p => p[1].Split(',').Select(long.Parse).ToList());

        static IEnumerable<string> Lines(string file) =>
            File.ReadAllLines(Path.Combine(DataFolder, file)).Where(l => l.Trim().Length > 0 && !l.StartsWith("#"));

        static Dictionary<string, List<(string Name, string Type, string Value)>> ReadPages()
        {
            Dictionary<string, List<(string Name, string Type, string Value)>> pages = new();
            List<(string Name, string Type, string Value)> page = null;
            foreach (string line in Lines("settings.txt"))
            {
                if (line.StartsWith("[")) pages[line.Trim('[', ']', ' ')] = page = new();
                else
                {
                    string[] p = line.Split(new[] { '|' }, 3);
                    page.Add((p[0], p[1], p[2]));
                }
            }
            return pages;
        }

        // Answers the Config, Analytics, Bugs and Exp panels' ops under Lock; NotSupported for an op of another area.
        static string AnswerSettings(Connection c, ServerAdminOp op, BinaryReader r, BinaryWriter w)
        {
            string by = c.Account.Name;
            switch (op)
            {
                case ServerAdminOp.GetServerConfig:
                    ServerAdminBinary.WriteFields(w, Config);
                    return null;
                case ServerAdminOp.SaveServerConfig:
                {
                    // Stored by name; a field the server lacks is added.
                    List<(string Name, string Type, string Value)> fields = ServerAdminBinary.ReadFields(r);
                    foreach ((string Name, string Type, string Value) f in fields)
                    {
                        int i = Config.FindIndex(x => x.Name == f.Name);
                        if (i >= 0) Config[i] = f; else Config.Add(f);
                    }
                    if (fields.Count > 0) Activity("Config saved by " + by + ": " + string.Join(", ", fields.Select(f => f.Name + "=" + f.Value)));
                    return null;
                }
                case ServerAdminOp.GetSystemConfig:
                {
                    int page = r.ReadInt32();
                    if (!Pages.TryGetValue("Page " + page, out List<(string Name, string Type, string Value)> fields)) return "No such system page: " + page;
                    w.Write(page);
                    ServerAdminBinary.WriteFields(w, fields);
                    return null;
                }
                case ServerAdminOp.ConfigSystemSave:
                {
                    // The editors send their whole page, so it replaces the page; nothing sent keeps it.
                    int page = r.ReadInt32();
                    List<(string Name, string Type, string Value)> fields = ServerAdminBinary.ReadFields(r);
                    if (!Pages.ContainsKey("Page " + page)) return "No such system page: " + page;
                    if (fields.Count == 0) return null;
                    Pages["Page " + page] = fields;
                    Activity("System page " + page + " saved by " + by);
                    return null;
                }
                case ServerAdminOp.GetMonsterList:
                {
                    int page = Math.Max(0, r.ReadInt32());
                    WritePage(w, Monsters, page, m =>
                    {
                        w.Write(m.Index);
                        ServerAdminBinary.WriteString(w, m.Name);
                        for (int i = 0; i < MonsterWidths.Length; i++) WriteNumber(w, MonsterWidths[i], m.Stats[i]);
                    });
                    return null;
                }
                case ServerAdminOp.SaveMonsterList:
                {
                    int index = r.ReadInt32();
                    long[] tuned = TunedColumns.Select(i => ReadNumber(r, MonsterWidths[i])).ToArray();
                    bool saveDb = r.ReadBoolean();
                    if (saveDb)
                    {
                        // Each live monster's tuned stats go into the Monster record of its name.
                        foreach (Monster x in Monsters)
                            foreach (DbRecord record in Catalog(ServerAdminDbCatalog.Monster).Values.Where(y => Value(y, "Name") == x.Name))
                                foreach (int i in TunedColumns) Set(record, MonsterFields[i], x.Stats[i].ToString());
                        Activity("Monsters saved to the database by " + by);
                        return null;
                    }
                    Monster m = Monsters.FirstOrDefault(x => x.Index == index);
                    if (m == null) return "No such monster: " + index;
                    for (int i = 0; i < TunedColumns.Length; i++) m.Stats[TunedColumns[i]] = tuned[i];
                    Activity("Monster " + m.Name + " tuned by " + by);
                    return null;
                }
                case ServerAdminOp.GetAnalytics:
                    Analytics(r.ReadBoolean(), r.ReadBoolean(), w);
                    return null;
                case ServerAdminOp.ListBugReports:
                {
                    List<string> files = BugFiles("*.txt");
                    w.Write(files.Count);
                    foreach (string file in files)
                    {
                        ServerAdminBinary.WriteString(w, Path.GetFileName(file));
                        ServerAdminBinary.WriteString(w, File.ReadAllText(file));
                    }
                    return null;
                }
                case ServerAdminOp.GetBugReportImage:
                {
                    // A report's screenshot is the .png of the same name beside it.
                    string file = ServerAdminBinary.ReadString(r);
                    string image = BugFiles("*.png").FirstOrDefault(x => Path.GetFileNameWithoutExtension(x).Equals(Path.GetFileNameWithoutExtension(file), StringComparison.OrdinalIgnoreCase));
                    byte[] data = image == null ? Array.Empty<byte>() : File.ReadAllBytes(image);
                    ServerAdminBinary.WriteString(w, file);
                    w.Write(data.Length);
                    w.Write(data);
                    return null;
                }
                case ServerAdminOp.GetExperienceList:
                {
                    int kind = r.ReadInt32();
                    if (!ExpLists.TryGetValue(kind, out List<long> list)) return "No such exp list: " + kind;
                    w.Write(kind);
                    w.Write(list.Count);
                    foreach (long exp in list) w.Write(exp);
                    return null;
                }
                case ServerAdminOp.SaveExperienceList:
                {
                    int kind = r.ReadInt32();
                    List<long> list = Enumerable.Range(0, r.ReadInt32()).Select(_ => r.ReadInt64()).ToList();
                    if (!ExpLists.ContainsKey(kind)) return "No such exp list: " + kind;
                    ExpLists[kind] = list;
                    Activity("Exp list " + kind + " (" + list.Count + " levels) saved by " + by);
                    return null;
                }
                default:
                    return NotSupported;
            }
        }

        static List<string> BugFiles(string pattern) => Directory.GetFiles(Path.Combine(DataFolder, "bugs"), pattern).OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();

        static void WriteNumber(BinaryWriter w, int width, long value)
        {
            if (width == 4) w.Write((uint)value);
            else if (width == 2) w.Write((ushort)value);
            else w.Write((byte)value);
        }

        static long ReadNumber(BinaryReader r, int width) => width == 4 ? r.ReadUInt32() : width == 2 ? r.ReadUInt16() : r.ReadByte();

        // The economy of the last 24 hours (or all of it), the gold the accounts hold, and with agents the gold of each player in game.
        static void Analytics(bool allTime, bool agents, BinaryWriter w)
        {
            var events = Economy.Where(e => allTime || e.Hours < 24).ToList();
            var kills = events.Where(e => e.Kind == "Kill").ToList();
            long mint = events.Where(e => e.Gold > 0).Sum(e => e.Gold), burn = -events.Where(e => e.Gold < 0).Sum(e => e.Gold);
            int hours = allTime ? Math.Max(1, events.Select(e => e.Hours + 1).DefaultIfEmpty(1).Max()) : 24;
            w.Write(Connections.Count(x => x.InGame));
            w.Write(mint);
            w.Write(burn);
            w.Write(mint - burn);
            w.Write(Accounts.Values.Sum(a => (long)a.Gold));
            w.Write((long)kills.Count);
            w.Write(kills.Count / (double)hours);
            ServerAdminBinary.WriteStrings(w, Totals(events.Where(e => e.Gold > 0), e => e.Kind));
            ServerAdminBinary.WriteStrings(w, Totals(events.Where(e => e.Gold < 0), e => e.Kind));
            ServerAdminBinary.WriteStrings(w, Totals(events.Where(e => e.Kind != "Kill"), e => e.Who));
            ServerAdminBinary.WriteStrings(w, Totals(events, e => e.Map));
            ServerAdminBinary.WriteStrings(w, kills.GroupBy(e => e.Who).OrderByDescending(g => g.Count()).Select(g => g.Key + " x" + g.Count()).ToList());
            ServerAdminBinary.WriteString(w, DataFolder);
            if (agents)
                ServerAdminBinary.WriteStrings(w, Connections.Where(x => x.InGame && x.Character != null).Select(x => x.Character.Info.Name + ": " + x.Account.Gold.ToString("N0", CultureInfo.InvariantCulture)).ToList());
        }

        static List<string> Totals(IEnumerable<(int Hours, string Kind, string Who, string Map, long Gold)> events, Func<(int Hours, string Kind, string Who, string Map, long Gold), string> key) =>
            events.GroupBy(key).OrderByDescending(g => Math.Abs(g.Sum(e => e.Gold))).Select(g => g.Key + ": " + g.Sum(e => e.Gold).ToString("N0", CultureInfo.InvariantCulture)).ToList();
    }
}
