/*
 * Two nested editor panels of the server window dialog turn lists of (name, type, value) string
 * triples into labels, click-to-toggle checkboxes and text boxes, and turn the edited state back
 * into triples. ConfigRecordEditor keeps values by name in first-seen order, spreads known names
 * over five fixed tabs and puts every other name on an extra "More" tab, rebuilding the page's
 * controls on each Show. SystemDialogEditor keeps one record per incoming triple and lays them out
 * page by page with a moving cursor, then adds any unplaced fields at the end; on page 8 its text
 * boxes are disabled while the Enabled flag is off. Callers call Load, let the user edit, then
 * call Collect. Control event handlers write edits straight into the stored values, so Collect
 * never reads the controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirNetwork;

namespace Client.MirScenes.Dialogs
{
    public sealed partial class ServerWindowDialog : MirControl
    {
        private sealed partial class ConfigRecordEditor : MirControl
        {
            /// <summary>
            /// Known names for each fixed tab; the outer index is the tab page (0 to 4), matching
            /// the captions built in the constructor. A name listed here is shown only if the
            /// loaded data contains it.
            /// </summary>
            private static readonly string[][] GroupKeys = new string[][]
            {
                new string[] { "VersionPath", "CheckVersion", "RelogDelay", "Multithreaded", "ThreadLimit", "SpawnMultiplier", "EnforceDBChecks" },
                new string[] { "IPAddress", "Port", "TimeOut", "MaxUser", "MaxIP", "FairConnectionPacketQueue", "FairConnectionPacketsPerProcess", "StartHTTPService", "HTTPIPAddress", "HTTPTrustedIPAddress" },
                new string[]
                {
                    "AllowNewAccount", "AllowChangePassword", "AllowLogin", "AllowNewCharacter", "AllowDeleteCharacter", "AllowStartGame", "AllowCreateAssassin", "AllowCreateArcher",
                    "AllowedResolution"
                },
                new string[] { "SaveDelay" },
                new string[] { "SafeZoneBorder", "SafeZoneHealing", "GameMasterEffect", "LineMessageTimer" }
            };
            /// <summary>
            /// Static initializers run in textual order, so GroupKeys is already filled when this
            /// runs; declaring this field above GroupKeys would make BuildGrouped read null.
            /// </summary>
            private static readonly HashSet<string> Grouped = BuildGrouped();

            /// <summary>
            /// Names in the order they were first loaded; this fixes both Collect's output order
            /// and the More tab's row order.
            /// </summary>
            private readonly List<string> _order = new List<string>();
            /// <summary>
            /// Both dictionaries compare names ordinally, so "Port" and "port" are separate
            /// entries.
            /// </summary>
            private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.Ordinal);
            private readonly Dictionary<string, string> _types = new Dictionary<string, string>(StringComparer.Ordinal);
            /// <summary>
            /// Controls of the current page only. Show disposes them on every rebuild, while tab
            /// labels are not kept here and survive.
            /// </summary>
            private readonly List<MirControl> _pageControls = new List<MirControl>();
            /// <summary>
            /// The five fixed tabs; page index 5 means the optional More tab.
            /// </summary>
            private readonly MirLabel[] _tabs = new MirLabel[5];

            public ConfigRecordEditor()
            {
                Size = new Size(700, 300);
                var names = new[] { "Version", "Network", "Permissions", "Database", "Optional" };
                var x = 4;
                for (var i = 0; i < names.Length; i++)
                {
                    // A for loop shares one variable across iterations, so without this copy every
                    // lambda would see i after the loop ends (5) and every tab would open the More
                    // page.
                    var page = i;
                    _tabs[i] = MakeTab(names[i], x, () => Show(page));
                    // Tabs sit side by side with a 4-pixel gap. For example, "Version" is 7
                    // characters wide, giving max(52, 57) = 57, so the next tab starts at 4 + 57 +
                    // 4 = 65.
                    x += _tabs[i].Size.Width + 4;
                }

                // The More tab, created later only when needed, goes right after the last fixed
                // tab.
                _moreX = x;
                PaintTabs();
            }

            /// <summary>
            /// Replaces everything held. Item1 is the name, Item2 the type and Item3 the value.
            /// Null or empty names are skipped, and a null sequence leaves the editor empty. A
            /// repeated name takes the later type and value but keeps its first position in _order.
            /// </summary>
            public void Load(IEnumerable<ValueTuple<string, string, string>> fields)
            {
                _order.Clear();
                _values.Clear();
                _types.Clear();
                if (fields != null)
                {
                    foreach (var field in fields)
                    {
                        if (string.IsNullOrEmpty(field.Item1)) continue;
                        if (_values.ContainsKey(field.Item1))
                        {
                            _values[field.Item1] = field.Item3 ?? string.Empty;
                            _types[field.Item1] = field.Item2 ?? string.Empty;
                        }
                        else
                        {
                            _order.Add(field.Item1);
                            _values[field.Item1] = field.Item3 ?? string.Empty;
                            _types[field.Item1] = field.Item2 ?? string.Empty;
                        }
                    }
                }

                // Loaded data may no longer have ungrouped names, so the More tab can vanish; a
                // view left on page 5 then falls back to the first tab.
                EnsureMoreTab();
                if (_page == 5 && _moreTab == null) _page = 0;
                // Until the first Load, OnSizeChanged does not build pages.
                _ready = true;
                Show(_page);
            }

            /// <summary>
            /// Returns one triple per distinct name in first-loaded order, with the type and value
            /// as currently stored; neither string is ever null.
            /// </summary>
            public List<ValueTuple<string, string, string>> Collect()
            {
                var fields = new List<ValueTuple<string, string, string>>(_order.Count);
                for (var i = 0; i < _order.Count; i++)
                {
                    var key = _order[i];
                    string type;
                    _types.TryGetValue(key, out type);
                    string value;
                    _values.TryGetValue(key, out value);
                    fields.Add(ValueTuple.Create(key, type ?? string.Empty, value ?? string.Empty));
                }

                return fields;
            }

            protected override void OnSizeChanged()
            {
                base.OnSizeChanged();
                // Row and column widths come from Size, so a resize rebuilds the current page. The
                // _showing check keeps this from re-entering a rebuild already in progress.
                if (_ready && !_showing) Show(_page);
            }

            /// <summary>
            /// Checks whether any loaded name is missing from every group; only such names need the
            /// More tab.
            /// </summary>
            private void EnsureMoreTab()
            {
                var any = false;
                for (var i = 0; i < _order.Count; i++)
                {
                    if (Grouped.Contains(_order[i]))
                        continue;

                    any = true;
                    break;
                }

                if (any)
                {
                    // The tab is built once and kept across later Loads that still need it.
                    if (_moreTab == null) _moreTab = MakeTab("More", _moreX, () => Show(5));
                    return;
                }

                if (_moreTab == null) return;
                // With no ungrouped names the tab is disposed, so it no longer shows or takes
                // clicks.
                _moreTab.Dispose();
                _moreTab = null;
            }

            private MirLabel MakeTab(string title, int x, Action click)
            {
                // Width is about 7 pixels per character plus padding, but at least 52.
                var width = Math.Max(52, title.Length * 7 + 8);
                var tab = new MirLabel
                {
                    Parent = this,
                    Location = new Point(x, 0),
                    Size = new Size(width, 18),
                    ForeColour = Color.Gold,
                    BackColour = Color.FromArgb(255, 55, 50, 40),
                    Border = true,
                    BorderColour = Color.FromArgb(255, 120, 100, 60),
                    Text = title,
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter
                };
                tab.Click += (o, e) => click();
                return tab;
            }

            /// <summary>
            /// The selected tab gets the brighter brown background and the others the default.
            /// </summary>
            private void PaintTabs()
            {
                for (var i = 0; i < _tabs.Length; i++)
                    _tabs[i].BackColour = i == _page ? Color.FromArgb(255, 90, 70, 30) : Color.FromArgb(255, 55, 50, 40);

                if (_moreTab == null)
                    return;

                _moreTab.BackColour = _page == 5 ? Color.FromArgb(255, 90, 70, 30) : Color.FromArgb(255, 55, 50, 40);
            }

            /// <summary>
            /// Rebuilds a page from scratch: dispose the old page's controls, repaint the tabs, add
            /// the optional note, then lay the page's names out in a two-column grid with 22-pixel
            /// rows.
            /// </summary>
            private void Show(int page)
            {
                if (_showing)
                    return;

                _showing = true;
                _page = page;

                for (var i = 0; i < _pageControls.Count; i++)
                    _pageControls[i].Dispose();

                _pageControls.Clear();
                PaintTabs();

                // Content starts below the 18-pixel tab strip.
                var top = 22;
                var note = Note(page);
                if (!string.IsNullOrEmpty(note))
                {
                    Add(new MirLabel
                    {
                        Parent = this,
                        Location = new Point(4, top),
                        Size = new Size(Math.Max(40, Size.Width - 8), 36),
                        ForeColour = Color.Gold,
                        DrawFormat = TextFormatFlags.WordBreak,
                        Text = note
                    });
                    top += 40;
                }

                var keys = Keys(page);
                // Column width is half the usable width, but never under 200. At width 700 that is
                // (700 - 12) / 2 = 344, so the columns start at x = 4 and x = 348.
                var half = Math.Max(200, Math.Max(0, Size.Width - 12) / 2);
                var row = 0;
                var col = 0;
                for (var i = 0; i < keys.Count; i++)
                {
                    var key = keys[i];
                    // VersionPath takes a full row and is passed as read-only to TextRow.
                    var full = string.Equals(key, "VersionPath", StringComparison.Ordinal);
                    // A full-width name that comes up while the right column is free starts a new
                    // row, leaving that right cell empty.
                    if (full && col != 0)
                    {
                        col = 0;
                        row++;
                    }

                    // At width 700 a full-width row is 344 * 2 - 8 = 680 pixels and a normal cell
                    // is 336.
                    var width = full ? half * 2 - 8 : half - 8;
                    var x = 4 + col * half;
                    var y = top + row * 22;

                    if (IsBool(key))
                    {
                        Check(key, x, y, width);
                    }
                    else
                    {
                        TextRow(key, x, y, width, full);
                    }

                    // Normal cells fill left then right, then wrap to a new row; a full-width row
                    // always ends its row.
                    if (full)
                    {
                        col = 0;
                        row++;
                    }
                    else
                    {
                        col++;
                        if (col > 1)
                        {
                            col = 0;
                            row++;
                        }
                    }
                }

                // While _showing was true, TextChanged handlers skipped their writes, so building
                // the boxes does not count as an edit.
                _showing = false;
            }

            private void TextRow(string key, int x, int y, int width, bool readOnly)
            {
                var caption = Caption(key);
                // The label fits its caption but is capped at width - 80 (never under 92). For
                // "HTTP Trusted IP Address" (23 chars) in a 336 cell: min(max(92, 165), 256) =
                // 165, which leaves the box 336 - 165 - 4 = 167.
                var labelWidth = Math.Min(Math.Max(92, caption.Length * 7 + 4), Math.Max(92, width - 80));
                Add(new MirLabel
                {
                    Parent = this,
                    Location = new Point(x, y),
                    Size = new Size(labelWidth, 18),
                    ForeColour = Color.White,
                    Text = caption
                });

                var box = new MirTextBox
                {
                    Parent = this,
                    Location = new Point(x + labelWidth + 4, y),
                    Size = new Size(Math.Max(40, width - labelWidth - 4), 18),
                    MaxLength = 400,
                    BackColour = Color.Black,
                    ForeColour = Color.White,
                    CanLoseFocus = true,
                    Text = Get(key)
                };
                // Read-only boxes are disabled but keep the same black and white colours as
                // editable ones.
                if (readOnly)
                {
                    box.Enabled = false;
                    box.BackColour = Color.Black;
                    box.ForeColour = Color.White;
                }

                // The handler writes only to a name already present in _values, so typing can
                // change values but never add a name that is not in _order.
                var captured = key;
                box.TextBox.TextChanged += (o, e) =>
                {
                    if (_showing) return;
                    if (_values.ContainsKey(captured))
                        _values[captured] = box.Text ?? string.Empty;
                };
                Add(box);
            }

            /// <summary>
            /// Builds a clickable "[x] " or "[ ] " label. Each click flips the stored value and
            /// always writes it back as lowercase "true" or "false", whatever form the loaded value
            /// had (such as "1").
            /// </summary>
            private void Check(string key, int x, int y, int width)
            {
                var caption = Caption(key);
                var on = IsOn(Get(key));
                var label = new MirLabel
                {
                    Parent = this,
                    Location = new Point(x, y),
                    Size = new Size(Math.Max(40, width), 18),
                    ForeColour = Color.White,
                    Text = (on ? "[x] " : "[ ] ") + caption
                };
                var captured = key;
                label.Click += (o, e) =>
                {
                    if (!_values.ContainsKey(captured)) return;
                    var next = !IsOn(Get(captured));
                    _values[captured] = StoredBool(next);
                    label.Text = (next ? "[x] " : "[ ] ") + caption;
                };
                Add(label);
            }

            /// <summary>
            /// Page 5 returns ungrouped names in load order. Pages 0 to 4 return the group's names
            /// that were loaded, in GroupKeys order rather than load order. Any other page yields
            /// no rows.
            /// </summary>
            private List<string> Keys(int page)
            {
                var keys = new List<string>();
                if (page == 5)
                {
                    for (var i = 0; i < _order.Count; i++)
                    {
                        if (!Grouped.Contains(_order[i]))
                            keys.Add(_order[i]);
                    }

                    return keys;
                }

                if (page < 0 || page >= GroupKeys.Length) return keys;
                var group = GroupKeys[page];
                for (var i = 0; i < group.Length; i++)
                {
                    if (_values.ContainsKey(group[i]))
                        keys.Add(group[i]);
                }

                return keys;
            }

            private void Add(MirControl control)
            {
                _pageControls.Add(control);
            }

            private string Get(string key)
            {
                string value;
                // A missing name and a null value both read as an empty string.
                return _values.TryGetValue(key, out value) ? (value ?? string.Empty) : string.Empty;
            }

            private bool IsBool(string key)
            {
                string type;
                if (!_types.TryGetValue(key, out type) || string.IsNullOrEmpty(type))
                    return false;

                // Only a type of "bool" or "Boolean" (any case) gets a checkbox; a missing or
                // other type gets a text row.
                return string.Equals(type, "bool", StringComparison.OrdinalIgnoreCase) || string.Equals(type, "Boolean", StringComparison.OrdinalIgnoreCase);
            }

            private static string Note(int page)
            {
                // Pages 0 and 1 carry a guidance note that pushes the grid down by 40 pixels;
                // other pages have none.
                if (page == 0)
                    return "Thread count applies after the server is reopened. Spawn multiplier applies immediately.";
                if (page == 1)
                    return "HTTP IP must start with http:// or https:// and end with /.";
                return null;
            }

            private static string Caption(string key)
            {
                // Names not listed show as themselves, which is what the More tab mostly displays.
                switch (key)
                {
                    case "VersionPath": return "Version Path";
                    case "CheckVersion": return "Check for client version";
                    case "RelogDelay": return "Relog Delay";
                    case "Multithreaded": return "Multithreaded";
                    case "ThreadLimit": return "Thread count";
                    case "SpawnMultiplier": return "Spawn multiplier";
                    case "EnforceDBChecks": return "Enforce database checks";
                    case "IPAddress": return "IP Address";
                    case "Port": return "Port";
                    case "TimeOut": return "TimeOut";
                    case "MaxUser": return "Max User";
                    case "MaxIP": return "Max IP";
                    case "FairConnectionPacketQueue": return "Fair packet queue";
                    case "FairConnectionPacketsPerProcess": return "Packets per tick";
                    case "StartHTTPService": return "Start HTTP Service";
                    case "HTTPIPAddress": return "HTTP IP Address";
                    case "HTTPTrustedIPAddress": return "HTTP Trusted IP Address";
                    case "AllowNewAccount": return "Allow New Account Creation";
                    case "AllowChangePassword": return "Allow Users To Change Their Password";
                    case "AllowLogin": return "Allow Accounts To Login";
                    case "AllowNewCharacter": return "Allow New Character Creation";
                    case "AllowDeleteCharacter": return "Allow Character Deletion";
                    case "AllowStartGame": return "Allow Characters to Login to Game World";
                    case "AllowCreateAssassin": return "Allow Creation of the Assassin Class";
                    case "AllowCreateArcher": return "Allow Creation of the Archer Class";
                    case "AllowedResolution": return "Max Resolution Allowed";
                    case "SaveDelay": return "Save Delay";
                    case "SafeZoneBorder": return "Show SafeZone Borders";
                    case "SafeZoneHealing": return "Enable auto-healing in SafeZone";
                    case "GameMasterEffect": return "Game Master Effect";
                    case "LineMessageTimer": return "Line Message Frequency";
                    default: return key;
                }
            }

            private static bool IsOn(string value)
            {
                // "true" in any case and "1" count as on; everything else, including empty, is
                // off.
                if (string.IsNullOrEmpty(value)) return false;
                if (string.Equals(value, bool.TrueString, StringComparison.OrdinalIgnoreCase))
                    return true;
                return string.Equals(value, "1", StringComparison.Ordinal);
            }

            private static string StoredBool(bool on)
            {
                // bool.TrueString is "True", so this yields "true" or "false"; the invariant
                // culture keeps the lowercasing from depending on the user's locale.
                return (on ? bool.TrueString : bool.FalseString).ToLower(System.Globalization.CultureInfo.InvariantCulture);
            }

            private static HashSet<string> BuildGrouped()
            {
                // Collects every name from all groups into one ordinal set for the ungrouped test.
                var set = new HashSet<string>(StringComparer.Ordinal);
                for (var i = 0; i < GroupKeys.Length; i++)
                {
                    for (var j = 0; j < GroupKeys[i].Length; j++)
                        set.Add(GroupKeys[i][j]);
                }

                return set;
            }
        }

        private sealed partial class SystemDialogEditor : MirControl
        {
            /// <summary>
            /// Row is the vertical step after each placed item; Big and Small are the text-box
            /// length limits for non-numeric and numeric types.
            /// </summary>
            private const int Row = 20;
            private const int Big = 200;
            private const int Small = 24;
            /// <summary>
            /// Layout cursor: each placing method draws at (_x, _y) with these widths, then moves
            /// _y down by Row. SetColumn and FullColumn reposition it.
            /// </summary>
            private int _x;
            private int _y;
            private int _labelWidth;
            private int _boxWidth;
            /// <summary>
            /// _dragon is true only while page 8 is loaded; _dragonOn mirrors that page's Enabled
            /// checkbox and decides whether its text boxes are editable.
            /// </summary>
            private bool _dragon;
            private bool _dragonOn = true;
            /// <summary>
            /// _fields keeps load order. _ui holds every created control for disposal on the next
            /// Load, and _boxes holds just the text boxes, including point boxes, for the dragon
            /// lock.
            /// </summary>
            private readonly List<Field> _fields = new List<Field>();
            private readonly List<MirControl> _ui = new List<MirControl>();
            private readonly List<MirTextBox> _boxes = new List<MirTextBox>();

            public SystemDialogEditor()
            {
                Size = new Size(700, 300);
            }

            /// <summary>
            /// Clears the old controls and records, then builds one Field per triple with null
            /// parts turned into empty strings. Original keeps the loaded value so point fields can
            /// fall back to it. Duplicate names are kept, but Find only ever returns the first.
            /// </summary>
            public void Load(int page, IEnumerable<ValueTuple<string, string, string>> fields)
            {
                ClearUi();
                _fields.Clear();
                _dragon = page == 8;
                _dragonOn = true;
                if (fields != null)
                {
                    foreach (var field in fields)
                    {
                        var value = field.Item3 ?? string.Empty;
                        _fields.Add(new Field
                        {
                            Name = field.Item1 ?? string.Empty,
                            Type = field.Item2 ?? string.Empty,
                            Value = value,
                            Original = value
                        });
                    }
                }

                // On the dragon page, a missing Enabled field counts as on, so the boxes stay
                // editable.
                if (_dragon)
                {
                    var enabled = Find("Enabled");
                    _dragonOn = enabled == null || IsOn(enabled.Value);
                }

                // Title row at the top, then a full-width column starting at y = 18 for the page
                // body.
                Add(new MirLabel
                {
                    Location = new Point(4, 0),
                    Size = new Size(Math.Max(120, Width() - 8), 16),
                    ForeColour = Color.Gold,
                    DrawFormat = TextFormatFlags.VerticalCenter,
                    Text = TitleFor(page)
                });

                FullColumn(18);
                // Each page method places its known fields in a set order. Pages without a case,
                // such as 7, list all their fields through Extras.
                switch (page)
                {
                    case 0: PageFishing(); break;
                    case 1: PageMail(); break;
                    case 2: PageGoods(); break;
                    case 3: PageRefining(); break;
                    case 4: PageRelationship(); break;
                    case 5: PageMentor(); break;
                    case 6: PageGem(); break;
                    case 8: PageDragon(); break;
                }

                // Fields not placed by the page method are appended with their raw names as
                // captions. The lock runs last so that it covers every text box created.
                Extras();
                ApplyDragonLock();
            }

            public List<ValueTuple<string, string, string>> Collect()
            {
                var fields = new List<ValueTuple<string, string, string>>(_fields.Count);
                for (var i = 0; i < _fields.Count; i++)
                {
                    var field = _fields[i];
                    // Fields shown as split X/Y boxes are joined back into one value; all others
                    // return their current Value.
                    var value = field.Point ? JoinPoint(field.Original, field.X, field.Y) : field.Value ?? string.Empty;
                    fields.Add(ValueTuple.Create(field.Name, field.Type ?? string.Empty, value));
                }

                return fields;
            }

            private void PageFishing()
            {
                // Each placer does nothing for a null Find result, so fields absent from the data
                // are skipped without leaving gaps.
                Text(Find("FishingAttempts"), "Attempts / round");
                Text(Find("FishingSuccessStart"), "Success Rate Start %");
                Text(Find("FishingSuccessMultiplier"), "Success Rate Multiplier");
                Text(Find("FishingDelay"), "Delay / ms");
                // The section header appears only when at least one of the fields under it exists.
                if (Find("FishingMonster") != null || Find("FishingMobSpawnChance") != null)
                    Header("Monster");
                Text(Find("FishingMonster"), "Mob Spawn");
                Text(Find("FishingMobSpawnChance"), "Mob Spawn Chance %");
            }

            private void PageMail()
            {
                if (Find("MailAutoSendGold") != null || Find("MailAutoSendItems") != null)
                    Header("Auto Send");
                Check(Find("MailAutoSendGold"), "Gold");
                Check(Find("MailAutoSendItems"), "Items");
                Check(Find("MailFreeWithStamp"), "Send Mail Free with stamp");
                Text(Find("MailCostPer1KGold"), "Cost Per 1k");
                Text(Find("MailItemInsurancePercentage"), "Insurance % Per Item");
            }

            private void PageGoods()
            {
                Check(Find("GoodsOn"), "Goods Resold");
                Text(Find("GoodsMaxStored"), "Max Goods Stored");
                Text(Find("GoodsBuyBackTime"), "Buy Back Time / Mins");
                Text(Find("GoodsBuyBackMaxStored"), "Max Buy Back Stored");
            }

            private void PageRefining()
            {
                Check(Find("OnlyRefineWeapon"), "Only Weapon Refining");
                Text(Find("RefineBaseChance"), "Base Success Chance (%)");
                Text(Find("RefineTime"), "Refine Time (Minutes)");
                Text(Find("RefineIncrease"), "Normal Stat Increase");
                Text(Find("RefineCritChance"), "Critical Chance (%)");
                Text(Find("RefineCritIncrease"), "Crit Increase Multiplier");
                Text(Find("RefineWepStatReduce"), "Weapon Diminishing Returns");
                Text(Find("RefineItemStatReduce"), "Item Diminishing Returns");
                Text(Find("RefineCost"), "Refine Cost");
                Text(Find("RefineOreName"), "Ore Name");
            }

            private void PageRelationship()
            {
                Check(Find("WeddingRingRecall"), "Recall with Wedding Ring");
                Text(Find("LoverEXPBonus"), "Bonus % Experience in Group");
                Text(Find("MarriageCooldown"), "Marriage Cooldown (Days)");
                Text(Find("MarriageLevelRequired"), "Marriage Required Level");
                Text(Find("ReplaceWedRingCost"), "Replace Ring Cost");
            }

            private void PageMentor()
            {
                Check(Find("MentorSkillBoost"), "Mentee 2x Skill Speed (with Mentor)");
                Text(Find("MentorLevelGap"), "Mentor Level Gap");
                Text(Find("MentorLength"), "Mentor Length (Days)");
                Text(Find("MentorDamageBoost"), "Mentor Damage Boost (With Mentee)");
                Text(Find("MentorExpBoost"), "Mentee EXP Boost (With Mentor)");
                Text(Find("MenteeExpBank"), "EXP to Mentor at End (%)");
            }

            private void PageGem()
            {
                Check(Find("GemStatIndependent"), "Gem Stat Independent");
            }

            /// <summary>
            /// Puts the Enabled checkbox full width, then two columns starting at the same y:
            /// configuration fields on the left with 124-pixel labels, and experience levels on the
            /// right with 80-pixel labels. At width 700, half = max(160, 340) = 340, so the right
            /// column starts at x = 348.
            /// </summary>
            private void PageDragon()
            {
                Check(Find("Enabled"), "Enable Dragon");

                var topY = _y;
                var width = Width();
                var half = Math.Max(160, (width - Row) / 2);

                SetColumn(4, topY, half, 124);

                // The header appears only if some configuration field below it exists.
                if (Find("MapFileName") != null || Find("MonsterName") != null || Find("BodyName") != null || Find("Location") != null || (Find("X") != null && Find("Y") != null) || Find("Level") != null || Find("Experience") != null)
                    Header("Config");
                Text(Find("MapFileName"), "Map File Name");
                // Separate X and Y fields are preferred; otherwise a combined Location value is
                // split into two boxes.
                if (Find("X") != null && Find("Y") != null)
                {
                    Text(Find("X"), "X");
                    Text(Find("Y"), "Y");
                }
                else
                {
                    Split(Find("Location"), "X", "Y");
                }
                Text(Find("MonsterName"), "Monster Name");
                Text(Find("BodyName"), "Body Name");
                var top = Find("DropAreaTop");
                var bottom = Find("DropAreaBottom");
                if (top != null || bottom != null)
                {
                    Header("Drop area");
                    Split(top, "Top X", "Top Y");
                    Split(bottom, "Bottom X", "Bottom Y");
                }

                // Level and Experience are shown as plain text and cannot be edited, but are still
                // returned unchanged by Collect.
                ReadOnly(Find("Level"), "Level");
                ReadOnly(Find("Experience"), "Experience");

                // Remembers where the left column ended so the full-width column can resume below
                // whichever column is taller.
                var colY = _y;
                SetColumn(8 + half, topY, half, 80);
                PlaceExps();
                var bottomY = _y;
                FullColumn(Math.Max(colY, bottomY));
            }

            /// <summary>
            /// Gathers unplaced fields named Exp followed by a number of 1 or more, sorts them by
            /// that number so Exp10 follows Exp2, and lists them under an "Exps" header captioned
            /// "Level n".
            /// </summary>
            private void PlaceExps()
            {
                var exps = new List<Field>();
                for (var i = 0; i < _fields.Count; i++)
                {
                    var field = _fields[i];
                    int n;
                    if (field.Placed || !ExpLevel(field.Name, out n))
                        continue;
                    exps.Add(field);
                }

                if (exps.Count == 0)
                    return;

                exps.Sort(CompareExp);
                Header("Exps");
                for (var i = 0; i < exps.Count; i++)
                {
                    int n;
                    ExpLevel(exps[i].Name, out n);
                    Text(exps[i], "Level " + n.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            private void Extras()
            {
                for (var i = 0; i < _fields.Count; i++)
                {
                    var field = _fields[i];
                    // Fields already placed by a page method are skipped, so each field appears
                    // exactly once.
                    if (field.Placed) continue;
                    Text(field, field.Name);
                }
            }

            private void Header(string text)
            {
                // Headers span the label plus box width, but at least 80 pixels.
                Add(new MirLabel
                {
                    Location = new Point(_x, _y),
                    Size = new Size(Math.Max(80, _labelWidth + _boxWidth), 18),
                    ForeColour = Color.Gold,
                    Text = text
                });
                _y += Row;
            }

            private void Check(Field field, string caption)
            {
                // Marking the field placed keeps Extras and later placers from showing it again.
                if (field == null || field.Placed) return;
                field.Placed = true;
                var on = IsOn(field.Value);
                // Only the Enabled checkbox on the dragon page drives the lock.
                var locks = _dragon && string.Equals(field.Name, "Enabled", StringComparison.Ordinal);
                var label = new MirLabel
                {
                    Location = new Point(_x, _y),
                    Size = new Size(Math.Max(220, _labelWidth + _boxWidth), 18),
                    ForeColour = Color.White,
                    Text = (on ? "[x] " : "[ ] ") + caption
                };
                // The handler captures the Field record, so a click updates it directly: the value
                // becomes "true" or "false" and the label is redrawn. On the dragon page this also
                // enables or disables the text boxes.
                label.Click += (o, e) =>
                {
                    var next = !IsOn(field.Value);
                    field.Value = next ? "true" : "false";
                    label.Text = (next ? "[x] " : "[ ] ") + caption;
                    if (!locks) return;
                    _dragonOn = next;
                    ApplyDragonLock();
                };
                Add(label);
                _y += Row;
            }

            private void Text(Field field, string caption)
            {
                if (field == null || field.Placed) return;
                field.Placed = true;
                var label = new MirLabel
                {
                    Location = new Point(_x, _y),
                    Size = new Size(_labelWidth, 18),
                    ForeColour = Color.White,
                    Text = caption
                };
                // Numeric types allow 24 characters and anything else 200.
                var max = Numeric(field.Type) ? Small : Big;
                var box = new MirTextBox
                {
                    Location = new Point(_x + _labelWidth + 4, _y),
                    Size = new Size(Math.Max(40, _boxWidth), 18),
                    MaxLength = max,
                    ForeColour = Color.White,
                    BackColour = Color.Black,
                    CanLoseFocus = true,
                    Text = field.Value ?? string.Empty
                };
                int min, limit;
                // When Range reports bounds for this name, Tint gets the label, current text and
                // bounds once at creation and again after every edit.
                var ranged = Range(field.Name, out min, out limit);
                if (ranged)
                    Tint(label, box.Text, min, limit);
                // Each keystroke stores the box text in the record, so Collect sees the latest
                // text without reading the box.
                box.TextBox.TextChanged += (o, e) =>
                {
                    field.Value = box.Text ?? string.Empty;
                    if (ranged)
                        Tint(label, box.Text, min, limit);
                };
                Add(label);
                Add(box);
                _boxes.Add(box);
                _y += Row;
            }

            private void Split(Field field, string xCaption, string yCaption)
            {
                // Splits a combined "x,y" value into two boxes and marks the field as a point, so
                // Collect rejoins it with JoinPoint.
                if (field == null || field.Placed) return;
                field.Placed = true;
                field.Point = true;
                // The split uses Original, which is the loaded value.
                Halve(field.Original, out field.X, out field.Y);
                PointBox(field, true, xCaption, field.X);
                PointBox(field, false, yCaption, field.Y);
            }

            private void PointBox(Field field, bool xPart, string caption, string text)
            {
                Add(new MirLabel
                {
                    Location = new Point(_x, _y),
                    Size = new Size(_labelWidth, 18),
                    ForeColour = Color.White,
                    Text = caption
                });
                // Point parts are limited to 12 characters; each box writes back only its own
                // half.
                var box = new MirTextBox
                {
                    Location = new Point(_x + _labelWidth + 4, _y),
                    Size = new Size(Math.Max(40, _boxWidth), 18),
                    MaxLength = 12,
                    ForeColour = Color.White,
                    BackColour = Color.Black,
                    CanLoseFocus = true,
                    Text = text ?? string.Empty
                };
                box.TextBox.TextChanged += (o, e) =>
                {
                    if (xPart)
                        field.X = box.Text ?? string.Empty;
                    else
                        field.Y = box.Text ?? string.Empty;
                };
                Add(box);
                _boxes.Add(box);
                _y += Row;
            }

            private void ReadOnly(Field field, string caption)
            {
                // Shows "caption: value" as one label; nothing here can change the value.
                if (field == null || field.Placed) return;
                field.Placed = true;
                Add(new MirLabel
                {
                    Location = new Point(_x, _y),
                    Size = new Size(Math.Max(80, _labelWidth + _boxWidth), 18),
                    ForeColour = Color.White,
                    Text = caption + ": " + (field.Value ?? string.Empty)
                });
                _y += Row;
            }

            private void ApplyDragonLock()
            {
                if (!_dragon)
                    return;

                // Applies to every text box, point boxes included; checkbox labels stay clickable,
                // so Enabled can always be turned back on.
                for (var i = 0; i < _boxes.Count; i++)
                    _boxes[i].Enabled = _dragonOn;
            }

            private void FullColumn(int y)
            {
                var width = Width();
                // Full-width column with 280-pixel labels. At width 700 the column is 692, so
                // boxes get 692 - 280 - 8 = 404 pixels (never under 48).
                SetColumn(4, y, Math.Max(200, width - 8), 280);
            }

            private void SetColumn(int x, int y, int columnWidth, int labelWidth)
            {
                _x = x;
                _y = y;
                _labelWidth = labelWidth;
                _boxWidth = Math.Max(48, columnWidth - labelWidth - 8);
            }

            private int Width()
            {
                // Any width under 400, including a control not yet sized, is laid out as if it
                // were 700 wide.
                return Size.Width < 400 ? 700 : Size.Width;
            }

            private void Add(MirControl control)
            {
                // Parenting here is why the label initializers in this class leave Parent unset.
                control.Parent = this;
                _ui.Add(control);
            }

            private void ClearUi()
            {
                // Disposes every control from the last Load and forgets the text boxes, so the
                // lock no longer touches stale boxes.
                for (var i = _ui.Count - 1; i >= 0; i--)
                    _ui[i].Dispose();
                _ui.Clear();
                _boxes.Clear();
            }

            private Field Find(string name)
            {
                for (var i = 0; i < _fields.Count; i++)
                {
                    // Exact ordinal match; the first of any duplicate names wins.
                    if (string.Equals(_fields[i].Name, name, StringComparison.Ordinal))
                        return _fields[i];
                }

                return null;
            }

            private static int CompareExp(Field a, Field b)
            {
                int na;
                int nb;
                ExpLevel(a.Name, out na);
                ExpLevel(b.Name, out nb);
                return na.CompareTo(nb);
            }

            private static bool ExpLevel(string name, out int level)
            {
                level = 0;
                if (string.IsNullOrEmpty(name) || name.Length < 4)
                    return false;
                if (!name.StartsWith("Exp", StringComparison.Ordinal))
                    return false;

                // Parses the rest of the name after "Exp" as an integer of at least 1. "Exp5"
                // gives 5, while "Exp0", "Exp" and "Experience" are all rejected.
                return int.TryParse(name.Substring(3), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out level) && level >= 1;
            }

            private static void Halve(string value, out string x, out string y)
            {
                var text = value ?? string.Empty;
                // Splits at the first comma and trims both parts. "12, 34" gives "12" and "34";
                // "1,2,3" gives "1" and "2,3"; with no comma the whole text goes to x and y is
                // empty.
                var i = text.IndexOf(',');
                if (i < 0)
                {
                    x = text.Trim();
                    y = string.Empty;
                    return;
                }

                x = text.Substring(0, i).Trim();
                y = text.Substring(i + 1).Trim();
            }

            private static string JoinPoint(string original, string x, string y)
            {
                var left = (x ?? string.Empty).Trim();
                var right = (y ?? string.Empty).Trim();
                int a;
                int b;
                // Both parts must parse as integers, and they are joined without spaces, for
                // example "12" and " 34" become "12,34". Otherwise the loaded value is returned,
                // so an invalid edit such as "12" and "abc" leaves the field as it was.
                if (int.TryParse(left, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out a) &&
                    int.TryParse(right, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out b))
                    return left + "," + right;
                return original ?? string.Empty;
            }

            private static bool IsOn(string value)
            {
                // Only "true" in any case counts as on here; unlike the config editor, "1" is off.
                return value != null && string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
            }

            private static bool Numeric(string type)
            {
                if (string.IsNullOrEmpty(type))
                    return false;

                // The listed type names, in any case, count as numeric and get the short length
                // limit; any other type gets the long one.
                return string.Equals(type, "int", StringComparison.OrdinalIgnoreCase) ||
                       string.Equals(type, "long", StringComparison.OrdinalIgnoreCase) ||
                       string.Equals(type, "uint", StringComparison.OrdinalIgnoreCase) ||
                       string.Equals(type, "byte", StringComparison.OrdinalIgnoreCase) ||
                       string.Equals(type, "short", StringComparison.OrdinalIgnoreCase) ||
                       string.Equals(type, "float", StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
