// Stand-in for the game server's database behind the server window's Database panel: the records of
// each catalog (data/database.txt), NPC scripts (data/NPCs), monster drop files (data/Drops), map
// markers made from the map records, and the game shop's credit rate. Read on first use; edits live in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Client.Admin;

namespace Server
{
    public static partial class Program
    {
        sealed class DbRecord
        {
            public ServerAdminDbCatalog Catalog;
            public int Index;
            public List<(string Name, string Type, string Value)> Fields = new();
        }

        static Dictionary<ServerAdminDbCatalog, SortedDictionary<int, DbRecord>> database;
        static readonly Dictionary<string, string> DataTexts = new(StringComparer.OrdinalIgnoreCase);
        static short creditRate = 100;

        // The catalog's declared name: ToString may give an alias's ("Items").
        static string Name(ServerAdminDbCatalog catalog) => typeof(ServerAdminDbCatalog).GetFields().First(f => f.IsStatic && f.GetValue(null).Equals(catalog)).Name;

        static string DataPath(string file) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", file);

        static SortedDictionary<int, DbRecord> Catalog(ServerAdminDbCatalog catalog)
        {
            if (database == null)
            {
                database = new();
                string error = ParseRecords(File.ReadAllText(DataPath("database.txt")), out List<DbRecord> seed);
                if (error != null) Log("data/database.txt: " + error);
                foreach (DbRecord x in seed) Catalog(x.Catalog)[x.Index] = x;
            }
            if (!database.TryGetValue(catalog, out SortedDictionary<int, DbRecord> records)) database[catalog] = records = new();
            return records;
        }

