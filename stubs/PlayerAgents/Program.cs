// Stand-in for the PlayerAgents runtime that the server window's Agents tab starts, one process an
// agent: "PlayerAgents.exe IP PORT NAME [SPEED] [debug]". It logs in to the game server over the
// client's own packets as NAME (the server makes the account the first time), starts its first
// character and stays in game, doing what the lines it is told say ("NAME=>say TEXT", "recall NAME",
// "status"). It prints its output on standard output, its stats as "STAT Name=Value ..." lines, and
// leaves when "quit" is read from standard input. It plays nothing by itself.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using C = ClientPackets;
using S = ServerPackets;

namespace PlayerAgents
{
    public static class Program
    {
        static readonly object Lock = new object();
        static readonly Stopwatch Uptime = Stopwatch.StartNew();
        static NetworkStream stream;
        static string name, state = "Connecting", speed = "1.0";
        static int commands;

        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: PlayerAgents IP PORT NAME [SPEED] [debug]");
                return 1;
            }
            name = args[2];
            if (args.Length > 3) speed = args[3];
            bool debug = args.Length > 4 && args[4] == "debug";

            TcpClient client = new TcpClient();
            try
            {
                client.Connect(args[0], int.Parse(args[1]));
            }
            catch (SocketException e)
            {
                Say("Cannot connect to " + args[0] + ":" + args[1] + ": " + e.Message);
                return 2;
            }
            stream = client.GetStream();
            Say("Connected to " + args[0] + ":" + args[1] + " at " + speed + "x.");
            Send(new C.Login { AccountID = name, Password = "agent" });

            new Thread(() =>
            {
                try
                {
                    Packet.ReadStream(stream, true, p =>
                    {
                        if (debug) Say("Packet " + p.GetType().Name);
                        Receive(p);
                    });
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidDataException)
                {
                }
                Say("Disconnected from the server.");
                Environment.Exit(0);
            }) { IsBackground = true }.Start();

            new Thread(() =>
            {
                while (true)
                {
                    Stats();
                    Thread.Sleep(5000);
                }
            }) { IsBackground = true }.Start();

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                Do(line.Trim());
            Say("Leaving.");
            client.Close();
            return 0;
        }

        static void Receive(Packet p)
        {
            switch (p)
            {
                case S.Login login:
                    Say("Login refused (result " + login.Result + ").");
                    break;
                case S.LoginBanned:
                    Say("Login refused: the account is banned.");
                    break;
                case S.LoginSuccess success when success.Characters.Count > 0:
                    Send(new C.StartGame { CharacterIndex = success.Characters[0].Index });
                    break;
                case S.StartGame start:
                    state = start.Result == 1 ? "InGame" : "Refused";
                    Say(start.Result == 1 ? "In game as " + name + "." : "The server did not start the game.");
                    Stats();
                    break;
                case S.Chat chat:
                    Say("Heard: " + chat.Message);
                    // A command from the console comes as "@SENDER=>COMMAND".
                    int arrow = chat.Message.IndexOf("=>", StringComparison.Ordinal);
                    Do(arrow >= 0 ? chat.Message.Substring(arrow + 2).Trim() : chat.Message.Trim());
                    break;
            }
        }

        static void Do(string command)
        {
            string[] parts = command.Split(new[] { ' ' }, 2);
            switch (parts[0].ToLowerInvariant())
            {
                case "say" when parts.Length == 2:
                    commands++;
                    Send(new C.Chat { Message = parts[1] });
                    Say("Said: " + parts[1]);
                    break;
                case "recall" when parts.Length == 2:
                    commands++;
                    Say("Recalled to " + parts[1] + ".");
                    break;
                case "status":
                    commands++;
                    Say("Status: " + state + ", " + commands + " command(s).");
                    Stats();
                    break;
            }
        }

        static void Stats()
        {
            Say("STAT Name=" + name + " State=" + state + " Speed=" + speed + "x Commands=" + commands + " Uptime=" + (int)Uptime.Elapsed.TotalSeconds + "s");
        }

        static void Send(Packet p)
        {
            byte[] data = p.GetPacketBytes();
            lock (Lock) stream.Write(data, 0, data.Length);
        }

        static void Say(string text)
        {
            lock (Console.Out)
            {
                Console.Out.WriteLine(text);
                Console.Out.Flush();
            }
        }
    }
}
