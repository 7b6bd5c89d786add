/*
 * Provides three editors nested in the server window dialog, each reading and producing flat lists
 * of (Key, Type, Value) string tuples. The guild record editor copies its text boxes back into a
 * value map and emits one tuple per slot. The balance editor sorts loaded keys into item-stat,
 * per-class, per-roll and leftover groups, then shows them on tabbed, scrollable pages. Those
 * pages are rebuilt from scratch on every tab click, wheel step or resize, and each edit writes
 * straight into a shared value map, so Collect sees it even after the page is gone. The record
 * form editor picks a tab layout from a catalog or page number and then shows its first page.
 */
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirObjects;
using Client.MirControls;
using Client.MirSounds;
using S = ServerPackets;
using C = ClientPackets;
using ClientPackets;
using System;
using System.Collections;
using System.Globalization;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Client.Admin;

namespace Client.MirScenes.Dialogs
{
    public sealed partial class ServerWindowDialog : MirControl
    {
        private sealed partial class GuildRecordEditor : MirControl
        {
            /// <summary>
            /// Text boxes are copied into _values only for keys that were already loaded, so
            /// Collect never invents a Notice, SparePoints or Experience entry. Output follows
            /// _slots order, and a slot with no stored value yields an empty string.
            /// </summary>
            public List<(string Key, string Type, string Value)> Collect()
            {
                // Line endings are stored as bare LF, so "a\r\nb" is saved as "a\nb"; points and
                // experience are trimmed of surrounding whitespace.
                if (_values.ContainsKey("Notice")) _values["Notice"] = (_notice.Text ?? string.Empty).Replace("\r\n", "\n");
                if (_values.ContainsKey("SparePoints")) _values["SparePoints"] = (_points.Text ?? string.Empty).Trim();
                if (_values.ContainsKey("Experience")) _values["Experience"] = (_experience.Text ?? string.Empty).Trim();

                List<(string Key, string Type, string Value)> items = new List<(string Key, string Type, string Value)>(_slots.Count);
                for (int i = 0; i < _slots.Count; i++)
                {
                    Slot slot = _slots[i];
                    string value;
                    // When the key is missing, TryGetValue leaves value null, which the next line
                    // turns into an empty string.
                    _values.TryGetValue(slot.Name, out value);
                    items.Add((slot.Name, slot.Type, value ?? string.Empty));
                }
                return items;
            }

            /// <summary>
            /// Returns early while the notice box is still null, so a resize before the child
            /// controls exist does nothing. Widths never drop below 120: at width 200 the notice
            /// box is max(120, 104) = 120 wide and the name row is 192.
            /// </summary>
            protected override void OnSizeChanged()
            {
                base.OnSizeChanged();
                if (_notice == null) return;
                int width = Math.Max(120, Size.Width - 96);
                _notice.Size = new Size(width, 72);
                _name.Size = new Size(Math.Max(120, Size.Width - 8), 18);
                _facts.Size = new Size(Math.Max(120, Size.Width - 8), 18);
            }

            private string Value(string key)
            {
                string text;
                // A missing key and a stored null both read as an empty string.
                return _values.TryGetValue(key, out text) ? text ?? string.Empty : string.Empty;
            }

            /// <summary>
            /// Pairs a field name with its type string so Collect can rebuild a tuple even when no
            /// value was stored.
            /// </summary>
            private sealed class Slot
            {
                public string Name;
                public string Type;
            }
        }

        /// <summary>
        /// Keys listed in ItemOrder become item stats, "ClassN.tail" keys are grouped under index
        /// N, "RollN.tail" keys under roll N, and every other key is kept as a leftover field. Only
        /// the rows visible at the current scroll offset get controls.
        /// </summary>
        private sealed class BalanceEditor : MirControl
        {
            public BalanceEditor()
            {
                // Hooking the control itself lets the wheel scroll even over empty space; child
                // controls forward the wheel through Own.
                MouseWheel += Wheel;
            }

