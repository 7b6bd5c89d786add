/*
 * Holds WindowTestBase, the setup shared by the server window tests, and the tests of the window's
 * status, logs, chat, control bar, players, accounts, agents and MCP chat. Open logs an account in
 * against the ServerFixture, routes admin replies to that scene's window alone and opens the
 * window with a console command. The tests then press labels and read scroll texts, using
 * reflection for members they cannot reach directly. Many checks wait with Loop.Until because
 * replies arrive over the network. Some tests hand the window a reply they built or change a kept
 * file to set up a case directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Client.Admin;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirScenes;
using Client.MirScenes.Dialogs;
using Xunit;

namespace Client.Tests
{
    /// <summary>What the tests of the server window share: the stand-in, and the window opened by its admin command.</summary>
    public abstract class WindowTestBase : IClassFixture<ServerFixture>
    {
        protected readonly ServerFixture _server;
        protected GameScene _scene;
        protected ServerWindowDialog _window;

        protected WindowTestBase(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// command is the console command sent with the account name: admin by default, or window
        /// to try an account that is not an admin.
        /// </summary>
        protected void Open(string account, string command = "admin")
        {
            _scene = Loop.LogIn(_server.Port, account);
            _window = _scene.ServerWindow;
            // Only this test's window takes replies: the windows of earlier scenes would answer them with requests of their own.
            typeof(ServerAdminClient).GetField(nameof(ServerAdminClient.ResponseReceived), BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            // Subscribed after the static event was cleared, so this window is its only handler.
            ServerAdminClient.ResponseReceived += _window.OnAdminResponse;
            _server.Command(command + " " + account);
            // Ready once the window is visible and its status has moved on from the initial Server
            // window text to the server's reply.
            Loop.Until(() => _window.Visible && Status().Length > 0 && Status() != "Server window");
        }

        /// <summary>
        /// The status line is the window's first label.
        /// </summary>
        protected string Status() => _window.Controls.OfType<MirLabel>().First().Text;

        /// <summary>
        /// Goes depth-first over every descendant: a control comes before its children, then the
        /// next sibling follows.
        /// </summary>
        protected static IEnumerable<MirControl> All(MirControl root) => root.Controls.SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>
        /// Hidden labels are skipped, and the result is null when no visible label matches.
        /// </summary>
        protected static MirLabel Label(MirControl root, string text) => All(root).OfType<MirLabel>().FirstOrDefault(l => l.Text == text && l.Visible);

        /// <summary>
        /// Matched by runtime type name; First throws when no such control is present.
        /// </summary>
        protected static T Panel<T>(MirControl root, string typeName) where T : MirControl => All(root).OfType<T>().First(c => c.GetType().Name == typeName);

        /// <summary>The whole text of a ScrollText (a private class of the window).</summary>
        protected static string Text(MirControl scroll) => (string)scroll.GetType().GetProperty("Text").GetValue(scroll);

        /// <summary>
        /// The first scroll text in the window, which the log, chat and player lists are read from.
        /// </summary>
        protected MirControl Pane() => Panel<MirControl>(_window, "ScrollText");

        protected void Click(MirControl control) => Ui.Click(_scene, control);

        /// <summary>Clicks list line n of a ScrollText where its own HitLine finds it.</summary>
        protected void ClickLine(MirControl scroll, int n)
        {
            // The scroll's own HitLine maps a screen point to a line index, so rows are found the
            // way a click would find them.
            var hit = scroll.GetType().GetMethod("HitLine");
            // Each pixel row down the control is tried at 20 pixels in from its left edge; the
            // first one that HitLine maps to line n is that line's top edge.
            Point p = Enumerable.Range(0, scroll.Size.Height).Select(y => new Point(scroll.DisplayLocation.X + 20, scroll.DisplayLocation.Y + y))
                .First(q => (int)hit.Invoke(scroll, new object[] { q }) == n);
            // Moving three pixels down takes the press off the line's first pixel and into its
            // body.
            p.Y += 3;
            // The mouse point the game tracks is set as well as the press position.
            CMain.MPoint = p;
            Ui.Press(_scene, p, p);
        }

    }

    /// <summary>The server window against the stand-in, opened by its admin command.</summary>
    public class ServerWindowTests : WindowTestBase
    {
        public ServerWindowTests(ServerFixture server) : base(server)
        {
        }

        [Fact]
        public void AdminCommandOpensTheWindowWithItsStatusAndEachLogLineOnceAndXHidesIt()
        {
            Open("boss");
            // Only the count after C and the delay may vary; every other part must match exactly.
            Assert.Matches(@"^P:1 real:1 M:0 C:\d+ delay:\S* running:True admin:True$", Status());

            // A frame's poll goes out before the first reply is in: the lines still show once.
            using (Bitmap frame = new Bitmap(8, 8))
            {
                // An 8 by 8 bitmap gives Draw a surface, since a draw is what runs the window's
                // poll.
                DXManager.Graphics = Graphics.FromImage(frame);
                // Advancing CMain.Time by 5000 makes this frame's poll due.
                CMain.Time += 5000;
                _window.Draw();
                DXManager.Graphics.Dispose();
                // Reset so that later drawing does not use a disposed surface.
                DXManager.Graphics = null;
            }
            // A second of real time lets both replies arrive before the line is counted.
            DateTime settled = DateTime.Now.AddSeconds(1);
            Loop.Until(() => DateTime.Now > settled);
            Assert.Single(Text(Pane()).Split('\n'), l => l.Contains("boss entered the game"));

            Click(Label(_window, "X"));
            Assert.False(_window.Visible);
        }

        [Fact]
        public void NonAdminWindowShowsTheRefusal()
        {
            Open("guest", "window");
            Assert.Equal("Not an admin account.", Status());
            // _pending is read by reflection: every request awaiting a reply must be settled even
            // though the account was refused.
            var pending = (System.Collections.IDictionary)typeof(ServerWindowDialog).GetField("_pending", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_window);
            Loop.Until(() => pending.Count == 0);
        }

        [Fact]
        public void BroadcastReachesTheChatBoxAndEachTabShowsItsOwnChannel()
        {
            Open("herald");
            Click(Label(_window, "Chat"));
            // The first visible text box is the chat tab's input.
            All(_window).OfType<MirTextBox>().First(b => b.Visible).Text = "Hear ye";
            Click(Label(_window, "Broadcast"));
            // A broadcast must both report success and show up in the game chat.
            Loop.Until(() => Status() == "Broadcast sent" && _scene.ChatDialog.History.Any(m => m.Text == "Hear ye"));

            Click(Label(_window, "Chat"));
            // The chat tab's log names the account that broadcast.
            Loop.Until(() => Text(Pane()).Contains("Broadcast by herald: Hear ye"));
            Click(Label(_window, "Logs"));
            Loop.Until(() => Text(Pane()).Contains("herald entered the game"));
            Assert.DoesNotContain("Hear ye", Text(Pane()));
            // A poll still out when the tab is left and shown again is dropped: the tab shows its whole log.
            _server.Command("log Activity herald waves");
            // Waits for the server to confirm the entry before the window is shown again.
            Assert.NotNull(_server.ReadLineContaining("Added to Activity: herald waves"));
            // ShowWindow is called while a log poll may still be out; the tab switches below start
            // a fresh read.
            _window.ShowWindow();
            Click(Label(_window, "Chat"));
            Click(Label(_window, "Logs"));
            Loop.Until(() => Text(Pane()).Contains("herald waves"));
            Assert.Contains("herald entered the game", Text(Pane()));
            _server.Command("log Idle herald idle for 300 s");
            Assert.NotNull(_server.ReadLineContaining("Added to Idle: herald idle for 300 s"));
            Click(Label(_window, "Idle"));
            Loop.Until(() => Text(Pane()).Contains("herald idle for 300 s"));
        }

        [Fact]
        public void ControlBarReachesTheServerAndShowsItsResult()
        {
            Open("keeper");
            Click(Label(_window, "Reload NPCs"));
            Loop.Until(() => Status() == "NPCs reloaded");
            // The server log records which account asked for the reload.
            Assert.NotNull(_server.ReadLineContaining("Reload NPCs requested by keeper"));
            Click(Label(_window, "Export WK"));
            // Only the start of the export file name is fixed.
            Loop.Until(() => Status().StartsWith("Exported WordKillers-"));
        }

        [Fact]
        public void PlayerRowOpensItsDetailAndSaveChangesIt()
        {
            Open("warden");
            Click(Label(_window, "Players"));
            Loop.Until(() => Text(Pane()).Contains("warden"));
            // The first column of the player's row is its index.
            int index = int.Parse(Text(Pane()).Split('\n').First(l => l.Contains(" warden ")).Split(' ')[0]);

            // Rows map to lines after the header: the third row is list line 3.
            var rows = new MemoryStream();
            using (var w = new BinaryWriter(rows))
            {
                // Three rows, with two made-up indexes that match no player first and the real
                // player's index third.
                w.Write(3); w.Write(0); w.Write(3);
                foreach ((int i, string name) in new[] { (9001, "ghost1"), (9002, "ghost2"), (index, "warden") })
                {
                    // Index, name and the remaining fields are written in the order the window
                    // reads them; only the index and name matter here.
                    w.Write(i); w.Write(name); w.Write("acct"); w.Write("ip"); w.Write(1); w.Write("Town");
                    w.Write(false); w.Write(false); w.Write(false); w.Write(false); w.Write((byte)0);
                }
            }
            // Handing the reply straight to OnAdminResponse replaces the list the server sent.
            _window.OnAdminResponse(new ServerPackets.ServerAdmin { Op = (ushort)ServerAdminOp.ListPlayers, Ok = true, Payload = rows.ToArray() });
            ClickLine(Pane(), 3);
            MirControl panel = Panel<MirControl>(_window, "ServerWindowPlayerPanel");
            List<MirTextBox> boxes = panel.Controls.OfType<MirTextBox>().ToList();
            // The detail panel fills in once its reply arrives, with the name in the first box.
            Loop.Until(() => panel.Visible && boxes[0].Text == "warden");

            boxes[1].Text = "9";
            Click(Label(panel, "Save name/lv"));
            Loop.Until(() => Status() == "Player updated");
            Click(Label(panel, "Refresh"));
            // Refresh reads the player again, so the 9 comes from the server and not from the box
            // as typed.
            Loop.Until(() => boxes[1].Text == "9");

            Click(Label(panel, "Kick"));
            // Kicking the player's own character drops this client's connection.
            Loop.Until(() => !Network.Connected);
        }

        [Fact]
        public void AccountsAreSearchedCreatedAndChanged()
        {
            Open("registrar");
            Click(Label(_window, "Accounts"));
            MirControl panel = Panel<MirControl>(_window, "ServerWindowAccountPanel");
            MirControl list = Panel<MirControl>(panel, "ScrollText");
            Loop.Until(() => Text(list).Contains("registrar"));

            List<MirTextBox> boxes = panel.Controls.OfType<MirTextBox>().ToList();
            boxes[0].Text = "newbie";
            Click(Label(panel, "Create"));
            // Create reports success and lists the new account with no gold; the search text is
            // the new name, so the list holds one account.
            Loop.Until(() => Status() == "Account updated" && Text(list).Contains(" newbie gold:0"));
            Assert.StartsWith("Accounts (1)", Text(list));

            boxes[1].Text = "250";
            Click(Label(panel, "Set gold"));
            Loop.Until(() => Text(list).Contains(" newbie gold:250"));
            // A refused admin value leaves the flag as it was.
            boxes[1].Text = "true";
            Click(Label(panel, "Admin"));
            boxes[1].Text = "yes";
            Click(Label(panel, "Admin"));
            ClickLine(list, 1);
            // Selecting the row fills the details box with the gold and the character count.
            Loop.Until(() => boxes.Last().Text.Contains("Gold 250") && boxes.Last().Text.Contains("1 character(s)"));
            Assert.NotNull(Label(panel, "[x] Admin"));

            // A row below the first stays selected through the refresh after each action.
            boxes[0].Text = "newbie2";
            // The second account is made through the same name box, and a search for newbie
            // matches both names.
            Click(Label(panel, "Create"));
            boxes[0].Text = "newbie";
            Click(Label(panel, "Search"));
            Loop.Until(() => Text(list).Contains(" newbie2 "));
            ClickLine(list, 2);
            foreach (string gold in new[] { "300", "400" })
            {
                boxes[1].Text = gold;
                Click(Label(panel, "Set gold"));
                Loop.Until(() => Text(list).Contains(" newbie2 gold:" + gold));
            }

            // A search that lists nobody leaves no account selected, so an action reaches none.
            boxes[0].Text = "nobody";
            Click(Label(panel, "Search"));
            Loop.Until(() => Text(list).StartsWith("Accounts (0)"));
            // With no row selected, Set gold names no account and the server refuses it.
            Click(Label(panel, "Set gold"));
            Loop.Until(() => Status() == "No such account.");
            boxes[0].Text = "newbie2";
            Click(Label(panel, "Search"));
            Loop.Until(() => Text(list).Contains(" newbie2 gold:400"));

            // A banned account's login shows the ban and its end.
            boxes[0].Text = "cheating";
            Click(Label(panel, "Day ban"));
            // The server log records the day ban together with its reason.
            Assert.NotNull(_server.ReadLineContaining("Account newbie2: BanDay cheating"));
            Settings.AccountID = "newbie2";
            // A new login scene is made active so it takes the reply to the login for
            // Settings.AccountID.
            var login = new LoginScene();
            MirScene.ActiveScene = login;
            // The ban ends a day from now, formatted year-month-day; only the date part is
            // compared, so the time of day can differ.
            Loop.Until(() => Loop.Status(login).StartsWith("Login failed: newbie2 is banned until " + DateTime.Now.AddDays(1).ToString("yyyy-MM-dd ")));
            Assert.EndsWith(". Reason: cheating", Loop.Status(login));
            // Ends the connection the login scene opened.
            Network.Disconnect();
        }

        [Fact]
        public void DatabaseConfigBugsAndExpOpenTheirPanels()
        {
            Open("clerk");
            foreach ((string button, string panel) in new[] { ("Database", "ServerWindowDbPanel"), ("Config", "ServerWindowConfigPanel"), ("Bugs", "ServerWindowBugPanel"), ("Exp", "ServerWindowExpPanel") })
            {
                Click(Label(_window, button));
                MirControl shown = Panel<MirControl>(_window, panel);
                Assert.True(shown.Visible);
                // Each opened panel must be the last control in the window's list.
                Assert.Same(shown, _window.Controls.Last());
            }
        }

        /// <summary>
        /// The agents panel is the child of the window that has an Occupancy label.
        /// </summary>
        private MirControl AgentPanel() => _window.Controls.First(c => c.Controls.OfType<MirLabel>().Any(l => l.Text == "Occupancy"));

        private void Pick(MirControl panel, string command)
        {
            // The last drop-down in the panel holds the commands.
            Click(panel.Controls.OfType<MirDropDownBox>().Last());
            Click(Label(panel, command));
        }

        [Fact]
        public void AgentsStartTakeCommandsAndLeave()
        {
            Open("marshal");
            Click(Label(_window, "Agents"));
            MirControl panel = AgentPanel();
            List<MirTextBox> boxes = panel.Controls.OfType<MirTextBox>().ToList();
            List<MirControl> columns = panel.Controls.Where(c => c.GetType().Name == "ScrollText").ToList();
            // The third scroll text is the output column.
            Assert.Equal("Local fleet controls enabled.", Text(columns[2]));
            try
            {
                // Two agents are started.
                boxes[0].Text = "2";
                Click(Label(panel, "Start"));
                RosterUntil(panel, roster => roster.Contains("Aldren") && roster.Contains("Borin"));

                // None selected: the command goes to every agent.
                Pick(panel, "say");
                boxes[2].Text = "hi all";
                Click(Label(panel, "Send"));
                // One Chat line per agent, so the line is read twice.
                Assert.NotNull(_server.ReadLineContaining("Chat Message=hi all"));
                Assert.NotNull(_server.ReadLineContaining("Chat Message=hi all"));

                ClickLine(columns[0], 0);
                Loop.Until(() => Text(columns[2]).Contains("Aldren: Said: hi all") && !Text(columns[2]).Contains("Borin"));
                Pick(panel, "recall");
                boxes[2].Text = "marshal";
                Click(Label(panel, "Send"));
                // The server sees a recall for the selected agent.
                Assert.NotNull(_server.ReadLineContaining("Recall Aldren"));
            }
            finally
            {
                // Setting zero agents and pressing Start stops them all, even when an assertion
                // above failed.
                boxes[0].Text = "0";
                Click(Label(panel, "Start"));
            }
            // The roster must be empty before the test ends.
            RosterUntil(panel, roster => roster == "No agents online.");
        }

        /// <summary>Refreshes the agents' roster until it reads as wanted.</summary>
        private void RosterUntil(MirControl panel, Func<string, bool> done)
        {
            MirControl list = panel.Controls.First(c => c.GetType().Name == "ScrollText");
            // The next CMain.Time at which Refresh may be pressed; 0 makes the first check press
            // it at once.
            long refresh = 0;
            Loop.Until(() =>
            {
                // Refresh is pressed at most once per 500 ms of game time, so presses don't pile
                // up while waiting.
                if (CMain.Time > refresh) { refresh = CMain.Time + 500; Click(Label(panel, "Refresh")); }
                return done(Text(list));
            }, 40);
        }

        [Fact]
        public void AgentSettingsArePushedAndKeptForTheNextStart()
        {
            Open("tuner");
            Click(Label(_window, "Agents"));
            MirControl panel = AgentPanel();
            MirControl output = panel.Controls.Last(c => c.GetType().Name == "ScrollText");
            // Whatever state Debug starts in, the click below flips it; debug notes the value it
            // must have afterwards.
            bool debug = Label(panel, "[x] Debug") == null;
            Click(All(panel).OfType<MirLabel>().First(l => l.Text.EndsWith("] Debug")));
            Loop.Until(() => Text(output).Contains("Saved agent settings on this server."));

            List<MirTextBox> boxes = panel.Controls.OfType<MirTextBox>().ToList();
            boxes[0].Text = "0";
            boxes[1].Text = "1";
            Click(Label(panel, "Start"));
            // TestServer is cleared if it was on, so starting at speed 3 must switch it back on.
            if (Label(panel, "[x] TestServer (required >1x)") is MirLabel on) Click(on);
            boxes[1].Text = "3";
            Click(Label(panel, "Start"));
            // A speed above 1 with TestServer off turns TestServer on and says so.
            Assert.Contains("Enabled TestServer (required for agent speed > 1x).", Text(output));

            // The client starts again: a new window reads what was kept.
            _scene = new GameScene();
            _window = _scene.ServerWindow;
            _window.ShowWindow();
            Click(Label(_window, "Agents"));
            panel = AgentPanel();
            // The speed box shows 3 with one decimal place.
            Assert.Equal("3.0", panel.Controls.OfType<MirTextBox>().ElementAt(1).Text);
            Assert.NotNull(Label(panel, "[x] TestServer (required >1x)"));
            Assert.NotNull(Label(panel, (debug ? "[x]" : "[ ]") + " Debug"));
        }

        [Fact]
        public void McpChatComesBackFromTheBridgeAndAWrongSecretOrNoBridgeIsShown()
        {
            // The window reads the bridge's port and secret from this file next to the test
            // binaries; finally puts its contents back.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mcp-bridge.json");
            string kept = File.ReadAllText(file);
            int port = ServerFixture.FreePort();
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root);
            string bridgeFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            // At first the bridge and the window read the same port and the secret s1.
            File.WriteAllText(bridgeFile, "{ \"BridgeHttpPort\": " + port + ", \"BridgeHttpSecret\": \"s1\" }");
            File.WriteAllText(file, File.ReadAllText(bridgeFile));
            // The bridge runs under mono with its own copy of the settings, so the window's copy
            // can be changed separately.
            Process bridge = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(root, "stubs", "McpBridge", "bin", "Debug", "net48", "McpBridge.exe") + "\" \"" + bridgeFile + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            try
            {
                // The bridge's first line of output means it is listening.
                Assert.StartsWith("MCP bridge listening", bridge.StandardOutput.ReadLine());
                Open("oracle");
                Click(Label(_window, "MCP"));
                MirTextBox box = _window.Controls.OfType<MirTextBox>().Single(b => b.Visible);
                MirControl transcript = _window.Controls.Where(c => c.GetType().Name == "ScrollText").ElementAt(1);

                // Five sends go out; the transcript ends with the last exchange, in which the
                // bridge's reply counts two words in how goes.
                foreach (string text in new[] { "a", "b", "c", "d", "how goes" })
                {
                    box.Text = text;
                    Click(Label(_window, "MCP Send"));
                }
                Assert.EndsWith("You: how goes\r\nMCPBridge: I read \"how goes\" (2 words).", Text(transcript));
                // The transcript has a single label, and it ends with the latest reply.
                Assert.EndsWith("MCPBridge: I read \"how goes\" (2 words).", transcript.Controls.OfType<MirLabel>().Single().Text);
                // A delivered message clears the input.
                Assert.Equal(string.Empty, box.Text);

                // Only the window's file gets the wrong secret; the bridge still expects s1 and
                // answers 401.
                File.WriteAllText(file, "{ \"BridgeHttpPort\": " + port + ", \"BridgeHttpSecret\": \"wrong\" }");
                box.Text = "again";
                Click(Label(_window, "MCP Send"));
                Assert.Contains("401", Text(transcript));
                // A failed send keeps the text for another try.
                Assert.Equal("again", box.Text);

                bridge.Kill();
                bridge.WaitForExit();
                // The right secret is back, but no bridge is listening now.
                File.WriteAllText(file, File.ReadAllText(bridgeFile));
                string before = Text(transcript);
                Click(Label(_window, "MCP Send"));
                // A failed connection still adds a line to the transcript.
                Assert.NotEqual(before, Text(transcript));
                Assert.Equal("again", box.Text);
            }
            finally
            {
                if (!bridge.HasExited) bridge.Kill();
                File.WriteAllText(file, kept);
                File.Delete(bridgeFile);
            }
        }
    }
}
