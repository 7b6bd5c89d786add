/*
 * A clickable image that draws its pressed image while it holds the mouse press and its hover
 * image while the mouse is over it. Its caption is a child label stretched over the whole button.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Client.MirControls
{
    /// <summary>An image that shows its hover and pressed images, with an optional caption.</summary>
    public class MirButton : MirImageControl
    {
        public int HoverIndex = -1, PressedIndex = -1;
        public bool CenterText;
        private readonly MirLabel _label;

        public MirButton()
        {
            // NotControl makes ControlAt skip the label, so clicks on the caption reach the
            // button.
            _label = new MirLabel { Parent = this, NotControl = true };
        }

        public string Text { get { return _label.Text; } set { _label.Text = value; } }
        public Font Font { get { return _label.Font; } set { _label.Font = value; } }
        public new Color ForeColour { get { return _label.ForeColour; } set { _label.ForeColour = value; } }
        public Color FontColour { get { return ForeColour; } set { ForeColour = value; } }

        protected override int DrawIndex
        {
            get
            {
                // Pressed wins over hover, and -1 means no such image. With Index 0, HoverIndex 1
                // and PressedIndex 2, a held press shows 2 even though the mouse is also over the
                // button.
                if (ActiveControl == this && PressedIndex >= 0) return PressedIndex;
                return MouseControl == this && HoverIndex >= 0 ? HoverIndex : Index;
            }
        }

        public override void Draw()
        {
            _label.DrawFormat = CenterText ? TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter : TextFormatFlags.VerticalCenter;
            // The label is resized on every draw, so the caption follows any later change to the
            // button's size.
            _label.Size = Size;
            base.Draw();
        }
    }
}
