using System.Drawing;
using Client.MirControls;

namespace Client.MirScenes.Dialogs
{
    /// <summary>A movable game window: a dark panel with a gold title, an X that hides it, and shown in front.</summary>
    public abstract class GameWindow : MirControl
    {
        protected GameWindow(string title, Point location, Size size)
        {
            Location = location;
            Size = size;
            Movable = true;
            Sort = true;
            DrawControlTexture = true;
            BackColour = Color.FromArgb(220, 16, 16, 20);
            Border = true;
            BorderColour = Color.FromArgb(255, 120, 100, 60);
            Visible = false;
            new MirLabel { Parent = this, Location = new Point(8, 4), Size = new Size(200, 18), ForeColour = Color.Gold, Text = title, NotControl = true };
            new MirLabel { Parent = this, Location = new Point(size.Width - 24, 4), Size = new Size(18, 18), Text = "X" }.Click += (o, e) => Hide();
        }

        public override void Show()
        {
            base.Show();
            BringToFront();
        }
    }
}
