/*
 * Three editors nested in the server window turn server settings into lists and text boxes and
 * back again. The spawn-tick and guild editors keep every value as raw text in small model objects
 * and rebuild all their controls from those models on each Show. Each keystroke is written back
 * through a setter, so a rebuild never loses input. Their TryCollect methods validate that text,
 * put the first bad value's message in an error label, and only on success return (Key, Type,
 * Value) tuples with lists packed into separator-joined strings, which the guild editor's Load can
 * read back. The drop-file editor builds its gold boxes and category tabs once and refills them
 * from file text in Load.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Client.MirControls;

namespace Client.MirScenes.Dialogs
{
    public sealed partial class ServerWindowDialog : MirControl
    {
        private sealed partial class SpawnTickEditor : MirControl
        {
            /// <summary>
            /// Each Row holds the raw text of a users-online threshold and its speed; nothing is
            /// parsed until TryCollect.
            /// </summary>
            private readonly List<Row> _rows = new List<Row>();
            /// <summary>
            /// Every control Show builds is recorded here so the next Show can dispose it before
            /// rebuilding.
            /// </summary>
            private readonly List<MirControl> _controls = new List<MirControl>();
            /// <summary>
            /// Raw text of the default tickspeed box; it is checked against the byte range only in
            /// TryCollect.
            /// </summary>
            private string _base = "0";
            /// <summary>
            /// Index into _rows of the row whose boxes are shown, or -1 for none; Show draws no
            /// detail boxes when it is out of range.
            /// </summary>
            private int _selected = -1;
            private string _error = string.Empty;

            /// <summary>
            /// Checks the default, then every row in order, and stops at the first bad value: the
            /// message goes into _error, the page is redrawn to show it, and fields stays null. On
            /// success it returns BaseSpawnRate and Options, where Options is users,speed pairs
            /// joined by semicolons, so rows ("10", "0.50") and ("50", ".25") become
            /// "10,0.5;50,0.25". With no rows Options is an empty string.
            /// </summary>
            public bool TryCollect(out List<(string Key, string Type, string Value)> fields)
            {
                fields = null;
                byte baseRate;
                // byte.TryParse enforces 0 to 255, so "256", "-1" and "1.5" all fail.
                if (!byte.TryParse((_base ?? string.Empty).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out baseRate))
                {
                    _error = "Default tickspeed has to be a whole number from 0 to 255.";
                    Show();
                    return false;
                }

                List<string> options = new List<string>();
                for (int i = 0; i < _rows.Count; i++)
                {
                    int users;
                    // Users must parse as an int and be non-negative; "0" is accepted.
                    if (!int.TryParse(_rows[i].Users.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out users) || users < 0)
                    {
                        _error = "Users online has to be a whole number.";
                        Show();
                        return false;
                    }
                    double speed;
                    // Speed must lie in (0, 1]: "1" passes, while "0" and "1.01" fail.
                    // NumberStyles.Float with the invariant culture allows no group separator, so
                    // "0,5" fails instead of being read as a half.
                    if (!double.TryParse(_rows[i].Speed.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out speed) || speed <= 0.0 || speed > 1.0)
                    {
                        _error = "Spawntick speed has to be above 0 and at most 1.";
                        Show();
                        return false;
                    }
                    // Both numbers are re-formatted from their parsed values, so "007" and "0.50"
                    // are written as "7" and "0.5".
                    options.Add(users.ToString(CultureInfo.InvariantCulture) + "," + speed.ToString(CultureInfo.InvariantCulture));
                }

                _error = string.Empty;
                // The base is written as its trimmed text rather than the parsed byte, so "07"
                // stays "07".
                fields = new List<(string, string, string)>
                {
                    ("BaseSpawnRate", "string", _base.Trim()),
                    ("Options", "string", string.Join(";", options))
                };
                return true;
            }

            /// <summary>
            /// Rebuilds the page from scratch: it disposes the old controls, then draws the default
            /// row, the row list, the Add and Remove buttons and, when a row is selected, its two
            /// boxes. Every click handler ends by calling Show again, so the page always matches
            /// the model.
            /// </summary>
            private void Show()
            {
                for (int i = 0; i < _controls.Count; i++) _controls[i].Dispose();
                _controls.Clear();
                Add(Label("Default tickspeed", 4, 0, 140));
                Add(Box(_base, 150, 0, 60, delegate (string value) { _base = value; }));
                Add(Label(_error, 220, 0, Size.Width - 230));

                // The list fills the height left above the buttons, with a 40-pixel floor; a
                // 200-pixel-high editor gives a 126-pixel list.
                ScrollText list = new ScrollText { Parent = this, Location = new Point(4, 28), Size = new Size(180, Math.Max(40, Size.Height - 74)), LineColour = Color.White };
                List<string> lines = new List<string>();
                // The selected row is marked with "> " and the others get two spaces so the text
                // stays aligned, e.g. "> +10 users".
                for (int i = 0; i < _rows.Count; i++) lines.Add((i == _selected ? "> " : "  ") + "+" + _rows[i].Users + " users");
                list.ShowText(lines.Count == 0 ? "(none)" : string.Join("\r\n", lines), false);
                // The line HitLine reports is used as a row index; clicks on "(none)" or below the
                // last row leave the selection alone.
                list.Click += delegate { int line = list.HitLine(CMain.MPoint); if (line < 0 || line >= _rows.Count) return; _selected = line; Show(); };
                Add(list);

                // The new row is selected at once so its boxes appear for editing.
                Add(Button("Add", 4, Size.Height - 22, delegate { _rows.Add(new Row()); _selected = _rows.Count - 1; Show(); }));
                // After removal the selection stays on the row that moved into its place, or on
                // the new last row; removing the only row leaves -1.
                Add(Button("Remove", 70, Size.Height - 22, delegate { if (_selected < 0 || _selected >= _rows.Count) return; _rows.RemoveAt(_selected); if (_selected >= _rows.Count) _selected = _rows.Count - 1; Show(); }));

                if (_selected < 0 || _selected >= _rows.Count) return;
                // The closures below capture this Row object, so typing keeps writing into it
                // until the next Show.
                Row row = _rows[_selected];
                Add(Label("Users online", 200, 28, 120));
                Add(Box(row.Users, 330, 28, 80, delegate (string value) { row.Users = value; }));
                Add(Label("Spawntick speed", 200, 54, 120));
                Add(Box(row.Speed, 330, 54, 80, delegate (string value) { row.Speed = value; }));
            }

            /// <summary>
            /// Both defaults are "1", so a freshly added row already passes validation.
            /// </summary>
            private sealed class Row { public string Users = "1"; public string Speed = "1"; }

            private MirLabel Label(string text, int x, int y, int width) { return new MirLabel { Parent = this, Location = new Point(x, y), Size = new Size(width, 18), ForeColour = Color.White, Text = text }; }
            /// <summary>
            /// Each keystroke copies the box text into the model through set, so the value outlives
            /// the disposal done by the next Show. Input is limited to 20 characters.
            /// </summary>
            private MirTextBox Box(string value, int x, int y, int width, Action<string> set) { MirTextBox box = new MirTextBox { Parent = this, Location = new Point(x, y), Size = new Size(width, 18), MaxLength = 20, ForeColour = Color.White, CanLoseFocus = true, Text = value ?? string.Empty }; box.TextBox.TextChanged += delegate { set(box.Text ?? string.Empty); }; return box; }
            /// <summary>
            /// A bordered, centred label stands in for a button; its click runs the given action.
            /// </summary>
            private MirLabel Button(string text, int x, int y, Action click) { MirLabel b = new MirLabel { Parent = this, Location = new Point(x, y), Size = new Size(60, 18), ForeColour = Color.Gold, BackColour = Color.FromArgb(255, 55, 50, 40), Border = true, BorderColour = Color.FromArgb(255, 120, 100, 60), Text = text, DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter }; b.Click += delegate { click(); }; return b; }
            /// <summary>
            /// Only records the control for later disposal; each builder's Parent assignment
            /// already attaches it.
            /// </summary>
            private void Add(MirControl control) { _controls.Add(control); }
        }

        /// <summary>Guild settings: creation cost, the level table, the buffs and wars.</summary>
        private sealed class GuildSettingsEditor : MirControl
        {
            /// <summary>Each buff field's key with the label shown beside its box.</summary>
            private static readonly (string Key, string Label)[] BuffFields =
            {
                ("Id", "Index"), ("name", "Name"), ("LevelRequirement", "Guild level"),
                ("PointsRequirement", "Points required"), ("TimeLimit", "Time limit"),
                ("ActivationCost", "Activation cost"), ("Icon", "Icon"),
                ("BuffAc", "AC"), ("BuffMac", "MAC"), ("BuffDc", "DC"), ("BuffMc", "MC"), ("BuffSc", "SC"),
                ("BuffAttack", "Attack"), ("BuffMaxHp", "MaxHp"), ("BuffMaxMp", "MaxMp"),
                ("BuffHpRegen", "Hp regen"), ("BuffMPRegen", "Mp regen"), ("BuffMineRate", "Mine rate"),
                ("BuffGemRate", "Gem rate"), ("BuffFishRate", "Fishing rate"), ("BuffExpRate", "Exp rate"),
                ("BuffCraftRate", "Craft rate"), ("BuffSkillRate", "Skill rate"), ("BuffDropRate", "Drop rate"),
                ("BuffGoldRate", "Gold rate")
            };

            /// <summary>
            /// An empty Item stands for gold: Load produces it from an entry with nothing before
            /// the colon, and the list shows it as "Gold".
            /// </summary>
            private sealed class Cost { public string Item = string.Empty; public string Amount = "0"; }
            private sealed class LevelRow { public string Exp = "0"; public string Cap = "0"; }
            /// <summary>
            /// Ordinal keys mean "name" and "Name" would be different fields.
            /// </summary>
            private sealed class Buff { public readonly Dictionary<string, string> Fields = new Dictionary<string, string>(StringComparer.Ordinal); }

            /// <summary>
            /// Raw text of every key that is neither Creation nor a buff field; TryCollect writes
            /// these back as they are, except Experience and MemberCap, which it rebuilds from the
            /// level table.
            /// </summary>
            private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.Ordinal);
            private readonly List<Cost> _costs = new List<Cost>();
            private readonly List<LevelRow> _levels = new List<LevelRow>();
            private readonly List<Buff> _buffs = new List<Buff>();
            private readonly List<MirControl> _controls = new List<MirControl>();
            /// <summary>
            /// 0 is Creation, 1 Levels, 2 Buffs, and any other value Wars.
            /// </summary>
            private int _page;
            /// <summary>
            /// Index into whichever list the current page shows; it is reset whenever the page
            /// changes.
            /// </summary>
            private int _selected = -1;
            private string _error = string.Empty;

            /// <summary>
            /// Sorts the incoming fields into the models: Creation into _costs, BuffN.Field keys
            /// into _buffs, and everything else into _values, from which the level table is then
            /// built. All earlier state is cleared first, and the editor reopens on the Creation
            /// page with nothing selected.
            /// </summary>
            public void Load(IEnumerable<(string Key, string Type, string Value)> fields)
            {
                _values.Clear(); _costs.Clear(); _levels.Clear(); _buffs.Clear(); _error = string.Empty;
                // Sorted by index so buffs land in index order whatever order they arrive in. Gaps
                // close: Buff0 and Buff5 become positions 0 and 1, and TryCollect writes them back
                // as Buff0 and Buff1.
                SortedDictionary<int, Buff> buffs = new SortedDictionary<int, Buff>();

                foreach ((string Key, string Type, string Value) in fields)
                {
                    if (Key == "Creation")
                    {
                        // Creation rides as Item:Amount;Item:Amount, so an item name has to be
                        // kept free of both separators.
                        if (!string.IsNullOrWhiteSpace(Value))
                            foreach (string entry in Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                // The last colon splits item from amount. Entries with no colon are
                                // skipped; one with nothing before it is a gold cost.
                                int colon = entry.LastIndexOf(':');
                                // For "A:b:7" the item is "A:b" and the amount "7".
                                if (colon >= 0) _costs.Add(new Cost { Item = entry.Substring(0, colon), Amount = entry.Substring(colon + 1) });
                            }
                        continue;
                    }
                    // Every key starting with Buff ends here, so one such as BuffX that lacks the
                    // BuffN. shape is dropped and does not reach _values.
                    if (Key.StartsWith("Buff", StringComparison.Ordinal))
                    {
                        // Buffs come as BuffN.Field, so the index is pulled back apart
                        // before any of a buff's numbers can be edited separately.
                        int dot = Key.IndexOf('.');
                        int index;
                        // dot > 4 demands at least one character between "Buff" and the dot;
                        // "Buff12.BuffAc" gives dot 6, index 12 and field "BuffAc".
                        if (dot > 4 && int.TryParse(Key.Substring(4, dot - 4), NumberStyles.Integer, CultureInfo.InvariantCulture, out index) && index >= 0)
                        {
                            Buff buff;
                            if (!buffs.TryGetValue(index, out buff)) { buff = new Buff(); buffs[index] = buff; }
                            // A repeated key for the same buff overwrites the earlier value.
                            buff.Fields[Key.Substring(dot + 1)] = Value ?? string.Empty;
                        }
                        continue;
                    }
                    _values[Key] = Value ?? string.Empty;
                }

                // Experience and the caps are the two sides of the level table: they pair up
                // by position, and the shorter list is padded with 0.
                string[] experience = Split(_values.TryGetValue("Experience", out string exp) ? exp : string.Empty);
                string[] caps = Split(_values.TryGetValue("MemberCap", out string cap) ? cap : string.Empty);
                // Experience "100,200,300" with MemberCap "10,20" gives rows 100/10, 200/20 and
                // 300/0.
                int count = Math.Max(experience.Length, caps.Length);
                for (int i = 0; i < count; i++)
                    _levels.Add(new LevelRow { Exp = i < experience.Length ? experience[i] : "0", Cap = i < caps.Length ? caps[i] : "0" });

                // The sorted dictionary yields buffs in ascending index order.
                foreach (KeyValuePair<int, Buff> entry in buffs) _buffs.Add(entry.Value);

                _page = 0; _selected = -1;
                Show();
            }

            /// <summary>
            /// Validates costs first, then level rows, stopping at the first bad value through Fail
            /// with fields left null. On success it returns the _values entries other than the
            /// three rebuilt keys, then Experience, MemberCap and Creation, then every buff field.
            /// Numbers are re-formatted from their parsed values, so " 050" is written as "50".
            /// </summary>
            public bool TryCollect(out List<(string Key, string Type, string Value)> fields)
            {
                fields = null;
                List<string> creation = new List<string>();
                for (int i = 0; i < _costs.Count; i++)
                {
                    uint amount;
                    // Parsing as uint makes negative amounts and values above 4294967295 fail.
                    if (!uint.TryParse((_costs[i].Amount ?? string.Empty).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out amount))
                    {
                        Fail("Creation amount has to be a whole number.");
                        return false;
                    }
                    // Separators in an item name become spaces so the string parses back:
                    // "Ore;Bar" is saved as "Ore Bar". An empty name saves as ":amount", which
                    // Load reads back as gold.
                    string item = (_costs[i].Item ?? string.Empty).Replace(";", " ").Replace(":", " ");
                    creation.Add(item + ":" + amount.ToString(CultureInfo.InvariantCulture));
                }

                List<string> experience = new List<string>();
                List<string> caps = new List<string>();
                for (int i = 0; i < _levels.Count; i++)
                {
                    long need;
                    // Exp is parsed as a long, so values beyond the int range are accepted.
                    if (!long.TryParse((_levels[i].Exp ?? string.Empty).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out need))
                    {
                        Fail("Exp to level has to be a whole number.");
                        return false;
                    }
                    int members;
                    if (!int.TryParse((_levels[i].Cap ?? string.Empty).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out members))
                    {
                        Fail("Member cap has to be a whole number.");
                        return false;
                    }
                    experience.Add(need.ToString(CultureInfo.InvariantCulture));
                    caps.Add(members.ToString(CultureInfo.InvariantCulture));
                }

                fields = new List<(string, string, string)>();
                foreach (KeyValuePair<string, string> pair in _values)
                    if (pair.Key != "Experience" && pair.Key != "MemberCap" && pair.Key != "Creation")
                        fields.Add((pair.Key, "string", pair.Value ?? string.Empty));
                fields.Add(("Experience", "string", string.Join(",", experience)));
                fields.Add(("MemberCap", "string", string.Join(",", caps)));
                fields.Add(("Creation", "string", string.Join(";", creation)));
                // Buffs are numbered by list position, not by their Id field, so removing one
                // shifts the numbers of all those after it.
                for (int i = 0; i < _buffs.Count; i++)
                    foreach (KeyValuePair<string, string> pair in _buffs[i].Fields)
                        fields.Add(("Buff" + i.ToString(CultureInfo.InvariantCulture) + "." + pair.Key, "string", pair.Value ?? string.Empty));

                // Clearing _error only affects the next Show; nothing is redrawn here.
                _error = string.Empty;
                return true;
            }

            /// <summary>
            /// Stores the message and redraws so the error label appears.
            /// </summary>
            private void Fail(string error) { _error = error; Show(); }

            /// <summary>
            /// Rebuilds the tab row, the error label when there is one, and the controls of the
            /// current page.
            /// </summary>
            private void Show()
            {
                for (int i = 0; i < _controls.Count; i++) _controls[i].Dispose();
                _controls.Clear();

                string[] pages = { "Creation", "Levels", "Buffs", "Wars" };
                for (int i = 0; i < pages.Length; i++)
                {
                    // A per-iteration copy; capturing i itself would leave every tab seeing 4
                    // after the loop, which the switch below treats as Wars.
                    int page = i;
                    // Switching tabs clears the selection, since it indexes the previous page's
                    // list.
                    MirLabel tab = Button(pages[i], 4 + i * 80, 0, delegate { _page = page; _selected = -1; Show(); }, 76);
                    tab.BackColour = _page == i ? Color.FromArgb(255, 90, 70, 30) : Color.FromArgb(255, 55, 50, 40);
                    Add(tab);
                }
                if (!string.IsNullOrEmpty(_error)) Add(Label(_error, 340, 0, Size.Width - 350));

                switch (_page)
                {
                    case 0: ShowCreation(); break;
                    case 1: ShowLevels(); break;
                    case 2: ShowBuffs(); break;
                    // Covers page 3 and any other value.
                    default: ShowWars(); break;
                }
            }

            private void ShowCreation()
            {
                // These boxes sit at x 520, clear of the cost list and its detail boxes, which end
                // at x 476.
                Scalar("Min owner level", "RequiredLevel", 0, 520);
                Scalar("Points / level", "PointPerLevel", 1, 520);
                Scalar("Exp rate", "ExpRate", 2, 520);
                Scalar("Newbie guild", "NewbieGuild", 3, 520);
                Scalar("Newbie size", "NewbieGuildMaxSize", 4, 520);
                Check("Newbie buff", "NewbieGuildBuffEnabled", 5, 520);
                Scalar("Newbie exp %", "NewbieGuildExpBuff", 6, 520);

                // Rows read like "Gold  500" or "Ore  3".
                ListPage(_costs, delegate (Cost cost) { return (string.IsNullOrEmpty(cost.Item) ? "Gold" : cost.Item) + "  " + cost.Amount; }, delegate { _costs.Add(new Cost()); }, delegate
                {
                    if (_selected < 0 || _selected >= _costs.Count) return;
                    Cost cost = _costs[_selected];
                    Add(Label("Item name", 200, 28, 90));
                    Add(Box(cost.Item, 296, 28, 180, delegate (string value) { cost.Item = value; }));
                    Add(Label("Amount", 200, 52, 90));
                    Add(Box(cost.Amount, 296, 52, 80, delegate (string value) { cost.Amount = value; }));
                });
            }

            private void ShowLevels()
            {
                ListPage(_levels, delegate (LevelRow row) { return "exp " + row.Exp + "   cap " + row.Cap; }, delegate { _levels.Add(new LevelRow()); }, delegate
                {
                    if (_selected < 0 || _selected >= _levels.Count) return;
                    LevelRow row = _levels[_selected];
                    Add(Label("Exp to lvlup", 200, 28, 110));
                    Add(Box(row.Exp, 316, 28, 120, delegate (string value) { row.Exp = value; }));
                    Add(Label("Member cap", 200, 52, 110));
                    Add(Box(row.Cap, 316, 52, 80, delegate (string value) { row.Cap = value; }));
                });
            }

            private void ShowBuffs()
            {
                // Rows read "Id: name", with either part left blank when that field is missing.
                ListPage(_buffs, delegate (Buff buff) { string index; string name; return (buff.Fields.TryGetValue("Id", out index) ? index : "") + ": " + (buff.Fields.TryGetValue("name", out name) ? name : ""); }, delegate
                {
                    Buff buff = new Buff();
                    // The Id defaults to the count before adding, so with two buffs the new one
                    // gets "2".
                    buff.Fields["Id"] = _buffs.Count.ToString(CultureInfo.InvariantCulture);
                    buff.Fields["name"] = "Buff";
                    buff.Fields["PointsRequirement"] = "1";
                    _buffs.Add(buff);
                }, delegate
                {
                    if (_selected < 0 || _selected >= _buffs.Count) return;
                    Buff buff = _buffs[_selected];
                    for (int i = 0; i < BuffFields.Length; i++)
                    {
                        string key = BuffFields[i].Key;
                        // Eight fields per column, columns 200 pixels apart: the 25 fields fill
                        // columns at x 200, 400, 600 and 800, the last holding only Gold rate.
                        // Index 8 (MAC) lands in column 1, row 0, with its label at (400, 28) and
                        // its box at x 492.
                        int column = i / 8;
                        int row = i % 8;
                        int x = 200 + column * 200;
                        int y = 28 + row * 22;
                        Add(Label(BuffFields[i].Label, x, y, 90));
                        string captured = key;
                        // Clearing a box removes the field, so TryCollect writes no entry for it.
                        string value; Add(Box(buff.Fields.TryGetValue(key, out value) ? value : string.Empty, x + 92, y, 90, delegate (string text) { if (string.IsNullOrEmpty(text)) buff.Fields.Remove(captured); else buff.Fields[captured] = text; }));
                    }
                });
            }

            private void ShowWars()
            {
                Scalar("Length (minutes)", "WarTime", 0, 4);
                Scalar("Cost (gold)", "WarCost", 1, 4);
            }

            /// <summary>
            /// A missing key is created empty, so just opening a page adds its keys to _values and
            /// TryCollect then writes them out even if untouched.
            /// </summary>
            private void Scalar(string label, string key, int row, int x = 4)
            {
                if (!_values.ContainsKey(key)) _values[key] = string.Empty;
                Add(Label(label, x, 28 + row * 22, 130));
                Add(Box(_values[key], x + 134, 28 + row * 22, 140, delegate (string value) { _values[key] = value; }));
            }

            private void Check(string label, string key, int row, int x = 4)
            {
                if (!_values.ContainsKey(key)) _values[key] = "false";
                // "true" in any case or "1" counts as on; anything else is off.
                bool on = _values[key].Equals("true", StringComparison.OrdinalIgnoreCase) || _values[key] == "1";
                MirLabel box = Label((on ? "[x] " : "[ ] ") + label, x, 28 + row * 22, 200);
                // A click flips the state and always writes "true" or "false", so a stored "1"
                // becomes "false" on the first click.
                box.Click += delegate { bool now = !_values[key].Equals("true", StringComparison.OrdinalIgnoreCase) && _values[key] != "1"; _values[key] = now ? "true" : "false"; Show(); };
                Add(box);
            }

            /// <summary>
            /// Shared list page: a selectable summary list, Add and Remove buttons that act on
            /// rows, and then the detail callback, which draws the selected row's boxes beside the
            /// list.
            /// </summary>
            private void ListPage<T>(List<T> rows, Func<T, string> summary, Action add, Action detail)
            {
                ScrollText list = new ScrollText { Parent = this, Location = new Point(4, 28), Size = new Size(180, Math.Max(40, Size.Height - 74)), LineColour = Color.White };
                List<string> lines = new List<string>();
                for (int i = 0; i < rows.Count; i++) lines.Add((i == _selected ? "> " : "  ") + summary(rows[i]));
                list.ShowText(lines.Count == 0 ? "(none)" : string.Join("\r\n", lines), false);
                list.Click += delegate { int line = list.HitLine(CMain.MPoint); if (line < 0 || line >= rows.Count) return; _selected = line; Show(); };
                Add(list);

                // The add callback appends, then the last row is selected so its boxes show at
                // once.
                Add(Button("Add", 4, Size.Height - 22, delegate { add(); _selected = rows.Count - 1; Show(); }, 60));
                // Same selection rule as the spawn-tick list: stay on the row that moved up, or
                // fall back to the last row, or -1 when empty.
                Add(Button("Remove", 70, Size.Height - 22, delegate { if (_selected < 0 || _selected >= rows.Count) return; rows.RemoveAt(_selected); if (_selected >= rows.Count) _selected = rows.Count - 1; Show(); }, 60));
                detail();
            }

            /// <summary>
            /// Blank input gives no entries and empty pieces are dropped, so "100,,200" gives two
            /// values; pieces are not trimmed.
            /// </summary>
            private static string[] Split(string value) { return string.IsNullOrWhiteSpace(value) ? new string[0] : value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries); }
            private MirLabel Label(string text, int x, int y, int width) { return new MirLabel { Parent = this, Location = new Point(x, y), Size = new Size(width, 18), ForeColour = Color.White, Text = text }; }
            /// <summary>
            /// The same write-through box as in the spawn-tick editor, but with a 40-character
            /// limit.
            /// </summary>
            private MirTextBox Box(string value, int x, int y, int width, Action<string> set) { MirTextBox box = new MirTextBox { Parent = this, Location = new Point(x, y), Size = new Size(width, 18), MaxLength = 40, ForeColour = Color.White, CanLoseFocus = true, Text = value ?? string.Empty }; box.TextBox.TextChanged += delegate { set(box.Text ?? string.Empty); }; return box; }
            private MirLabel Button(string text, int x, int y, Action click, int width = 60) { MirLabel b = new MirLabel { Parent = this, Location = new Point(x, y), Size = new Size(width, 18), ForeColour = Color.Gold, BackColour = Color.FromArgb(255, 55, 50, 40), Border = true, BorderColour = Color.FromArgb(255, 120, 100, 60), Text = text, DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter }; b.Click += delegate { click(); }; return b; }
            private void Add(MirControl control) { _controls.Add(control); }
        }

        /// <summary>
        /// A drop file laid out as the gold line up top and one tab per item category.
        /// </summary>
        private sealed partial class DropFileEditor : MirControl
        {
            /// <summary>
            /// Both markers are negative, so they can never equal a category index, which runs from
            /// 0 to 36.
            /// </summary>
            private const int SectionNone = -1;
            private const int SectionGold = -2;
            private const int Columns = 19;
            private const int BodyTop = 62;

            /// <summary>
            /// One list of drop lines per category; the constructor creates all 37, so no slot is
            /// null.
            /// </summary>
            private readonly List<DropLine>[] _items = new List<DropLine>[37];
            /// <summary>
            /// Cleared at the start of every Load before Parse runs.
            /// </summary>
            private readonly List<string> _raw = new List<string>();
            private readonly List<MirControl> _pageControls = new List<MirControl>();
            private readonly MirLabel[] _tabs = new MirLabel[37];
            private readonly MirTextBox _goldOdds;
            private readonly MirTextBox _goldAmount;
            /// <summary>
            /// Gold odds are kept as the text Denominator returns, and the amount as trimmed text.
            /// </summary>
            private string _goldOddsValue = string.Empty;
            private string _goldAmountValue = "0";
            private int _selected = -1;
            private int _category;
            /// <summary>
            /// True only while Load copies parsed gold values into the boxes, so the TextChanged
            /// handlers leave those values untouched.
            /// </summary>
            private bool _loading;
            private bool _questOnly;

            /// <summary>
            /// Builds the fixed controls once: the gold odds and amount boxes and one tab per short
            /// name, each tab showing its category when clicked. It then places the tabs and shows
            /// category 0.
            /// </summary>
            public DropFileEditor()
            {
                for (int i = 0; i < _items.Length; i++) _items[i] = new List<DropLine>();

                MirLabel include = new MirLabel { Parent = this, Location = new Point(4, 2), Size = new Size(58, 18), ForeColour = Color.White, Text = "Gold 1/" };
                _goldOdds = new MirTextBox { Parent = this, Location = new Point(64, 2), Size = new Size(64, 18), MaxLength = 12, ForeColour = Color.White, CanLoseFocus = true };
                // Typed odds are stored only after passing through Denominator, and not at all
                // while loading.
                _goldOdds.TextBox.TextChanged += delegate { if (_loading) return; _goldOddsValue = Denominator(_goldOdds.Text); };
                MirLabel amount = new MirLabel { Parent = this, Location = new Point(136, 2), Size = new Size(56, 18), ForeColour = Color.White, Text = "Amount" };
                _goldAmount = new MirTextBox { Parent = this, Location = new Point(194, 2), Size = new Size(80, 18), MaxLength = 12, ForeColour = Color.White, CanLoseFocus = true, Text = "0" };
                _goldAmount.TextBox.TextChanged += delegate { if (_loading) return; _goldAmountValue = (_goldAmount.Text ?? string.Empty).Trim(); };

                for (int i = 0; i < ShortNames.Length; i++)
                {
                    // A per-iteration copy so each tab's click shows its own category instead of
                    // the loop's final value.
                    int category = i;
                    _tabs[i] = new MirLabel { Parent = this, Size = new Size(44, 16), ForeColour = Color.Gold, BackColour = Color.FromArgb(255, 55, 50, 40), Border = true, BorderColour = Color.FromArgb(255, 120, 100, 60), Text = ShortNames[i], DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter };
                    _tabs[i].Click += delegate { Show(category); };
                }
                PlaceTabs();
                Show(0);
            }

            /// <summary>
            /// Empties every category list and the raw store, resets gold to no odds and an amount
            /// of "0", and hands the text to Parse. The parsed gold values are then copied into the
            /// boxes under the _loading flag, and the view returns to the first category with
            /// nothing selected.
            /// </summary>
            public void Load(string fileText)
            {
                for (int i = 0; i < _items.Length; i++) _items[i].Clear();
                _raw.Clear();
                _goldOddsValue = string.Empty;
                _goldAmountValue = "0";

                Parse(fileText);

                // Without the flag, setting Text would fire TextChanged and run the parsed odds
                // through Denominator a second time.
                _loading = true;
                _goldOdds.Text = _goldOddsValue;
                _goldAmount.Text = _goldAmountValue;
                _loading = false;

                _selected = -1;
                Show(0);
            }
        }
    }
}
