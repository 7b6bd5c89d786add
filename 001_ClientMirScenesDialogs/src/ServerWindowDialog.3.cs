/*
 * Builds part of the server admin window: a text control that shows a scrollable window of lines
 * with a draggable thumb, and sub-panels for players, accounts and database records. Each panel
 * sends a request through ServerAdminClient.Send with a binary writer and fills its controls
 * later, when the reply payload reaches its Receive method and is parsed field by field in a fixed
 * order through ServerAdminBinary.ReadPayload. Between request and reply the panels hold shared
 * state: the player index, or the account page, row lists and selected index that every account
 * action sends. The player panel's Account button hands its account id to the owner dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Client.Admin;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirScenes;

namespace Client.MirScenes.Dialogs
{
    public sealed partial class ServerWindowDialog : MirControl
    {
        #region Scroll text
        sealed partial class ScrollText : MirControl
        {
            /// <summary>
            /// Sizes the label to leave the scroll track plus an 8-pixel gap on the right, and puts
            /// the track at the right edge at full height. Math.Max(0, ...) keeps sizes
            /// non-negative when the control is narrower than the track. RefreshView then re-clamps
            /// the offset and thumb for the new size.
            /// </summary>
            void Layout()
            {
                _label.Size = new Size(Math.Max(0, Size.Width - ScrollWidth - 8), Math.Max(0, Size.Height - 4));
                _track.Location = new Point(Math.Max(0, Size.Width - ScrollWidth), 0);
                _track.Size = new Size(ScrollWidth, Math.Max(0, Size.Height));
                RefreshView();
            }

            /// <summary>
            /// Clamps the target offset into 0..MaxOffset, so offset 3 with delta -10 gives 0. When
            /// nothing changes it returns without repainting. FollowTail is set exactly when the
            /// view sits at the last offset and cleared when it scrolls away.
            /// </summary>
            void ScrollBy(int delta)
            {
                int value = Math.Max(0, Math.Min(MaxOffset, _offset + delta));
                if (value == _offset)
                    return;

                _offset = value;
                FollowTail = _offset >= MaxOffset;
                RefreshView();
            }

            /// <summary>
            /// A click on the track above the thumb pages up by VisibleCount lines, and a click
            /// below the thumb's bottom edge pages down. A click within the thumb's span does
            /// nothing.
            /// </summary>
            void PageTowards(int trackY)
            {
                if (trackY < _thumb.Location.Y)
                {
                    ScrollBy(-VisibleCount);
                    return;
                }

                if (trackY > _thumb.Location.Y + _thumb.Size.Height)
                    ScrollBy(VisibleCount);
            }

            /// <summary>
            /// Clamps the dragged thumb into 0..Travel and maps its position to an offset by
            /// proportion. Example: travel 100, MaxOffset 40, thumbY 37 gives 37*40/100 = 14.8,
            /// which rounds to 15. The double keeps the fraction so the result rounds instead of
            /// truncating.
            /// </summary>
            void ThumbMoved()
            {
                int travel = Travel;
                int thumbY = _thumb.Location.Y;
                if (thumbY < 0)
                    thumbY = 0;
                if (thumbY > travel)
                    thumbY = travel;

                _thumb.Location = new Point(0, thumbY);
                // With no travel or nothing to scroll, only the clamp applies, and the division
                // below never sees a zero travel.
                if (travel <= 0 || MaxOffset == 0)
                    return;

                int value = (int)Math.Round((double)thumbY * MaxOffset / travel);
                if (value == _offset)
                    return;

                _offset = value;
                FollowTail = _offset >= MaxOffset;
                // Only the text is repainted here: RefreshView would recompute the thumb location
                // from the rounded offset and move it away from where it was dragged.
                PaintLabel();
            }

            /// <summary>
            /// Re-clamps the offset, since a resize or a shorter line list can leave it past
            /// MaxOffset. It repaints the text, then hides the thumb and resets it to the top when
            /// there is nothing to scroll.
            /// </summary>
            void RefreshView()
            {
                if (_offset > MaxOffset)
                    _offset = MaxOffset;
                if (_offset < 0)
                    _offset = 0;

                PaintLabel();

                int max = MaxOffset;
                _thumb.Visible = max > 0;
                if (max <= 0)
                {
                    _thumb.Location = Point.Empty;
                    return;
                }

                // The thumb height is proportional to the visible share of lines, at least 16
                // pixels and at most the track height. Example: track 200, VisibleCount 10, 50
                // lines gives 200*10/50 = 40. Math.Max(1, ...) keeps an empty list from dividing
                // by zero.
                int height = Math.Max(16, _track.Size.Height * VisibleCount / Math.Max(1, _lines.Count));
                if (height > _track.Size.Height)
                    height = _track.Size.Height;
                if (_thumb.Size.Height != height)
                    _thumb.Size = new Size(ScrollWidth, height);

                int travel = Travel;
                // Places the thumb by integer proportion: travel 160, offset 20, max 40 puts it at
                // 80.
                _thumb.Location = new Point(0, travel * _offset / max);
            }

            /// <summary>
            /// Shows at most VisibleCount lines starting at the offset, joined with CRLF. Example:
            /// 50 lines, offset 45, VisibleCount 10 shows 5 lines. With no lines or no height it
            /// shows a single space.
            /// </summary>
            void PaintLabel()
            {
                if (_lines.Count == 0 || Size.Height <= 0)
                {
                    _label.Text = " ";
                    return;
                }

                int count = Math.Min(VisibleCount, _lines.Count - _offset);
                _label.Text = string.Join("\r\n", _lines.Skip(_offset).Take(count));
            }
        }
        #endregion

        #region Sub panels
        /// <summary>
        /// Base for the sub-panels. Each one fills the owner with 20-pixel side margins, starts 70
        /// pixels down and ends 50 above the bottom, and carries a gold title line. It starts
        /// hidden; ShowPanel brings it to the front and shows it.
        /// </summary>
        abstract class ServerWindowSubPanel : MirControl
        {
            protected readonly ServerWindowDialog Owner;

            protected ServerWindowSubPanel(ServerWindowDialog owner, string title)
            {
                Owner = owner;
                Parent = owner;
                Size = new Size(owner.Size.Width - 40, owner.Size.Height - 120);
                Location = new Point(20, 70);
                BackColour = Color.FromArgb(245, 16, 16, 20);
                DrawControlTexture = true;
                Border = true;
                BorderColour = Color.FromArgb(255, 120, 100, 60);
                Visible = false;
                Movable = true;

                var heading = new MirLabel { Parent = this, Location = new Point(8, 8), Size = new Size(Size.Width - 16, 18), ForeColour = Color.Gold, Text = title };
            }

            public void ShowPanel()
            {
                BringToFront();
                Visible = true;
            }

            /// <summary>
            /// Makes a bordered, centred label that acts as a button: clicking it runs onClick. The
            /// label is returned for callers that need to keep it.
            /// </summary>
            protected MirLabel AddButton(string text, int x, int y, Action onClick, int width = 90)
            {
                var label = new MirLabel { Parent = this, Location = new Point(x, y), Size = new Size(width, 18), ForeColour = Color.FromArgb(255, 220, 180), Text = text, BackColour = Color.FromArgb(255, 55, 50, 40), Border = true, BorderColour = Color.FromArgb(255, 120, 100, 60), DrawFormat = System.Windows.Forms.TextFormatFlags.HorizontalCenter | System.Windows.Forms.TextFormatFlags.VerticalCenter };
                label.Click += (o, e) => onClick();
                return label;
            }
        }

        /// <summary>
        /// _index is the player's index on the server and is sent first in every message.
        /// _accountId comes from the last detail reply.
        /// </summary>
        sealed class ServerWindowPlayerPanel : ServerWindowSubPanel
        {
            int _index;
            readonly MirTextBox _nameBox, _levelBox, _messageBox, _creditsBox, _banBox;
            readonly MirLabel _infoLabel;
            string _accountId = string.Empty;

            public ServerWindowPlayerPanel(ServerWindowDialog owner) : base(owner, "Player")
            {
                _infoLabel = new MirLabel { Parent = this, Location = new Point(8, 32), Size = new Size(520, 78), ForeColour = Color.White };
                _nameBox = new MirTextBox { Parent = this, Location = new Point(8, 100), Size = new Size(120, 18), CanLoseFocus = true };
                _levelBox = new MirTextBox { Parent = this, Location = new Point(140, 100), Size = new Size(40, 18), CanLoseFocus = true };
                _messageBox = new MirTextBox { Parent = this, Location = new Point(8, 130), Size = new Size(200, 18), CanLoseFocus = true };
                _creditsBox = new MirTextBox { Parent = this, Location = new Point(8, 160), Size = new Size(80, 18), CanLoseFocus = true };
                _banBox = new MirTextBox { Parent = this, Location = new Point(100, 160), Size = new Size(220, 18), CanLoseFocus = true };

                AddButton("Refresh", 8, 190, () => ServerAdminClient.Send(ServerAdminOp.PlayerDetail, w => w.Write(_index)));
                // Sends two separate PlayerAction messages, name first and then level, each as
                // text; the level box content is sent as typed.
                AddButton("Save name/lv", 100, 190, () =>
                {
                    ServerAdminClient.Send(ServerAdminOp.PlayerAction, w => { w.Write(_index); w.Write((byte)ServerAdminPlayerAction.SetName); ServerAdminBinary.WriteString(w, _nameBox.Text); });
                    ServerAdminClient.Send(ServerAdminOp.PlayerAction, w => { w.Write(_index); w.Write((byte)ServerAdminPlayerAction.SetLevel); ServerAdminBinary.WriteString(w, _levelBox.Text); });
                });
                AddButton("Kick", 200, 190, () => Mutate(ServerAdminPlayerAction.Disconnect));
                AddButton("Kill", 290, 190, () => Mutate(ServerAdminPlayerAction.Kill));
                AddButton("Safe zone", 380, 190, () => Mutate(ServerAdminPlayerAction.SafeLogout));
                AddButton("Credits", 470, 190, () => Mutate(ServerAdminPlayerAction.SetCredits, _creditsBox.Text));
                AddButton("Kill pets", 200, 220, () => Mutate(ServerAdminPlayerAction.KillPets));
                // An empty ban box bans chat until one day from now, written as a round-trip ("o")
                // date string.
                AddButton("Ban chat", 300, 220, () => Mutate(ServerAdminPlayerAction.ChatBan, string.IsNullOrWhiteSpace(_banBox.Text) ? DateTime.Now.AddDays(1).ToString("o") : _banBox.Text));
                AddButton("Announce", 410, 220, () => Mutate(ServerAdminPlayerAction.BroadcastMessage, _messageBox.Text));
                AddButton("Account", 510, 220, () => Owner.OpenAccount(_accountId));
                // Close only hides the panel; its state is kept for the next Open.
                AddButton("Close", Size.Width - 70, 8, () => Visible = false);
            }

            /// <summary>
            /// Every player action has the same layout: index, action byte, text. Actions that need
            /// no text send an empty string, so the layout does not change.
            /// </summary>
            void Mutate(ServerAdminPlayerAction action, string text = "")
            {
                ServerAdminClient.Send(ServerAdminOp.PlayerAction, w => { w.Write(_index); w.Write((byte)action); ServerAdminBinary.WriteString(w, text ?? string.Empty); });
            }

            /// <summary>
            /// Sends nothing while the panel is hidden or no player index has been set.
            /// </summary>
            public void Refresh()
            {
                if (!Visible || _index == 0)
                    return;

                ServerAdminClient.Send(ServerAdminOp.PlayerDetail, w => w.Write(_index));
            }

            /// <summary>
            /// Stores the index before the request is sent, so Refresh and the buttons target this
            /// player before the reply arrives.
            /// </summary>
            public void Open(int index)
            {
                _index = index;
                ShowPanel();
                ServerAdminClient.Send(ServerAdminOp.PlayerDetail, w => w.Write(_index));
            }

            /// <summary>
            /// Reads the reply in the order the fields appear in the payload; reading out of order
            /// would shift every later field. _index is overwritten from the reply itself.
            /// </summary>
            public void ReceiveDetail(byte[] payload)
            {
                ServerAdminBinary.ReadPayload(payload, r =>
                {
                    _index = r.ReadInt32();
                    _nameBox.Text = ServerAdminBinary.ReadString(r);
                    _levelBox.Text = r.ReadUInt16().ToString();
                    string account = ServerAdminBinary.ReadString(r);
                    uint gold = r.ReadUInt32();
                    bool banned = r.ReadBoolean();
                    string banUntil = ServerAdminBinary.ReadString(r);
                    _banBox.Text = banUntil;
                    bool online = r.ReadBoolean();
                    string location = ServerAdminBinary.ReadString(r);
                    string network = string.Empty;
                    // PK points, last IP and a network string are read only when bytes remain, so
                    // a shorter reply still parses and simply omits that line.
                    if (r.BaseStream.Position < r.BaseStream.Length)
                    {
                        int pkPoints = r.ReadInt32();
                        string lastIp = ServerAdminBinary.ReadString(r);
                        string network2 = ServerAdminBinary.ReadString(r);
                        network = string.Format("\r\nPK:{0}  IP:{1}  {2}", pkPoints, lastIp, network2);
                    }
                    _accountId = account;
                    _infoLabel.Text = string.Format("{0} gold:{1} ban:{2} until {3}\r\n{4} online:{5}{6}", account, gold, banned, banUntil, location, online, network);
                });
            }
        }

        /// <summary>
        /// _indexes and _rowText are parallel, one entry per listed account. _selectedLine indexes
        /// them, with -1 for none. _selectedIndex is the server index sent with every action, and 0
        /// when no row is listed. _page is zero-based. _keepSelection carries the Search flag until
        /// the reply is handled.
        /// </summary>
        sealed class ServerWindowAccountPanel : ServerWindowSubPanel
        {
            readonly MirTextBox _filterBox, _amountBox;
            readonly ScrollText _listLabel;
            int _selectedIndex;
            int _page, _total;
            readonly MirTextBox _detail;
            readonly RecordFormEditor _profile;
            readonly List<int> _indexes = new List<int>();
            readonly List<string> _rowText = new List<string>();
            string _header = "Accounts";
            int _selectedLine = -1;
            bool _keepSelection;

            public ServerWindowAccountPanel(ServerWindowDialog owner) : base(owner, "Accounts")
            {
                _filterBox = new MirTextBox { Parent = this, Location = new Point(8, 32), Size = new Size(140, 18), CanLoseFocus = true };
                _amountBox = new MirTextBox { Parent = this, Location = new Point(156, 32), Size = new Size(70, 18), CanLoseFocus = true };
                _listLabel = new ScrollText { Parent = this, Location = new Point(8, 56), Size = new Size(320, Size.Height - 130), LineColour = Color.White };
                _profile = new RecordFormEditor { Parent = this, Location = new Point(336, 56), Size = new Size(Size.Width - 344, 220) };
                _detail = new MirTextBox { Parent = this, Location = new Point(336, 282), Size = new Size(Size.Width - 344, Size.Height - 360), MaxLength = 20000, ForeColour = Color.White, CanLoseFocus = true };
                _detail.MultiLine();
                _detail.TextBox.ReadOnly = true;
                _detail.TextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
                _detail.Text = "Characters show here.";
                AddButton("Save account", 336, Size.Height - 64, SaveProfile, 110);

                _listLabel.Click += (o, e) =>
                {
                    int rowsStart = 1;
                    int line = _listLabel.HitLine(CMain.MPoint);
                    if (line < rowsStart || line - rowsStart >= _indexes.Count)
                        return;

                    _selectedLine = line - rowsStart;
                    _selectedIndex = _indexes[_selectedLine];
                    PaintAccounts(keepScroll: true);
                    ServerAdminClient.Send(ServerAdminOp.AccountDetail, w => w.Write(_selectedIndex));
                };

                AddButton("Search", 234, 32, () => Search(0));
                // Create sends index 0 and takes the new account id from the filter box.
                AddButton("Create", 328, 32, () => ServerAdminClient.Send(ServerAdminOp.AccountAction, w => { w.Write(0); w.Write((byte)ServerAdminAccountAction.Create); ServerAdminBinary.WriteString(w, _filterBox.Text); }));
                AddButton("Prev", 422, 32, () => { if (_page > 0) Search(_page - 1); }, 52);
                // Pages hold 100 rows: with a total of 250 the pages are 0, 1 and 2, and Next from
                // page 2 stops because 300 is not below 250.
                AddButton("Next", 478, 32, () => { if ((_page + 1) * 100 < _total) Search(_page + 1); }, 52);

                AddButton("Day ban", 8, Size.Height - 40, () => Mutate(ServerAdminAccountAction.BanDay));
                AddButton("Week ban", 100, Size.Height - 40, () => Mutate(ServerAdminAccountAction.BanWeek));
                AddButton("Perm ban", 192, Size.Height - 40, () => Mutate(ServerAdminAccountAction.BanPermanent));
                AddButton("Set gold", 284, Size.Height - 40, () => Mutate(ServerAdminAccountAction.SetGold, _amountBox.Text));
                AddButton("Credits", 376, Size.Height - 40, () => Mutate(ServerAdminAccountAction.SetCredits, _amountBox.Text));
                AddButton("Admin", 468, Size.Height - 40, () => Mutate(ServerAdminAccountAction.SetAdmin, _amountBox.Text));
                AddButton("Wipe all", 560, Size.Height - 40, () => Mutate(ServerAdminAccountAction.WipeAllAccounts));
                AddButton("Close", Size.Width - 70, 8, () => Visible = false);
            }

            /// <summary>
            /// With no text given, the filter box content is sent, so the ban buttons send whatever
            /// is in the filter box. With no rows the selected index is 0.
            /// </summary>
            void Mutate(ServerAdminAccountAction action, string text = null)
            {
                ServerAdminClient.Send(ServerAdminOp.AccountAction, w => { w.Write(_selectedIndex); w.Write((byte)action); ServerAdminBinary.WriteString(w, text ?? _filterBox.Text); });
            }

            public void Show()
            {
                ShowPanel();
                Search(0);
            }

            public void Refresh()
            {
                if (!Visible)
                    return;

                Search(_page, true);
            }

            /// <summary>
            /// Clamps a negative page to 0 and stores it before sending. The reply's own page
            /// number replaces it in ReceiveSearch.
            /// </summary>
            void Search(int page, bool keepSelection = false)
            {
                _keepSelection = keepSelection;
                if (page < 0)
                    page = 0;

                _page = page;
                ServerAdminClient.Send(ServerAdminOp.AccountSearch, w => { ServerAdminBinary.WriteString(w, _filterBox.Text); w.Write(_page); });
            }

            /// <summary>
            /// Clears the rows and the selection before parsing, so a failed or empty reply leaves
            /// an empty list. The payload holds the total, the page, the row count, and then index,
            /// id, ban flag and gold for each row.
            /// </summary>
            public void ReceiveSearch(byte[] payload)
            {
                _indexes.Clear();
                _rowText.Clear();
                _selectedLine = -1;
                ServerAdminBinary.ReadPayload(payload, r =>
                {
                    _total = r.ReadInt32();
                    _page = r.ReadInt32();
                    int count = r.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        int index = r.ReadInt32();
                        string accountId = ServerAdminBinary.ReadString(r);
                        bool banned = r.ReadBoolean();
                        uint gold = r.ReadUInt32();

                        _rowText.Add(string.Format("{0} {1} gold:{2} ban:{3}", index, accountId, gold, banned));
                        _indexes.Add(index);
                    }

                    // The header shows the page one-based: _page 0 reads "page 1".
                    _header = string.Format("Accounts ({0})  page {1}", _total, _page + 1);
                    // A new search selects the first row, so the action buttons act on it
                    // straight away; a refresh keeps the selected account while it is listed. With
                    // no rows no account is selected, so the buttons reach none.
                    if (_indexes.Count > 0)
                    {
                        // If the kept account is no longer listed, IndexOf gives -1 and Math.Max
                        // turns it into the first row.
                        _selectedLine = _keepSelection ? Math.Max(0, _indexes.IndexOf(_selectedIndex)) : 0;
                        _selectedIndex = _indexes[_selectedLine];
                    }
                    else
                        _selectedIndex = 0;
                });

                // New results go through ShowText with follow off rather than a plain Text set,
                // which a row click uses to keep the scroll position.
                PaintAccounts(keepScroll: false);
            }

            /// <summary>
            /// Writes the header and then one line per row, marking the selected row with "&gt; "
            /// and the others with two spaces so the columns stay aligned. Row i lands on line i+1,
            /// which the click handler relies on.
            /// </summary>
            void PaintAccounts(bool keepScroll)
            {
                var lines = new List<string> { _header };
                for (int i = 0; i < _rowText.Count; i++)
                    lines.Add((i == _selectedLine ? "> " : "  ") + _rowText[i]);

                string text = string.Join("\r\n", lines);
                if (keepScroll)
                    _listLabel.Text = text;
                else
                    _listLabel.ShowText(text, follow: false);
            }

            /// <summary>
            /// Parses an account reply into two outputs: name/type/value fields for the profile
            /// form and read-only lines for the detail box. The reads follow the payload order, and
            /// the character list is read before the optional tail.
            /// </summary>
            public void ReceiveDetail(byte[] payload)
            {
                var lines = new List<string>();
                ServerAdminBinary.ReadPayload(payload, r =>
                {
                    int accountIndex = r.ReadInt32();
                    string account = ServerAdminBinary.ReadString(r);
                    uint gold = r.ReadUInt32();
                    bool admin = r.ReadBoolean();
                    bool banned = r.ReadBoolean();
                    string reason = ServerAdminBinary.ReadString(r);
                    string until = ServerAdminBinary.ReadString(r);
                    int chars = r.ReadInt32();

                    var fields = new List<(string name, string dataType, string value)>
                    {
                        ("AccountID", "string", account), ("BanReason", "string", reason),
                        ("Banned", "bool", banned ? "true" : "false"), ("Admin", "bool", admin ? "true" : "false"),
                    };
                    lines.Add("Gold " + gold.ToString("N0"));
                    if (banned)
                        lines.Add("Banned until " + until);

                    lines.Add(chars.ToString() + " character(s)");
                    for (int i = 0; i < chars; i++)
                    {
                        int index = r.ReadInt32();
                        string name = ServerAdminBinary.ReadString(r);
                        ushort level = r.ReadUInt16();
                        lines.Add(index.ToString() + "  " + name + "  L" + level.ToString());
                    }

                    // Profile strings follow only when bytes remain. Inserted one after another at
                    // positions 1 to 6, they end up in read order right after AccountID, ahead of
                    // BanReason, Banned and Admin.
                    if (r.BaseStream.Position < r.BaseStream.Length)
                    {
                        fields.Insert(1, ("Password", "string", ServerAdminBinary.ReadString(r)));
                        fields.Insert(2, ("UserName", "string", ServerAdminBinary.ReadString(r)));
                        fields.Insert(3, ("BirthDate", "string", ServerAdminBinary.ReadString(r)));
                        fields.Insert(4, ("SecretQuestion", "string", ServerAdminBinary.ReadString(r)));
                        fields.Insert(5, ("SecretAnswer", "string", ServerAdminBinary.ReadString(r)));
                        fields.Insert(6, ("EMailAddress", "string", ServerAdminBinary.ReadString(r)));
                        string creationDate = ServerAdminBinary.ReadString(r);
                        string creationIP = ServerAdminBinary.ReadString(r);
                        // The creation and last-login lines go to the top of the detail text,
                        // above the gold line.
                        lines.Insert(0, "Created " + creationDate + "  " + creationIP);
                        string lastLogin = ServerAdminBinary.ReadString(r);
                        string lastIP = ServerAdminBinary.ReadString(r);
                        lines.Insert(1, "Last " + lastLogin + "  " + lastIP);
                    }
                    _profile.LoadLoose(fields, "Account");
                });
                _detail.Text = string.Join("\r\n", lines);
            }

            public void OpenFor(string accountId)
            {
                ShowPanel();
                // A null id becomes an empty filter, and the search starts on the first page.
                _filterBox.Text = accountId ?? string.Empty;
                Search(0);
            }

            /// <summary>
            /// Sends nothing when no account is selected and no rows are listed. Otherwise it sends
            /// the form as name=value lines joined with CRLF, and leaves out an empty Password
            /// field.
            /// </summary>
            void SaveProfile()
            {
                if (_selectedIndex == 0 && _indexes.Count == 0)
                    return;

                ServerAdminClient.Send(ServerAdminOp.AccountAction, w =>
                {
                    w.Write(_selectedIndex);
                    w.Write((byte)ServerAdminAccountAction.Profile);
                    var lines = new List<string>();
                    foreach (var field in _profile.Collect())
                    {
                        if (field.Item1 == "Password" && string.IsNullOrEmpty(field.Item3))
                            continue;
                        lines.Add(field.Item1 + "=" + field.Item3);
                    }
                    ServerAdminBinary.WriteString(w, string.Join("\r\n", lines));
                });
            }
        }

        sealed partial class ServerWindowDbPanel : ServerWindowSubPanel
        {
            /// <summary>
            /// Holds the catalog, record index and paging numbers, a filter box, one editor control
            /// per kind of record, a plain text editor, and a flag for whether that text is drop
            /// data.
            /// </summary>
            ServerAdminDbCatalog _catalog;
            int _recordIndex, _page, _total;
            readonly ScrollText _listLabel;
            readonly MirTextBox _fieldEditor;
            readonly MapRecordEditor _mapEditor;
            readonly VisualMapEditor _visualMap;
            readonly ConquestRecordEditor _conquestEditor;
            readonly RecordFormEditor _formEditor;
            readonly QuestTaskEditor _questEditor;
            readonly MonsterRecordEditor _monsterEditor;
            readonly ShopRecordEditor _shopEditor;
            readonly MagicRecordEditor _magicEditor;
            readonly NpcRecordEditor _npcEditor;
            readonly ItemRecordEditor _itemEditor;
            readonly GuildRecordEditor _guildEditor;
            readonly DropFileEditor _dropEditor;
            readonly MirTextBox _textEditor;
            readonly MirLabel _hint;
            readonly MirTextBox _filterBox;
            bool _textIsDrop;
        }
        #endregion
    }
}
