/*
 * Builds a movable 360 by 130 panel holding the message and Yes and No buttons. The panel stays
 * hidden and has no parent until Show attaches it to the active scene. Clicking either button
 * disposes the panel. The buttons are public fields, so other Click handlers can be added to act
 * on the answer.
 */
using System.Drawing;
using System.Windows.Forms;
using Client.MirScenes;

namespace Client.MirControls
{
    public enum MirMessageBoxButtons
    {
        YesNo,
    }

    /// <summary>A question in the middle of the screen; either answer closes it.</summary>
    public sealed class MirMessageBox : MirControl
    {
        public readonly MirButton YesButton, NoButton;

        public MirMessageBox(string message, MirMessageBoxButtons buttons, bool allowKeys)
        {
            Size = new Size(360, 130);
            // Centred on the screen: on an 800-pixel-wide screen, X is (800 - 360) / 2 = 220.
            Location = new Point((Settings.ScreenWidth - Size.Width) / 2, (Settings.ScreenHeight - Size.Height) / 2);
            BackColour = Color.FromArgb(240, 20, 20, 24);
            DrawControlTexture = true;
            Border = true;
            BorderColour = Color.FromArgb(255, 120, 100, 60);
            Movable = true;
            Sort = true;
            Visible = false;

            new MirLabel { Parent = this, Location = new Point(12, 12), Size = new Size(336, 70), Text = message, NotControl = true };
            YesButton = new MirButton { Parent = this, Location = new Point(90, 92), Size = new Size(80, 24), Text = "Yes", CenterText = true, DrawControlTexture = true, BackColour = Color.FromArgb(255, 55, 50, 40), Border = true };
            NoButton = new MirButton { Parent = this, Location = new Point(190, 92), Size = new Size(80, 24), Text = "No", CenterText = true, DrawControlTexture = true, BackColour = Color.FromArgb(255, 55, 50, 40), Border = true };
            YesButton.Click += (o, e) => Dispose();
            NoButton.Click += (o, e) => Dispose();
        }

        public override void Show()
        {
            // The parent is set only here, so a box that is never shown stays outside every scene.
            Parent = MirScene.ActiveScene;
            BringToFront();
            base.Show();
        }
    }
}
