// Stand-in for the game server: a console program that speaks the client's wire format
// (the packet files of 002_ClientPackets/src) on 127.0.0.1. It has no game world; accounts and
// characters live in memory only and are made the first time a name logs in. The server window's
// admin ops are answered in Admin.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Client.Admin;

namespace Server
{
    public sealed class Account
    {
        public int Index;
        public string Name = string.Empty;
        public string Password = string.Empty;
        public List<Character> Characters = new();
        public bool Admin, Banned;
        public string BanReason = string.Empty;
        public DateTime BanUntil;
        public uint Gold, Credits;
        public string UserName = string.Empty, BirthDate = string.Empty, SecretQuestion = string.Empty, SecretAnswer = string.Empty, EMailAddress = string.Empty;
        public DateTime CreationDate, LastDate;
        public string CreationIP = string.Empty, LastIP = string.Empty;
    }

    public sealed class Character
    {
        public SelectInfo Info;
        public int Level = 1;
        public string Map = "Town";
        public int PkPoints;
        public DateTime ChatBanUntil;
        public uint Credits;
    }

    public sealed class Connection
    {
        public int Id;
        public TcpClient Client;
        public NetworkStream Stream;
        public readonly object SendLock = new();
        public string IP = string.Empty;
        public Account Account;
        public Character Character;
        public bool InGame;
    }

    public static partial class Program
    {
        static readonly object Lock = new();
        static readonly Dictionary<string, Account> Accounts = new();
        static readonly List<Connection> Connections = new();
        static int nextConnectionId = 1;
        static int nextCharacterIndex = 1;
        static int nextAccountIndex = 1;
        static TcpListener listener;

        static readonly Dictionary<string, Action<string[]>> Commands = new()
        {
            ["help"] = args => Log("Commands: " + string.Join(", ", Commands.Keys.OrderBy(k => k))),
            ["quit"] = args => Environment.Exit(0),
            // group NAME:MAP:HP:MP ... pushes a group to the players in game; endgroup ends it.
            ["group"] = args => Broadcast(new ServerPackets.GroupStatus { Members = args.Select(ParseMember).ToList() }),
            ["endgroup"] = args => Broadcast(new ServerPackets.GroupStatus()),
            // admin NAME makes the account an admin and opens its server window; window NAME only opens it.
            ["admin"] = args => OpenWindow(args, true),
            ["window"] = args => OpenWindow(args, false),
            // territories pushes the guild territory page; guild NAME [GUILD] sets a character's guild.
            ["territories"] = args => Broadcast(TerritoryPage()),
            ["guild"] = SetGuild,
            // tally NAME METRIC AMOUNT grows a character's weekly tally (1 gold, 2 experience, 3 boss kills).
            ["tally"] = Tally,
            // transmog NAME [armour] opens a transmogify window, as an NPC would.
            ["transmog"] = OpenTransmogify,
            // log CHANNEL TEXT adds a line to a log channel (Activity, Debug, Chat, Idle, McpChat, Agent).
            ["log"] = args =>
            {
                string text = string.Join(" ", args.Skip(1));
                if (args.Length < 2 || !Enum.TryParse(args[0], true, out ServerAdminLogChannel channel) || !Logs.ContainsKey(channel)) Log("Usage: log CHANNEL TEXT");
                else { AddLog(channel, text); Log("Added to " + channel + ": " + text); }
            },
        };

        static ServerPackets.GroupStatus.Member ParseMember(string text)
        {
            string[] parts = text.Split(':');
            return new ServerPackets.GroupStatus.Member
            {
                Name = parts[0],
                MapTitle = parts.Length > 1 ? parts[1] : string.Empty,
                HpPercent = parts.Length > 2 && byte.TryParse(parts[2], out byte hp) ? hp : (byte)100,
                MpPercent = parts.Length > 3 && byte.TryParse(parts[3], out byte mp) ? mp : (byte)100,
            };
        }

        public static void Main(string[] args)
        {
            int port = ReadPort();
            if (args.Length > 0 && int.TryParse(args[0], out int argPort)) port = argPort;

            lock (Lock) SeedLeaderboard();
            AddGameCommands();
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Log("Listening on 127.0.0.1:" + port);
            new Thread(AcceptLoop) { IsBackground = true }.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (Commands.TryGetValue(words[0].ToLowerInvariant(), out Action<string[]> command))
                    command(words.Skip(1).ToArray());
                else
                    Log("Unknown command: " + words[0]);
            }
            // Standard input is closed: keep serving.
            Thread.Sleep(Timeout.Infinite);
        }

