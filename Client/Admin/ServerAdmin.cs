/*
 * Defines the request codes, log channels, player and account actions and database tables used by
 * the server admin messages, and the helpers that turn their payloads into bytes and back. The
 * format carries no field tags or names. A reader must call the Read helpers in the same order the
 * writer called the matching Write helpers. ReadPayload wraps a received byte array and hands the
 * reader to a callback. Strings use BinaryWriter's length-prefixed form, and lists and field sets
 * start with an Int32 count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Client.Admin
{
    /// <summary>
    /// What a ServerAdmin request asks for. The server echoes the op it was sent, so a request's
    /// name and the name its reply is handled under are one value.
    /// </summary>
    public enum ServerAdminOp : byte
    {
        OpenWindow = 0,
        GetStatus = 1,
        GetLogs = 2,
        /// <summary>
        /// Each alias holds the same value as the name before it, so ListPlayers and Players
        /// compare equal. A switch may case only one of them, and Enum.ToString on 3 may print
        /// either name.
        /// </summary>
        ListPlayers = 3, Players = ListPlayers,
        GetPlayerDetails = 4, PlayerDetail = GetPlayerDetails,
        SavePlayer = 5, PlayerAction = SavePlayer,
        ListAccounts = 6, AccountSearch = ListAccounts,
        GetAccountDetails = 7, AccountDetail = GetAccountDetails,
        SaveAccount = 8, AccountAction = SaveAccount,
        BroadcastMessage = 9,
        ReloadNpcs = 10,
        ReloadDrops = 11,
        Reboot = 12,
        StopServer = 13,
        ExportWordKillers = 14,
        GetAnalytics = 15, Analytics = GetAnalytics,
        AgentCommand = 16,
        RunAgents = 17,
        PauseAgents = 18,
        StopAgents = 19,
        /// <summary>
        /// Three names share the value 20 here, and 21 on the next line, so a request sent as
        /// GetConfig is handled under GetServerConfig.
        /// </summary>
        GetServerConfig = 20, ConfigGet = GetServerConfig, GetConfig = GetServerConfig,
        SaveServerConfig = 21, ConfigSave = SaveServerConfig, SetConfig = SaveServerConfig,
        GetSystemConfig = 22, ConfigSystem = GetSystemConfig,
        ConfigSystemSave = 23,
        GetMonsterList = 24, ConfigMonsters = GetMonsterList,
        SaveMonsterList = 25, TuneMonster = SaveMonsterList,
        ListDbRecords = 26, DbGet = ListDbRecords,
        GetDbRecord = 27, DbGetRecord = GetDbRecord,
        DbPut = 28,
        CreateDbRecord = 29, DbCreate = CreateDbRecord,
        DeleteDbRecord = 30, DbDelete = DeleteDbRecord,
        ExportDbCatalog = 31, DbExport = ExportDbCatalog,
        ImportDbCatalog = 32, DbImport = ImportDbCatalog,
        GetScriptText = 33, DbGetScript = GetScriptText,
        GetDropText = 34, DbGetDrops = GetDropText,
        GetMapMarkers = 35, DbGetMapMarkers = GetMapMarkers,
        SaveMapMarker = 36, DbSaveScript = SaveMapMarker,
        DbSaveDrop = 37,
        GetGameShopTools = 38, ShopTools = GetGameShopTools,
        ItemShopAdd = 39,
        ListBugReports = 40, BugReports = ListBugReports,
        GetBugReportImage = 41, BugImage = GetBugReportImage,
        GetExperienceList = 42, ExpList = GetExperienceList,
        SaveExperienceList = 43, SaveEntityFile = SaveExperienceList,
    }

    /// <summary>
    /// Values follow declaration order from 0, so Activity is 0 and Agent is 5. Inserting or
    /// reordering members changes every later value.
    /// </summary>
    public enum ServerAdminLogChannel : byte
    {
        Activity,
        Debug,
        Chat,
        Idle,
        McpChat,
        Agent,
    }

    /// <summary>
    /// SetName is 0 and BroadcastMessage is 8. The numbers come only from declaration order, so a
    /// new member belongs at the end.
    /// </summary>
    public enum ServerAdminPlayerAction : byte
    {
        SetName,
        SetLevel,
        Disconnect,
        Kill,
        SafeLogout,
        SetCredits,
        KillPets,
        ChatBan,
        BroadcastMessage,
    }

    /// <summary>
    /// Create is 0 and Profile is 8. The numbers come only from declaration order, as with the
    /// player actions.
    /// </summary>
    public enum ServerAdminAccountAction : byte
    {
        Create,
        BanDay,
        BanWeek,
        BanPermanent,
        SetGold,
        SetCredits,
        SetAdmin,
        WipeAllAccounts,
        Profile,
    }

    /// <summary>
    /// The server's database tables. The plural names (and Shops) are the same tables as the singular ones (and GameShop).
    /// </summary>
    public enum ServerAdminDbCatalog : byte
    {
        /// <summary>
        /// The singular names count up from Map at 0 to MirScripts at 15, for example Item 1 and
        /// GameShop 7.
        /// </summary>
        Map,
        Item,
        Monster,
        Npc,
        Quest,
        Magic,
        Conquest,
        GameShop,
        Guild,
        Recipe,
        Config,
        Spawns,
        Warps,
        MapExits,
        ScriptedNpcs,
        MirScripts,
        /// <summary>
        /// Each alias takes the value of its singular name rather than a new one, so Items is 1 and
        /// Shops is 7, and the enum still has only 16 distinct values.
        /// </summary>
        Items = Item,
        Monsters = Monster,
        Npcs = Npc,
        Quests = Quest,
        Magics = Magic,
        Shops = GameShop,
    }

    /// <summary>
    /// The encoding of ServerAdmin payloads, shared by the client and the server stand-in: strings
    /// as BinaryWriter writes them (null as ""), lists as an Int32 count and their items.
    /// </summary>
    public static class ServerAdminBinary
    {
        /// <summary>
        /// A null payload is read as an empty stream, so the first read inside the callback throws
        /// EndOfStreamException. The reader is disposed when the callback returns, so the callback
        /// must not keep it.
        /// </summary>
        public static void ReadPayload(byte[] payload, Action<BinaryReader> read)
        {
            using BinaryReader reader = new BinaryReader(new MemoryStream(payload ?? Array.Empty<byte>(), false));
            read(reader);
        }

        /// <summary>
        /// Reads BinaryWriter's length-prefixed UTF-8 string. A null written through WriteString
        /// comes back as "", so null does not survive a round trip.
        /// </summary>
        public static string ReadString(BinaryReader reader) => reader.ReadString();

        public static void WriteString(BinaryWriter writer, string value) => writer.Write(value ?? string.Empty);

        public static List<string> ReadStrings(BinaryReader reader)
        {
            // A negative count gives an empty list because the loop never runs. A count larger
            // than the data reads until the stream ends and then throws.
            int count = reader.ReadInt32();
            List<string> list = new List<string>();
            for (int i = 0; i < count; i++) list.Add(reader.ReadString());
            return list;
        }

        public static void WriteStrings(BinaryWriter writer, ICollection<string> values)
        {
            // The count goes first so ReadStrings knows how many strings follow. ICollection gives
            // that count without enumerating the values twice.
            writer.Write(values.Count);
            foreach (string value in values) WriteString(writer, value);
        }

        /// <summary>
        /// C# evaluates arguments left to right, so X is read before Y, matching the order
        /// WritePoint writes them.
        /// </summary>
        public static Point ReadPoint(BinaryReader reader) => new Point(reader.ReadInt32(), reader.ReadInt32());

        public static void WritePoint(BinaryWriter writer, Point p)
        {
            writer.Write(p.X);
            writer.Write(p.Y);
        }

        public static List<(string Name, string Type, string Value)> ReadFields(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            List<(string Name, string Type, string Value)> fields = new List<(string Name, string Type, string Value)>();
            // Tuple elements are read left to right, giving name, type and value in the order
            // WriteFields writes them.
            for (int i = 0; i < count; i++) fields.Add((reader.ReadString(), reader.ReadString(), reader.ReadString()));
            return fields;
        }

        public static void WriteFields(BinaryWriter writer, IEnumerable<(string Name, string Type, string Value)> fields)
        {
            // The fields are copied into a list so their count can be written before the items and
            // the sequence is enumerated only once.
            List<(string Name, string Type, string Value)> list = new List<(string Name, string Type, string Value)>(fields);
            writer.Write(list.Count);
            foreach ((string name, string type, string value) in list)
            {
                WriteString(writer, name);
                WriteString(writer, type);
                WriteString(writer, value);
            }
        }
    }
}