            /// <summary>
            /// Clears all earlier state first, so each call fully replaces the content. Entries
            /// with a null or empty key are skipped. A repeated key overwrites its value and type,
            /// and Remember keeps a single tail per index.
            /// </summary>
            public void Load(IEnumerable<(string Key, string Type, string Value)> fields)
            {
                _values.Clear(); _types.Clear(); _items.Clear();
                _classes.Clear(); _rolls.Clear(); _more.Clear();
                if (fields != null)
                    foreach ((string Key, string Type, string Value) field in fields)
                    {
                        if (string.IsNullOrEmpty(field.Key)) continue;
                        _values[field.Key] = field.Value ?? string.Empty;
                        _types[field.Key] = field.Type ?? string.Empty;
                        // Item names are tested before the prefixes, so an exact ItemOrder name is
                        // never treated as a class or roll key. "Class2.MinAC" lands in
                        // _classes[2] with tail "MinAC".
                        if (IsItem(field.Key)) { _items.Add(field.Key); continue; }
                        int index; string tail;
                        if (TryIndex(field.Key, "Class", out index, out tail)) { Remember(_classes, index, tail); continue; }
                        if (TryIndex(field.Key, "Roll", out index, out tail)) { Remember(_rolls, index, tail); continue; }
                        _more.Add(field.Key);
                    }

                // Selects the lowest class and roll index, or -1 when the group is empty. _ready
                // is set only after the tabs exist, so OnSizeChanged ignores any resize before the
                // first Load.
                _class = First(_classes); _roll = First(_rolls); _scroll = 0;
                _page = Page.Itemstats;
                BuildTabs();
                _ready = true;
                Show(_page, false);
            }

            /// <summary>
            /// Emits in a fixed order: item stats in ItemOrder order, then classes by ascending
            /// index, then rolls by ascending index (each with tails in first-seen order), then
            /// leftovers in load order. Rolls made by AddRoll are included and removed ones are
            /// left out.
            /// </summary>
            public List<(string Key, string Type, string Value)> Collect()
            {
                List<(string Key, string Type, string Value)> items = new List<(string Key, string Type, string Value)>();
                for (int i = 0; i < ItemOrder.Length; i++)
                    if (_items.Contains(ItemOrder[i])) items.Add(Emit(ItemOrder[i]));
                foreach (int index in Sorted(_classes))
                {
                    List<string> tails = _classes[index];
                    for (int i = 0; i < tails.Count; i++) items.Add(Emit(ClassKey(index, tails[i])));
                }
                foreach (int index in Sorted(_rolls))
                {
                    List<string> tails = _rolls[index];
                    for (int i = 0; i < tails.Count; i++) items.Add(Emit(RollKey(index, tails[i])));
                }
                for (int i = 0; i < _more.Count; i++) items.Add(Emit(_more[i]));
                return items;
            }

            protected override void OnSizeChanged()
            {
                base.OnSizeChanged();
                // Rebuilds the current page with its scroll kept. The call is skipped before Load
                // and while a rebuild is already running.
                if (_ready && !_showing) Show(_page, true);
            }

            /// <summary>
            /// Disposes the old tab labels before making new ones. Itemstats, Class and Random tabs
            /// always appear, and the More tab only when leftover fields exist. Tab width is
            /// name.Length*7+8, at least 52: "Itemstats" gives 71 and "Class" gives 52, so the tabs
            /// start at x 4, 79, 135 and so on.
            /// </summary>
            private void BuildTabs()
            {
                for (int i = 0; i < _tabs.Count; i++) _tabs[i].Dispose();
                _tabs.Clear(); _tabPages.Clear();
                _tabPages.Add(Page.Itemstats);
                _tabPages.Add(Page.Class);
                _tabPages.Add(Page.Random);
                if (_more.Count > 0) _tabPages.Add(Page.More);
                int x = 4;
                for (int i = 0; i < _tabPages.Count; i++)
                {
                    Page page = _tabPages[i];
                    string name = page == Page.Itemstats ? "Itemstats" : page == Page.More ? "More" : page.ToString();
                    int width = Math.Max(52, name.Length * 7 + 8);
                    MirLabel tab = new MirLabel { Parent = this, Location = new Point(x, 0), Size = new Size(width, 18), ForeColour = Color.Gold, BackColour = Color.FromArgb(255, 55, 50, 40), Border = true, BorderColour = Color.FromArgb(255, 120, 100, 60), Text = name, DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter };
                    // page is a fresh local in each iteration, so each tab's click handler opens
                    // its own page.
                    tab.Click += (o, e) => Show(page, false);
                    tab.MouseWheel += Wheel;
                    _tabs.Add(tab);
                    x += width + 4;
                }
            }

            /// <summary>
            /// The _showing flag blocks re-entry while controls are being created. Every rebuild
            /// disposes the previous page's controls. keepScroll is false for tab and chip clicks,
            /// which jump back to the top, and true for wheel and resize, which keep the offset.
            /// </summary>
            private void Show(Page page, bool keepScroll)
            {
                if (_showing) return;
                _showing = true;
                _page = page;
                if (!keepScroll) _scroll = 0;
                for (int i = 0; i < _pageControls.Count; i++) _pageControls[i].Dispose();
                _pageControls.Clear();
                // _tabs and _tabPages are filled in the same loop, so equal indexes refer to the
                // same page, and only the matching tab gets the highlight colour.
                for (int i = 0; i < _tabs.Count && i < _tabPages.Count; i++)
                    _tabs[i].BackColour = _tabPages[i] == page ? Color.FromArgb(255, 90, 70, 30) : Color.FromArgb(255, 55, 50, 40);

                switch (page)
                {
                    case Page.Class:
                        ShowClass();
                        break;
                    case Page.Random:
                        ShowRandom();
                        break;
                    case Page.More:
                        // Leftover fields start at y 22, just below the tab row.
                        ShowFields(_more, 22);
                        break;
                    // Page.Itemstats falls through to the default case.
                    default:
                        ShowItem();
                        break;
                }
                _showing = false;
            }

