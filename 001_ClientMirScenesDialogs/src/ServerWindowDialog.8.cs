/*
 * Nested editors of the server administration window turn setting text or monster stats into
 * editable rows, and turn the rows back into text or a binary payload. MiningEditor parses a ';',
 * '|' and ':' separated mining string into MineRow and DropRow objects, and TryCollect
 * range-checks and rejoins them. MonsterTunerEditor fills labelled boxes for one monster, then
 * validates them into fixed-width fields written through ServerAdminClient.Send. SpawnTickEditor
 * and ConquestRecordEditor parse their own setting formats, and FillPipe and JoinPipe convert
 * between pipe rows and string arrays. Each editor tracks the controls it creates, disposes them
 * and rebuilds the screen from its model on every change, while text boxes write edits straight
 * into that model.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Client.MirControls;
using Client.Admin;
using System.Collections.Generic;
using System.Globalization;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// Client UI for the live server administration window.
    /// </summary>
    public sealed partial class ServerWindowDialog : MirControl
    {
        /// <summary>
        /// Edits the mining setting as a list of mines, each with its stats and
        /// its drops, and writes it back as "Name|Regen|Attempts|Hit|Drop|Slots|drop|...;"
        /// where every drop is a colon separated row.
        /// </summary>
        private sealed class MiningEditor : MirControl
        {
            /// <summary>
            /// One mine, with every stat kept as text so boxes can hold any input until TryCollect
            /// checks it; the defaults apply only to mines created with the Add button.
            /// </summary>
            private sealed class MineRow
            {
                public string Name = string.Empty;
                public string Regen = "5";
                public string Attempts = "80";
                public string Hit = "25";
                public string Drop = "10";
                public string Slots = "100";
                public readonly List<DropRow> Drops = new List<DropRow>();
            }

            /// <summary>
            /// One drop entry, whose seven fields are read by Load and written by TryCollect in the
            /// same order: Item, MinSlot, MaxSlot, MinQuality, MaxQuality, Bonus, MaxBonus.
            /// </summary>
            private sealed class DropRow
            {
                public string Item = string.Empty;
                public string MinSlot = "0";
                public string MaxSlot = "0";
                public string MinQuality = "1";
                public string MaxQuality = "1";
                public string Bonus = "0";
                public string MaxBonus = "1";
            }

            /// <summary>
            /// _controls records every control Show builds so the next Show can dispose them; the
            /// status label is not in it and survives rebuilds.
            /// </summary>
            private readonly List<MineRow> _mines = new List<MineRow>();
            private readonly List<MirControl> _controls = new List<MirControl>();
            private readonly MirLabel _status;
            /// <summary>
            /// _mine and _drop are selected indexes, with -1 meaning no selection; _drops is true
            /// while the Drops tab is active.
            /// </summary>
            private int _mine = -1;
            private int _drop = -1;
            private bool _drops;

            public MiningEditor()
            {
                // Created once here rather than in Show, so rebuilding the screen never disposes
                // it and TryCollect can always write an error into it.
                _status = new MirLabel { Parent = this, Location = new System.Drawing.Point(330, 0), Size = new System.Drawing.Size(420, 18), ForeColour = System.Drawing.Color.OrangeRed };
            }

            /// <summary>
            /// Replaces all mines from the setting string; for example
            /// "Iron|5|80|25|10|100|Ore:0:10:1:5:0:1;" yields one mine named Iron with one Ore
            /// drop.
            /// </summary>
            public void Load(string text)
            {
                _mines.Clear();

                // Null or blank text leaves the list empty, so the selection below becomes -1 and
                // only the list, buttons and tabs are drawn.
                if (!string.IsNullOrWhiteSpace(text))
                    foreach (string one in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] part = one.Split('|');

                        // Entries with fewer than six pipe fields are skipped silently; the stat
                        // texts are not checked here, so bad numbers surface only in TryCollect.
                        if (part.Length < 6)
                            continue;

                        MineRow mine = new MineRow { Name = part[0], Regen = part[1], Attempts = part[2], Hit = part[3], Drop = part[4], Slots = part[5] };

                        // Every pipe field after the sixth is a drop; drops with fewer than seven
                        // colon parts are discarded, and parts beyond the seventh are ignored.
                        for (int i = 6; i < part.Length; i++)
                        {
                            string[] drop = part[i].Split(':');

                            if (drop.Length >= 7)
                                mine.Drops.Add(new DropRow { Item = drop[0], MinSlot = drop[1], MaxSlot = drop[2], MinQuality = drop[3], MaxQuality = drop[4], Bonus = drop[5], MaxBonus = drop[6] });
                        }

                        _mines.Add(mine);
                    }

                // Selects the first mine, clears the drop selection and returns to the Stats tab
                // before rebuilding.
                _mine = _mines.Count > 0 ? 0 : -1;
                _drop = -1;
                _drops = false;
                Show();
            }

            /// <summary>
            /// Checks every number and rebuilds the mining setting string.
            /// When a value is not a whole number from 0 to 255 the reason is
            /// returned and shown in the status label.
            /// </summary>
            public bool TryCollect(out string text, out string error)
            {
                // Clearing the status first means an earlier error does not linger after a
                // successful collect; on failure text stays empty and the first bad mine or drop
                // stops the scan.
                text = string.Empty;
                error = null;
                if (_status != null) _status.Text = string.Empty;
                List<string> mines = new List<string>();

                foreach (MineRow mine in _mines)
                {
                    // The parsed byte is thrown away: ByteOf serves only as a 0 to 255 check, and
                    // the trimmed text is written as typed, so "007" goes out as "007".
                    byte ignore;

                    if (!ByteOf(mine.Regen, out ignore) || !ByteOf(mine.Attempts, out ignore) || !ByteOf(mine.Hit, out ignore) || !ByteOf(mine.Drop, out ignore) || !ByteOf(mine.Slots, out ignore))
                    {
                        error = "Mine stats have to be whole numbers from 0 to 255.";
                        if (_status != null) _status.Text = error;
                        return false;
                    }

                    // Field order matches what Load reads; the name has '|', ';' and ',' replaced
                    // with spaces so it cannot split the row.
                    List<string> row = new List<string> { Clean(mine.Name, '|', ';', ','), mine.Regen.Trim(), mine.Attempts.Trim(), mine.Hit.Trim(), mine.Drop.Trim(), mine.Slots.Trim() };

                    foreach (DropRow drop in mine.Drops)
                    {
                        if (!ByteOf(drop.MinSlot, out ignore) || !ByteOf(drop.MaxSlot, out ignore) || !ByteOf(drop.MinQuality, out ignore) || !ByteOf(drop.MaxQuality, out ignore) || !ByteOf(drop.Bonus, out ignore) || !ByteOf(drop.MaxBonus, out ignore))
                        {
                            error = "Drop stats have to be whole numbers from 0 to 255.";
                            if (_status != null) _status.Text = error;
                            return false;
                        }

                        // Item names also lose ':' because drop fields are joined with colons,
                        // e.g. "Ore:0:10:1:5:0:1".
                        row.Add(string.Join(":", new[] { Clean(drop.Item, '|', ';', ':', ','), drop.MinSlot.Trim(), drop.MaxSlot.Trim(), drop.MinQuality.Trim(), drop.MaxQuality.Trim(), drop.Bonus.Trim(), drop.MaxBonus.Trim() }));
                    }

                    mines.Add(string.Join("|", row));
                }

                // Mines are joined without a trailing ';', which Load accepts because it drops
                // empty entries; with no mines the result is an empty string and true.
                text = string.Join(";", mines);
                return true;
            }

            /// <summary>
            /// Rebuilds the whole editor from _mines and the selection fields; every click handler
            /// below changes state and then calls this again.
            /// </summary>
            private void Show()
            {
                foreach (MirControl control in _controls)
                    control.Dispose();

                _controls.Clear();

                // The height never drops below 40 pixels, even when the editor is shorter than
                // 110.
                ScrollText list = new ScrollText { Parent = this, Location = new System.Drawing.Point(4, 24), Size = new System.Drawing.Size(160, Math.Max(40, Size.Height - 70)), LineColour = System.Drawing.Color.White };
                List<string> lines = new List<string>();

                // The selected mine gets a "> " prefix and the others two spaces; empty names show
                // as "(unnamed)".
                for (int i = 0; i < _mines.Count; i++)
                    lines.Add((i == _mine ? "> " : "  ") + (string.IsNullOrEmpty(_mines[i].Name) ? "(unnamed)" : _mines[i].Name));

                list.ShowText(lines.Count == 0 ? "(none)" : string.Join("\r\n", lines), false);
                list.Click += delegate
                {
                    // HitLine turns the mouse position into a line index, which is checked against
                    // _mines because the "(none)" placeholder is also a clickable line; picking a
                    // mine selects its first drop, or -1 if it has none.
                    int at = list.HitLine(CMain.MPoint);

                    if (at >= 0 && at < _mines.Count)
                    {
                        _mine = at;
                        _drop = _mines[at].Drops.Count > 0 ? 0 : -1;
                        Show();
                    }
                };
                Add(list);
                // Appends a mine with default stats and selects it; the active tab stays as it
                // was.
                Add(this.Button("Add", 4, Size.Height - 40, delegate
                {
                    _mines.Add(new MineRow());
                    _mine = _mines.Count - 1;
                    _drop = -1;
                    Show();
                }));
                // Always removes the last mine, not the selected one; _mine is clamped down and
                // becomes -1 once the list is empty.
                Add(this.Button("Remove last", 70, Size.Height - 40, delegate
                {
                    if (_mines.Count > 0)
                    {
                        _mines.RemoveAt(_mines.Count - 1);

                        if (_mine >= _mines.Count)
                            _mine = _mines.Count - 1;

                        Show();
                    }
                }, 90));
                // The tabs only flip _drops and rebuild; Tab colours the active one with the
                // brighter background.
                Add(this.Tab("Stats", 176, 0, !_drops, delegate { _drops = false; Show(); }));
                Add(this.Tab("Drops", 248, 0, _drops, delegate { _drops = true; Show(); }));

                // Without a valid selected mine, neither stat boxes nor a drop list are drawn.
                if (_mine < 0 || _mine >= _mines.Count)
                    return;

                if (!_drops)
                    ShowStats(_mines[_mine]);
                else
                    ShowDrops(_mines[_mine]);
            }

            /// <summary>
            /// Six rows at x = 176 through Stat; on screen Slots comes before Hit, unlike the
            /// stored field order.
            /// </summary>
            private void ShowStats(MineRow mine)
            {
                Stat("Name", mine.Name, 0, value => mine.Name = value);
                Stat("Regen delay (min)", mine.Regen, 1, value => mine.Regen = value);
                Stat("Attempts / regen", mine.Attempts, 2, value => mine.Attempts = value);
                Stat("Slots", mine.Slots, 3, value => mine.Slots = value);
                Stat("Hit rate", mine.Hit, 4, value => mine.Hit = value);
                Stat("Drop rate", mine.Drop, 5, value => mine.Drop = value);
            }

            /// <summary>
            /// The Drops tab draws a narrow list at x = 176 that numbers drops by index, Add and
            /// Remove buttons, and boxes at x = 260 for the selected drop.
            /// </summary>
            private void ShowDrops(MineRow mine)
            {
                ScrollText list = new ScrollText { Parent = this, Location = new System.Drawing.Point(176, 24), Size = new System.Drawing.Size(70, Math.Max(40, Size.Height - 70)), LineColour = System.Drawing.Color.White };
                List<string> lines = new List<string>();

                for (int i = 0; i < mine.Drops.Count; i++)
                    lines.Add((i == _drop ? "> " : "") + i.ToString(CultureInfo.InvariantCulture));

                list.ShowText(lines.Count == 0 ? "(none)" : string.Join("\r\n", lines), false);
                list.Click += delegate
                {
                    int at = list.HitLine(CMain.MPoint);

                    if (at >= 0 && at < mine.Drops.Count)
                    {
                        _drop = at;
                        Show();
                    }
                };
                Add(list);
                Add(this.Button("Add", 176, Size.Height - 40, delegate
                {
                    mine.Drops.Add(new DropRow());
                    _drop = mine.Drops.Count - 1;
                    Show();
                }));
                // Drops the last entry of this mine and clamps _drop, which becomes -1 when no
                // drops remain.
                Add(this.Button("Remove last", 246, Size.Height - 40, delegate
                {
                    if (mine.Drops.Count > 0)
                    {
                        mine.Drops.RemoveAt(mine.Drops.Count - 1);

                        if (_drop >= mine.Drops.Count)
                            _drop = mine.Drops.Count - 1;

                        Show();
                    }
                }, 90));

                // With no valid drop selected, only the list and buttons appear.
                if (_drop < 0 || _drop >= mine.Drops.Count)
                    return;

                // The lambdas capture this DropRow, so typing updates the model directly even
                // though the next Show disposes these boxes.
                DropRow drop = mine.Drops[_drop];
                StatAt("Item name", drop.Item, 0, 260, value => drop.Item = value);
                StatAt("Min slot", drop.MinSlot, 1, 260, value => drop.MinSlot = value);
                StatAt("Max slot", drop.MaxSlot, 2, 260, value => drop.MaxSlot = value);
                StatAt("Min quality", drop.MinQuality, 3, 260, value => drop.MinQuality = value);
                StatAt("Max quality", drop.MaxQuality, 4, 260, value => drop.MaxQuality = value);
                StatAt("Bonus chance", drop.Bonus, 5, 260, value => drop.Bonus = value);
                StatAt("Max bonus", drop.MaxBonus, 6, 260, value => drop.MaxBonus = value);
            }

            private void Stat(string label, string value, int row, Action<string> set)
            {
                StatAt(label, value, row, 176, set);
            }

            /// <summary>
            /// Places a label and a text box on row "row"; y = 24 + row * 22, so row 3 sits at y =
            /// 90, and the box stretches to 8 pixels from the right edge but is never narrower than
            /// 60.
            /// </summary>
            private void StatAt(string label, string value, int row, int x, Action<string> set)
            {
                int y = 24 + (row * 22);
                Add(new MirLabel { Parent = this, Location = new System.Drawing.Point(x, y), Size = new System.Drawing.Size(120, 18), ForeColour = System.Drawing.Color.White, Text = label });

                MirTextBox box = new MirTextBox { Parent = this, Location = new System.Drawing.Point(x + 124, y), Size = new System.Drawing.Size(Math.Max(60, Size.Width - (x + 132)), 18), MaxLength = 40, ForeColour = System.Drawing.Color.White, CanLoseFocus = true, Text = value ?? string.Empty };
                // Each text change is written into the model at once; there is no separate apply
                // step, and TryCollect and later rebuilds read from the model.
                box.TextBox.TextChanged += delegate { set(box.Text ?? string.Empty); };
                Add(box);
            }

            /// <summary>
            /// Null counts as empty and fails; otherwise the trimmed text must parse as an
            /// invariant-culture integer from 0 to 255.
            /// </summary>
            private static bool ByteOf(string text, out byte value)
            {
                return byte.TryParse((text ?? string.Empty).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            }

            /// <summary>
            /// Replaces every banned separator with a space, so free text
            /// cannot break up the joined mining setting string.
            /// </summary>
            private static string Clean(string text, params char[] banned)
            {
                // Null becomes an empty string; for example Clean("A|B;C", '|', ';') returns "A B
                // C".
                string result = text ?? string.Empty;

                foreach (char c in banned)
                    result = result.Replace(c, ' ');

                return result;
            }

            /// <summary>
            /// A Button fixed at 68 pixels whose background is brighter when the tab is active.
            /// </summary>
            private MirLabel Tab(string text, int x, int y, bool on, Action click)
            {
                MirLabel label = Button(text, x, y, click, 68);
                label.BackColour = on ? System.Drawing.Color.FromArgb(255, 90, 70, 30) : System.Drawing.Color.FromArgb(255, 55, 50, 40);
                return label;
            }

            /// <summary>
            /// A bordered, centred MirLabel used as a clickable button; it is not tracked here, so
            /// callers pass the result to Add.
            /// </summary>
            private MirLabel Button(string text, int x, int y, Action click, int width = 60)
            {
                MirLabel label = new MirLabel { Parent = this, Location = new System.Drawing.Point(x, y), Size = new System.Drawing.Size(width, 18), ForeColour = System.Drawing.Color.Gold, BackColour = System.Drawing.Color.FromArgb(255, 55, 50, 40), Border = true, BorderColour = System.Drawing.Color.FromArgb(255, 120, 100, 60), Text = text, DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter };
                label.Click += delegate { click(); };
                return label;
            }

            /// <summary>
            /// Only records the control for disposal on the next rebuild; the Parent set by the
            /// caller is what places it on screen.
            /// </summary>
            private void Add(MirControl control)
            {
                _controls.Add(control);
            }
        }

        /// <summary>
        /// Edits one monster's numeric stats in labelled boxes and sends them, or a save request,
        /// as a binary admin operation.
        /// </summary>
        private sealed class MonsterTunerEditor : MirControl
        {
            /// <summary>
            /// Stats arrive as text; Index identifies the monster and is sent as the first field of
            /// every payload.
            /// </summary>
            public sealed class Stats
            {
                public int Index;
                public string Name = string.Empty;
                public string Hp = "0", Effect = "0", Level = "0", ViewRange = "0", CoolEye = "0", MinAc = "0", MaxAc = "0", MinMac = "0", MaxMac = "0";
                public string MinDc = "0", MaxDc = "0", MinMc = "0", MaxMc = "0", MinSc = "0", MaxSc = "0", Accuracy = "0", Agility = "0", AttackSpeed = "0", MoveSpeed = "0";
            }

            /// <summary>
            /// Box labels double as keys, so the label strings in Show must match the keys TryWrite
            /// parses exactly, with case-sensitive ordinal comparison.
            /// </summary>
            private readonly Dictionary<string, MirTextBox> _boxes = new Dictionary<string, MirTextBox>(StringComparer.Ordinal);
            private readonly List<MirControl> _controls = new List<MirControl>();
            private MirLabel _statusLabel;
            /// <summary>
            /// _index stays 0 until Load runs, and TryWrite refuses updates in that state; _status
            /// keeps the last message so a rebuild can show it again.
            /// </summary>
            private int _index;
            private string _status = "Click a monster.";

            /// <summary>
            /// Stores the index before Show, which then copies the stat strings into new boxes.
            /// </summary>
            public void Load(Stats stats)
            {
                _index = stats.Index;
                Show(stats);
            }

            /// <summary>
            /// The payload is an int index, uint HP, byte effect, ushort level, bytes for view
            /// range and cool eye, ten ushorts from Min AC to Max SC, bytes for accuracy and
            /// agility, ushorts for attack and move speed, then a bool save flag.
            /// </summary>
            public bool TryWrite(BinaryWriter writer, bool saveDb, out string error)
            {
                error = null;

                // Saving sends all-zero stats with the flag set to true, without reading the boxes
                // or checking for a loaded monster.
                if (saveDb)
                {
                    WriteZeros(writer);
                    writer.Write(true);
                    return true;
                }

                if (_index == 0)
                {
                    error = "Click a monster first.";
                    return false;
                }

                uint hp; byte effect; ushort level; byte view, coolEye; ushort minAc, maxAc, minMac, maxMac, minDc, maxDc, minMc, maxMc, minSc, maxSc;
                byte accuracy, agility; ushort attackSpeed, moveSpeed;

                // Each box is parsed into its wire type, and the first failure stops the chain;
                // for example, "70000" fits HP as a uint but fails for Level, whose ushort limit
                // is 65535.
                if (!UIntOf("HP", out hp) || !ByteOf("Effect", out effect) || !UShortOf("Level", out level) || !ByteOf("View Range", out view)
                    || !ByteOf("Cool Eye", out coolEye) || !UShortOf("Min AC", out minAc) || !UShortOf("Max AC", out maxAc)
                    || !UShortOf("Min MAC", out minMac) || !UShortOf("Max MAC", out maxMac) || !UShortOf("Min DC", out minDc) || !UShortOf("Max DC", out maxDc)
                    || !UShortOf("Min MC", out minMc) || !UShortOf("Max MC", out maxMc) || !UShortOf("Min SC", out minSc) || !UShortOf("Max SC", out maxSc)
                    || !ByteOf("Accuracy", out accuracy) || !ByteOf("Agility", out agility) || !UShortOf("Attack Speed", out attackSpeed) || !UShortOf("Move Speed", out moveSpeed))
                {
                    error = "Value validation failed. Please correct before updating.";
                    return false;
                }

                // The order must match WriteZeros field for field; the trailing false marks a live
                // update rather than a save.
                writer.Write(_index); writer.Write(hp); writer.Write(effect); writer.Write(level); writer.Write(view); writer.Write(coolEye);
                writer.Write(minAc); writer.Write(maxAc); writer.Write(minMac); writer.Write(maxMac); writer.Write(minDc); writer.Write(maxDc);
                writer.Write(minMc); writer.Write(maxMc); writer.Write(minSc); writer.Write(maxSc); writer.Write(accuracy); writer.Write(agility);
                writer.Write(attackSpeed); writer.Write(moveSpeed); writer.Write(false);
                return true;
            }

            /// <summary>
            /// Mirrors the TryWrite layout with zeros: int, uint, byte, ushort, two bytes, ten
            /// ushorts, two bytes, two ushorts; the caller appends the bool.
            /// </summary>
            private void WriteZeros(BinaryWriter writer)
            {
                writer.Write(_index); writer.Write((uint)0); writer.Write((byte)0); writer.Write((ushort)0); writer.Write((byte)0); writer.Write((byte)0);
                for (int i = 0; i < 10; i++) writer.Write((ushort)0);
                writer.Write((byte)0); writer.Write((byte)0); writer.Write((ushort)0); writer.Write((ushort)0);
            }

            /// <summary>
            /// Clearing _boxes along with the disposed controls keeps TryWrite from reading boxes
            /// of the previous monster; the 19 stat boxes are laid out in three columns.
            /// </summary>
            private void Show(Stats stats)
            {
                foreach (MirControl control in _controls)
                    control.Dispose();

                _controls.Clear();
                _boxes.Clear();

                Add(new MirLabel { Parent = this, Location = new System.Drawing.Point(4, 0), Size = new System.Drawing.Size(Size.Width - 8, 18), ForeColour = System.Drawing.Color.Gold, Text = stats.Index + "  " + stats.Name });
                Box("HP", stats.Hp, 0, 0); Box("Effect", stats.Effect, 1, 0); Box("Level", stats.Level, 2, 0);
                Box("View Range", stats.ViewRange, 0, 1); Box("Cool Eye", stats.CoolEye, 1, 1); Box("Accuracy", stats.Accuracy, 2, 1);
                Box("Agility", stats.Agility, 0, 2); Box("Attack Speed", stats.AttackSpeed, 1, 2); Box("Move Speed", stats.MoveSpeed, 2, 2);
                Box("Min AC", stats.MinAc, 0, 3); Box("Max AC", stats.MaxAc, 1, 3); Box("Min MAC", stats.MinMac, 2, 3);
                Box("Max MAC", stats.MaxMac, 0, 4); Box("Min DC", stats.MinDc, 1, 4); Box("Max DC", stats.MaxDc, 2, 4);
                Box("Min MC", stats.MinMc, 0, 5); Box("Max MC", stats.MaxMc, 1, 5); Box("Min SC", stats.MinSc, 2, 5);
                Box("Max SC", stats.MaxSc, 0, 6);
                Add(Button("Update", 4, Size.Height - 22, () => Send(false)));
                Add(Button("Save To DB", 80, Size.Height - 22, () => Send(true), 90));
                // Recreated on every rebuild and filled from _status, so the last message survives
                // Load.
                _statusLabel = new MirLabel { Parent = this, Location = new System.Drawing.Point(180, Size.Height - 22), Size = new System.Drawing.Size(Size.Width - 188, 18), ForeColour = System.Drawing.Color.White, Text = _status };
                Add(_statusLabel);
            }

            /// <summary>
            /// For an update, the boxes are first validated by a dry run so an error is reported
            /// without sending; the real payload is then written by calling TryWrite again inside
            /// the Send callback.
            /// </summary>
            private void Send(bool saveDb)
            {
                string error = null;
                if (!saveDb && !CanUpdate(out error))
                {
                    SetStatus(error);
                    return;
                }

                ServerAdminClient.Send(ServerAdminOp.TuneMonster, w => TryWrite(w, saveDb, out error));
                // The status text is set as soon as the Send call returns.
                SetStatus(saveDb ? "Saved the live database. Box changes were not applied." : "Updated live monsters.");
            }

            /// <summary>
            /// Runs TryWrite into a throwaway memory stream only to learn whether the boxes
            /// validate and to get the error text.
            /// </summary>
            private bool CanUpdate(out string error)
            {
                using (MemoryStream stream = new MemoryStream())
                using (BinaryWriter writer = new BinaryWriter(stream))
                    return TryWrite(writer, false, out error);
            }

            /// <summary>
            /// Stores the text even when the label is missing or disposed, so the next Show can
            /// display it.
            /// </summary>
            private void SetStatus(string text)
            {
                _status = text ?? string.Empty;
                if (_statusLabel != null && !_statusLabel.IsDisposed)
                    _statusLabel.Text = _status;
            }

            /// <summary>
            /// Grid cell at x = 4 + col * 220 and y = 22 + row * 22, so "Min MAC" at col 2, row 3
            /// lands at (444, 88); a repeated label would replace the earlier box in _boxes.
            /// </summary>
            private void Box(string label, string value, int col, int row)
            {
                int x = 4 + col * 220, y = 22 + row * 22;
                Add(new MirLabel { Parent = this, Location = new System.Drawing.Point(x, y), Size = new System.Drawing.Size(90, 18), ForeColour = System.Drawing.Color.White, Text = label });
                MirTextBox box = new MirTextBox { Parent = this, Location = new System.Drawing.Point(x + 94, y), Size = new System.Drawing.Size(110, 18), MaxLength = 12, ForeColour = System.Drawing.Color.White, CanLoseFocus = true, Text = value ?? string.Empty };
                _boxes[label] = box;
                Add(box);
            }

            /// <summary>
            /// Parse the trimmed text of the box registered under the key; an unknown key yields an
            /// empty string, which never parses.
            /// </summary>
            private bool UIntOf(string key, out uint value) { return uint.TryParse(Text(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value); }
            private bool UShortOf(string key, out ushort value) { return ushort.TryParse(Text(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value); }
            private bool ByteOf(string key, out byte value) { return byte.TryParse(Text(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value); }
            private string Text(string key) { MirTextBox box; return _boxes.TryGetValue(key, out box) ? (box.Text ?? string.Empty).Trim() : string.Empty; }

            /// <summary>
            /// Same bordered label button as in MiningEditor, but 70 pixels wide by default.
            /// </summary>
            private MirLabel Button(string text, int x, int y, Action click, int width = 70)
            {
                MirLabel label = new MirLabel { Parent = this, Location = new System.Drawing.Point(x, y), Size = new System.Drawing.Size(width, 18), ForeColour = System.Drawing.Color.Gold, BackColour = System.Drawing.Color.FromArgb(255, 55, 50, 40), Border = true, BorderColour = System.Drawing.Color.FromArgb(255, 120, 100, 60), Text = text, DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter };
                label.Click += delegate { click(); };
                return label;
            }

            /// <summary>
            /// Only tracks the control so the next Show can dispose it.
            /// </summary>
            private void Add(MirControl control) { _controls.Add(control); }
        }

        private sealed partial class SpawnTickEditor : MirControl
        {
            /// <summary>
            /// Resets the rows, base rate and error, then scans the fields by section and ignores
            /// the keys; a later "BaseSpawnRate" field overwrites an earlier one, and a null value
            /// becomes "0". An "Options" value such as "10,2;50,4" becomes two rows of users and
            /// speed, trimmed, and pairs with fewer than two parts are skipped.
            /// </summary>
            public void Load(IEnumerable<(string Section, string Key, string Value)> fields)
            {
                _rows.Clear();
                _base = "0";
                _error = string.Empty;

                foreach ((string Section, string Key, string Value) field in fields)
                {
                    if (field.Section == "BaseSpawnRate")
                        _base = field.Value ?? "0";

                    if (field.Section == "Options" && !string.IsNullOrWhiteSpace(field.Value))
                        foreach (string one in field.Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            string[] parts = one.Split(',');

                            if (parts.Length >= 2)
                                _rows.Add(new Row { Users = parts[0].Trim(), Speed = parts[1].Trim() });
                        }
                }

                // Selects the first row, or -1 when there are none, before rebuilding.
                _selected = _rows.Count > 0 ? 0 : -1;
                Show();
            }
        }

        private sealed partial class ConquestRecordEditor : MirControl
        {
            /// <summary>
            /// The pages the conquest record editor can show; ListPage rebuilds the current one
            /// through Show(_page).
            /// </summary>
            private enum Page { Info, Maps, Times, Palace, King, Control, Archers, Gates, Walls, Siege, Flags }

            /// <summary>
            /// Draws the rows as a scrolling list with Add and Remove buttons; when labels are
            /// given and the rows are string arrays, a detail pane at x = 190 or more edits the
            /// selected row, and without labels the list takes the full width.
            /// </summary>
            private void ListPage<T>(List<T> rows, Func<T, string> summary, string[] labels, Action addRow)
            {
                ScrollText list = new ScrollText { Parent = this, Location = new System.Drawing.Point(4, 46), Size = new System.Drawing.Size(labels == null ? Math.Max(120, Size.Width - 12) : 180, Math.Max(40, Size.Height - 74)), LineColour = System.Drawing.Color.White };
                List<string> lines = new List<string>();

                for (int i = 0; i < rows.Count; i++)
                    lines.Add(summary(rows[i]));

                list.ShowText(lines.Count == 0 ? "(none)" : string.Join("\r\n", lines), false);
                list.Click += delegate
                {
                    int at = list.HitLine(CMain.MPoint);
                    if (at < 0 || at >= rows.Count) return;
                    _selected = at;
                    // Only string-array rows have a detail pane; for other row types a click just
                    // updates _selected.
                    if (labels != null && (object)rows is List<string[]> pairs) ShowDetail(pairs, labels);
                };
                Add(list);
                // After addRow appends, the page is rebuilt, then the new last row is selected and
                // its detail pane drawn.
                Add(Button("Add", 4, Size.Height - 22, delegate { addRow(); int index = rows.Count - 1; Show(_page); _selected = index; if (labels != null && (object)rows is List<string[]> pairs) ShowDetail(pairs, labels); }));
                // Removes only the selected row, clears the selection and rebuilds the page.
                Add(Button("Remove", 70, Size.Height - 22, delegate { if (_selected >= 0 && _selected < rows.Count) { rows.RemoveAt(_selected); _selected = -1; Show(_page); } }));
                // On a rebuild with a valid selection, the detail pane is drawn again so it stays
                // in step with the list.
                if (labels != null && (object)rows is List<string[]> current && _selected >= 0 && _selected < current.Count) ShowDetail(current, labels);
            }

            /// <summary>
            /// First disposes page controls at x = 190 or more, which are the old detail pane,
            /// leaving the list and buttons to the left; it then adds one label and box per label
            /// at y = 46 + i * 22.
            /// </summary>
            private void ShowDetail(List<string[]> rows, string[] labels)
            {
                for (int index = _pageControls.Count - 1; index >= 0; index--)
                    if (_pageControls[index].Location.X >= 190) { _pageControls[index].Dispose(); _pageControls.RemoveAt(index); }

                if (_selected < 0 || _selected >= rows.Count)
                    return;

                string[] value = rows[_selected];
                for (int i = 0; i < labels.Length; i++)
                {
                    int y = 46 + i * 22; Add(new MirLabel { Parent = this, Location = new System.Drawing.Point(192, y), Size = new System.Drawing.Size(90, 18), ForeColour = System.Drawing.Color.White, Text = labels[i] });
                    // Rows shorter than the label set show empty boxes for their missing fields.
                    int field = i; MirTextBox box = new MirTextBox { Parent = this, Location = new System.Drawing.Point(286, y), Size = new System.Drawing.Size(Math.Max(60, Size.Width - 296), 18), MaxLength = 40, ForeColour = System.Drawing.Color.White, CanLoseFocus = true, Text = field < value.Length ? value[field] : string.Empty };
                    // Edits go straight into the row array, with '|' and ';' replaced by spaces so
                    // JoinPipe output still splits back into the same fields; field is a per-pass
                    // copy of i, so each box writes its own column.
                    box.TextBox.TextChanged += delegate { if (_selected >= 0 && _selected < rows.Count) rows[_selected][field] = (box.Text ?? string.Empty).Replace("|", " ").Replace(";", " "); };
                    Add(box);
                }
            }

            /// <summary>
            /// Fixed 60-pixel bordered label button for list pages.
            /// </summary>
            private MirLabel Button(string text, int x, int y, Action click)
            {
                MirLabel label = new MirLabel { Parent = this, Location = new System.Drawing.Point(x, y), Size = new System.Drawing.Size(60, 18), ForeColour = System.Drawing.Color.Gold, BackColour = System.Drawing.Color.FromArgb(255, 55, 50, 40), Border = true, BorderColour = System.Drawing.Color.FromArgb(255, 120, 100, 60), Text = text, DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter };
                label.Click += delegate { click(); };
                return label;
            }

            /// <summary>
            /// Tracks page controls so ShowDetail and page rebuilds can dispose them.
            /// </summary>
            private void Add(MirControl control) { _pageControls.Add(control); }

            /// <summary>
            /// A missing key reads as an empty string.
            /// </summary>
            private string Get(string key) { string value; return _values.TryGetValue(key, out value) ? value : string.Empty; }
            /// <summary>
            /// True only for "true" in any case or "1"; any other value, including a missing key,
            /// is false.
            /// </summary>
            private bool On(string key) { string value = Get(key); return value.Equals("true", StringComparison.OrdinalIgnoreCase) || value == "1"; }

            /// <summary>
            /// Appends rather than replaces; each ';' entry is split on '|' and padded or cut to
            /// width, so "a|b;c" with width 3 gives ["a","b",""] and ["c","",""].
            /// </summary>
            private static void FillPipe(List<string[]> rows, string value, int width)
            {
                if (string.IsNullOrWhiteSpace(value)) return;
                foreach (string one in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] part = one.Split('|'); string[] row = new string[width];
                    for (int i = 0; i < width; i++) row[i] = i < part.Length ? part[i] : string.Empty;
                    rows.Add(row);
                }
            }

            /// <summary>
            /// Inverse of FillPipe: fields joined with '|', rows with ';', and an empty list gives
            /// an empty string; the round trip holds while no field contains either separator.
            /// </summary>
            private static string JoinPipe(List<string[]> rows)
            {
                List<string> items = new List<string>();
                for (int i = 0; i < rows.Count; i++) items.Add(string.Join("|", rows[i]));
                return string.Join(";", items);
            }
        }
    }
}
