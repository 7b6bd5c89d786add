using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirSounds;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// The main buff panel: the visible buffs 0 to 19, laid out as the overflow panels (BuffDialog2
    /// and BuffDialog3) lay out theirs. They ask it, by reflection, for each icon's image number and
    /// for the text of a collapsed panel.
    /// </summary>
    public sealed class BuffDialog : MirImageControl
    {
        private const int MaxBuffsPerDialog = 20;

        private readonly List<MirImageControl> _buffList = new List<MirImageControl>();
        private readonly MirButton _expandCollapseButton;
        private readonly MirLabel _buffCountLabel;

        public BuffDialog()
        {
            Index = 20;
            Library = Libraries.Prguse2;
            Size = new Size(44, 34);
            Location = new Point(Settings.ScreenWidth - 170, 0);
            Sort = true;
            Visible = false;
            _buffCountLabel = new MirLabel { Parent = this, AutoSize = true, NotControl = true, Font = new Font(Settings.FontName, 10F, FontStyle.Bold), ForeColour = Color.Yellow };
            _expandCollapseButton = new MirButton { Index = 7, HoverIndex = 8, PressedIndex = 9, Size = new Size(16, 15), Library = Libraries.Prguse2, Parent = this, Sound = SoundList.ButtonA };
            // As in the overflow panels, a single buff always shows expanded.
            _expandCollapseButton.Click += (o, e) => Settings.ExpandedBuffWindow = _buffList.Count == 1 || !Settings.ExpandedBuffWindow;
        }

        /// <summary>Run every frame: an icon for each of the first twenty visible buffs, hinted and blinking as the overflow panels' icons are.</summary>
        public void Process()
        {
            List<Buff> visible = ProfessionBuffFilter.GetVisibleBuffs(GameScene.Scene.Buffs);
            int count = Math.Min(visible.Count, MaxBuffsPerDialog);
            while (_buffList.Count > count)
            {
                _buffList[_buffList.Count - 1].Dispose();
                _buffList.RemoveAt(_buffList.Count - 1);
            }
            while (_buffList.Count < count) _buffList.Add(new MirImageControl { Parent = this, Library = Libraries.BuffIcon });
            UpdateWindow();

            for (int i = 0; i < count; i++)
            {
                MirImageControl icon = _buffList[i];
                Buff buff = icon.Buff = visible[i];
                icon.Location = new Point(Size.Width - 10 - 23 - i * 23 + 230 * (i / 10), 6 + i / 10 * 24);
                icon.Hint = buff.ToString();
                icon.Visible = Settings.ExpandedBuffWindow || i == 0;
                long left = buff.Expire - CMain.Time;
                // Hidden in the last five seconds of a running, timed buff while the tenths digit is under 5.
                bool blank = !buff.Paused && !buff.Infinite && Math.Round(left / 1000.0D) <= 5 && Math.Round(left / 100.0D) % 10 < 5;
                icon.Index = blank ? -1 : BuffImage(buff.Type);
            }
        }

        /// <summary>Sizes the panel to its icons (or to the collapsed count), keeping its right edge in place.</summary>
        private void UpdateWindow()
        {
            int count = _buffList.Count, right = Location.X + Size.Width;
            bool expanded = Settings.ExpandedBuffWindow;
            Size = expanded ? new Size(Math.Min(count, 10) * 23, 24 + count / 10 * 24) : new Size(44, 34);
            Index = !expanded ? 20 : count <= 10 ? 20 + count - 1 : 30;
            Location = new Point(right - Size.Width, Location.Y);
            _expandCollapseButton.Location = new Point(Size.Width - 15, 0);
            _buffCountLabel.Visible = !expanded;
            _buffCountLabel.Text = count.ToString();
            _buffCountLabel.Location = new Point(Size.Width / 2 - _buffCountLabel.Size.Width / 2, Size.Height / 2 - 10);
            _buffCountLabel.BringToFront();
            Visible = count > 0;
        }

        /// <summary>The icon's number in BuffIcon.</summary>
        private int BuffImage(BuffType type)
        {
            return (int)type;
        }

        /// <summary>The hover text of a collapsed panel: a line for each visible buff.</summary>
        private string CombinedBuffText()
        {
            return "Active Buffs" + string.Concat(ProfessionBuffFilter.GetVisibleBuffs(GameScene.Scene.Buffs)
                .Select(b => "\n" + b.Type + (b.Infinite ? string.Empty : b.Paused ? " (paused)" : " (" + b.SecondsLeft + "s)")));
        }
    }
}