            /// <summary>
            /// Splits the present item keys into normal and Pvp lists, keeping ItemOrder order. The
            /// scroll range counts the normal rows, one heading row when any Pvp key exists, and
            /// the Pvp rows. At width 500 this gives 2 columns; 17 normal keys make 9 rows, plus 1
            /// heading row, and 3 Pvp keys make 2 rows, for 12 rows in all.
            /// </summary>
            private void ShowItem()
            {
                List<string> normal = new List<string>();
                List<string> pvp = new List<string>();
                for (int i = 0; i < ItemOrder.Length; i++)
                    if (_items.Contains(ItemOrder[i])) (IsPvp(ItemOrder[i]) ? pvp : normal).Add(ItemOrder[i]);

                const int top = 22;
                int cols = ColumnCount();
                int width = ColumnWidth(cols);
                int normalRows = RowCount(normal.Count, cols);
                int heading = pvp.Count > 0 ? 1 : 0;
                int pvpRows = RowCount(pvp.Count, cols);
                SetScroll(top, normalRows + heading + pvpRows);

                DrawGrid(normal, top, width, cols, 0);
                if (pvp.Count == 0) return;

                // The heading takes row normalRows and the Pvp grid starts one row below it. Like
                // DrawGrid, the heading is drawn only when fully inside the band between top and
                // the bottom edge. With 9 normal rows and no scroll, it sits at y 22 + 180 = 202.
                int headingTop = top + normalRows * 20 - _scroll;
                if (headingTop >= top && headingTop + 18 <= Size.Height)
                    Own(Gold("Pvp only", 4, headingTop, Math.Max(80, Size.Width - 8)));
                DrawGrid(pvp, top, width, cols, normalRows + 1);
            }

            /// <summary>
            /// Falls back to the lowest class index when the selected one no longer exists. With no
            /// classes at all, only the "(none)" placeholder is shown.
            /// </summary>
            private void ShowClass()
            {
                List<int> indexes = Sorted(_classes);
                if (!_classes.ContainsKey(_class)) _class = First(_classes);
                // A chip click changes the selection and rebuilds the page from the top. IndexBar
                // returns the y just below its last chip row, where the fields begin.
                int y = IndexBar(indexes, 22, _class, ClassCaption, (id) => { _class = id; Show(Page.Class, false); }, false);
                List<string> tails;
                if (_class < 0 || !_classes.TryGetValue(_class, out tails)) return;
                List<string> keys = new List<string>();
                for (int i = 0; i < tails.Count; i++) keys.Add(ClassKey(_class, tails[i]));
                ShowFields(keys, y);
            }

            /// <summary>
            /// Works like the class page, but random is true, so the Add and Remove chips always
            /// appear and the "(none)" placeholder never does.
            /// </summary>
            private void ShowRandom()
            {
                List<int> indexes = Sorted(_rolls);
                if (!_rolls.ContainsKey(_roll)) _roll = First(_rolls);
                int y = IndexBar(indexes, 22, _roll, (id) => id.ToString(CultureInfo.InvariantCulture), (id) => { _roll = id; Show(Page.Random, false); }, true);
                List<string> tails;
                if (_roll < 0 || !_rolls.TryGetValue(_roll, out tails)) return;
                List<string> keys = new List<string>();
                for (int i = 0; i < tails.Count; i++) keys.Add(RollKey(_roll, tails[i]));
                ShowFields(keys, y);
            }

            /// <summary>
            /// Lays out a plain list of keys in the grid, sizing the scroll range to its row count.
            /// </summary>
            private void ShowFields(List<string> keys, int top)
            {
                int cols = ColumnCount();
                int width = ColumnWidth(cols);
                SetScroll(top, RowCount(keys.Count, cols));
                DrawGrid(keys, top, width, cols, 0);
            }

