/*
 * Shows the group's members from a server-sent list. SetMembers copies the list and writes three
 * text lines per member into a pool of labels that is reused across calls. It then hides any
 * leftover labels, resizes the panel to fit and applies visibility. ApplyVisibility depends on
 * both the Settings.GroupPanel flag and the stored member count, so it can be called again on its
 * own after that setting changes. FriendlyMapTitle turns raw map titles into spaced words and is
 * public, so other code can call it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Client.MirControls;
using SharedColor = System.Drawing.Color;

namespace Client.MirScenes.Dialogs
{
    // Server-fed group status. Text lines are created lazily.
    public sealed class GroupStatusPanel : MirControl
    {
        /// <summary>
        /// Minimum panel width; the constructor uses the same 210 as a literal. MaxWidth caps how
        /// far long text can widen the panel.
        /// </summary>
        private const int PanelWidth = 210;
        private const int MaxWidth = 420;

        /// <summary>
        /// Drives both the panel height and whether ApplyVisibility shows it.
        /// </summary>
        private int _memberCount;

        /// <summary>
        /// Kept as a separate list, so later edits to the caller's list do not change what Members
        /// returns.
        /// </summary>
        private readonly List<ServerPackets.GroupStatus.Member> _members = new List<ServerPackets.GroupStatus.Member>();
        public IReadOnlyList<ServerPackets.GroupStatus.Member> Members { get { return _members; } }
        /// <summary>
        /// The pool only grows; labels beyond the current member count are hidden rather than
        /// removed.
        /// </summary>
        private readonly List<MirLabel> _lines = new List<MirLabel>();

        public GroupStatusPanel()
        {
            Location = new Point(4, 88);
            Size = new Size(210, 8);
            Movable = false;
            Sort = true;
            NotControl = true;
            DrawControlTexture = true;
            BackColour = SharedColor.FromArgb(150, 8, 8, 12);
            Border = true;
            BorderColour = SharedColor.FromArgb(255, 120, 100, 60);
            Visible = false;
        }

        /// <summary>
        /// A null list is treated as an empty group.
        /// </summary>
        public void SetMembers(List<ServerPackets.GroupStatus.Member> members)
        {
            _memberCount = members == null ? 0 : members.Count;
            _members.Clear();
            if (members != null) _members.AddRange(members);
            int index = 0;
            // Each member takes 14 + 14 + 18 = 46 px. With two members, y ends at 98 and the panel
            // is 100 px tall.
            int y = 6;
            if (members != null)
            {
                for (int i = 0; i < members.Count; i++)
                {
                    ServerPackets.GroupStatus.Member m = members[i];
                    Place(index++, y, m.Name ?? string.Empty, SharedColor.White);
                    y += 14;
                    Place(index++, y, FriendlyMapTitle(m.MapTitle), SharedColor.Silver);
                    y += 14;
                    Place(index++, y, string.Format("HP: {0}%  MP: {1}%", m.HpPercent, m.MpPercent), SharedColor.FromArgb(255, 180, 220, 170));
                    y += 18;
                }
            }
            // Hides lines left over from an earlier, larger group.
            while (index < _lines.Count) { _lines[index].Visible = false; index++; }
            // Width is the furthest right edge of the visible labels plus an 8 px margin, kept
            // between 210 and 420. For example, a 300 px label at x 6 gives 314.
            int needed = PanelWidth;
            for (int i = 0; i < index; i++)
            {
                int right = _lines[i].Location.X + _lines[i].Size.Width + 8;
                if (right > needed) needed = right;
            }
            if (needed > MaxWidth) needed = MaxWidth;
            // With no members, the panel collapses to 8 px high.
            Size = new Size(needed, _memberCount == 0 ? 8 : y + 2);
            ApplyVisibility();
        }

        public void Clear()
        {
            _memberCount = 0;
            SetMembers(null);
        }

        public void ApplyVisibility()
        {
            // BringToFront runs only on the hidden-to-shown change, so repeated updates of a shown
            // panel do not reorder it.
            bool shouldShow = Settings.GroupPanel && _memberCount > 0;
            bool wasVisible = Visible;
            Visible = shouldShow;
            if (shouldShow && !wasVisible) BringToFront();
        }

        private void Place(int index, int y, string text, SharedColor colour)
        {
            // Creates missing labels up to the requested index, each parented to this panel and
            // drawn in an 8 pt font.
            while (_lines.Count <= index)
            {
                _lines.Add(new MirLabel { Parent = this, AutoSize = true, NotControl = true, OutLine = true, Font = new Font(Settings.FontName, 8F) });
            }
            MirLabel label = _lines[index];
            label.Text = text;
            label.ForeColour = colour;
            label.Location = new Point(6, y);
            label.Visible = true;
        }

        /// <summary>
        /// Replaces '*' and '_' with spaces and inserts a space where an upper-case letter follows
        /// a lower-case one or a digit follows a letter. It then collapses runs of spaces and trims
        /// the result. For example, "DarkCave3" becomes "Dark Cave 3".
        /// </summary>
        public static string FriendlyMapTitle(string title)
        {
            if (string.IsNullOrEmpty(title)) return string.Empty;
            System.Text.StringBuilder output = new System.Text.StringBuilder(title.Length + 8);
            char previous = '\0';
            for (int i = 0; i < title.Length; i++)
            {
                char c = title[i];
                if (c == '*' || c == '_') c = ' ';
                if (c != ' ' && output.Length > 0 && previous != ' ')
                {
                    if ((char.IsUpper(c) && char.IsLower(previous)) || (char.IsDigit(c) && char.IsLetter(previous)))
                        output.Append(' ');
                }
                // Leading and repeated spaces are dropped. Setting previous to a space stops the
                // next character from adding another boundary space, and a single trailing space
                // is removed by the final Trim.
                if (c == ' ' && (output.Length == 0 || output[output.Length - 1] == ' ')) { previous = ' '; continue; }
                output.Append(c);
                previous = c;
            }
            return output.ToString().Trim();
        }
    }
}
