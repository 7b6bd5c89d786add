using System.Drawing;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;

namespace Client.MirScenes
{
    /// <summary>
    /// The root control of a screen. The active scene gets the window's input and the server's
    /// packets, and finds the control under the mouse for each mouse event.
    /// </summary>
    public class MirScene : MirControl
    {
        public static MirScene ActiveScene;

        public MirScene()
        {
            Size = new Size(Settings.ScreenWidth, Settings.ScreenHeight);
            BackColour = Color.Black;
            DrawControlTexture = true;
        }

        public virtual void Process() { }
        public virtual void ProcessPacket(Packet p) { }
        public virtual void OnKeyDown(KeyEventArgs e) { }

        public void HandleMouseDown(MouseEventArgs e)
        {
            ControlAt(e.Location)?.OnMouseDown(e);
        }

        public void HandleMouseMove(MouseEventArgs e, Point delta)
        {
            MirControl over = ControlAt(e.Location);
            if (over != MouseControl)
            {
                MouseControl?.OnMouseLeave();
                MouseControl = over;
                over?.OnMouseEnter();
            }
            // A pressed control keeps the moves until the button is released.
            (ActiveControl ?? over)?.OnMouseMove(e, delta);
        }

        public void HandleMouseUp(MouseEventArgs e)
        {
            MirControl pressed = ActiveControl;
            ActiveControl = null;
            pressed?.OnMouseUp(e, ControlAt(e.Location) == pressed);
        }

        public void HandleMouseDoubleClick(MouseEventArgs e)
        {
            ControlAt(e.Location)?.OnDoubleClick(e);
        }

        public void HandleMouseWheel(MouseEventArgs e)
        {
            ControlAt(e.Location)?.OnMouseWheel(e);
        }

        public override void Draw()
        {
            base.Draw();
            // The hint of the control under the mouse is drawn last, over everything else.
            if (MouseControl == null || string.IsNullOrEmpty(MouseControl.Hint) || !MouseControl.Visible) return;
            Font font = new Font(Settings.FontName, 8F);
            Size size = TextRenderer.MeasureText(MouseControl.Hint, font);
            Point p = new Point(System.Math.Min(CMain.MPoint.X + 12, Size.Width - size.Width - 4), System.Math.Min(CMain.MPoint.Y + 16, Size.Height - size.Height - 4));
            Rectangle box = new Rectangle(p, new Size(size.Width + 4, size.Height + 4));
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(220, 10, 10, 10)))
                DXManager.Graphics.FillRectangle(brush, box);
            DXManager.Graphics.DrawRectangle(Pens.Gray, box);
            // Unclipped, as in MirLabel: Mono's clip at the font's height cuts off underscores.
            TextRenderer.DrawText(DXManager.Graphics, MouseControl.Hint, font, new Point(p.X + 2, p.Y + 2), Color.White, TextFormatFlags.NoPrefix | TextFormatFlags.NoClipping);
            font.Dispose();
        }
    }
}
