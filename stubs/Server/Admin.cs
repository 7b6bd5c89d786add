// Stand-in for the game server's admin handling behind the client's server window: it answers
// ClientPackets.ServerAdmin requests from the in-memory accounts and characters of Program.cs,
// keeps the log channels in memory, and handles chat lines.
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
        const int PageSize = 100;
        const string NotSupported = "Not supported by the stand-in.";
        const int MaxLogLines = 500;
        static long nextLogSeq = 1;
        static readonly Dictionary<ServerAdminLogChannel, List<(long Seq, string Text)>> Logs =
            Enum.GetValues(typeof(ServerAdminLogChannel)).Cast<ServerAdminLogChannel>().ToDictionary(x => x, x => new List<(long Seq, string Text)>());

        public static void AddLog(ServerAdminLogChannel channel, string text)
        {
            lock (Logs)
            {
                List<(long Seq, string Text)> lines = Logs[channel];
                lines.Add((nextLogSeq++, text + "\r\n"));
                if (lines.Count > MaxLogLines * 2) lines.RemoveRange(0, lines.Count - MaxLogLines);
            }
        }

        // Writes one page of rows: the total, the page, the count on it, then each row.
        static void WritePage<T>(BinaryWriter w, List<T> found, int page, Action<T> row)
        {
            List<T> shown = found.Skip(page * PageSize).Take(PageSize).ToList();
            w.Write(found.Count);
            w.Write(page);
            w.Write(shown.Count);
            foreach (T x in shown) row(x);
        }

        // Printed on the console and kept on the Activity channel.
        public static void Activity(string text)
        {
            Log(text);
            AddLog(ServerAdminLogChannel.Activity, text);
        }

        static string Date(DateTime d) => d == default ? string.Empty : d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        static void OpenWindow(string[] args, bool makeAdmin)
        {
            if (args.Length == 0) { Log("Usage: " + (makeAdmin ? "admin" : "window") + " ACCOUNT"); return; }
            List<Connection> targets;
            lock (Lock)
            {
                if (!Accounts.TryGetValue(args[0], out Account account)) { Log("No such account: " + args[0]); return; }
                if (makeAdmin) account.Admin = true;
                targets = Connections.Where(x => x.Account == account && x.InGame).ToList();
            }
            if (makeAdmin) Activity(args[0] + " is now an admin");
            foreach (Connection c in targets)
                Send(c, new ServerPackets.ServerAdmin { Op = (ushort)ServerAdminOp.OpenWindow, RequestId = 0, Ok = true });
            Log("Server window opened on " + targets.Count + " connection(s) of " + args[0]);
        }

        // Drops a connection at once; Shutdown wakes its blocked read on Mono, where Close alone does not.
        static void Kick(Connection c)
        {
            bool listed;
            lock (Lock) listed = Connections.Remove(c);
            c.InGame = false;
            try { c.Client.Client.Shutdown(System.Net.Sockets.SocketShutdown.Both); } catch (Exception) { }
            c.Client.Close();
            if (listed) Activity("[" + c.Id + "] " + (c.Character?.Info.Name ?? c.Account?.Name ?? "Connection") + " disconnected by an admin");
        }

        static Connection Online(Character ch) => Connections.FirstOrDefault(x => x.InGame && x.Character == ch);

        static void Chat(Connection c, ClientPackets.Chat p)
        {
            string name = c.Character?.Info.Name ?? c.Account?.Name ?? "?";
            AddLog(ServerAdminLogChannel.Chat, name + ": " + p.Message);
            string[] words = (p.Message ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length >= 2 && words[0].Equals("@RECALL", StringComparison.OrdinalIgnoreCase) && c.Account?.Admin == true)
            {
                Connection target;
                lock (Lock) target = Connections.FirstOrDefault(x => x.InGame && string.Equals(x.Character?.Info.Name, words[1], StringComparison.OrdinalIgnoreCase));
                Activity("Recall " + words[1]);
                if (target != null) Send(target, new ServerPackets.Chat { Message = "You have been recalled by " + name + "." });
            }
        }

        static void ServerAdmin(Connection c, ClientPackets.ServerAdmin p)
        {
            ServerAdminOp op = (ServerAdminOp)p.Op;
            AddLog(ServerAdminLogChannel.Debug, "ServerAdmin " + op + " #" + p.RequestId);
            ServerPackets.ServerAdmin reply = new() { Op = p.Op, RequestId = p.RequestId };
            if (c.Account?.Admin != true)
                reply.Error = "Not an admin account.";
            else
            {
                using MemoryStream stream = new();
                using BinaryWriter writer = new(stream);
                string error;
                try
                {
                    using BinaryReader reader = new(new MemoryStream(p.Payload ?? Array.Empty<byte>(), false));
                    lock (Lock) error = Answer(c, op, reader, writer);
                }
                catch (EndOfStreamException)
                {
                    error = "Bad request payload.";
                }
                writer.Flush();
                reply.Ok = error == null;
                reply.Error = error ?? string.Empty;
                if (reply.Ok) reply.Payload = stream.ToArray();
            }
            Send(c, reply);
        }

        // Answers one op under Lock: writes the reply payload and returns null, or returns the error.
        static string Answer(Connection c, ServerAdminOp op, BinaryReader r, BinaryWriter w)
        {
            string by = c.Account.Name;
            switch (op)
            {
                case ServerAdminOp.GetStatus:
                {
                    int players = Connections.Count(x => x.InGame);
                    w.Write(players);
                    w.Write(players);
                    w.Write(0);
                    w.Write(Connections.Count);
                    ServerAdminBinary.WriteString(w, "0ms");
                    w.Write(true);
                    w.Write(c.Account.Admin);
                    return null;
                }
                case ServerAdminOp.GetLogs:
                {
                    byte channel = r.ReadByte();
                    long since = r.ReadInt64();
                    if (!Enum.IsDefined(typeof(ServerAdminLogChannel), channel)) return "No such log channel.";
                    List<(long Seq, string Text)> lines;
                    long after;
                    lock (Logs)
                    {
                        List<(long Seq, string Text)> all = Logs[(ServerAdminLogChannel)channel];
                        after = all.Count > 0 ? all[all.Count - 1].Seq : 0;
                        lines = all.Where(x => x.Seq > since).ToList();
                    }
                    if (lines.Count > MaxLogLines) lines = lines.Skip(lines.Count - MaxLogLines).ToList();
                    w.Write(after);
                    w.Write(lines.Count);
                    foreach ((long seq, string text) in lines)
                    {
                        w.Write(seq);
                        ServerAdminBinary.WriteString(w, text);
                    }
                    return null;
                }
                case ServerAdminOp.ListPlayers:
                {
                    int page = Math.Max(0, r.ReadInt32());
                    List<Connection> players = Connections.Where(x => x.InGame && x.Character != null).OrderBy(x => x.Character.Info.Name, StringComparer.OrdinalIgnoreCase).ToList();
                    WritePage(w, players, page, x =>
                    {
                        w.Write(x.Character.Info.Index);
                        ServerAdminBinary.WriteString(w, x.Character.Info.Name);
                        ServerAdminBinary.WriteString(w, x.Account.Name);
                        ServerAdminBinary.WriteString(w, x.IP);
                        w.Write(x.Character.Level);
                        ServerAdminBinary.WriteString(w, x.Character.Map);
                        w.Write(false); // fly
                        w.Write(x.Character.PkPoints >= 200);
                        w.Write(false); // show
                        w.Write(false); // god
                        w.Write((byte)0); // friendFrom
                    });
                    return null;
                }
                case ServerAdminOp.GetPlayerDetails:
                {
                    int index = r.ReadInt32();
                    (Account account, Character ch) = FindCharacter(index);
                    if (ch == null) return "No such player.";
                    Connection online = Online(ch);
                    bool accountBan = account.Banned && account.BanUntil > DateTime.Now;
                    bool chatBan = ch.ChatBanUntil > DateTime.Now;
                    DateTime until = !accountBan ? ch.ChatBanUntil : !chatBan ? account.BanUntil : (account.BanUntil > ch.ChatBanUntil ? account.BanUntil : ch.ChatBanUntil);
                    w.Write(ch.Info.Index);
                    ServerAdminBinary.WriteString(w, ch.Info.Name);
                    w.Write((ushort)Math.Max(0, Math.Min(ushort.MaxValue, ch.Level)));
                    ServerAdminBinary.WriteString(w, account.Name);
                    w.Write(account.Gold);
                    w.Write(accountBan || chatBan);
                    ServerAdminBinary.WriteString(w, accountBan || chatBan ? Date(until) : string.Empty);
                    w.Write(online != null);
                    ServerAdminBinary.WriteString(w, ch.Map);
                    w.Write(ch.PkPoints);
                    ServerAdminBinary.WriteString(w, account.LastIP);
                    ServerAdminBinary.WriteString(w, online != null ? "TCP " + online.IP : "Offline");
                    return null;
                }
                case ServerAdminOp.SavePlayer:
                    return PlayerAction(by, r.ReadInt32(), (ServerAdminPlayerAction)r.ReadByte(), ServerAdminBinary.ReadString(r));
                case ServerAdminOp.ListAccounts:
                {
                    string filter = ServerAdminBinary.ReadString(r);
                    int page = Math.Max(0, r.ReadInt32());
                    List<Account> found = Accounts.Values.Where(x => x.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(x => x.Index).ToList();
                    WritePage(w, found, page, a =>
                    {
                        w.Write(a.Index);
                        ServerAdminBinary.WriteString(w, a.Name);
                        w.Write(a.Banned);
                        w.Write(a.Gold);
                    });
                    return null;
                }
                case ServerAdminOp.GetAccountDetails:
                {
                    int index = r.ReadInt32();
                    Account a = Accounts.Values.FirstOrDefault(x => x.Index == index);
                    if (a == null) return "No such account.";
                    w.Write(a.Index);
                    ServerAdminBinary.WriteString(w, a.Name);
                    w.Write(a.Gold);
                    w.Write(a.Admin);
                    w.Write(a.Banned);
                    ServerAdminBinary.WriteString(w, a.BanReason);
                    ServerAdminBinary.WriteString(w, a.Banned ? Date(a.BanUntil) : string.Empty);
                    w.Write(a.Characters.Count);
                    foreach (Character ch in a.Characters)
                    {
                        w.Write(ch.Info.Index);
                        ServerAdminBinary.WriteString(w, ch.Info.Name);
                        w.Write((ushort)Math.Max(0, Math.Min(ushort.MaxValue, ch.Level)));
                    }
                    foreach (string s in new[] { a.Password, a.UserName, a.BirthDate, a.SecretQuestion, a.SecretAnswer, a.EMailAddress, Date(a.CreationDate), a.CreationIP, Date(a.LastDate), a.LastIP })
                        ServerAdminBinary.WriteString(w, s);
                    return null;
                }
                case ServerAdminOp.SaveAccount:
                    return AccountAction(c, r.ReadInt32(), (ServerAdminAccountAction)r.ReadByte(), ServerAdminBinary.ReadString(r));
                case ServerAdminOp.BroadcastMessage:
                {
                    string text = ServerAdminBinary.ReadString(r);
                    AddLog(ServerAdminLogChannel.Chat, "Broadcast by " + by + ": " + text);
                    Log("Broadcast by " + by + ": " + text);
                    Broadcast(new ServerPackets.Chat { Message = text });
                    return null;
                }
                case ServerAdminOp.ReloadNpcs:
                    Activity("Reload NPCs requested by " + by);
                    return null;
                case ServerAdminOp.ReloadDrops:
                    Activity("Reload drops requested by " + by);
                    return null;
                case ServerAdminOp.Reboot:
                    Activity("Reboot requested by " + by + " (the stand-in keeps running)");
                    return null;
                case ServerAdminOp.StopServer:
                    Activity("Stop server requested by " + by + " (the stand-in keeps running)");
                    return null;
                case ServerAdminOp.ExportWordKillers:
                {
                    string name = "WordKillers-" + DateTime.Now.ToString("yyyyMMdd-HHmm", CultureInfo.InvariantCulture) + ".txt";
                    File.WriteAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Connections.Where(x => x.InGame && x.Character != null).Select(x => x.Character.Info.Name));
                    Activity("Exported " + name + " for " + by);
                    ServerAdminBinary.WriteString(w, name);
                    return null;
                }
                case ServerAdminOp.AgentCommand:
                {
                    string agent = ServerAdminBinary.ReadString(r);
                    string text = ServerAdminBinary.ReadString(r);
                    AddLog(ServerAdminLogChannel.Agent, agent + ": " + text);
                    foreach (Connection x in Connections.Where(x => x.Character != null && string.Equals(x.Character.Info.Name, agent, StringComparison.OrdinalIgnoreCase)).ToList())
                        Send(x, new ServerPackets.Chat { Message = text });
                    return null;
                }
                default:
                    string answer = AnswerDatabase(c, op, r, w);
                    return answer != NotSupported ? answer : AnswerSettings(c, op, r, w);
            }
        }

        static (Account, Character) FindCharacter(int index)
        {
            foreach (Account a in Accounts.Values)
                foreach (Character ch in a.Characters)
                    if (ch.Info.Index == index) return (a, ch);
            return (null, null);
        }

        static string PlayerAction(string by, int index, ServerAdminPlayerAction action, string arg)
        {
            (Account account, Character ch) = FindCharacter(index);
            if (ch == null) return "No such player.";
            Connection online = Online(ch);
            string name = ch.Info.Name;
            switch (action)
            {
                case ServerAdminPlayerAction.SetName:
                    arg = arg.Trim();
                    if (arg.Length == 0) return "The name is blank.";
                    if (Accounts.Values.Any(a => a.Characters.Any(x => x != ch && string.Equals(x.Info.Name, arg, StringComparison.OrdinalIgnoreCase)))) return "The name is taken.";
                    ch.Info.Name = arg;
                    break;
                case ServerAdminPlayerAction.SetLevel:
                    if (!int.TryParse(arg, out int level) || level < 1 || level > ushort.MaxValue) return "Bad level: " + arg;
                    ch.Level = level;
                    break;
                case ServerAdminPlayerAction.Disconnect:
                    if (online == null) return "The player is not online.";
                    Kick(online);
                    break;
                case ServerAdminPlayerAction.Kill:
                    if (online != null) Send(online, new ServerPackets.Chat { Message = "You have been killed by an admin." });
                    break;
                case ServerAdminPlayerAction.SafeLogout:
                    ch.Map = "SafeZone";
                    break;
                case ServerAdminPlayerAction.SetCredits:
                    if (!uint.TryParse(arg, out uint credits)) return "Bad credits: " + arg;
                    ch.Credits = credits;
                    break;
                case ServerAdminPlayerAction.KillPets:
                    break;
                case ServerAdminPlayerAction.ChatBan:
                    if (!DateTime.TryParse(arg, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime until) && !DateTime.TryParse(arg, out until)) return "Bad date: " + arg;
                    ch.ChatBanUntil = until;
                    break;
                case ServerAdminPlayerAction.BroadcastMessage:
                    if (online == null) return "The player is not online.";
                    Send(online, new ServerPackets.Chat { Message = arg });
                    break;
                default:
                    return "Unknown player action.";
            }
            Activity("Player " + name + " (" + account.Name + "): " + action + " " + arg + " by " + by);
            return null;
        }

        static string AccountAction(Connection c, int index, ServerAdminAccountAction action, string arg)
        {
            string by = c.Account.Name;
            if (action == ServerAdminAccountAction.Create)
            {
                arg = arg.Trim();
                if (arg.Length == 0) return "The account id is blank.";
                if (Accounts.ContainsKey(arg)) return "The account exists.";
                NewAccount(arg, "password", string.Empty);
                Activity("Account " + arg + " created by " + by);
                return null;
            }
            if (action == ServerAdminAccountAction.WipeAllAccounts)
            {
                foreach (Account a in Accounts.Values.Where(x => x != c.Account).ToList())
                {
                    Accounts.Remove(a.Name);
                    foreach (Connection x in Connections.Where(x => x.Account == a).ToList()) Kick(x);
                }
                Activity("All accounts but " + by + " wiped by " + by);
                return null;
            }

            Account account = Accounts.Values.FirstOrDefault(x => x.Index == index);
            if (account == null) return "No such account.";
            string name = account.Name;
            switch (action)
            {
                case ServerAdminAccountAction.BanDay:
                case ServerAdminAccountAction.BanWeek:
                case ServerAdminAccountAction.BanPermanent:
                    account.Banned = true;
                    account.BanReason = arg;
                    account.BanUntil = action == ServerAdminAccountAction.BanDay ? DateTime.Now.AddDays(1) : action == ServerAdminAccountAction.BanWeek ? DateTime.Now.AddDays(7) : DateTime.MaxValue;
                    break;
                case ServerAdminAccountAction.SetGold:
                    if (!uint.TryParse(arg, out uint gold)) return "Bad gold: " + arg;
                    account.Gold = gold;
                    break;
                case ServerAdminAccountAction.SetCredits:
                    if (!uint.TryParse(arg, out uint credits)) return "Bad credits: " + arg;
                    account.Credits = credits;
                    break;
                case ServerAdminAccountAction.SetAdmin:
                    if (string.IsNullOrWhiteSpace(arg)) account.Admin = !account.Admin;
                    else if (!TryParseBool(arg, out bool admin)) return "Bad value: " + arg;
                    else account.Admin = admin;
                    break;
                case ServerAdminAccountAction.Profile:
                {
                    string error = Profile(account, arg);
                    if (error != null) return error;
                    break;
                }
                default:
                    return "Unknown account action.";
            }
            Activity("Account " + name + ": " + action + " " + arg.Replace("\r\n", "; ") + " by " + by);
            return null;
        }

        static bool TryParseBool(string text, out bool value)
        {
            text = text.Trim();
            value = text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
            return value || text == "0" || text.Equals("false", StringComparison.OrdinalIgnoreCase);
        }

        // Applies "Key=Value" lines; every line is checked before any is set.
        static string Profile(Account account, string text)
        {
            List<(string Key, string Value)> pairs = new();
            foreach (string line in text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = line.IndexOf('=');
                if (eq <= 0) return "Bad profile line: " + line;
                string key = line.Substring(0, eq).Trim(), value = line.Substring(eq + 1);
                if ((key == "Banned" || key == "Admin") && !TryParseBool(value, out _)) return "Bad value for " + key + ": " + value;
                if (key == "AccountID" && (value.Trim().Length == 0 || (value != account.Name && Accounts.ContainsKey(value)))) return "Bad or taken account id: " + value;
                if (!new[] { "AccountID", "Password", "UserName", "BirthDate", "SecretQuestion", "SecretAnswer", "EMailAddress", "BanReason", "Banned", "Admin" }.Contains(key)) return "Unknown profile key: " + key;
                pairs.Add((key, value));
            }
            foreach ((string key, string value) in pairs)
            {
                switch (key)
                {
                    case "AccountID":
                        Accounts.Remove(account.Name);
                        account.Name = value;
                        Accounts[value] = account;
                        break;
                    case "Password": account.Password = value; break;
                    case "UserName": account.UserName = value; break;
                    case "BirthDate": account.BirthDate = value; break;
                    case "SecretQuestion": account.SecretQuestion = value; break;
                    case "SecretAnswer": account.SecretAnswer = value; break;
                    case "EMailAddress": account.EMailAddress = value; break;
                    case "BanReason": account.BanReason = value; break;
                    case "Banned":
                        TryParseBool(value, out account.Banned);
                        if (account.Banned && account.BanUntil <= DateTime.Now) account.BanUntil = DateTime.MaxValue;
                        break;
                    case "Admin": TryParseBool(value, out account.Admin); break;
                }
            }
            return null;
        }
    }
}
