/*
 * Checks how the client's control tree handles mouse input, hit testing, visibility, disposal and
 * dragging, and how saved settings load back. Each control test builds a fresh scene holding a
 * movable, sortable dialog with a label inside it. It then feeds mouse events to the scene's
 * HandleMouseDown, HandleMouseMove and HandleMouseUp, or asks ControlAt for a hit. The settings
 * test saves to a temp ini, changes the values in memory, and reloads with Name=value arguments.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirScenes;
using Xunit;

namespace Client.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// Builds a one-click MouseEventArgs at screen coordinates, with a wheel delta of zero and
        /// the left button by default.
        /// </summary>
        private static MouseEventArgs Mouse(int x, int y, MouseButtons button = MouseButtons.Left) => new MouseEventArgs(button, 1, x, y, 0);

        private static (MirScene scene, MirControl dialog, MirLabel button) Dialog()
        {
            var scene = new MirScene();
            // Child locations are relative to the parent, so the dialog covers 100..300 by
            // 100..200 on screen and the label covers 110..160 by 110..130.
            var dialog = new MirControl { Parent = scene, Location = new Point(100, 100), Size = new Size(200, 100), Movable = true, Sort = true };
            var button = new MirLabel { Parent = dialog, Location = new Point(10, 10), Size = new Size(50, 20), Text = "OK" };
            return (scene, dialog, button);
        }

        [Fact]
        public void ClickReachesTheControlUnderTheMouseWithItsMouseArgs()
        {
            var (scene, dialog, button) = Dialog();
            EventArgs got = null;
            button.Click += (o, e) => got = e;
            // The press at (115,115) and the release at (116,116) both fall inside the label, and
            // that pair is what raises Click.
            scene.HandleMouseDown(Mouse(115, 115));
            scene.HandleMouseUp(Mouse(116, 116));
            Assert.IsType<MouseEventArgs>(got);

            // Released elsewhere: no click.
            got = null;
            scene.HandleMouseDown(Mouse(115, 115));
            scene.HandleMouseUp(Mouse(400, 400));
            Assert.Null(got);
        }

        [Fact]
        public void HitTestingSkipsHiddenAndNotControlAndPrefersTheFront()
        {
            var (scene, dialog, button) = Dialog();
            Assert.Same(button, scene.ControlAt(new Point(115, 115)));
            button.NotControl = true;
            // With NotControl set, hit testing passes through the label to the dialog beneath it.
            Assert.Same(dialog, scene.ControlAt(new Point(115, 115)));

            // This control is added after the dialog, so it is in front. The point (160,160) lies
            // inside both controls.
            var other = new MirControl { Parent = scene, Location = new Point(150, 150), Size = new Size(100, 100) };
            Assert.Same(other, scene.ControlAt(new Point(160, 160)));
            other.Visible = false;
            Assert.Same(dialog, scene.ControlAt(new Point(160, 160)));
        }

        [Fact]
        public void ChildIsHiddenWithItsParentAndDisposeDetaches()
        {
            var (scene, dialog, button) = Dialog();
            dialog.Hide();
            Assert.False(button.Visible);
            dialog.Show();
            Assert.True(button.Visible);

            dialog.Dispose();
            Assert.True(button.IsDisposed);
            Assert.DoesNotContain(dialog, scene.Controls);
        }

        [Fact]
        public void MovableDialogIsDraggedAndSortBringsItToTheFront()
        {
            var (scene, dialog, button) = Dialog();
            var other = new MirControl { Parent = scene, Size = new Size(10, 10) };
            int moving = 0;
            dialog.OnMoving += (o, e) => moving++;

            // The point (250,150) is inside the dialog but right of the label, so the dialog
            // itself takes the press. Because of Sort, the press moves the dialog to the end of
            // scene.Controls.
            scene.HandleMouseDown(Mouse(250, 150));
            Assert.Same(dialog, scene.Controls[scene.Controls.Count - 1]);
            scene.HandleMouseMove(Mouse(260, 170), new Point(10, 20));
            scene.HandleMouseUp(Mouse(260, 170));
            // The move's delta of (10,20) shifts the dialog from (100,100) to (110,120). That one
            // move raises OnMoving once.
            Assert.Equal(new Point(110, 120), dialog.Location);
            Assert.Equal(1, moving);

            // A press on a child button does not drag the dialog.
            scene.HandleMouseDown(Mouse(125, 135));
            // After the drag the label covers 120..170 by 130..150, so the press at (125,135)
            // lands on it and the move leaves the dialog where it was.
            scene.HandleMouseMove(Mouse(135, 145), new Point(10, 10));
            Assert.Equal(new Point(110, 120), dialog.Location);
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void SavedValuesLoadBackAndArgumentsOverrideThem()
        {
            // A fresh file name under the temp folder keeps this test apart from any real settings
            // file. The file is deleted at the end.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            Settings.Load(file);
            Settings.Port = 7123;
            Settings.AccountID = "saved";
            Settings.Save();

            Settings.Port = 1;
            Settings.AccountID = "changed";
            // Arguments override values read from the file. "AccountID=second" replaces "saved",
            // but "Port=not a number" does not parse, so Port keeps the file's 7123 rather than
            // the in-memory 1.
            Settings.Load(file, "AccountID=second", "Port=not a number");
            Assert.Equal(7123, Settings.Port);
            Assert.Equal("second", Settings.AccountID);
            File.Delete(file);
        }
    }
}