        static int ReadPort()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Server.ini");
            string line = File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith("Port=", StringComparison.OrdinalIgnoreCase)) : null;
            return line != null && int.TryParse(line.Substring(5).Trim(), out int port) ? port : 7000;
        }

        public static void Log(string text)
        {
            lock (Console.Out)
            {
                Console.Out.WriteLine(text);
                Console.Out.Flush();
            }
        }

        static void AcceptLoop()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Connection c = new() { Client = client, Stream = client.GetStream(), IP = (client.Client.RemoteEndPoint as IPEndPoint)?.Address.ToString() ?? string.Empty };
                lock (Lock)
                {
                    c.Id = nextConnectionId++;
                    Connections.Add(c);
                }
                Log("[" + c.Id + "] Connected");
                new Thread(() => ReadLoop(c)) { IsBackground = true }.Start();
            }
        }

        static void ReadLoop(Connection c)
        {
            try
            {
                Packet.ReadStream(c.Stream, false, p =>
                {
                    Log("[" + c.Id + "] " + Describe(p));
                    Process(c, p);
                });
            }
            catch (InvalidDataException e)
            {
                Log("[" + c.Id + "] Bad packet: " + e.Message);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                // A fault in a handler drops this connection only, not the whole server.
                Log("[" + c.Id + "] Error: " + e);
            }
            bool listed;
            lock (Lock) listed = Connections.Remove(c);
            c.Client.Close();
            // A connection the admin kicked was logged then.
            if (listed) Activity("[" + c.Id + "] " + (c.Character?.Info.Name ?? c.Account?.Name ?? "Connection") + " disconnected");
        }

        static string Describe(Packet p)
        {
            string text = p.GetType().Name;
            foreach (FieldInfo field in p.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object value = field.GetValue(p);
                string shown = value switch
                {
                    null => "null",
                    byte[] bytes => "[" + bytes.Length + " bytes]",
                    string s => s,
                    ICollection list => "[" + list.Count + "]",
                    _ => value.ToString(),
                };
                text += " " + field.Name + "=" + shown;
            }
            return text;
        }

        static void Process(Connection c, Packet p)
        {
            switch (p)
            {
                case ClientPackets.Login login:
                    Login(c, login);
                    break;
                case ClientPackets.StartGame start:
                    StartGame(c, start);
                    break;
                case ClientPackets.ServerAdmin admin:
                    ServerAdmin(c, admin);
                    break;
                case ClientPackets.Chat chat:
                    Chat(c, chat);
                    break;
                case ClientPackets.PurchaseGuildTerritory purchase:
                    PurchaseTerritory(c, purchase);
                    break;
                case ClientPackets.GetWeeklyLeaderboard board:
                    Send(c, Leaderboard(c, board.MetricId));
                    break;
                case ClientPackets.Inspect inspect:
                    Inspect(c, inspect);
                    break;
                case ClientPackets.TransmogifyItem transmogify:
                    Transmogify(c, transmogify);
                    break;
            }
            Game(c, p);
        }

        static void Login(Connection c, ClientPackets.Login p)
        {
            List<SelectInfo> characters = null;
            Account banned = null;
            if (!string.IsNullOrEmpty(p.AccountID))
            {
                lock (Lock)
                {
                    if (!Accounts.TryGetValue(p.AccountID, out Account account))
                        account = NewAccount(p.AccountID, p.Password, c.IP);
                    if (account.Banned && account.BanUntil > DateTime.Now)
                        banned = account;
                    else if (account.Password == p.Password)
                    {
                        c.Account = account;
                        c.Character = null;
                        c.InGame = false;
                        account.LastDate = DateTime.Now;
                        account.LastIP = c.IP;
                        characters = account.Characters.Select(x => x.Info).ToList();
                    }
                }
            }
            if (banned != null)
            {
                Activity("[" + c.Id + "] " + banned.Name + " refused: banned");
                Send(c, new ServerPackets.LoginBanned { Reason = banned.BanReason ?? string.Empty, ExpiryDate = banned.BanUntil });
            }
            else if (characters != null)
            {
                Activity("[" + c.Id + "] " + c.Account.Name + " logged in from " + c.IP);
                Send(c, new ServerPackets.LoginSuccess { Characters = characters });
            }
            else
                Send(c, new ServerPackets.Login { Result = (byte)(string.IsNullOrEmpty(p.AccountID) ? 0 : 1) });
        }

        // Makes an account with one character named as the account; called under Lock.
        // A new account starts with 1000 credits, to spend on looks.
        static Account NewAccount(string name, string password, string ip)
        {
            Account account = new() { Index = nextAccountIndex++, Name = name, Password = password, CreationDate = DateTime.Now, CreationIP = ip ?? string.Empty, Credits = 1000 };
            account.Characters.Add(new Character { Info = new SelectInfo { Index = nextCharacterIndex++, Name = name } });
            Accounts[name] = account;
            Log("Created account " + name);
            return account;
        }

        static void StartGame(Connection c, ClientPackets.StartGame p)
        {
            Character character;
            lock (Lock)
            {
                character = c.Account?.Characters.FirstOrDefault(x => x.Info.Index == p.CharacterIndex);
                if (character != null)
                {
                    c.Character = character;
                    c.InGame = true;
                }
            }
            Send(c, new ServerPackets.StartGame { Result = (byte)(character != null ? 1 : 0), Resolution = 0 });
            if (character == null) return;
            Activity("[" + c.Id + "] " + character.Info.Name + " entered the game");
            SendGuild(c);
            lock (Lock) Send(c, TransmogifyInfo(c));
        }

        public static void Send(Connection c, Packet p)
        {
            byte[] data = p.GetPacketBytes();
            try
            {
                lock (c.SendLock) c.Stream.Write(data, 0, data.Length);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                // The reading thread notices the closed socket and drops the connection.
            }
        }

        public static void Broadcast(Packet p)
        {
            List<Connection> targets;
            lock (Lock) targets = Connections.Where(x => x.InGame).ToList();
            foreach (Connection c in targets) Send(c, p);
        }
    }
}