        // Answers the Database panel's ops under Lock; NotSupported for an op of another area.
        static string AnswerDatabase(Connection c, ServerAdminOp op, BinaryReader r, BinaryWriter w)
        {
            string by = c.Account.Name;
            switch (op)
            {
                case ServerAdminOp.DbGet:
                {
                    ServerAdminDbCatalog catalog = (ServerAdminDbCatalog)r.ReadByte();
                    int page = Math.Max(0, r.ReadInt32());
                    string filter = ServerAdminBinary.ReadString(r);
                    List<DbRecord> found = Catalog(catalog).Values.Where(x => RecordName(x).IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                    WritePage(w, found, page, x =>
                    {
                        w.Write(x.Index);
                        ServerAdminBinary.WriteString(w, RecordName(x));
                    });
                    return null;
                }
                case ServerAdminOp.DbGetRecord:
                {
                    DbRecord record = Record((ServerAdminDbCatalog)r.ReadByte(), r.ReadInt32());
                    if (record == null) return "No such record.";
                    w.Write((byte)record.Catalog);
                    w.Write(record.Index);
                    ServerAdminBinary.WriteFields(w, new[] { ("Index", "int", record.Index.ToString()) }.Concat(record.Fields));
                    return null;
                }
                case ServerAdminOp.DbPut:
                {
                    DbRecord record = Record((ServerAdminDbCatalog)r.ReadByte(), r.ReadInt32());
                    if (record == null) return "No such record.";
                    foreach ((string name, string _, string value) in ServerAdminBinary.ReadFields(r))
                        if (name != "Index") Set(record, name, value);
                    Activity(Name(record.Catalog) + " " + record.Index + " saved by " + by);
                    return null;
                }
                case ServerAdminOp.DbCreate:
                {
                    DbRecord record = NewRecord((ServerAdminDbCatalog)r.ReadByte());
                    Activity(Name(record.Catalog) + " " + record.Index + " created by " + by);
                    w.Write((byte)record.Catalog);
                    w.Write(record.Index);
                    return null;
                }
                case ServerAdminOp.DbDelete:
                {
                    ServerAdminDbCatalog catalog = (ServerAdminDbCatalog)r.ReadByte();
                    int index = r.ReadInt32();
                    if (!Catalog(catalog).Remove(index)) return "No such record.";
                    Activity(Name(catalog) + " " + index + " removed by " + by);
                    return null;
                }
                case ServerAdminOp.DbGetScript:
                case ServerAdminOp.DbGetDrops:
                {
                    bool drops = op == ServerAdminOp.DbGetDrops;
                    int index = r.ReadInt32();
                    DbRecord record = Record(drops ? ServerAdminDbCatalog.Monster : ServerAdminDbCatalog.Npc, index);
                    if (record == null) return drops ? "No monster " + index + " for a drop file." : "No NPC " + index + " for a script.";
                    string file = drops ? "Drops/" + Value(record, "Name") + ".txt" : "NPCs/" + Value(record, "FileName") + ".txt";
                    if (!DataTexts.ContainsKey(file)) DataTexts[file] = File.Exists(DataPath(file)) ? File.ReadAllText(DataPath(file)) : string.Empty;
                    w.Write(index);
                    ServerAdminBinary.WriteString(w, file);
                    ServerAdminBinary.WriteString(w, DataTexts[file]);
                    return null;
                }
                case ServerAdminOp.DbSaveScript:
                case ServerAdminOp.DbSaveDrop:
                {
                    r.ReadInt32();
                    string file = ServerAdminBinary.ReadString(r);
                    if (!DataTexts.ContainsKey(file)) return "Open " + file + " first.";
                    DataTexts[file] = ServerAdminBinary.ReadString(r);
                    Activity(file + " saved by " + by);
                    return null;
                }
                case ServerAdminOp.DbGetMapMarkers:
                {
                    int index = r.ReadInt32();
                    DbRecord map = Record(ServerAdminDbCatalog.Map, index);
                    if (map == null) return "No map " + index + " for markers.";
                    w.Write(index);
                    ServerAdminBinary.WriteString(w, Value(map, "Title"));
                    // Respawns: monster,x,y,count,spread,...; MineZones: x,y,size,mine (no stock is kept).
                    foreach ((string key, int[] cells) in new[] { ("Respawns", new[] { 0, 1, 2, 3, 4 }), ("MineZones", new[] { 3, 0, 1, 2, -1 }) })
                    {
                        List<string[]> rows = Value(map, key).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split(',')).ToList();
                        w.Write(rows.Count);
                        foreach (string[] row in rows)
                        {
                            w.Write((byte)0);
                            foreach (int cell in cells)
                                w.Write(cell >= 0 && cell < row.Length && int.TryParse(row[cell].Trim(), out int n) ? n : 0);
                        }
                    }
                    return null;
                }
                case ServerAdminOp.DbExport:
                {
                    ServerAdminDbCatalog catalog = (ServerAdminDbCatalog)r.ReadByte();
                    string file = "Export-" + Name(catalog) + ".txt", text = FormatRecords(Catalog(catalog).Values);
                    File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), text);
                    Activity("Exported " + file + " for " + by);
                    ServerAdminBinary.WriteString(w, file);
                    ServerAdminBinary.WriteString(w, text);
                    return null;
                }
                case ServerAdminOp.DbImport:
                {
                    ServerAdminDbCatalog catalog = (ServerAdminDbCatalog)r.ReadByte();
                    string error = ParseRecords(ServerAdminBinary.ReadString(r), out List<DbRecord> records);
                    if (error != null) return error;
                    if (records.Any(x => x.Catalog != catalog)) return "The text holds records of another catalog.";
                    foreach (DbRecord x in records) Catalog(catalog)[x.Index] = x;
                    Activity("Imported " + records.Count + " " + Name(catalog) + " record(s) for " + by);
                    w.Write(records.Count);
                    return null;
                }
                case ServerAdminOp.ShopTools:
                {
                    byte tool = r.ReadByte();
                    if (tool == 1) creditRate = r.ReadInt16();
                    if (tool == 1) Activity("Game shop credit rate set to " + creditRate + " by " + by);
                    if (tool == 2) Activity("Game shop logs reset by " + by);
                    w.Write(tool);
                    w.Write(creditRate);
                    return null;
                }
                case ServerAdminOp.ItemShopAdd:
                {
                    r.ReadByte();
                    DbRecord item = Record(ServerAdminDbCatalog.Item, r.ReadInt32());
                    if (item == null) return "No such item.";
                    DbRecord row = NewRecord(ServerAdminDbCatalog.GameShop);
                    foreach ((string name, string value) in new[] { ("GIndex", row.Index.ToString()), ("ItemIndex", item.Index.ToString()), ("Name", Value(item, "Name")), ("GoldPrice", Value(item, "Price")), ("Count", "1"), ("Category", Value(item, "Type")) })
                        Set(row, name, value);
                    Activity("Game shop " + row.Index + " made of item " + item.Index + " by " + by);
                    return null;
                }
                default:
                    return NotSupported;
            }
        }

        static DbRecord Record(ServerAdminDbCatalog catalog, int index) => Catalog(catalog).TryGetValue(index, out DbRecord x) ? x : null;

        static string Value(DbRecord record, string name) => record.Fields.FirstOrDefault(x => x.Name == name).Value ?? string.Empty;

        static string RecordName(DbRecord record) => Value(record, record.Catalog == ServerAdminDbCatalog.Map ? "Title" : "Name");

        static void Set(DbRecord record, string name, string value)
        {
            int i = record.Fields.FindIndex(x => x.Name == name);
            if (i >= 0) record.Fields[i] = (name, record.Fields[i].Type, value);
            else record.Fields.Add((name, TypeOf(value), value));
        }

        static string TypeOf(string value) => value == "true" || value == "false" ? "bool" : "string";

        // The next index, with the fields of the catalog's first record blanked (bools false) and a new name.
        static DbRecord NewRecord(ServerAdminDbCatalog catalog)
        {
            SortedDictionary<int, DbRecord> records = Catalog(catalog);
            DbRecord record = new() { Catalog = catalog, Index = records.Count == 0 ? 1 : records.Keys.Max() + 1 };
            if (records.Count > 0) record.Fields = records.Values.First().Fields.Select(x => (x.Name, x.Type, x.Type == "bool" ? "false" : string.Empty)).ToList();
            Set(record, catalog == ServerAdminDbCatalog.Map ? "Title" : "Name", "New " + Name(catalog) + " " + record.Index);
            return records[record.Index] = record;
        }

        static string FormatRecords(IEnumerable<DbRecord> records)
        {
            StringBuilder text = new();
            foreach (DbRecord x in records)
            {
                text.Append('[').Append(Name(x.Catalog)).Append(' ').Append(x.Index).Append("]\r\n");
                foreach ((string name, string _, string value) in x.Fields)
                    text.Append(name).Append('=').Append(value.Replace("\r\n", "\n").Replace("\n", "\\n")).Append("\r\n");
                text.Append("\r\n");
            }
            return text.ToString();
        }

        // The data file's format: "[Catalog Index]" starts a record, Name=Value lines fill it, "#" lines are notes.
        static string ParseRecords(string text, out List<DbRecord> records)
        {
            records = new();
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.TrimEnd('\r'), trimmed = line.Trim();
                if (trimmed.Length == 0 || trimmed.StartsWith("#")) continue;
                string[] head = trimmed.StartsWith("[") && trimmed.EndsWith("]") ? trimmed.Substring(1, trimmed.Length - 2).Split(' ') : null;
                int eq = line.IndexOf('=');
                if (head != null && head.Length == 2 && Enum.TryParse(head[0], out ServerAdminDbCatalog catalog) && Enum.IsDefined(typeof(ServerAdminDbCatalog), catalog) && int.TryParse(head[1], out int index))
                    records.Add(new DbRecord { Catalog = catalog, Index = index });
                else if (head == null && eq > 0 && records.Count > 0)
                    records[records.Count - 1].Fields.Add((line.Substring(0, eq), TypeOf(line.Substring(eq + 1)), line.Substring(eq + 1).Replace("\\n", "\r\n")));
                else
                    return "Bad line: " + trimmed;
            }
            return null;
        }
    }
}
