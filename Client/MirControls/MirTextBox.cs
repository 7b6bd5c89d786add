using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Client.MirScenes;

namespace Client.MirControls
{
    /// <summary>
    /// A real WinForms TextBox placed on the game window at the control's display location, and
    /// shown while the control is shown in the active scene.
    /// </summary>
    public class MirTextBox : MirControl
    {
        private static readonly List<MirTextBox> All = new List<MirTextBox>();

        public readonly TextBox TextBox;
        public bool CanLoseFocus;

        public MirTextBox()
        {
            TextBox = new TextBox { Visible = false, BorderStyle = BorderStyle.None, BackColor = Color.Black, ForeColor = Color.White };
            Program.Form?.Controls.Add(TextBox);
            All.Add(this);
        }

        public string Text { get { return TextBox.Text; } set { TextBox.Text = value; } }
        public int MaxLength { get { return TextBox.MaxLength; } set { TextBox.MaxLength = value; } }

        public void MultiLine()
        {
            TextBox.Multiline = true;
            TextBox.AcceptsReturn = true;
        }

        /// <summary>Follows the control's place, colours, Enabled and visibility; called once a frame.</summary>
        public static void SyncAll()
        {
            foreach (MirTextBox box in All)
            {
                MirControl root = box;
                while (root.Parent != null) root = root.Parent;
                bool shown = box.Visible && root == MirScene.ActiveScene && !Covered(box);
                if (shown)
                {
                    box.TextBox.Bounds = box.DisplayRectangle;
                    if (box.BackColour.A > 0) box.TextBox.BackColor = box.BackColour;
                    box.TextBox.ForeColor = box.ForeColour;
                    box.TextBox.Enabled = box.Enabled;
                }
                if (box.TextBox.Visible != shown) box.TextBox.Visible = shown;
            }
        }

        /// <summary>Whether a filled control drawn after it (a panel opened over it) hides the box.</summary>
        private static bool Covered(MirControl control)
        {
            Rectangle r = control.DisplayRectangle;
            for (MirControl c = control; c.Parent != null; c = c.Parent)
            {
                List<MirControl> siblings = c.Parent.Controls;
                for (int i = siblings.IndexOf(c) + 1; i < siblings.Count; i++)
                    if (siblings[i].Visible && siblings[i].DrawControlTexture && siblings[i].DisplayRectangle.IntersectsWith(r))
                        return true;
            }
            return false;
        }

        public override void Dispose()
        {
            base.Dispose();
            All.Remove(this);
            TextBox.Parent?.Controls.Remove(TextBox);
            TextBox.Dispose();
        }
    }
}
