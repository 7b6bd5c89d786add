/*
 * Shows a third group of buff icons: positions 40 to 59 of the class-filtered scene buff list,
 * placed lower on screen at y 114 and growing leftward from a fixed right edge. Process syncs the
 * icon list with the scene list through SyncWithBuffs and calls UpdateWindow when the count
 * changed. It then places, refreshes and blinks each icon and fades the frame with the mouse.
 * BuffDialog2 forwards overflow adds and unmatched removals here, and this dialog forwards
 * nothing: once full, it ignores further buffs. Icon numbers and the collapsed hint text come from
 * the scene's BuffsDialog by reflection.
 */
using Client.MirControls;
using Client.MirGraphics;
using Client.MirSounds;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Client.MirScenes.Dialogs
{
    public sealed class BuffDialog3 : MirImageControl
    {
        private MirButton _expandCollapseButton;
        private MirLabel _buffCountLabel;

        /// <summary>
        /// _fadedIn and _fadedOut mark a finished fade in either direction; until one is reached,
        /// fade steps are spaced by _nextFadeTime.
        /// </summary>
        private bool _fadedOut, _fadedIn;
        private int _buffCount;
        private long _nextFadeTime;

        private const long FadeDelay = 55;
        private const float FadeRate = 0.2F;
        /// <summary>
        /// Half-open slice of the filtered buff list handled here: positions 40 through 59.
        /// </summary>
        private const int BuffStartIndex = 40;
        private const int BuffEndIndex = 60;
        /// <summary>
        /// Besides capping CreateBuff, this constant also serves as the base background image
        /// index, the same value 20 BuffDialog2 uses.
        /// </summary>
        private const int MaxBuffsPerDialog = 20;

        /// <summary>
        /// CreateBuff inserts at the front, so position 0 holds the most recently added icon and is
        /// the one kept visible when collapsed.
        /// </summary>
        private List<MirImageControl> _buffList = new List<MirImageControl>();

        public BuffDialog3()
        {
            Index = MaxBuffsPerDialog;
            Library = Libraries.Prguse2;

            Movable = false;

            Size = new Size(44, 34);
            // Starts collapsed at 44x34, transparent and flagged faded out; nothing appears until
            // a buff is added and the mouse hovers.
            Location = new Point(Settings.ScreenWidth - 170, 114);
            Sort = true;
            Opacity = 0F;
            _fadedOut = true;

            _expandCollapseButton = new MirButton()
            {
                Index = 7,
                HoverIndex = 8,
                Size = new Size(16, 15),
                Library = Libraries.Prguse2,
                Parent = this,
                PressedIndex = 9,
                Sound = SoundList.ButtonA,

                Opacity = 0F,
            };

            // A single buff forces expanded mode instead of toggling. Settings.ExpandedBuffWindow
            // is shared with BuffDialog2, so toggling here changes that dialog's layout on its
            // next UpdateWindow.
            _expandCollapseButton.Click += (o, e) =>
            {
                if (_buffCount == 1)
                {
                    Settings.ExpandedBuffWindow = true;
                }
                else
                {
                    Settings.ExpandedBuffWindow = !Settings.ExpandedBuffWindow;
                }

                UpdateWindow();
            };

            // Badge with the buff count, shown only while collapsed; UpdateWindow fills and
            // centres it.
            _buffCountLabel = new MirLabel
            {
                Parent = this,
                AutoSize = true,
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                Font = new Font(Settings.FontName, 10F, FontStyle.Bold),
                NotControl = true,
                Sort = true,
                Visible = false,
                ForeColour = Color.Yellow,
                OutLineColour = Color.Black
            };
        }

        public void CreateBuff(Buff buff)
        {
            if (buff == null)
                return;

            // Filter out buffs the active class doesn't display
            if (!ProfessionBuffFilter.ShouldShowInBuffDialog(buff))
                return;

            // A full dialog drops the buff: unlike BuffDialog2 there is no further dialog to pass
            // it to.
            if (_buffList.Count >= MaxBuffsPerDialog)
                return;

            // Numbers of 20000 and up select MagIcon and of 10000 and up Prguse2, each minus its
            // offset; lower numbers use BuffIcon. 20007 gives MagIcon image 7 and 10002 gives
            // Prguse2 image 2.
            int index = BuffImage(buff.Type);
            var library = Libraries.BuffIcon;
            if (index >= 20000)
            {
                index -= 20000;
                library = Libraries.MagIcon;
            }

            if (index >= 10000)
            {
                index -= 10000;
                library = Libraries.Prguse2;
            }

           
            var buffImage = new MirImageControl
            {
                Library = library,
                Parent = this,
                Visible = true,
                Sort = false,
                Index = index,
                Buff = buff
            };


            _buffList.Insert(0, buffImage);

            // Brings frame size, badge text and visibility in line with the new count.
            UpdateWindow();


        }

        public void RemoveBuff(Buff buff)
        {
            if (buff == null)
                return;

            // Removes only the first icon whose Buff equals the argument; if none matches, the
            // call does nothing.
            for (int i = 0; i < _buffList.Count; i++)
            {
                if (_buffList[i].Buff == buff)
                {
                    _buffList[i].Dispose();
                    _buffList.RemoveAt(i);

                    UpdateWindow();
                    return;
                }
            }
        }

        // Ensure _buffList mirrors GameScene.Buffs for this dialog's range
        private void SyncWithBuffs()
        {
            var sceneBuffs = GameScene.Scene.Buffs;
            if (sceneBuffs == null) return;
            // Slice positions count only buffs the class shows, so filtered-out buffs never shift
            // icons between dialogs.
            var allVisible = ProfessionBuffFilter.GetVisibleBuffs(sceneBuffs);

            for (int i = _buffList.Count - 1; i >= 0; i--)
            {
                // The loop runs backwards so RemoveAt leaves unvisited entries in place.
                var entry = _buffList[i].Buff;
                bool stillPresent = entry != null && allVisible.Contains(entry);
                if (stillPresent)
                {
                    // A buff that moved to visible position 35 after earlier buffs expired falls
                    // out of this slice and is disposed; BuffDialog2's sync can then pick it up.
                    int idx = allVisible.IndexOf(entry);
                    if (idx >= BuffStartIndex && idx < BuffEndIndex)
                        continue;
                }

                // No UpdateWindow here; Process compares the list count with _buffCount right
                // after and resizes then.
                _buffList[i].Dispose();
                _buffList.RemoveAt(i);
            }

            // With 45 visible buffs, positions 40 to 44 are checked; with 40 or fewer the loop
            // does not run.
            int end = Math.Min(allVisible.Count, BuffEndIndex);
            for (int i = BuffStartIndex; i < end; i++)
            {
                var b = allVisible[i];
                bool tracked = false;
                for (int j = 0; j < _buffList.Count; j++)
                {
                    if (_buffList[j].Buff == b) { tracked = true; break; }
                }
                // CreateBuff re-checks the class filter and the twenty-icon cap before adding.
                if (!tracked)
                    CreateBuff(b);
            }
        }

        public void Process()
        {
            SyncWithBuffs();

            if (_buffList.Count != _buffCount)
                UpdateWindow();

            for (int i = 0; i < _buffList.Count; i++)
            {
                MirImageControl label = _buffList[i];
                Buff buff = label.Buff;
                if (buff != null)
                {
                    // Recomputed every frame, so the icon follows any change in what BuffImage
                    // returns.
                    int loc = BuffImage(buff.Type);

                    var library = Libraries.BuffIcon;
                    if (loc >= 20000)
                    {
                        loc -= 20000;
                        library = Libraries.MagIcon;
                    }

                    if (loc >= 10000)
                    {
                        loc -= 10000;
                        library = Libraries.Prguse2;
                    }

                    // Right-to-left rows of ten. At width 230, i=0 sits at x=197, y=6 and i=9 at
                    // x=-10. i=10 returns to x=197 on the row at y=30.
                    label.Location = new Point(Size.Width - 10 - 23 - i * 23 + ((230) * (i / 10)), 6 + ((i / 10) * 24));
                    // When collapsed, only the front icon is visible, so its hint lists all buffs
                    // through CombinedBuffText rather than just its own.
                    label.Hint = Settings.ExpandedBuffWindow ? buff.ToString() : CombinedBuffText();
                    label.Index = loc;
                    label.Library = library;
                    // Collapsed mode hides every icon but position 0 and dims the hidden ones to
                    // 0.6.
                    if (Settings.ExpandedBuffWindow || (!Settings.ExpandedBuffWindow
                        && i == 0))
                    {
                        label.Visible = true;
                        label.Opacity = 1.0F;
                    }
                    else
                    {
                        label.Visible = false;
                        label.Opacity = 0.6F;

                    }

                    // Blinks timed, unpaused buffs near expiry: with rounded seconds left at 5 or
                    // less, Index is -1 while the rounded tenths end in 0 to 4. At 4100 ms,
                    // round(41)%10=1 hides the image; at 4600 ms, 46%10=6 shows it.
                    if (!buff.Paused && !buff.Infinite && Math.Round((buff.Expire - CMain.Time) / 1000.0D) <= 5 && Math.Round((buff.Expire - CMain.Time) / 100.0D) % 10 < 5)
                        label.Index = -1;
                }
            }


            if (IsMouseOver(CMain.MPoint))
            {
                // No fade-in when empty. Until fully opaque, steps of 0.2 wait at least 55 ms
                // each; afterwards the check passes every frame and opacity stays clamped at 1.
                if ((_buffCount == 0) || (!_fadedIn && CMain.Time <= _nextFadeTime)) return;

                Opacity += FadeRate;
                _expandCollapseButton.Opacity += FadeRate;

                if (Opacity > 1F)
                {
                    Opacity = 1F;
                    _expandCollapseButton.Opacity = 1F;

                    _fadedIn = true;
                    _fadedOut = false;
                }

                _nextFadeTime = CMain.Time + FadeDelay;
            }
            else
            {
                // Fade-out uses the same timing and runs even when the dialog is empty.
                if (!_fadedOut && CMain.Time <= _nextFadeTime) return;

                Opacity -= FadeRate;
                _expandCollapseButton.Opacity -= FadeRate;

                if (Opacity < 0F)
                {
                    Opacity = 0F;
                    _expandCollapseButton.Opacity = 0F;

                    _fadedOut = true;
                    _fadedIn = false;
                }

                _nextFadeTime = CMain.Time + FadeDelay;
            }
        }

        public void UpdateWindow()
        {
            _buffCount = _buffList.Count;

            if (_buffCount > 0 && Settings.ExpandedBuffWindow)
            {
                int oldWidth = Size.Width;
                if (_buffCount <= 10)
                {
                    // Background runs from image 20 for one buff to 29 for ten; beyond ten it
                    // stays at 30.
                    Index = MaxBuffsPerDialog + _buffCount - 1;
                }
                else
                {
                    Index = 30;
                }

                // At most ten 23-pixel icons wide, plus one 24-pixel row per full ten in height.
                // Four buffs give 92x24; twelve give 230x48.
                Size = new Size((_buffCount > 10 ? 10 : _buffCount) * 23, 24 + ((_buffCount / 10) * 24));
                // Keeps the right edge where it was: shrinking from 92 to 44 wide moves X 48
                // pixels right.
                var newLocX = Location.X - Size.Width + oldWidth;
                var newLocY = Location.Y;

                Location = new Point(newLocX, newLocY);

                _buffCountLabel.Visible = false;

                _expandCollapseButton.Location = new Point(Size.Width - 15, 0);
            }
            else if (_buffCount > 0 && !Settings.ExpandedBuffWindow)
            {
                int oldWidth = Size.Width;
                Index = MaxBuffsPerDialog;

                Size = new Size(44, 34);
                var newLocX = Location.X - Size.Width + oldWidth;
                var newLocY = Location.Y;

                Location = new Point(newLocX, newLocY);

                _buffCountLabel.Visible = true;

                _buffCountLabel.Text = string.Format("{0}", _buffCount);

                // Centred horizontally, 10 pixels above the vertical middle.
                _buffCountLabel.Location = new Point(Size.Width / 2 - _buffCountLabel.Size.Width / 2, Size.Height / 2 - 10);
                _buffCountLabel.BringToFront();

                _expandCollapseButton.Location = new Point(Size.Width - 15, 0);
            }


            // An empty list skips both branches, so the dialog keeps its last size and position
            // while hidden.
            Visible = _buffCount > 0;
        }

        /// <summary>
        /// Invokes the non-public CombinedBuffText of the scene's BuffDialog; falls back to "Active
        /// Buffs" when there is no BuffsDialog or the result is not a string.
        /// </summary>
        private string CombinedBuffText()
        {
            return GameScene.Scene.BuffsDialog == null
              ? "Active Buffs"
              : (typeof(BuffDialog)
                  .GetMethod("CombinedBuffText", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                  .Invoke(GameScene.Scene.BuffsDialog, null) as string ?? "Active Buffs");
        }

        /// <summary>
        /// Reflection call to the non-public instance BuffImage of the scene's BuffDialog; gives 0
        /// when the scene has none or the result is not an int.
        /// </summary>
        internal int BuffImage(BuffType type)
        {
            return GameScene.Scene.BuffsDialog == null
                ? 0
                : (typeof(BuffDialog)
                    .GetMethod("BuffImage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(GameScene.Scene.BuffsDialog, new object[] { type }) as int?).GetValueOrDefault();
        }
    }
}
