/*
 * Three editors for a server admin window. The experience panel reads one whole number per level
 * from a text box, can scale every value and renumber the lines, and sends the values in order to
 * the server with its `_kind`. The map record editor takes key/type/value triples and splits them
 * into plain fields, four comma-and-semicolon zone lists and a weather schedule. Each open page
 * builds controls that write straight back into those stores, and `Collect` turns the stores back
 * into triples. The visual map editor's constructor builds its tabs, tool buttons, status line,
 * list and click surface, and redraws them on resize once a map is loaded.
 */
using Client.Admin;
using Client.MirControls;
using Client.MirGraphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Client.MirScenes.Dialogs
{
    public sealed partial class ServerWindowDialog : MirControl
    {
        private sealed partial class ServerWindowExpPanel : ServerWindowSubPanel
        {
            // One value per line; tabbed files use the number after the tab.
            private static bool TryExpValue(string raw, out long value)
            {
                // A null line is read as empty, so it fails the parse below instead of throwing.
                string source = (raw ?? string.Empty).Trim();
                int tab = source.IndexOf('\t');
                // Only the text after the first tab counts, so "12\t3500" reads as 3500. This lets
                // the "level\tvalue" lines that ScaleAll writes be read again.
                if (tab >= 0) source = source.Substring(tab + 1).Trim();
                // Invariant culture with NumberStyles.Integer accepts surrounding spaces and a
                // leading sign. It fails on empty text, decimals, group separators and values
                // outside the long range.
                return long.TryParse(source, NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out value);
            }

            // Multiply every level's value and write it beside its level number.
            private void ScaleAll()
            {
                // The factor is read with a dot as the decimal point whatever the machine culture,
                // so "1.5" works and "1,5" is rejected.
                decimal factor;
                if (!decimal.TryParse(_scale.Text, NumberStyles.Float,
                        CultureInfo.InvariantCulture, out factor) ||
                    factor <= 0)
                {
                    _status.Text = "Scale has to be a number above 0.";
                    return;
                }
                // Output is gathered first and written only at the end, so any bad line leaves the
                // box exactly as it was.
                var rows = new List<string>();
                int level = 0;
                // Splitting on both CR and LF and dropping empty entries means CRLF endings and
                // blank lines do not create extra levels.
                foreach (string line in (_box.Text ?? string.Empty).Split(
                    new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    long value;
                    if (!TryExpValue(line, out value))
                    {
                        _status.Text = "A line is not a whole number.";
                        return;
                    }
                    // The product is kept in decimal so a fractional factor is not rounded before
                    // clamping. For example, 1000 × 1.25 gives 1250.
                    decimal scaled = value * factor;
                    // Results are clamped to the range 1 to long.MaxValue, so 100 × 0.004 = 0.4
                    // becomes 1 and zero or negative inputs also become 1.
                    if (scaled < 1) scaled = 1;
                    if (scaled > long.MaxValue) scaled = long.MaxValue;
                    // Levels are renumbered from 1 by line position. Any level number that came
                    // before a tab in the input is discarded.
                    level++;
                    // Midpoint values round up, so 2.5 becomes 3 and the first line reads "1\t3".
                    rows.Add(level.ToString(CultureInfo.InvariantCulture) +
                        "\t" + ((long)Math.Round(scaled, MidpointRounding.AwayFromZero))
                        .ToString(CultureInfo.InvariantCulture));
                }
                _box.Text = string.Join("\r\n", rows);
                _status.Text = "Scaled. Save to keep it.";
            }

            /// <summary>
            /// Reads the box with the same rules as ScaleAll. The first bad line stops the save
            /// before anything is sent.
            /// </summary>
            private void Save()
            {
                var values = new List<long>();
                foreach (string line in (_box.Text ?? string.Empty).Split(
                    new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    long value;
                    if (!TryExpValue(line, out value))
                    {
                        _status.Text = "A line is not a whole number.";
                        return;
                    }
                    values.Add(value);
                }
                // The payload is `_kind`, then the count, then each value in line order. Level
                // numbers are not sent; a value's position gives its level.
                ServerAdminClient.Send(ServerAdminOp.SaveEntityFile, writer =>
                {
                    writer.Write(_kind);
                    writer.Write(values.Count);
                    for (int i = 0; i < values.Count; i++) writer.Write(values[i]);
                });
            }
        }

        // One map record split over tabs: plain fields, switches, a list page
        // per zone kind, and the weather schedule.
        private sealed class MapRecordEditor : MirControl
        {
            // The six tabs a map opens onto. Info shows the one-value fields
            // and the schedule; Flags is the nineteen switches.
            private enum Page { Info, Flags, Safe, Respawn, Move, Mine }

            /// <summary>
            /// Plain field values keyed by exact, case-sensitive field name. Edits from TextRow and
            /// Check write here.
            /// </summary>
            private readonly Dictionary<string, string> _values =
                new Dictionary<string, string>(StringComparer.Ordinal);
            /// <summary>
            /// The type string each plain key arrived with, so Collect can send it back unchanged.
            /// </summary>
            private readonly Dictionary<string, string> _types =
                new Dictionary<string, string>(StringComparer.Ordinal);
            /// <summary>
            /// Zone rows keep a fixed cell count set by Fill or the Add button: 4 here and for
            /// mines, 11 for respawns and 10 for movements.
            /// </summary>
            private readonly List<string[]> _safe = new List<string[]>();
            private readonly List<string[]> _respawn = new List<string[]>();
            private readonly List<string[]> _move = new List<string[]>();
            private readonly List<string[]> _mine = new List<string[]>();
            // Weather entries as kind/minutes pairs.
            private readonly List<string[]> _weather = new List<string[]>();
            /// <summary>
            /// Every control built for the open page. Show disposes all of them; the tab labels are
            /// kept outside this list and survive page changes.
            /// </summary>
            private readonly List<MirControl> _pageControls = new List<MirControl>();
            // The Schedule detail fields only, so they can be cleared without
            // rebuilding the whole page.
            private readonly List<MirControl> _scheduleDetail = new List<MirControl>();
            /// <summary>
            /// Set only while the Info page is open, and null otherwise, so RepaintSchedule can
            /// tell whether there is a grid to update.
            /// </summary>
            private ScrollText _scheduleList;
            private int _scheduleX;
            private int _scheduleW;
            private int _scheduleFieldY;
            private readonly MirLabel[] _tabs = new MirLabel[6];
            private Page _page;
            /// <summary>
            /// Index of the selected row in whichever list or schedule the open page shows, or -1
            /// for none. It is shared by all pages, so Show resets it.
            /// </summary>
            private int _selected = -1;
            /// <summary>
            /// Clipboard rows for the Respawn and Move pages. Neither Show nor Load clears them, so
            /// a row can be pasted into another page visit or another map.
            /// </summary>
            private string[] _copiedRespawn;
            private string[] _copiedMove;

            public MapRecordEditor()
            {
                // Six tabs, 78 pixels apart, in the same order as the Page enum, so index i opens
                // page i.
                string[] names = { "Info", "Flags", "Safe", "Respawns", "Moves", "Mines" };
                for (int i = 0; i < names.Length; i++)
                {
                    // A per-iteration copy, so each click handler opens its own page rather than
                    // the loop's final value.
                    int page = i;
                    _tabs[i] = new MirLabel
                    {
                        Parent = this,
                        Location = new Point(4 + i * 78, 0),
                        Size = new Size(74, 18),
                        ForeColour = Color.Gold,
                        BackColour = Color.FromArgb(255, 55, 50, 40),
                        Border = true,
                        BorderColour = Color.FromArgb(255, 120, 100, 60),
                        Text = names[i],
                        DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    };
                    _tabs[i].Click += delegate { Show((Page)page); };
                }
            }

            /// <summary>
            /// Item1 is the key, Item2 the type and Item3 the value.
            /// </summary>
            public void Load(IEnumerable<ValueTuple<string, string, string>> fields)
            {
                // Every store is emptied first, so a key or zone from the previous map cannot
                // carry over into this one.
                _values.Clear();
                _types.Clear();
                _safe.Clear();
                _respawn.Clear();
                _move.Clear();
                _mine.Clear();
                _weather.Clear();
                foreach (var field in fields)
                {
                    // Zone and schedule keys are matched case-sensitively and parsed into rows of
                    // the width that page expects. Any other key becomes a plain field.
                    if (field.Item1 == "SafeZones") Fill(_safe, field.Item3, 4);
                    else if (field.Item1 == "Respawns") Fill(_respawn, field.Item3, 11);
                    else if (field.Item1 == "Movements") Fill(_move, field.Item3, 10);
                    else if (field.Item1 == "MineZones") Fill(_mine, field.Item3, 4);
                    else if (field.Item1 == "WeatherSchedule") FillWeather(field.Item3);
                    else
                    {
                        // A null value or type is stored as empty text, so later lookups and
                        // Collect never see null.
                        _values[field.Item1] = field.Item3 ?? string.Empty;
                        _types[field.Item1] = field.Item2 ?? string.Empty;
                    }
                }
                // The selection is cleared before the rebuild. Show(Page.Info) redraws from the
                // freshly loaded stores.
                _selected = -1;
                Show(Page.Info);
            }

            public List<ValueTuple<string, string, string>> Collect()
            {
                PullOpenPage();
                var fields = new List<ValueTuple<string, string, string>>();
                // Every plain key goes out with its loaded type ("string" for one the record did
                // not have). The lists and the schedule always go out, as "" when empty.
                foreach (var pair in _values) fields.Add(ValueTuple.Create(pair.Key,
                    _types.TryGetValue(pair.Key, out string type) ? type : "string", pair.Value ?? string.Empty));
                // The five list keys are always appended after the plain keys, in this order and
                // always with type "string", whatever type they arrived with.
                fields.Add(ValueTuple.Create("WeatherSchedule", "string", FormatWeather()));
                fields.Add(ValueTuple.Create("SafeZones", "string", Join(_safe)));
                fields.Add(ValueTuple.Create("Respawns", "string", Join(_respawn)));
                fields.Add(ValueTuple.Create("Movements", "string", Join(_move)));
                fields.Add(ValueTuple.Create("MineZones", "string", Join(_mine)));
                return fields;
            }

            private void Show(Page page)
            {
                PullOpenPage();
                _page = page;
                // Show always clears the selection. Callers that need a row selected after a
                // rebuild set it again once Show returns.
                _selected = -1;
                // The schedule grid is about to be disposed, so the reference is dropped.
                // RepaintSchedule then does nothing until the Info page builds a new grid.
                _scheduleList = null;
                // Detail controls also sit in _pageControls and are disposed with the rest below;
                // this line only drops the second list's references.
                _scheduleDetail.Clear();
                for (int i = 0; i < _pageControls.Count; i++) _pageControls[i].Dispose();
                _pageControls.Clear();
                // Only the active tab gets the brighter background.
                for (int i = 0; i < _tabs.Length; i++)
                    _tabs[i].BackColour = i == (int)page ? Color.FromArgb(255, 90, 70, 30) : Color.FromArgb(255, 55, 50, 40);

                switch (page)
                {
                    case Page.Info:
                        // Rows 0 to 9 sit at y = 24 + row × 22. Row 9 ends at 240, just above the
                        // Schedule block that ScheduleColumn starts at 244.
                        TextRow("File Name", "FileName", 0);
                        TextRow("Map Name", "Title", 1);
                        TextRow("Mini Map", "MiniMap", 2);
                        TextRow("Big Map", "BigMap", 3);
                        TextRow("Music", "Music", 4);
                        TextRow("Lights", "Light", 5);
                        TextRow("Mine Type", "MineIndex", 6);
                        TextRow("GT Index", "GTIndex", 7);
                        TextRow("Dark Light", "MapDarkLight", 8);
                        TextRow("Weather", "WeatherParticles", 9);
                        ScheduleColumn();
                        break;
                    case Page.Flags:
                        string[] flags = { "NoTeleport", "NoReconnect", "NoRandom", "NoEscape",
                            "NoRecall", "NoDrug", "NoPosition", "NoThrowItem", "NoDropPlayer",
                            "NoDropMonster", "NoNames", "NoMount", "NeedBridle", "Fight",
                            "NoFight", "Fire", "Lightning", "NoTownTeleport", "NoReincarnation" };
                        // Nineteen switches in two columns: even indexes on the left, odd on the
                        // right, row i / 2. Flag 18 lands on the left in row 9, at y = 204.
                        for (int i = 0; i < flags.Length; i++) Check(flags[i], i % 2, i / 2);
                        // TextRow rows 10 to 12 start at y = 244, below the last switch row, which
                        // ends at 222.
                        TextRow("Reconnect Map", "NoReconnectMap", 10);
                        TextRow("Fire Damage", "FireDamage", 11);
                        TextRow("Lightning Dmg", "LightningDamage", 12);
                        break;
                    case Page.Safe:
                        // The summary reads cells by index directly. That works because every row
                        // here has the full width of four cells.
                        ListPage(_safe, row => row[0] + "," + row[1] + "  size " + row[2] +
                            (row[3] == "1" ? "  start" : ""), "X", "Y", "Size", "Start (1/0)");
                        break;
                    case Page.Respawn:
                        // Eleven labels match the eleven respawn cells. The summary shows only the
                        // monster, position and count.
                        ListPage(_respawn, row => "mob " + row[0] + "  " + row[1] + "," + row[2] +
                            "  x" + row[3], "Monster", "X", "Y", "Count", "Spread", "Delay",
                            "Random", "Dir", "Save (1/0)", "Ticks", "Route");
                        break;
                    case Page.Move:
                        // Ten labels match the ten movement cells. The summary reads "fromX,fromY
                        // -> map N toX,toY".
                        ListPage(_move, row => row[1] + "," + row[2] + " -> map " + row[0] + " " +
                            row[3] + "," + row[4], "To Map", "From X", "From Y", "To X", "To Y",
                            "Hole (1/0)", "Move (1/0)", "Conquest", "Show (1/0)", "Icon");
                        break;
                    case Page.Mine:
                        ListPage(_mine, row => row[0] + "," + row[1] + "  size " + row[2] +
                            "  mine " + row[3], "X", "Y", "Size", "Mine Type");
                        break;
                }
            }

            private void TextRow(string label, string key, int row)
            {
                // Rows are 22 pixels apart starting at y = 24, just under the tab strip.
                int y = 24 + row * 22;
                Add(new MirLabel
                {
                    Parent = this,
                    Location = new Point(4, y),
                    Size = new Size(110, 18),
                    ForeColour = Color.White,
                    Text = label,
                });
                // The box fills the width after the label, but is never narrower than 80 pixels.
                MirTextBox box = new MirTextBox
                {
                    Parent = this,
                    Location = new Point(118, y),
                    Size = new Size(Math.Max(80, Size.Width - 130), 18),
                    MaxLength = 240,
                    ForeColour = Color.White,
                    CanLoseFocus = true,
                    Text = Get(key),
                };
                string captured = key;
                // The handler is attached after the initial Text is set, so opening a page does
                // not add a key. A key the record lacked is only created once the user types, and
                // Collect then sends it as "string".
                box.TextBox.TextChanged += delegate { _values[captured] = box.Text ?? string.Empty; };
                Add(box);
            }

            private void Check(string key, int col, int row)
            {
                // A switch counts as on only for "true" in any case or "1". Anything else,
                // including a missing key, shows as off.
                bool on = Get(key).Equals("true", StringComparison.OrdinalIgnoreCase) || Get(key) == "1";
                MirLabel label = new MirLabel
                {
                    Parent = this,
                    Location = new Point(4 + col * 220, 24 + row * 20),
                    Size = new Size(210, 18),
                    ForeColour = Color.White,
                    Text = (on ? "[x] " : "[ ] ") + key,
                };
                label.Click += delegate
                {
                    // The current stored value is read again on every click instead of reusing
                    // `on`, so repeated clicks keep toggling. A stored "1" becomes "false" on the
                    // first click, and the key is created if it was missing.
                    bool value = !(Get(key).Equals("true", StringComparison.OrdinalIgnoreCase) || Get(key) == "1");
                    _values[key] = value ? "true" : "false";
                    label.Text = (value ? "[x] " : "[ ] ") + key;
                };
                Add(label);
            }

            private void ScheduleColumn()
            {
                // Starts at 244, directly below the ten Info text rows at 24 + 10 × 22.
                const int top = 244;
                _scheduleX = 230;
                // Detail fields go right of the 210-pixel grid and use the rest of the width minus
                // 8, with a minimum of 80. A 560-pixel-wide editor gives 322.
                _scheduleW = Math.Max(80, Size.Width - _scheduleX - 8);
                _scheduleFieldY = top;
                Add(new MirLabel
                {
                    Parent = this,
                    Location = new Point(4, top),
                    Size = new Size(210, 18),
                    ForeColour = Color.White,
                    Text = "Schedule",
                });
                // The grid stretches down to the buttons.
                const int addGap = 4;
                int gridY = top + 20;
                // Buttons sit 22 pixels above the bottom and the grid fills the space above them.
                // At a height of 400, buttonsY is 378 and the grid is 378 - 4 - 264 = 110 pixels
                // tall; 36 is the floor.
                int buttonsY = Size.Height - 22;
                int gridHeight = buttonsY - addGap - gridY;
                if (gridHeight < 36) gridHeight = 36;
                ScrollText grid = new ScrollText
                {
                    Parent = this,
                    Location = new Point(4, gridY),
                    Size = new Size(210, gridHeight),
                    LineColour = Color.White,
                };
                _scheduleList = grid;
                grid.Click += delegate
                {
                    // HitLine maps the mouse to a line index. Clicking the "(none)" line of an
                    // empty schedule gives an index that is not below `_weather.Count`, so it is
                    // ignored.
                    int row = grid.HitLine(CMain.MPoint);
                    if (row < 0 || row >= _weather.Count) return;
                    _selected = row;
                    ShowWeatherDetail();
                };
                Add(grid);
                RepaintSchedule();
                Add(Button("Add", 4, buttonsY, delegate
                {
                    // A new entry starts as "None" for 60 minutes and becomes the selected one.
                    _weather.Add(new[] { "None", "60" });
                    _selected = _weather.Count - 1;
                    Show(_page);                   // Show() resets _selected, so put it back
                    _selected = _weather.Count - 1;
                    ShowWeatherDetail();
                }));
                Add(Button("Remove", 70, buttonsY, delegate
                {
                    // Remove needs a valid selection. It then rebuilds the whole page, which also
                    // clears the detail fields.
                    if (_selected < 0 || _selected >= _weather.Count) return;
                    _weather.RemoveAt(_selected);
                    _selected = -1;
                    Show(_page);
                }));
            }

            // One weather line's fields to the right of the grid. Called on
            // click and after an add.
            private void ShowWeatherDetail()
            {
                // Old detail controls are removed before new ones are built. The repaint moves the
                // ">" marker to the new selection.
                ClearScheduleDetail();
                RepaintSchedule();
                if (_selected < 0 || _selected >= _weather.Count) return;
                string[] row = _weather[_selected];
                string[] labels = { "Weather", "Minutes" };
                const int labelWidth = 72;
                // The field fills the schedule column after its 72-pixel label, with at least 40
                // pixels.
                int fieldWidth = Math.Max(40, _scheduleW - labelWidth);
                for (int i = 0; i < labels.Length; i++)
                {
                    int y = _scheduleFieldY + i * 22;
                    int index = i;
                    MirLabel label = new MirLabel
                    {
                        Parent = this,
                        Location = new Point(_scheduleX, y),
                        Size = new Size(labelWidth, 18),
                        ForeColour = Color.White,
                        Text = labels[i],
                    };
                    TrackDetail(label);
                    MirTextBox box = new MirTextBox
                    {
                        Parent = this,
                        Location = new Point(_scheduleX + labelWidth, y),
                        Size = new Size(fieldWidth, 18),
                        MaxLength = index == 0 ? 200 : 6,
                        ForeColour = Color.White,
                        CanLoseFocus = true,
                        Text = index < row.Length ? row[index] : string.Empty,
                    };
                    box.TextBox.TextChanged += delegate
                    {
                        // The selection and cell are checked again on every keystroke, because the
                        // row this box was built for may be gone.
                        if (_selected < 0 || _selected >= _weather.Count) return;
                        if (index < 0 || index >= _weather[_selected].Length) return;
                        // Typing writes into the row itself and refreshes the grid at once, so the
                        // summary follows each keystroke.
                        _weather[_selected][index] = box.Text ?? string.Empty;
                        RepaintSchedule();
                    };
                    TrackDetail(box);
                }
            }

            // Just the Schedule detail's labels and fields.
            private void ClearScheduleDetail()
            {
                for (int i = 0; i < _scheduleDetail.Count; i++)
                {
                    MirControl control = _scheduleDetail[i];
                    // The control also leaves _pageControls, so a later Show does not dispose it a
                    // second time.
                    _pageControls.Remove(control);
                    if (!control.IsDisposed) control.Dispose();
                }
                _scheduleDetail.Clear();
            }

            private void TrackDetail(MirControl control)
            {
                // Registered in both lists: page changes dispose it through _pageControls, and
                // ClearScheduleDetail finds it through _scheduleDetail.
                _pageControls.Add(control);
                _scheduleDetail.Add(control);
            }

            private void RepaintSchedule()
            {
                // Does nothing unless the Info page's grid is open and alive.
                if (_scheduleList == null || _scheduleList.IsDisposed) return;
                List<string> summary = new List<string>();
                for (int i = 0; i < _weather.Count; i++)
                {
                    string[] row = _weather[i];
                    // An empty kind shows as "None" and empty minutes as "1" for display only; the
                    // row itself is unchanged. A selected {"Rain","30"} shows as "> Rain | 30m".
                    string kind = row.Length > 0 && !string.IsNullOrEmpty(row[0]) ? row[0] : "None";
                    string minutes = row.Length > 1 && !string.IsNullOrEmpty(row[1]) ? row[1] : "1";
                    string line = kind + " | " + minutes + "m";
                    if (i == _selected) line = "> " + line;
                    summary.Add(line);
                }
                _scheduleList.ShowText(_weather.Count == 0 ? "(none)" : string.Join("\r\n", summary), false);
            }

            // A summary list on the left, one field per column of the selected
            // row on the right.
            private void ListPage(List<string[]> rows, Func<string[], string> summary, params string[] labels)
            {
                // Respawn and Move are the tall pages. They keep a second button row for Copy and
                // Paste, so the list is shorter.
                bool tall = _page == Page.Respawn || _page == Page.Move;
                int y = _page == Page.Respawn || _page == Page.Move ? 74 : 52;
                // At a height of 400, a tall page's list runs from 24 to 350 with buttons at 356.
                // Other pages' lists run to 372 with buttons at 378. Both leave a 6-pixel gap.
                int buttonsY = tall ? Size.Height - 44 : Size.Height - 22;
                ScrollText list = new ScrollText
                {
                    Parent = this,
                    Location = new Point(4, 24),
                    Size = new Size(180, Math.Max(40, Size.Height - y)),
                    LineColour = Color.White,
                };
                List<string> lines = new List<string>();
                for (int i = 0; i < rows.Count; i++) lines.Add(summary(rows[i]));
                list.ShowText(lines.Count == 0 ? "(none)" : string.Join("\r\n", lines), false);
                list.Click += delegate
                {
                    // Only a line that maps to a real row selects it. Clicking the "(none)"
                    // placeholder does nothing.
                    int row = list.HitLine(CMain.MPoint);
                    if (row < 0 || row >= rows.Count) return;
                    _selected = row;
                    ShowDetail(rows, labels);
                };
                Add(list);
                // Only the respawn label set ends with "Route", so this marks the page whose last
                // cell defaults to empty text instead of "0".
                bool route = labels.Length != 0 && labels[labels.Length - 1] == "Route";
                MirLabel add = Button("Add", 4, buttonsY, delegate
                {
                    PullOpenPage();
                    string[] row = new string[labels.Length];
                    // A new row has one "0" per label, so it always has the full width the summary
                    // and detail expect.
                    for (int i = 0; i < row.Length; i++) row[i] = "0";
                    if (route) row[row.Length - 1] = string.Empty;
                    rows.Add(row);
                    _selected = rows.Count - 1;
                    // The rebuild clears the selection, so it is set again afterwards to open the
                    // new row's fields.
                    Show(_page);
                    _selected = rows.Count - 1;
                    ShowDetail(rows, labels);
                });
                Add(add);
                MirLabel remove = Button("Remove", 70, buttonsY, delegate
                {
                    if (_selected < 0 || _selected >= rows.Count) return;
                    rows.RemoveAt(_selected);
                    _selected = -1;
                    Show(_page);
                });
                Add(remove);
                if (tall)
                {
                    Add(Button("Copy", 4, Size.Height - 22, delegate
                    {
                        if (_selected < 0 || _selected >= rows.Count) return;
                        // The copy is a fresh array, so later edits to the source row do not
                        // change the clipboard.
                        string[] copy = CloneCells(rows[_selected], labels.Length, route);
                        // Each tall page keeps its own clipboard, so a respawn row cannot be
                        // pasted into movements.
                        if (_page == Page.Respawn) _copiedRespawn = copy;
                        else if (_page == Page.Move) _copiedMove = copy;
                    }));
                    Add(Button("Paste", 70, Size.Height - 22, delegate
                    {
                        string[] copy = _page == Page.Respawn ? _copiedRespawn
                            : _page == Page.Move ? _copiedMove
                            : null;
                        if (copy == null) return;
                        // Each paste is cloned again, so pasted rows share no array with the
                        // clipboard or with each other.
                        rows.Add(CloneCells(copy, labels.Length, route));
                        _selected = rows.Count - 1;
                        Show(_page);               // resets the selection
                        _selected = rows.Count - 1;
                        ShowDetail(rows, labels);
                    }));
                }
                if (_selected >= 0 && _selected < rows.Count) ShowDetail(rows, labels);
            }

            private void ShowDetail(List<string[]> rows, string[] labels)
            {
                // Detail controls are the only page controls at x of 190 or more; the list and
                // buttons sit at x 4 and 70. The loop runs backwards so RemoveAt does not skip
                // entries.
                for (int i = _pageControls.Count - 1; i >= 0; i--)
                {
                    if (_pageControls[i].Location.X >= 190)
                    {
                        _pageControls[i].Dispose();
                        _pageControls.RemoveAt(i);
                    }
                }
                if (_selected < 0 || _selected >= rows.Count) return;
                string[] row = rows[_selected];
                for (int i = 0; i < labels.Length; i++)
                {
                    // One label and box per cell, 22 pixels apart. The eleventh respawn field ends
                    // up at y = 244.
                    int y = 24 + i * 22;
                    Add(new MirLabel
                    {
                        Parent = this,
                        Location = new Point(192, y),
                        Size = new Size(90, 18),
                        ForeColour = Color.White,
                        Text = labels[i],
                    });
                    int index = i;
                    MirTextBox box = new MirTextBox
                    {
                        Parent = this,
                        Location = new Point(286, y),
                        Size = new Size(Math.Max(60, Size.Width - 296), 18),
                        MaxLength = 80,
                        ForeColour = Color.White,
                        CanLoseFocus = true,
                        Text = index < row.Length ? row[index] : string.Empty,
                    };
                    box.TextBox.TextChanged += delegate
                    {
                        if (_selected < 0 || _selected >= rows.Count) return;
                        // Edits go straight into the shared row array, which Collect later joins,
                        // so nothing needs saving on page change.
                        rows[_selected][index] = box.Text ?? string.Empty;
                    };
                    Add(box);
                }
            }

            private MirLabel Button(string text, int x, int y, Action click)
            {
                // A bordered, centred label that acts as a button. It is not tracked on its own;
                // callers pass it to Add.
                MirLabel button = new MirLabel
                {
                    Parent = this,
                    Location = new Point(x, y),
                    Size = new Size(60, 18),
                    ForeColour = Color.Gold,
                    BackColour = Color.FromArgb(255, 55, 50, 40),
                    Border = true,
                    BorderColour = Color.FromArgb(255, 120, 100, 60),
                    Text = text,
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                };
                button.Click += delegate { click(); };
                return button;
            }

            private void Add(MirControl control)
            {
                // The control is already shown through its Parent. This only records it so Show
                // disposes it on the next page change.
                _pageControls.Add(control);
            }

            private string Get(string key)
            {
                string value;
                // A missing key reads as empty text, so new fields show blank and switches show
                // off.
                return _values.TryGetValue(key, out value) ? value : string.Empty;
            }

            private void PullOpenPage()
            {
                // Every setting control writes straight into its own row or key.
                // Navigating away has nothing left to save.
            }

            private static string[] CloneCells(string[] source, int width, bool route)
            {
                // The result always has exactly `width` cells. A missing or null cell becomes "0",
                // except the last cell of a route row, which becomes empty. A 10-cell source
                // cloned to width 11 with route gets "" as its eleventh cell.
                string[] result = new string[width];
                for (int i = 0; i < width; i++)
                {
                    result[i] = source != null && i < source.Length && source[i] != null
                        ? source[i]
                        : (route && i == width - 1 ? string.Empty : "0");
                }
                return result;
            }

            private static void Fill(List<string[]> rows, string value, int width)
            {
                // Null, empty or blank text leaves the list empty.
                if (string.IsNullOrWhiteSpace(value)) return;
                // Entries are separated by ';' and cells by ','. Cells are not trimmed.
                foreach (string part in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = part.Split(',');
                    string[] row = new string[width];
                    // Short entries are padded with "0". Only the last cell of an 11-wide respawn
                    // row is padded with empty text, because it is the route.
                    for (int i = 0; i < width; i++) row[i] = i < parts.Length ? parts[i] : (i == width - 1 && width == 11 ? string.Empty : "0");
                    // Any cells past the tenth are joined back with commas into the route.
                    // "5,10,20,3,0,0,0,0,0,0,a,b" keeps "a,b" as the route, and Join writes it out
                    // the same way. For other widths, extra cells are dropped.
                    if (width == 11 && parts.Length > 10) row[10] = string.Join(",", parts, 10, parts.Length - 10);
                    rows.Add(row);
                }
            }

            // One ';' separated entry per run: kind|minutes. A missing or bad
            // minute count reads as 1.
            private void FillWeather(string value)
            {
                if (string.IsNullOrWhiteSpace(value)) return;
                foreach (string part in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string entry = part.Trim();
                    if (entry.Length == 0) continue;
                    // The last '|' splits kind from minutes, so "Rain|30" gives Rain and 30.
                    // Without a '|' past the first character, the whole entry is the kind and
                    // minutes read as 1.
                    int bar = entry.LastIndexOf('|');
                    string kind;
                    string minutes;
                    if (bar <= 0)
                    {
                        kind = entry;
                        minutes = "1";
                    }
                    else
                    {
                        kind = entry.Substring(0, bar).Trim();
                        minutes = entry.Substring(bar + 1).Trim();
                    }
                    if (kind.Length == 0) kind = "None";
                    int count;
                    // Minutes are stored already normalized, so "Fog|x" and "Fog|0" both load as
                    // Fog for 1 minute.
                    if (!int.TryParse(minutes, NumberStyles.Integer, CultureInfo.InvariantCulture, out count) || count < 1) count = 1;
                    _weather.Add(new[] { kind, count.ToString(CultureInfo.InvariantCulture) });
                }
            }

            private string FormatWeather()
            {
                List<string> parts = new List<string>();
                for (int i = 0; i < _weather.Count; i++)
                {
                    string[] row = _weather[i];
                    string kind = row.Length > 0 ? (row[0] ?? string.Empty).Trim() : string.Empty;
                    // '|' and ';' in a kind become spaces so they cannot split the saved text.
                    // {"Heavy;Rain","0"} is written as "Heavy Rain|1".
                    kind = kind.Replace("|", " ").Replace(";", " ").Trim();
                    if (kind.Length == 0) kind = "None";
                    int count;
                    // Minutes typed in the detail field are checked only here. Text that does not
                    // parse, or a value below 1, is saved as 1.
                    if (!int.TryParse(row.Length > 1 ? (row[1] ?? string.Empty).Trim() : string.Empty, NumberStyles.Integer, CultureInfo.InvariantCulture, out count) || count < 1) count = 1;
                    parts.Add(kind + "|" + count.ToString(CultureInfo.InvariantCulture));
                }
                return string.Join(";", parts);
            }

            private static string Join(List<string[]> rows)
            {
                List<string> parts = new List<string>();
                // Cells are written as they are, joined with ',' within a row and ';' between
                // rows, which is the format Fill reads.
                for (int i = 0; i < rows.Count; i++) parts.Add(string.Join(",", rows[i]));
                return string.Join(";", parts);
            }
        }

        // A map's respawn and mining zones shown on a clickable surface, with
        // a list and a detail column beside it.
        private sealed partial class VisualMapEditor : MirControl
        {
            // Size used until the map's real one is known.
            private const int StandIn = 400;
            private const int NewRange = 50;

            private readonly MirLabel _status;
            private readonly ScrollText _list;
            private readonly MirControl _surface;
            private readonly MirLabel _addButton;
            private readonly MirLabel _removeButton;
            private readonly MirLabel[] _tabs = new MirLabel[2];
            private readonly MirLabel[] _tools = new MirLabel[4];
            private readonly List<ValueTuple<string, string, string>> _other = new List<ValueTuple<string, string, string>>();
            private readonly List<string[]> _respawn = new List<string[]>();
            private readonly List<string[]> _mine = new List<string[]>();
            private readonly List<MirControl> _details = new List<MirControl>();
            private readonly List<MirControl> _marks = new List<MirControl>();
            private Page _page;
            private Tool _tool;
            private int _selected = -1;
            private int _detailEpoch;
            /// <summary>
            /// Until this is set, a resize only moves the chrome and does not redraw the status,
            /// list, detail or surface.
            /// </summary>
            private bool _loaded;
            /// <summary>
            /// Starting position and width of the detail column.
            /// </summary>
            private int _detailX = 360;
            private int _detailW = 200;

            public VisualMapEditor()
            {
                string[] tabs = { "Respawns", "Mining" };
                for (int i = 0; i < tabs.Length; i++)
                {
                    int page = i;
                    // Two page tabs, 92 pixels apart, opening page 0 or 1.
                    _tabs[i] = new MirLabel
                    {
                        Parent = this,
                        Location = new Point(4 + i * 92, 0),
                        Size = new Size(88, 18),
                        ForeColour = Color.Gold,
                        BackColour = Color.FromArgb(255, 55, NewRange, 40),
                        Border = true,
                        BorderColour = Color.FromArgb(255, 120, 100, 60),
                        Text = tabs[i],
                        DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    };
                    _tabs[i].Click += delegate { ShowPage((Page)page); };
                }
                string[] names = { "Select", "Add", "Move", "Resize" };
                for (int i = 0; i < names.Length; i++)
                {
                    int tool = i;
                    // Four tool buttons start at x = 200, right of the page tabs. A click casts
                    // the index to Tool, so the names must stay in the enum's order.
                    _tools[i] = new MirLabel
                    {
                        Parent = this,
                        Location = new Point(200 + i * 68, 0),
                        Size = new Size(64, 18),
                        ForeColour = Color.Gold,
                        BackColour = Color.FromArgb(255, 55, NewRange, 40),
                        Border = true,
                        BorderColour = Color.FromArgb(255, 120, 100, 60),
                        Text = names[i],
                        DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    };
                    _tools[i].Click += delegate
                    {
                        _tool = (Tool)tool;
                        HighlightTools();
                    };
                }
                _status = new MirLabel
                {
                    Parent = this,
                    Location = new Point(4, 22),
                    Size = new Size(StandIn, 18),
                    ForeColour = Color.White,
                    Text = "Map Name:    Width: 400   Height: 400",
                };
                _list = new ScrollText
                {
                    Parent = this,
                    Location = new Point(4, 44),
                    Size = new Size(168, 120),
                    LineColour = Color.White,
                };
                _list.Click += delegate
                {
                    // The click is checked against whatever rows Rows() returns for the open page.
                    // Out-of-range lines are ignored.
                    List<string[]> rows = Rows();
                    int row = _list.HitLine(CMain.MPoint);
                    if (row < 0 || row >= rows.Count) return;
                    _selected = row;
                    // After a selection, the list, detail column and surface are refreshed in that
                    // order, so all three show the new row.
                    RefreshList();
                    ShowDetail();
                    PaintSurface();
                };
                _surface = new MirControl
                {
                    Parent = this,
                    Location = new Point(176, 44),
                    Size = new Size(StandIn, StandIn),
                    BackColour = Color.FromArgb(255, 16, 16, 18),
                    DrawControlTexture = true,
                    Border = true,
                    BorderColour = Color.FromArgb(255, 120, 100, 60),
                };
                _surface.Click += (sender, e) =>
                {
                    // Left clicks and clicks without mouse data go through; right and middle
                    // clicks are ignored.
                    MouseEventArgs mouse = e as MouseEventArgs;
                    if (mouse != null && mouse.Button != MouseButtons.Left) return;
                    OnSurfaceClick();
                };
                // Add and Remove sit at y = 170, just below the list, which ends at 164.
                _addButton = Button("Add", 4, 170, delegate { AddRow(); });
                _removeButton = Button("Remove", 68, 170, delegate { RemoveRow(); });
                // Layout follows every resize. The map-dependent redraw waits until `_loaded` is
                // set.
                SizeChanged += delegate
                {
                    LayoutChrome();
                    if (!_loaded) return;
                    UpdateStatus();
                    RefreshList();
                    ShowDetail();
                    PaintSurface();
                };
                // Highlights the default tool before any click.
                HighlightTools();
            }
        }
    }
}
