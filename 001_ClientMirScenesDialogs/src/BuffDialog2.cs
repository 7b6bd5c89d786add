/*
 * Shows a second group of buff icons: positions 20 to 39 of the class-filtered scene buff list,
 * drawn as a strip that grows leftward from a fixed right edge. Each frame, Process calls
 * SyncWithBuffs to add and drop icons against the scene list, then calls UpdateWindow if the count
 * changed. It then places and refreshes every icon, blinks those about to expire and fades the
 * frame with the mouse. CreateBuff and RemoveBuff pass work to the scene's BuffsDialog3 when this
 * dialog is full or lacks the buff. Icon numbers come from the scene's BuffsDialog through
 * reflection, and the layout follows the shared Settings.ExpandedBuffWindow flag.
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
    public sealed class BuffDialog2 : MirImageControl
    {
        private MirButton _expandCollapseButton;
        private MirLabel _buffCountLabel;

        /// <summary>
        /// _fadedIn and _fadedOut record whether the last fade reached full or zero opacity; while
        /// the current direction has not finished, each step waits for _nextFadeTime.
        /// </summary>
        private bool _fadedOut, _fadedIn;
        private int _buffCount;
        private long _nextFadeTime;

        private const long FadeDelay = 55;
        private const float FadeRate = 0.2F;
        /// <summary>
        /// Half-open slice of the visible buff list owned by this dialog: positions 20 through 39.
        /// </summary>
        private const int BuffStartIndex = 20;
        private const int BuffEndIndex = 40;
        /// <summary>
        /// Cap checked by CreateBuff; a twenty-first buff goes to BuffsDialog3 instead of being
        /// added here.
        /// </summary>
        private const int MaxBuffsPerDialog = 20;

        /// <summary>
        /// The newest icon sits at position 0 because CreateBuff inserts at the front, and position
        /// in this list decides where Process draws it.
        /// </summary>
        private List<MirImageControl> _buffList = new List<MirImageControl>();

        public BuffDialog2()
        {
            Index = 20;
            Library = Libraries.Prguse2;

            Movable = false;

            // Starts collapsed at 44x34, fully transparent and marked faded out, so nothing shows
            // until a buff arrives and the mouse hovers.
            Size = new Size(44, 34);
            Location = new Point(Settings.ScreenWidth - 170, 57);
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

            // With a single buff the button always switches to expanded rather than toggling, so a
            // one-icon dialog cannot be collapsed this way. The flag lives in Settings, so
            // BuffDialog3 reads the same value.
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

            // Count badge shown only in collapsed mode; UpdateWindow sets its text, position and
            // visibility.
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

            // Once twenty icons are held, the buff is handed to BuffsDialog3, if the scene has
            // one, and nothing is added here.
            if (_buffList.Count >= MaxBuffsPerDialog)
            {
                var buffDialog3 = GameScene.Scene.BuffsDialog3;
                buffDialog3?.CreateBuff(buff);
                return;
            }

            // BuffImage packs the library into the number: 20000 and up selects MagIcon, 10000 and
            // up Prguse2, anything lower BuffIcon. So 20005 becomes MagIcon image 5 and 10003
            // becomes Prguse2 image 3. The checks run in order, so 30005 ends as Prguse2 image 5.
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

            // Resizes the frame and refreshes the badge and visibility to match the new count.
            UpdateWindow();
        }

        public void RemoveBuff(Buff buff)
        {
            if (buff == null)
                return;

            // Only the first icon whose Buff equals the argument is disposed and removed, and the
            // window is resized at once.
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

            // A buff not found here is passed on as a removal request to BuffsDialog3.
            var buffDialog3 = GameScene.Scene.BuffsDialog3;
            buffDialog3?.RemoveBuff(buff);
        }

        // Ensure _buffList mirrors GameScene.Buffs for this dialog's range
        private void SyncWithBuffs()
        {
            var sceneBuffs = GameScene.Scene.Buffs;
            if (sceneBuffs == null) return;
            // Positions are counted in the filtered list, so buffs the class does not show never
            // push others into or out of this slice.
            var allVisible = ProfessionBuffFilter.GetVisibleBuffs(sceneBuffs);

            // Remove any UI entries that are no longer in the GameScene list
            for (int i = _buffList.Count - 1; i >= 0; i--)
            {
                // The loop runs from the end so RemoveAt does not shift entries still to be
                // visited.
                var entry = _buffList[i].Buff;
                bool stillPresent = entry != null && allVisible.Contains(entry);

                // Also drop entries that have fallen outside this dialog's slice
                if (stillPresent)
                {
                    // If earlier buffs expired and this one now sits at visible position 12, it is
                    // dropped here; at position 25 it is kept.
                    int idx = allVisible.IndexOf(entry);
                    if (idx >= BuffStartIndex && idx < BuffEndIndex)
                        continue;
                }

                // Removals here do not call UpdateWindow; Process sees the changed count right
                // after SyncWithBuffs returns and calls it.
                _buffList[i].Dispose();
                _buffList.RemoveAt(i);
            }

            // Add any buffs from GameScene.Buffs that fit this dialog's slice but aren't tracked
            int end = Math.Min(allVisible.Count, BuffEndIndex);
            // With 27 visible buffs, end is 27 and positions 20 to 26 are checked; with 15 visible
            // the loop does not run.
            for (int i = BuffStartIndex; i < end; i++)
            {
                var b = allVisible[i];
                bool tracked = false;
                for (int j = 0; j < _buffList.Count; j++)
                {
                    if (_buffList[j].Buff == b) { tracked = true; break; }
                }
                // CreateBuff still applies the class filter and the twenty-icon cap, so a missing
                // buff can end up in BuffsDialog3.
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
                    // Image number and library are recomputed every frame, so a changed BuffImage
                    // result is picked up without recreating the icon.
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

                    // Icons run right to left in rows of ten. At width 230, i=0 gives x=197, y=6
                    // and i=1 gives x=174. At i=10, x is 230-33-230+230=197 with y=30, so the
                    // second row starts again at the right edge.
                    label.Location = new Point(Size.Width - 10 - 23 - i * 23 + ((230) * (i / 10)), 6 + ((i / 10) * 24));
                    label.Hint = buff.ToString();
                    label.Index = loc;
                    label.Library = library;

                    // In collapsed mode only position 0, the newest icon, stays visible; the rest
                    // are hidden and set to 0.6 opacity.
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

                    // Timed, unpaused buffs with about five seconds or less left blink. Index is
                    // set to -1 whenever the rounded tenths of a second remaining end in 0 to 4.
                    // At 3200 ms, round(3.2)=3 and round(32)%10=2, so the image is replaced; at
                    // 3700 ms, 37%10=7, so it shows.
                    if (!buff.Paused && !buff.Infinite && Math.Round((buff.Expire - CMain.Time) / 1000.0D) <= 5 && Math.Round((buff.Expire - CMain.Time) / 100.0D) % 10 < 5)
                        label.Index = -1;
                }
            }


            if (IsMouseOver(CMain.MPoint))
            {
                // An empty dialog never fades in. Until fully faded in, each 0.2 step waits for
                // _nextFadeTime, so steps are at least 55 ms apart; afterwards the check passes
                // every frame and opacity stays clamped at 1.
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
                // Fading out mirrors fading in but also runs when the dialog holds no buffs.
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
                // The background image goes from 20 for one buff up to 29 for ten; more than ten
                // use 30.
                if (_buffCount <= 10)
                {
                    Index = 20 + _buffCount - 1;
                }
                else
                {
                    Index = 30;
                }

                // Width counts at most ten 23-pixel icons, and height adds 24 pixels per full ten.
                // Three buffs give 69x24; fifteen give 230x48.
                Size = new Size((_buffCount > 10 ? 10 : _buffCount) * 23, 24 + ((_buffCount / 10) * 24));
                // Shifting X by the width change keeps the right edge fixed: growing from 44 to 69
                // wide moves the dialog 25 pixels left.
                var newLocX = Location.X - Size.Width + oldWidth;
                var newLocY = Location.Y;

                Location = new Point(newLocX, newLocY);

                _buffCountLabel.Visible = false;

                _expandCollapseButton.Location = new Point(Size.Width - 15, 0);
            }
            else if (_buffCount > 0 && !Settings.ExpandedBuffWindow)
            {
                int oldWidth = Size.Width;
                Index = 20;

                Size = new Size(44, 34);
                var newLocX = Location.X - Size.Width + oldWidth;
                var newLocY = Location.Y;

                Location = new Point(newLocX, newLocY);

                _buffCountLabel.Visible = true;
                _buffCountLabel.Text = string.Format("{0}", _buffCount);

                // Centres the badge horizontally and places it 10 pixels above the vertical
                // middle.
                _buffCountLabel.Location = new Point(Size.Width / 2 - _buffCountLabel.Size.Width / 2, Size.Height / 2 - 10);
                _buffCountLabel.BringToFront();

                _expandCollapseButton.Location = new Point(Size.Width - 15, 0);
            }


            // When the list is empty neither branch above runs, so size and position keep their
            // last values while the dialog is hidden.
            Visible = _buffCount > 0;
        }

        /// <summary>
        /// Invokes the non-public instance BuffImage of the scene's BuffDialog through reflection.
        /// Returns 0 when the scene has no BuffsDialog or the call does not yield an int.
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
