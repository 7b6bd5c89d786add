/*
 * Holds three nested editors of the server window dialog. The system editor checks a numeric
 * setting against a per-key range, tints a label white or red, and names pages by number. The item
 * editor takes the server's fields as (name, type, value) tuples, keeps the values by name, and
 * spreads them over tabs from fixed key lists. It rebuilds the visible page on a tab click, a
 * wheel notch or a resize, writes edits straight back into its values, and hands them back in
 * arrival order through Collect. The guild editor copies a guild's fields into a fixed set of
 * labels and text boxes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Client.Admin;
using Client.MirControls;

namespace Client.MirScenes.Dialogs
{
    public sealed partial class ServerWindowDialog : MirControl
    {
        private sealed partial class SystemDialogEditor : MirControl
        {
            /// <summary>
            /// Gives the allowed inclusive range for a setting key, for example "GoodsBuyBackTime"
            /// gives 0 to 1440. An unknown key returns false with both bounds set to 0, so callers
            /// must check the result before using the range.
            /// </summary>
            private static bool Range(string key, out int min, out int max)
            {
                switch (key)
                {
                    case "FishingAttempts": min = 10; max = 100; return true;
                    case "FishingSuccessStart": min = 0; max = 100; return true;
                    case "FishingSuccessMultiplier": min = 1; max = 100; return true;
                    case "MailCostPer1KGold": min = 0; max = 1000; return true;
                    case "MailItemInsurancePercentage": min = 0; max = 100; return true;
                    case "GoodsMaxStored": min = 0; max = 500; return true;
                    case "GoodsBuyBackTime": min = 0; max = 1440; return true;
                    case "GoodsBuyBackMaxStored": min = 0; max = 500; return true;
                    default: min = 0; max = 0; return false;
                }
            }

            /// <summary>
            /// Null text counts as empty and fails to parse, so the label turns red. Text is
            /// trimmed and parsed as a long, so " 50 " for "FishingAttempts" (10 to 100) shows
            /// white, while "5", "abc" or a number too large for a long shows red.
            /// </summary>
            private static void Tint(MirLabel label, string text, int min, int max)
            {
                long value;
                bool good = long.TryParse((text ?? string.Empty).Trim(), NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out value) && value >= min && value <= max;
                label.ForeColour = good ? Color.White : Color.Red;
            }

            /// <summary>
            /// Page 7, negative numbers and anything above 8 all fall to the default title
            /// "System".
            /// </summary>
            private static string TitleFor(int page)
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
                    case 8: return "Dragon";
                    default: return "System";
                }
            }

            private sealed class Field
            {
                public string Name = string.Empty;
                public string Type = string.Empty;
                public string Value = string.Empty;
                public string Original = string.Empty;
                public bool Point;
                public string X = string.Empty;
                public string Y = string.Empty;
                public bool Placed;
            }
        }

        /// <summary>
        /// The item edit panel. Shows an item's fields, as the server sends them, on tabbed pages that
        /// scroll with the mouse wheel.
        /// </summary>
        private sealed class ItemRecordEditor : MirControl
        {
            /// <summary>
            /// Tabs appear in the order BuildTabs adds them, not in the order of this enum.
            /// </summary>
            private enum Page { General, Basic, Binding, Special, More }

            /// <summary>
            /// The Gameshop button, pinned to the panel's bottom right corner. Does nothing when the
            /// item has no usable Index.
            /// </summary>
            private MirLabel _shopButton;

            /// <summary>
            /// Every field as received, including repeated names, so Collect can return the same
            /// sequence.
            /// </summary>
            private readonly System.Collections.Generic.List<Slot> _order = new System.Collections.Generic.List<Slot>();
            /// <summary>
            /// Current value of each field by exact name. For a repeated name only the last loaded
            /// value is kept, and edits write here directly.
            /// </summary>
            private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.Ordinal);
            /// <summary>
            /// Separator to use when rewriting each flag list (Bind, Unique, SubClassType), so an
            /// unchanged list keeps its loaded form.
            /// </summary>
            private readonly Dictionary<string, string> _flagSep = new Dictionary<string, string>(StringComparer.Ordinal);
            /// <summary>
            /// Names that no other tab places, each listed once, in arrival order. These feed the
            /// More tab.
            /// </summary>
            private readonly System.Collections.Generic.List<string> _more = new System.Collections.Generic.List<string>();

            /// <summary>
            /// Controls of the page currently on screen. They are disposed and cleared on every
            /// rebuild.
            /// </summary>
            private readonly System.Collections.Generic.List<MirControl> _body = new System.Collections.Generic.List<MirControl>();
            /// <summary>
            /// Kept parallel to _tabPages: _tabs[i] is the label for page _tabPages[i].
            /// </summary>
            private readonly System.Collections.Generic.List<MirLabel> _tabs = new System.Collections.Generic.List<MirLabel>();
            private readonly System.Collections.Generic.List<Page> _tabPages = new System.Collections.Generic.List<Page>();
            /// <summary>
            /// The tab whose title changes between "Special Stats" and "Usable on" with the item
            /// Type.
            /// </summary>
            private MirLabel _specialTab;

            private Page _page = Page.General;
            /// <summary>
            /// Pixel offset of the page content, between 0 and _maxScroll.
            /// </summary>
            private int _scroll;
            private int _maxScroll;
            /// <summary>
            /// Stays false until Load has run, so a resize before any data arrives does not lay out
            /// an empty page.
            /// </summary>
            private bool _ready;
            /// <summary>
            /// Set while a page is being built. It blocks nested rebuilds and stops text boxes,
            /// filled from _values, from writing back into it.
            /// </summary>
            private bool _showing;

            private sealed class Slot { public string Name; public string Type; }

            /// <summary>Row grid. The tabs sit above the first row.</summary>
            private const int Top = 24;
            /// <summary>
            /// Row n's top edge sits at Top + n * Pitch - _scroll. Line is the height of each
            /// control in a row.
            /// </summary>
            private const int Pitch = 22;
            private const int Line = 18;
            /// <summary>
            /// Tabs are built before any data exists, so _more is empty and the More tab is missing
            /// until Load builds the tabs again.
            /// </summary>
            public ItemRecordEditor()
            {
                MouseWheel += Wheel;
                BuildTabs();
            }

            /// <summary>
            /// Clears all earlier state before filling it, so a second Load fully replaces the
            /// first. A null name becomes empty, and a null value becomes empty, though the type is
            /// stored as received. Tabs are rebuilt after the values are in, so the More tab shows
            /// only when leftovers exist, and the General page opens at the top.
            /// </summary>
            public void Load(System.Collections.Generic.IEnumerable<System.ValueTuple<string, string, string>> fields)
            {
                _order.Clear();
                _values.Clear();
                _flagSep.Clear();
                _more.Clear();
                var placed = new System.Collections.Generic.HashSet<string>(StringComparer.Ordinal);
                if (fields != null)
                {
                    foreach (System.ValueTuple<string, string, string> field in fields)
                    {
                        string name = field.Item1 ?? string.Empty;
                        _order.Add(new Slot { Name = name, Type = field.Item2 });
                        _values[name] = field.Item3 ?? string.Empty;
                        // Receives the raw value, and a null value gives ",".
                        if (name == "Bind" || name == "Unique" || name == "SubClassType")
                            _flagSep[name] = FlagSeparator(field.Item3);
                        // The placed set is consulted only for unplaced names, and its Add returns
                        // false on a repeat, so a repeated leftover name is listed once.
                        if (!PlacedKeys.Contains(name) && placed.Add(name))
                            _more.Add(name);
                    }
                }
                _ready = true;
                BuildTabs();
                EnsureShopButton();
                Show(Page.General);
            }

            /// <summary>
            /// The button is created once and reused by later loads. Its handler reads Index at
            /// click time, so an edited Index is the one sent.
            /// </summary>
            private void EnsureShopButton()
            {
                if (_shopButton != null) return;
                _shopButton = new MirLabel
                {
                    Parent = this,
                    Size = new Size(96, Line),
                    ForeColour = Color.Gold,
                    BackColour = Color.FromArgb(255, 55, 50, 40),
                    Border = true,
                    BorderColour = Color.FromArgb(255, 120, 100, 60),
                    Text = "+ Gameshop",
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter
                };
                _shopButton.Click += (o, e) =>
                {
                    int itemIndex;
                    // An empty or non-numeric Index, such as "12a", means nothing is sent.
                    if (!int.TryParse(Get("Index"), NumberStyles.Integer, CultureInfo.InvariantCulture, out itemIndex)) return;
                    // The payload is the byte 6 followed by the item index as an int.
                    ServerAdminClient.Send(ServerAdminOp.ItemShopAdd, delegate(System.IO.BinaryWriter w)
                    {
                        w.Write((byte)6);
                        w.Write(itemIndex);
                    });
                };
                PlaceShopButton();
            }

            /// <summary>
            /// Keeps the button 104 pixels from the right edge and one Pitch from the bottom, but
            /// never left of x 4 or above the tab row. A 500 by 300 panel puts it at (396, 278),
            /// and a 0 by 0 panel at (4, 24).
            /// </summary>
            private void PlaceShopButton()
            {
                if (_shopButton == null) return;
                _shopButton.Location = new Point(System.Math.Max(4, Size.Width - 104), System.Math.Max(Top, Size.Height - Pitch));
            }

            /// <summary>
            /// Every field, in the order the server sent them, with its current value, for the save packet.
            /// </summary>
            public System.Collections.Generic.List<System.ValueTuple<string, string, string>> Collect()
            {
                // Walks _order, not _values, so a repeated name appears once per occurrence, each
                // time with the single current value. Types pass through unchanged, null included.
                var list = new System.Collections.Generic.List<System.ValueTuple<string, string, string>>(_order.Count);
                for (int i = 0; i < _order.Count; i++)
                {
                    Slot slot = _order[i];
                    list.Add((slot.Name, slot.Type, Get(slot.Name)));
                }
                return list;
            }

            protected override void OnSizeChanged()
            {
                base.OnSizeChanged();
                // Runs before the ready check, so the button follows the edge even before any data
                // is loaded.
                PlaceShopButton();
                // A page that is being built is left alone, otherwise the current page is laid out
                // again for the new size, keeping its scroll offset.
                if (!_ready || _showing) return;
                Show(_page, true);
            }

            // ------------------------------------------------------------------ tabs

            private void BuildTabs()
            {
                // Old tabs are disposed and cleared first, because AddTab places each new tab
                // after those already in _tabs, and clearing restarts the row at x 4.
                for (int i = 0; i < _tabs.Count; i++) _tabs[i].Dispose();
                _tabs.Clear();
                _tabPages.Clear();
                _specialTab = null;
                AddTab(Page.General, "General", false);
                AddTab(Page.Basic, "Basic Stats", false);
                AddTab(Page.Binding, "Binding", false);
                AddTab(Page.Special, "Special Stats", true);
                if (_more.Count > 0) AddTab(Page.More, "More", false);
                // The tab labels are new, so the Gem title must be applied again from the current
                // Type.
                ApplySpecialTitle();
            }

            private void AddTab(Page page, string title, bool special)
            {
                // Width is 7 pixels per character plus 16, at least 64. "Special Stats" gives 107,
                // and "More" gives 44, which is raised to 64. Each tab starts 4 pixels after the
                // previous one ends.
                int width = System.Math.Max(64, title.Length * 7 + 16);
                int x = 4;
                for (int i = 0; i < _tabs.Count; i++) x += _tabs[i].Size.Width + 4;
                var tab = new MirLabel
                {
                    Parent = this,
                    Location = new Point(x, 0),
                    Size = new Size(width, Line),
                    ForeColour = Color.Gold,
                    BackColour = Color.FromArgb(255, 55, 50, 40),
                    Border = true,
                    BorderColour = Color.FromArgb(255, 120, 100, 60),
                    Text = title,
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter
                };
                Page captured = page;
                tab.Click += (o, e) => Show(captured);
                // Wheeling over a tab scrolls the page as well.
                tab.MouseWheel += Wheel;
                _tabs.Add(tab);
                _tabPages.Add(page);
                if (special) _specialTab = tab;
            }

            private void Show(Page page)
            {
                Show(page, false);
            }

            /// <summary>
            /// A call made while a page is being built is dropped, not queued. Asking for More when
            /// nothing is left over shows General instead.
            /// </summary>
            private void Show(Page page, bool keepScroll)
            {
                if (_showing) return;
                if (page == Page.More && _more.Count == 0) page = Page.General;
                _showing = true;
                _page = page;
                if (!keepScroll) _scroll = 0; // a deliberate tab click starts the list at the top
                // Every rebuild, including each wheel notch, disposes all page controls and
                // creates the visible ones again from _values.
                for (int i = 0; i < _body.Count; i++) _body[i].Dispose();
                _body.Clear();
                PaintTabs();
                // Count the rows first, then clamp the scroll to the real extent and draw.
                int rows = Layout(false);
                SetScroll(Top, rows);
                Layout(true);
                _showing = false;
            }

            private void PaintTabs()
            {
                for (int i = 0; i < _tabs.Count; i++)
                {
                    // The index check guards against the two tab lists differing in length.
                    bool active = i < _tabPages.Count && _tabPages[i] == _page;
                    _tabs[i].BackColour = active ? Color.FromArgb(255, 90, 70, 30) : Color.FromArgb(255, 55, 50, 40);
                }
            }

            private void ApplySpecialTitle()
            {
                if (_specialTab == null) return;
                string type = Get("Type");
                // Matches "Gem" in any case, for example "gem" or "GEM".
                _specialTab.Text = type.Equals("Gem", StringComparison.OrdinalIgnoreCase) ? "Usable on" : "Special Stats";
            }

            // ------------------------------------------------------------------ layout

            private int Layout(bool draw)
            {
                // Each flow takes a starting row and returns the next free row, so sections stack
                // without overlapping. On Basic the stat pairs come before the other stats, and on
                // Special the checkboxes come before the Unique flags. General stacks Index,
                // general fields, checkboxes, artifact fields and the SubClassType flags, which
                // have no captions and show raw flag names.
                switch (_page)
                {
                    case Page.Basic: return FlowTexts(RestKeys, RestLabels, draw, FlowPairs(draw, 0));
                    case Page.Binding: return FlowFlags("Bind", BindFlags, BindLabels, draw, 0);
                    case Page.Special: return FlowFlags("Unique", UniqueFlags, UniqueLabels, draw, FlowChecks(SpecialChecks, SpecialCheckLabels, draw, 0));
                    case Page.More: return FlowMore(draw);
                    default:
                        int row = FlowIndex(draw, 0);
                        row = FlowTexts(GeneralKeys, GeneralLabels, draw, row);
                        row = FlowChecks(CheckKeys, CheckLabels, draw, row);
                        row = FlowTexts(ArtifactKeys, ArtifactLabels, draw, row);
                        return FlowFlags("SubClassType", SubFlags, null, draw, row);
                }
            }

            /// <summary>
            /// A read-only line that takes one row when Index exists and no row otherwise.
            /// </summary>
            private int FlowIndex(bool draw, int row)
            {
                if (!Has("Index")) return row;
                if (draw)
                {
                    int y = RowY(row);
                    if (InView(y))
                    {
                        var index = new MirLabel
                        {
                            Parent = this,
                            Location = new Point(4, y),
                            Size = new Size(System.Math.Max(40, Size.Width - 8), Line),
                            ForeColour = Color.White,
                            Text = "Index " + Get("Index")
                        };
                        Keep(index);
                    }
                }
                return row + 1;
            }

            private int FlowPairs(bool draw, int row)
            {
                // Column width is only needed when drawing. A pair with neither key present takes
                // no row. A pair with one key keeps that key in its own column, so MinAC alone
                // sits on the left with the right half blank.
                int col = draw ? ColW() : 0;
                for (int i = 0; i + 1 < PairKeys.Length; i += 2)
                {
                    bool left = Has(PairKeys[i]);
                    bool right = Has(PairKeys[i + 1]);
                    if (!left && !right) continue;
                    if (draw)
                    {
                        int y = RowY(row);
                        if (InView(y))
                        {
                            if (left) TextField(PairLabels[i], PairKeys[i], 4, y, col - 8);
                            if (right) TextField(PairLabels[i + 1], PairKeys[i + 1], 4 + col, y, col - 8);
                        }
                    }
                    row++;
                }
                return row;
            }

            /// <summary>
            /// Rows taken by <paramref name="keys"/>, two to a row. Rows off screen are not drawn.
            /// </summary>
            private int FlowTexts(string[] keys, string[] labels, bool draw, int row)
            {
                // Missing keys take no space, because only present keys advance place. Five
                // present keys fill (5 + 1) / 2 = 3 rows, and the third row has one field in the
                // left column.
                int present = 0;
                for (int i = 0; i < keys.Length; i++) if (Has(keys[i])) present++;
                if (draw && present > 0)
                {
                    int col = ColW();
                    int place = 0;
                    for (int i = 0; i < keys.Length; i++)
                    {
                        if (!Has(keys[i])) continue;
                        int y = RowY(row + place / 2);
                        if (InView(y))
                        {
                            // When the label array is shorter than the key array, the key itself
                            // becomes the caption.
                            string caption = i < labels.Length ? labels[i] : keys[i];
                            TextField(caption, keys[i], 4 + (place % 2) * col, y, col - 8);
                        }
                        place++;
                    }
                }
                if (present == 0) return row;
                return row + (present + 1) / 2;
            }

            /// <summary>Rows taken by a set of checkboxes, two to a row.</summary>
            private int FlowChecks(string[] keys, string[] labels, bool draw, int row)
            {
                // Uses the same packing as FlowTexts, two present keys to a row, with checkboxes
                // in place of text boxes.
                int present = 0;
                for (int i = 0; i < keys.Length; i++) if (Has(keys[i])) present++;
                if (draw && present > 0)
                {
                    int col = ColW();
                    int place = 0;
                    for (int i = 0; i < keys.Length; i++)
                    {
                        if (!Has(keys[i])) continue;
                        int y = RowY(row + place / 2);
                        if (InView(y))
                        {
                            string caption = i < labels.Length ? labels[i] : keys[i];
                            CheckField(caption, keys[i], 4 + (place % 2) * col, y, col - 8);
                        }
                        place++;
                    }
                }
                if (present == 0) return row;
                return row + (present + 1) / 2;
            }

            private int FlowFlags(string key, string[] flags, string[] captions, bool draw, int row)
            {
                // When the key is missing no rows are taken. When it is present, every flag gets a
                // toggle, set or not.
                if (!Has(key) || flags == null || flags.Length == 0) return row;
                if (draw)
                {
                    int col = ColW();
                    for (int i = 0; i < flags.Length; i++)
                    {
                        int y = RowY(row + i / 2);
                        // Rows outside the view are skipped but still counted in the returned row
                        // total.
                        if (!InView(y)) continue;
                        string caption = captions != null && i < captions.Length ? captions[i] : flags[i];
                        FlagField(key, flags[i], caption, 4 + (i % 2) * col, y, col - 8);
                    }
                }
                // Rows depend on the length of the flag list, not on how many flags are set. The
                // 15 Bind flags take 8 rows.
                return row + (flags.Length + 1) / 2;
            }

            /// <summary>
            /// More is the only section on its page, so it starts at row 0 and captions each field
            /// with its own name.
            /// </summary>
            private int FlowMore(bool draw)
            {
                if (_more.Count == 0) return 0;
                if (draw)
                {
                    int col = ColW();
                    for (int i = 0; i < _more.Count; i++)
                    {
                        int y = RowY(i / 2);
                        if (InView(y)) TextField(_more[i], _more[i], 4 + (i % 2) * col, y, col - 8);
                    }
                }
                return (_more.Count + 1) / 2;
            }

            // ------------------------------------------------------------------ controls

            private void TextField(string caption, string key, int x, int y, int width)
            {
                // The caption takes 7 pixels per character plus 6, at least 64, and leaves at
                // least 44 pixels for the box. With width 232 and "Required Gender" (15
                // characters), the label is 111 wide and the box is 232 - 111 - 4 = 117 wide.
                int labelWidth = System.Math.Min(System.Math.Max(64, caption.Length * 7 + 6), System.Math.Max(64, width - 44));
                var label = new MirLabel
                {
                    Parent = this,
                    Location = new Point(x, y),
                    Size = new Size(labelWidth, Line),
                    ForeColour = Color.White,
                    Text = caption
                };
                var box = new MirTextBox
                {
                    Parent = this,
                    Location = new Point(x + labelWidth + 4, y),
                    Size = new Size(System.Math.Max(40, width - labelWidth - 4), Line),
                    MaxLength = key == "ToolTip" ? 800 : 400,
                    Text = Get(key),
                    BackColour = Color.Black,
                    ForeColour = Color.White,
                    CanLoseFocus = true
                };
                string captured = key;
                // A rebuild writes controls back from _values, that must not feed back into it.
                box.TextBox.TextChanged += (o, e) => { if (_showing) return; _values[captured] = box.Text ?? string.Empty; if (captured == "Type") ApplySpecialTitle(); };
                box.TextBox.MouseWheel += Wheel;
                Keep(label);
                Keep(box);
            }

            private void CheckField(string caption, string key, int x, int y, int width)
            {
                // Only "true", in any case, counts as checked. Any other value, empty included,
                // shows unchecked.
                bool on = IsOn(Get(key));
                var label = new MirLabel
                {
                    Parent = this,
                    Location = new Point(x, y),
                    Size = new Size(System.Math.Max(40, width), Line),
                    ForeColour = Color.White,
                    Text = Mark(on) + caption
                };
                string captured = key;
                // Reads the stored value at click time instead of the drawn state, and always
                // writes lowercase "true" or "false", so a loaded "True" becomes "false" after one
                // click and "true" after two.
                label.Click += (o, e) =>
                {
                    bool now = !IsOn(Get(captured));
                    _values[captured] = now ? "true" : "false";
                    label.Text = Mark(now) + caption;
                };
                Keep(label);
            }

            private void FlagField(string key, string flag, string caption, int x, int y, int width)
            {
                bool on = HasFlag(Get(key), flag);
                var label = new MirLabel
                {
                    Parent = this,
                    Location = new Point(x, y),
                    Size = new Size(System.Math.Max(40, width), Line),
                    ForeColour = Color.White,
                    Text = Mark(on) + caption
                };
                string capturedKey = key;
                string capturedFlag = flag;
                // Re-splits the current value, removes the first case-insensitive match or appends
                // the flag, and joins the result with the key's separator. An empty list is stored
                // as an empty string. With "DontDrop, DontSell", clicking DontSell leaves
                // "DontDrop". With "None", clicking DontSell gives "DontSell", because "None" is
                // dropped when the value is split.
                label.Click += (o, e) =>
                {
                    System.Collections.Generic.List<string> all = SplitFlags(Get(capturedKey));
                    int existing = -1;
                    for (int i = 0; i < all.Count; i++)
                        if (all[i].Equals(capturedFlag, StringComparison.OrdinalIgnoreCase)) { existing = i; break; }
                    if (existing >= 0) all.RemoveAt(existing); else all.Add(capturedFlag);
                    _values[capturedKey] = all.Count == 0 ? string.Empty : string.Join(Sep(capturedKey), all);
                    // The flag was absent before the click exactly when it is now on.
                    label.Text = Mark(existing < 0) + caption;
                };
                Keep(label);
            }

            /// <summary>Keeps a control across page builds, so the next one can dispose it.</summary>
            private void Keep(MirControl control)
            {
                // The wheel is hooked on each page control too, so scrolling works wherever the
                // pointer rests.
                control.MouseWheel += Wheel;
                _body.Add(control);
            }

            /// <summary>Scrolls the panel two rows per wheel notch and lays the page out again.</summary>
            private void Wheel(object sender, MouseEventArgs e)
            {
                // No scroll range or missing event data means nothing to do. Wheel up moves
                // content up by two rows (44 pixels), and wheel down moves it down.
                if (_maxScroll <= 0 || e == null) return;
                int steps = e.Delta > 0 ? -2 : 2;
                int next = _scroll + steps * Pitch;
                // Clamped to the range. With _scroll 30 and the wheel up, -14 becomes 0. A step
                // that changes nothing skips the rebuild.
                if (next < 0) next = 0;
                if (next > _maxScroll) next = _maxScroll;
                if (next == _scroll) return;
                _scroll = next;
                Show(_page, true);
            }

            /// <summary>
            /// Vertical range that stops with the last row on the last screenful, so scrolling cannot
            /// leave the panel holding blank space past the final row.
            /// </summary>
            private void SetScroll(int top, int rows)
            {
                // The bottom of the last row is top + (rows - 1) * Pitch + Line. For 20 rows on a
                // 300-pixel panel that is 24 + 418 + 18 = 460, so the maximum scroll is 160. No
                // rows means no scrolling, and the current offset is clamped into the new range.
                _maxScroll = 0;
                if (rows > 0)
                    _maxScroll = System.Math.Max(0, (top + (rows - 1) * Pitch + Line) - System.Math.Max(0, Size.Height));
                if (_scroll > _maxScroll) _scroll = _maxScroll;
                if (_scroll < 0) _scroll = 0;
            }

            private int ColW()
            {
                // Half the inner width, but at least 160. A 500-wide panel gives 246, and narrower
                // panels let the right column run past the edge.
                return System.Math.Max(160, (Size.Width - 8) / 2);
            }

            private int RowY(int row)
            {
                // Row 3 at scroll 44 gives 24 + 66 - 44 = 46.
                return Top + row * Pitch - _scroll;
            }

            private bool InView(int y)
            {
                // Size is 0x0 until the panel is parented and placed.
                if (Size.Height <= 0) return true;
                // A row counts only when it lies fully between the tab row and the bottom edge. On
                // a 300-high panel, y 280 ends at 298 and is shown, while y 284 ends at 302 and is
                // hidden.
                return y >= Top && y + Line <= Size.Height;
            }

            private bool Has(string key)
            {
                return _values.ContainsKey(key);
            }

            private string Get(string key)
            {
                string value;
                // A missing key or a null value reads as empty.
                return _values.TryGetValue(key, out value) && value != null ? value : string.Empty;
            }

            /// <summary>The separator to join a flag list with, "," unless the loaded value used another.</summary>
            private string Sep(string key)
            {
                string separator;
                return (_flagSep.TryGetValue(key, out separator) && !string.IsNullOrEmpty(separator)) ? separator : ",";
            }

            /// <summary>
            /// The separator already used between flags in the value itself, ", " when there is a space,
            /// otherwise ",", so a save that changed nothing writes the value back as it came.
            /// </summary>
            private static string FlagSeparator(string value)
            {
                // "DontDrop, DontSell" gives ", ", while "DontDrop,DontSell" and a single flag
                // such as "DontDrop" give ",".
                if (string.IsNullOrEmpty(value)) return ",";
                return value.IndexOf(", ", StringComparison.Ordinal) >= 0 ? ", " : ",";
            }

            private static bool IsOn(string value)
            {
                return value != null && value.Equals("true", StringComparison.OrdinalIgnoreCase);
            }

            private static bool HasFlag(string value, string flag)
            {
                System.Collections.Generic.List<string> all = SplitFlags(value);
                for (int i = 0; i < all.Count; i++)
                    if (all[i].Equals(flag, StringComparison.OrdinalIgnoreCase)) return true;
                return false;
            }

            private static System.Collections.Generic.List<string> SplitFlags(string value)
            {
                var list = new System.Collections.Generic.List<string>();
                if (string.IsNullOrWhiteSpace(value)) return list;
                // Splits on commas only, trims each part, and drops empties and "None" in any
                // case. "A, ,B" gives A and B, and " None " gives an empty list.
                foreach (string part in value.Split(new char[] { ',' }))
                {
                    string item = part.Trim();
                    if (item.Length == 0 || item.Equals("None", StringComparison.OrdinalIgnoreCase)) continue;
                    list.Add(item);
                }
                return list;
            }

            private static string Mark(bool on)
            {
                return on ? "[x] " : "[ ] ";
            }

            /// <summary>
            /// Adds only the keys that the tabs show as fields. The flag arrays hold values, not
            /// keys, so they are left out, while the four keys drawn by FlowIndex and FlowFlags are
            /// added by hand.
            /// </summary>
            private static System.Collections.Generic.HashSet<string> BuildPlaced()
            {
                var set = new System.Collections.Generic.HashSet<string>(StringComparer.Ordinal);
                AddKeys(set, GeneralKeys);
                AddKeys(set, CheckKeys);
                AddKeys(set, ArtifactKeys);
                AddKeys(set, PairKeys);
                AddKeys(set, RestKeys);
                AddKeys(set, SpecialChecks);
                set.Add("Index");
                set.Add("SubClassType");
                set.Add("Bind");
                set.Add("Unique");
                return set;
            }

            private static void AddKeys(System.Collections.Generic.HashSet<string> set, string[] keys)
            {
                for (int i = 0; i < keys.Length; i++) set.Add(keys[i]);
            }

            /// <summary>
            /// Paired with GeneralLabels by position, so an entry added to one array needs its
            /// matching entry in the other at the same index.
            /// </summary>
            private static readonly string[] GeneralKeys = new[]
            {
                "Name", "Type", "Grade", "Set", "RandomStatsId",
                "Weight", "Durability", "StackSize", "Price",
                "Shape", "Image", "Effect", "RequiredType", "RequiredClass", "RequiredGender", "RequiredAmount",
                "Light", "ToolTip", "Slots"
            };
            private static readonly string[] GeneralLabels = new[]
            {
                "Item Name", "Item Type", "Item Grade", "Item Set", "Random Stats",
                "Weight", "Durability", "Stack Size", "Price",
                "Shape", "Image", "Effect", "Required Type", "Required Class", "Required Gender", "Required Amount",
                "Light", "ToolTip", "Slots"
            };

            /// <summary>
            /// Paired with CheckLabels by position. Each of these is a "true" or "false" toggle.
            /// </summary>
            private static readonly string[] CheckKeys = new[]
            {
                "StartItem", "ClassBased", "LevelBased", "NeedIdentify", "ShowGroupPickup", "CanFastRun", "CanAwakening", "GlobalDropNotify", "CanTransmogify"
            };
            private static readonly string[] CheckLabels = new[]
            {
                "Starting Item", "ClassBased", "LevelBased", "Mystery Stats", "Show Group Pickup", "Fast Run", "Can Awaken", "Notify on Drop", "Can Transmogify"
            };

            private static readonly string[] ArtifactKeys = new[] { "ArtifactEffect" };
            private static readonly string[] ArtifactLabels = new[] { "Artifact Effect" };

            /// <summary>
            /// Drawn with no captions, so these strings appear on screen as written and are also
            /// the tokens stored in SubClassType. Twenty flags take 10 rows on General.
            /// </summary>
            private static readonly string[] SubFlags = new[]
            {
                "Warrior", "Knight", "Barbarian", "EldritchKnight", "Commander", "BattleSmith",
                "Taoist", "Cleric", "Paladin",
                "Wizard", "Magus", "Cryomancer", "Sanguinemancer", "WildMage",
                "Assassin", "Rogue", "ArcaneTrickster",
                "Archer", "Arbalester", "HorizonWalker"
            };

            /// <summary>
            /// Min and max pairs, each pair shown side by side on one row.
            /// </summary>
            private static readonly string[] PairKeys = new[]
            {
                "MinAC", "MaxAC",
                "MinMAC", "MaxMAC",
                "MinDC", "MaxDC",
                "MinMC", "MaxMC",
                "MinSC", "MaxSC"
            };
            /// <summary>
            /// Paired with PairKeys by position.
            /// </summary>
            private static readonly string[] PairLabels = new[]
            {
                "Min AC", "Max AC",
                "Min MAC", "Max MAC",
                "Min DC", "Max DC",
                "Min MC", "Max MC",
                "Min SC", "Max SC"
            };

            /// <summary>
            /// Shown on Basic after the pairs, packed two present keys to a row. Paired with
            /// RestLabels by position.
            /// </summary>
            private static readonly string[] RestKeys = new[]
            {
                "MaxAcRate", "MaxMacRate", "HP", "MP", "HPrate", "MPrate",
                "Accuracy", "Agility", "AttackSpeed", "Luck", "Strong",
                "HealthRecovery", "SpellRecovery", "MagicResist", "PoisonResist", "PoisonRecovery", "PoisonAttack",
                "Freezing", "Holy",
                "BagWeight", "HandWeight", "WearWeight",
                "CriticalRate", "CriticalDamage", "Reflect", "HpDrainRate"
            };
            private static readonly string[] RestLabels = new[]
            {
                "Ac Rate", "Mac Rate", "HP", "MP", "Hp+%", "Mp+%",
                "Accuracy", "Agility", "A. Speed", "Luck", "Strong",
                "HP Regen", "MP Regen", "Mag Resist", "Pois Res", "Pois Recov", "Poison Attack",
                "Freezing", "Holy",
                "Bag Weight", "Hand Weight", "Wear Weight",
                "Critical rate", "Critical Dmg", "Reflect", "HP Drain"
            };

            /// <summary>
            /// The tokens written into the Bind value, paired by position with BindLabels, which
            /// are only captions.
            /// </summary>
            private static readonly string[] BindFlags = new[]
            {
                "DontDrop", "DontDeathdrop", "DestroyOnDrop", "DontSell", "DontTrade", "DontRepair", "NoSRepair",
                "DontStore", "DontUpgrade", "BindOnEquip", "BreakOnDeath", "NoWeddingRing", "UnableToRent",
                "UnableToDisassemble", "NoMail"
            };
            private static readonly string[] BindLabels = new[]
            {
                "Dont drop", "Dont Death drop", "Destroy on drop", "Dont sell", "Dont Trade", "Dont Repair", "Dont Special Repair",
                "Dont Store", "Dont Upgrade", "Bind on Equip", "Break on Death", "Disabled Weddingring", "Unable To Rent",
                "Unable To Disassemble", "Unable To Mail"
            };

            /// <summary>
            /// Checkboxes placed at the top of the Special page.
            /// </summary>
            private static readonly string[] SpecialChecks = new[] { "CanMine", "CanPhase" };
            private static readonly string[] SpecialCheckLabels = new[] { "Pickaxe", "Can Phase" };

            /// <summary>
            /// The tokens written into the Unique value, paired by position with UniqueLabels.
            /// </summary>
            private static readonly string[] UniqueFlags = new[]
            {
                "Paralize", "Teleport", "Clearring", "Protection", "Revival", "Muscle", "Flame", "Healing",
                "Probe", "Skill", "NoDuraLoss", "Blink", "Artifact"
            };
            private static readonly string[] UniqueLabels = new[]
            {
                "Paralysis ring", "Teleport ring", "Clear ring", "Protection ring", "Revival ring", "Muscle ring", "Flame ring",
                "Healing ring", "Probe necklace", "Skill necklace", "No dura loss", "Blink", "Artifact"
            };

            /// <summary>Built after the key arrays above. Everything a tab or section above placed, so the rest only sees what is left over.</summary>
            private static readonly System.Collections.Generic.HashSet<string> PlacedKeys = BuildPlaced();
        }

        /// <summary>
        /// The guild record editor.
        ///
        /// Notice, Spare points and Experience are editable. Level, Membercount and Gold are shown for
        /// context only.
        /// </summary>
        private sealed partial class GuildRecordEditor : MirControl
        {
            private readonly MirLabel _name;
            private readonly MirLabel _facts;
            private readonly MirTextBox _notice;
            private readonly MirTextBox _points;
            private readonly MirTextBox _experience;

            /// <summary>
            /// Each field's name and type in arrival order, repeated names included.
            /// </summary>
            private readonly System.Collections.Generic.List<Slot> _slots = new System.Collections.Generic.List<Slot>();

            /// <summary>The record, by the same key the server sent.</summary>
            private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.Ordinal);

            public GuildRecordEditor()
            {
                // Every control sits at a fixed pixel position. The labels are held only through
                // their parent, not in fields.
                _name = new MirLabel { Parent = this, Location = new Point(4, 4), Size = new Size(400, 18), ForeColour = Color.Gold, Text = "Guild" };

                var noticeLabel = new MirLabel { Parent = this, Location = new Point(4, 28), Size = new Size(80, 18), ForeColour = Color.White, Text = "Notice" };
                _notice = new MirTextBox { Parent = this, Location = new Point(88, 28), Size = new Size(360, 72), MaxLength = 2000, ForeColour = Color.White, CanLoseFocus = true };
                _notice.MultiLine();

                var pointsLabel = new MirLabel { Parent = this, Location = new Point(4, 108), Size = new Size(80, 18), ForeColour = Color.White, Text = "Spare points" };
                // Spare points accept at most 3 characters and experience at most 18. Nothing here
                // checks that the text is numeric.
                _points = new MirTextBox { Parent = this, Location = new Point(88, 108), Size = new Size(80, 18), MaxLength = 3, ForeColour = Color.White, CanLoseFocus = true };
                var experienceLabel = new MirLabel { Parent = this, Location = new Point(180, 108), Size = new Size(80, 18), ForeColour = Color.White, Text = "Experience" };
                _experience = new MirTextBox { Parent = this, Location = new Point(264, 108), Size = new Size(120, 18), MaxLength = 18, ForeColour = Color.White, CanLoseFocus = true };

                // Placeholder text, replaced by the real figures on Load.
                _facts = new MirLabel { Parent = this, Location = new Point(4, 136), Size = new Size(500, 18), ForeColour = Color.White, Text = "Level, members, and gold are not edited here." };
            }

            /// <summary>
            /// One tuple per key, straight from the server, kept in order with its type and value.
            /// </summary>
            public void Load(System.Collections.Generic.IEnumerable<System.ValueTuple<string, string, string>> fields)
            {
                // Clears earlier state, so each load fully replaces the last. A null type is
                // stored as "string" and a null value as empty. For a repeated name the last value
                // wins.
                _slots.Clear();
                _values.Clear();
                if (fields != null)
                {
                    foreach (System.ValueTuple<string, string, string> field in fields)
                    {
                        string name = field.Item1 ?? string.Empty;
                        _slots.Add(new Slot { Name = name, Type = field.Item2 ?? "string" });
                        _values[name] = field.Item3 ?? string.Empty;
                    }
                }
                _name.Text = "Guild " + Value("Name");
                // The multiline box shows the notice with CRLF line breaks.
                _notice.Text = Value("Notice").Replace("\r\n", "\n").Replace("\n", "\r\n");
                _points.Text = Value("SparePoints");
                _experience.Text = Value("Experience");
                _facts.Text = "Level " + Value("Level") + "    Members " + Value("Membercount") + "    Gold " + Value("Gold");
            }
        }
    }
}
