/*
 * Runs the Database tab of the server admin window. It lists one catalog's records a page of 100
 * at a time, opens the chosen record in a matching editor, and sends add, delete, save, export,
 * import, script, drop and marker requests to the server. Buttons and list clicks only send
 * requests through ServerAdminClient.Send. The Receive methods handle the replies: they read the
 * payload, refill the shared row and field lists, and decide which editor is shown. The current
 * catalog, record index, page and selected row are shared by both sides, so a reply can change the
 * catalog or index that the next button click sends.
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
        private sealed partial class ServerWindowDbPanel : ServerWindowSubPanel
        {
            /// <summary>
            /// Position of the highlighted row within the current page, or -1 when no row is
            /// highlighted. PaintList marks this row with "&gt; ", and DeleteRecord refuses to run
            /// while it is negative.
            /// </summary>
            private int _selectedRow = -1;
            /// <summary>
            /// Record indexes of the rows on the current page. This list runs parallel to _names,
            /// so position i in both lists describes the same row. ReceiveCatalog clears and
            /// refills the two lists together.
            /// </summary>
            private readonly List<int> _indexes = new List<int>();
            /// <summary>
            /// Row captions in list order. Map rows hold the title from ShownName rather than the
            /// raw name.
            /// </summary>
            private readonly List<string> _names = new List<string>();
            /// <summary>
            /// File name of the script or drop file last shown. It is cleared when a row click,
            /// markers or export text replace the footer, so Save text never writes them to it.
            /// </summary>
            private string _textFile = string.Empty;
            /// <summary>
            /// Fields of the open record as (name, type, value) triples. ReceiveRecord fills them,
            /// an editor's Collect or the text parser replaces them, and SaveRecord sends them with
            /// DbPut.
            /// </summary>
            private readonly List<(string Name, string Type, string Value)> _fields
                = new List<(string Name, string Type, string Value)>();

            /// <summary>
            /// Lays out every control from the panel size. The filter box and list are on the left,
            /// the editors share one rectangle on the right with the footer text box under them,
            /// and the action row and catalog row run along the bottom.
            /// </summary>
            public ServerWindowDbPanel(ServerWindowDialog owner)
                : base(owner, "Database (Map weather applies live on Save)")
            {
                int width = Size.Width;
                int h = Size.Height;
                int margin = 8;
                int listWidth = 248;
                int buttonHeight = 20;
                // The catalog row sits one margin above the bottom edge, and the action row sits 6
                // pixels above the catalog row.
                int altTop = h - margin - buttonHeight;
                int actionTop = altTop - 6 - buttonHeight;
                int footerH = 64;
                int listBottom = 54;
                // Worked example with h = 500: altTop = 500 - 8 - 20 = 472, actionTop = 472 - 6 -
                // 20 = 446, so listHeight = 446 - 6 - 64 - 4 - 54 = 318. On a very short panel the
                // value is raised to 80, and the list may then reach into the footer and button
                // rows.
                int listHeight = actionTop - 6 - footerH - 4 - listBottom;
                if (listHeight < 80) listHeight = 80;
                // With the values above the editors start at x = 8 + 248 + 8 = 264, just right of
                // the list. Their width never drops below 120, even if that runs past the panel
                // edge.
                int editorX = margin + listWidth + 8;
                int editorWidth = Math.Max(120, width - editorX - margin);

                // The filter box takes the left 80 pixels of the list column (248 - 168). The Out,
                // In and Find buttons fill the rest of that line.
                _filterBox = new MirTextBox
                {
                    Parent = this,
                    Location = new Point(margin, 32),
                    Size = new Size(listWidth - 168, 18),
                    MaxLength = 40,
                    CanLoseFocus = true,
                };
                // Pressing Enter in the filter restarts the search at page 0, the same as Find.
                // Marking the key as handled and suppressed keeps the Return press from reaching
                // the text box.
                _filterBox.TextBox.KeyDown += (o, e) =>
                {
                    if (e.KeyCode != Keys.Return) return;

                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    _page = 0;
                    RequestPage(0);
                };
                // Out asks the server to export the whole current catalog as text. In sends the
                // footer text back as an import for the same catalog.
                AddButton("Out", margin + listWidth - 164, 32, ExportText, 50);
                AddButton("In", margin + listWidth - 110, 32, ImportText, 50);
                AddButton("Find", margin + listWidth - 56, 32, () =>
                {
                    _page = 0;
                    RequestPage(0);
                }, 52);
                // The list's first line is a header and each following line is one record. A click
                // opens the line under the mouse.
                _listLabel = new ScrollText
                {
                    Parent = this,
                    Location = new Point(margin, listBottom),
                    Size = new Size(listWidth, listHeight),
                    LineColour = Color.White,
                };
                _listLabel.Click += (o, e) => OpenHitLine();

                // This is the plain text editor used when no dedicated form fits the catalog.
                // Recipe shows its raw body here; other catalogs show name=value lines.
                _fieldEditor = new MirTextBox
                {
                    Parent = this,
                    Location = new Point(editorX, listBottom),
                    Size = new Size(editorWidth, listHeight),
                    MaxLength = 200000,
                    ForeColour = Color.White,
                    CanLoseFocus = true,
                };
                _fieldEditor.MultiLine();
                _fieldEditor.TextBox.ScrollBars = ScrollBars.Both;
                _fieldEditor.Text = "Click a row on the left.";

                // Every record editor below uses the same location and size as the text editor.
                // ReceiveRecord and ReceiveDrop keep just one of them visible at a time.
                _mapEditor = new MapRecordEditor
                {
                    Parent = this,
                    Location = new Point(editorX, listBottom),
                    Size = new Size(editorWidth, listHeight),
                    Visible = false,
                };
                _visualMap = new VisualMapEditor
                {
                    Parent = this,
                    Location = new Point(editorX, listBottom),
                    Size = new Size(editorWidth, listHeight),
                    Visible = false,
                };
                _formEditor = new RecordFormEditor
                {
                    Parent = this,
                    Location = new Point(editorX, listBottom),
                    Size = new Size(editorWidth, listHeight),
                    Visible = false,
                };
                _questEditor = new QuestTaskEditor
                {
                    Parent = this,
                    Location = new Point(editorX, listBottom),
                    Size = new Size(editorWidth, listHeight),
                    Visible = false,
                };
                _monsterEditor = new MonsterRecordEditor
                {
                    Parent = this,
                    Location = new Point(editorX, listBottom),
                    Size = new Size(editorWidth, listHeight),
                    Visible = false,
                };
                _shopEditor = new ShopRecordEditor
                {
                    Parent = this,
                    Location = new Point(editorX, listBottom),
                    Size = new Size(editorWidth, listHeight),
                    Visible = false,
                };
                _magicEditor = new MagicRecordEditor
                {
                    Parent = this,
                    Location = new Point(editorX, listBottom),
                    Size = new Size(editorWidth, listHeight),
                    Visible = false,
                };
                _npcEditor = new NpcRecordEditor
                {
                    Parent = this,
                    Location = new Point(editorX, listBottom),
                    Size = new Size(editorWidth, listHeight),
                    Visible = false,
                };
                _itemEditor = new ItemRecordEditor
                {
                    Parent = this,
                    Location = new Point(editorX, listBottom),
                    Size = new Size(editorWidth, listHeight),
                    Visible = false,
                };
                _guildEditor = new GuildRecordEditor
                {
                    Parent = this,
                    Location = new Point(editorX, listBottom),
                    Size = new Size(editorWidth, listHeight),
                    Visible = false,
                };
                _conquestEditor = new ConquestRecordEditor
                {
                    Parent = this,
                    Location = new Point(editorX, listBottom),
                    Size = new Size(editorWidth, listHeight),
                    Visible = false,
                };
                // The drop editor is taller by 4 + footerH, so it also covers the footer text box.
                // For that reason ReceiveDrop hides the footer and the text receivers hide the
                // drop editor again.
                _dropEditor = new DropFileEditor
                {
                    Parent = this,
                    Location = new Point(editorX, listBottom),
                    Size = new Size(editorWidth, listHeight + 4 + footerH),
                    Visible = false,
                };

                // The footer sits just under the editor area. It shows script text, map markers
                // and export text, and its text is the body that In imports.
                _textEditor = new MirTextBox
                {
                    Parent = this,
                    Location = new Point(editorX, listBottom + listHeight + 4),
                    Size = new Size(editorWidth, footerH),
                    MaxLength = 200000,
                    ForeColour = Color.White,
                    CanLoseFocus = true,
                };
                _textEditor.MultiLine();
                _textEditor.TextBox.ScrollBars = ScrollBars.Both;
                _textEditor.Text = "NPC script, drop file, and map markers show here.";

                // One catalog button is made per enum value (aliases once), so a new catalog gets
                // a button without changes here.
                var altCatalogs = Enum.GetValues(typeof(ServerAdminDbCatalog)).Cast<ServerAdminDbCatalog>().Distinct().ToArray();
                // Prev does nothing on page 0, so the page number never goes negative from here.
                AddButton("Prev", margin, actionTop, () => { if (_page > 0) RequestPage(_page - 1); }, 52);
                // Pages hold 100 rows. With _total = 250, Next from page 1 asks for page 2 because
                // 200 < 250. From page 2 it stops because 300 is not below 250.
                AddButton("Next", margin + 56, actionTop, () =>
                {
                    if ((_page + 1) * 100 < _total) RequestPage(_page + 1);
                }, 52);
                _hint = new MirLabel { Parent = this, Location = new Point(margin + 114, actionTop), Size = new Size(listWidth - 114, 18), ForeColour = Color.White, Text = "Click a row" };

                // Add, Del and Save act on the current catalog and _recordIndex. Those are the
                // values last set by a row click, a catalog button or a server reply.
                AddButton("Add", editorX, actionTop, CreateRecord, 44);
                AddButton("Del", editorX + 48, actionTop, DeleteRecord, 44);
                AddButton("Save", editorX + 96, actionTop, SaveRecord, 52);
                // Script, Drops and Marks send only the current record index and no catalog byte.
                // The answer replaces the footer or shows the drop editor.
                AddButton("Script", editorX + 152, actionTop, () => ServerAdminClient.Send(ServerAdminOp.DbGetScript, w => w.Write(_recordIndex)), 56);
                AddButton("Drops", editorX + 212, actionTop, () => ServerAdminClient.Send(ServerAdminOp.DbGetDrops, w => w.Write(_recordIndex)), 52);
                AddButton("Marks", editorX + 268, actionTop, () => ServerAdminClient.Send(ServerAdminOp.DbGetMapMarkers, w => w.Write(_recordIndex)), 52);
                AddButton("Save text", editorX + 324, actionTop, SaveText, 72);
                // Regions switches the map record between its form and the visual region editor.
                // It has no effect on other catalogs.
                AddButton("Regions", editorX + 400, actionTop, ToggleRegions, 64);

                int altGap = 4;
                // The bottom row is shared by caption length (two characters of padding each), so
                // a long name such as "ScriptedNpcs" stays on one line and the row ends at the
                // panel edge. Math.Max(1, ...) avoids dividing by zero for an empty enum.
                int altChars = Math.Max(1, altCatalogs.Sum(c => CatalogLabel(c).Length + 2));
                // altRoom is the row width minus the margins and the gaps between buttons. The
                // loop shares it out by caption length.
                int altRoom = width - margin * 2 - altGap * (altCatalogs.Length - 1);
                int altX = margin;
                for (int i = 0; i < altCatalogs.Length; i++)
                {
                    ServerAdminDbCatalog selected = altCatalogs[i];
                    // Worked example: with altRoom = 700 and altChars = 70, a "Map" button gets
                    // 700 * (3 + 2) / 70 = 50 pixels. Integer division rounds down, so the row
                    // ends at the panel edge or a few pixels short of it.
                    int altWidth = altRoom * (CatalogLabel(selected).Length + 2) / altChars;
                    // selected is a new local in each pass of the loop, so each button's handler
                    // keeps its own catalog value.
                    AddButton(CatalogLabel(selected), altX, altTop, () =>
                    {
                        // Switching catalog resets the page and the highlighted row, then loads
                        // page 0 of the new catalog.
                        _catalog = selected;
                        _page = 0;
                        _selectedRow = -1;
                        // The filter is cleared so the previous catalog's filter text does not
                        // hide the new catalog's rows.
                        if (_filterBox != null) _filterBox.Text = string.Empty;
                        RequestPage(0);
                    }, altWidth);
                    altX += altWidth + altGap;
                }

                // Close only hides the panel. Page, catalog and open record stay as they are for
                // the next Show.
                AddButton("Close", Size.Width - 70, 8, () => Visible = false, 90);
            }

            /// <summary>
            /// Shows the panel again and reloads the page it was last on, with the current catalog
            /// and filter.
            /// </summary>
            public void Show()
            {
                ShowPanel();
                RequestPage(_page);
            }

            /// <summary>
            /// Lets other code put a message in the hint label. A null message shows as empty text,
            /// and nothing happens before the label exists.
            /// </summary>
            public void Note(string text)
            {
                if (_hint != null)
                    _hint.Text = text ?? string.Empty;
            }

            /// <summary>
            /// Opens a given record from outside this panel. The index is stored before page 0 is
            /// requested, so ReceiveCatalog can highlight the row if the record is on that page.
            /// The record itself is requested separately.
            /// </summary>
            public void OpenRecord(ServerAdminDbCatalog catalog, int index)
            {
                _catalog = catalog;
                _recordIndex = index;
                _selectedRow = -1;
                ShowPanel();
                RequestPage(0);
                RequestOpen();
            }

            /// <summary>
            /// Sends DbGet with the catalog byte, the page number and the filter text; an empty
            /// filter is sent if the box does not exist. Negative pages become 0. _page is set at
            /// once, and ReceiveCatalog later overwrites it with the page the server reports.
            /// </summary>
            private void RequestPage(int page)
            {
                if (page < 0) page = 0;
                _page = page;
                ServerAdminClient.Send(ServerAdminOp.DbGet, w =>
                {
                    w.Write((byte)_catalog);
                    w.Write(_page);
                    ServerAdminBinary.WriteString(w, _filterBox == null ? string.Empty : _filterBox.Text);
                });
            }

            /// <summary>
            /// Asks for the full record at _recordIndex in _catalog. ReceiveRecord handles the
            /// reply.
            /// </summary>
            private void RequestOpen()
            {
                ServerAdminClient.Send(ServerAdminOp.DbGetRecord, w =>
                {
                    w.Write((byte)_catalog);
                    w.Write(_recordIndex);
                });
            }

            /// <summary>
            /// Handles a click on the list. The hit line is shifted by one to skip the header line.
            /// A click on the header or below the last row does nothing.
            /// </summary>
            private void OpenHitLine()
            {
                int line = _listLabel.HitLine(CMain.MPoint) - 1;
                if (line < 0 || line >= _indexes.Count) return;
                _selectedRow = line;
                _recordIndex = _indexes[line];
                // The list is redrawn with keepScroll set, so moving the "> " marker does not
                // scroll the list.
                PaintList(true);
                // The footer goes back to its placeholder so text from another record is not left
                // showing under the new one.
                _textEditor.Text = "NPC script, drop file, and map markers show here.";
                _textFile = string.Empty;
                _hint.Text = "Loading " + _names[line];
                RequestOpen();
            }

            /// <summary>
            /// Turns a catalog value into a button and header caption. GameShop and Npc have fixed
            /// captions. Other names lose a trailing "s" only when the shortened name is also a
            /// defined value. "Items" becomes "Item" when Item exists, and a name without such a
            /// twin stays unchanged.
            /// </summary>
            private static string CatalogLabel(ServerAdminDbCatalog catalog)
            {
                if (catalog == ServerAdminDbCatalog.GameShop) return "Shop";
                if (catalog == ServerAdminDbCatalog.Npc) return "NPC";
                // An aliased value may print as its plural twin ("Items"); the label is the singular.
                string name = catalog.ToString();
                return Enum.IsDefined(typeof(ServerAdminDbCatalog), name.TrimEnd('s')) ? name.TrimEnd('s') : name;
            }

            /// <summary>
            /// Map rows get a readable title from GroupStatusPanel.FriendlyMapTitle. Other catalogs
            /// show the name as sent, with null shown as empty.
            /// </summary>
            private static string ShownName(ServerAdminDbCatalog catalog, string name)
            {
                return catalog == ServerAdminDbCatalog.Map ? GroupStatusPanel.FriendlyMapTitle(name) : name ?? string.Empty;
            }

            /// <summary>
            /// Builds the list text as a header plus one line per row. Worked example: page 2 with
            /// 37 rows and a total of 237 gives "Item (237)  201-237". When the total is 0 the
            /// range starts at 0.
            /// </summary>
            private void PaintList(bool keepScroll)
            {
                int first = _total == 0 ? 0 : _page * 100 + 1;
                int last = _page * 100 + _indexes.Count;
                var lines = new List<string>
                {
                    string.Format("{0} ({1})  {2}-{3}", CatalogLabel(_catalog), _total, first, last),
                };
                for (int i = 0; i < _indexes.Count; i++)
                    lines.Add((i == _selectedRow ? "> " : "  ") + _indexes[i] + " " + _names[i]);
                string text = string.Join("\r\n", lines);
                // After a row click the text is set directly so the list keeps its place. A newly
                // received page goes through ShowText instead.
                if (keepScroll)
                    _listLabel.Text = text;
                else
                    _listLabel.ShowText(text, false);
            }

            /// <summary>
            /// Reads a DbGet reply: total count, page number, row count, then one index and name
            /// per row. Both row lists are cleared first, so a reply with no rows leaves an empty
            /// list.
            /// </summary>
            public void ReceiveCatalog(byte[] payload)
            {
                _indexes.Clear();
                _names.Clear();
                ServerAdminBinary.ReadPayload(payload, r =>
                {
                    _total = r.ReadInt32();
                    _page = r.ReadInt32();
                    int count = r.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        int index = r.ReadInt32();
                        string name = ServerAdminBinary.ReadString(r);
                        _indexes.Add(index);
                        _names.Add(ShownName(_catalog, name));
                    }
                });
                // The open record is highlighted again if it is on the new page. Otherwise IndexOf
                // gives -1 and no row is marked.
                _selectedRow = _indexes.IndexOf(_recordIndex);
                PaintList(false);
                if (_selectedRow < 0) _hint.Text = "Click a row";
            }

            /// <summary>
            /// Reads a record reply: catalog byte, record index, then the field list. The catalog
            /// and index come from the reply, so a reply for another catalog switches the panel to
            /// it. Every editor is hidden first, and then the chain below shows the one that
            /// matches the catalog.
            /// </summary>
            public void ReceiveRecord(byte[] payload)
            {
                _fields.Clear();
                byte catalogByte = 0;
                ServerAdminBinary.ReadPayload(payload, r =>
                {
                    catalogByte = r.ReadByte();
                    _recordIndex = r.ReadInt32();
                    _fields.AddRange(ServerAdminBinary.ReadFields(r));
                });
                _catalog = (ServerAdminDbCatalog)catalogByte;
                // Hiding the drop editor uncovers the footer, which is then shown again.
                _dropEditor.Visible = false;
                _visualMap.Visible = false;
                if (_questEditor != null) _questEditor.Visible = false;
                if (_monsterEditor != null) _monsterEditor.Visible = false;
                if (_shopEditor != null) _shopEditor.Visible = false;
                if (_magicEditor != null) _magicEditor.Visible = false;
                if (_npcEditor != null) _npcEditor.Visible = false;
                if (_itemEditor != null) _itemEditor.Visible = false;
                if (_guildEditor != null) _guildEditor.Visible = false;
                _textEditor.Visible = true;
                // Map records open in the map form. The footer note is a reminder that script and
                // drop text are kept separate from the form.
                if (_catalog == ServerAdminDbCatalog.Map)
                {
                    _fieldEditor.Visible = false;
                    _formEditor.Visible = false;
                    if (_conquestEditor != null) _conquestEditor.Visible = false;
                    _mapEditor.Visible = true;
                    _mapEditor.Load(_fields);
                    _textEditor.Text = "Script and drop files open here. They are not part of the map form.";
                    // Map hints use the record's Title field. The other forms below use the Name
                    // field.
                    _hint.Text = ShownName(_catalog, ValueOf("Title"));
                }
                else
                {
                    _mapEditor.Visible = false;
                    if (_catalog == ServerAdminDbCatalog.Conquest)
                    {
                        _fieldEditor.Visible = false;
                        _formEditor.Visible = false;
                        if (_questEditor != null) _questEditor.Visible = false;
                        _conquestEditor.Visible = true;
                        _conquestEditor.Load(_fields);
                        _hint.Text = ShownName(_catalog, ValueOf("Name"));
                    }
                    else
                    {
                        _conquestEditor.Visible = false;
                        if (_catalog == ServerAdminDbCatalog.Quest)
                        {
                            _fieldEditor.Visible = false;
                            _formEditor.Visible = false;
                            _questEditor.Visible = true;
                            _questEditor.Load(_fields);
                            _hint.Text = ShownName(_catalog, ValueOf("Name"));
                            _textEditor.Text = "Script and drop files open here.";
                        }
                        else
                        {
                            if (_questEditor != null) _questEditor.Visible = false;

                            if (_catalog == ServerAdminDbCatalog.Monster)
                            {
                                _fieldEditor.Visible = false;
                                _formEditor.Visible = false;
                                _monsterEditor.Visible = true;
                                _monsterEditor.Load(_fields);
                                _hint.Text = ShownName(_catalog, ValueOf("Name"));
                                _textEditor.Text = "Script and drop files open here.";
                            }
                            else
                            {
                                if (_monsterEditor != null) _monsterEditor.Visible = false;

                                if (_catalog == ServerAdminDbCatalog.GameShop)
                                {
                                    _fieldEditor.Visible = false;
                                    _formEditor.Visible = false;
                                    _shopEditor.Visible = true;
                                    _shopEditor.Load(_fields);
                                    _hint.Text = ShownName(_catalog, ValueOf("Name"));
                                }
                                else
                                {
                                    if (_shopEditor != null) _shopEditor.Visible = false;

                                    if (_catalog == ServerAdminDbCatalog.Magic)
                                    {
                                        _fieldEditor.Visible = false;
                                        _formEditor.Visible = false;
                                        _magicEditor.Visible = true;
                                        _magicEditor.Load(_fields);
                                        _hint.Text = ShownName(_catalog, ValueOf("Name"));
                                    }
                                    else
                                    {
                                        if (_magicEditor != null) _magicEditor.Visible = false;

                                        if (_catalog == ServerAdminDbCatalog.Npc)
                                        {
                                            _fieldEditor.Visible = false;
                                            _formEditor.Visible = false;
                                            _npcEditor.Visible = true;
                                            _npcEditor.Load(_fields);
                                            _hint.Text = ShownName(_catalog, ValueOf("Name"));
                                            _textEditor.Text = "Script and drop files open here.";
                                        }
                                        else
                                        {
                                            if (_npcEditor != null) _npcEditor.Visible = false;

                                            if (_catalog == ServerAdminDbCatalog.Item)
                                            {
                                                _fieldEditor.Visible = false;
                                                _formEditor.Visible = false;
                                                _itemEditor.Visible = true;
                                                _itemEditor.Load(_fields);
                                                _hint.Text = ShownName(_catalog, ValueOf("Name"));
                                            }
                                            else
                                            {
                                                if (_itemEditor != null) _itemEditor.Visible = false;

                                                if (_catalog == ServerAdminDbCatalog.Guild)
                                                {
                                                    _fieldEditor.Visible = false;
                                                    _formEditor.Visible = false;
                                                    _guildEditor.Visible = true;
                                                    _guildEditor.Load(_fields);
                                                    _hint.Text = ShownName(_catalog, ValueOf("Name"));
                                                }
                                                else
                                                {
                                                    if (_guildEditor != null) _guildEditor.Visible = false;

                                                    // Catalogs without a dedicated editor but supported
                                                    // by RecordFormEditor get the generic form. The form
                                                    // loads with the catalog so it can choose which
                                                    // fields to show.
                                                    if (RecordFormEditor.Supports(_catalog))
                                                    {
                                                        _fieldEditor.Visible = false;
                                                        _formEditor.Visible = true;
                                                        _formEditor.Load(_catalog, _fields);
                                                        _hint.Text = ShownName(_catalog, ValueOf("Name"));
                                                        if (_catalog == ServerAdminDbCatalog.Npc || _catalog == ServerAdminDbCatalog.Monster)
                                                            _textEditor.Text = "Script and drop files open here.";
                                                    }
                                                    else
                                                    {
                                                        _formEditor.Visible = false;
                                                        _fieldEditor.Visible = true;
                                                        // Recipe takes the first field named exactly "Body".
                                                        // If there is none the editor opens empty.
                                                        if (_catalog == ServerAdminDbCatalog.Recipe)
                                                        {
                                                            // Recipe body is the whole file, so it opens as
                                                            // the editor text rather than name=value lines.
                                                            string body = string.Empty;
                                                            for (int i = 0; i < _fields.Count; i++)
                                                            {
                                                                if (string.Equals(_fields[i].Name, "Body", StringComparison.Ordinal))
                                                                {
                                                                    body = _fields[i].Value ?? string.Empty;
                                                                    break;
                                                                }
                                                            }
                                                            _fieldEditor.Text = body;
                                                            _hint.Text = "Recipe " + _recordIndex;
                                                        }
                                                        else
                                                        {
                                                            // Each field becomes one "name=value" line.
                                                            // ParseFieldsFromEditor reads these lines back on
                                                            // Save.
                                                            var lines = _fields.Select(f => f.Name + "=" + f.Value).ToList();
                                                            if (_catalog == ServerAdminDbCatalog.Map)
                                                            {
                                                                lines.Add(string.Empty);
                                                                lines.Add("# WeatherParticles=None|Fog|Rain|Snow|Leaves|... (flags, comma-ok)");
                                                                lines.Add("# WeatherSchedule=Rain|180;None|60;Fog|30  (empty = static flags only)");
                                                                lines.Add("# Durations are real minutes. Save applies weather live.");
                                                                lines.Add("# SafeZones=x,y,size,start;  start is 1 or 0");
                                                                lines.Add("# Movements=map,sx,sy,dx,dy,hole,move,conquest,show,icon;");
                                                                lines.Add("# Respawns=monster,x,y,count,spread,delay,random,dir,save,ticks,route;");
                                                                lines.Add("# MineZones=x,y,size,mine;");
                                                            }
                                                            if (_catalog == ServerAdminDbCatalog.Quest)
                                                            {
                                                                lines.Add(string.Empty);
                                                                lines.Add("# Description, TaskDescription, CompletionDescription use ^ between lines.");
                                                                lines.Add("# KillTasks=monster|count|message;");
                                                                lines.Add("# ItemTasks and CarryItems=item|count|message;");
                                                                lines.Add("# FlagTasks=number|message;");
                                                                lines.Add("# FixedRewards and SelectRewards=item|count;");
                                                            }
                                                            if (_catalog == ServerAdminDbCatalog.Npc)
                                                                lines.Add("# CollectQuestIndexes and FinishQuestIndexes are comma-separated quest numbers.");
                                                            if (_catalog == ServerAdminDbCatalog.Magic)
                                                                lines.Add("# Disabled=true turns the spell off for players, the same as the magic form.");
                                                            _fieldEditor.Text = string.Join("\r\n", lines);
                                                            // The hint uses the list caption when the record is
                                                            // on the current page. Otherwise it shows the
                                                            // catalog and index, for example "Item 42".
                                                            int row = _indexes.IndexOf(_recordIndex);
                                                            _hint.Text = row >= 0 ? _names[row] : _catalog + " " + _recordIndex;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the value of the first field whose name matches exactly, case included. A
            /// missing field or a null value gives an empty string.
            /// </summary>
            private string ValueOf(string name)
            {
                for (int i = 0; i < _fields.Count; i++)
                {
                    if (string.Equals(_fields[i].Name, name, StringComparison.Ordinal))
                        return _fields[i].Value ?? string.Empty;
                }
                return string.Empty;
            }

            /// <summary>
            /// Swaps between the map form and the visual region editor. The fields from the editor
            /// being left are loaded into the one being opened and also copied into _fields, so
            /// edits made in either editor carry over.
            /// </summary>
            private void ToggleRegions()
            {
                if (_catalog != ServerAdminDbCatalog.Map) return;

                if (_visualMap.Visible)
                {
                    var fields = _visualMap.Collect();
                    _visualMap.Visible = false;
                    _mapEditor.Visible = true;
                    _mapEditor.Load(fields);
                    _fields.Clear();
                    _fields.AddRange(fields);
                    return;
                }
                // If neither map editor is showing, for example while the drop editor covers them,
                // the toggle does nothing.
                if (!_mapEditor.Visible) return;

                var regions = _mapEditor.Collect();
                _mapEditor.Visible = false;
                _visualMap.Visible = true;
                _visualMap.Load(regions);
                _fields.Clear();
                _fields.AddRange(regions);
            }

            /// <summary>
            /// Gathers the fields from whichever editor is showing and sends them with DbPut under
            /// the current catalog and index. The visual map is checked before the map form. The
            /// generic form is checked after every dedicated editor. Recipe sends its text as one
            /// Body field, and the plain text editor is parsed line by line.
            /// </summary>
            private void SaveRecord()
            {
                if (_catalog == ServerAdminDbCatalog.Map && _visualMap != null && _visualMap.Visible)
                {
                    _fields.Clear();
                    _fields.AddRange(_visualMap.Collect());
                }
                else if (_catalog == ServerAdminDbCatalog.Map && _mapEditor != null && _mapEditor.Visible)
                {
                    _fields.Clear();
                    _fields.AddRange(_mapEditor.Collect());
                }
                else if (_catalog == ServerAdminDbCatalog.Conquest && _conquestEditor != null && _conquestEditor.Visible)
                {
                    _fields.Clear();
                    _fields.AddRange(_conquestEditor.Collect());
                }
                else if (_catalog == ServerAdminDbCatalog.Quest && _questEditor != null && _questEditor.Visible)
                {
                    _fields.Clear();
                    _fields.AddRange(_questEditor.Collect());
                }
                else if (_catalog == ServerAdminDbCatalog.Monster && _monsterEditor != null && _monsterEditor.Visible)
                {
                    _fields.Clear();
                    _fields.AddRange(_monsterEditor.Collect());
                }
                else if (_catalog == ServerAdminDbCatalog.GameShop && _shopEditor != null && _shopEditor.Visible)
                {
                    _fields.Clear();
                    _fields.AddRange(_shopEditor.Collect());
                }
                else if (_catalog == ServerAdminDbCatalog.Magic && _magicEditor != null && _magicEditor.Visible)
                {
                    _fields.Clear();
                    _fields.AddRange(_magicEditor.Collect());
                }
                else if (_catalog == ServerAdminDbCatalog.Npc && _npcEditor != null && _npcEditor.Visible)
                {
                    _fields.Clear();
                    _fields.AddRange(_npcEditor.Collect());
                }
                else if (_catalog == ServerAdminDbCatalog.Item && _itemEditor != null && _itemEditor.Visible)
                {
                    _fields.Clear();
                    _fields.AddRange(_itemEditor.Collect());
                }
                else if (_catalog == ServerAdminDbCatalog.Guild && _guildEditor != null && _guildEditor.Visible)
                {
                    _fields.Clear();
                    _fields.AddRange(_guildEditor.Collect());
                }
                else if (_formEditor != null && _formEditor.Visible)
                {
                    _fields.Clear();
                    _fields.AddRange(_formEditor.Collect());
                }
                else if (_catalog == ServerAdminDbCatalog.Recipe)
                {
                    _fields.Clear();
                    _fields.Add(("Body", "string", _fieldEditor.Text ?? string.Empty));
                }
                else if (_fieldEditor.Visible)
                    ParseFieldsFromEditor();
                else
                {
                    // No record editor is shown (a drop file covers them), so nothing is sent.
                    _hint.Text = "Open the record again to save it.";
                    return;
                }

                // The fields are sent in the order the chosen editor produced them.
                ServerAdminClient.Send(ServerAdminOp.DbPut, w =>
                {
                    w.Write((byte)_catalog);
                    w.Write(_recordIndex);
                    ServerAdminBinary.WriteFields(w, _fields);
                });
            }

            /// <summary>
            /// Rebuilds _fields from the plain editor. Each line is split at its first '=' only, so
            /// "Note=a=b" gives name "Note" and value "a=b". Lines with no '=', or with '=' as the
            /// first character, are skipped. Every parsed field is typed "string".
            /// </summary>
            private void ParseFieldsFromEditor()
            {
                _fields.Clear();
                // Splitting on both '\r' and '\n' with empty entries removed handles "\r\n" line
                // endings and blank lines.
                foreach (string line in _fieldEditor.Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                    {
                        string name = line.Substring(0, eq);
                        string value = line.Substring(eq + 1);

                        _fields.Add((name, "string", value));
                    }
                }
            }

            /// <summary>
            /// Script text goes to the footer and is not marked as a drop file.
            /// </summary>
            public void ReceiveScript(byte[] payload)
            {
                ReceiveText(payload, false);
            }

            /// <summary>
            /// Reads a drop-file reply: an int that is not used, the file name, then the body. The
            /// drop editor covers both the editor area and the footer, so every other editor and
            /// the footer are hidden. SaveRecord then finds nothing to save until the record is
            /// opened again.
            /// </summary>
            public void ReceiveDrop(byte[] payload)
            {
                ServerAdminBinary.ReadPayload(payload, r =>
                {
                    // The leading int is read only to move the reader on to the file name.
                    r.ReadInt32();
                    string file = ServerAdminBinary.ReadString(r);
                    string body = ServerAdminBinary.ReadString(r);
                    _textFile = file;
                    _textIsDrop = true;
                    _fieldEditor.Visible = false;
                    _mapEditor.Visible = false;
                    _visualMap.Visible = false;
                    _formEditor.Visible = false;
                    if (_questEditor != null) _questEditor.Visible = false;
                    if (_monsterEditor != null) _monsterEditor.Visible = false;
                    if (_shopEditor != null) _shopEditor.Visible = false;
                    if (_magicEditor != null) _magicEditor.Visible = false;
                    if (_npcEditor != null) _npcEditor.Visible = false;
                    if (_itemEditor != null) _itemEditor.Visible = false;
                    if (_guildEditor != null) _guildEditor.Visible = false;
                    _conquestEditor.Visible = false;
                    _textEditor.Visible = false;
                    _dropEditor.Visible = true;
                    _dropEditor.Load(body);
                    _hint.Text = file;
                });
            }

            /// <summary>
            /// Shows a text reply in the footer. The first line is "// " plus the file name, and
            /// the body follows. The file name is stored with the dropFile flag passed in.
            /// </summary>
            private void ReceiveText(byte[] payload, bool dropFile)
            {
                ServerAdminBinary.ReadPayload(payload, r =>
                {
                    r.ReadInt32();
                    string file = ServerAdminBinary.ReadString(r);
                    string body = ServerAdminBinary.ReadString(r);
                    _textFile = file;
                    _textIsDrop = dropFile;
                    // The footer shows the text, even where a drop file covered it.
                    _dropEditor.Visible = false;
                    _textEditor.Visible = true;
                    _textEditor.Text = "// " + file + "\r\n" + body;
                    _hint.Text = file;
                });
            }

            /// <summary>
            /// Reads a marker reply: map index and title, a respawn count with its entries, then a
            /// mine-zone count with its entries. Each entry starts with a byte that is skipped.
            /// Each respawn becomes one line starting with "R" and each zone one line starting with
            /// "M", after a "Map index title" line.
            /// </summary>
            public void ReceiveMapMarkers(byte[] payload)
            {
                var lines = new List<string>();
                ServerAdminBinary.ReadPayload(payload, r =>
                {
                    int index = r.ReadInt32();
                    string title = ServerAdminBinary.ReadString(r);
                    lines.Add(string.Format("Map {0} {1}", index, title));
                    int respawns = r.ReadInt32();
                    for (int i = 0; i < respawns; i++)
                    {
                        r.ReadByte();
                        int mob = r.ReadInt32();
                        Point p = ServerAdminBinary.ReadPoint(r);
                        int count = r.ReadInt32();
                        int spread = r.ReadInt32();
                        lines.Add(string.Format("R{0} {1},{2} mob:{3} spread:{4}", mob, p.X, p.Y, count, spread));
                    }
                    int zones = r.ReadInt32();
                    for (int i = 0; i < zones; i++)
                    {
                        r.ReadByte();
                        int mine = r.ReadInt32();
                        Point p = ServerAdminBinary.ReadPoint(r);
                        int size = r.ReadInt32();
                        int stock = r.ReadInt32();
                        lines.Add(string.Format("M{0} {1},{2} size:{3} mine:{4}", mine, p.X, p.Y, size, stock));
                    }
                });
                // The footer shows the markers, even where a drop file covered it.
                _dropEditor.Visible = false;
                _textEditor.Visible = true;
                // Markers replace the footer text. The hint warns that saving does not write them
                // back.
                _textEditor.Text = string.Join("\r\n", lines);
                _textFile = string.Empty;
                _hint.Text = "Markers are a view. Save does not write them.";
            }

            /// <summary>
            /// Asks the server to export the whole current catalog. Only the catalog byte is sent.
            /// </summary>
            private void ExportText()
            {
                ServerAdminClient.Send(ServerAdminOp.DbExport, w => w.Write((byte)_catalog));
            }

            /// <summary>
            /// Reads the export reply: the path the server reports, then the text. The text goes
            /// into the footer and the path into the hint.
            /// </summary>
            public void ReceiveExport(byte[] payload)
            {
                ServerAdminBinary.ReadPayload(payload, r =>
                {
                    string path = ServerAdminBinary.ReadString(r);
                    string body = ServerAdminBinary.ReadString(r);
                    _dropEditor.Visible = false;
                    _textEditor.Visible = true;
                    _textEditor.Text = body ?? string.Empty;
                    _textFile = string.Empty;
                    _hint.Text = "Exported " + path;
                });
            }

            /// <summary>
            /// Sends whatever the footer holds as import text for the current catalog. Text
            /// exported with Out can be edited in the footer and sent back with In.
            /// </summary>
            private void ImportText()
            {
                ServerAdminClient.Send(ServerAdminOp.DbImport, w =>
                {
                    w.Write((byte)_catalog);
                    ServerAdminBinary.WriteString(w, _textEditor.Text ?? string.Empty);
                });
            }

            /// <summary>
            /// The reply carries only a count of imported records. The list then reloads page 0 to
            /// show them.
            /// </summary>
            public void ReceiveImport(byte[] payload)
            {
                int count = 0;
                ServerAdminBinary.ReadPayload(payload, r => count = r.ReadInt32());
                _hint.Text = "Imported " + count;
                RequestPage(0);
            }

            /// <summary>
            /// Game shop tool data is passed straight to the shop editor. It is skipped if that
            /// editor does not exist.
            /// </summary>
            public void ReceiveGameShopTools(byte[] payload)
            {
                _shopEditor?.ReceiveTools(payload);
            }

            /// <summary>
            /// Game shop rows cannot be created from here; the hint explains the other route. Any
            /// other catalog sends DbCreate with only the catalog byte, and the server picks the
            /// new index.
            /// </summary>
            private void CreateRecord()
            {
                if (_catalog == ServerAdminDbCatalog.GameShop)
                {
                    _hint.Text = "Add a shop row from the item with + Gameshop.";
                    return;
                }
                ServerAdminClient.Send(ServerAdminOp.DbCreate, w => w.Write((byte)_catalog));
            }

            /// <summary>
            /// Reads the new record's catalog and index, then reloads page 0 and opens the record.
            /// The row highlight is cleared now and comes back through ReceiveCatalog if the new
            /// record is on page 0.
            /// </summary>
            public void ReceiveCreated(byte[] payload)
            {
                ServerAdminBinary.ReadPayload(payload, r =>
                {
                    _catalog = (ServerAdminDbCatalog)r.ReadByte();
                    _recordIndex = r.ReadInt32();
                });
                _selectedRow = -1;
                _hint.Text = "Created " + _recordIndex;
                RequestPage(0);
                RequestOpen();
            }

            /// <summary>
            /// Deleting needs a highlighted row, but the record sent is the stored _recordIndex. A
            /// Yes/No box asks first, and DbDelete is sent only from its Yes button.
            /// </summary>
            private void DeleteRecord()
            {
                if (_selectedRow < 0)
                {
                    _hint.Text = "Click a row first.";
                    return;
                }
                // The catalog and index are copied now, so choosing another row or catalog before
                // answering Yes does not change which record is removed.
                ServerAdminDbCatalog catalog = _catalog;
                int index = _recordIndex;
                var ask = new MirMessageBox(
                    "Remove this " + CatalogLabel(_catalog) + " record?",
                    MirMessageBoxButtons.YesNo, true);
                ask.YesButton.Click += (o, e) => ServerAdminClient.Send(ServerAdminOp.DbDelete, w =>
                {
                    w.Write((byte)catalog);
                    w.Write(index);
                });
                ask.Show();
            }

            /// <summary>
            /// Clears the selection and the text editor, then reloads the same page. The removed
            /// row is gone and later rows move up.
            /// </summary>
            public void AfterDelete()
            {
                _selectedRow = -1;
                _fieldEditor.Text = "Click a row on the left to load it.";
                _hint.Text = "Removed";
                RequestPage(_page);
            }
        }
    }
}
