/*
 * Declares the static data and small types of a nested shop record editor, and a complete tabbed
 * editor for skill records. The skill editor loads name/type/value fields into an ordered slot
 * list and a value dictionary, skipping repeated names. Each page switch disposes the previous
 * page's controls and lays out fixed-position text boxes and a toggle, bound to dictionary
 * entries. Names that no fixed page covers are listed on an optional More page. Collect returns
 * every slot in load order with its current value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirScenes;
using Client.MirScenes.Dialogs;

namespace Client.MirScenes.Dialogs
{
    public sealed partial class ServerWindowDialog
    {
        private sealed partial class ShopRecordEditor : MirControl
        {
            /// <summary>
            /// Ten field specs pairing a key with a caption and a kind: seven text fields followed
            /// by three checks.
            /// </summary>
            private static readonly Spec[] Primary = new Spec[]
            {
                new Spec("GoldPrice", "Gold Price", SpecKind.Text),
                new Spec("CreditPrice", "Credit Price", SpecKind.Text),
                new Spec("Count", "Count", SpecKind.Text),
                new Spec("Class", "Class Section", SpecKind.Text),
                new Spec("Category", "Category", SpecKind.Text),
                new Spec("Stock", "Stock", SpecKind.Text),
                new Spec("iStock", "Player Limit", SpecKind.Check),
                new Spec("Deal", "Sale Item", SpecKind.Check),
                new Spec("TopItem", "Top Item", SpecKind.Check),
                new Spec("ItemIndex", "Item", SpecKind.Text),
            };

            /// <summary>
            /// Name and type of one loaded field.
            /// </summary>
            private sealed class Slot
            {
                public string Name, Type;
            }

            /// <summary>
            /// Immutable key, caption and kind for one entry of the Primary table.
            /// </summary>
            private readonly struct Spec
            {
                public readonly string Key;
                public readonly string Label;
                public readonly SpecKind Kind;
                public Spec(string key, string label, SpecKind kind) { Key = key; Label = label; Kind = kind; }
            }

            /// <summary>
            /// Has the same three members as Spec.
            /// </summary>
            private readonly struct Row
            {
                public readonly string Key;
                public readonly string Label;
                public readonly SpecKind Kind;
                public Row(string key, string label, SpecKind kind) { Key = key; Label = label; Kind = kind; }
            }

            /// <summary>
            /// The three kinds a Spec or Row can carry.
            /// </summary>
            private enum SpecKind { Text, Check, Label }
        }

        /// <summary>
        /// Fixed 700 x 360 editor with Basics, Disable and More tabs. Unlike the NPC editor, it has
        /// no write gate and keeps its current page across loads.
        /// </summary>
        private sealed class MagicRecordEditor : MirControl
        {
            private sealed class Slot
            {
                public string Name, Type;
            }

            /// <summary>
            /// The values match the tab indices that the constructor casts from.
            /// </summary>
            private enum Page { Basics, Disable, More }

            /// <summary>
            /// Names handled by the Basics and Disable pages. Loading any other name turns on the
            /// More tab.
            /// </summary>
            private static readonly HashSet<string> Known = new HashSet<string>(StringComparer.Ordinal)
            {
                "Name", "Icon", "Index",
                "Level1", "Level2", "Level3", "Need1", "Need2", "Need3",
                "BaseCost", "LevelCost", "DelayBase", "DelayReduction", "Range",
                "PowerBase", "PowerBonus", "MPowerBase", "MPowerBonus",
                "MultiplierBase", "MultiplierBonus", "Disabled",
            };

            private const int AreaWidth = 700;
            private const int AreaHeight = 360;

            /// <summary>
            /// True when at least one loaded name is outside Known.
            /// </summary>
            private bool _more;
            private Page _page = Page.Basics;
            private readonly List<Slot> _slots = new List<Slot>();
            private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.Ordinal);
            private readonly List<MirControl> _pageControls = new List<MirControl>();
            private readonly MirLabel[] _tabs = new MirLabel[3];

            /// <summary>
            /// Tabs sit at x = 4, 80 and 156, each 72 px wide. Show runs here with no values
            /// loaded, so every TextField returns early and every Title check fails, leaving the
            /// page empty.
            /// </summary>
            public MagicRecordEditor()
            {
                Size = new Size(AreaWidth, AreaHeight);
                string[] names = { "Basics", "Disable", "More" };
                for (int i = 0; i < names.Length; i++)
                {
                    int page = i;
                    _tabs[i] = new MirLabel
                    {
                        Parent = this, Location = new Point(4 + i * 76, 0), Size = new Size(72, 18),
                        ForeColour = Color.Gold, BackColour = Color.FromArgb(255, 55, 50, 40),
                        Border = true, BorderColour = Color.FromArgb(255, 120, 100, 60), Text = names[i],
                        DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    };
                    _tabs[i].Click += (o, e) => Show((Page)page);
                }

                _tabs[2].Visible = false;
                Show(Page.Basics);
            }

            /// <summary>
            /// Only the first occurrence of a name is kept, so repeated names produce one slot and
            /// one value each. A null name or value becomes an empty string.
            /// </summary>
            public void Load(IEnumerable<(string Name, string Type, string Value)> fields)
            {
                _slots.Clear();
                _values.Clear();
                _more = false;
                if (fields != null)
                    foreach ((string Name, string Type, string Value) in fields)
                    {
                        string name = Name ?? string.Empty;
                        if (_values.ContainsKey(name))
                            continue;

                        _slots.Add(new Slot { Name = name, Type = Type });
                        _values[name] = Value ?? string.Empty;
                        if (!Known.Contains(name))
                            _more = true;
                    }

                _tabs[2].Visible = _more;
                // The current page is kept across loads unless it is More and the new record has
                // no extra names.
                if (!_more && _page == Page.More)
                    _page = Page.Basics;

                Show(_page);
            }

            /// <summary>
            /// Returns one tuple per unique loaded name, in load order, with a missing or null
            /// value given as an empty string.
            /// </summary>
            public List<(string Name, string Type, string Value)> Collect()
            {
                var result = new List<(string, string, string)>(_slots.Count);
                for (int i = 0; i < _slots.Count; i++)
                {
                    Slot slot = _slots[i];
                    string value;
                    if (!_values.TryGetValue(slot.Name, out string current))
                        value = string.Empty;
                    else
                        value = current ?? string.Empty;
                    result.Add((slot.Name, slot.Type, value));
                }

                return result;
            }

            /// <summary>
            /// Disposes and rebuilds the page on every call, including calls from Load.
            /// </summary>
            private void Show(Page page)
            {
                _page = page;
                for (int i = 0; i < _pageControls.Count; i++)
                    _pageControls[i].Dispose();
                _pageControls.Clear();

                for (int i = 0; i < _tabs.Length; i++)
                    _tabs[i].BackColour = i == (int)page
                        ? Color.FromArgb(255, 90, 70, 30) : Color.FromArgb(255, 55, 50, 40);

                switch (page)
                {
                    case Page.Basics: ShowBasics(); break;
                    case Page.Disable: ShowDisable(); break;
                    case Page.More: ShowMore(); break;
                }
            }

            /// <summary>
            /// Fixed positions with TextField arguments in the order key, caption, x, y, label
            /// width, box width. Example: Name has a 78 px caption and a 110 px box at x = 4 + 78 +
            /// 4 = 86. Missing keys are skipped and leave blank spots rather than shifting the
            /// fields below.
            /// </summary>
            private void ShowBasics()
            {
                // Start of the second column: at 700 it is 350, and never left of the icon box
                // (which ends at 332).
                int half = Math.Max(340, WidthOf() / 2);
                TextField("Name", "Skill name", 4, 24, 78, 110);
                TextField("Icon", "Skill icon", 210, 24, 70, 48);
                if (_values.TryGetValue("Index", out string index))
                    Add(new MirLabel
                    {
                        Parent = this, Location = new Point(half, 24), Size = new Size(160, 18),
                        ForeColour = Color.White, Text = IndexCaption(index),
                    });

                // Each heading appears only if at least one field of its group was loaded.
                if (Has("Level1", "Level2", "Level3", "Need1", "Need2", "Need3"))
                    Title("Skill level increase requirements", 4, 50);
                if (Has("BaseCost", "LevelCost"))
                    Title("MP usage", half, 50);

                TextField("Level1", "Level 1", 4, 72, 52, 44);
                TextField("Need1", "Points 1", 116, 72, 62, 44);
                TextField("Level2", "Level 2", 4, 94, 52, 44);
                TextField("Need2", "Points 2", 116, 94, 62, 44);
                TextField("Level3", "Level 3", 4, 116, 52, 44);
                TextField("Need3", "Points 3", 116, 116, 62, 44);

                TextField("BaseCost", "Base mp usage", half, 72, 156, 64);
                TextField("LevelCost", "MP increase each level", half, 94, 156, 64);

                if (Has("DelayBase", "DelayReduction", "Range"))
                    Title("Delay (in milliseconds!)", 4, 146);
                if (Has("PowerBase", "PowerBonus", "MPowerBase", "MPowerBonus", "MultiplierBase", "MultiplierBonus"))
                    Title("Damage settings", half, 146);

                TextField("DelayBase", "Base delay", 4, 168, 148, 70);
                TextField("DelayReduction", "Decrease / skill level", 4, 190, 148, 70);
                TextField("Range", "Range (0 No limit)", 4, 212, 148, 70);

                TextField("PowerBase", "Minimum base damage:", half, 168, 236, 64);
                TextField("PowerBonus", "Maximum base damage", half, 190, 236, 64);
                TextField("MPowerBase", "Minimum skill lvl 3 damage:", half, 212, 236, 64);
                TextField("MPowerBonus", "Maximum skill lvl 3 damage", half, 234, 236, 64);
                TextField("MultiplierBase", "Damage multiplyer base", half, 256, 236, 64);
                TextField("MultiplierBonus", "Damage multiplyer boost/skilllvl", half, 278, 236, 64);
            }

            /// <summary>
            /// Shows nothing unless the record has a Disabled field. Clicks flip the stored text
            /// between "true" and "false", and the label's mark is updated to match.
            /// </summary>
            private void ShowDisable()
            {
                if (!_values.ContainsKey("Disabled"))
                    return;

                bool enabled = IsOn(_values["Disabled"]);
                var label = new MirLabel
                {
                    Parent = this, Location = new Point(8, 28), Size = new Size(160, 18),
                    ForeColour = Color.White, Text = (enabled ? "[x] " : "[ ] ") + "Disabled",
                };
                label.Click += (o, e) =>
                {
                    if (!_values.ContainsKey("Disabled"))
                        return;

                    bool next = !IsOn(_values["Disabled"]);
                    _values["Disabled"] = next ? "true" : "false";
                    label.Text = (next ? "[x] " : "[ ] ") + "Disabled";
                };
                Add(label);
            }

            /// <summary>
            /// Rebuilds the extra names from the slots on each call, in load order. At a width of
            /// 700: half = 350, caption width = max(80, 175) = 175, box width = max(40, 350 - 175 -
            /// 16) = 159. Item 3 lands in column 1, row 1, at x = 354, y = 46.
            /// </summary>
            private void ShowMore()
            {
                var more = new List<string>();
                for (int i = 0; i < _slots.Count; i++)
                    if (!Known.Contains(_slots[i].Name))
                        more.Add(_slots[i].Name);

                int full = WidthOf();
                int half = full / 2;
                int labelWidth = Math.Max(80, half / 2);
                int boxWidth = Math.Max(40, half - labelWidth - 16);
                for (int i = 0; i < more.Count; i++)
                {
                    int column = i % 2;
                    int row = i / 2;
                    // The name serves as both the key and the caption.
                    TextField(more[i], more[i], 4 + column * half, 24 + row * 22, labelWidth, boxWidth);
                }
            }

            /// <summary>
            /// Gold heading that sizes itself to its text.
            /// </summary>
            private void Title(string text, int x, int y)
            {
                Add(new MirLabel
                {
                    Parent = this, Location = new Point(x, y), AutoSize = true, ForeColour = Color.Gold, Text = text,
                });
            }

            /// <summary>
            /// Skips keys that were not loaded. The box sits 4 px right of the caption and takes up
            /// to 200 characters, and every change is written straight into the dictionary.
            /// </summary>
            private void TextField(string key, string caption, int x, int y, int labelWidth, int boxWidth)
            {
                if (!_values.ContainsKey(key))
                    return;

                Add(new MirLabel
                {
                    Parent = this, Location = new Point(x, y), Size = new Size(labelWidth, 18),
                    ForeColour = Color.White, Text = caption,
                });
                var box = new MirTextBox
                {
                    Parent = this, Location = new Point(x + labelWidth + 4, y), Size = new Size(boxWidth, 18),
                    BackColour = Color.Black, ForeColour = Color.White, MaxLength = 200,
                    CanLoseFocus = true, Text = _values[key] ?? string.Empty,
                };
                string captured = key;
                box.TextBox.TextChanged += (o, e) =>
                {
                    if (_values.ContainsKey(captured))
                        _values[captured] = box.Text ?? string.Empty;
                };
                Add(box);
            }

            /// <summary>
            /// True as soon as any one of the keys was loaded.
            /// </summary>
            private bool Has(params string[] keys)
            {
                for (int i = 0; i < keys.Length; i++)
                    if (_values.ContainsKey(keys[i]))
                        return true;
                return false;
            }

            private void Add(MirControl control)
            {
                _pageControls.Add(control);
            }

            /// <summary>
            /// The constructor sets the width to 700. Anything narrower than 640 is treated as 700.
            /// </summary>
            private int WidthOf()
            {
                return Size.Width >= 640 ? Size.Width : AreaWidth;
            }

            /// <summary>
            /// Numeric text is normalised by parsing, so "+05" becomes "Index 5". Other text is
            /// shown as it is.
            /// </summary>
            private static string IndexCaption(string value)
            {
                if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int index))
                    return "Index " + index.ToString(CultureInfo.InvariantCulture);
                return "Index " + (value ?? string.Empty);
            }

            /// <summary>
            /// "true" in any letter case, or exactly "1", counts as on. Null, empty and any other
            /// text count as off.
            /// </summary>
            private static bool IsOn(string value)
            {
                if (string.IsNullOrEmpty(value))
                    return false;
                return value.Equals("true", StringComparison.OrdinalIgnoreCase) || value == "1";
            }
        }
    }
}