            /// <summary>
            /// Lays chips from left to right and moves down 20 px when the next chip would pass 4
            /// px short of the right edge. Returns 22 px below the last chip row. The local Chip
            /// function shares x and rowY with this method, and this.Chip calls the member that
            /// builds the label.
            /// </summary>
            private int IndexBar(List<int> ids, int y, int selected, Func<int, string> caption, Action<int> pick, bool random)
            {
                int x = 4, rowY = y;
                // Without ids, non-random bars show the placeholder and take a fixed 22 px.
                if (ids.Count == 0 && !random)
                {
                    Own(Plain("(none)", 4, y, 80));
                    return y + 22;
                }
                for (int i = 0; i < ids.Count; i++)
                {
                    // Copied per iteration so each chip's click passes its own id.
                    int captured = ids[i];
                    Chip(caption(captured), captured == selected, () => pick(captured));
                }
                if (random)
                {
                    Chip("Add", false, AddRoll);
                    Chip("Remove", false, RemoveRoll);
                }
                return rowY + 22;

                void Chip(string text, bool on, Action click)
                {
                    // Width is 7 px per character plus 8, at least 36: "Add" gives 36 and "Remove"
                    // gives 50.
                    int width = Math.Max(36, text.Length * 7 + 8);
                    // x > 4 keeps the first chip of a row from wrapping even when it is wider than
                    // the control. Size.Width > 8 turns wrapping off while the control has no
                    // usable width.
                    if (x > 4 && Size.Width > 8 && x + width > Size.Width - 4)
                    {
                        x = 4;
                        rowY += 20;
                    }
                    Own(this.Chip(text, x, rowY, width, on, click));
                    x += width + 4;
                }
            }

