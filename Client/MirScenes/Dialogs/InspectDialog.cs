using System.Drawing;
using Client.MirControls;
using S = ServerPackets;

namespace Client.MirScenes.Dialogs
{
    /// <summary>Shows the inspected player: name, class, level and equipment, as the server sends them.</summary>
    public sealed class InspectDialog : MirControl
    {
        /// <summary>The player last asked for; a reply for another is not shown.</summary>
        public static uint InspectID;

        private readonly MirLabel _text;

        public InspectDialog()
        {
            Size = new Size(260, 220);
            Location = new Point(Settings.ScreenWidth - Size.Width - 20, 80);
            BackColour = Color.FromArgb(230, 16, 16, 20);
            DrawControlTexture = true;
            Border = true;
            BorderColour = Color.FromArgb(255, 120, 100, 60);
            Movable = true;
            Sort = true;
            Visible = false;
            _text = new MirLabel { Parent = this, Location = new Point(8, 8), Size = new Size(Size.Width - 16, Size.Height - 16), NotControl = true };
            MirLabel close = new MirLabel { Parent = this, Location = new Point(Size.Width - 18, 4), AutoSize = true, Text = "X" };
            close.Click += (o, e) => Hide();
        }

        public void ShowInspect(S.PlayerInspect p)
        {
            if (p.ObjectID != InspectID) return;
            _text.Text = p.Name + "\r\n" + p.Class + "  Lv " + p.Level + "\r\n\r\n" + (p.Equipment.Count == 0 ? "No equipment." : string.Join("\r\n", p.Equipment));
            Show();
            BringToFront();
        }
    }
}
