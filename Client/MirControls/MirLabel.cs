using System;
using System.Drawing;
using System.Windows.Forms;
using Client.MirGraphics;

namespace Client.MirControls
{
    /// <summary>Text in a rectangle, with an optional fill and a one-pixel outline round the letters.</summary>
    public class MirLabel : MirControl
    {
        private string _text = string.Empty;
        private Font _font = new Font(Settings.FontName, 8F);
        private bool _autoSize;

        public TextFormatFlags DrawFormat = TextFormatFlags.WordBreak;
        public bool OutLine = true;
        public Color OutLineColour = Color.Black;

        public string Text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; FitSize(); }
        }

        public Font Font
        {
            get { return _font; }
            set { _font = value; FitSize(); }
        }

        /// <summary>Sizes the label to its text whenever the text or the font changes.</summary>
        public bool AutoSize
        {
            get { return _autoSize; }
            set { _autoSize = value; FitSize(); }
        }

        private void FitSize()
        {
            if (!_autoSize) return;
            Size measured = TextRenderer.MeasureText(_text, _font, Size.Empty, TextFormatFlags.NoPadding);
            Size = new Size(measured.Width + 2, measured.Height + 2);
        }

        protected internal override void DrawControl()
        {
            Graphics g = DXManager.Graphics;
            Rectangle r = DisplayRectangle;
            if (BackColour.A > 0)
                using (SolidBrush brush = new SolidBrush(Faded(BackColour)))
                    g.FillRectangle(brush, r);
            if (_text.Length > 0)
            {
                // Mono's TextRenderer clips each box at the font's height, which cuts off the
                // underscores drawn just below it: the text is clipped to the label instead.
                TextFormatFlags format = DrawFormat | TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix | TextFormatFlags.NoClipping;
                g.SetClip(r);
                string[] lines = _text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                if (lines.Length == 1)
                    DrawText(g, _text, new Rectangle(r.X + 1, r.Y + 1, r.Width - 2, r.Height - 2), format);
                else
                {
                    // Lines of several stand a fixed row apart (at least 14 pixels, the font's
                    // height and 2), so that a row under the mouse is found from its height.
                    int row = Math.Max(14, TextRenderer.MeasureText("Ag", _font).Height + 2), y = r.Y + 1;
                    foreach (string line in lines)
                    {
                        int height = Math.Max(row, TextRenderer.MeasureText(line, _font, new Size(r.Width - 2, 0), format).Height + 2);
                        DrawText(g, line, new Rectangle(r.X + 1, y, r.Width - 2, height), format);
                        y += height;
                    }
                }
                g.ResetClip();
            }
            DrawBorder();
        }

        private void DrawText(Graphics g, string text, Rectangle box, TextFormatFlags format)
        {
            if (OutLine)
                foreach (Point offset in new[] { new Point(-1, 0), new Point(1, 0), new Point(0, -1), new Point(0, 1) })
                    TextRenderer.DrawText(g, text, _font, new Rectangle(box.X + offset.X, box.Y + offset.Y, box.Width, box.Height), Faded(OutLineColour), format);
            TextRenderer.DrawText(g, text, _font, box, Faded(ForeColour), format);
        }
    }
}
