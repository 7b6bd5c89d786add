using System.Drawing;
using Client.MirControls;
using S = ServerPackets;

namespace Client.MirScenes.Dialogs
{
    /// <summary>Shows the inspected player: name, class, level and equipment, as the server sends them.</summary>
    public sealed class InspectDialog : GameWindow
    {
        /// <summary>The player last asked for; a reply for another is not shown.</summary>
        public static uint InspectID;

        private readonly MirLabel _text;

        public InspectDialog() : base("Inspect", new Point(Settings.ScreenWidth - 280, 80), new Size(260, 220))
        {
            _text = new MirLabel { Parent = this, Location = new Point(8, 26), Size = new Size(Size.Width - 16, Size.Height - 34), NotControl = true };
        }

        public void ShowInspect(S.PlayerInspect p)
        {
            if (p.ObjectID != InspectID) return;
            _text.Text = p.Name + "\r\n" + p.Class + "  Lv " + p.Level + "\r\n\r\n" + (p.Equipment.Count == 0 ? "No equipment." : string.Join("\r\n", p.Equipment));
            Show();
        }
    }
}
