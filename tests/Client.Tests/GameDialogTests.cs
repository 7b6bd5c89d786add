/*
 * Checks game-scene dialogs after logging in to the server fixture: buff panels, the compass, the
 * hero window, the character window and label drawing. Server commands push state, and Loop.Until
 * waits until the client shows it. Each test instance loads settings from its own temp ini, turns
 * on the expanded buff window, shows profession buffs and installs fresh key bindings. Dispose
 * deletes the ini afterwards. Frame renders the scene by pointing DXManager.Graphics at a GDI+
 * bitmap, so pixels can be counted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirScenes;
using Client.MirScenes.Dialogs;
using Shared;
using Xunit;

namespace Client.Tests
{
    /// <summary>Buff panels, compass, hero window and character window against the stand-in.</summary>
    public class GameDialogTests : WindowTestBase, IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");

        public GameDialogTests(ServerFixture server) : base(server)
        {
            // Loads the file first so the assignments below override whatever it holds.
            Settings.Load(_file);
            Settings.ExpandedBuffWindow = true;
            Settings.HideProfessionBuffs = false;
            // Fresh bindings make the H and C presses below use KeyBindSettings' defaults.
            CMain.InputKeys = new KeyBindSettings();
        }

        public void Dispose() => File.Delete(_file);

        /// <summary>
        /// Only image controls that carry a Buff count as buff icons.
        /// </summary>
        private static List<MirImageControl> Icons(MirControl panel) => panel.Controls.OfType<MirImageControl>().Where(c => c.Buff != null).ToList();

        /// <summary>Draws the scene as a frame of the window does, and returns the frame.</summary>
        private Bitmap Frame()
        {
            // The bitmap is sized from the screen settings, so DisplayRectangle coordinates map
            // straight onto its pixels.
            Bitmap frame = new Bitmap(Settings.ScreenWidth, Settings.ScreenHeight);
            using (Graphics g = Graphics.FromImage(frame))
            {
                // DXManager.Graphics is set only while drawing and cleared afterwards.
                DXManager.Graphics = g;
                _scene.Draw();
                DXManager.Graphics = null;
            }
            return frame;
        }

        [Fact]
        public void PushedBuffsFillThePanelsInTurnWithTheirTextsAndCollapseAndLeave()
        {
            _scene = Loop.LogIn(_server.Port, "buffer");
            // Pushes 41 buffs of 60 seconds each. A panel holds 20, so they fill panels as 20, 20
            // and 1.
            _server.Command("buffs buffer 41 60");
            Loop.Until(() => Icons(_scene.BuffsDialog3).Count == 1);
            Assert.Equal(20, Icons(_scene.BuffsDialog).Count);
            Assert.Equal(20, Icons(_scene.BuffsDialog2).Count);
            MirImageControl last = Icons(_scene.BuffsDialog3)[0];
            // The third panel's single icon carries the 41st buff, Buffs[40].
            Assert.Same(_scene.Buffs[40], last.Buff);
            Assert.Equal(last.Buff.Type + "\n60 seconds left", last.Hint);

            // Collapsed, each panel shows its count; the third one's hover is the combined text.
            Click(_scene.BuffsDialog.Controls.OfType<MirButton>().Single());
            Loop.Until(() => last.Hint.StartsWith("Active Buffs\n"));
            // The combined hint is a title line plus one line per buff: 1 + 41 = 42 lines.
            Assert.Equal(42, last.Hint.Split('\n').Length);
            Assert.Equal(new[] { "20", "20", "1" }, new MirControl[] { _scene.BuffsDialog, _scene.BuffsDialog2, _scene.BuffsDialog3 }
                .Select(p => p.Controls.OfType<MirLabel>().Single(l => l.Visible).Text));
            // Collapsed, the first panel hides its second icon and shows its count label.
            Assert.False(Icons(_scene.BuffsDialog)[1].Visible);
            Assert.Equal(new Size(44, 34), _scene.BuffsDialog2.Size);

            _server.Command("unbuff buffer " + last.Buff.Type);
            // Removing the only buff in the third panel hides that panel, leaving 40 buffs.
            Loop.Until(() => !_scene.BuffsDialog3.Visible);
            Assert.Equal(40, _scene.Buffs.Count);

            // Each buff type has its own value: the horned archer's buff does not replace poison shot.
            _server.Command("buff buffer PoisonShot 60");
            _server.Command("buff buffer HornedArcherBuff 60");
            Loop.Until(() => _scene.Buffs.Count == 42);
        }

        [Fact]
        public void TimedBuffBlinksNearItsEndAndLeavesWhenItEnds()
        {
            _scene = Loop.LogIn(_server.Port, "blinker");
            _server.Command("buff blinker Haste 1");
            Loop.Until(() => Icons(_scene.BuffsDialog).Count == 1);
            MirImageControl icon = Icons(_scene.BuffsDialog)[0];
            // Expire is compared on the same clock as CMain.Time, which is set directly below to
            // step the blink.
            long end = icon.Buff.Expire;

            // 3.2 s left: hidden; 2.7 s left: shown.
            CMain.Time = end - 3200;
            _scene.BuffsDialog.Process();
            Assert.Equal(-1, icon.Index);
            CMain.Time = end - 2700;
            _scene.BuffsDialog.Process();
            Assert.True(icon.Index >= 0);

            // Left to the real clock, the one-second buff expires and the panel hides.
            Loop.Until(() => _scene.Buffs.Count == 0);
            Assert.False(_scene.BuffsDialog.Visible);
        }

        [Fact]
        public void PausedBuffStaysPastItsEndUntilItGoesOn()
        {
            _scene = Loop.LogIn(_server.Port, "pauser");
            _server.Command("buff pauser Haste 1");
            _server.Command("pausebuff pauser Haste");
            Loop.Until(() => _scene.Buffs.Count == 1 && _scene.Buffs[0].Paused && Icons(_scene.BuffsDialog).Count == 1);
            // Waits 1.5 seconds, past the buff's one-second duration.
            DateTime later = DateTime.Now.AddSeconds(1.5);
            Loop.Until(() => DateTime.Now > later);
            // A paused buff's hint says Paused instead of the time left, and its icon stays drawn.
            Assert.Equal("Haste\nPaused", Icons(_scene.BuffsDialog)[0].Hint);
            Assert.True(Icons(_scene.BuffsDialog)[0].Index >= 0);

            // Sending pausebuff a second time lets the buff run again, and it then expires.
            _server.Command("pausebuff pauser Haste");
            Loop.Until(() => _scene.Buffs.Count == 0);
        }

        [Fact]
        public void HidingProfessionBuffsInTheOptionsRemovesTheirIcons()
        {
            _scene = Loop.LogIn(_server.Port, "smith");
            _server.Command("buff smith NimbleFingers 0");
            _server.Command("buff smith Haste 0");
            Loop.Until(() => Icons(_scene.BuffsDialog).Count == 2);

            _scene.OptionDialog.Show();
            // Clicking this On button removes NimbleFingers' icon, yet both buffs stay in Buffs.
            Ui.Click(_scene, Ui.Button(_scene.OptionDialog, "On", 4));
            Loop.Until(() => Icons(_scene.BuffsDialog).Count == 1);
            Assert.Equal(BuffType.Haste, Icons(_scene.BuffsDialog)[0].Buff.Type);
            Assert.Equal(2, _scene.Buffs.Count);
        }

        [Fact]
        public void PushedCompassTargetShowsHeadingAndDotsFollowsTheUserAndStopsNearIt()
        {
            _scene = Loop.LogIn(_server.Port, "walker");
            // From (10,10) to (22,2) the larger offset is 12 on x, giving "Compass NE 12".
            _server.Command("compass walker 22 2");
            Loop.Until(() => _scene.CompassDialog.Visible && GameScene.User.CurrentLocation == new Point(10, 10));
            using (Bitmap frame = Frame())
            {
                Assert.Equal("Compass NE 12", _scene.CompassDialog.Text);
                Rectangle r = _scene.CompassDialog.DisplayRectangle;
                // Scans a 20-pixel-wide strip starting 5 pixels right of the dialog, from 10 above
                // it to 10 below it, for gold pixels, which are the dots.
                int dots = Enumerable.Range(r.Right + 5, 20).SelectMany(x => Enumerable.Range(r.Y - 10, r.Height + 20).Select(y => frame.GetPixel(x, y)))
                    .Count(c => c.ToArgb() == Color.Gold.ToArgb());
                Assert.True(dots >= 5, dots + " gold pixels");
            }

            _server.Command("move walker 17 8");
            Loop.Until(() => GameScene.User.CurrentLocation == new Point(17, 8));
            // A frame is drawn before the text is read, as the first check also read it after
            // drawing.
            Frame().Dispose();
            // From (17,8) the offsets are 5 and 6, so the distance shown is 6.
            Assert.Equal("Compass NE 6", _scene.CompassDialog.Text);

            _server.Command("move walker 20 3");
            Loop.Until(() => GameScene.User.CurrentLocation == new Point(20, 3));
            Frame().Dispose();
            // At (20,3) the larger offset is 2, and the dialog hides.
            Assert.False(_scene.CompassDialog.Visible);
        }

        [Fact]
        public void HeroWindowShowsAndChangesTheModeSummonsAndOpensTheHerosWindows()
        {
            _scene = Loop.LogIn(_server.Port, "heroic");
            // Waits for the hero's equipment so the hero windows have an item to show.
            Loop.Until(() => _scene.Hero.Equipment.Count == 1);
            _scene.OnKeyDown(new KeyEventArgs(Keys.H));
            HeroManageDialog hero = _scene.HeroManageDialog;
            Assert.NotNull(Label(hero, "Mode: Warrior"));

            Click(Label(hero, "Next mode"));
            Assert.NotNull(Label(hero, "Mode: Wizard"));
            Assert.NotNull(_server.ReadLineContaining("ChangeHeroMode Mode=Wizard"));
            Click(Label(hero, "Summon"));
            Assert.NotNull(_server.ReadLineContaining("Chat Message=@SUMMONHERO"));
            Loop.Until(() => _scene.ChatDialog.History.Any(m => m.Text == "Your hero (Wizard) is summoned."));

            Click(Label(hero, "Inventory"));
            Assert.True(_scene.InventoryHeroDialog.Visible);
            Assert.Equal("Gold_Ring", _scene.InventoryHeroDialog.Grid[0].Item.FriendlyName);
            Click(Label(hero, "Character"));
            Assert.True(_scene.CharacterHeroDialog.Visible);
            Assert.Equal("80", _scene.CharacterHeroDialog.StatusValues[0].Text);
            Assert.Equal("Wooden_Sword", _scene.CharacterHeroDialog.EquipmentCells[0].Item.FriendlyName);
            // The hint lists the base range and then each item's share of DC.
            Assert.Equal("DC\nBase +1 to +3\nWooden_Sword +1 to +4", _scene.CharacterHeroDialog.StatusRows[4].Hint);
        }

        [Fact]
        public void CharacterRowsShowTheStatsAndTheirSourcesAndFollowEquipAndBuffs()
        {
            _scene = Loop.LogIn(_server.Port, "fighter");
            Loop.Until(() => GameScene.User.Equipment.Count == 2);
            _scene.OnKeyDown(new KeyEventArgs(Keys.C));
            CharacterDialog window = _scene.CharacterDialog;
            Assert.True(window.Visible);
            Assert.Equal("120", window.StatusValues[0].Text);
            // Health of 120 is the base 100 plus the armour's 20, each listed in the hint.
            Assert.Equal("Health\nBase +100\nLeather_Armour +20", window.StatusRows[0].Hint);
            Assert.Equal("3-10", window.StatusValues[4].Text);

            // Hovering a row shows its hint.
            Rectangle row = window.StatusRows[4].DisplayRectangle;
            // Moving the mouse inside row 4 makes it MouseControl, and its hint is the one read.
            _scene.HandleMouseMove(new MouseEventArgs(MouseButtons.None, 0, row.X + 20, row.Y + 9, 0), Point.Empty);
            Assert.Equal("DC\nBase +1 to +2\nSword +2 to +8", MirControl.MouseControl.Hint);

            _server.Command("equip fighter Gold_Ring");
            // MC of 1-3 comes from the ring alone.
            Loop.Until(() => window.StatusValues[5].Text == "1-3");
            Assert.Equal("MC\nGold_Ring +1 to +3", window.StatusRows[5].Hint);
            _server.Command("unequip fighter Sword");
            Loop.Until(() => window.StatusValues[4].Text == "1-2");
            // Removing Sword leaves DC at its base of 1-2 and drops the sword from the hint.
            Assert.Equal("DC\nBase +1 to +2", window.StatusRows[4].Hint);

            _server.Command("buff fighter Haste 0 MinDC=1 MaxDC=1");
            // Haste's MinDC and MaxDC of 1 add to the base 1-2, giving 2-3.
            Loop.Until(() => window.StatusValues[4].Text == "2-3");
            Assert.Equal("DC\nBase +1 to +2\nHaste +1 to +1", window.StatusRows[4].Hint);
        }

        [Fact]
        public void LabelDrawsTheUnderscoresOfItsText()
        {
            // The label is drawn on its own, with no scene, in white without an outline.
            MirLabel label = new MirLabel { AutoSize = true, Text = "_", ForeColour = Color.White, OutLine = false };
            using Bitmap frame = new Bitmap(40, 40);
            using (Graphics g = Graphics.FromImage(frame))
            {
                DXManager.Graphics = g;
                label.Draw();
                DXManager.Graphics = null;
            }
            // Any pixel with red above 128 shows that the underscore was drawn onto the clear
            // bitmap.
            Assert.Contains(Enumerable.Range(0, 40).SelectMany(x => Enumerable.Range(0, 40).Select(y => frame.GetPixel(x, y))), c => c.R > 128);
        }
    }
}
