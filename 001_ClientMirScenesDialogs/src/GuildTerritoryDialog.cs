/*
 * Lists guild territories seven rows per page. ShowPage stores the entries, returns to the first
 * page and opens the window. DrawPage disposes and rebuilds the row labels on every call, and the
 * Prev and Next handlers change _page and redraw. Rows with a price are drawn in gold and can be
 * clicked. The click opens a Yes/No box that, on Yes, enqueues a PurchaseGuildTerritory packet
 * naming the owner. Blank leader fields are filled from the user's own guild roster when the owner
 * is the user's guild.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Client.MirControls;
using Client.MirNetwork;
using ClientPackets;
using ServerPackets;
using SharedColor = System.Drawing.Color;

namespace Client.MirScenes.Dialogs
{
    //paginated list of guild territories
    public sealed class GuildTerritoryDialog : MirControl
    {
        private const int RowsPerPage = 7;

        private readonly MirLabel _prev;
        private readonly MirLabel _next;
        private readonly MirLabel _pageLabel;
        /// <summary>
        /// Zero-based page index; DrawPage clamps it to the page range.
        /// </summary>
        private int _page;

        private readonly List<MirLabel> _lines = new List<MirLabel>();
        /// <summary>
        /// ShowPage stores the caller's list itself, not a copy.
        /// </summary>
        private List<GuildTerritoryPage.Entry> _entries = new List<GuildTerritoryPage.Entry>();

        public GuildTerritoryDialog()
        {
            Location = new Point(180, 120);
            Size = new Size(540, 236);
            Movable = true;
            Sort = true;
            DrawControlTexture = true;
            BackColour = SharedColor.FromArgb(230, 16, 16, 20);
            Border = true;
            BorderColour = SharedColor.FromArgb(255, 120, 100, 60);
            Visible = false;

            MirLabel title = new MirLabel { Parent = this, Location = new Point(8, 8), AutoSize = true, ForeColour = SharedColor.Gold, Text = "Guild Territory" };
            MirLabel closeButton = new MirLabel { Parent = this, Location = new Point(516, 8), AutoSize = true, ForeColour = SharedColor.White, Text = "X" };
            closeButton.Click += (o, e) => Hide();

            MirLabel header = new MirLabel { Parent = this, Location = new Point(8, 30), AutoSize = true, ForeColour = SharedColor.Gray, Text = "Map    Status    Owner    Leader    Price" };

            _prev = new MirLabel { Parent = this, Location = new Point(8, 204), AutoSize = true, ForeColour = SharedColor.White, Text = "Prev", Visible = false };
            // Prev does nothing on the first page.
            _prev.Click += (o, e) => { if (_page > 0) { _page--; DrawPage(); } };
            _pageLabel = new MirLabel { Parent = this, Location = new Point(56, 204), AutoSize = true, ForeColour = SharedColor.White, Visible = false };
            _next = new MirLabel { Parent = this, Location = new Point(120, 204), AutoSize = true, ForeColour = SharedColor.White, Text = "Next", Visible = false };
            // Next advances only if the next page would start before the end. With 15 entries,
            // page 1 may advance because 2 × 7 = 14 < 15, but page 2 may not because 21 ≥ 15.
            _next.Click += (o, e) => { if ((_page + 1) * RowsPerPage < _entries.Count) { _page++; DrawPage(); } };
        }

        public void ShowPage(List<GuildTerritoryPage.Entry> entries)
        {
            // A null list becomes empty, which shows the single "no territories" line.
            _entries = entries ?? new List<GuildTerritoryPage.Entry>();
            _page = 0;
            DrawPage();
            Show();
            BringToFront();
        }

        private void DrawPage()
        {
            // Disposing the old row labels removes them, along with their click handlers, before
            // the new rows are built.
            for (int i = 0; i < _lines.Count; i++) _lines[i].Dispose();
            _lines.Clear();

            int total = _entries.Count;
            // Ceiling division, so 15 entries make 3 pages. An empty list still counts as one
            // page, so the label would read "1 / 1".
            int pages = total == 0 ? 1 : (total + RowsPerPage - 1) / RowsPerPage;
            if (_page >= pages) _page = pages - 1;
            if (_page < 0) _page = 0;

            int y = 50;
            if (total == 0)
            {
                _lines.Add(new MirLabel { Parent = this, Location = new Point(8, y), AutoSize = true, ForeColour = SharedColor.White, Text = "No territories are marked on maps." });
            }
            else
            {
                // With 15 entries on page 2, start is 14 and end is 15, so one row is drawn.
                int start = _page * RowsPerPage;
                int end = Math.Min(start + RowsPerPage, total);
                for (int i = start; i < end; i++)
                {
                    GuildTerritoryPage.Entry row = _entries[i];
                    string map = FriendlyTitle(row.MapTitle);
                    string owner = string.IsNullOrEmpty(row.Owner) ? "none" : row.Owner;
                    // Falls back to the own-guild lookup only when the row has no leader.
                    string leader = string.IsNullOrEmpty(row.Leader) ? OwnGuildLeader(row.Owner) : row.Leader;
                    // A price of zero or less leaves the price column blank and the row cannot be
                    // bought.
                    string price = row.Price > 0 ? row.Price.ToString() : string.Empty;
                    string text = string.Format("{0}    {1}    {2}    {3}    {4}", map, row.Status, owner, leader, price);

                    MirLabel line = new MirLabel { Parent = this, Location = new Point(8, y), Size = new Size(520, 18), ForeColour = row.Price > 0 ? SharedColor.Gold : SharedColor.White, Text = text };
                    if (row.Price > 0)
                    {
                        // Copied per row so each click handler confirms with its own owner and
                        // price.
                        string seller = row.Owner;
                        string cost = price;
                        line.Click += (o, e) =>
                        {
                            string guild = seller;
                            MirMessageBox confirm = new MirMessageBox("Buy this territory from " + guild + " for " + cost + " guild gold?", MirMessageBoxButtons.YesNo, true);
                            // Only the owner's name is sent; the displayed price is not part of
                            // the request.
                            confirm.YesButton.Click += (s, args) => Network.Enqueue(new ClientPackets.PurchaseGuildTerritory { Owner = guild });
                            confirm.Show();
                        };
                    }
                    _lines.Add(line);
                    y += 20;
                }
            }

            // The paging controls appear only when there are more than seven entries.
            bool multiple = total > RowsPerPage;
            _prev.Visible = multiple;
            _next.Visible = multiple;
            _pageLabel.Visible = multiple;
            _pageLabel.Text = string.Format("{0} / {1}", _page + 1, pages);
            // DimGray marks an end page; the click handlers' own guards stop movement past either
            // end.
            _prev.ForeColour = _page > 0 ? SharedColor.White : SharedColor.DimGray;
            _next.ForeColour = (_page + 1) < pages ? SharedColor.White : SharedColor.DimGray;
        }

        //rows without a leader: when the owner is our own guild, take the
        //leader from our own guild roster
        private static string OwnGuildLeader(string guildName)
        {
            if (string.IsNullOrEmpty(guildName)) return string.Empty;
            Client.MirObjects.UserObject user = GameScene.User;
            if (user == null || string.IsNullOrEmpty(user.GuildName)) return string.Empty;
            // The guild names are compared ordinally, ignoring case.
            if (!string.Equals(user.GuildName, guildName, StringComparison.OrdinalIgnoreCase)) return string.Empty;

            GuildDialog guild = GameScene.Scene != null ? GameScene.Scene.GuildDialog : null;
            if (guild == null || guild.Ranks == null) return string.Empty;
            // Returns the first member of the rank whose Index is 0, or an empty string if no such
            // rank has members.
            for (int i = 0; i < guild.Ranks.Count; i++)
            {
                GuildRank rank = guild.Ranks[i];
                if (rank != null && rank.Index == 0 && rank.Members != null && rank.Members.Count > 0)
                {
                    return rank.Members[0].name ?? string.Empty;
                }
            }
            return string.Empty;
        }

        //same display transform as GroupStatusPanel.FriendlyMapTitle
        private static string FriendlyTitle(string title)
        {
            if (string.IsNullOrEmpty(title)) return string.Empty;
            System.Text.StringBuilder output = new System.Text.StringBuilder(title.Length + 8);
            char previous = '\0';
            for (int i = 0; i < title.Length; i++)
            {
                char current = title[i];
                if (current == '*' || current == '_') current = ' ';
                if (current != ' ' && output.Length > 0 && previous != ' ')
                {
                    if ((char.IsUpper(current) && char.IsLower(previous)) || (char.IsDigit(current) && char.IsLetter(previous)))
                        output.Append(' ');
                }
                if (current == ' ' && (output.Length == 0 || output[output.Length - 1] == ' ')) { previous = ' '; continue; }
                output.Append(current);
                previous = current;
            }
            return output.ToString().Trim();
        }
    }
}
