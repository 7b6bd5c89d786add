/*
 * Builds the server administration window: a status line, eight tab buttons, a shared log area, a
 * Chat-tab broadcast box, a row of server action buttons, Players-tab paging and an MCP chat area.
 * Requests go out through ServerAdminClient.Send, and replies come back through the
 * ResponseReceived event into OnAdminResponse. That handler first offers each packet to
 * HandleAgentAdmin, then routes it by op either to the status label or to one of the sub-panels.
 * While the window is visible, DrawControl polls about once a second for the status, the active
 * tab's log and the agent roster. Log polling keeps a per-tab sequence number and a map of
 * outstanding requests, so only replies for the current tab are appended. ListPlayers replies feed
 * either the paged Players view or the agent roster, depending on _rosterForAgents.
 */
using System.IO;
using Client.Admin;
using Client.MirControls;
using ServerPackets;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Client.MirScenes.Dialogs
{
    public sealed partial class ServerWindowDialog : MirControl
    {
        /// <summary>
        /// The current tab. SelectTab((Tab)idx) and the comparisons with (int)_tab assume the Tab
        /// values run in the same order as the names array in the constructor. Button 0 starts
        /// highlighted to match the default value.
        /// </summary>
        private Tab _tab;
        private readonly MirLabel _statusLabel;
        private readonly ScrollText _contentLabel;
        private readonly MirTextBox _broadcastBox;
        private readonly MirTextBox _mcpChatBox;
        private readonly ScrollText _mcpTranscript;
        private readonly MirControl _logWell;
        private readonly MirLabel[] _tabButtons;
        /// <summary>
        /// The CMain.Time of the last polling round. DrawControl starts a new round only after more
        /// than 1000 units of CMain.Time have passed.
        /// </summary>
        private long _lastStatusPoll;
        /// <summary>
        /// Zero-based page of the Players tab. The Next button and the page count in ParsePlayers
        /// both treat a page as 100 rows.
        /// </summary>
        private int _playersPage;
        private ServerWindowPlayerPanel _playerPanel;
        private ServerWindowAccountPanel _accountPanel;
        private ServerWindowDbPanel _dbPanel;
        private ServerWindowConfigPanel _configPanel;
        private ServerWindowAnalyticsPanel _analyticsPanel;
        private ServerWindowBugPanel _bugPanel;
        private ServerWindowExpPanel _expPanel;
        private MirLabel _playerPrev;
        private MirLabel _playerNext;
        /// <summary>
        /// Online total from the last Players-tab ListPlayers reply. Next refuses to advance once
        /// (page + 1) * 100 reaches it.
        /// </summary>
        private int _playersTotal;

        private MirControl _agentPanel;
        private ScrollText _agentList;
        private ScrollText _agentStats;
        private ScrollText _agentOutput;
        private MirTextBox _agentOccupancyBox;
        private MirTextBox _agentSpeedBox;
        private MirTextBox _agentArgumentBox;
        private MirDropDownBox _agentNameDrop;
        private MirDropDownBox _agentCommandDrop;
        private MirLabel _agentStatusLine;
        private MirLabel _agentStopButton;
        private readonly AgentFleetController _fleet = new AgentFleetController();
        /// <summary>
        /// Maps a request id to the handler for its reply; only GetLogs replies are routed through
        /// it. An entry is removed when its reply is taken or fails, and SelectTab clears the whole
        /// map.
        /// </summary>
        private readonly Dictionary<uint, Action<ServerAdmin>> _pending = new Dictionary<uint, Action<ServerAdmin>>();
        /// <summary>
        /// Highest log sequence applied for each tab. PollActiveLog sends it as the "since" value,
        /// so the server returns only newer lines.
        /// </summary>
        private readonly Dictionary<Tab, long> _logSequence = new Dictionary<Tab, long>();
        /// <summary>
        /// Text accumulated for the current tab's log. Only its last 80000 characters are ever put
        /// on screen.
        /// </summary>
        private string _logBuffer = string.Empty;
        /// <summary>
        /// Rows of the Players page currently shown, in display order. OpenPlayerFromLog maps a
        /// clicked line back to one of these rows.
        /// </summary>
        private readonly List<PlayerRow> _players = new List<PlayerRow>();
        private readonly HashSet<string> _agentSelected = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _agentRoster = new List<string>();
        private uint _agentConfigRequest;
        private string _agentConfigIntent = string.Empty;
        private bool _serverExposesAgentSettings;
        private bool _agentSettingsProbed;
        private bool _startAfterLimits;
        private string _pendingServerIp = "127.0.0.1";
        private int _pendingServerPort = 7000;
        private long _nextAgentRosterPoll;
        private string _shownStats = string.Empty;
        private string _shownStatsKey = string.Empty;
        private string _shownOutput = string.Empty;
        /// <summary>
        /// When true, ListPlayers replies are collected into _rosterAccum and handed to
        /// TakeRosterPage. In that case the Players view is left untouched.
        /// </summary>
        private bool _rosterForAgents;
        private int _rosterTotal;
        private readonly List<Action> _refreshToggles = new List<Action>();
        /// <summary>
        /// Agent roster rows gathered across pages. A page-0 reply clears it, and each later page
        /// appends to it.
        /// </summary>
        private readonly List<PlayerRow> _rosterAccum = new List<PlayerRow>();

        /// <summary>
        /// Creates every control at a fixed layout for a 960x680 window. The handler is subscribed
        /// to ResponseReceived only at the end, after all the sub-panels have been assigned.
        /// </summary>
        public ServerWindowDialog()
        {
            Movable = true;
            Sort = true;

            Size = new Size(960, 680);
            BackColour = PanelColour;
            DrawControlTexture = true;
            Border = true;
            BorderColour = BorderGold;
            Location = new Point(80, 60);
            Visible = false;

            _statusLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(8, 8),
                Size = new Size(Size.Width - 16, 18),
                ForeColour = TextColour,
                Text = "Server window"
            };

            // Eight tab buttons, each 80 wide and placed 86 apart on the row at y 30.
            _tabButtons = new MirLabel[8];
            string[] names = { "Logs", "Debug", "Chat", "Players", "Idle", "MCP", "Analytics", "Agents" };
            for (int i = 0; i < names.Length; i++)
            {
                // Copies the loop index so each lambda keeps its own tab number. Capturing i
                // directly would share one variable across all the handlers.
                int idx = i;
                _tabButtons[i] = new MirLabel
                {
                    Parent = this,
                    Location = new Point(8 + i * 86, 30),
                    Size = new Size(80, 18),
                    ForeColour = TextColour,
                    Text = names[i],
                    BackColour = i == 0 ? SelectedColour : ButtonColour,
                    Border = true,
                    BorderColour = BorderGold,
                    DrawFormat = TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter
                };
                _tabButtons[i].Click += (o, e) => SelectTab((Tab)idx);
                _tabButtons[i].MouseEnter += (o, e) =>
                {
                    // The hover colour is not applied to the selected tab, so it keeps its
                    // selected look.
                    if (idx != (int)_tab) _tabButtons[idx].BackColour = ButtonHoverColour;
                };
                // On leave, the button goes back to the selected colour or the plain colour,
                // depending on whether it is the current tab.
                _tabButtons[i].MouseLeave += (o, e) =>
                    _tabButtons[idx].BackColour = (Tab)idx == _tab ? SelectedColour : ButtonColour;
            }

            // A background panel with the same bounds as _contentLabel, drawn behind the log text.
            // SelectTab resizes and hides the two together.
            _logWell = new MirControl
            {
                Parent = this,
                Location = new Point(8, 78),
                Size = new Size(Size.Width - 16, Size.Height - 150),
                BackColour = LogColour,
                DrawControlTexture = true,
                Border = true,
                BorderColour = Color.FromArgb(255, 80, 70, 50),
                NotControl = true
            };

            _contentLabel = new ScrollText
            {
                Parent = this,
                Location = new Point(8, 78),
                Size = new Size(Size.Width - 16, Size.Height - 150),
                LineColour = TextColour,
                FollowTail = true
            };

            // Both a click and a double click try to open a player. OpenPlayerFromLog ignores them
            // on every tab except Players.
            _contentLabel.Click += (o, e) => OpenPlayerFromLog();
            _contentLabel.DoubleClick += (o, e) => OpenPlayerFromLog();

            // Made visible only on the Chat tab by SelectTab. The Broadcast button next to it
            // sends whatever text the box holds.
            _broadcastBox = new MirTextBox
            {
                Parent = this,
                Location = new Point(8, Size.Height - 64),
                Size = new Size(Size.Width - 120, 18),
                MaxLength = 200,
                CanLoseFocus = true,
                Visible = false
            };
            // Sends the text, then clears the box straight away. The "Broadcast sent" message
            // appears only when the BroadcastMessage reply arrives.
            CreateMenuButton("Broadcast", Size.Width - 108, Size.Height - 64, () =>
            {
                ServerAdminClient.Send(ServerAdminOp.BroadcastMessage, w => ServerAdminBinary.WriteString(w, _broadcastBox.Text));
                _broadcastBox.Text = string.Empty;
            }, 90);

            // x is the left edge of the next bar button. Each PlaceBar call returns the position
            // just past the button it placed.
            int x = 8;
            x = PlaceBar("Reload NPCs", x, () => ServerAdminClient.Send(ServerAdminOp.ReloadNpcs));
            x = PlaceBar("Reload Drops", x, () => ServerAdminClient.Send(ServerAdminOp.ReloadDrops));
            x = PlaceBar("Reboot", x, () => ServerAdminClient.Send(ServerAdminOp.Reboot));
            x = PlaceBar("Stop", x, () => ServerAdminClient.Send(ServerAdminOp.StopServer));
            x = PlaceBar("Export WK", x, () => ServerAdminClient.Send(ServerAdminOp.ExportWordKillers));
            // The panel buttons only show local panels and send nothing themselves. Exp uses
            // ShowPanel rather than Show.
            x = PlaceBar("Accounts", x, () => _accountPanel?.Show());
            x = PlaceBar("Database", x, () => _dbPanel?.Show());
            x = PlaceBar("Config", x, () => _configPanel?.Show());
            x = PlaceBar("Bugs", x, () => _bugPanel?.Show());
            x = PlaceBar("Exp", x, () => _expPanel?.ShowPanel());
            // Hiding the window leaves polling idle, because DrawControl polls only while Visible.
            CreateMenuButton("X", Size.Width - 26, 8, Hide, 18);

            // Prev does nothing on page 0. Otherwise it steps back one page and asks the server
            // for it.
            _playerPrev = CreateMenuButton("Prev", 8, Size.Height - 64, () =>
            {
                if (_playersPage <= 0) return;
                _playersPage--;
                RequestPlayers();
            }, 52);
            // The Next check stops at the last page. With 250 online, moving from page 1 is
            // allowed because 200 < 250, but moving from page 2 stops because 300 >= 250.
            _playerNext = CreateMenuButton("Next", 64, Size.Height - 64, () =>
            {
                if ((_playersPage + 1) * 100 >= _playersTotal) return;
                _playersPage++;
                RequestPlayers();
            }, 52);
            // Both paging buttons stay hidden until SelectTab picks the Players tab.
            _playerPrev.Visible = _playerNext.Visible = false;

            // The MCP transcript sits above the MCP chat box and is shown only on the MCP tab. On
            // that tab, SelectTab shortens the log area to make room for it.
            _mcpTranscript = new ScrollText
            {
                Parent = this,
                Location = new Point(8, Size.Height - 188),
                Size = new Size(Size.Width - 16, 110),
                LineColour = TextColour,
                FollowTail = true,
                Visible = false
            };
            _mcpTranscript.ShowText("GM chat with MCPBridge. The bridge must be online.", true);

            _mcpChatBox = new MirTextBox
            {
                Parent = this,
                Location = new Point(8, Size.Height - 40),
                Size = new Size(Size.Width - 120, 18),
                MaxLength = 500,
                CanLoseFocus = true,
                Visible = false
            };
            // The Task returned by SendMcpChatAsync is not awaited.
            CreateMenuButton("MCP Send", Size.Width - 108, Size.Height - 40, () => SendMcpChatAsync(), 90);

            // The sub-panels are given this dialog as their owner, and OnAdminResponse forwards
            // replies to them.
            BuildAgentPanel();
            _playerPanel = new ServerWindowPlayerPanel(this);
            _accountPanel = new ServerWindowAccountPanel(this);
            _dbPanel = new ServerWindowDbPanel(this);
            _configPanel = new ServerWindowConfigPanel(this);
            _analyticsPanel = new ServerWindowAnalyticsPanel(this);
            _bugPanel = new ServerWindowBugPanel(this);
            _expPanel = new ServerWindowExpPanel(this);
            ServerAdminClient.ResponseReceived += OnAdminResponse;
        }

        /// <summary>
        /// Each button is at least 52 wide, otherwise 7 per character plus 12. "Reload NPCs" (11
        /// characters) gets 89 and "Exp" gets 52; buttons are separated by a gap of 4.
        /// </summary>
        private int PlaceBar(string text, int x, Action onClick)
        {
            int width = Math.Max(52, text.Length * 7 + 12);
            CreateMenuButton(text, x, 52, onClick, width);
            return x + width + 4;
        }

        /// <summary>
        /// Returns the label so that callers such as the paging buttons can toggle its visibility
        /// later. The hover handlers swap between the hover colour and the button colour.
        /// </summary>
        private MirLabel CreateMenuButton(string text, int x, int y, Action onClick, int width = 90)
        {
            MirLabel label = new MirLabel
            {
                Parent = this,
                Location = new Point(x, y),
                Size = new Size(width, 18),
                ForeColour = TextColour,
                Text = text,
                BackColour = ButtonColour,
                Border = true,
                BorderColour = BorderGold,
                DrawFormat = TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter
            };
            label.Click += (o, e) => onClick();
            label.MouseEnter += (o, e) => label.BackColour = ButtonHoverColour;
            label.MouseLeave += (o, e) => label.BackColour = ButtonColour;
            return label;
        }

        /// <summary>
        /// Polls straight away instead of waiting for DrawControl's next round. On the Players tab
        /// it also re-requests the current page.
        /// </summary>
        public void ShowWindow()
        {
            // Calls base.Show directly, because the override below routes Show back here and would
            // otherwise recurse.
            base.Show();
            BringToFront();
            PollStatus();
            PollActiveLog();
            if (_tab == Tab.Players) RequestPlayers();
        }

        /// <summary>
        /// Any exception thrown while parsing a payload or inside a panel handler is caught here.
        /// Its message is shown in the status label instead of escaping into whatever raised the
        /// event.
        /// </summary>
        public void OnAdminResponse(ServerAdmin packet)
        {
            try
            {
                HandleAdminResponse(packet);
            }
            catch (Exception ex)
            {
                _statusLabel.Text = ex.Message;
            }
        }

        private void HandleAdminResponse(ServerAdmin packet)
        {
            // Packets that HandleAgentAdmin consumes go no further. Every other failure shows the
            // server's error and drops the pending entry, so a failed log request is never taken
            // later.
            if (HandleAgentAdmin(packet)) return;
            if (!packet.Ok)
            {
                _statusLabel.Text = packet.Error;
                _pending.Remove(packet.RequestId);
                return;
            }

            // The server can tell the client to open this window, which runs the same steps as a
            // local Show.
            if (packet.Op == (byte)ServerAdminOp.OpenWindow)
            {
                ShowWindow();
                return;
            }

            // Ops not listed in this switch are ignored.
            switch ((ServerAdminOp)packet.Op)
            {
                case ServerAdminOp.GetStatus:
                    // The fields are read in the order the server writes them: four Int32 counts,
                    // the delay string, then two booleans.
                    ServerAdminBinary.ReadPayload(packet.Payload, r =>
                    {
                        int players = r.ReadInt32();
                        int realPlayers = r.ReadInt32();
                        int monsters = r.ReadInt32();
                        int connections = r.ReadInt32();
                        string delay = ServerAdminBinary.ReadString(r);
                        bool running = r.ReadBoolean();
                        bool admin = r.ReadBoolean();
                        _statusLabel.Text = string.Format("P:{0} real:{1} M:{2} C:{3} delay:{4} running:{5} admin:{6}",
                            players, realPlayers, monsters, connections, delay, running, admin);
                    });
                    break;
                case ServerAdminOp.GetLogs:
                    // TryGetValue together with Remove ensures each handler runs at most once.
                    // Replies whose id was cleared by SelectTab are dropped.
                    if (_pending.TryGetValue(packet.RequestId, out Action<ServerAdmin> take) && _pending.Remove(packet.RequestId))
                        take(packet);
                    break;
                case ServerAdminOp.ListPlayers:
                    // ListPlayers replies serve both the Players tab and the agent roster;
                    // ParsePlayers chooses between them.
                    ParsePlayers(packet.Payload);
                    break;
                case ServerAdminOp.GetPlayerDetails:
                    _playerPanel?.ReceiveDetail(packet.Payload);
                    break;
                case ServerAdminOp.ListAccounts:
                    _accountPanel?.ReceiveSearch(packet.Payload);
                    break;
                case ServerAdminOp.GetAccountDetails:
                    _accountPanel?.ReceiveDetail(packet.Payload);
                    break;
                case ServerAdminOp.ListDbRecords:
                    _dbPanel?.ReceiveCatalog(packet.Payload);
                    break;
                case ServerAdminOp.GetDbRecord:
                    _dbPanel?.ReceiveRecord(packet.Payload);
                    break;
                case ServerAdminOp.DeleteDbRecord:
                    _statusLabel.Text = "Removed";
                    _dbPanel?.AfterDelete();
                    break;
                case ServerAdminOp.CreateDbRecord:
                    _dbPanel?.ReceiveCreated(packet.Payload);
                    break;
                case ServerAdminOp.ExportDbCatalog:
                    _dbPanel?.ReceiveExport(packet.Payload);
                    break;
                case ServerAdminOp.ImportDbCatalog:
                    _statusLabel.Text = "Import finished";
                    _dbPanel?.ReceiveImport(packet.Payload);
                    break;
                case ServerAdminOp.GetGameShopTools:
                    _dbPanel?.ReceiveGameShopTools(packet.Payload);
                    break;
                case ServerAdminOp.GetServerConfig:
                    _configPanel?.ReceiveConfig(packet.Payload);
                    break;
                case ServerAdminOp.SaveServerConfig:
                case ServerAdminOp.SaveMonsterList:
                    _statusLabel.Text = "Saved";
                    break;
                case ServerAdminOp.GetSystemConfig:
                    _configPanel?.ReceiveSystem(packet.Payload);
                    break;
                case ServerAdminOp.GetAnalytics:
                    _analyticsPanel?.Receive(packet.Payload);
                    break;
                case ServerAdminOp.ListBugReports:
                    _bugPanel?.ReceiveList(packet.Payload);
                    break;
                case ServerAdminOp.GetBugReportImage:
                    _bugPanel?.ReceiveImage(packet.Payload);
                    break;
                case ServerAdminOp.GetScriptText:
                    _dbPanel?.ReceiveScript(packet.Payload);
                    break;
                case ServerAdminOp.GetDropText:
                    _dbPanel?.ReceiveDrop(packet.Payload);
                    break;
                case ServerAdminOp.GetMapMarkers:
                    _dbPanel?.ReceiveMapMarkers(packet.Payload);
                    break;
                case ServerAdminOp.GetMonsterList:
                    _configPanel?.ReceiveMonsterList(packet.Payload);
                    break;
                case ServerAdminOp.GetExperienceList:
                    _expPanel?.Receive(packet.Payload);
                    break;
                case ServerAdminOp.SaveExperienceList:
                    _statusLabel.Text = "Exp list saved";
                    break;
                case ServerAdminOp.SaveMapMarker:
                    _statusLabel.Text = "Text saved";
                    _dbPanel?.Note("Text saved");
                    break;
                case ServerAdminOp.BroadcastMessage:
                    _statusLabel.Text = "Broadcast sent";
                    break;
                case ServerAdminOp.ReloadNpcs:
                    _statusLabel.Text = "NPCs reloaded";
                    break;
                case ServerAdminOp.ReloadDrops:
                    _statusLabel.Text = "Drops reloaded";
                    break;
                case ServerAdminOp.Reboot:
                    _statusLabel.Text = "Reboot started";
                    break;
                case ServerAdminOp.StopServer:
                    _statusLabel.Text = "Server stopping";
                    break;
                case ServerAdminOp.ExportWordKillers:
                    ServerAdminBinary.ReadPayload(packet.Payload, r => _statusLabel.Text = "Exported " + ServerAdminBinary.ReadString(r));
                    break;
                case ServerAdminOp.SavePlayer:
                    _statusLabel.Text = "Player updated";
                    _playerPanel?.Refresh();
                    break;
                case ServerAdminOp.SaveAccount:
                    _statusLabel.Text = "Account updated";
                    _accountPanel?.Refresh();
                    break;
                // All three agent commands share one acknowledgement message.
                case ServerAdminOp.RunAgents:
                case ServerAdminOp.PauseAgents:
                case ServerAdminOp.StopAgents:
                    _statusLabel.Text = "Agent command sent";
                    break;
            }
        }

        /// <summary>
        /// Routes every Show call through ShowWindow, so showing the window also brings it to the
        /// front and polls.
        /// </summary>
        public override void Show()
        {
            ShowWindow();
        }

        protected internal override void DrawControl()
        {
            base.DrawControl();
            // The timestamp advances even while the window is hidden, but requests are sent only
            // when it is Visible.
            if (CMain.Time > _lastStatusPoll + 1000)
            {
                _lastStatusPoll = CMain.Time;
                if (Visible)
                {
                    PollStatus();
                    PollActiveLog();
                    PollAgentRoster();
                }
            }
        }

        /// <summary>
        /// Hides every overlay sub-panel, so that opening a tab or another panel never leaves a
        /// stale one on top.
        /// </summary>
        private void CloseOverlayPanels()
        {
            if (_playerPanel != null) _playerPanel.Visible = false;
            if (_accountPanel != null) _accountPanel.Visible = false;
            if (_dbPanel != null) _dbPanel.Visible = false;
            if (_configPanel != null) _configPanel.Visible = false;
            if (_analyticsPanel != null) _analyticsPanel.Visible = false;
            if (_bugPanel != null) _bugPanel.Visible = false;
            if (_expPanel != null) _expPanel.Visible = false;
        }

        /// <summary>
        /// Closes the overlays, records the new tab and recolours the buttons. It then resets log
        /// state, shows only the controls the tab uses, resizes the log area, requests the tab's
        /// data and polls its log.
        /// </summary>
        private void SelectTab(Tab tab)
        {
            CloseOverlayPanels();
            _tab = tab;
            for (int i = 0; i < _tabButtons.Length; i++)
                _tabButtons[i].BackColour = i == (int)tab ? SelectedColour : ButtonColour;

            // Clearing the buffer and this tab's sequence makes the next poll fetch the new tab's
            // log from the start; the replies of polls still out are dropped.
            _logBuffer = string.Empty;
            _logSequence.Remove(tab);
            _pending.Clear();
            _contentLabel.ShowText(string.Empty, tab != Tab.Players);
            _broadcastBox.Visible = tab == Tab.Chat;
            bool page = tab == Tab.Players;
            if (_playerPrev != null) _playerPrev.Visible = page;
            if (_playerNext != null) _playerNext.Visible = page;
            bool mcp = tab == Tab.Mcp;
            _mcpChatBox.Visible = mcp;
            _mcpTranscript.Visible = mcp;
            // The window is 680 tall and the log area starts at y 78. On the MCP tab the area is
            // 402 tall and ends at 480, just above the transcript at 492. On other tabs it is 530
            // tall and ends at 608, above the boxes at 616.
            int bottomReserve = mcp ? 278 : 150;
            _logWell.Size = new Size(Size.Width - 16, Size.Height - bottomReserve);
            _contentLabel.Size = new Size(Size.Width - 16, Size.Height - bottomReserve);
            _contentLabel.Visible = tab != Tab.Agents;
            _logWell.Visible = tab != Tab.Agents;
            ShowAgentPanel(tab == Tab.Agents);
            if (tab == Tab.Players) RequestPlayers();
            if (tab == Tab.Analytics)
            {
                _analyticsPanel?.ShowLoading();
                // On the Analytics tab the request body is two booleans, both false. ShowLoading
                // runs first, before the reply fills the panel.
                ServerAdminClient.Send(ServerAdminOp.GetAnalytics, w =>
                {
                    w.Write(false);
                    w.Write(false);
                });
            }
            PollActiveLog();
        }

        private void PollStatus()
        {
            ServerAdminClient.Send(ServerAdminOp.GetStatus);
        }

        /// <summary>
        /// Chooses the log channel for the current tab; the Logs tab falls through to Activity. The
        /// Players, Analytics and Agents tabs send no log request.
        /// </summary>
        private void PollActiveLog()
        {
            ServerAdminLogChannel channel;
            switch (_tab)
            {
                case Tab.Debug:
                    channel = ServerAdminLogChannel.Debug;
                    break;
                case Tab.Chat:
                    channel = ServerAdminLogChannel.Chat;
                    break;
                case Tab.Idle:
                    channel = ServerAdminLogChannel.Idle;
                    break;
                case Tab.Mcp:
                    channel = ServerAdminLogChannel.McpChat;
                    break;
                case Tab.Agents:
                    channel = ServerAdminLogChannel.Agent;
                    break;
                default:
                    channel = ServerAdminLogChannel.Activity;
                    break;
            }
            if (_tab == Tab.Players || _tab == Tab.Analytics || _tab == Tab.Agents)
                return;
            // A tab with no recorded sequence asks from 0, which means from the start of its log.
            long since = _logSequence.TryGetValue(_tab, out long s) ? s : 0L;
            uint request = ServerAdminClient.Send(ServerAdminOp.GetLogs, w =>
            {
                w.Write((byte)channel);
                w.Write(since);
            });
            // A reply is taken only until the tab is selected again, so a late one never mixes channels.
            _pending[request] = reply => AppendLogLines(reply.Payload);
        }

        /// <summary>
        /// Reads a reply made of an Int64 cursor, an Int32 count, then count pairs of an Int64
        /// sequence and a string. New lines are appended to _logBuffer, and the tab's sequence
        /// advances with each one.
        /// </summary>
        private void AppendLogLines(byte[] payload)
        {
            int added = 0;
            ServerAdminBinary.ReadPayload(payload, r =>
            {
                long after = r.ReadInt64();
                int count = r.ReadInt32();
                added = count;
                for (int i = 0; i < count; i++)
                {
                    long seq = r.ReadInt64();
                    string text = ServerAdminBinary.ReadString(r);
                    // Two polls sent before the first reply ask from the same point: a line already shown is skipped.
                    if (_logSequence.TryGetValue(_tab, out long last) && seq <= last)
                        continue;
                    // Lines are concatenated exactly as received, with no separator added.
                    _logBuffer += text;
                    _logSequence[_tab] = seq;
                }
                // A positive cursor from the server replaces the last appended sequence. For
                // example, if the last value was 40 and the reply holds 39, 40 and 41, only 41 is
                // appended, and a cursor of 41 then leaves the sequence at 41.
                if (after > 0)
                    _logSequence[_tab] = after;
            });

            // added counts the lines in the reply, including skipped ones, so the view is redrawn
            // whenever the reply had any lines. The placeholder appears only when the reply was
            // empty and nothing has been shown yet.
            if (added > 0 && _tab != Tab.Players && _tab != Tab.Analytics)
                _contentLabel.Text = TrimTail(_logBuffer, 80000);
            else if (added == 0 && _logBuffer.Length == 0 && _tab != Tab.Players && _tab != Tab.Analytics && _tab != Tab.Agents)
                _contentLabel.ShowText("No lines yet.", true);
        }

        /// <summary>
        /// Keeps the last max characters. A 80010-character text loses its first 10, while null,
        /// empty or shorter text is returned unchanged.
        /// </summary>
        private static string TrimTail(string text, int max)
        {
            if (string.IsNullOrEmpty(text) || text.Length <= max) return text;
            return text.Substring(text.Length - max);
        }

        /// <summary>
        /// The request body is just the zero-based page number.
        /// </summary>
        private void RequestPlayers()
        {
            ServerAdminClient.Send(ServerAdminOp.ListPlayers, w => w.Write(_playersPage));
        }

        /// <summary>
        /// Reads the total, the page and the row count, then each row's fields in the order the
        /// server writes them.
        /// </summary>
        private void ParsePlayers(byte[] payload)
        {
            int total = 0;
            int page = 0;
            var pageRows = new List<PlayerRow>();
            ServerAdminBinary.ReadPayload(payload, r =>
            {
                total = r.ReadInt32();
                page = r.ReadInt32();
                int count = r.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    int index = r.ReadInt32();
                    string name = ServerAdminBinary.ReadString(r);
                    string account = ServerAdminBinary.ReadString(r);
                    string ip = ServerAdminBinary.ReadString(r);
                    int level = r.ReadInt32();
                    string map = ServerAdminBinary.ReadString(r);
                    bool fly = r.ReadBoolean();
                    bool pk = r.ReadBoolean();
                    bool show = false;
                    bool god = false;
                    byte friendFrom = 0;
                    // The show, god and friendFrom fields are read only while bytes remain in the
                    // stream. When they are absent, the row keeps false, false and 0.
                    if (r.BaseStream.Position < r.BaseStream.Length)
                    {
                        show = r.ReadBoolean();
                        god = r.ReadBoolean();
                        friendFrom = r.ReadByte();
                    }
                    pageRows.Add(new PlayerRow
                    {
                        Index = index,
                        Name = name,
                        Account = account,
                        Ip = ip,
                        Level = level,
                        Map = map,
                        Fly = fly,
                        Pk = pk,
                        Show = show,
                        God = god,
                        FriendFrom = friendFrom
                    });
                }
            });

            // In roster mode, a page-0 reply starts a fresh collection and each page is appended.
            // TakeRosterPage receives the total and the page number to decide what to do next.
            if (_rosterForAgents)
            {
                if (page == 0)
                    _rosterAccum.Clear();
                _rosterAccum.AddRange(pageRows);
                TakeRosterPage(total, page);
                return;
            }

            // Otherwise the page replaces the shown rows, and the server's page and total become
            // the current paging state.
            _players.Clear();
            _players.AddRange(pageRows);
            _playersPage = page;
            _playersTotal = total;
            // The page count is the ceiling of total/100, never less than 1: a total of 0 gives 1
            // and 250 gives 3. The header comes first, so row n sits on display line n.
            int pages = Math.Max(1, (total + 99) / 100);
            _contentLabel.ShowText(string.Format("Online ({0}) page {1}/{2}. Click a name.\r\n",
                total, _playersPage + 1, pages) + string.Join("\r\n", _players.Select(p => p.Line())), false);
        }

        /// <summary>
        /// Closes the other overlays first, so only the account panel remains on top.
        /// </summary>
        public void OpenAccount(string accountId)
        {
            CloseOverlayPanels();
            _accountPanel?.OpenFor(accountId);
        }

        /// <summary>
        /// Closes the other overlays first, so only the database panel shows the record.
        /// </summary>
        public void OpenDatabaseRecord(ServerAdminDbCatalog catalog, int index)
        {
            CloseOverlayPanels();
            _dbPanel?.OpenRecord(catalog, index);
        }

        private void OpenPlayerFromLog()
        {
            if (_tab != Tab.Players) return;
            int line = _contentLabel.HitLine(CMain.MPoint);
            if (line < 1 || line - 1 >= _players.Count) return;
            PlayerRow row = _players[line - 1];
            _playerPanel.Open(row.Index);
        }

        /// <summary>
        /// Sends the typed text to the MCP bridge over HTTP on the local machine. The port and
        /// secret come from mcp-bridge.json beside the executable, with defaults used when the file
        /// or a key is missing. The whole exchange finishes before the method returns, and it
        /// always returns a completed task.
        /// </summary>
        private Task SendMcpChatAsync()
        {
            // Blank or whitespace-only input sends nothing.
            string text = _mcpChatBox.Text;
            if (string.IsNullOrWhiteSpace(text))
                return Task.CompletedTask;
            try
            {
                string secret = string.Empty;
                int port = 7077;
                string cfgPath = System.IO.Path.Combine(AppContext.BaseDirectory, "mcp-bridge.json");
                if (System.IO.File.Exists(cfgPath))
                {
                    string cfg = System.IO.File.ReadAllText(cfgPath);
                    // The secret is pulled out with a regular expression rather than a JSON
                    // parser. It takes the first quoted value after the key, up to the next quote
                    // character.
                    var secretMatch = System.Text.RegularExpressions.Regex.Match(cfg, "\"BridgeHttpSecret\"\\s*:\\s*\"([^\"]*)\"");
                    if (secretMatch.Success)
                        secret = secretMatch.Groups[1].Value;
                    var portMatch = System.Text.RegularExpressions.Regex.Match(cfg, "\"BridgeHttpPort\"\\s*:\\s*(\\d+)");
                    // A port that is not digits, or too large for an int, leaves the default
                    // unchanged.
                    if (portMatch.Success && int.TryParse(portMatch.Groups[1].Value, out int parsed))
                        port = parsed;
                }

                // Backslashes are escaped before quotes, so the backslashes added for quotes are
                // not doubled again. For example, a"b becomes a\"b. Other characters are inserted
                // as they are.
                string json = "{\"message\":\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\",\"session\":\"client-server-window\"}";
                System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(
                    string.Format("http://127.0.0.1:{0}/chat", port));
                req.Method = "POST";
                req.ContentType = "application/json";
                // The secret header is sent even when no secret was found, in which case it is
                // empty.
                req.Headers.Add("X-Mcp-Secret", secret);
                // A timeout of 90000 ms; when it runs out, the exception is caught below and
                // reported in the transcript.
                req.Timeout = 90000;
                byte[] body = System.Text.Encoding.UTF8.GetBytes(json);
                req.ContentLength = body.Length;
                using (System.IO.Stream stream = req.GetRequestStream())
                    stream.Write(body, 0, body.Length);
                using (var resp = (System.Net.HttpWebResponse)req.GetResponse())
                using (var reader = new System.IO.StreamReader(resp.GetResponseStream()))
                {
                    string response = reader.ReadToEnd();
                    // Appends the user's line and the raw response body. Trim removes the leading
                    // line break when the transcript was empty.
                    _mcpTranscript.Text = (_mcpTranscript.Text + "\r\nYou: " + text + "\r\n" + response).Trim();
                    // The box is cleared only after a response arrives, so a failed message stays
                    // in the box and can be sent again.
                    _mcpChatBox.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                // File, network and HTTP errors are added to the transcript, and the chat box
                // keeps its text.
                _mcpTranscript.Text = (_mcpTranscript.Text + "\r\n" + ex.Message).Trim();
            }
            return Task.CompletedTask;
        }
    }
}
