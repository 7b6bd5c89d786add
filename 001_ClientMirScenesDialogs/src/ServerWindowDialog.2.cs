/*
 * Builds and runs the Agents tab of the GM server console: a panel that starts, stops and commands
 * a fleet of player agents through _fleet, lists the online agents, and shows their stats and
 * output in three scrolling columns. The roster comes in over paged Players replies.
 * TakeRosterPage reads the rows gathered in _rosterAccum and keeps only agent names, which go into
 * _agentRoster. The selection set then decides what RefreshAgentPanes shows and which agents
 * SendAgentCommand reaches. Config traffic with the server is a small state machine: each request
 * stores its id in _agentConfigRequest and its purpose in _agentConfigIntent, and HandleAgentAdmin
 * uses both to route the matching reply.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Client.Admin;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirObjects;
using Client.MirSounds;
using C = ClientPackets;
using S = ServerPackets;

namespace Client.MirScenes.Dialogs
{
    //GM server console, with a panel to start, watch and command the player agents.

    public sealed partial class ServerWindowDialog : MirControl
    {
        #region Agents

        /// <summary>
        /// Colours shared by the panel's controls. TextColour uses the three-argument overload, so
        /// its alpha is 255.
        /// </summary>
        private static readonly Color PanelColour = Color.FromArgb(235, 20, 20, 24);
        private static readonly Color LogColour = Color.FromArgb(255, 12, 12, 16);
        private static readonly Color ButtonColour = Color.FromArgb(255, 55, 50, 40);
        private static readonly Color ButtonHoverColour = Color.FromArgb(255, 90, 80, 55);
        private static readonly Color SelectedColour = Color.FromArgb(255, 70, 60, 30);
        private static readonly Color BorderGold = Color.FromArgb(255, 120, 100, 60);
        private static readonly Color TextColour = Color.FromArgb(255, 220, 180);

        private sealed partial class ScrollText : MirControl
        {
            /// <summary>
            /// ScrollText shows a list of lines through a single label, with a track and a
            /// draggable thumb of width ScrollWidth beside it. _offset is the index of the first
            /// visible line.
            /// </summary>
            private const int ScrollWidth = 12;
            private readonly MirLabel _label;
            private readonly MirControl _track;
            private readonly MirControl _thumb;
            /// <summary>
            /// Holds the current text split into lines. Text, ShowText and HitLine all index into
            /// this list.
            /// </summary>
            private readonly List<string> _lines = new List<string>();
            /// <summary>
            /// This is only a starting value; the constructor replaces it with a height measured
            /// from the label's font.
            /// </summary>
            private int _lineHeight = 16;
            private int _offset;
            /// <summary>
            /// When true, each new Text keeps the view pinned to the last line instead of holding
            /// the current scroll position.
            /// </summary>
            public bool FollowTail { get; set; }

            public Color LineColour
            {
                get { return _label.ForeColour; }
                set { _label.ForeColour = value; }
            }

            public string Text
            {
                // Rejoins the lines with CRLF. Line endings come back normalised, and any trailing
                // blank lines that Load dropped are gone.
                get { return string.Join("\r\n", _lines); }
                set
                {
                    // Replacing the text keeps the scroll position unless FollowTail is set, and
                    // clamps it when the new text is shorter. Example: 12 rows visible, offset 40,
                    // new text of 30 lines gives MaxOffset 18, so the offset becomes 18.
                    Load(value);
                    int maxOffset = MaxOffset;
                    if (FollowTail)
                        _offset = maxOffset;
                    else if (_offset > maxOffset)
                        _offset = maxOffset;
                    RefreshView();
                }
            }

            public ScrollText()
            {
                _label = new MirLabel
                {
                    Parent = this,
                    Location = new Point(4, 2),
                    ForeColour = Color.White,
                    DrawFormat = TextFormatFlags.Default,
                    NotControl = true,
                };
                // Measures "Ag" so both tall and descending letters count, adds 2 px of spacing,
                // and never goes below 14 px.
                _lineHeight = Math.Max(14, TextRenderer.MeasureText("Ag", _label.Font).Height + 2);

                _track = new MirControl
                {
                    Parent = this,
                    BackColour = Color.FromArgb(255, 35, 32, 28),
                    DrawControlTexture = true,
                    Border = true,
                    BorderColour = Color.FromArgb(255, 80, 70, 50),
                };

                _thumb = new MirControl
                {
                    Parent = _track,
                    Size = new Size(ScrollWidth, 16),
                    BackColour = Color.FromArgb(255, 90, 80, 55),
                    DrawControlTexture = true,
                    Border = true,
                    BorderColour = Color.FromArgb(255, 160, 135, 80),
                    Movable = true,
                };

                SizeChanged += (o, e) => Layout();
                // A positive wheel delta scrolls up three lines and a negative one scrolls down
                // three. The track and thumb get the same handler, so the wheel works anywhere
                // over the column.
                MouseWheel += (o, e) => ScrollBy(e.Delta > 0 ? -3 : 3);
                _track.MouseWheel += (o, e) => ScrollBy(e.Delta > 0 ? -3 : 3);
                _thumb.MouseWheel += (o, e) => ScrollBy(e.Delta > 0 ? -3 : 3);
                // A click on the track pages toward the pointer, passing its Y measured from the
                // track's top.
                _track.MouseDown += (o, e) => PageTowards(CMain.MPoint.Y - _track.DisplayLocation.Y);
                _thumb.OnMoving += (o, e) => ThumbMoved();
            }

            /// <summary>
            /// Unlike the Text setter, this resets the view to the top, or to the bottom when
            /// following. It is used when the column starts showing a different subject.
            /// </summary>
            public void ShowText(string value, bool follow = false)
            {
                FollowTail = follow;
                Load(value);
                _offset = follow ? MaxOffset : 0;
                RefreshView();
            }

            private int VisibleCount
            {
                // Counts the whole rows that fit after 4 px of padding, with a minimum of one.
                // Example: height 200 and line height 16 give 196 / 16 = 12 rows.
                get { return Math.Max(1, Math.Max(0, Size.Height - 4) / _lineHeight); }
            }

            private int MaxOffset
            {
                // The largest first-line index that still fills the view. Example: 30 lines and 12
                // rows give 18; with fewer lines than rows it is 0.
                get { return Math.Max(0, _lines.Count - VisibleCount); }
            }

            private int Travel
            {
                // How far the thumb can slide inside the track; 0 when the thumb is as tall as the
                // track.
                get { return Math.Max(0, _track.Size.Height - _thumb.Size.Height); }
            }

            //The text line under a screen point, for the selectable roster. -1 when the
            //point is off the text.
            public int HitLine(Point screen)
            {
                // Measured from the label's top, so the 2 px inset of the label is taken into
                // account.
                int local = screen.Y - _label.DisplayLocation.Y;
                if (local < 0)
                    return -1;

                int row = local / _lineHeight;
                if (row < 0 || row >= VisibleCount)
                    return -1;

                // Adds the scroll offset, so the result indexes _lines and not the visible row.
                int index = _offset + row;
                if (index < 0 || index >= _lines.Count)
                    return -1;

                return index;
            }

            private void Load(string value)
            {
                _lines.Clear();
                if (string.IsNullOrEmpty(value))
                    return;

                // Turns CRLF and lone CR into LF before splitting. The loop below then drops
                // trailing empty lines, so "a\r\nb\r\n" becomes ["a", "b"], not ["a", "b", ""].
                _lines.AddRange(value.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'));
                while (_lines.Count > 0 && _lines[_lines.Count - 1].Length == 0)
                    _lines.RemoveAt(_lines.Count - 1);
            }
        }

        private void BuildAgentPanel()
        {
            // Settings load first because the controls below take their initial values from
            // _fleet. Subscribing to Changed lets fleet updates repaint the panes.
            _fleet.LoadLocalSettings();
            _fleet.Changed += RefreshAgentPanes;

            // The panel fills the dialog from y = 78 down, leaving 150 px of height for the rest.
            // It stays hidden until the Agents tab is shown.
            _agentPanel = new MirControl
            {
                Parent = this,
                Location = new Point(8, 78),
                Size = new Size(Size.Width - 16, Size.Height - 150),
                BackColour = Color.FromArgb(255, 20, 20, 24),
                DrawControlTexture = true,
                Border = true,
                BorderColour = BorderGold,
                Visible = false,
            };

            AddCaption(_agentPanel, "Occupancy", 4, 4, 62);
            _agentOccupancyBox = AddBox(_agentPanel, 68, 2, 40, _fleet.Occupancy.ToString());
            AddButton(_agentPanel, "Start", 114, 2, 52, BeginStartAgents);

            AddCaption(_agentPanel, "Name", 172, 4, 36);
            _agentNameDrop = AddDrop(_agentPanel, 208, 2, 100, new[] { "Mir", "Nagash" }, _fleet.NameSet);
            // _WantedIndex is the pending choice; a negative value means nothing was picked. The
            // choice is applied to the box and then stored as the fleet's name set.
            _agentNameDrop.ValueChanged += (o, e) =>
            {
                if (_agentNameDrop._WantedIndex < 0)
                    return;

                _agentNameDrop.SelectedIndex = _agentNameDrop._WantedIndex;
                _fleet.NameSet = _agentNameDrop.Items[_agentNameDrop.SelectedIndex];
            };

            AddCaption(_agentPanel, "Speed", 316, 4, 40);
            _agentSpeedBox = AddBox(_agentPanel, 356, 2, 42, _fleet.Speed.ToString("0.0"));
            // The speed box is read, clamped and saved only when its text box loses focus.
            _agentSpeedBox.TextBox.Leave += (o, e) => ReadSpeedBox(true);

            // Each toggle is bound to a getter and setter pair on _fleet, so a click writes
            // straight into the fleet settings.
            MakeToggle(_agentPanel, "TestServer (required >1x)", 406, 2, 200,
                () => _fleet.TestServer, v => _fleet.TestServer = v);

            MakeToggle(_agentPanel, "Auto scale", 4, 24, 90, () => _fleet.AutoScale, v => _fleet.AutoScale = v);
            // The caption captures AutoStartCount once, when the panel is built.
            MakeToggle(_agentPanel, "Auto-start " + _fleet.AutoStartCount + " on server start", 98, 24, 230,
                () => _fleet.AutoStart, v => _fleet.AutoStart = v);
            MakeToggle(_agentPanel, "Auto-start MCPBridge", 332, 24, 160,
                () => _fleet.AutoStartMcp, v => _fleet.AutoStartMcp = v);
            MakeToggle(_agentPanel, "Debug", 500, 24, 70, () => _fleet.DebugAgents, v => _fleet.DebugAgents = v);

            // The returned task is discarded; progress is shown through the button text and status
            // line in RefreshAgentPanes.
            _agentStopButton = AddButton(_agentPanel, "Stop & build", 4, 46, 96,
                () => BeginStopBuildAsync());
            AddButton(_agentPanel, "Refresh", 106, 46, 64, RequestAgentRoster);
            _agentStatusLine = AddCaption(_agentPanel, _fleet.StatusText, 178, 46, 500);

            AddCaption(_agentPanel, "Command", 4, 70, 58);
            _agentCommandDrop = AddDrop(_agentPanel, 64, 68, 130, AgentFleetController.Commands,
                AgentFleetController.Commands[0]);
            _agentCommandDrop.ValueChanged += (o, e) =>
            {
                if (_agentCommandDrop._WantedIndex < 0)
                    return;

                _agentCommandDrop.SelectedIndex = _agentCommandDrop._WantedIndex;
            };
            _agentArgumentBox = AddBox(_agentPanel, 200, 68, 250, string.Empty);
            AddButton(_agentPanel, "Send", 456, 68, 52, SendAgentCommand);
            // Clear empties the selection, so the panes fall back to their no-selection text and
            // commands go to every agent again.
            AddButton(_agentPanel, "Clear", 514, 68, 52, () => { _agentSelected.Clear(); PaintAgentRoster(); RefreshAgentPanes(); });

            int top = 92;
            int height = _agentPanel.Size.Height - top - 6;
            int gap = 4;
            // Splits the width into roster, stats and output columns at 22 %, 40 % and the
            // remainder, with 4 px gaps. Example: panel width 784 gives inner 768, list 168, stats
            // 307 and output 293.
            int innerWidth = _agentPanel.Size.Width - 8 - gap * 2;
            int listWidth = (int)(innerWidth * 0.22);
            int statWidth = (int)(innerWidth * 0.40);
            int outWidth = innerWidth - listWidth - statWidth;

            _agentList = AddColumn(_agentPanel, 4, top, listWidth, height, false);
            _agentStats = AddColumn(_agentPanel, 4 + listWidth + gap, top, statWidth, height, false);
            // Only the output column follows its tail.
            _agentOutput = AddColumn(_agentPanel, 4 + listWidth + gap + statWidth + gap, top, outWidth, height, true);

            // The click position is turned into a roster line by HitLine; -1 for empty space is
            // ignored by ToggleAgentSelection.
            _agentList.Click += (o, e) => ToggleAgentSelection(_agentList.HitLine(CMain.MPoint));
            _agentStats.ShowText("Select an agent to view live character stats.", false);
            // The opening message depends on whether the fleet found its runtime.
            _agentOutput.ShowText(_fleet.Available
                ? "Local fleet controls enabled."
                : "PlayerAgents runtime was not found next to this client.", true);
        }

        private void ShowAgentPanel(bool show)
        {
            // Returns early if the panel has not been built yet.
            if (_agentPanel == null)
                return;

            _agentPanel.Visible = show;
            // The agent panel and the normal content label take turns in the same space.
            _contentLabel.Visible = !show;
            if (!show)
            {
                // Hiding the panel clears the flag that marks a roster request as being for
                // agents.
                _rosterForAgents = false;
                return;
            }

            _agentStatusLine.Text = _fleet.StatusText;

            RequestAgentRoster();
            RefreshAgentPanes();
        }

        private void PollAgentRoster()
        {
            // Works only while the Agents tab is open and the dialog is visible. It then throttles
            // itself to one request every 2000 ms of CMain.Time.
            if (_tab != Tab.Agents || !Visible)
                return;
            if (CMain.Time < _nextAgentRosterPoll)
                return;

            _nextAgentRosterPoll = CMain.Time + 2000;
            RequestAgentRoster();
            RefreshAgentPanes();
        }

        //The roster comes from the server, so it also holds agents that were
        //started there rather than from this console.
        private void RequestAgentRoster()
        {
            // Marks the request as an agent roster and empties the accumulator before asking for
            // page 0, so rows from an earlier pass are not mixed in.
            _rosterForAgents = true;
            _rosterAccum.Clear();

            ServerAdminClient.Send(ServerAdminOp.Players, w => w.Write(0));
        }

        private void TakeRosterPage(int total, int page)
        {
            // Pages hold 100 rows. The next page is requested while rows remain, up to page index
            // 4, which is at most 500 rows. Example: a total of 250 fetches pages 0, 1 and 2, then
            // stops because 300 is not below 250.
            _rosterTotal = total;

            if ((page + 1) * 100 < total && page < 4)
            {
                _rosterForAgents = true;
                ServerAdminClient.Send(ServerAdminOp.Players, w => w.Write(page + 1));
                return;
            }

            _rosterForAgents = false;
            // Rebuilds the roster from the gathered rows: agent names only, with case-insensitive
            // duplicates dropped, then sorted.
            _agentRoster.Clear();

            foreach (PlayerRow row in _rosterAccum)
            {
                if (!IsAgentName(row.Name))
                    continue;
                if (!_agentRoster.Contains(row.Name, StringComparer.OrdinalIgnoreCase))
                    _agentRoster.Add(row.Name);
            }

            _agentRoster.Sort(StringComparer.OrdinalIgnoreCase);
            // Drops any selected agent that is no longer online.
            _agentSelected.RemoveWhere(name => !_agentRoster.Contains(name, StringComparer.OrdinalIgnoreCase));
            PaintAgentRoster();
            RefreshAgentPanes();
        }

        private static bool IsAgentName(string name)
        {
            // The MCPBridge account counts as an agent, along with any name AgentNameProvider
            // judges to be one.
            if (string.Equals(name, "MCPBridge", StringComparison.OrdinalIgnoreCase))
                return true;

            return AgentNameProvider.IsLikelyAgentName(name);
        }

        private void PaintAgentRoster()
        {
            if (_agentList == null)
                return;

            // Selected names get a "> " prefix and the others two spaces, so the names line up.
            // Each line index equals its roster index, which ToggleAgentSelection relies on.
            IEnumerable<string> lines = _agentRoster.Select(name =>
                _agentSelected.Contains(name) ? "> " + name : "  " + name);
            _agentList.ShowText(_agentRoster.Count == 0 ? "No agents online." : string.Join("\r\n", lines), false);
        }

        //A click adds the agent under the pointer to the selection, or takes it out
        //again.
        private void ToggleAgentSelection(int line)
        {
            // Ignores -1 from HitLine, and the lone "No agents online." line when the roster is
            // empty.
            if (line < 0 || line >= _agentRoster.Count)
                return;

            string name = _agentRoster[line];
            // Add returns false when the name is already selected, and the name is then removed
            // instead.
            if (!_agentSelected.Add(name))
                _agentSelected.Remove(name);

            PaintAgentRoster();
            // Clearing the cached pane text forces RefreshAgentPanes to redraw both columns for
            // the new selection.
            _shownStats = string.Empty;
            _shownStatsKey = string.Empty;
            _shownOutput = string.Empty;
            RefreshAgentPanes();
        }

        private void RefreshAgentPanes()
        {
            // Does nothing while the panel is hidden, so background fleet changes cost no work.
            if (_agentPanel == null || !_agentPanel.Visible)
                return;

            _agentStatusLine.Text = _fleet.Busy ? _fleet.StatusText : _fleet.StatusText;

            if (_agentStopButton != null)
                _agentStopButton.Text = _fleet.Busy ? "Working..." : "Stop & build";

            List<string> names = _agentSelected.ToList();
            string stats = _fleet.FormatStats(names);
            string output = _fleet.FormatOutput(names);

            // The joined selection identifies which agents the stats are for. A new selection
            // resets the scroll with ShowText, while new stats for the same selection go through
            // Text and keep the scroll position.
            string statsKey = string.Join("|", names);
            if (!string.Equals(statsKey, _shownStatsKey, StringComparison.Ordinal))
            {
                _shownStatsKey = statsKey;
                _shownStats = stats;
                _agentStats.ShowText(stats, false);
            }
            else if (!string.Equals(stats, _shownStats, StringComparison.Ordinal))
            {
                _shownStats = stats;
                _agentStats.Text = stats;
            }

            // Output is redrawn only when it changed. It follows its tail except when exactly one
            // agent is selected, which opens at the top.
            if (!string.Equals(output, _shownOutput, StringComparison.Ordinal))
            {
                _shownOutput = output;
                _agentOutput.ShowText(output, names.Count != 1);
            }
        }

        private void BeginStartAgents()
        {
            // The boxes are read first so typed values apply even if the box never lost focus.
            ReadOccupancyBox();
            ReadSpeedBox(false);

            _pendingServerIp = Settings.IPAddress;
            _pendingServerPort = Settings.Port;
            // Clears the limits flow, so a later config reply cannot start this fleet a second
            // time.
            _startAfterLimits = false;
            _agentConfigIntent = string.Empty;

            _fleet.Append("Starting " + _fleet.Occupancy + " agent(s) on the local server "
                          + _pendingServerIp + ":" + _pendingServerPort + ".");
            // The fleet starts against the server address and port from the client's own settings.
            _fleet.StartOccupancyAsync(_pendingServerIp, _pendingServerPort);
        }

        private async Task BeginStopBuildAsync()
        {
            ReadOccupancyBox();
            ReadSpeedBox(false);
            _pendingServerIp = Settings.IPAddress;
            _pendingServerPort = Settings.Port;
            await _fleet.StopAndBuildAsync(_pendingServerIp, _pendingServerPort);
        }

        private void SendAgentCommand()
        {
            // Falls back to the first command when the drop-down index is out of range.
            string command = _agentCommandDrop.SelectedIndex >= 0 &&
                             _agentCommandDrop.SelectedIndex < _agentCommandDrop.Items.Count
                ? _agentCommandDrop.Items[_agentCommandDrop.SelectedIndex]
                : AgentFleetController.Commands[0];

            string line = _fleet.BuildCommand(command, _agentArgumentBox.Text);
            // A blank command from BuildCommand sends nothing.
            if (string.IsNullOrWhiteSpace(line))
                return;

            // With nothing selected, the command goes to every agent in the roster.
            List<string> names = _agentSelected.Count == 0 ? _agentRoster.ToList() : _agentSelected.ToList();
            if (names.Count == 0)
            {
                _fleet.Append("No agents are online.");
                return;
            }

            //A recall to yourself goes out as a GM chat command for each agent.
            if (line.StartsWith("recall", StringComparison.OrdinalIgnoreCase))
            {
                // Splits once on the first space, so "recall Bob" gives ["recall", "Bob"]. A bare
                // "recall" gives one part and is rejected.
                string[] parts = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 2)
                {
                    _fleet.Append("Recall needs an online player name in the argument box.");
                    return;
                }

                string destination = parts[1];
                // With no logged-in user this is empty, and the destination, never empty after the
                // split, sends the request to the server branch.
                string me = MapObject.User != null ? MapObject.User.Name : string.Empty;
                if (string.Equals(destination, me, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (string name in names)
                        Network.Enqueue(new C.Chat { Message = "@RECALL " + name });

                    _fleet.Append("Recalled " + names.Count + " agent(s) to " + me + ".");
                    return;
                }

                //A recall to another player is handed to the server for each agent.
                foreach (string agent in names)
                    ServerAdminClient.Send(ServerAdminOp.AgentCommand, w =>
                    {
                        // The payload is the agent's name followed by the command text, both as
                        // admin strings.
                        ServerAdminBinary.WriteString(w, agent);
                        ServerAdminBinary.WriteString(w, "recall " + destination);
                    });

                _fleet.Append("Asked the server to move " + names.Count + " agent(s) to " + destination + ".");
                return;
            }

            string me2 = MapObject.User != null ? MapObject.User.Name : "Server";
            // Other commands are wrapped as "@sender=>command", where the sender is the logged-in
            // user or "Server" when none is logged in.
            string whisper = "@" + me2 + "=>" + line;

            foreach (string name in names)
                ServerAdminClient.Send(ServerAdminOp.AgentCommand, w =>
                {
                    ServerAdminBinary.WriteString(w, name);
                    ServerAdminBinary.WriteString(w, whisper);
                });

            _fleet.Append("Sent '" + line + "' to " + names.Count + " agent(s).");
        }

        private bool HandleAgentAdmin(S.ServerAdmin packet)
        {
            // Only replies to the last config request count; an id of 0 never matches. Returning
            // false lets other handlers see the packet.
            if (packet.RequestId != _agentConfigRequest || packet.RequestId == 0)
                return false;

            if (!packet.Ok)
            {
                // An error is logged. If a fleet start was waiting on the limits, it goes ahead
                // anyway.
                _fleet.Append(packet.Error);
                if (_startAfterLimits)
                {
                    _startAfterLimits = false;
                    _fleet.StartOccupancyAsync(_pendingServerIp, _pendingServerPort);
                }
                return true;
            }

            // A matching id with any other op is not consumed here.
            if ((ServerAdminOp)packet.Op != ServerAdminOp.GetConfig && (ServerAdminOp)packet.Op != ServerAdminOp.SetConfig)
                return false;

            //GetConfig has two uses here: finding out whether the server has agent
            //settings at all, and reading the login limits before a fleet start.
            if (_agentConfigIntent == "limits" && (ServerAdminOp)packet.Op == ServerAdminOp.GetConfig)
            {
                ApplyLimitBump(packet.Payload);
                return true;
            }

            // The server accepted the raised limits, so the start that was waiting on them goes
            // ahead.
            if (_agentConfigIntent == "limits-write" && (ServerAdminOp)packet.Op == ServerAdminOp.SetConfig)
            {
                _startAfterLimits = false;
                _agentConfigIntent = string.Empty;
                _fleet.StartOccupancyAsync(_pendingServerIp, _pendingServerPort);
                return true;
            }

            // The reply to a settings probe; NoteAgentSettings decides whether to write.
            if (_agentConfigIntent == "probe" && (ServerAdminOp)packet.Op == ServerAdminOp.GetConfig)
            {
                NoteAgentSettings(packet.Payload);
                return true;
            }

            // The settings write finished, so the flow ends.
            if (_agentConfigIntent == "write-settings" && (ServerAdminOp)packet.Op == ServerAdminOp.SetConfig)
            {
                _agentConfigIntent = string.Empty;
                _fleet.Append("Saved agent settings on this server.");
                return true;
            }

            return false;
        }

        //Raises the server's user limits and turns its login switches on so the
        //whole fleet can connect, then starts the fleet.
        private void ApplyLimitBump(byte[] payload)
        {
            // Collects only the fields that need changing, as name, type and value.
            List<(string, string, string)> fields = new List<(string, string, string)>();

            ServerAdminBinary.ReadPayload(payload, r =>
            {
                foreach ((string Name, string Type, string Value) field in ServerAdminBinary.ReadFields(r))
                {
                    int current;
                    // A limit is raised to occupancy + 5 only when it is lower than that, and
                    // unparseable values are left alone. Example: occupancy 20 and MaxIP 10 writes
                    // 25; MaxIP 30 is kept.
                    if (field.Name == "MaxIP" && int.TryParse(field.Value, out current) &&
                        current < _fleet.Occupancy + 5)
                        fields.Add(("MaxIP", "ushort", (_fleet.Occupancy + 5).ToString()));
                    else if (field.Name == "MaxUser" && int.TryParse(field.Value, out current) &&
                             current < _fleet.Occupancy + 5)
                        fields.Add(("MaxUser", "ushort", (_fleet.Occupancy + 5).ToString()));
                    else if ((field.Name == "AllowLogin" || field.Name == "AllowStartGame" ||
                              field.Name == "AllowNewAccount" || field.Name == "AllowNewCharacter") &&
                             field.Value.Equals("false", StringComparison.OrdinalIgnoreCase))
                        fields.Add((field.Name, "bool", "true"));
                }
            });

            // When nothing needs changing, the fleet starts at once without a write.
            if (fields.Count == 0)
            {
                _startAfterLimits = false;
                _agentConfigIntent = string.Empty;
                _fleet.StartOccupancyAsync(_pendingServerIp, _pendingServerPort);
                return;
            }

            _agentConfigIntent = "limits-write";
            // The new request id and the "limits-write" intent send the SetConfig reply back to
            // the branch that starts the fleet.
            _agentConfigRequest = ServerAdminClient.Send(ServerAdminOp.SetConfig, w => ServerAdminBinary.WriteFields(w, fields));
            _fleet.Append("Raised login limits so the fleet can connect.");
        }

        private void PushAgentSettings()
        {
            // Settings are always saved locally. Once a probe has found that the server lacks
            // agent settings, that is all that happens.
            _fleet.SaveLocalSettings();

            if (_agentSettingsProbed && !_serverExposesAgentSettings)
                return;

            _agentConfigIntent = "probe";
            // The write itself waits for this GetConfig reply; NoteAgentSettings sends it.
            _agentConfigRequest = ServerAdminClient.Send(ServerAdminOp.GetConfig, null);
        }

        private void NoteAgentSettings(byte[] payload)
        {
            bool found = false;
            ServerAdminBinary.ReadPayload(payload, r =>
            {
                // A TestServer field in the config is taken as a sign that the server accepts
                // agent settings.
                found = ServerAdminBinary.ReadFields(r).Any(field => field.Item1 == "TestServer");
            });

            // The probe result is remembered, so later saves skip the server when it lacks these
            // fields.
            _agentSettingsProbed = true;
            _serverExposesAgentSettings = found;
            _agentConfigIntent = string.Empty;

            if (!found)
            {
                _fleet.Append("Saved on the local server setup. This game server does not take the agent speed switch yet.");
                return;
            }

            // Five fields are written in one SetConfig, with the speed to one decimal.
            List<(string, string, string)> fields = new List<(string, string, string)>
            {
                ("TestServer", "bool", _fleet.TestServer ? "true" : "false"),
                ("DevSpeedFactor", "float", _fleet.Speed.ToString("0.0")),
                ("AutoStartPlayerAgents", "bool", _fleet.AutoStart ? "true" : "false"),
                ("AutoStartPlayerAgentCount", "int", _fleet.AutoStartCount.ToString()),
                ("AutoStartMcpBridge", "bool", _fleet.AutoStartMcp ? "true" : "false"),
            };

            _agentConfigIntent = "write-settings";
            _agentConfigRequest = ServerAdminClient.Send(ServerAdminOp.SetConfig, w => ServerAdminBinary.WriteFields(w, fields));
        }

        private void ReadOccupancyBox()
        {
            int value;
            // Non-numeric text leaves the occupancy unchanged; numbers are clamped to 0–9999, so
            // "12000" becomes 9999.
            if (int.TryParse(_agentOccupancyBox.Text, out value))
                _fleet.Occupancy = Math.Max(0, Math.Min(9999, value));
        }

        private void ReadSpeedBox(bool save)
        {
            decimal speed;
            // Unparseable text is ignored and the box is not rewritten.
            if (!decimal.TryParse(_agentSpeedBox.Text, out speed))
                return;

            // The speed is clamped to 1–4, so "9" becomes 4.0. Any speed above 1 forces TestServer
            // on.
            if (speed < 1m)
                speed = 1m;
            if (speed > 4m)
                speed = 4m;

            if (speed > 1m && !_fleet.TestServer)
            {
                _fleet.TestServer = true;
                _fleet.Append("Enabled TestServer (required for agent speed > 1x).");
            }

            _fleet.Speed = speed;
            _agentSpeedBox.Text = speed.ToString("0.0");

            // The toggle labels are redrawn so a TestServer setting forced here shows up.
            foreach (Action refresh in _refreshToggles)
                refresh();

            // Only focus loss saves. Start and Stop read the box without pushing settings.
            if (save)
                PushAgentSettings();
        }

        //Toggles are labels showing [x] or [ ]; a click flips the setting and saves
        //the agent settings.
        private MirLabel MakeToggle(MirControl parent, string text, int x, int y, int width,
            Func<bool> get, Action<bool> set)
        {
            // The label's text starts with [x] or [ ] from the getter's current value.
            MirLabel label = new MirLabel
            {
                Parent = parent,
                Location = new Point(x, y),
                Size = new Size(width, 18),
                ForeColour = TextColour,
                DrawFormat = TextFormatFlags.VerticalCenter,
                Text = (get() ? "[x] " : "[ ] ") + text,
            };

            label.Click += (o, e) =>
            {
                set(!get());
                // The label is redrawn from the getter, not from the flipped value, so it shows
                // what the setter actually kept.
                label.Text = (get() ? "[x] " : "[ ] ") + text;
                // A reminder that TestServer has no effect until the speed is above 1.
                if (get() && text.StartsWith("TestServer") && _fleet.Speed <= 1m)
                    _fleet.Append("TestServer is on. Set speed above 1 before it changes anything.");
                PushAgentSettings();
            };

            // Registered so ReadSpeedBox can redraw this label after changing settings in code.
            _refreshToggles.Add(() => label.Text = (get() ? "[x] " : "[ ] ") + text);
            return label;
        }

        /// <summary>
        /// A plain 18 px label. It is returned so callers such as the status line can update its
        /// text later.
        /// </summary>
        private static MirLabel AddCaption(MirControl parent, string text, int x, int y, int width)
        {
            return new MirLabel
            {
                Parent = parent,
                Location = new Point(x, y),
                Size = new Size(width, 18),
                ForeColour = TextColour,
                DrawFormat = TextFormatFlags.VerticalCenter,
                Text = text,
            };
        }

        /// <summary>
        /// A label styled as a button; the hover handlers swap the background between the two
        /// button colours.
        /// </summary>
        private MirLabel AddButton(MirControl parent, string text, int x, int y, int width, Action onClick)
        {
            MirLabel label = new MirLabel
            {
                Parent = parent,
                Location = new Point(x, y),
                Size = new Size(width, 18),
                ForeColour = TextColour,
                Text = text,
                BackColour = ButtonColour,
                Border = true,
                BorderColour = BorderGold,
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
            };

            label.Click += (o, e) => onClick();
            label.MouseEnter += (o, e) => label.BackColour = ButtonHoverColour;
            label.MouseLeave += (o, e) => label.BackColour = ButtonColour;
            return label;
        }

        /// <summary>
        /// A text box capped at 40 characters that gives up focus, which fires the Leave handler
        /// used by the speed box.
        /// </summary>
        private static MirTextBox AddBox(MirControl parent, int x, int y, int width, string text)
        {
            return new MirTextBox
            {
                Parent = parent,
                Location = new Point(x, y),
                Size = new Size(width, 18),
                MaxLength = 40,
                CanLoseFocus = true,
                Text = text,
            };
        }

        private static MirDropDownBox AddDrop(MirControl parent, int x, int y, int width, string[] items,
            string selected)
        {
            MirDropDownBox drop = new MirDropDownBox
            {
                Parent = parent,
                Location = new Point(x, y),
                Size = new Size(width, 18),
                ForeColour = TextColour,
                BackColour = ButtonColour,
                Enabled = true,
                Sort = true,
            };

            foreach (string item in items)
                drop.Items.Add(item);

            // The selected item is matched without regard to case; with no match, the first item
            // is used.
            int found = drop.Items.FindIndex(item => item.Equals(selected, StringComparison.OrdinalIgnoreCase));
            drop.SelectedIndex = found < 0 ? 0 : found;
            return drop;
        }

        private static ScrollText AddColumn(MirControl parent, int x, int y, int width, int height, bool tail)
        {
            // A bordered backing control with the same bounds is added first, so it sits behind
            // the ScrollText and gives the column its background and border.
            MirControl backing = new MirControl
            {
                Parent = parent,
                Location = new Point(x, y),
                Size = new Size(width, height),
                BackColour = LogColour,
                DrawControlTexture = true,
                Border = true,
                BorderColour = Color.FromArgb(255, 80, 70, 50),
                NotControl = true,
            };

            return new ScrollText
            {
                Parent = parent,
                Location = new Point(x, y),
                Size = new Size(width, height),
                LineColour = TextColour,
                FollowTail = tail,
            };
        }

        #endregion

        private void TakeStatus(BinaryReader r)
        {
            // The reads must follow the order the reply was written: four 32-bit counts, the delay
            // string, then the running and admin flags.
            int players = r.ReadInt32();
            int realPlayers = r.ReadInt32();
            int monsters = r.ReadInt32();
            int connections = r.ReadInt32();
            string delay = ServerAdminBinary.ReadString(r);
            bool running = r.ReadBoolean();
            bool admin = r.ReadBoolean();
            _statusLabel.Text = string.Format("P:{0} real:{1} M:{2} C:{3} delay:{4} running:{5} admin:{6}",
                players, realPlayers, monsters, connections, delay, running, admin);
        }

        private void TakeExport(BinaryReader r)
        {
            // The reply holds a single string, shown after "Exported".
            _statusLabel.Text = "Exported " + ServerAdminBinary.ReadString(r);
        }
    }
}