            /// <summary>
            /// The new index is one above the highest existing roll, or 0 when there are none: keys
            /// {0, 1, 3} give 4. The field list and types are copied from roll 0 when it has
            /// fields. Otherwise they come from the public instance fields of RandomItemStat.
            /// </summary>
            private void AddRoll()
            {
                int next = 0;
                foreach (int index in _rolls.Keys) if (index >= next) next = index + 1;

                List<string> tails = new List<string>();
                List<string> types = new List<string>();
                List<string> existing;
                if (_rolls.TryGetValue(0, out existing) && existing.Count > 0)
                {
                    for (int i = 0; i < existing.Count; i++)
                    {
                        tails.Add(existing[i]);
                        types.Add(TypeOf(RollKey(0, existing[i])));
                    }
                }
                else
                {
                    FieldInfo[] fields = typeof(RandomItemStat).GetFields(BindingFlags.Public | BindingFlags.Instance);
                    // GetFields returns fields in no fixed order, so sorting by metadata token
                    // gives the new roll a stable field order.
                    Array.Sort(fields, (a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
                    for (int i = 0; i < fields.Length; i++)
                    {
                        tails.Add(fields[i].Name);
                        types.Add(fields[i].FieldType.Name);
                    }
                }

                _rolls[next] = tails;
                for (int i = 0; i < tails.Count; i++)
                {
                    string key = RollKey(next, tails[i]);
                    // Every field of a new roll starts at "0", which IsOn reads as off for Boolean
                    // fields. A type that is missing or empty is stored as "Byte".
                    _values[key] = "0";
                    _types[key] = string.IsNullOrEmpty(types[i]) ? "Byte" : types[i];
                }
                _roll = next;
                Show(Page.Random, false);
            }

            /// <summary>
            /// Removes only the roll with the highest index, together with its values and types, so
            /// Collect no longer emits it. Does nothing when there are no rolls. The selection
            /// moves to the lowest remaining roll, or to -1.
            /// </summary>
            private void RemoveRoll()
            {
                int highest = -1;
                foreach (int index in _rolls.Keys) if (index > highest) highest = index;
                if (highest < 0) return;

                List<string> tails = _rolls[highest];
                for (int i = 0; i < tails.Count; i++)
                {
                    string key = RollKey(highest, tails[i]);
                    _values.Remove(key);
                    _types.Remove(key);
                }
                _rolls.Remove(highest);
                if (!_rolls.ContainsKey(_roll)) _roll = First(_rolls);
                Show(Page.Random, false);
            }

            /// <summary>
            /// Places keys row by row: with 2 columns and rowOffset 0, key 5 goes to column 1, row
            /// 2, at y = top + 40 - scroll. Rows that are not fully between top and the bottom edge
            /// get no control, so a rebuild creates only the visible fields.
            /// </summary>
            private void DrawGrid(List<string> keys, int top, int colW, int cols, int rowOffset)
            {
                for (int i = 0; i < keys.Count; i++)
                {
                    int col = i % cols, row = rowOffset + i / cols;
                    int y = top + row * 20 - _scroll;
                    if (y < top || y + 18 > Size.Height) continue;
                    Field(keys[i], 4 + col * colW, y, colW - 8);
                }
            }

            private void Field(string key, int x, int y, int width)
            {
                // Boolean-typed keys get a click toggle and every other type gets a text box.
                if (IsBool(TypeOf(key))) { Check(key, x, y, width); return; }
                Text(key, x, y, width);
            }

            private void Text(string key, int x, int y, int width)
            {
                // The value box takes a third of the width, clamped to 36..72. For width 238 that
                // is 72, which leaves a 160 px label and a box at x + 164 that is 74 px wide.
                int valueWidth = Math.Min(72, Math.Max(36, width / 3));
                int labelWidth = Math.Max(40, width - valueWidth - 6);
                Own(Plain(Label(key), x, y, labelWidth));
                MirTextBox box = new MirTextBox
                {
                    Parent = this,
                    Location = new Point(x + labelWidth + 4, y),
                    Size = new Size(Math.Max(36, width - labelWidth - 4), 18),
                    MaxLength = 80,
                    ForeColour = Color.White,
                    CanLoseFocus = true,
                    Text = Value(key)
                };
                string captured = key;
                // Each keystroke writes into _values, so edits survive page rebuilds and reach
                // Collect. The key is captured so the handler always targets this field.
                box.TextBox.TextChanged += (o, e) => _values[captured] = box.Text ?? string.Empty;
                box.TextBox.MouseWheel += Wheel;
                Own(box);
            }

            /// <summary>
            /// The click reads the current stored value, not the one captured when the label was
            /// built. It always writes "true" or "false", so a loaded "1" becomes "false" after one
            /// click.
            /// </summary>
            private void Check(string key, int x, int y, int width)
            {
                string caption = Label(key);
                bool on = IsOn(Value(key));
                MirLabel label = new MirLabel { Parent = this, Location = new Point(x, y), Size = new Size(Math.Max(40, width), 18), ForeColour = Color.White, Text = (on ? "[x] " : "[ ] ") + caption };
                string captured = key;
                label.Click += (o, e) =>
                {
                    bool next = !IsOn(Value(captured));
                    _values[captured] = next ? "true" : "false";
                    label.Text = (next ? "[x] " : "[ ] ") + caption;
                };
                Own(label);
            }

            /// <summary>
            /// A selected chip uses the same darker background as the active tab.
            /// </summary>
            private MirLabel Chip(string text, int x, int y, int width, bool on, Action click)
            {
                MirLabel label = new MirLabel
                {
                    Parent = this,
                    Location = new Point(x, y),
                    Size = new Size(width, 18),
                    ForeColour = Color.Gold,
                    BackColour = on ? Color.FromArgb(255, 90, 70, 30) : Color.FromArgb(255, 55, 50, 40),
                    Border = true,
                    BorderColour = Color.FromArgb(255, 120, 100, 60),
                    Text = text,
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter
                };
                label.Click += (o, e) => click();
                return label;
            }

            private MirLabel Plain(string text, int x, int y, int width)
            {
                return new MirLabel { Parent = this, Location = new Point(x, y), Size = new Size(width, 18), ForeColour = Color.White, Text = text };
            }

            private MirLabel Gold(string text, int x, int y, int width)
            {
                MirLabel label = Plain(text, x, y, width);
                label.ForeColour = Color.Gold;
                return label;
            }

            /// <summary>
            /// Registers the control for disposal on the next rebuild and forwards its wheel
            /// events, so scrolling works over any field.
            /// </summary>
            private void Own(MirControl control)
            {
                control.MouseWheel += Wheel;
                _pageControls.Add(control);
            }

            /// <summary>
            /// Each notch moves 40 px whatever the delta size, clamped to 0.._maxScroll. The page
            /// is not rebuilt when the offset is unchanged: at scroll 20 and max 50, scrolling down
            /// gives 60, which is clamped to 50.
            /// </summary>
            private void Wheel(object sender, MouseEventArgs e)
            {
                if (_maxScroll <= 0 || e == null) return;
                int next = _scroll + (e.Delta > 0 ? -40 : 40);
                if (next < 0) next = 0;
                if (next > _maxScroll) next = _maxScroll;
                if (next == _scroll) return;
                _scroll = next;
                Show(_page, true);
            }

            /// <summary>
            /// The maximum is the bottom of the last row, top + (rows-1)*20 + 18, minus the height.
            /// For top 22, 12 rows and height 200 that is 260 - 200 = 60. The current offset is
            /// clamped again because a taller control or a shorter page can shrink the range.
            /// </summary>
            private void SetScroll(int top, int rows)
            {
                _maxScroll = 0;
                if (rows > 0) _maxScroll = Math.Max(0, top + (rows - 1) * 20 + 18 - Math.Max(0, Size.Height));
                if (_scroll > _maxScroll) _scroll = _maxScroll;
                if (_scroll < 0) _scroll = 0;
            }

            /// <summary>
            /// One column per 240 px, clamped to 1..4: width 500 gives 2 and width 1200 gives 4. An
            /// unsized control counts as 240, which gives one column.
            /// </summary>
            private int ColumnCount()
            {
                int count = (Size.Width <= 0 ? 240 : Size.Width) / 240;
                if (count < 1) count = 1;
                if (count > 4) count = 4;
                return count;
            }

            /// <summary>
            /// Splits the width minus 8 among the columns, never below 160: width 500 with 2
            /// columns gives 246. An unsized control assumes 220 px per column.
            /// </summary>
            private int ColumnWidth(int cols)
            {
                int width = Size.Width <= 0 ? cols * 220 : Size.Width;
                return Math.Max(160, (width - 8) / cols);
            }

            private static int RowCount(int count, int cols)
            {
                // Ceiling division: 17 keys in 2 columns need 9 rows, and no keys or no columns
                // need 0.
                return count <= 0 || cols <= 0 ? 0 : (count + cols - 1) / cols;
            }

            /// <summary>
            /// A key with no stored type or value still produces a tuple, with empty strings in
            /// those places.
            /// </summary>
            private (string Key, string Type, string Value) Emit(string key)
            {
                string value;
                _values.TryGetValue(key, out value);
                string type;
                _types.TryGetValue(key, out type);
                return (key, type ?? string.Empty, value ?? string.Empty);
            }

            private string Value(string key)
            {
                string value;
                return _values.TryGetValue(key, out value) ? value : string.Empty;
            }

            private string TypeOf(string key)
            {
                string type;
                return _types.TryGetValue(key, out type) ? type : string.Empty;
            }

            /// <summary>
            /// Creates the list on the first tail for an index and keeps tails in first-seen order
            /// without duplicates.
            /// </summary>
            private static void Remember(Dictionary<int, List<string>> map, int index, string tail)
            {
                List<string> tails;
                if (!map.TryGetValue(index, out tails)) { tails = new List<string>(); map[index] = tails; }
                if (!tails.Contains(tail)) tails.Add(tail);
            }

            /// <summary>
            /// Returns the smallest key, or -1 for an empty map, which callers treat as no
            /// selection.
            /// </summary>
            private static int First(Dictionary<int, List<string>> map)
            {
                int found = -1;
                foreach (int index in map.Keys) if (found < 0 || index < found) found = index;
                return found;
            }

            private static List<int> Sorted(Dictionary<int, List<string>> map)
            {
                List<int> indexes = new List<int>(map.Keys);
                indexes.Sort();
                return indexes;
            }

            /// <summary>
            /// Parses "&lt;prefix&gt;&lt;integer&gt;.&lt;tail&gt;" at the first dot:
            /// "Roll12.MaxFreezing" gives 12 and "MaxFreezing". Fails on a missing prefix, nothing
            /// before the dot ("Roll.X"), a non-integer ("Classic.X"), a negative index or an empty
            /// tail ("Roll3."). Later dots stay in the tail.
            /// </summary>
            private static bool TryIndex(string name, string prefix, out int index, out string tail)
            {
                index = -1;
                tail = string.Empty;
                if (string.IsNullOrEmpty(name) || !name.StartsWith(prefix, StringComparison.Ordinal)) return false;
                int dot = name.IndexOf('.');
                if (dot <= prefix.Length) return false;
                if (!int.TryParse(name.Substring(prefix.Length, dot - prefix.Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out index) || index < 0)
                    return false;
                tail = name.Substring(dot + 1);
                return tail.Length > 0;
            }

            /// <summary>
            /// Rebuilds the key format that TryIndex parses, so keys made by AddRoll and by Collect
            /// match those read in Load.
            /// </summary>
            private static string ClassKey(int index, string tail)
            {
                return "Class" + index.ToString(CultureInfo.InvariantCulture) + "." + tail;
            }

            private static string RollKey(int index, string tail)
            {
                return "Roll" + index.ToString(CultureInfo.InvariantCulture) + "." + tail;
            }

            /// <summary>
            /// Exact, case-sensitive membership test against ItemOrder.
            /// </summary>
            private static bool IsItem(string key)
            {
                for (int i = 0; i < ItemOrder.Length; i++) if (ItemOrder[i] == key) return true;
                return false;
            }

            private static bool IsPvp(string key)
            {
                return key == "PvpCanFreeze" || key == "PvpCanResistPoison" || key == "PvpCanResistMagic";
            }

            private static bool IsBool(string type)
            {
                // Matches both "bool" and the reflected type name "Boolean", ignoring case.
                return type != null && (type.Equals("bool", StringComparison.OrdinalIgnoreCase) || type.Equals("Boolean", StringComparison.OrdinalIgnoreCase));
            }

            private static bool IsOn(string value)
            {
                // Only "true" (any case) and "1" count as on; every other value, including null,
                // is off.
                return value != null && (value.Equals("true", StringComparison.OrdinalIgnoreCase) || value == "1");
            }

            private static string ClassCaption(int index)
            {
                // Enum.GetName returns null for a value the enum does not define, so such indexes
                // and those outside the byte range show only the number, e.g. "300".
                string name = index >= 0 && index <= byte.MaxValue ? Enum.GetName(typeof(MirClass), (byte)index) : null;
                return string.IsNullOrEmpty(name) ? index.ToString(CultureInfo.InvariantCulture) : index.ToString(CultureInfo.InvariantCulture) + " " + Split(name);
            }

            /// <summary>
            /// Item stats get fixed short captions. Any other key drops everything up to its last
            /// dot and gets spaces between words: "Class0.MinAC" becomes "Min AC".
            /// </summary>
            private static string Label(string key)
            {
                switch (key)
                {
                    case "MaxMagicResist": return "Max MagicResist";
                    case "MagicResistWeight": return "MagicResist Weight";
                    case "MaxPoisonResist": return "Max PoisonResist";
                    case "PoisonResistWeight": return "PoisonResist Weight";
                    case "MaxCriticalRate": return "Max CriticalRate";
                    case "CriticalRateWeight": return "CriticalRate Weight";
                    case "MaxCriticalDamage": return "Max CriticalDamage";
                    case "CriticalDamageWeight": return "CriticalDmg Weight";
                    case "MaxFreezing": return "Max Freezing";
                    case "FreezingAttackWeight": return "Freezing Weight";
                    case "MaxPoisonAttack": return "Max PoisonAtk";
                    case "PoisonAttackWeight": return "PoisonAtk Weight";
                    case "MaxHealthRegen": return "Max Health Regen";
                    case "HealthRegenWeight": return "HP Regen Weight";
                    case "MaxManaRegen": return "Max Mana Regen";
                    case "ManaRegenWeight": return "MP Regen Weight";
                    case "MaxPoisonRecovery": return "Max Poison Recov";
                    case "PvpCanFreeze": return "Can Freeze";
                    case "PvpCanResistPoison": return "Can Resist Poison";
                    case "PvpCanResistMagic": return "Can Resist Magic";
                    default:
                        int split = key == null ? -1 : key.LastIndexOf('.');
                        return Split(split < 0 ? key ?? string.Empty : key.Substring(split + 1));
                }
            }

            private static string Split(string name)
            {
                if (string.IsNullOrEmpty(name)) return string.Empty;
                string value = string.Empty;
                for (int i = 0; i < name.Length; i++)
                {
                    char ch = name[i];
                    // A space goes only before an uppercase letter that follows a lowercase one,
                    // so "HealthRegenWeight" becomes "Health Regen Weight" while the capitals in
                    // "MinAC" stay together.
                    if (i > 0 && char.IsUpper(ch) && char.IsLower(name[i - 1])) value += " ";
                    value += ch;
                }
                return value;
            }

            /// <summary>
            /// Sets both the display order and the Collect order of item stats. A key not listed
            /// here is never treated as an item stat.
            /// </summary>
            private static readonly string[] ItemOrder = new string[]
            {
                "MaxMagicResist", "MagicResistWeight", "MaxPoisonResist", "PoisonResistWeight",
                "MaxCriticalRate", "CriticalRateWeight", "MaxCriticalDamage", "CriticalDamageWeight",
                "MaxFreezing", "FreezingAttackWeight", "MaxPoisonAttack", "PoisonAttackWeight",
                "MaxHealthRegen", "HealthRegenWeight", "MaxManaRegen", "ManaRegenWeight",
                "MaxPoisonRecovery", "PvpCanFreeze", "PvpCanResistPoison", "PvpCanResistMagic"
            };
            private enum Page { Itemstats, Class, Random, More }

            private Page _page;
            private int _scroll;
            private int _maxScroll;
            /// <summary>
            /// -1 means no class is selected; the roll index below uses the same convention.
            /// </summary>
            private int _class = -1;
            private int _roll = -1;
            /// <summary>
            /// Stays false until the first Load finishes its tabs, which keeps OnSizeChanged from
            /// rebuilding an empty editor.
            /// </summary>
            private bool _ready;
            /// <summary>
            /// Re-entry guard for Show.
            /// </summary>
            private bool _showing;

            /// <summary>
            /// Holds every edited value by full key. It and _types are the only source for Collect,
            /// so their entries must stay in step with the group maps.
            /// </summary>
            private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.Ordinal);
            private readonly Dictionary<string, string> _types = new Dictionary<string, string>(StringComparer.Ordinal);
            private readonly HashSet<string> _items = new HashSet<string>(StringComparer.Ordinal);
            private readonly Dictionary<int, List<string>> _classes = new Dictionary<int, List<string>>();
            private readonly Dictionary<int, List<string>> _rolls = new Dictionary<int, List<string>>();
            private readonly List<string> _more = new List<string>();
            /// <summary>
            /// Controls of the current page, disposed and recreated on every Show.
            /// </summary>
            private readonly List<MirControl> _pageControls = new List<MirControl>();
            private readonly List<MirLabel> _tabs = new List<MirLabel>();
            private readonly List<Page> _tabPages = new List<Page>();
        }

        private sealed partial class RecordFormEditor : MirControl
        {
            /// <summary>
            /// Returns true for exactly the seven catalogs listed and false for any other.
            /// </summary>
            public static bool Supports(ServerAdminDbCatalog catalog)
            {
                return catalog == ServerAdminDbCatalog.Config || catalog == ServerAdminDbCatalog.Spawns || catalog == ServerAdminDbCatalog.Shops || catalog == ServerAdminDbCatalog.Warps || catalog == ServerAdminDbCatalog.MapExits || catalog == ServerAdminDbCatalog.ScriptedNpcs || catalog == ServerAdminDbCatalog.MirScripts;
            }

            /// <summary>
            /// Every Load method stores the fields, replaces the page layout, rebuilds the tabs and
            /// opens page 0, in that order.
            /// </summary>
            public void LoadSettings(IEnumerable<(string Key, string Type, string Value)> fields)
            {
                Store(fields);
                _pages = Group(ConfigGroups());
                BuildTabs();
                Show(0);
            }

            public void LoadLoose(IEnumerable<(string Key, string Type, string Value)> fields, string title)
            {
                Store(fields);
                // Puts every loaded field on a single tab with the given title.
                _pages = new[] { new PageSpec { Title = title, Fields = Specs(Ordered(_loaded)).ToArray() } };
                BuildTabs();
                Show(0);
            }

            /// <summary>
            /// The page number selects a fixed tab layout. Each rule tuple pairs a tab title with
            /// either an explicit key list or a key prefix. Any other number puts all fields on one
            /// tab, titled "Fields" when no title is given.
            /// </summary>
            public void LoadSystem(int page, IEnumerable<(string Key, string Type, string Value)> fields, string title)
            {
                Store(fields);
                switch (page)
                {
                    case 8:
                        _pages = ByRule(new[]
                        {
                            ("Config", new[] { "Enabled", "MapFileName", "MonsterName", "BodyName", "Location", "DropAreaTop", "DropAreaBottom" }, (string)null),
                            ("Exps", null, "Exp")
                        });
                        break;
                    case 10:
                        // Uses the same item-stat names and the "Class" and "Roll" prefixes as the
                        // balance editor's key scheme.
                        _pages = ByRule(new[]
                        {
                            ("Itemstats", new[] { "MaxMagicResist", "MagicResistWeight", "MaxPoisonResist", "PoisonResistWeight", "MaxCriticalRate", "CriticalRateWeight", "MaxCriticalDamage", "CriticalDamageWeight", "MaxFreezing", "FreezingAttackWeight", "MaxPoisonAttack", "PoisonAttackWeight", "MaxHealthRegen", "HealthRegenWeight", "MaxManaRegen", "ManaRegenWeight", "MaxPoisonRecovery", "PvpCanFreeze", "PvpCanResistPoison", "PvpCanResistMagic" }, (string)null),
                            ("Class", null, "Class"),
                            ("Random", null, "Roll")
                        });
                        break;
                    case 11:
                        _pages = ByRule(new[]
                        {
                            ("Creation", new[] { "RequiredLevel", "PointPerLevel", "ExpRate", "NewbieGuild", "NewbieGuildMaxSize", "NewbieGuildBuffEnabled", "NewbieGuildExpBuff", "Creation" }, (string)null),
                            ("Levels", new[] { "Experience", "MemberCap" }, (string)null),
                            ("Wars", new[] { "WarCost", "WarTime" }, (string)null),
                            ("Buffs", null, "Buff")
                        });
                        break;
                    default:
                        _pages = new[] { new PageSpec { Title = string.IsNullOrEmpty(title) ? "Fields" : title, Fields = Specs(Ordered(_loaded)).ToArray() } };
                        break;
                }
                BuildTabs();
                Show(0);
            }

            private int _page;
        }
    }
}
