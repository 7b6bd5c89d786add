/*
 * These nested panels of the server admin window send requests through ServerAdminClient and turn
 * the binary replies, parsed with ServerAdminBinary, into text and editor contents. The database
 * panel sends back the open script or drop file. The config panel switches among overlapping
 * editors according to which config or system page the server returned, and remembers that page so
 * Save goes to the matching operation. It also pages through monsters and opens a tuner for a
 * clicked row. The analytics, bug report and exp panels each issue a request and render its reply
 * in their public Receive methods.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Client.Admin;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirSounds;
using Client.MirScenes;
using C = ClientPackets;
using S = ServerPackets;


namespace Client.MirScenes.Dialogs
{
    public sealed partial class ServerWindowDialog : MirControl
    {
        private sealed partial class ServerWindowDbPanel : ServerWindowSubPanel
        {
            /// <summary>
            /// Sends the edited text back with the file name, record index and drop flag of the
            /// open file; with no file open it only sets a hint and sends nothing.
            /// </summary>
            private void SaveText()
            {
                if (string.IsNullOrEmpty(_textFile))
                {
                    _hint.Text = "Open a script or drop file first.";
                    return;
                }

                string text = _dropEditor.Visible ? _dropEditor.Collect() : (_textEditor.Text ?? string.Empty);
                if (!_dropEditor.Visible && text.StartsWith("//")) //strip header
                {
                    // Only the plain text editor's first line is dropped: "// header\nabc" becomes
                    // "abc", and a lone header line with no newline becomes an empty string.
                    int n = text.IndexOf('\n');
                    text = n >= 0 ? text.Substring(n + 1) : string.Empty;
                }

                // The current values are copied to locals so the writer lambda captures these
                // copies instead of reading the fields.
                string file = _textFile;
                bool drop = _textIsDrop;
                int index = _recordIndex;
                ServerAdminClient.Send(
                    drop ? ServerAdminOp.DbSaveDrop : ServerAdminOp.DbSaveScript,
                    w =>
                    {
                        // Payload order is an Int32 index, then the file name, then the text; the
                        // receiving side has to read them in that order.
                        w.Write(index);
                        ServerAdminBinary.WriteString(w, file);
                        ServerAdminBinary.WriteString(w, text);
                    });
            }
        }

        /// <summary>
        /// Hosts one set of overlapping editors for the main config, the numbered system pages and
        /// the monster tuner, plus a paged monster list below them; which editor is visible decides
        /// what Save collects.
        /// </summary>
        private sealed class ServerWindowConfigPanel : ServerWindowSubPanel
        {
            /// <summary>
            /// System page ids used in ConfigSystem requests and replies; pages 0 to 6 appear as
            /// bare literals in the button row and in ReceiveSystem.
            /// </summary>
            private const int SystemSpawn = 7;
            private const int SystemDragon = 8;
            private const int SystemMining = 9;
            private const int SystemBalance = 10;
            private const int SystemGuild = 11;

            private readonly MirTextBox _editor;
            private readonly RecordFormEditor _settings;
            private readonly ConfigRecordEditor _configForm;
            private readonly SystemDialogEditor _systemDialog;
            private readonly MiningEditor _mining;
            private readonly SpawnTickEditor _spawn;
            private readonly GuildSettingsEditor _guild;
            private readonly BalanceEditor _balance;
            private readonly MonsterTunerEditor _tuner;
            private readonly ScrollText _monsterLabel;
            /// <summary>
            /// Parallel lists refilled by ReceiveMonsterList: text row n of the monster label
            /// (after its header row) corresponds to element n - 1.
            /// </summary>
            private readonly List<int> _monsterIndexes = new List<int>();
            private readonly List<MonsterTunerEditor.Stats> _monsterStats = new List<MonsterTunerEditor.Stats>();
            /// <summary>
            /// Page and total are taken from the server's reply; Next assumes 100 monsters per
            /// page, so with a total of 250 it stops at page 2 because 3 * 100 &lt; 250 is false.
            /// </summary>
            private int _monsterPage;
            private int _monsterTotal;
            /// <summary>
            /// -1 means the main config is showing and Save sends ConfigSave; any other value is
            /// the system page id that Save sends with ConfigSystemSave.
            /// </summary>
            private int _systemPage = -1;

            public ServerWindowConfigPanel(ServerWindowDialog owner) : base(owner, "Config / Monster tuner")
            {
                // Every editor sits at (8, 32) and they overlap, so ShowSettings, ShowSpecial and
                // OpenMonsterLine set visibility to keep one of them in front; only _settings
                // starts visible.
                _editor = new MirTextBox { Parent = this, Location = new Point(8, 32), Size = new Size(Size.Width - 16, 200), CanLoseFocus = true, Visible = false };
                _editor.MultiLine();
                _settings = new RecordFormEditor { Parent = this, Location = new Point(8, 32), Size = new Size(Size.Width - 16, 220) };
                _configForm = new ConfigRecordEditor { Parent = this, Location = new Point(8, 32), Size = new Size(Size.Width - 16, 220), Visible = false };
                _systemDialog = new SystemDialogEditor { Parent = this, Location = new Point(8, 32), Size = new Size(Size.Width - 16, Math.Max(220, Size.Height - 110)), Visible = false };
                _mining = new MiningEditor { Parent = this, Location = new Point(8, 32), Size = new Size(Size.Width - 16, Math.Max(220, Size.Height - 110)), Visible = false };
                _tuner = new MonsterTunerEditor { Parent = this, Location = new Point(8, 32), Size = new Size(Size.Width - 16, 220), Visible = false };
                _spawn = new SpawnTickEditor { Parent = this, Location = new Point(8, 32), Size = new Size(Size.Width - 16, Math.Max(220, Size.Height - 110)), Visible = false };
                _guild = new GuildSettingsEditor { Parent = this, Location = new Point(8, 32), Size = new Size(Size.Width - 16, Math.Max(220, Size.Height - 110)), Visible = false };
                _balance = new BalanceEditor { Parent = this, Location = new Point(8, 32), Size = new Size(Size.Width - 16, Math.Max(220, Size.Height - 110)), Visible = false };
                // The monster list sits below the editors; a click is turned into a row by
                // OpenMonsterLine.
                _monsterLabel = new ScrollText { Parent = this, Location = new Point(8, 258), Size = new Size(Size.Width - 16, Size.Height - 348), LineColour = Color.White };
                _monsterLabel.Click += (o, e) => OpenMonsterLine();

                AddButton("Load config", 8, Size.Height - 40, () => ServerAdminClient.Send(ServerAdminOp.ConfigGet), 90);
                AddButton("Save config", 110, Size.Height - 40, SaveConfig, 90);
                AddButton("Monsters", 212, Size.Height - 40, () => RequestMonsters(0), 90);
                AddButton("Mines", 306, Size.Height - 40, () => ServerAdminClient.Send(ServerAdminOp.ConfigSystem, w => w.Write(SystemMining)), 70);
                AddButton("Balance", 380, Size.Height - 40, () => ServerAdminClient.Send(ServerAdminOp.ConfigSystem, w => w.Write(SystemBalance)), 70);
                // Prev does nothing on the first page; Next checks the last known total before
                // asking for another page.
                AddButton("Prev", 456, Size.Height - 40, () => { if (_monsterPage > 0) RequestMonsters(_monsterPage - 1); }, 52);
                AddButton("Next", 512, Size.Height - 40, () => { if ((_monsterPage + 1) * 100 < _monsterTotal) RequestMonsters(_monsterPage + 1); }, 52);
                AddButton("Close", Size.Width - 70, 8, () => Visible = false, 90);
                // The system page buttons form a second row just above the main button row.
                int row = Size.Height - 64;
                AddSystem(0, "Fish", 8, row);
                AddSystem(1, "Mail", 64, row);
                AddSystem(2, "Goods", 120, row);
                AddSystem(3, "Refine", 184, row);
                AddSystem(4, "Rings", 252, row);
                AddSystem(5, "Mentor", 316, row);
                AddSystem(6, "Gems", 388, row);
                // Dragon (8) and Spawn (7) are placed in button order, not in id order.
                AddSystem(SystemDragon, "Dragon", 452, row);
                AddSystem(SystemSpawn, "Spawn", 516, row);
                AddSystem(SystemGuild, "Guild", 580, row);
            }

            /// <summary>
            /// Each call captures its own page value, so every button requests its own system page.
            /// </summary>
            private void AddSystem(int page, string label, int x, int y)
            {
                AddButton(label, x, y, () => ServerAdminClient.Send(ServerAdminOp.ConfigSystem, w => w.Write(page)), 56);
            }

            /// <summary>
            /// Resets to main config mode before asking for the config; the reply arrives in
            /// ReceiveConfig.
            /// </summary>
            public void Show()
            {
                ShowPanel();
                _systemPage = -1;
                ServerAdminClient.Send(ServerAdminOp.ConfigGet);
            }

            /// <summary>
            /// Uses the ShowSettings layout but puts _configForm in place of _settings, keeping the
            /// monster list visible under it.
            /// </summary>
            public void ReceiveConfig(byte[] payload)
            {
                _systemPage = -1;
                ServerAdminBinary.ReadPayload(payload, r =>
                {
                    var fields = ServerAdminBinary.ReadFields(r);
                    ShowSettings();
                    _settings.Visible = false;
                    _configForm.Visible = true;
                    _configForm.Load(fields);
                });
            }

            /// <summary>
            /// The reply starts with the page id, then the field triples; the id is stored before
            /// routing so that a later Save goes to the same page.
            /// </summary>
            public void ReceiveSystem(byte[] payload)
            {
                ShowPanel();
                ServerAdminBinary.ReadPayload(payload, r =>
                {
                    _systemPage = r.ReadInt32();
                    var fields = ServerAdminBinary.ReadFields(r);

                    // Pages with a dedicated editor go to ShowSpecial and hide the generic forms.
                    if (_systemPage == SystemMining || _systemPage == SystemSpawn || _systemPage == SystemBalance || _systemPage == SystemGuild)
                    {
                        ShowSpecial(_systemPage, fields);
                        return;
                    }

                    // && binds tighter than ||, so this matches pages 0 to 6 or page 8, which use
                    // the system dialog with the monster list hidden.
                    if (_systemPage >= 0 && _systemPage <= 6 || _systemPage == 8)
                    {
                        ShowSettings();
                        _settings.Visible = false;
                        _monsterLabel.Visible = false;
                        _systemDialog.Visible = true;
                        _systemDialog.Load(_systemPage, fields);
                        return;
                    }

                    // Any other id falls back to the generic form, titled by SystemTitle; an id
                    // such as 12 gets the title "System".
                    ShowSettings();
                    _settings.LoadSystem(_systemPage, fields, SystemTitle(_systemPage));
                });
            }

            /// <summary>
            /// Baseline layout: hides the dedicated editors and the tuner and shows the generic
            /// form with the monster list; callers hide _settings again when another form replaces
            /// it.
            /// </summary>
            private void ShowSettings()
            {
                _mining.Visible = false;
                _spawn.Visible = false;
                _guild.Visible = false;
                _balance.Visible = false;
                _tuner.Visible = false;
                _monsterLabel.Visible = true;
                _configForm.Visible = false;
                _systemDialog.Visible = false;
                _settings.Visible = true;
            }

            /// <summary>
            /// Shows exactly one of the four dedicated editors; any page other than mining, spawn
            /// or balance is handed to the guild editor.
            /// </summary>
            private void ShowSpecial(int page, List<(string, string, string)> fields)
            {
                _settings.Visible = false;
                _configForm.Visible = false;
                _systemDialog.Visible = false;
                _tuner.Visible = false;
                _monsterLabel.Visible = false;
                _mining.Visible = page == SystemMining;
                _spawn.Visible = page == SystemSpawn;
                _balance.Visible = page == SystemBalance;
                _guild.Visible = page == SystemGuild;
                if (page == SystemMining)
                {
                    // Mining takes only the third item of the "Mines" field; if several match, the
                    // last one wins, and if none match the editor gets an empty string.
                    string text = string.Empty;
                    for (int i = 0; i < fields.Count; i++)
                        if (fields[i].Item1 == "Mines") text = fields[i].Item3 ?? string.Empty;
                    _mining.Load(text);
                }
                else if (page == SystemSpawn) _spawn.Load(fields);
                else if (page == SystemBalance) _balance.Load(fields);
                else _guild.Load(fields);
            }

            /// <summary>
            /// Maps a page id to the title passed to the generic form; unknown ids get "System".
            /// </summary>
            private static string SystemTitle(int page)
            {
                switch (page)
                {
                    case 0: return "Fishing";
                    case 1: return "Mail";
                    case 2: return "Goods";
                    case 3: return "Refining";
                    case 4: return "Relationship";
                    case 5: return "Mentor";
                    case 6: return "Gem";
                    case SystemSpawn: return "SpawnTick";
                    case SystemDragon: return "Dragon";
                    case SystemMining: return "Mining";
                    case SystemBalance: return "Balance";
                    case SystemGuild: return "Guild";
                    default: return "System";
                }
            }

            /// <summary>
            /// Collects fields from the first visible editor in this order; a failed TryCollect or
            /// a visible tuner ends the method without sending anything.
            /// </summary>
            private void SaveConfig()
            {
                List<(string, string, string)> fields;

                if (_mining.Visible)
                {
                    string ore;
                    string geo;

                    // Only the ore text is put in the single "Mines" field that is sent.
                    if (!_mining.TryCollect(out ore, out geo)) return;
                    fields = new List<(string, string, string)>
                    {
                        ("Mines", "string", ore),
                    };
                }
                else if (_spawn.Visible)
                {
                    if (!_spawn.TryCollect(out fields)) return;
                }
                else if (_guild.Visible)
                {
                    if (!_guild.TryCollect(out fields)) return;
                }
                else if (_balance.Visible)
                    fields = _balance.Collect();
                else if (_tuner.Visible)
                    return;
                else if (_systemDialog.Visible)
                    fields = _systemDialog.Collect();
                else if (_configForm.Visible)
                    fields = _configForm.Collect();
                else
                    fields = _settings.Collect();

                // The operation follows _systemPage: a system page id is written before the
                // fields, and -1 saves the main config.
                if (_systemPage >= 0)
                    ServerAdminClient.Send(ServerAdminOp.ConfigSystemSave, w =>
                    {
                        w.Write(_systemPage);
                        ServerAdminBinary.WriteFields(w, fields);
                    });
                else
                    ServerAdminClient.Send(ServerAdminOp.ConfigSave, w => ServerAdminBinary.WriteFields(w, fields));
            }

            /// <summary>
            /// Negative pages are clamped to 0; _monsterPage is set at once and then overwritten by
            /// the page the reply reports.
            /// </summary>
            private void RequestMonsters(int page)
            {
                if (page < 0) page = 0;
                _monsterPage = page;
                ServerAdminClient.Send(ServerAdminOp.ConfigMonsters, w => w.Write(_monsterPage));
            }

            /// <summary>
            /// HitLine counts the header as row 0, so one is subtracted: a click on the third text
            /// row gives HitLine 2 and opens _monsterStats[1]. Clicks on the header or past the
            /// last row do nothing.
            /// </summary>
            private void OpenMonsterLine()
            {
                int line = _monsterLabel.HitLine(CMain.MPoint) - 1;
                if (line < 0 || line >= _monsterStats.Count) return;

                _settings.Visible = false;
                _configForm.Visible = false;
                _systemDialog.Visible = false;
                _mining.Visible = false;
                _spawn.Visible = false;
                _guild.Visible = false;
                _balance.Visible = false;
                _monsterLabel.Visible = true;
                // The tuner replaces the editor area while the list stays visible, so other rows
                // can still be picked.
                _tuner.Visible = true;
                _tuner.Load(_monsterStats[line]);
            }

            /// <summary>
            /// Each record is read in a fixed order: index, name, HP (UInt32), DC min and max
            /// (UInt16), EXP (UInt32), then the remaining stats. Every stat is stored as
            /// invariant-culture text for the tuner.
            /// </summary>
            public void ReceiveMonsterList(byte[] payload)
            {
                var lines = new List<string>();
                _monsterIndexes.Clear();
                _monsterStats.Clear();
                ServerAdminBinary.ReadPayload(payload, r =>
                {
                    _monsterTotal = r.ReadInt32();
                    _monsterPage = r.ReadInt32();
                    int count = r.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        int index = r.ReadInt32();
                        string name = ServerAdminBinary.ReadString(r);
                        uint hp = r.ReadUInt32();
                        ushort dmin = r.ReadUInt16();
                        ushort dmax = r.ReadUInt16();
                        uint exp = r.ReadUInt32();
                        // Object initializer members are evaluated in written order, so the reads
                        // from r here must keep this order to match the wire format.
                        var stats = new MonsterTunerEditor.Stats
                        {
                            Index = index,
                            Name = name,
                            Hp = hp.ToString(System.Globalization.CultureInfo.InvariantCulture),
                            MinDc = dmin.ToString(System.Globalization.CultureInfo.InvariantCulture),
                            MaxDc = dmax.ToString(System.Globalization.CultureInfo.InvariantCulture),
                            Effect = r.ReadByte().ToString(System.Globalization.CultureInfo.InvariantCulture),
                            Level = r.ReadUInt16().ToString(System.Globalization.CultureInfo.InvariantCulture),
                            ViewRange = r.ReadByte().ToString(System.Globalization.CultureInfo.InvariantCulture),
                            CoolEye = r.ReadByte().ToString(System.Globalization.CultureInfo.InvariantCulture),
                            MinAc = r.ReadUInt16().ToString(System.Globalization.CultureInfo.InvariantCulture),
                            MaxAc = r.ReadUInt16().ToString(System.Globalization.CultureInfo.InvariantCulture),
                            MinMac = r.ReadUInt16().ToString(System.Globalization.CultureInfo.InvariantCulture),
                            MaxMac = r.ReadUInt16().ToString(System.Globalization.CultureInfo.InvariantCulture),
                            MinMc = r.ReadUInt16().ToString(System.Globalization.CultureInfo.InvariantCulture),
                            MaxMc = r.ReadUInt16().ToString(System.Globalization.CultureInfo.InvariantCulture),
                            MinSc = r.ReadUInt16().ToString(System.Globalization.CultureInfo.InvariantCulture),
                            MaxSc = r.ReadUInt16().ToString(System.Globalization.CultureInfo.InvariantCulture),
                            Accuracy = r.ReadByte().ToString(System.Globalization.CultureInfo.InvariantCulture),
                            Agility = r.ReadByte().ToString(System.Globalization.CultureInfo.InvariantCulture),
                            AttackSpeed = r.ReadUInt16().ToString(System.Globalization.CultureInfo.InvariantCulture),
                            MoveSpeed = r.ReadUInt16().ToString(System.Globalization.CultureInfo.InvariantCulture)
                        };
                        _monsterIndexes.Add(index);
                        _monsterStats.Add(stats);
                        // A row shows index, name, HP, DC range and EXP; EXP is shown here but not
                        // kept in Stats.
                        lines.Add(string.Format("{0} {1} HP:{2} DC:{3}-{4} EXP:{5}", index, name, hp, dmin, dmax, exp));
                    }
                    // The header goes in at index 0, which is why OpenMonsterLine subtracts one;
                    // the page is shown 1-based.
                    lines.Insert(0, string.Format("Monsters ({0})  page {1}. Click a row.", _monsterTotal, _monsterPage + 1));
                });
                // A system page hides the list; the monsters asked for replace that page.
                if (!_monsterLabel.Visible) { ShowSettings(); _settings.Visible = false; }
                _monsterLabel.ShowText(string.Join("\r\n", lines));
            }
        }

        /// <summary>
        /// Shows server analytics as one block of text: totals, then the source, sink, NPC, map and
        /// drop lists, then the optional agent gold list.
        /// </summary>
        private sealed class ServerWindowAnalyticsPanel : ServerWindowSubPanel
        {
            private readonly ScrollText _label;

            public ServerWindowAnalyticsPanel(ServerWindowDialog owner) : base(owner, "Analytics")
            {
                _label = new ScrollText { Parent = this, Location = new Point(8, 32), Size = new Size(Size.Width - 16, Size.Height - 88), LineColour = Color.White };
                // Two flags follow the op: the first is set for "All time", the second for
                // "Agents"; both false is the default request.
                AddButton("Refresh 24h", 8, Size.Height - 40, () => ServerAdminClient.Send(ServerAdminOp.Analytics, w => { w.Write(false); w.Write(false); }), 90);
                AddButton("All time", 110, Size.Height - 40, () => ServerAdminClient.Send(ServerAdminOp.Analytics, w => { w.Write(true); w.Write(false); }), 90);
                AddButton("Agents", 200, Size.Height - 40, () => ServerAdminClient.Send(ServerAdminOp.Analytics, w => { w.Write(false); w.Write(true); }), 90);
                AddButton("Close", Size.Width - 70, 8, () => Visible = false, 90);
            }

            public void ShowLoading()
            {
                ShowPanel();
                _label.ShowText("Loading...");
            }

            /// <summary>
            /// Fields are read in a fixed order; the agent list is read only when bytes remain
            /// after the DB folder string, and otherwise the "Agent gold" section is left out.
            /// </summary>
            public void Receive(byte[] payload)
            {
                ServerAdminBinary.ReadPayload(payload, r =>
                {
                    int online = r.ReadInt32();
                    long mint = r.ReadInt64();
                    long burn = r.ReadInt64();
                    long net = r.ReadInt64();
                    long circulating = r.ReadInt64();
                    long kills = r.ReadInt64();
                    double perHour = r.ReadDouble();
                    var src = ServerAdminBinary.ReadStrings(r);
                    var snk = ServerAdminBinary.ReadStrings(r);
                    var npc = ServerAdminBinary.ReadStrings(r);
                    var map = ServerAdminBinary.ReadStrings(r);
                    var drops = ServerAdminBinary.ReadStrings(r);
                    string db = ServerAdminBinary.ReadString(r);
                    var agents = r.BaseStream.Position < r.BaseStream.Length ? ServerAdminBinary.ReadStrings(r) : new List<string>();
                    _label.ShowText(
                        string.Format("Online:{0} mint:{1:N0} burn:{2:N0} net:{3:N0}\r\n", online, mint, burn, net) +
                        string.Format("Gold in world:{0:N0} kills:{1:N0} ({2:F1}/hr)\r\n", circulating, kills, perHour) +
                        "DB folder: " + db + "\r\n\r\nSources:\r\n" + string.Join("\r\n", src) +
                        "\r\n\r\nSinks:\r\n" + string.Join("\r\n", snk) +
                        "\r\n\r\nNPCs:\r\n" + string.Join("\r\n", npc) +
                        "\r\n\r\nMaps:\r\n" + string.Join("\r\n", map) +
                        "\r\n\r\nDrops:\r\n" + string.Join("\r\n", drops) +
                        (agents.Count == 0 ? "" : "\r\n\r\nAgent gold:\r\n" + string.Join("\r\n", agents)));
                });
                // The panel is only brought up when the Analytics tab is current, so a reply that
                // comes in while another tab is showing does not cover it.
                if (Owner._tab == Tab.Analytics)
                    ShowPanel();
            }
        }

        /// <summary>
        /// Lists bug report files on the left and shows the selected note on the right; choosing a
        /// report also asks the server for its image.
        /// </summary>
        private sealed class ServerWindowBugPanel : ServerWindowSubPanel
        {
            private readonly ScrollText _list;
            private readonly ScrollText _note;
            /// <summary>
            /// Parallel lists indexed by list row; unlike the monster list there is no header row.
            /// </summary>
            private readonly List<string> _files = new List<string>();
            private readonly List<string> _notes = new List<string>();
            /// <summary>
            /// The file on display, compared against image replies so that only the matching one is
            /// acted on.
            /// </summary>
            private string _shownFile = string.Empty;
            private string _shownNote = string.Empty;

            public ServerWindowBugPanel(ServerWindowDialog owner) : base(owner, "Bug reports")
            {
                _list = new ScrollText { Parent = this, Location = new Point(8, 32), Size = new Size(220, Size.Height - 88), LineColour = Color.White };
                _list.Click += (o, e) => OpenBugLine();
                _note = new ScrollText { Parent = this, Location = new Point(236, 32), Size = new Size(Size.Width - 244, Size.Height - 88), LineColour = Color.White };
                AddButton("Refresh", 8, Size.Height - 40, () => ServerAdminClient.Send(ServerAdminOp.BugReports), 90);
                AddButton("Close", Size.Width - 70, 8, () => Visible = false, 90);
            }

            public void Show()
            {
                ShowPanel();
                ServerAdminClient.Send(ServerAdminOp.BugReports);
            }

            /// <summary>
            /// No header offset is needed here; with no reports the "No reports." row is row 0, but
            /// _files is empty, so the click is ignored.
            /// </summary>
            private void OpenBugLine()
            {
                int line = _list.HitLine(CMain.MPoint);
                if (line < 0 || line >= _files.Count) return;
                ShowBug(line);
            }

            /// <summary>
            /// The note is shown straight away, and the image request follows; its reply is handled
            /// by ReceiveImage.
            /// </summary>
            private void ShowBug(int line)
            {
                _shownFile = _files[line];
                _shownNote = _notes[line];
                _note.Text = _shownNote;
                ServerAdminClient.Send(ServerAdminOp.BugImage, w => ServerAdminBinary.WriteString(w, _shownFile));
            }

            /// <summary>
            /// Each entry is a file name followed by its note text; after the list is rebuilt the
            /// first report is selected automatically, or the note is cleared if there are none.
            /// </summary>
            public void ReceiveList(byte[] payload)
            {
                var lines = new List<string>();
                _files.Clear();
                _notes.Clear();
                ServerAdminBinary.ReadPayload(payload, r =>
                {
                    int count = r.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        string file = ServerAdminBinary.ReadString(r);
                        string content = ServerAdminBinary.ReadString(r);
                        _files.Add(file);
                        _notes.Add(content);
                        lines.Add(file);
                    }
                });
                _list.ShowText(lines.Count == 0 ? "No reports." : string.Join("\r\n", lines));
                if (_files.Count > 0) ShowBug(0);
                else _note.Text = string.Empty;
            }

            /// <summary>
            /// The name and length are read first so a reply for a report that is no longer
            /// selected can be dropped; the name is compared case-insensitively.
            /// </summary>
            public void ReceiveImage(byte[] payload)
            {
                ServerAdminBinary.ReadPayload(payload, r =>
                {
                    string file = ServerAdminBinary.ReadString(r);
                    int len = r.ReadInt32();
                    if (!string.Equals(file, _shownFile, StringComparison.OrdinalIgnoreCase)) return;
                    // A zero or negative length means the server sent no image bytes.
                    if (len <= 0)
                    {
                        _note.Text = _shownNote + "\r\nNo image for " + file;
                        return;
                    }
                    // The bytes are decoded with Image.FromStream; data it cannot read throws
                    // ArgumentException and is reported as having no image.
                    byte[] data = r.ReadBytes(len);
                    string name = Path.GetFileNameWithoutExtension(file);
                    // The file is written as PNG in the temp folder, named after the report file
                    // without its extension, so opening the same report again overwrites it.
                    string path = Path.Combine(Path.GetTempPath(), "galvomex-bug-" + name + ".png");
                    try
                    {
                        using (var stream = new MemoryStream(data))
                        using (var image = Image.FromStream(stream))
                            image.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                    }
                    catch (ArgumentException)
                    {
                        _note.Text = _shownNote + "\r\nNo image for " + file;
                        return;
                    }
                    // Opens the PNG in the default viewer for that file type: the shell's, or xdg-open's where
                    // the shell cannot open a file (Mono on Linux).
                    System.Diagnostics.Process.Start(Environment.OSVersion.Platform == PlatformID.Unix ? new System.Diagnostics.ProcessStartInfo("xdg-open", "\"" + path + "\"") : new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true });
                    // The note keeps its text and gets the path of the opened file added at the
                    // end.
                    _note.Text = _shownNote + "\r\nOpened " + path;
                });
            }
        }

        private sealed partial class ServerWindowExpPanel : ServerWindowSubPanel
        {
            /// <summary>
            /// Edits one exp table at a time as level, tab, exp lines.
            /// </summary>
            private readonly MirTextBox _box;
            private readonly MirTextBox _scale;
            private readonly MirLabel _status;
            /// <summary>
            /// Id of the list being edited, 0 to 6 in the order of the buttons; Receive replaces it
            /// with the id the server sends back.
            /// </summary>
            private int _kind;

            public ServerWindowExpPanel(ServerWindowDialog owner) : base(owner, "Exp lists")
            {
                string[] names = { "Character", "Crafting", "Mining", "Fishing", "Herbalism", "Smithing", "Orbs" };
                int x = 8;
                for (int i = 0; i < names.Length; i++)
                {
                    // The loop variable is copied so each button's lambda captures its own list
                    // id.
                    int kind = i;
                    AddButton(names[i], x, 36, () =>
                    {
                        _kind = kind;
                        ServerAdminClient.Send(ServerAdminOp.ExpList, w => w.Write(kind));
                    }, 90);
                    x += 94;
                }
                int width = Size.Width;
                int height = Size.Height;
                // Large multi-line box with both scroll bars; MaxLength caps the text at 40000
                // characters.
                _box = new MirTextBox { Parent = this, Location = new Point(8, 60), Size = new Size(width - 16, height - 150), MaxLength = 40000, CanLoseFocus = true };
                _box.MultiLine();
                _box.TextBox.ScrollBars = ScrollBars.Both;
                // Factor box for the Scale button, starting at "1".
                _scale = new MirTextBox { Parent = this, Location = new Point(8, height - 62), Size = new Size(70, 18), MaxLength = 12, Text = "1", CanLoseFocus = true };
                AddButton("Scale", 84, height - 62, ScaleAll, 90);
                AddButton("Save", 180, height - 62, Save, 90);
                AddButton("Close", width - 98, height - 62, () => Visible = false, 90);
                _status = new MirLabel { Parent = this, Location = new Point(8, height - 36), Size = new Size(width - 16, 28), ForeColour = Color.White, Text = "Pick a list. Level, then the exp required." };
            }

            /// <summary>
            /// The reply holds the list id, a count, then one Int64 per level; levels are not sent
            /// and come from the row position, so a second value of 150 becomes "2\t150".
            /// </summary>
            public void Receive(byte[] payload)
            {
                var lines = new List<string>();
                ServerAdminBinary.ReadPayload(payload, r =>
                {
                    _kind = r.ReadInt32();
                    int count = r.ReadInt32();
                    for (int i = 0; i < count; i++)
                        lines.Add((i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" + r.ReadInt64().ToString(System.Globalization.CultureInfo.InvariantCulture));
                });
                _box.Text = string.Join("\r\n", lines);
                _status.Text = lines.Count + " levels. The level column is the row. Save updates online players.";
                Show();
            }
        }
    }
}
