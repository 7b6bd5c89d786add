/*
 * Drives the client's option window, key binds and group panel the way a player would, by feeding
 * mouse and key presses into a live GameScene and then checking Settings, the chat history and
 * whether controls are visible. Ui turns a control into a press at its centre, and Button finds a
 * row's button by its text and its position among labels with the same text. OptionTests gives
 * each test its own temporary settings file and a fresh scene, so a reload with Settings.Load
 * shows what was written to disk. OptionServerTests logs in against the ServerFixture to check
 * what the option window sends and how pushed group data is shown.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirScenes;
using Client.MirScenes.Dialogs;
using Client.MirSounds;
using Shared;
using Xunit;

namespace Client.Tests
{
    /// <summary>Presses and clicks as the window hands them to the active scene.</summary>
    public static class Ui
    {
        /// <summary>
        /// Every press is a single left-button click with no wheel movement; only the position
        /// varies.
        /// </summary>
        private static MouseEventArgs Mouse(Point p) => new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);

        public static void Press(MirScene scene, Point down, Point up)
        {
            // Down, move and up go in that order so a drag is seen: the move carries the offset
            // from the down point, so a press at x 150 released at x 84 moves by -66.
            scene.HandleMouseDown(Mouse(down));
            scene.HandleMouseMove(Mouse(up), new Point(up.X - down.X, up.Y - down.Y));
            scene.HandleMouseUp(Mouse(up));
        }

        public static void Click(MirScene scene, MirControl control)
        {
            Rectangle r = control.DisplayRectangle;
            // Integer halves of the display rectangle: a control 21 wide at x 10 is pressed at x
            // 20.
            Point centre = new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
            Press(scene, centre, centre);
        }

        /// <summary>The button of a row: the n-th label that reads text.</summary>
        public static MirLabel Button(OptionDialog dialog, string text, int n = 0) => dialog.Controls.OfType<MirLabel>().Where(l => l.Text == text).ElementAt(n);
    }

    public class OptionTests : IDisposable
    {
        /// <summary>
        /// A new name for each test object, so no test reads a file written by another.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
        private readonly GameScene _scene;

        /// <summary>
        /// xUnit builds a new OptionTests for each test, so this runs before every test and Dispose
        /// runs after it.
        /// </summary>
        public OptionTests()
        {
            // Later saves and reloads in the test use this new file; the values set next are the
            // ones each test starts from.
            Settings.Load(_file);
            Settings.SkillMode = false;
            Settings.GroupPanel = true;
            Settings.MusicVolume = 100;
            CMain.InputKeys = new KeyBindSettings();
            // The same scene is both the active one, which takes the mouse events, and
            // GameScene.Scene.
            MirScene.ActiveScene = GameScene.Scene = _scene = new GameScene();
        }

        public void Dispose() => File.Delete(_file);

        [Fact]
        public void OptionsKeyOpensTheWindowAndXClosesIt()
        {
            // O opens the option window through the scene's key handling rather than through a
            // direct Show.
            _scene.OnKeyDown(new KeyEventArgs(Keys.O));
            Assert.True(_scene.OptionDialog.Visible);
            Ui.Click(_scene, Ui.Button(_scene.OptionDialog, "X"));
            Assert.False(_scene.OptionDialog.Visible);
        }

        [Fact]
        public void SkillModeSwitchesTheModifierOfTheSkillBinds()
        {
            _scene.OptionDialog.Show();
            // The "~" button turns skill mode on. The binds whose function value is below 16 are
            // taken as the skill binds; the first eight must stay unmodified, while the rest
            // require tilde and not Ctrl.
            Ui.Click(_scene, Ui.Button(_scene.OptionDialog, "~"));
            Assert.True(Settings.SkillMode);
            KeyBind[] skills = CMain.InputKeys.Keylist.Where(k => (int)k.function < 16).ToArray();
            Assert.All(skills.Skip(8), k => Assert.Equal((1, 0), (k.RequireTilde, k.RequireCtrl)));
            Assert.All(skills.Take(8), k => Assert.Equal((0, 0), (k.RequireTilde, k.RequireCtrl)));

            // Ctrl reverses it: the same later binds then require Ctrl and not tilde.
            Ui.Click(_scene, Ui.Button(_scene.OptionDialog, "Ctrl"));
            Assert.False(Settings.SkillMode);
            Assert.All(skills.Skip(8), k => Assert.Equal((0, 1), (k.RequireTilde, k.RequireCtrl)));
        }

        [Fact]
        public void TogglesAreSavedAndHpViewPostsItsMode()
        {
            _scene.OptionDialog.Show();
            // Turning off the first "Off" row and picking mode 2 must both reach the file: the
            // reload below expects SkillBar and HPView to be false.
            Ui.Click(_scene, Ui.Button(_scene.OptionDialog, "Off"));
            Ui.Click(_scene, Ui.Button(_scene.OptionDialog, "2"));
            Assert.Equal("[HP/MP Mode 2]", _scene.ChatDialog.History.Last().Text);

            // Both are set to true first, so only a value read back from the file can make them
            // false again.
            Settings.SkillBar = Settings.HPView = true;
            Settings.Load(_file);
            Assert.False(Settings.SkillBar);
            Assert.False(Settings.HPView);
        }

        [Fact]
        public void MusicSliderSetsTheVolumeAndSnapsAtItsEnds()
        {
            _scene.OptionDialog.Show();
            // The music track is the second control of exactly the base type that is 168 wide; its
            // left edge is the slider's zero.
            MirControl track = _scene.OptionDialog.Controls.Where(c => c.GetType() == typeof(MirControl) && c.Size.Width == 168).ElementAt(1);
            Point left = track.DisplayLocation;
            // Pressed at 150 and released at 84 of 168: the release point counts, and 84 / 168 is
            // half, so the volume is 50, which the device scale shows as -1500.
            Ui.Press(_scene, new Point(left.X + 150, left.Y + 6), new Point(left.X + 84, left.Y + 6));
            Assert.Equal(50, Settings.MusicVolume);
            Assert.Equal(-1500, SoundManager.Music.Volume);

            // Dragged off the right end: 100, which is 0 on the device's scale.
            Ui.Press(_scene, new Point(left.X + 10, left.Y + 6), new Point(left.X + 400, left.Y + 6));
            Assert.Equal(0, SoundManager.Music.Volume);
            // A press at 3 pixels with no drag snaps to the low end: 0, which the device shows as
            // -3000.
            Ui.Press(_scene, new Point(left.X + 3, left.Y + 6), new Point(left.X + 3, left.Y + 6));
            Assert.Equal(-3000, SoundManager.Music.Volume);
            Assert.Equal(0, Settings.MusicVolume);
            // This resets the value in memory, so the reload has to bring back the saved 0.
            Settings.MusicVolume = 100;
            Settings.Load(_file);
            Assert.Equal(0, Settings.MusicVolume);
        }

        [Fact]
        public void GroupPanelSettingHidesAndShowsAShownPanel()
        {
            // A group status with one member shows the panel while the group panel setting is on.
            _scene.ProcessPacket(new ServerPackets.GroupStatus { Members = { new ServerPackets.GroupStatus.Member { Name = "Ann", MapTitle = "Town" } } });
            Assert.True(_scene.GroupStatusPanel.Visible);
            _scene.OptionDialog.Show();
            // The sixth Off/On pair is the group panel row. Turning it off hides a panel that was
            // showing, and turning it on shows the panel again because the group still has a
            // member.
            Ui.Click(_scene, Ui.Button(_scene.OptionDialog, "Off", 5));
            Assert.False(_scene.GroupStatusPanel.Visible);
            Ui.Click(_scene, Ui.Button(_scene.OptionDialog, "On", 5));
            Assert.True(_scene.GroupStatusPanel.Visible);
            // An empty group status hides the panel even with the setting on.
            _scene.ProcessPacket(new ServerPackets.GroupStatus());
            Assert.False(_scene.GroupStatusPanel.Visible);
        }

        [Fact]
        public void MapTitlesReadAsWords()
        {
            // Underscores and changes of case become single spaces, and a digit run is split from
            // the word before it. A leading star and doubled or trailing underscores leave no
            // extra space, and null gives an empty string.
            Assert.Equal("Dark Cave 3", GroupStatusPanel.FriendlyMapTitle("Dark_Cave3"));
            Assert.Equal("Bichon Province", GroupStatusPanel.FriendlyMapTitle("BichonProvince"));
            Assert.Equal("Old Mine", GroupStatusPanel.FriendlyMapTitle("*Old__Mine_"));
            Assert.Equal(string.Empty, GroupStatusPanel.FriendlyMapTitle(null));
        }
    }

    /// <summary>The options and the group panel against the stand-in.</summary>
    public class OptionServerTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        /// <summary>
        /// xUnit shares one ServerFixture across the tests of this class, but each test still loads
        /// a settings file of its own.
        /// </summary>
        public OptionServerTests(ServerFixture server)
        {
            _server = server;
            Settings.Load(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini"));
        }

        [Fact]
        public void PickedLanguageIsSavedAndSentAndTheSameOneDoesNothing()
        {
            // Starting from English makes French a real change, so the first pick must save the
            // setting, post to chat and send SetLanguage.
            Settings.Language = ClientLanguage.English;
            GameScene scene = Loop.LogIn(_server.Port, "linguist");
            MirDropDownBox box = scene.OptionDialog.LanguageDropDown;
            scene.OptionDialog.Show();

            Ui.Click(scene, box);
            Ui.Click(scene, box.Controls.OfType<MirLabel>().Single(l => l.Text == "French"));
            Assert.Equal(ClientLanguage.French, Settings.Language);
            Assert.Contains("Language changed", scene.ChatDialog.History.Last().Text);
            Assert.NotNull(_server.ReadLineContaining("SetLanguage Language=French"));

            // The second pick of French must do nothing, and the count of chat lines is the
            // measure.
            int messages = scene.ChatDialog.History.Count;
            Ui.Click(scene, box);
            Ui.Click(scene, box.Controls.OfType<MirLabel>().Single(l => l.Text == "French"));
            Assert.Equal(messages, scene.ChatDialog.History.Count);
            // Settings.FileName is the temporary file loaded in the constructor.
            File.Delete(Settings.FileName);
        }

        [Fact]
        public void GroupPushedFromTheConsoleShowsEachMember()
        {
            Settings.GroupPanel = true;
            GameScene scene = Loop.LogIn(_server.Port, "leader");
            // Each entry of the console command reads name:map:HP%:MP%; the second name is long
            // enough to widen the panel.
            _server.Command("group Ann:Dark_Cave3:80:40 Bartholomew_the_Long_Named_Hero:Town:100:5");
            Loop.Until(() => scene.GroupStatusPanel.Visible);

            // Members keep the order they have in the command.
            Assert.Equal(new[] { "Ann", "Bartholomew_the_Long_Named_Hero" }, scene.GroupStatusPanel.Members.Select(m => m.Name));
            string[] lines = scene.GroupStatusPanel.Controls.OfType<MirLabel>().Select(l => l.Text).ToArray();
            // Labels are read in control order: the second label is the first member's map shown
            // as words, and the third is that member's HP and MP line.
            Assert.Equal("Dark Cave 3", lines[1]);
            Assert.Equal("HP: 80%  MP: 40%", lines[2]);
            int widest = scene.GroupStatusPanel.Controls.Max(l => l.Location.X + l.Size.Width);
            // The width rule is 8 pixels past the rightmost control, but never under 210: a
            // control ending at 250 would make the panel 258 wide.
            Assert.Equal(Math.Max(210, widest + 8), scene.GroupStatusPanel.Size.Width);

            _server.Command("endgroup");
            // endgroup empties the group, which hides the panel.
            Loop.Until(() => !scene.GroupStatusPanel.Visible);
        }
    }
}
