/*
 * Lets a user edit one record, given as an ordered list of name/type/value fields, through a
 * tabbed panel of labels, text boxes and click toggles. Load copies the fields into a slot list
 * that keeps their order and into a dictionary of current values. Load also splits the Location
 * field into separate X and Y strings. Each tab switch disposes the previous page's controls and
 * builds new ones from the dictionary, and their change handlers write edits back into it. Collect
 * then rebuilds the list in the original order, joining X and Y back into Location.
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
        /// <summary>
        /// Shows recognised names on fixed Info and Visibility layouts and every other name on the
        /// More page, filling grid cells only for the fields that are present.
        /// </summary>
        private sealed class NpcRecordEditor : MirControl
        {
            /// <summary>
            /// Keeps each field's name and type in load order so that Collect can return the fields
            /// in the same order they came in.
            /// </summary>
            private sealed class Slot
            {
                public string Name, Type;
            }

            /// <summary>
            /// The numeric values 0, 1 and 2 double as tab indices: the constructor casts the loop
            /// index to Page, and Show compares each tab index with (int)page.
            /// </summary>
            private enum Page { Info, Visibility, More }

            /// <summary>
            /// Names laid out on the Info or Visibility pages. Location is listed here but is
            /// handled separately by ReadLocation. Any other name is put on the More page.
            /// </summary>
            private static readonly HashSet<string> KnownKeys = new HashSet<string>(StringComparer.Ordinal)
            {
                "Index", "FileName", "Name", "MapIndex", "Location", "Image", "Rate", "Conquest",
                "BigMapIcon", "ShowOnBigMap", "CanTeleportTo", "CollectQuestIndexes", "FinishQuestIndexes",
                "MinLev", "MaxLev", "ClassRequired", "DayofWeek", "FlagNeeded", "TimeVisible",
                "HourStart", "MinuteStart", "HourEnd", "MinuteEnd",
            };

            private Page _page = Page.Info;
            /// <summary>
            /// Gate for the text box change handlers. Show clears it while the old page's controls
            /// are disposed.
            /// </summary>
            private bool _accept;
            /// <summary>
            /// Load does not skip repeated names, so one name can occupy several slots. All of them
            /// share a single dictionary entry, holding the last loaded value.
            /// </summary>
            private readonly List<Slot> _slots = new List<Slot>();
            private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.Ordinal);
            /// <summary>
            /// Names outside KnownKeys, without duplicates, in the order they were first seen.
            /// </summary>
            private readonly List<string> _more = new List<string>();
            /// <summary>
            /// Controls of the current page only. The tab labels are not in this list and survive
            /// page switches.
            /// </summary>
            private readonly List<MirControl> _pageControls = new List<MirControl>();
            private readonly MirLabel[] _tabs = new MirLabel[3];
            /// <summary>
            /// Raw Location text, returned unchanged by LocationText when the X or Y text does not
            /// parse.
            /// </summary>
            private string _locationOriginal = string.Empty;
            private string _fromX = string.Empty;
            private string _fromY = string.Empty;

            /// <summary>
            /// Places the tabs left to right with a 4 px gap between them. The widths 72, 100 and
            /// 72 put them at x = 4, 80 and 184. No page content is built until Load calls Show.
            /// </summary>
            public NpcRecordEditor()
            {
                string[] names = { "Info", "Visibility", "More" };
                int[] widths = { 72, 100, 72 };
                int x = 4;
                for (int i = 0; i < names.Length; i++)
                {
                    // Copying the value into a per-iteration local gives each click handler its
                    // own page.
                    Page page = (Page)i;
                    _tabs[i] = new MirLabel
                    {
                        Parent = this, Location = new Point(x, 0), Size = new Size(widths[i], 18),
                        ForeColour = Color.Gold, BackColour = Color.FromArgb(255, 55, 50, 40),
                        Border = true, BorderColour = Color.FromArgb(255, 120, 100, 60), Text = names[i],
                        DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                    };
                    _tabs[i].Click += (o, e) => Show(page);
                    x += widths[i] + 4;
                }

                // The More tab stays hidden until Load finds a field that no fixed page shows.
                _tabs[2].Visible = false;
            }

            /// <summary>
            /// Replaces all state from the given fields. A null sequence leaves an empty editor,
            /// and a null name or value becomes an empty string. After loading, the editor always
            /// returns to the Info page.
            /// </summary>
            public void Load(IEnumerable<(string Name, string Type, string Value)> fields)
            {
                _slots.Clear();
                _values.Clear();
                _more.Clear();
                _locationOriginal = string.Empty;
                _fromX = string.Empty;
                _fromY = string.Empty;
                if (fields != null)
                    foreach ((string Name, string Type, string Value) in fields)
                    {
                        string name = Name ?? string.Empty;
                        _slots.Add(new Slot { Name = name, Type = Type });
                        _values[name] = Value ?? string.Empty;
                        // Example: a Location of "12,34" sets From X to "12" and From Y to "34"
                        // instead of adding Location to More.
                        if (name == "Location")
                            ReadLocation(Value);
                        else if (!KnownKeys.Contains(name) && !_more.Contains(name))
                            _more.Add(name);
                    }

                // More is shown only when at least one unknown name was loaded. Show falls back to
                // Info if it is hidden.
                _tabs[2].Visible = _more.Count > 0;
                Show(Page.Info);
            }

            /// <summary>
            /// Returns one tuple per slot, in load order. Location comes from the X and Y text, and
            /// a slot with no dictionary entry gets an empty string. If X was edited to "15" and Y
            /// is "34", Location is returned as "15,34".
            /// </summary>
            public List<(string Name, string Type, string Value)> Collect()
            {
                string location = LocationText();
                var result = new List<(string, string, string)>(_slots.Count);
                for (int i = 0; i < _slots.Count; i++)
                {
                    Slot slot = _slots[i];
                    string value;
                    if (slot.Name == "Location")
                        value = location;
                    else if (_values.TryGetValue(slot.Name, out string current))
                        value = current ?? string.Empty;
                    else
                        value = string.Empty;
                    result.Add((slot.Name, slot.Type, value));
                }

                return result;
            }

            private void Show(Page page)
            {
                // A request for the More page with no extra fields lands on Info.
                if (page == Page.More && _more.Count == 0)
                    page = Page.Info;

                _accept = false;   // page text boxes must not write over values
                for (int i = 0; i < _pageControls.Count; i++)
                    _pageControls[i].Dispose();
                _pageControls.Clear();

                // Set before the new page is built. The new boxes get their text in their
                // initializers, before the change handlers are attached.
                _accept = true;
                _page = page;
                // Highlights only the tab whose index equals the page.
                for (int i = 0; i < _tabs.Length; i++)
                    _tabs[i].BackColour = i == (int)page
                        ? Color.FromArgb(255, 90, 70, 30) : Color.FromArgb(255, 55, 50, 40);

                switch (page)
                {
                    case Page.Info: ShowInfo(); break;
                    case Page.Visibility: ShowVisibility(); break;
                    case Page.More: ShowMore(); break;
                }
            }

            /// <summary>
            /// n counts grid cells. Only fields that are present take a cell, so the layout packs
            /// without gaps. Location takes two cells, and the two quest index lists take whole
            /// rows through Line.
            /// </summary>
            private void ShowInfo()
            {
                int n = 0;
                if (Has("Index"))
                    Cell(ref n, (x, y, w) => IndexLabel(x, y, w));
                if (Has("FileName"))
                    Cell(ref n, (x, y, w) => TextField("File Name", "FileName", x, y, w, 200));
                if (Has("Name"))
                    Cell(ref n, (x, y, w) => TextField("Name", "Name", x, y, w, 200));
                if (Has("MapIndex"))
                    Cell(ref n, (x, y, w) => TextField("Map", "MapIndex", x, y, w, 80));
                if (Has("Location"))
                {
                    Cell(ref n, (x, y, w) => CoordField("From X", true, x, y, w));
                    Cell(ref n, (x, y, w) => CoordField("From Y", false, x, y, w));
                }
                if (Has("Image"))
                    Cell(ref n, (x, y, w) => TextField("Image", "Image", x, y, w, 40));
                if (Has("Rate"))
                    Cell(ref n, (x, y, w) => TextField("Rate", "Rate", x, y, w, 40));
                if (Has("Conquest"))
                    Cell(ref n, (x, y, w) => TextField("Conquest", "Conquest", x, y, w, 40));
                if (Has("BigMapIcon"))
                    Cell(ref n, (x, y, w) => TextField("Icon", "BigMapIcon", x, y, w, 40));
                if (Has("ShowOnBigMap"))
                    Cell(ref n, (x, y, w) => Toggle("Show on big map", "ShowOnBigMap", x, y, w));
                if (Has("CanTeleportTo"))
                    Cell(ref n, (x, y, w) => Toggle("Can teleport to", "CanTeleportTo", x, y, w));
                if (Has("CollectQuestIndexes"))
                    Line(ref n, (x, y, w) => TextField("Collect quests", "CollectQuestIndexes", x, y, w, 800));
                if (Has("FinishQuestIndexes"))
                    Line(ref n, (x, y, w) => TextField("Finish quests", "FinishQuestIndexes", x, y, w, 800));
            }

            /// <summary>
            /// Same packed two-column grid as the Info page, for the level, class, day, flag and
            /// time-window fields.
            /// </summary>
            private void ShowVisibility()
            {
                int n = 0;
                if (Has("MinLev"))
                    Cell(ref n, (x, y, w) => TextField("Min Level", "MinLev", x, y, w, 12));
                if (Has("MaxLev"))
                    Cell(ref n, (x, y, w) => TextField("Max Level", "MaxLev", x, y, w, 12));
                if (Has("ClassRequired"))
                    Cell(ref n, (x, y, w) => TextField("Class Required", "ClassRequired", x, y, w, 40));
                if (Has("DayofWeek"))
                    Cell(ref n, (x, y, w) => TextField("Day to Show", "DayofWeek", x, y, w, 40));
                if (Has("FlagNeeded"))
                    Cell(ref n, (x, y, w) => TextField("Needed Flag", "FlagNeeded", x, y, w, 40));
                if (Has("TimeVisible"))
                    Cell(ref n, (x, y, w) => Toggle("Only Visible at set Times", "TimeVisible", x, y, w));
                if (Has("HourStart"))
                    Cell(ref n, (x, y, w) => TextField("Start Hour", "HourStart", x, y, w, 12));
                if (Has("MinuteStart"))
                    Cell(ref n, (x, y, w) => TextField("Start Minute", "MinuteStart", x, y, w, 12));
                if (Has("HourEnd"))
                    Cell(ref n, (x, y, w) => TextField("End Hour", "HourEnd", x, y, w, 12));
                if (Has("MinuteEnd"))
                    Cell(ref n, (x, y, w) => TextField("End Minute", "MinuteEnd", x, y, w, 12));
            }

            /// <summary>
            /// Each extra name serves as both the caption and the dictionary key. The per-iteration
            /// key local is what each lambda captures.
            /// </summary>
            private void ShowMore()
            {
                int n = 0;
                for (int i = 0; i < _more.Count; i++)
                {
                    string key = _more[i];
                    Cell(ref n, (x, y, w) => TextField(key, key, x, y, w, 400));
                }
            }

            /// <summary>
            /// Places item n in a two-column grid with 22 px rows below the 24 px tab strip. At a
            /// width of 700 the column width is max(240, 692/2) = 346. For n = 3 this gives x = 4 +
            /// 346 = 350, y = 24 + 22 = 46 and a drawn width of 346 - 8 = 338.
            /// </summary>
            private void Cell(ref int n, Action<int, int, int> draw)
            {
                int column = ColumnWidth();
                int x = 4 + n % 2 * column;
                int y = 24 + n / 2 * 22;
                draw(x, y, column - 2 * 4);
                n++;
            }

            /// <summary>
            /// Gives a field a whole row. An odd n is first bumped to the start of the next row,
            /// and n then advances by two cells. At a width of 700 with n = 5: n becomes 6, y = 24
            /// + 3*22 = 90, width = 692, and n ends at 8.
            /// </summary>
            private void Line(ref int n, Action<int, int, int> draw)
            {
                if (n % 2 != 0)
                    n++;

                int y = 24 + n / 2 * 22;
                draw(4, y, AreaWidth() - 2 * 4);
                n += 2;
            }

            /// <summary>
            /// Shows the index as plain text with no text box, so this editor cannot change it.
            /// </summary>
            private void IndexLabel(int x, int y, int width)
            {
                Add(new MirLabel
                {
                    Parent = this, Location = new Point(x, y), Size = new Size(108, 18),
                    ForeColour = Color.White, Text = "Index",
                });
                Add(new MirLabel
                {
                    Parent = this, Location = new Point(x + 112, y), Size = new Size(Math.Max(40, width - 116), 18),
                    ForeColour = Color.White, Text = Get("Index"),
                });
            }

            /// <summary>
            /// Draws a caption 108 px wide, then a text box 4 px to its right whose width is width
            /// - 116, but at least 40. Edits are stored only while _accept is set and only for keys
            /// already loaded.
            /// </summary>
            private void TextField(string label, string key, int x, int y, int width, int maxLength)
            {
                Add(new MirLabel
                {
                    Parent = this, Location = new Point(x, y), Size = new Size(108, 18),
                    ForeColour = Color.White, Text = label,
                });
                var box = new MirTextBox
                {
                    Parent = this, Location = new Point(x + 112, y), Size = new Size(Math.Max(40, width - 116), 18),
                    MaxLength = maxLength, BackColour = Color.Black, ForeColour = Color.White,
                    CanLoseFocus = true, Text = Get(key),
                };
                string captured = key;
                box.TextBox.TextChanged += (o, e) =>
                {
                    if (!_accept || !_values.ContainsKey(captured))
                        return;
                    _values[captured] = box.Text ?? string.Empty;
                };
                Add(box);
            }

            /// <summary>
            /// Edits go to _fromX or _fromY, not to the dictionary. Collect merges them back into
            /// Location through LocationText.
            /// </summary>
            private void CoordField(string label, bool xAxis, int x, int y, int width)
            {
                Add(new MirLabel
                {
                    Parent = this, Location = new Point(x, y), Size = new Size(108, 18),
                    ForeColour = Color.White, Text = label,
                });
                var box = new MirTextBox
                {
                    Parent = this, Location = new Point(x + 112, y), Size = new Size(Math.Max(40, width - 116), 18),
                    MaxLength = 12, BackColour = Color.Black, ForeColour = Color.White,
                    CanLoseFocus = true, Text = xAxis ? _fromX : _fromY,
                };
                bool axis = xAxis;
                box.TextBox.TextChanged += (o, e) =>
                {
                    if (!_accept)
                        return;
                    if (axis)
                        _fromX = box.Text ?? string.Empty;
                    else
                        _fromY = box.Text ?? string.Empty;
                };
                Add(box);
            }

            /// <summary>
            /// A clickable caption stands in for a checkbox. Each click flips the stored value
            /// between "true" and "false", so an original "1" comes back as "false" after one
            /// click.
            /// </summary>
            private void Toggle(string label, string key, int x, int y, int width)
            {
                bool enabled = IsOn(Get(key));
                var caption = new MirLabel
                {
                    Parent = this, Location = new Point(x, y), Size = new Size(Math.Max(120, width - 4), 18),
                    ForeColour = Color.White, Text = (enabled ? "[x] " : "[ ] ") + label,
                };
                string captured = key;
                caption.Click += (o, e) =>
                {
                    if (!_values.ContainsKey(captured))
                        return;

                    bool next = !IsOn(Get(captured));
                    _values[captured] = next ? "true" : "false";
                    caption.Text = (next ? "[x] " : "[ ] ") + label;
                };
                Add(caption);
            }

            private void Add(MirControl control)
            {
                _pageControls.Add(control);
            }

            private bool Has(string key)
            {
                return _values.ContainsKey(key);
            }

            /// <summary>
            /// Returns an empty string for missing keys and for null values.
            /// </summary>
            private string Get(string key)
            {
                return _values.TryGetValue(key, out string value) ? value ?? string.Empty : string.Empty;
            }

            /// <summary>
            /// Needs exactly two comma-separated parts. Text such as "10,20,30" or "10" leaves both
            /// coordinates empty, while the original is still kept for LocationText.
            /// </summary>
            private void ReadLocation(string value)
            {
                _locationOriginal = value ?? string.Empty;
                _fromX = string.Empty;
                _fromY = string.Empty;
                string[] parts = _locationOriginal.Split(',');
                if (parts.Length != 2)
                    return;

                _fromX = parts[0].Trim();
                _fromY = parts[1].Trim();
            }

            /// <summary>
            /// Rebuilds "x,y" only when both parts parse as invariant-culture integers. Surrounding
            /// spaces and leading zeros are dropped, so " 007" and "8" give "7,8". Otherwise the
            /// loaded text is returned unchanged and the coordinate edits are discarded.
            /// </summary>
            private string LocationText()
            {
                if (int.TryParse(_fromX, NumberStyles.Integer, CultureInfo.InvariantCulture, out int x)
                    && int.TryParse(_fromY, NumberStyles.Integer, CultureInfo.InvariantCulture, out int y))
                    return string.Format(CultureInfo.InvariantCulture, "{0},{1}", x, y);

                return _locationOriginal ?? string.Empty;
            }

            /// <summary>
            /// Widths under 320, such as an unsized control, are treated as 700.
            /// </summary>
            private int AreaWidth()
            {
                return Size.Width >= 320 ? Size.Width : 700;
            }

            /// <summary>
            /// Two equal columns inside the 4 px margins, never narrower than 240 each.
            /// </summary>
            private int ColumnWidth()
            {
                int full = AreaWidth();
                return Math.Max(240, (full - 4 - 4) / 2);
            }

            /// <summary>
            /// Counts "true" in any letter case, or exactly "1", as on. Null, empty and any other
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
