/*
 * Three editor panels inside the server window each edit one record, held as a list of (name,
 * type, value) fields. Load copies the fields into an ordered slot list and a name-to-value
 * dictionary, then Show builds controls from the dictionary. Control handlers write edits back
 * into the dictionary, and Collect returns the fields in their received order with their current
 * values. Each rebuild first disposes every control listed in _pageControls, so reloading never
 * stacks old controls. The shop editor also exchanges a credit rate and a log reset with the
 * server through ShopTools messages that begin with a sub-op byte. The quest helpers convert list
 * fields between their stored text form (';' between rows, '|' between cells, " ^ " between lines)
 * and editable lists, stripping delimiters so typed text cannot break that form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Client.Admin;
using Client.MirControls;
using Clipboard = System.Windows.Forms.Clipboard;



namespace Client.MirScenes.Dialogs
{
    public sealed partial class ServerWindowDialog : MirControl
    {
        private sealed partial class ShopRecordEditor : MirControl
        {
            /// <summary>
            /// Vertical step between rows in Place, and the unit Place uses to report where its
            /// block ends.
            /// </summary>
            private const int RowHeight = 22;

            /// <summary>
            /// Received order and types of the fields. Collect walks this list, so its output keeps
            /// the input order, including any duplicate names.
            /// </summary>
            private readonly List<Slot> _slots = new List<Slot>();
            /// <summary>
            /// Current text per field name, compared ordinally. With duplicate names the last value
            /// loaded wins, and Collect writes that one value for both slots.
            /// </summary>
            private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.Ordinal);
            /// <summary>
            /// Every control Show creates is added here and disposed at the start of the next Show.
            /// The credit row and reset button are not in this list, so they survive rebuilds.
            /// </summary>
            private readonly List<MirControl> _pageControls = new List<MirControl>();
            private readonly MirTextBox _credBox;
            private readonly MirLabel _credLabel;
            private readonly MirLabel _resetButton;
            /// <summary>
            /// Set while ReceiveTools fills the credit box, so the TextChanged handler does not
            /// send the server's own value straight back.
            /// </summary>
            private bool _loadingCred;

            public ShopRecordEditor()
            {
                _credLabel = new MirLabel
                {
                    Parent = this,
                    Location = new Point(4, 4),
                    Size = new Size(92, 18),
                    ForeColour = Color.White,
                    Text = "Credit x Gold"
                };
                _credBox = new MirTextBox
                {
                    Parent = this,
                    Location = new Point(100, 4),
                    Size = new Size(64, 18),
                    MaxLength = 6,
                    ForeColour = Color.White,
                    CanLoseFocus = true
                };
                // Each edit that parses as an Int16 is sent at once. MaxLength 6 leaves room for
                // "-32768". Blank text or "40000" fails the parse, turns the label red and sends
                // nothing.
                _credBox.TextBox.TextChanged += (o, e) =>
                {
                    if (_loadingCred) return;
                    short cred;
                    if (!short.TryParse(_credBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out cred))
                    {
                        _credLabel.ForeColour = Color.Red;
                        return;
                    }
                    _credLabel.ForeColour = Color.White;
                    // Sub-op 1 carries the new credit value as a two-byte short right after the
                    // sub-op byte.
                    ServerAdminClient.Send(ServerAdminOp.ShopTools, w =>
                    {
                        w.Write((byte)1);
                        w.Write(cred);
                    });
                };
                _resetButton = new MirLabel
                {
                    Parent = this,
                    Location = new Point(172, 4),
                    Size = new Size(88, 18),
                    ForeColour = Color.Gold,
                    BackColour = Color.FromArgb(255, 55, 50, 40),
                    Border = true,
                    BorderColour = Color.FromArgb(255, 120, 100, 60),
                    Text = "Reset logs",
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter
                };
                // The reset goes through a Yes/No box. Only Yes sends sub-op 2, which carries no
                // other data.
                _resetButton.Click += (o, e) =>
                {
                    MirMessageBox box = new MirMessageBox("Reset purchase logs? Stock levels return to defaults.", MirMessageBoxButtons.YesNo, true);
                    box.YesButton.Click += (s, ev) =>
                    {
                        ServerAdminClient.Send(ServerAdminOp.ShopTools, w => w.Write((byte)2));
                    };
                    box.Show();
                };
            }

            /// <summary>
            /// Replaces all state from the given fields. Null fields give an empty editor that
            /// still asks the server for tool settings. A null name becomes the empty-string key,
            /// and a null type defaults to "string".
            /// </summary>
            public void Load(IEnumerable<(string name, string type, string value)> fields)
            {
                _slots.Clear();
                _values.Clear();
                if (fields != null)
                {
                    foreach (var field in fields)
                    {
                        string name = field.name ?? string.Empty;
                        string value = field.value ?? string.Empty;
                        _slots.Add(new Slot { Name = name, Type = field.type ?? "string" });
                        _values[name] = value;
                    }
                }
                // Controls are built before the request goes out. The reply arrives later through
                // ReceiveTools, which fills the credit box.
                Show();
                ServerAdminClient.Send(ServerAdminOp.ShopTools, w => w.Write((byte)0));
            }

            /// <summary>
            /// Skips the leading byte and reads an Int16 credit value. The label turns white
            /// because a value from the server always parses.
            /// </summary>
            public void ReceiveTools(byte[] payload)
            {
                ServerAdminBinary.ReadPayload(payload, reader =>
                {
                    reader.ReadByte();
                    short cred = reader.ReadInt16();
                    _loadingCred = true;
                    _credBox.Text = cred.ToString(CultureInfo.InvariantCulture);
                    _loadingCred = false;
                    _credLabel.ForeColour = Color.White;
                });
            }

            /// <summary>
            /// A slot whose name is missing from _values yields an empty value. A null type falls
            /// back to "string", as in Load.
            /// </summary>
            public List<(string name, string type, string value)> Collect()
            {
                List<(string name, string type, string value)> output = new List<(string name, string type, string value)>(_slots.Count);
                for (int i = 0; i < _slots.Count; i++)
                {
                    Slot slot = _slots[i];
                    string value;
                    if (!_values.TryGetValue(slot.Name, out value)) value = string.Empty;
                    output.Add((slot.Name, slot.Type ?? "string", value ?? string.Empty));
                }
                return output;
            }

            /// <summary>
            /// Three passes assign each name to one row at most, using the placed set. First come
            /// Primary specs whose key is present, in Primary order. Next come GIndex and Index as
            /// read-only rows. Every remaining slot then becomes a text row under "More". For
            /// example, if Primary covers Name and Price and the fields are Name, Price, GIndex and
            /// Foo, the first block holds Name, Price and GIndex, and "More" holds Foo.
            /// </summary>
            private void Show()
            {
                for (int i = 0; i < _pageControls.Count; i++) _pageControls[i].Dispose();
                _pageControls.Clear();

                HashSet<string> placed = new HashSet<string>(StringComparer.Ordinal);
                List<Row> primary = new List<Row>();
                for (int i = 0; i < Primary.Length; i++)
                {
                    Spec spec = Primary[i];
                    if (_values.ContainsKey(spec.Key) && placed.Add(spec.Key)) primary.Add(new Row(spec.Key, spec.Label, spec.Kind));
                }
                for (int i = 0; i < _slots.Count; i++)
                {
                    string name = _slots[i].Name;
                    // GIndex and Index are only ever shown, never edited, even when Primary leaves
                    // them out.
                    if (!placed.Contains(name)
                        && (name == "GIndex" || name == "Index"))
                    {
                        if (placed.Add(name)) primary.Add(new Row(name, name, SpecKind.Label));
                    }
                }

                List<Row> rest = new List<Row>();
                for (int i = 0; i < _slots.Count; i++)
                {
                    string name = _slots[i].Name;
                    if (placed.Add(name)) rest.Add(new Row(name, name, SpecKind.Text));
                }

                // Falls back to 700 pixels when the control has not been sized yet (width 40 or
                // less).
                int width = Size.Width > 40 ? Size.Width : 700;

                Add(new MirLabel
                {
                    Parent = this,
                    Location = new Point(4, 26),
                    Size = new Size(Math.Max(120, width - 8), 18),
                    ForeColour = Color.Gold,
                    Text = "Item Details",
                    DrawFormat = TextFormatFlags.VerticalCenter
                });
                // Content starts below the credit row at y 4 and the heading at y 26.
                int contentY = 48;
                contentY = Place(primary, contentY, width);
                // The "More" heading appears only when some field was not placed above.
                if (rest.Count == 0) return;
                Add(new MirLabel
                {
                    Parent = this,
                    Location = new Point(4, contentY),
                    Size = new Size(Math.Max(80, width - 8), 18),
                    ForeColour = Color.Gold,
                    Text = "More",
                    DrawFormat = TextFormatFlags.VerticalCenter
                });
                Place(rest, contentY + 20, width);
            }

            /// <summary>
            /// Lays rows out in two columns, left then right, and returns the y just below the last
            /// row. At width 700, cellWidth is 350, so the right column starts at x 354. Five rows
            /// from y 48 sit at 48, 48, 70, 70 and 92, and the method returns 48 + 3*22 = 114.
            /// </summary>
            private int Place(List<Row> rows, int startY, int width)
            {
                int cellWidth = Math.Max(160, width / 2);
                for (int i = 0; i < rows.Count; i++)
                {
                    int col = i % 2;
                    int rowIndex = i / 2;
                    int x = 4 + col * cellWidth;
                    int y = startY + rowIndex * RowHeight;
                    Row row = rows[i];
                    if (row.Kind == SpecKind.Check) Check(row.Key, row.Label, x, y, cellWidth - 8);
                    else if (row.Kind == SpecKind.Label) ReadOnly(row.Label, row.Key, x, y, cellWidth - 8);
                    else TextRow(row.Label, row.Key, x, y, cellWidth - 8);
                }
                // Rounds up, so an odd last row still reserves its full height.
                int rows2 = (rows.Count + 1) / 2;
                return startY + rows2 * RowHeight;
            }

            /// <summary>
            /// Label is 110 pixels wide and the box starts at x+114. The handler writes only when
            /// the key exists, so a box never adds a field that Collect would not return.
            /// </summary>
            private void TextRow(string label, string key, int x, int y, int width)
            {
                Add(new MirLabel { Parent = this, Location = new Point(x, y), Size = new Size(110, 18), ForeColour = Color.White, Text = label });
                MirTextBox box = new MirTextBox
                {
                    Parent = this,
                    Location = new Point(x + 114, y),
                    Size = new Size(Math.Max(40, width - 114), 18),
                    MaxLength = 400,
                    BackColour = Color.Black,
                    ForeColour = Color.White,
                    CanLoseFocus = true,
                    Text = Get(key)
                };
                string captured = key;
                box.TextBox.TextChanged += (o, e) => { if (_values.ContainsKey(captured)) _values[captured] = box.Text ?? string.Empty; };
                Add(box);
            }

            /// <summary>
            /// Shows the flag as "[x]" or "[ ] " text. Each click reads the stored value, flips it
            /// and always stores "true" or "false". A field loaded as "1" shows ticked, and one
            /// click stores "false".
            /// </summary>
            private void Check(string key, string label, int x, int y, int width)
            {
                bool on = IsOn(Get(key));
                MirLabel box = new MirLabel
                {
                    Parent = this,
                    Location = new Point(x, y),
                    Size = new Size(Math.Max(80, width), 18),
                    ForeColour = Color.White,
                    Text = (on ? "[x] " : "[ ] ") + label
                };
                string captured = key;
                box.Click += (o, e) =>
                {
                    if (!_values.ContainsKey(captured)) return;
                    bool state = !IsOn(Get(captured));
                    _values[captured] = state ? "true" : "false";
                    box.Text = (state ? "[x] " : "[ ] ") + label;
                };
                Add(box);
            }

            /// <summary>
            /// The value is copied into the label once, when Show runs, and nothing writes it back.
            /// </summary>
            private void ReadOnly(string label, string key, int x, int y, int width)
            {
                Add(new MirLabel { Parent = this, Location = new Point(x, y), Size = new Size(110, 18), ForeColour = Color.White, Text = label });
                Add(new MirLabel { Parent = this, Location = new Point(x + 114, y), Size = new Size(Math.Max(40, width - 114), 18), ForeColour = Color.White, Text = Get(key) });
            }

            /// <summary>
            /// Only records the control for disposal on the next rebuild. Setting Parent already
            /// attached it.
            /// </summary>
            private void Add(MirControl control) { _pageControls.Add(control); }

            /// <summary>
            /// Missing keys and null values both read as empty text.
            /// </summary>
            private string Get(string key)
            {
                string value;
                return _values.TryGetValue(key, out value) ? (value ?? string.Empty) : string.Empty;
            }

            /// <summary>
            /// Only "1" or "true" in any letter case counts as on. "yes", "0" and empty text are
            /// off.
            /// </summary>
            private static bool IsOn(string value)
            {
                if (string.IsNullOrEmpty(value)) return false;
                if (value == "1") return true;
                return string.Compare(value, "true", CultureInfo.InvariantCulture, CompareOptions.IgnoreCase) == 0;
            }
        }

        private sealed partial class QuestTaskEditor : MirControl
        {
            /// <summary>
            /// A 60x18 bordered label that acts as a button and runs the given action on click. It
            /// is returned without being added to _pageControls, so callers decide whether it goes
            /// through Add.
            /// </summary>
            private MirLabel Button(string text, int x, int y, Action click)
            {
                MirLabel b = new MirLabel
                {
                    Parent = this,
                    Location = new Point(x, y),
                    Size = new Size(60, 18),
                    ForeColour = Color.Gold,
                    BackColour = Color.FromArgb(255, 55, 50, 40),
                    Border = true,
                    BorderColour = Color.FromArgb(255, 120, 100, 60),
                    Text = text,
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter
                };
                b.Click += (o, e) => click();
                return b;
            }

            private void Add(MirControl control) { _pageControls.Add(control); }

            /// <summary>
            /// Returns -1 when no selection is stored for the list key.
            /// </summary>
            private int Selected(string key)
            {
                int index;
                return _selected.TryGetValue(key, out index) ? index : -1;
            }

            /// <summary>
            /// Resets a stale selection to -1. For example, index 3 stored for a list now holding 2
            /// rows is cleared and -1 is returned.
            /// </summary>
            private int Clamp(string key, int count)
            {
                int index = Selected(key);
                if (index < 0 || index >= count) { _selected[key] = -1; return -1; }
                return index;
            }

            /// <summary>
            /// Lists stored as lines joined by " ^ ", handled by SplitText and JoinText.
            /// </summary>
            private static bool IsTextList(string name)
            {
                return name == "Description" || name == "TaskDescription" || name == "CompletionDescription";
            }

            /// <summary>
            /// Lists stored as ';'-separated rows of '|'-separated cells, handled by SplitRows and
            /// JoinRows.
            /// </summary>
            private static bool IsRowList(string name)
            {
                return name == "KillTasks" || name == "ItemTasks" || name == "CarryItems"
                    || name == "FlagTasks" || name == "FixedRewards" || name == "SelectRewards";
            }

            private static bool IsListKey(string name) { return IsTextList(name) || IsRowList(name); }

            /// <summary>
            /// Cells per row: 2 for flags and both reward lists, and 3 for every other key,
            /// including unknown ones.
            /// </summary>
            private static int WidthOf(string key)
            {
                if (key == "FlagTasks" || key == "FixedRewards" || key == "SelectRewards") return 2;
                return 3;
            }

            /// <summary>
            /// Marks the one free-text cell per row: the message column 2 for kill, item and carry
            /// rows, and column 1 for flags. Reward rows have none. JoinRows strips delimiters from
            /// free-text cells and normalizes every other cell to a non-negative number, including
            /// the monster or item column.
            /// </summary>
            private static bool TextColumn(string key, int column)
            {
                if (key == "KillTasks" || key == "ItemTasks" || key == "CarryItems") return column == 2;
                return key == "FlagTasks" && column == 1;
            }

            /// <summary>
            /// Header names per list. Each list's count matches WidthOf, and unknown keys get no
            /// columns.
            /// </summary>
            private static string[] Columns(string key)
            {
                switch (key)
                {
                    case "KillTasks": return new[] { "Monster", "Count", "Message" };
                    case "ItemTasks":
                    case "CarryItems": return new[] { "Item", "Count", "Message" };
                    case "FlagTasks": return new[] { "Number", "Message" };
                    case "FixedRewards":
                    case "SelectRewards": return new[] { "Item", "Count" };
                    default: return new string[0];
                }
            }

            /// <summary>
            /// Default row for an added entry, with count 1 where a count column exists. Its length
            /// matches WidthOf for the key.
            /// </summary>
            private static string[] NewRow(string key)
            {
                if (key == "FlagTasks") return new[] { "0", string.Empty };
                if (key == "FixedRewards" || key == "SelectRewards") return new[] { "0", "1" };
                return new[] { "0", "1", string.Empty };
            }

            /// <summary>
            /// One-line text for a row. A kill row {"12", "5", "Slay"} gives "12 x 5  Slay". With
            /// an empty third cell it gives "12 x 5". Flag rows read "number  message".
            /// </summary>
            private static string Summary(string key, string[] row)
            {
                if (key == "FlagTasks") return Cell(row, 0) + "  " + Cell(row, 1);
                if (key == "FixedRewards" || key == "SelectRewards") return Cell(row, 0) + " x " + Cell(row, 1);
                string count = Cell(row, 2);
                string head = Cell(row, 0) + " x " + Cell(row, 1);
                return count.Length != 0 ? head + "  " + count : head;
            }

            /// <summary>
            /// Tolerates null rows, short rows and null cells by returning empty text.
            /// </summary>
            private static string Cell(string[] row, int index)
            {
                return row == null || index >= row.Length || row[index] == null ? string.Empty : row[index];
            }

            /// <summary>
            /// Shows "(none)" for an empty list and "(blank)" for each empty line, so blank lines
            /// stay visible. Lines are joined with CRLF.
            /// </summary>
            private static string LineSummary(List<string> lines)
            {
                if (lines == null || lines.Count == 0) return "(none)";
                string[] shown = new string[lines.Count];
                for (int i = 0; i < lines.Count; i++) shown[i] = string.IsNullOrEmpty(lines[i]) ? "(blank)" : lines[i];
                return string.Join("\r\n", shown);
            }

            // Record fields arrive as wire names; anything not listed shows its own name.
            private static string LabelFor(string key)
            {
                switch (key)
                {
                    case "FileName": return "File Name";
                    case "RequiredMinLevel": return "Min Level";
                    case "RequiredMaxLevel": return "Max Level";
                    case "RequiredQuest": return "Required Quest";
                    case "RequiredClass": return "Required Class";
                    case "GoldReward": return "Gold";
                    case "ExpReward": return "Exp";
                    case "CreditReward": return "Credit";
                    case "NpcIndex": return "NPC";
                    case "GotoMessage": return "Goto Text";
                    case "KillMessage": return "Kill Text";
                    case "ItemMessage": return "Item Text";
                    case "FlagMessage": return "Flag Text";
                    default: return key ?? string.Empty;
                }
            }

            /// <summary>
            /// Field names read in this order, ahead of other record fields.
            /// </summary>
            private static readonly string[] InfoFirst = { "Name", "Group", "FileName", "RequiredMinLevel", "RequiredMaxLevel", "RequiredQuest", "RequiredClass", "Type", "GoldReward", "ExpReward", "CreditReward" };
            /// <summary>
            /// TextKeys, TaskKeys and RewardKeys pair by position with their Titles arrays, so each
            /// pair must keep the same length and order.
            /// </summary>
            private static readonly string[] TextKeys = { "Description", "TaskDescription", "CompletionDescription" };
            private static readonly string[] TextTitles = { "Description", "Task text", "Completion" };
            private static readonly string[] TaskKeys = { "KillTasks", "ItemTasks", "CarryItems", "FlagTasks" };
            private static readonly string[] TaskTitles = { "Kill", "Item", "Carry", "Flag" };
            private static readonly string[] RewardKeys = { "FixedRewards", "SelectRewards" };
            private static readonly string[] RewardTitles = { "Fixed", "Select" };

            /// <summary>
            /// Splits on " ^ " with its spaces, so "a ^ b" gives ["a", "b"] but "a^b" stays one
            /// line. Null or whitespace-only text gives an empty list rather than one blank line.
            /// </summary>
            private static List<string> SplitText(string value)
            {
                List<string> lines = new List<string>();
                if (string.IsNullOrWhiteSpace(value)) return lines;
                string[] parts = value.Split(new[] { " ^ " }, StringSplitOptions.None);
                for (int i = 0; i < parts.Length; i++) lines.Add(CleanDescription(parts[i]));
                return lines;
            }

            /// <summary>
            /// Cleans each line before joining, so the result splits back into the same number of
            /// lines. For example, ["a", "b ^ c"] becomes "a ^ b c".
            /// </summary>
            private static string JoinText(List<string> lines)
            {
                if (lines == null || lines.Count == 0) return string.Empty;
                string[] parts = new string[lines.Count];
                for (int i = 0; i < lines.Count; i++) parts[i] = CleanDescription(lines[i]);
                return string.Join(" ^ ", parts);
            }

            /// <summary>
            /// Rows are padded or cut to WidthOf cells. For KillTasks, "5|2|Kill wolves;7" gives
            /// [5, 2, "Kill wolves"] and [7, "", ""]. Cells beyond the width are dropped, and only
            /// free-text cells are stripped here. Numbers stay as typed until JoinRows.
            /// </summary>
            private static List<string[]> SplitRows(string key, string value)
            {
                int width = WidthOf(key);
                List<string[]> rows = new List<string[]>();
                if (string.IsNullOrWhiteSpace(value)) return rows;
                // A reward with no count was one item by definition, so a blank count reads back as 1 not as a removal.
                bool rewards = key == "FixedRewards" || key == "SelectRewards";
                // Empty blocks such as the gap in "a;;b" are removed here. Blocks of spaces only
                // are skipped below, after Trim.
                string[] blocks = value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < blocks.Length; i++)
                {
                    string block = blocks[i].Trim();
                    if (block.Length == 0) continue;
                    string[] cells = block.Split(new[] { '|' });
                    string[] row = new string[width];
                    for (int j = 0; j < width; j++)
                    {
                        string cell = j < cells.Length ? (cells[j] ?? string.Empty) : string.Empty;
                        row[j] = TextColumn(key, j) ? StripFreeText(cell) : cell;
                    }
                    // row[1] always exists because WidthOf is at least 2. A reward "100|" reads
                    // back as ["100", "1"].
                    if (rewards && row[1].Trim().Length == 0) row[1] = "1";
                    rows.Add(row);
                }
                return rows;
            }

            /// <summary>
            /// Builds the stored form from edited rows. Free text is stripped, numbers are
            /// normalized, and a blank reward count becomes 1. A flag row ["3", "Done;ok"] becomes
            /// "3|Doneok". A kill row ["abc", "-2", ""] becomes "0|0|". A null row counts as
            /// all-empty cells.
            /// </summary>
            private static string JoinRows(string key, List<string[]> rows)
            {
                if (rows == null || rows.Count == 0) return string.Empty;
                int width = WidthOf(key);
                List<string> blocks = new List<string>(rows.Count);
                for (int i = 0; i < rows.Count; i++)
                {
                    string[] row = rows[i] ?? new string[0];
                    string[] cells = new string[width];
                    for (int j = 0; j < width; j++)
                    {
                        string cell = j < row.Length ? (row[j] ?? string.Empty) : string.Empty;
                        if (TextColumn(key, j)) cells[j] = StripFreeText(cell);
                        else if ((key == "FixedRewards" || key == "SelectRewards") && j == 1
                                 && StripDelims(cell).Trim().Length == 0) cells[j] = "1";
                        else cells[j] = NormalizeNumber(cell);
                    }
                    blocks.Add(string.Join("|", cells));
                }
                // No trailing ';' is written, and an empty list gives empty text, which SplitRows
                // reads back as no rows.
                return string.Join(";", blocks);
            }

            // A ^ separates lines inside a description, so one left in a line would split it in two.
            private static string CleanDescription(string line)
            {
                if (string.IsNullOrEmpty(line)) return string.Empty;
                // Newlines become spaces first, so "a\n^ b" turns into "a ^ b" and then into "a
                // b". Replacing runs until none is left ("a ^ ^ b"), and a trailing " ^" goes too,
                // since the joining separator would complete it.
                string text = line.Replace("|", string.Empty).Replace(";", string.Empty).Replace("\r", " ").Replace("\n", " ") + " ";
                while (text.Contains(" ^ ")) text = text.Replace(" ^ ", " ");
                // Drops the one space appended above. For example, "a ^" becomes "a ^ ", then "a
                // ", then "a".
                return text.Substring(0, text.Length - 1);
            }

            // Kept as typed apart from what would corrupt the file.
            private static string StripFreeText(string text)
            {
                // Removes the row and cell delimiters and turns line breaks into spaces. Other
                // characters, including '^', are kept.
                if (string.IsNullOrEmpty(text)) return string.Empty;
                return text.Replace("|", string.Empty).Replace(";", string.Empty).Replace("\r", " ").Replace("\n", " ");
            }

            private static string StripDelims(string text)
            {
                // Unlike StripFreeText, line breaks are left alone. The callers trim or parse the
                // result anyway.
                if (string.IsNullOrEmpty(text)) return string.Empty;
                return text.Replace("|", string.Empty).Replace(";", string.Empty);
            }

            // A count is always digits, so "12x" collapses to 0.
            private static string NormalizeNumber(string text)
            {
                // Surrounding spaces are trimmed first, so " 007 " gives "7". "-3" and values
                // beyond the int range fail the check and give "0".
                text = StripDelims(text).Trim();
                int value;
                return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) && value >= 0
                    ? value.ToString(CultureInfo.InvariantCulture)
                    : "0";
            }
        }

        private sealed class MonsterRecordEditor : MirControl
        {
            /// <summary>
            /// y of the first field row, leaving room for the tab at y 0.
            /// </summary>
            private const int Top = 24;
            private const int RowH = 20;
            // Rows the fixed controls need before the check boxes begin, so "More" is never written over them.
            private const int FieldRows = 11;

            /// <summary>
            /// The single "Info" tab. Clicking it rebuilds the page from _values, so typed values
            /// survive the rebuild.
            /// </summary>
            private readonly MirLabel _tab;
            /// <summary>
            /// Received order and types. Collect walks this list, so output keeps the input order.
            /// </summary>
            private readonly List<Slot> _slots = new List<Slot>();
            /// <summary>
            /// Current text per field name. Duplicate names keep the last loaded value.
            /// </summary>
            private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.Ordinal);
            /// <summary>
            /// Controls built by Show, disposed and cleared on each rebuild. _tab is not in this
            /// list and is never disposed here.
            /// </summary>
            private readonly List<MirControl> _pageControls = new List<MirControl>();

            // Columns named for the wire. Anything the server sends beyond this set lands in "More".
            private static readonly string[] LeftKeys = { "Index", "Name", "Image", "AI", "Effect", "Level", "Light", "ViewRange", "CoolEye", "HP", "Experience" };
            /// <summary>
            /// Pairs by index with LeftKeys, so both arrays must keep the same length and order.
            /// </summary>
            private static readonly string[] LeftLabels = { "Index", "Name", "Image", "AI", "Effect", "Level", "Light", "View Range", "Cool Eye", "HP", "Experience" };
            /// <summary>
            /// Each stat yields two keys, for example "MinAC" and "MaxAC", laid out side by side.
            /// </summary>
            private static readonly string[] PairStats = { "AC", "MAC", "DC", "MC", "SC" };
            private static readonly string[] RightKeys = { "Accuracy", "Agility", "AttackSpeed", "MoveSpeed", "BossLevel", "Music" };
            private static readonly string[] RightLabels = { "Accuracy", "Agility", "Attack Speed", "Move Speed", "Boss Level", "Music" };
            /// <summary>
            /// CheckKeys and CheckLabels pair by index, and the count sets the width of each check
            /// cell.
            /// </summary>
            private static readonly string[] CheckKeys = { "CanPush", "CanTame", "AutoRev", "Undead" };
            private static readonly string[] CheckLabels = { "Can Push", "Can Tame", "Auto Rev", "Undead" };

            /// <summary>
            /// Every key with a fixed place in the layout: 11 left, 10 min/max, 6 right and 4
            /// checks. Any other field name is shown under "More".
            /// </summary>
            private static readonly HashSet<string> Known = BuildKnown();

            private static HashSet<string> BuildKnown()
            {
                HashSet<string> set = new HashSet<string>(StringComparer.Ordinal);
                for (int i = 0; i < LeftKeys.Length; i++) set.Add(LeftKeys[i]);
                for (int i = 0; i < PairStats.Length; i++) { set.Add("Min" + PairStats[i]); set.Add("Max" + PairStats[i]); }
                for (int i = 0; i < RightKeys.Length; i++) set.Add(RightKeys[i]);
                for (int i = 0; i < CheckKeys.Length; i++) set.Add(CheckKeys[i]);
                return set;
            }

            private sealed class Slot
            {
                public string Name;
                public string Type;
            }

            /// <summary>
            /// Builds only the tab. Field controls appear once Load or a tab click calls Show.
            /// </summary>
            public MonsterRecordEditor()
            {
                _tab = new MirLabel
                {
                    Parent = this,
                    Location = new Point(4, 0),
                    Size = new Size(52, 18),
                    ForeColour = Color.Gold,
                    BackColour = Color.FromArgb(255, 90, 70, 30),
                    Border = true,
                    BorderColour = Color.FromArgb(255, 120, 100, 60),
                    Text = "Info",
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter
                };
                _tab.Click += (o, e) => Show();
            }

            /// <summary>
            /// Unlike the shop editor, a null type stays empty rather than becoming "string", and
            /// no server request follows.
            /// </summary>
            public void Load(IEnumerable<(string name, string type, string value)> fields)
            {
                _slots.Clear();
                _values.Clear();
                if (fields != null)
                {
                    foreach (var field in fields)
                    {
                        string name = field.name ?? string.Empty;
                        _slots.Add(new Slot { Name = name, Type = field.type ?? string.Empty });
                        _values[name] = field.value ?? string.Empty;
                    }
                }
                Show();
            }

            /// <summary>
            /// Missing or null values come out as empty text through Get.
            /// </summary>
            public List<(string name, string type, string value)> Collect()
            {
                List<(string name, string type, string value)> output = new List<(string name, string type, string value)>(_slots.Count);
                for (int i = 0; i < _slots.Count; i++)
                {
                    Slot slot = _slots[i];
                    output.Add((slot.Name, slot.Type ?? string.Empty, Get(slot.Name)));
                }
                return output;
            }

            /// <summary>
            /// Worked for width 700: mid 350, left boxes at x 100 with width 246, colWidth 171 and
            /// pairWidth 111. The Min boxes start at x 406 and the Max boxes at 577. Right-column
            /// boxes start at x 446 with width max(40, 700 - 450 - 4) = 246.
            /// </summary>
            private void Show()
            {
                for (int i = 0; i < _pageControls.Count; i++) _pageControls[i].Dispose();
                _pageControls.Clear();

                // Restores the active tab colour each rebuild.
                _tab.BackColour = Color.FromArgb(255, 90, 70, 30);
                int width = Size.Width > 40 ? Size.Width : 700;
                int mid = width / 2;
                int valueX = Math.Max(40, mid - 8 - 96);
                int rightValueX = mid + 100;
                int colWidth = Math.Max(80, (width - mid - 8) / 2);
                int pairWidth = Math.Max(36, colWidth - 52 - 8);

                // Fields are laid out in fixed columns. Index has no box.
                for (int i = 0; i < LeftKeys.Length; i++)
                {
                    int y = Top + i * RowH;
                    if (LeftKeys[i] == "Index") IndexRow(y, valueX);
                    else TextField(LeftKeys[i], LeftLabels[i], 4, y, 92, valueX);
                }
                // The min/max pairs share rows 0 to 4 with the left column.
                for (int i = 0; i < PairStats.Length; i++)
                {
                    int y = Top + i * RowH;
                    string stat = PairStats[i];
                    TextField("Min" + stat, "Min " + stat, mid, y, 52, pairWidth);
                    TextField("Max" + stat, "Max " + stat, mid + colWidth, y, 52, pairWidth);
                }
                // Right fields continue after the pairs, in rows 5 to 10.
                for (int i = 0; i < RightKeys.Length; i++)
                {
                    int y = Top + (PairStats.Length + i) * RowH;
                    TextField(RightKeys[i], RightLabels[i], mid, y, 92, Math.Max(40, width - rightValueX - 4));
                }

                // With Top 24 this is y 244, one row below the lowest fixed field at 224. At width
                // 700 each check cell is (700 - 8) / 4 = 173 pixels, with a minimum of 120.
                int checkY = Top + FieldRows * RowH;
                int cellWidth = Math.Max(120, (width - 8) / CheckKeys.Length);
                for (int i = 0; i < CheckKeys.Length; i++) Check(CheckKeys[i], CheckLabels[i], 4 + i * cellWidth, checkY, cellWidth - 8);

                // Extra fields start one row below the checks.
                More(checkY + RowH, width);
            }

            /// <summary>
            /// The valueWidth argument is the valueX computed in Show. Nothing is drawn when the
            /// record has no Index.
            /// </summary>
            private void IndexRow(int y, int valueWidth)
            {
                if (!Has("Index")) return;
                Add(new MirLabel { Parent = this, Location = new Point(4, y), Size = new Size(92, 18), ForeColour = Color.White, Text = "Index" });
                // Index is shown and never offered as a box.
                Add(new MirLabel { Parent = this, Location = new Point(100, y), Size = new Size(valueWidth, 18), ForeColour = Color.White, Text = Get("Index") });
            }

            /// <summary>
            /// Absent keys are skipped, leaving an empty slot in the fixed grid. The handler only
            /// ever writes keys that were present at Show time.
            /// </summary>
            private void TextField(string key, string label, int x, int y, int labelWidth, int boxWidth)
            {
                if (!Has(key)) return;
                Add(new MirLabel { Parent = this, Location = new Point(x, y), Size = new Size(labelWidth, 18), ForeColour = Color.White, Text = label });
                MirTextBox box = new MirTextBox
                {
                    Parent = this,
                    Location = new Point(x + labelWidth + 4, y),
                    Size = new Size(boxWidth, 18),
                    Text = Get(key),
                    BackColour = Color.Black,
                    ForeColour = Color.White,
                    CanLoseFocus = true,
                    MaxLength = 200
                };
                string captured = key;
                box.TextBox.TextChanged += (o, e) => _values[captured] = box.Text ?? string.Empty;
                Add(box);
            }

            /// <summary>
            /// Each click reads the stored value and flips it, always storing "true" or "false". A
            /// field loaded as "1" shows ticked, and one click stores "false".
            /// </summary>
            private void Check(string key, string caption, int x, int y, int width)
            {
                if (!Has(key)) return;
                bool on = IsOn(Get(key));
                // A label rather than a TickBox.
                MirLabel label = new MirLabel
                {
                    Parent = this,
                    Location = new Point(x, y),
                    Size = new Size(Math.Max(40, width), 18),
                    ForeColour = Color.White,
                    Text = (on ? "[x] " : "[ ] ") + caption
                };
                label.Click += (o, e) =>
                {
                    bool state = !IsOn(Get(key));
                    _values[key] = state ? "true" : "false";
                    label.Text = (state ? "[x] " : "[ ] ") + caption;
                };
                Add(label);
            }

            /// <summary>
            /// Extra names are taken in slot order, once each, and laid out two per row below the
            /// heading. The label width is 7 pixels per character, kept between 72 and 140. At
            /// width 700, "Drop" gets a 72-pixel label and a 350 - 72 - 16 = 262 pixel box.
            /// </summary>
            private void More(int y, int width)
            {
                // Keys not enumerated above still get a row, so they stay editable.
                List<string> extra = new List<string>();
                HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
                for (int i = 0; i < _slots.Count; i++)
                {
                    string name = _slots[i].Name;
                    if (Known.Contains(name)) continue;
                    if (seen.Add(name)) extra.Add(name);
                }
                if (extra.Count == 0) return;

                Add(new MirLabel { Parent = this, Location = new Point(4, y), Size = new Size(80, 18), ForeColour = Color.Gold, Text = "More" });
                int cellWidth = Math.Max(160, width / 2);
                for (int i = 0; i < extra.Count; i++)
                {
                    int col = i % 2;
                    int row = i / 2;
                    int labelWidth = Math.Min(140, Math.Max(72, extra[i].Length * 7));
                    int boxWidth = Math.Max(40, cellWidth - labelWidth - 16);
                    TextField(extra[i], extra[i], 4 + col * cellWidth, y + RowH + row * RowH, labelWidth, boxWidth);
                }
            }

            private void Add(MirControl control) { _pageControls.Add(control); }

            /// <summary>
            /// Decides whether a field gets any controls at all.
            /// </summary>
            private bool Has(string key) { return _values.ContainsKey(key); }

            /// <summary>
            /// Missing keys and null values both read as empty text.
            /// </summary>
            private string Get(string key)
            {
                string value;
                return _values.TryGetValue(key, out value) ? (value ?? string.Empty) : string.Empty;
            }

            /// <summary>
            /// Only "1" or "true" in any letter case counts as on. Null, "0" and "yes" are off.
            /// </summary>
            private static bool IsOn(string value)
            {
                return value != null && (value.Equals("true", StringComparison.OrdinalIgnoreCase) || value == "1");
            }
        }
    }
}
