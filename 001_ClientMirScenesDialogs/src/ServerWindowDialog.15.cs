/*
 * Provides a tabbed form for editing one server-admin database record held as key, type and value
 * string triples. Load stores the triples, picks a fixed page layout for the catalog, builds one
 * clickable tab label per page and draws the first page. Show rebuilds a page's text boxes,
 * checkbox labels and flag grids from the shared value map, and their handlers write edits
 * straight back into it. Collect then reads that map for every loaded key, so whatever is edited
 * on any page reaches the result whether or not its page is still shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Client.Admin;
using Client.MirControls;

namespace Client.MirScenes.Dialogs
{
    public sealed partial class ServerWindowDialog : MirControl
    {
        #region Record tabbed editor

        // One page per group section; every loaded key is submitted with its current value.

        private sealed partial class RecordFormEditor : MirControl
        {
            /// <summary>
            /// Resets all three maps and refills them from the triples, with Item1 as key, Item2 as
            /// type and Item3 as value; null types and values become empty strings. A key repeated
            /// in the input keeps the type and value of its last occurrence.
            /// </summary>
            private void Store(IEnumerable<ValueTuple<string, string, string>> fields)
            {
                _values.Clear();
                _loaded.Clear();
                _types.Clear();
                foreach (ValueTuple<string, string, string> field in fields)
                {
                    _values[field.Item1] = field.Item3 ?? string.Empty;
                    _loaded.Add(field.Item1);
                    _types[field.Item1] = field.Item2 ?? string.Empty;
                }
            }

            /// <summary>
            /// Store must run first: the default page list is built from the loaded keys, and Show
            /// reads values through Get, so both need the new record in place.
            /// </summary>
            public void Load(ServerAdminDbCatalog catalog, IEnumerable<ValueTuple<string, string, string>> fields)
            {
                Store(fields);
                // Guild records skip the catalog switch and get a single page built from a fixed
                // key list passed through Present and Specs.
                _pages = catalog == ServerAdminDbCatalog.Guild
                    ? new[] { new PageSpec { Title = "Guild", Fields = Specs(Present("Name", "Notice", "SparePoints", "Experience", "Level", "Membercount", "Gold")).ToArray() } }
                    : Pages(catalog);
                // Tabs are built before Show because Show colours the tab labels to mark the
                // active page.
                BuildTabs();
                Show(0);
            }

            /// <summary>
            /// Builds the submission from the loaded keys in their stored order, pairing each key
            /// with the type Store recorded and the value Get returns now. A loaded key whose field
            /// was never shown or edited goes back with its original value.
            /// </summary>
            public List<ValueTuple<string, string, string>> Collect()
            {
                var result = new List<ValueTuple<string, string, string>>();
                foreach (string key in _loaded)
                {
                    // Every field goes back with the type Store recorded. Only loaded keys are
                    // returned, so a checkbox toggled for a key absent from the record is never
                    // submitted.
                    result.Add(ValueTuple.Create(key, _types[key], Get(key)));
                }
                return result;
            }

            /// <summary>
            /// Disposes the tab labels of any earlier Load, then lays out one label per page from
            /// left to right with a 4-pixel gap between them.
            /// </summary>
            private void BuildTabs()
            {
                for (int i = 0; i < _tabs.Count; i++) _tabs[i].Dispose();
                _tabs.Clear();
                int x = 4;
                for (int i = 0; i < _pages.Length; i++)
                {
                    // The loop variable is copied so that each click handler opens its own page
                    // rather than the value of i after the loop.
                    int index = i;
                    // Width grows with the title length and has a floor of 52: "Basic Stats" gives
                    // 11 * 7 + 8 = 85, while "Guild" gives 43 and is raised to 52.
                    int width = Math.Max(52, _pages[i].Title.Length * 7 + 8);
                    MirLabel tab = new MirLabel
                    {
                        Parent = this,
                        Location = new Point(x, 0),
                        Size = new Size(width, 18),
                        ForeColour = Color.Gold,
                        BackColour = Color.FromArgb(255, 55, 50, 40),
                        Border = true,
                        BorderColour = Color.FromArgb(255, 120, 100, 60),
                        Text = _pages[i].Title,
                        DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter
                    };
                    tab.Click += (o, e) => Show(index);
                    _tabs.Add(tab);
                    x += width + 4;
                }
            }

            /// <summary>
            /// Draws one page. It disposes the controls of the previous page, highlights the chosen
            /// tab, then places fields in reading order. An index outside the page range leaves the
            /// page empty and every tab in the inactive colour.
            /// </summary>
            private void Show(int page)
            {
                _page = page;
                for (int i = 0; i < _pageControls.Count; i++) _pageControls[i].Dispose();
                _pageControls.Clear();
                for (int i = 0; i < _tabs.Count; i++)
                    _tabs[i].BackColour = i == page ? Color.FromArgb(255, 90, 70, 30) : Color.FromArgb(255, 55, 50, 40);
                if (page < 0 || page >= _pages.Length) return;
                // Text and check fields share two columns; each flag block starts on its own row.
                int half = Math.Max(180, Size.Width / 2);
                // Rows are 22 pixels apart starting at y = 24, below the tab strip. With a width
                // of 500, half is 250, so column 0 sits at x = 4 and column 1 at x = 254.
                int row = 0;
                int col = 0;
                foreach (FieldSpec field in _pages[page].Fields)
                {
                    // A flag block spans the full width. A half-filled row is closed first, and
                    // FlagBlock moves row past its own lines so later fields continue below it
                    // with col back at 0.
                    if (field.Kind == FieldKind.Flags)
                    {
                        if (col != 0) { row++; col = 0; }
                        FlagBlock(field, ref row);
                        continue;
                    }
                    int x = 4 + col * half;
                    int y = 24 + row * 22;
                    if (field.Kind == FieldKind.Check)
                        Check(field, x, y);
                    else
                        TextRow(field, x, y, half - 8);
                    // Two text or check fields fill a row before moving down.
                    col++;
                    if (col > 1) { col = 0; row++; }
                }
            }

            /// <summary>
            /// Draws a 92-pixel caption and a text box to its right. With width 242 the box is 148
            /// wide, and it never goes below 40.
            /// </summary>
            private void TextRow(FieldSpec field, int x, int y, int width)
            {
                Add(new MirLabel { Parent = this, Location = new Point(x, y), Size = new Size(92, 18), ForeColour = Color.White, Text = field.Label });
                MirTextBox box = new MirTextBox
                {
                    Parent = this,
                    Location = new Point(x + 94, y),
                    Size = new Size(Math.Max(40, width - 94), 18),
                    MaxLength = 400,
                    ForeColour = Color.White,
                    CanLoseFocus = true,
                    Text = Get(field.Key)
                };
                string key = field.Key;
                // Edits are kept only for keys the record actually has. A field the page lists but
                // the record lacks shows as empty, and typing in it changes nothing.
                box.TextBox.TextChanged += (o, e) => { if (_loaded.Contains(key)) _values[key] = box.Text ?? string.Empty; };
                Add(box);
            }

            /// <summary>
            /// Shows a boolean as a clickable "[x]" or "[ ]" caption instead of a checkbox control.
            /// </summary>
            private void Check(FieldSpec field, int x, int y)
            {
                // Get returns an empty string for a missing key, so such a field starts unchecked.
                bool on = IsOn(Get(field.Key));
                MirLabel label = new MirLabel
                {
                    Parent = this,
                    Location = new Point(x, y),
                    Size = new Size(170, 18),
                    ForeColour = Color.White,
                    Text = (on ? "[x] " : "[ ] ") + field.Label
                };
                string key = field.Key;
                label.Click += (o, e) =>
                {
                    // The current state is read back from the value map on each click, not kept in
                    // a closure. A stored "1" reads as on, so one click writes "false" and the
                    // next writes "true".
                    bool value = !IsOn(Get(key));
                    _values[key] = value ? "true" : "false";
                    label.Text = (value ? "[x] " : "[ ] ") + field.Label;
                };
                Add(label);
            }

            /// <summary>
            /// Draws a gold heading on the current row, then one toggle label per flag in a grid
            /// three columns wide and 200 pixels apart. row is advanced by reference to just past
            /// the block.
            /// </summary>
            private void FlagBlock(FieldSpec field, ref int row)
            {
                Add(new MirLabel { Parent = this, Location = new Point(4, 24 + row * 22), AutoSize = true, ForeColour = Color.Gold, Text = field.Label });
                row++;
                // The stored value is parsed once to set each label's initial mark.
                HashSet<string> set = SplitFlags(Get(field.Key));
                int column = 0;
                for (int i = 0; i < field.Flags.Length; i++)
                {
                    string flag = field.Flags[i];
                    // Captions fall back to the raw flag name when no label list is given or it is
                    // shorter than the flag list, as with the Subclass block.
                    string caption = field.FlagLabels != null && i < field.FlagLabels.Length ? field.FlagLabels[i] : flag;
                    int x = 4 + (column % 3) * 200;
                    int y = 24 + row * 22;
                    bool value = set.Contains(flag);
                    MirLabel label = new MirLabel
                    {
                        Parent = this,
                        Location = new Point(x, y),
                        Size = new Size(190, 18),
                        ForeColour = Color.White,
                        Text = (value ? "[x] " : "[ ] ") + caption
                    };
                    string key = field.Key;
                    string captured = flag;
                    // Each click re-parses the stored value, so every label of the same block
                    // toggles against the latest state. Add returning false means the flag was
                    // already set, so it is removed instead, and the set is written back as text.
                    label.Click += (o, e) =>
                    {
                        HashSet<string> current = SplitFlags(Get(key));
                        if (!current.Add(captured)) current.Remove(captured);
                        _values[key] = JoinFlags(current);
                        label.Text = (current.Contains(captured) ? "[x] " : "[ ] ") + caption;
                    };
                    Add(label);
                    column++;
                    // A row is finished after every third flag.
                    if (column % 3 == 0) row++;
                }
                // A partly filled last row still takes a line. With 20 flags the loop advances six
                // rows and this adds a seventh; with 15 it adds none.
                if (column % 3 != 0) row++;
            }

            /// <summary>
            /// Controls are already parented by their initializers, so this only records them for
            /// Show to dispose when the page changes.
            /// </summary>
            private void Add(MirControl control)
            {
                _pageControls.Add(control);
            }

            /// <summary>
            /// A missing key yields an empty string rather than null, which keeps IsOn and
            /// SplitFlags free of null checks.
            /// </summary>
            private string Get(string key)
            {
                string value;
                return _values.TryGetValue(key, out value) ? value : string.Empty;
            }

            /// <summary>
            /// Only "true" in any letter case or "1" count as on; anything else, including an empty
            /// string, is off.
            /// </summary>
            private static bool IsOn(string value)
            {
                return value.Equals("true", StringComparison.OrdinalIgnoreCase) || value == "1";
            }

            /// <summary>
            /// Parses a flag list into a set that ignores letter case, so a stored "dontdrop" still
            /// marks the "DontDrop" label.
            /// </summary>
            private static HashSet<string> SplitFlags(string value)
            {
                HashSet<string> set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (string.IsNullOrWhiteSpace(value)) return set;
                // Commas and spaces both separate names and empty pieces are dropped, so
                // "DontDrop, DontSell" gives two entries. "None" is discarded as the empty marker.
                string[] parts = value.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < parts.Length; i++)
                    if (!parts[i].Equals("None", StringComparison.OrdinalIgnoreCase)) set.Add(parts[i]);
                return set;
            }

            /// <summary>
            /// The inverse of SplitFlags: an empty set is written as "None", and otherwise names
            /// are joined with ", " in the set's enumeration order, not the order of the block's
            /// flag list.
            /// </summary>
            private static string JoinFlags(HashSet<string> set)
            {
                return set.Count == 0 ? "None" : string.Join(", ", set);
            }

            /// <summary>
            /// Maps a catalog to its fixed page list. Each helper builds a fresh array per call.
            /// </summary>
            private PageSpec[] Pages(ServerAdminDbCatalog catalog)
            {
                switch (catalog)
                {
                    case ServerAdminDbCatalog.Items: return ItemPages();
                    case ServerAdminDbCatalog.Monsters: return MonsterPages();
                    case ServerAdminDbCatalog.Npcs: return NpcPages();
                    case ServerAdminDbCatalog.Quests: return QuestPages();
                    case ServerAdminDbCatalog.Magics: return MagicPages();
                    case ServerAdminDbCatalog.Shops: return ShopPages();
                    // Catalogs without a page list get one page of every loaded field.
                    default: return new[] { new PageSpec { Title = "Fields", Fields = Specs(Ordered(_loaded)).ToArray() } };
                }
            }

            /// <summary>
            /// These layouts do not depend on which keys the record carries. On General, 29 text
            /// and check fields fill rows 0 to 14 with the last one alone, so the Subclass heading
            /// starts on row 15 and its 20 flags take rows 16 to 22. The Binding and Rings label
            /// lists match their flag lists index for index, with 15 and 13 entries.
            /// </summary>
            private static PageSpec[] ItemPages()
            {
                return new[]
                {
                    new PageSpec { Title = "General", Fields = new[] {
                        FieldSpec.Text("Item Name", "Name"), FieldSpec.Text("Item Type", "Type"),
                        FieldSpec.Text("Item Grade", "Grade"), FieldSpec.Text("Item Set", "Set"),
                        FieldSpec.Text("Random Stats", "RandomStatsId"), FieldSpec.Text("Weight", "Weight"),
                        FieldSpec.Text("Durability", "Durability"), FieldSpec.Text("Stack Size", "StackSize"),
                        FieldSpec.Text("Price", "Price"), FieldSpec.Text("Shape", "Shape"),
                        FieldSpec.Text("Image", "Image"), FieldSpec.Text("Effect", "Effect"),
                        FieldSpec.Text("Required Type", "RequiredType"), FieldSpec.Text("Required Class", "RequiredClass"),
                        FieldSpec.Text("Required Gender", "RequiredGender"), FieldSpec.Text("Required Amount", "RequiredAmount"),
                        FieldSpec.Text("Light", "Light"), FieldSpec.Text("ToolTip", "ToolTip"),
                        FieldSpec.Text("Slots", "Slots"), FieldSpec.Check("Starting Item", "StartItem"),
                        FieldSpec.Check("ClassBased", "ClassBased"), FieldSpec.Check("LevelBased", "LevelBased"),
                        FieldSpec.Check("Mystery Stats", "NeedIdentify"), FieldSpec.Check("Show Group Pickup", "ShowGroupPickup"),
                        FieldSpec.Check("Fast Run", "CanFastRun"), FieldSpec.Check("Can Awaken", "CanAwakening"),
                        FieldSpec.Check("Notify on Drop", "GlobalDropNotify"), FieldSpec.Check("Can Transmogify", "CanTransmogify"),
                        FieldSpec.Text("Artifact Effect", "ArtifactEffect"),
                        FieldSpec.Flag("Subclass", "SubClassType", new[] { "Warrior", "Knight", "Barbarian", "EldritchKnight", "Commander", "BattleSmith", "Taoist", "Cleric", "Paladin", "Wizard", "Magus", "Cryomancer", "Sanguinemancer", "WildMage", "Assassin", "Rogue", "ArcaneTrickster", "Archer", "Arbalester", "HorizonWalker" }, null)
                    } },
                    new PageSpec { Title = "Basic Stats", Fields = new[] {
                        FieldSpec.Text("Min AC", "MinAC"), FieldSpec.Text("Max AC", "MaxAC"),
                        FieldSpec.Text("Min MAC", "MinMAC"), FieldSpec.Text("Max MAC", "MaxMAC"),
                        FieldSpec.Text("Ac Rate", "MaxAcRate"), FieldSpec.Text("Mac Rate", "MaxMacRate"),
                        FieldSpec.Text("Min DC", "MinDC"), FieldSpec.Text("Max DC", "MaxDC"),
                        FieldSpec.Text("Min MC", "MinMC"), FieldSpec.Text("Max MC", "MaxMC"),
                        FieldSpec.Text("Min SC", "MinSC"), FieldSpec.Text("Max SC", "MaxSC"),
                        FieldSpec.Text("HP", "HP"), FieldSpec.Text("MP", "MP"),
                        FieldSpec.Text("Hp+%", "HPrate"), FieldSpec.Text("Mp+%", "MPrate"),
                        FieldSpec.Text("Accuracy", "Accuracy"), FieldSpec.Text("Agility", "Agility"),
                        FieldSpec.Text("A. Speed", "AttackSpeed"), FieldSpec.Text("Luck", "Luck"),
                        FieldSpec.Text("Strong", "Strong"), FieldSpec.Text("HP Regen", "HealthRecovery"),
                        FieldSpec.Text("MP Regen", "SpellRecovery"), FieldSpec.Text("Mag Resist", "MagicResist"),
                        FieldSpec.Text("Pois Res", "PoisonResist"), FieldSpec.Text("Pois Recov", "PoisonRecovery"),
                        FieldSpec.Text("Poison Attack", "PoisonAttack"), FieldSpec.Text("Freezing", "Freezing"),
                        FieldSpec.Text("Holy", "Holy"), FieldSpec.Text("Bag Weight", "BagWeight"),
                        FieldSpec.Text("Hand Weight", "HandWeight"), FieldSpec.Text("Wear Weight", "WearWeight"),
                        FieldSpec.Text("Critical rate", "CriticalRate"), FieldSpec.Text("Critical Dmg", "CriticalDamage"),
                        FieldSpec.Text("Reflect", "Reflect"), FieldSpec.Text("HP Drain", "HpDrainRate")
                    } },
                    new PageSpec { Title = "Binding", Fields = new[] {
                        FieldSpec.Flag("Bind", "Bind", new[] { "DontDrop", "DontDeathdrop", "DestroyOnDrop", "DontSell", "DontTrade", "DontRepair", "NoSRepair", "DontStore", "DontUpgrade", "BindOnEquip", "BreakOnDeath", "NoWeddingRing", "UnableToRent", "UnableToDisassemble", "NoMail" }, new[] { "Dont drop", "Dont Death drop", "Destroy on drop", "Dont sell", "Dont Trade", "Dont Repair", "Dont Special Repair", "Dont Store", "Dont Upgrade", "Bind on Equip", "Break on Death", "Disabled Weddingring", "Unable To Rent", "Unable To Disassemble", "Unable To Mail" })
                    } },
                    new PageSpec { Title = "Special Stats", Fields = new[] {
                        FieldSpec.Check("Pickaxe", "CanMine"), FieldSpec.Check("Can Phase", "CanPhase"),
                        FieldSpec.Flag("Rings", "Unique", new[] { "Paralize", "Teleport", "Clearring", "Protection", "Revival", "Muscle", "Flame", "Healing", "Probe", "Skill", "NoDuraLoss", "Blink", "Artifact" }, new[] { "Paralysis ring", "Teleport ring", "Clear ring", "Protection ring", "Revival ring", "Muscle ring", "Flame ring", "Healing ring", "Probe necklace", "Skill necklace", "No dura loss", "Blink", "Artifact" })
                    } }
                };
            }

            /// <summary>
            /// A single page, so only one tab is drawn. Its text and check fields fill the two
            /// columns in the order listed.
            /// </summary>
            private static PageSpec[] MonsterPages()
            {
                return new[]
                {
                    new PageSpec { Title = "Info", Fields = new[] {
                        FieldSpec.Text("Monster Name", "Name"), FieldSpec.Text("Image", "Image"),
                        FieldSpec.Text("AI", "AI"), FieldSpec.Text("Effect", "Effect"),
                        FieldSpec.Text("Level", "Level"), FieldSpec.Text("Light", "Light"),
                        FieldSpec.Text("View Range", "ViewRange"), FieldSpec.Text("Cool Eye", "CoolEye"),
                        FieldSpec.Text("HP", "HP"), FieldSpec.Text("Experience", "Experience"),
                        FieldSpec.Text("Min AC", "MinAC"), FieldSpec.Text("Max AC", "MaxAC"),
                        FieldSpec.Text("Min MAC", "MinMAC"), FieldSpec.Text("Max MAC", "MaxMAC"),
                        FieldSpec.Text("Min DC", "MinDC"), FieldSpec.Text("Max DC", "MaxDC"),
                        FieldSpec.Text("Min MC", "MinMC"), FieldSpec.Text("Max MC", "MaxMC"),
                        FieldSpec.Text("Min SC", "MinSC"), FieldSpec.Text("Max SC", "MaxSC"),
                        FieldSpec.Text("Accuracy", "Accuracy"), FieldSpec.Text("Agility", "Agility"),
                        FieldSpec.Text("Attack Speed", "AttackSpeed"), FieldSpec.Text("Move Speed", "MoveSpeed"),
                        FieldSpec.Check("Can Push", "CanPush"), FieldSpec.Check("Can Tame", "CanTame"),
                        FieldSpec.Check("Auto Rev", "AutoRev"), FieldSpec.Check("Undead", "Undead"),
                        FieldSpec.Text("Boss Level", "BossLevel"), FieldSpec.Text("Music", "Music")
                    } }
                };
            }

            /// <summary>
            /// Two pages. The time fields on Visibility are shown as plain text boxes next to the
            /// "Only at set times" check.
            /// </summary>
            private static PageSpec[] NpcPages()
            {
                return new[]
                {
                    new PageSpec { Title = "Info", Fields = new[] {
                        FieldSpec.Text("File Name", "FileName"), FieldSpec.Text("Name", "Name"),
                        FieldSpec.Text("Map", "MapIndex"), FieldSpec.Text("Location", "Location"),
                        FieldSpec.Text("Image", "Image"), FieldSpec.Text("Rate", "Rate"),
                        FieldSpec.Text("Conquest", "Conquest"), FieldSpec.Check("Show on big map", "ShowOnBigMap"),
                        FieldSpec.Check("Can teleport to", "CanTeleportTo"), FieldSpec.Text("Icon", "BigMapIcon"),
                        FieldSpec.Text("Collect quests", "CollectQuestIndexes"), FieldSpec.Text("Finish quests", "FinishQuestIndexes")
                    } },
                    new PageSpec { Title = "Visibility", Fields = new[] {
                        FieldSpec.Text("Min Level", "MinLev"), FieldSpec.Text("Max Level", "MaxLev"),
                        FieldSpec.Text("Class Required", "ClassRequired"), FieldSpec.Text("Day to Show", "DayofWeek"),
                        FieldSpec.Text("Needed Flag", "FlagNeeded"), FieldSpec.Check("Only at set times", "TimeVisible"),
                        FieldSpec.Text("Start Hour", "HourStart"), FieldSpec.Text("Start Minute", "MinuteStart"),
                        FieldSpec.Text("End Hour", "HourEnd"), FieldSpec.Text("End Minute", "MinuteEnd")
                    } }
                };
            }

            /// <summary>
            /// One page of text fields. Task and reward lists are edited as raw strings and sent
            /// back exactly as typed.
            /// </summary>
            private static PageSpec[] QuestPages()
            {
                return new[]
                {
                    new PageSpec { Title = "Info", Fields = new[] {
                        FieldSpec.Text("Name", "Name"), FieldSpec.Text("Group", "Group"), FieldSpec.Text("Type", "Type"),
                        FieldSpec.Text("File Name", "FileName"), FieldSpec.Text("Goto Text", "GotoMessage"),
                        FieldSpec.Text("Kill Text", "KillMessage"), FieldSpec.Text("Item Text", "ItemMessage"),
                        FieldSpec.Text("Flag Text", "FlagMessage"), FieldSpec.Text("Min Level", "RequiredMinLevel"),
                        FieldSpec.Text("Max Level", "RequiredMaxLevel"), FieldSpec.Text("Required Quest", "RequiredQuest"),
                        FieldSpec.Text("Required Class", "RequiredClass"), FieldSpec.Text("Description", "Description"),
                        FieldSpec.Text("Task", "TaskDescription"), FieldSpec.Text("Completion", "CompletionDescription"),
                        FieldSpec.Text("Kill tasks", "KillTasks"), FieldSpec.Text("Item tasks", "ItemTasks"),
                        FieldSpec.Text("Flag tasks", "FlagTasks"), FieldSpec.Text("Carry items", "CarryItems"),
                        FieldSpec.Text("Fixed rewards", "FixedRewards"), FieldSpec.Text("Select rewards", "SelectRewards")
                    } }
                };
            }
        }

        #endregion
    }
}
