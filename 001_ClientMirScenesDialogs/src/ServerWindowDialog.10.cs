/*
 * Provides two editors built from MirControls. DropFileEditor parses drop-file text into kept raw
 * lines, one gold entry and per-category item lists. It lets the user edit them through category
 * tabs, and Collect writes them back as text. QuestTaskEditor takes (name, type, value) fields and
 * sorts each into scalar, free-text list or row list storage, edits them across the Info,
 * Description, Tasks and Rewards pages, and Collect returns them in loaded order. Each page is
 * rebuilt by disposing the controls in _pageControls and creating new ones, and TextChanged
 * handlers write edits straight into the shared lists and dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Client.MirControls;

namespace Client.MirScenes.Dialogs
{
    public sealed partial class ServerWindowDialog : MirControl
    {
        #region Drops file editor

        private sealed partial class DropFileEditor : MirControl
        {
            /// <summary>
            /// One item entry of a category. Each field is kept as text, so a row round-trips as
            /// "Odds Name Quest" on one line.
            /// </summary>
            private sealed class DropLine
            {
                /// <summary>
                /// Odds holds the whole "1/N" form, and Collect and edits pass it through
                /// NormalizeOdds; a new row starts at "1/1".
                /// </summary>
                public string Odds = "1/1";
                public string Name = string.Empty;
                public string Quest = string.Empty;
            }

            /// <summary>
            /// Category section names. An index here is the same index into _items and _tabs, sets
            /// the order in which Collect writes sections, and is what MatchHeader compares a
            /// ";Name" line against, case-sensitively.
            /// </summary>
            private static readonly string[] Headers = new string[]
            {
                "Weapons", "Armours", "Helmets", "Necklaces", "Bracelets", "Rings", "Amulets", "Belts",
                "Boots", "Stones", "Torches", "Potions", "Ores", "Meat", "Crafting Materials", "Scrolls",
                "Gems", "Mount", "Books", "Nothing", "Script", "Reins", "Bells", "Saddle", "Ribbon", "Mask",
                "Food", "Hook", "Float", "Bait", "Finder", "Reel", "Fish", "Quest", "Awakening", "Pets",
                "Transform"
            };

            /// <summary>
            /// Shorter labels for the same 37 categories, entry for entry in Headers order.
            /// </summary>
            private static readonly string[] ShortNames = new string[]
            {
                "Weapons", "Armours", "Helmets", "Necks", "Braces", "Rings", "Amulets", "Belts",
                "Boots", "Stones", "Torches", "Potions", "Ores", "Meat", "Craft", "Scrolls", "Gems",
                "Mount", "Books", "Nothing", "Script", "Reins", "Bells", "Saddle", "Ribbon", "Mask",
                "Food", "Hook", "Float", "Bait", "Finder", "Reel", "Fish", "Quest", "Awaken", "Pets",
                "Trans"
            };

            /// <summary>
            /// Builds the full file text from the edited state: kept raw lines, then the gold
            /// section, then all 37 category sections. A row with Odds "1/200", Name "Black Sword"
            /// and Quest "" is written as "1/200 BlackSword " under its header; the trailing space
            /// does no harm because TryDrop trims and splits on spaces.
            /// </summary>
            public string Collect()
            {
                // The gold boxes are read into the stored values first, so the text written below
                // matches the screen. Denominator drops a typed "1/", so the prefix is never
                // doubled: "1/10" in the odds box and "500" as the amount give "1/10 Gold 500".
                _goldOddsValue = Denominator(_goldOdds.Text);
                _goldAmountValue = (_goldAmount.Text ?? string.Empty).Trim();

                StringBuilder builder = new StringBuilder();

                // Lines kept from parsing are written ahead of every known section, in their
                // original relative order, where a reload keeps them again rather than reading them
                // into the last category. An unknown section keeps its header ahead of its own
                // lines but moves to the top of the file.
                for (int i = 0; i < _raw.Count; i++)
                {
                    builder.Append(_raw[i]).Append(Environment.NewLine);
                }

                // The ;Gold header always follows the kept lines, even with no gold line under it.
                // Every category header follows in Headers order, whether the category is empty or
                // not.
                builder.Append(";Gold").Append(Environment.NewLine);
                // A blank amount, or one that parses as zero, writes no gold line and leaves an
                // empty ;Gold section.
                if (HasGoldAmount(_goldAmountValue))
                {
                    string odds = _goldOddsValue;
                    // An empty odds box falls back to 1/1; for instance, amount 500 with no odds
                    // writes "1/1 Gold 500".
                    if (odds.Length == 0) odds = "1";
                    builder.Append("1/").Append(odds).Append(" Gold ").Append(_goldAmountValue).Append(Environment.NewLine);
                }

                for (int category = 0; category < Headers.Length; category++)
                {
                    builder.Append(';').Append(Headers[category]).Append(Environment.NewLine);
                    List<DropLine> rows = _items[category];
                    for (int r = 0; r < rows.Count; r++)
                    {
                        DropLine row = rows[r];
                        // Spaces are removed from the name because TryDrop reads the name as the
                        // second space-separated word, so any space left would push part of the
                        // name into the quest on reload. Semicolons are removed from both fields.
                        string name = (row.Name ?? string.Empty).Replace(" ", string.Empty).Replace(";", string.Empty);
                        string quest = (row.Quest ?? string.Empty).Replace(";", string.Empty).Trim();
                        // Odds are normalised again here, so a bare number such as "25" is saved
                        // as "1/25".
                        builder.Append(NormalizeOdds(row.Odds)).Append(' ')
                               .Append(name).Append(' ').Append(quest).Append(Environment.NewLine);
                    }
                }

                return builder.ToString();
            }

            /// <summary>
            /// Tabs are repositioned after the base resize, so their width follows the new Size.
            /// </summary>
            protected override void OnSizeChanged()
            {
                base.OnSizeChanged();
                PlaceTabs();
            }

            /// <summary>
            /// Rebuilds the whole category page. It disposes every control in _pageControls,
            /// recolours the tabs, and creates a list plus Add, Remove and Quest Only controls for
            /// _items[category]. rows is the live list inside _items, so the handlers below change
            /// the data itself. An out-of-range category falls back to 0.
            /// </summary>
            private void Show(int category)
            {
                if (category < 0 || category >= _items.Length) category = 0;

                _category = category;
                // Selection is cleared on every rebuild, so a caller that wants a row selected
                // must set _selected after calling Show.
                _selected = -1;

                for (int i = 0; i < _pageControls.Count; i++)
                {
                    _pageControls[i].Dispose();
                }
                _pageControls.Clear();

                for (int i = 0; i < _tabs.Length; i++)
                {
                    // The active tab gets the lighter brown; the others share the button
                    // background.
                    _tabs[i].BackColour = (i == category) ? Color.FromArgb(255, 90, 70, 30) : Color.FromArgb(255, 55, 50, 40);
                }

                List<DropLine> rows = _items[category];

                // The height leaves 28 pixels at the bottom for the button row, with a floor of
                // 40.
                ScrollText list = new ScrollText
                {
                    Parent = this,
                    Location = new Point(4, BodyTop),
                    Size = new Size(220, Math.Max(40, Size.Height - BodyTop - 28)),
                    LineColour = Color.White,
                };

                List<string> lines = new List<string>();
                for (int r = 0; r < rows.Count; r++)
                {
                    lines.Add(Summary(rows[r]));
                }
                list.ShowText(lines.Count == 0 ? "(none)" : string.Join("\r\n", lines), false);

                // HitLine maps the mouse position to a list line. "(none)" is shown as one line,
                // but rows is empty then, so the range check ignores clicks on it.
                list.Click += (o, e) =>
                {
                    int hit = list.HitLine(CMain.MPoint);
                    if (hit >= 0 && hit < rows.Count)
                    {
                        _selected = hit;
                        ShowDetail(rows);
                    }
                };
                Add(list);

                // Show resets _selected to -1, so the new row's index is kept in created and
                // selected only after the rebuild; ShowDetail then opens its fields. The new row
                // is "1/1 Item", with quest "Q" when Quest Only is ticked.
                Add(Button("Add", 4, Size.Height - 22, () =>
                {
                    rows.Add(new DropLine { Odds = "1/1", Name = "Item", Quest = _questOnly ? "Q" : string.Empty });
                    int created = rows.Count - 1;
                    Show(_category);
                    _selected = created;
                    ShowDetail(rows);
                }));

                MirLabel questOnly = new MirLabel
                {
                    Parent = this,
                    Location = new Point(140, Size.Height - 22),
                    Size = new Size(110, 18),
                    ForeColour = Color.White,
                    Text = (_questOnly ? "[x] " : "[ ] ") + "Quest Only",
                };
                // The flag only affects rows created afterwards by Add; existing rows keep their
                // quest text.
                questOnly.Click += (o, e) =>
                {
                    _questOnly = !_questOnly;
                    questOnly.Text = (_questOnly ? "[x] " : "[ ] ") + "Quest Only";
                };
                Add(questOnly);

                // With no row selected the click does nothing; otherwise the row is removed and
                // the page is rebuilt with no selection.
                Add(Button("Remove", 70, Size.Height - 22, () =>
                {
                    if (_selected < 0 || _selected >= rows.Count) return;
                    rows.RemoveAt(_selected);
                    _selected = -1;
                    Show(_category);
                }));

                if (_selected >= 0 && _selected < rows.Count)
                {
                    ShowDetail(rows);
                }
            }

            /// <summary>
            /// Replaces the right-hand detail area with Odds, Name and Quest boxes for
            /// rows[_selected]. Only controls at X 230 or more are disposed. That keeps the list,
            /// the buttons and the Quest Only label, all placed left of 230, while dropping the
            /// detail of an earlier row. Nothing is drawn when no valid row is selected.
            /// </summary>
            private void ShowDetail(List<DropLine> rows)
            {
                for (int i = _pageControls.Count - 1; i >= 0; i--)
                {
                    if (_pageControls[i].Location.X >= 230)
                    {
                        _pageControls[i].Dispose();
                        _pageControls.RemoveAt(i);
                    }
                }

                if (_selected < 0 || _selected >= rows.Count) return;

                DropLine row = rows[_selected];
                string[] labels = new string[] { "Odds", "Name", "Quest" };
                string[] values = new string[] { row.Odds ?? string.Empty, row.Name ?? string.Empty, row.Quest ?? string.Empty };

                for (int r = 0; r < labels.Length; r++)
                {
                    int y = BodyTop + (r * 22);

                    Add(new MirLabel
                    {
                        Parent = this,
                        Location = new Point(232, y),
                        Size = new Size(70, 18),
                        ForeColour = Color.White,
                        Text = labels[r],
                    });

                    // index is copied on each pass, so each handler knows which of the three
                    // fields it edits.
                    int index = r;
                    // Odds is limited to 24 characters; name and quest are limited to 80.
                    MirTextBox box = new MirTextBox
                    {
                        Parent = this,
                        Location = new Point(306, y),
                        Size = new Size(Math.Max(60, Size.Width - 316), 18),
                        MaxLength = (index == 0) ? 24 : 80,
                        ForeColour = Color.White,
                        CanLoseFocus = true,
                        Text = values[index],
                    };

                    // Each keystroke writes into the row selected when the event fires, after
                    // cleaning. Typed odds "20" are stored as "1/20", a name loses spaces and
                    // semicolons, and a quest loses semicolons and outer spaces. The box keeps the
                    // raw text, and the list summary is refreshed only on the next Show.
                    box.TextBox.TextChanged += (o, e) =>
                    {
                        if (_selected < 0 || _selected >= rows.Count) return;
                        string text = box.Text ?? string.Empty;
                        DropLine target = rows[_selected];
                        if (index == 0)
                        {
                            target.Odds = NormalizeOdds(text);
                        }
                        else if (index == 1)
                        {
                            target.Name = text.Replace(" ", string.Empty).Replace(";", string.Empty);
                        }
                        else
                        {
                            target.Quest = text.Replace(";", string.Empty).Trim();
                        }
                    };
                    Add(box);
                }
            }

            /// <summary>
            /// Lays the tabs out in two rows: indexes below Columns go in the top row at y 22, the
            /// rest in the second row at y 40, with 2 pixels between tabs. The width starts at 44
            /// and is replaced by an even share of Size.Width minus 44 pixels when that share is
            /// over 28. For instance, a width of 640 with Columns 20 gives (640 - 44) / 20 = 29.
            /// </summary>
            private void PlaceTabs()
            {
                int tabWidth = 44;
                if (Size.Width > 20)
                {
                    int perRow = (Size.Width - 8 - 36) / Columns;
                    if (perRow > 28) tabWidth = perRow;
                }

                for (int i = 0; i < _tabs.Length; i++)
                {
                    // Returns at the first tab not yet created, so a resize before the tabs exist
                    // changes nothing.
                    if (_tabs[i] == null) return;
                    int column = (i < Columns) ? i : (i - Columns);
                    int row = (i >= Columns) ? 1 : 0;
                    _tabs[i].Location = new Point(4 + (column * (tabWidth + 2)), 22 + (row * 18));
                    _tabs[i].Size = new Size(tabWidth, 16);
                }
            }

            /// <summary>
            /// Creates a gold, bordered, centred label that runs click when pressed. The caller
            /// still passes it to Add, so the next rebuild disposes it.
            /// </summary>
            private MirLabel Button(string text, int x, int y, Action click)
            {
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
                button.Click += (o, e) => click();
                return button;
            }

            /// <summary>
            /// Records the control in _pageControls. Show and ShowDetail dispose controls from this
            /// list, so every page control has to go through here.
            /// </summary>
            private void Add(MirControl control)
            {
                _pageControls.Add(control);
            }

            /// <summary>
            /// List text for a row: odds and name separated by two spaces, plus the quest after two
            /// more spaces only when it is not empty, e.g. "1/200  Sword  Q".
            /// </summary>
            private static string Summary(DropLine row)
            {
                string quest = string.IsNullOrEmpty(row.Quest) ? string.Empty : "  " + row.Quest;
                return (row.Odds ?? string.Empty) + "  " + (row.Name ?? string.Empty) + quest;
            }

            #region parse / normalise

            /// <summary>
            /// Reads file text into _raw, the gold values and _items, adding to them without
            /// clearing them. category is -1 before the first header and after an unknown one, so
            /// those lines go to _raw. It is -2 inside ;Gold and a Headers index otherwise. Known
            /// header lines are dropped because Collect writes them again; unknown header lines are
            /// kept in _raw.
            /// </summary>
            private void Parse(string fileText)
            {
                string[] lines = SplitLines(fileText);
                int category = -1;
                bool goldDone = false;

                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i];
                    string trimmed = line.Trim();

                    // Any trimmed line starting with ';' is treated as a header, so it is never
                    // read as an item.
                    if (trimmed.Length > 0 && trimmed[0] == ';')
                    {
                        int match = MatchHeader(trimmed);
                        if (match == -2)
                        {
                            category = -2;
                        }
                        else if (match >= 0)
                        {
                            category = match;
                        }
                        else
                        {
                            category = -1;
                            _raw.Add(line);
                        }
                        continue;
                    }

                    if (category == -2)
                    {
                        string odds;
                        string amount;
                        // Only the first well-formed gold line is used. Later ones and anything
                        // else in the section go to _raw, so a second gold line moves to the top
                        // of the file on save.
                        if (!goldDone && TryGold(trimmed, out odds, out amount))
                        {
                            _goldOddsValue = odds;
                            _goldAmountValue = amount;
                            goldDone = true;
                        }
                        else
                        {
                            _raw.Add(line);
                        }
                        continue;
                    }

                    DropLine drop;
                    // A drop line under a known header needs at least two words. For example,
                    // "1/50 Gold 100" under ;Potions becomes an item named Gold, because only the
                    // ;Gold section reads gold lines.
                    if (category >= 0 && TryDrop(trimmed, out drop))
                    {
                        _items[category].Add(drop);
                    }
                    else
                    {
                        // Blank lines and lines with fewer than two words also land here, so they
                        // survive a save but move to the top of the file.
                        _raw.Add(line);
                    }
                }
            }

            /// <summary>
            /// Accepts "1/N Gold amount", with the word Gold in any case; for instance, "1/50 gold
            /// 1000" gives odds "50" and amount "1000". It fails on a first word of just "1/" or on
            /// fewer than three words. Words after the amount are ignored, so they are lost on
            /// save.
            /// </summary>
            private static bool TryGold(string trimmed, out string odds, out string amount)
            {
                odds = string.Empty;
                amount = "0";

                if (!trimmed.StartsWith("1/", StringComparison.Ordinal)) return false;

                string[] parts = trimmed.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 3) return false;
                if (!parts[1].Equals("Gold", StringComparison.OrdinalIgnoreCase)) return false;
                if (parts[0].Length < 3) return false;

                odds = parts[0].Substring(2);
                amount = parts[2];
                return true;
            }

            /// <summary>
            /// Splits on spaces with empty entries dropped, so runs of spaces collapse: "1/200
            /// Sword  quest text" gives Odds "1/200", Name "Sword" and Quest "quest text", joined
            /// with single spaces.
            /// </summary>
            private static bool TryDrop(string trimmed, out DropLine drop)
            {
                drop = null;
                if (trimmed.Length == 0) return false;

                string[] parts = trimmed.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2) return false;

                string quest = string.Empty;
                if (parts.Length > 2)
                {
                    quest = string.Join(" ", parts, 2, parts.Length - 2);
                }

                drop = new DropLine
                {
                    Odds = NormalizeOdds(parts[0]),
                    Name = parts[1].Replace(";", string.Empty),
                    Quest = quest.Replace(";", string.Empty),
                };
                return true;
            }

            /// <summary>
            /// Returns -2 for the gold header, the index of the longest matching category header,
            /// or -1 for anything else. ";weapons" and ";WeaponsX" both return -1 because the match
            /// is case-sensitive and must end at a word boundary.
            /// </summary>
            private static int MatchHeader(string trimmed)
            {
                // Gold is checked before the categories, so ";Gold" never reaches the loop.
                if (HeaderIs(trimmed, "Gold")) return -2;

                int best = -1;
                int bestLength = -1;
                for (int i = 0; i < Headers.Length; i++)
                {
                    if (HeaderIs(trimmed, Headers[i]) && Headers[i].Length > bestLength)
                    {
                        best = i;
                        bestLength = Headers[i].Length;
                    }
                }
                return best;
            }

            /// <summary>
            /// True when the line is exactly ";" plus name, or that text followed by whitespace; so
            /// ";Rings extra" matches Rings and ";RingsX" does not.
            /// </summary>
            private static bool HeaderIs(string trimmed, string name)
            {
                string match = ";" + name;
                if (!trimmed.StartsWith(match, StringComparison.Ordinal)) return false;
                if (trimmed.Length == match.Length) return true;
                return char.IsWhiteSpace(trimmed[match.Length]);
            }

            /// <summary>
            /// Brings odds text to the "1/N" form. "1/ 5" gives "1/5", "1/" or empty gives "1/1",
            /// and all digits such as "25" gives "1/25". Anything else, such as "2/5" or "abc",
            /// comes back trimmed but otherwise unchanged.
            /// </summary>
            private static string NormalizeOdds(string text)
            {
                text = (text ?? string.Empty).Trim();

                if (text.StartsWith("1/", StringComparison.Ordinal))
                {
                    string denominator = text.Substring(2).Trim();
                    return denominator.Length == 0 ? "1/1" : ("1/" + denominator);
                }

                if (text.Length == 0) return "1/1";

                for (int i = 0; i < text.Length; i++)
                {
                    if (text[i] < '0' || text[i] > '9') return text;
                }

                return "1/" + text;
            }

            /// <summary>
            /// Strips a leading "1/" and surrounding spaces: "1/10" and "10" both give "10", while
            /// "2/3" is returned as is.
            /// </summary>
            private static string Denominator(string text)
            {
                text = (text ?? string.Empty).Trim();
                if (text.StartsWith("1/", StringComparison.Ordinal))
                {
                    text = text.Substring(2).Trim();
                }
                return text;
            }

            /// <summary>
            /// False for blank text and for text that parses as an unsigned zero, such as "0" or
            /// "000". Text that does not parse as a uint, such as "-5" or "abc", counts as an
            /// amount and is written out.
            /// </summary>
            private static bool HasGoldAmount(string amount)
            {
                if (string.IsNullOrWhiteSpace(amount)) return false;

                uint parsed;
                return !uint.TryParse(amount, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed) || parsed != 0U;
            }

            /// <summary>
            /// Splits text into lines after removing a leading byte-order mark and treating \r\n,
            /// \r and \n alike. One trailing newline is dropped, so "a\nb\n" gives two lines rather
            /// than a third empty one; "a\n\n" still gives "a" and an empty line.
            /// </summary>
            private static string[] SplitLines(string text)
            {
                if (string.IsNullOrEmpty(text)) return new string[0];

                if (text[0] == '\uFEFF') text = text.Substring(1);

                text = text.Replace("\r\n", "\n").Replace('\r', '\n');
                if (text.EndsWith("\n", StringComparison.Ordinal))
                {
                    text = text.Substring(0, text.Length - 1);
                }
                if (text.Length == 0) return new string[0];

                return text.Split('\n');
            }

            #endregion
        }

        #endregion

        #region Quest editor

        private sealed partial class QuestTaskEditor : MirControl
        {
            /// <summary>
            /// The order matches the four tabs made in the constructor, and Show uses the value as
            /// a tab index.
            /// </summary>
            private enum Page
            {
                Info,
                Description,
                Tasks,
                Rewards,
            }

            /// <summary>
            /// One loaded field in its original position. Collect walks these in order, so the
            /// output keeps the input's order and types. List is set from IsListKey and keeps list
            /// fields off the Info page.
            /// </summary>
            private sealed class Slot
            {
                public string Name;
                public string Type;
                public bool List;
            }

            private readonly List<Slot> _slots = new List<Slot>();
            /// <summary>
            /// Plain values, keyed by field name.
            /// </summary>
            private readonly Dictionary<string, string> _scalars = new Dictionary<string, string>(StringComparer.Ordinal);
            /// <summary>
            /// Free-text lists shown on the Description page, one string per line; edits change
            /// these lists in place.
            /// </summary>
            private readonly Dictionary<string, List<string>> _text = new Dictionary<string, List<string>>(StringComparer.Ordinal);
            /// <summary>
            /// Row lists for the Tasks and Rewards pages, with each row an array of column values.
            /// </summary>
            private readonly Dictionary<string, List<string[]>> _rows = new Dictionary<string, List<string[]>>(StringComparer.Ordinal);
            /// <summary>
            /// Selected index per list key. It survives page rebuilds, while the controls do not.
            /// </summary>
            private readonly Dictionary<string, int> _selected = new Dictionary<string, int>(StringComparer.Ordinal);
            private readonly List<MirControl> _pageControls = new List<MirControl>();
            private readonly MirLabel[] _tabs = new MirLabel[4];

            private Page _page;
            /// <summary>
            /// The task and reward kind being shown. These are kept across page switches and reset
            /// by Load.
            /// </summary>
            private string _taskKey = "KillTasks";
            private string _rewardKey = "FixedRewards";

            /// <summary>
            /// Builds the four page tabs, 96 pixels apart along the top.
            /// </summary>
            public QuestTaskEditor()
            {
                string[] titles = new string[] { "Info", "Description", "Tasks", "Rewards" };
                for (int i = 0; i < titles.Length; i++)
                {
                    // The loop index is copied, so each click handler captures its own page rather
                    // than the shared loop variable.
                    int page = i;
                    _tabs[i] = new MirLabel
                    {
                        Parent = this,
                        Location = new Point(4 + (i * 96), 0),
                        Size = new Size(92, 18),
                        ForeColour = Color.Gold,
                        BackColour = Color.FromArgb(255, 55, 50, 40),
                        Border = true,
                        BorderColour = Color.FromArgb(255, 120, 100, 60),
                        Text = titles[i],
                        DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    };
                    _tabs[i].Click += (o, e) => Show((Page)page);
                }
            }

            #region load/collect

            /// <summary>
            /// Replaces all state with the given (name, type, value) fields and opens the Info
            /// page. A null name becomes empty and a null type becomes "string". Each value goes to
            /// one store: text lists, row lists or scalars. With a duplicate name, both slots are
            /// kept but the store holds the later value, so Collect writes that value for both.
            /// </summary>
            public void Load(IEnumerable<ValueTuple<string, string, string>> fields)
            {
                _slots.Clear();
                _scalars.Clear();
                _text.Clear();
                _rows.Clear();
                _selected.Clear();
                _taskKey = "KillTasks";
                _rewardKey = "FixedRewards";

                // A null sequence leaves the editor empty, still showing Info.
                if (fields != null)
                {
                    foreach (ValueTuple<string, string, string> field in fields)
                    {
                        string name = field.Item1 ?? string.Empty;
                        Slot row = new Slot { Name = name, Type = field.Item2 ?? "string", List = IsListKey(name) };
                        _slots.Add(row);

                        if (IsTextList(name))
                        {
                            _text[name] = SplitText(field.Item3);
                        }
                        else if (IsRowList(name))
                        {
                            _rows[name] = SplitRows(name, field.Item3);
                        }
                        else
                        {
                            _scalars[name] = field.Item3 ?? string.Empty;
                        }
                    }
                }

                Show(Page.Info);
            }

            /// <summary>
            /// Rebuilds the field list in Load order, one entry per slot, taking each value from
            /// the store it was loaded into and joining lists back into text. A scalar slot with no
            /// stored value is written as an empty string.
            /// </summary>
            public List<ValueTuple<string, string, string>> Collect()
            {
                List<ValueTuple<string, string, string>> result = new List<ValueTuple<string, string, string>>(_slots.Count);

                for (int i = 0; i < _slots.Count; i++)
                {
                    Slot row = _slots[i];
                    string value;

                    if (IsTextList(row.Name) && _text.ContainsKey(row.Name))
                    {
                        value = JoinText(_text[row.Name]);
                    }
                    else if (IsRowList(row.Name) && _rows.ContainsKey(row.Name))
                    {
                        value = JoinRows(row.Name, _rows[row.Name]);
                    }
                    else
                    {
                        string text;
                        value = _scalars.TryGetValue(row.Name, out text) ? (text ?? string.Empty) : string.Empty;
                    }

                    result.Add(new ValueTuple<string, string, string>(row.Name, row.Type ?? "string", value));
                }

                return result;
            }

            #endregion

            #region paging

            /// <summary>
            /// Changes page by disposing every control in _pageControls, highlighting the tab at
            /// (int)page and building the page anew. Selection survives because it lives in
            /// _selected.
            /// </summary>
            private void Show(Page page)
            {
                _page = page;

                for (int i = 0; i < _pageControls.Count; i++)
                {
                    _pageControls[i].Dispose();
                }
                _pageControls.Clear();

                for (int i = 0; i < _tabs.Length; i++)
                {
                    _tabs[i].BackColour = (i == (int)page) ? Color.FromArgb(255, 90, 70, 30) : Color.FromArgb(255, 55, 50, 40);
                }

                switch (page)
                {
                    case Page.Info:
                        ShowInfo();
                        break;
                    case Page.Description:
                        ShowDescription();
                        break;
                    case Page.Tasks:
                        ShowTasks();
                        break;
                    case Page.Rewards:
                        ShowRewards();
                        break;
                }
            }

            #endregion

            #region Info

            /// <summary>
            /// Lists the scalar fields for the Info page: non-list slot names without duplicates.
            /// Names found in InfoFirst come first in InfoFirst order, and the rest follow in Load
            /// order. For instance, if InfoFirst were { "Name", "Group" } and the slots were Level,
            /// Group, Name, the result would be Name, Group, Level.
            /// </summary>
            private List<string> InfoKeys()
            {
                HashSet<string> present = new HashSet<string>(StringComparer.Ordinal);
                List<string> generated = new List<string>();

                for (int i = 0; i < _slots.Count; i++)
                {
                    if (_slots[i].List) continue;
                    if (present.Add(_slots[i].Name)) generated.Add(_slots[i].Name);
                }

                List<string> ordered = new List<string>();
                HashSet<string> placed = new HashSet<string>(StringComparer.Ordinal);

                for (int i = 0; i < InfoFirst.Length; i++)
                {
                    if (!present.Contains(InfoFirst[i])) continue;
                    ordered.Add(InfoFirst[i]);
                    placed.Add(InfoFirst[i]);
                }

                for (int i = 0; i < generated.Count; i++)
                {
                    if (!placed.Contains(generated[i])) ordered.Add(generated[i]);
                }

                return ordered;
            }

            /// <summary>
            /// Lays out one label and box per key, filling a column top to bottom before moving to
            /// the next. Two columns are used only with more than 8 keys and a width of at least
            /// 480. For example, 11 keys at width 600 give 2 columns, 6 keys per column and a
            /// column width of 296, so the seventh key goes to x 300, y 24.
            /// </summary>
            private void ShowInfo()
            {
                List<string> keys = InfoKeys();

                int columns = (keys.Count <= 8 || Size.Width < 480) ? 1 : 2;
                int perColumn = Math.Max(1, (keys.Count + columns - 1) / columns);
                int columnWidth = Math.Max(160, (Size.Width - 8) / columns);

                for (int i = 0; i < keys.Count; i++)
                {
                    int column = i / perColumn;
                    int row = i % perColumn;
                    TextField(keys[i], 4 + (column * columnWidth), 24 + (row * 22), columnWidth);
                }
            }

            #endregion

            #region Description

            /// <summary>
            /// Shows one editable column per free-text list that was loaded, in TextKeys order with
            /// the matching TextTitles. With none loaded, only the tabs remain.
            /// </summary>
            private void ShowDescription()
            {
                List<string> keys = new List<string>();
                List<string> titles = new List<string>();

                for (int i = 0; i < TextKeys.Length; i++)
                {
                    if (!_text.ContainsKey(TextKeys[i])) continue;
                    keys.Add(TextKeys[i]);
                    titles.Add(TextTitles[i]);
                }

                if (keys.Count == 0)
                {
                    return;
                }

                int gap = 8;
                // The columns share the width minus margins and 8-pixel gaps, never below 120:
                // width 600 with two lists gives (600 - 8 - 8) / 2 = 292.
                int width = Math.Max(120, (Size.Width - 8 - (gap * (keys.Count - 1))) / keys.Count);

                for (int c = 0; c < keys.Count; c++)
                {
                    LineColumn(keys[c], titles[c], 4 + (c * (width + gap)), width);
                }
            }

            #endregion

            #region Tasks / Rewards

            /// <summary>
            /// KindBar returns null when no task kind was loaded, which leaves the page with only
            /// the tabs; otherwise the chosen kind's rows are listed.
            /// </summary>
            private void ShowTasks()
            {
                _taskKey = KindBar(TaskKeys, TaskTitles, _taskKey, key => _taskKey = key);
                if (_taskKey == null) return;
                RowList(_taskKey);
            }

            private void ShowRewards()
            {
                _rewardKey = KindBar(RewardKeys, RewardTitles, _rewardKey, key => _rewardKey = key);
                if (_rewardKey == null) return;
                RowList(_rewardKey);
            }

            /// <summary>
            /// Draws one tab per key present in _rows, 72 pixels apart at y 22. It returns current
            /// when that key is present, otherwise the first present key, or null if none is.
            /// titles must run parallel to keys. A tab click stores the key through pick and
            /// rebuilds the same page.
            /// </summary>
            private string KindBar(string[] keys, string[] titles, string current, Action<string> pick)
            {
                string selected = null;
                for (int i = 0; i < keys.Length; i++)
                {
                    if (!_rows.ContainsKey(keys[i])) continue;
                    if (selected == null || keys[i] == current) selected = keys[i];
                }

                int column = 0;
                for (int i = 0; i < keys.Length; i++)
                {
                    if (!_rows.ContainsKey(keys[i])) continue;

                    string captured = keys[i];
                    bool active = captured == selected;

                    MirLabel tab = new MirLabel
                    {
                        Parent = this,
                        Location = new Point(4 + (column * 72), 22),
                        Size = new Size(68, 18),
                        ForeColour = Color.Gold,
                        BackColour = active ? Color.FromArgb(255, 90, 70, 30) : Color.FromArgb(255, 55, 50, 40),
                        Border = true,
                        BorderColour = Color.FromArgb(255, 120, 100, 60),
                        Text = titles[i],
                        DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    };
                    tab.Click += (o, e) =>
                    {
                        pick(captured);
                        Show(_page);
                    };
                    Add(tab);
                    column++;
                }

                return selected;
            }

            /// <summary>
            /// Builds one free-text column with the title at y 24, the line list below it, an edit
            /// box for the selected line near the bottom, and Add and Remove buttons. lines is the
            /// list held in _text, so edits change the data directly.
            /// </summary>
            private void LineColumn(string key, string title, int x, int width)
            {
                Add(new MirLabel
                {
                    Parent = this,
                    Location = new Point(x, 24),
                    Size = new Size(width, 18),
                    ForeColour = Color.Gold,
                    Text = title,
                });

                List<string> lines = _text[key];
                int selected = Clamp(key, lines.Count);

                ScrollText list = new ScrollText
                {
                    Parent = this,
                    Location = new Point(x, 44),
                    Size = new Size(width, Math.Max(40, Size.Height - 110)),
                    LineColour = Color.White,
                };
                list.ShowText(LineSummary(lines), false);

                MirTextBox box = new MirTextBox
                {
                    Parent = this,
                    Location = new Point(x, Math.Max(66, Size.Height - 62)),
                    Size = new Size(width, 18),
                    MaxLength = 800,
                    ForeColour = Color.White,
                    CanLoseFocus = true,
                    Text = selected >= 0 ? lines[selected] : string.Empty,
                };

                // Writes to the line selected when the event fires. When CleanDescription changes
                // the text, the cleaned text is put back into the box and nothing is stored on
                // this pass. A value is stored only once the box text needs no cleaning, and the
                // list is then refreshed.
                box.TextBox.TextChanged += (o, e) =>
                {
                    int index = Selected(key);
                    if (index < 0 || index >= lines.Count) return;

                    string text = CleanDescription(box.Text);
                    if (text != (box.Text ?? string.Empty))
                    {
                        box.Text = text;
                        return;
                    }

                    lines[index] = text;
                    list.Text = LineSummary(lines);
                };

                // Selecting a line loads it into the box, and that assignment runs the handler
                // above, which stores the same cleaned text back.
                list.Click += (o, e) =>
                {
                    int hit = list.HitLine(CMain.MPoint);
                    if (hit < 0 || hit >= lines.Count) return;

                    _selected[key] = hit;
                    box.Text = lines[hit] ?? string.Empty;
                };

                Add(list);
                Add(box);

                // A new empty line is appended and its index stored as this key's selection before
                // the page is rebuilt.
                Add(Button("Add", x, Size.Height - 22, () =>
                {
                    lines.Add(string.Empty);
                    _selected[key] = lines.Count - 1;
                    Show(_page);
                }));

                // Removing clears the selection for this key and rebuilds the page.
                Add(Button("Remove", x + 64, Size.Height - 22, () =>
                {
                    int index = Selected(key);
                    if (index < 0 || index >= lines.Count) return;
                    lines.RemoveAt(index);
                    _selected[key] = -1;
                    Show(_page);
                }));
            }

            #endregion

            #region row lists (Tasks / Rewards)

            /// <summary>
            /// Detail boxes start to the right of the 200-pixel list at x 4, and rows start at y
            /// 46, below the kind tabs at y 22.
            /// </summary>
            private const int DetailLeft = 214;
            private const int TaskTop = 46;

            /// <summary>
            /// Lists the rows of one task or reward kind, with Add and Remove buttons; rows is the
            /// live list in _rows. The detail fields open at once when Selected(key) is not
            /// negative.
            /// </summary>
            private void RowList(string key)
            {
                List<string[]> rows = _rows[key];
                Clamp(key, rows.Count);

                ScrollText list = new ScrollText
                {
                    Parent = this,
                    Location = new Point(4, TaskTop),
                    Size = new Size(200, Math.Max(40, Size.Height - TaskTop - 28)),
                    LineColour = Color.White,
                };

                List<string> lines = new List<string>();
                for (int i = 0; i < rows.Count; i++)
                {
                    lines.Add(Summary(key, rows[i]));
                }
                list.ShowText(lines.Count == 0 ? "(none)" : string.Join("\r\n", lines), false);

                list.Click += (o, e) =>
                {
                    int hit = list.HitLine(CMain.MPoint);
                    if (hit < 0 || hit >= rows.Count) return;

                    _selected[key] = hit;
                    ShowRowDetail(key);
                };

                Add(list);

                // The new row from NewRow is stored as the selection before the rebuild, so the
                // rebuilt page can open its fields.
                Add(Button("Add", 4, Size.Height - 22, () =>
                {
                    rows.Add(NewRow(key));
                    _selected[key] = rows.Count - 1;
                    Show(_page);
                }));

                Add(Button("Remove", 70, Size.Height - 22, () =>
                {
                    int index = Selected(key);
                    if (index < 0 || index >= rows.Count) return;
                    rows.RemoveAt(index);
                    _selected[key] = -1;
                    Show(_page);
                }));

                if (Selected(key) >= 0)
                {
                    ShowRowDetail(key);
                }
            }

            /// <summary>
            /// Replaces the detail area, meaning controls at or below TaskTop and at or right of
            /// DetailLeft, with a label and box for each column in Columns(key). The list, the
            /// buttons and the kind tabs lie outside that area and stay. Column c sits at y 46 + c
            /// * 22, so the third column is at y 90.
            /// </summary>
            private void ShowRowDetail(string key)
            {
                for (int i = _pageControls.Count - 1; i >= 0; i--)
                {
                    if (_pageControls[i].Location.Y < TaskTop) continue;
                    if (_pageControls[i].Location.X < DetailLeft) continue;
                    _pageControls[i].Dispose();
                    _pageControls.RemoveAt(i);
                }

                List<string[]> rows = _rows[key];
                int index = Selected(key);
                if (index < 0 || index >= rows.Count) return;

                string[] cols = Columns(key);
                string[] row = rows[index];

                for (int c = 0; c < cols.Length; c++)
                {
                    int y = TaskTop + (c * 22);

                    Add(new MirLabel
                    {
                        Parent = this,
                        Location = new Point(DetailLeft, y),
                        Size = new Size(90, 18),
                        ForeColour = Color.White,
                        Text = cols[c],
                    });

                    int column = c;
                    // Free-text columns allow 400 characters and are cleaned with StripFreeText;
                    // the rest allow 12 and use StripDelims.
                    bool text = TextColumn(key, column);

                    // A row shorter than the column list shows empty boxes for the missing
                    // columns.
                    MirTextBox box = new MirTextBox
                    {
                        Parent = this,
                        Location = new Point(DetailLeft + 94, y),
                        Size = new Size(Math.Max(60, Size.Width - (DetailLeft + 94) - 10), 18),
                        MaxLength = text ? 400 : 12,
                        ForeColour = Color.White,
                        CanLoseFocus = true,
                        Text = column < row.Length ? (row[column] ?? string.Empty) : string.Empty,
                    };

                    // Uses the same clean-then-store pattern as the description box: cleaned text
                    // goes back into the box without being stored, and only clean text is written
                    // into the selected row. Edits to a column beyond the row's length are not
                    // kept.
                    box.TextBox.TextChanged += (o, e) =>
                    {
                        int current = Selected(key);
                        if (current < 0 || current >= rows.Count) return;

                        string value = box.Text ?? string.Empty;
                        string clean = text ? StripFreeText(value) : StripDelims(value);
                        if (clean != value)
                        {
                            box.Text = clean;
                            return;
                        }

                        string[] target = rows[current];
                        if (column >= target.Length) return;
                        target[column] = clean;
                    };

                    Add(box);
                }
            }

            #endregion

            #region fields

            /// <summary>
            /// Adds one label and box for a scalar field. The box writes every change straight into
            /// _scalars without cleaning, so Collect returns exactly what was typed.
            /// </summary>
            private void TextField(string key, int x, int y, int width)
            {
                Add(new MirLabel
                {
                    Parent = this,
                    Location = new Point(x, y),
                    Size = new Size(104, 18),
                    ForeColour = Color.White,
                    Text = LabelFor(key),
                });

                string text;
                MirTextBox box = new MirTextBox
                {
                    Parent = this,
                    Location = new Point(x + 108, y),
                    Size = new Size(Math.Max(40, width - 116), 18),
                    MaxLength = 200,
                    ForeColour = Color.White,
                    CanLoseFocus = true,
                    Text = _scalars.TryGetValue(key, out text) ? (text ?? string.Empty) : string.Empty,
                };

                string captured = key;
                box.TextBox.TextChanged += (o, e) => _scalars[captured] = box.Text ?? string.Empty;
                Add(box);
            }

            #endregion
        }

        #endregion
    }
}
