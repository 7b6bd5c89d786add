using System.Drawing;

namespace Client.MirGraphics
{
    /// <summary>
    /// Missing art: each library image is a plain blank rectangle; nothing decodes art files.
    /// </summary>
    public sealed class MLibrary
    {
        public static readonly Size BlankSize = new Size(32, 32);
        private static readonly Color BlankColour = Color.FromArgb(255, 48, 48, 52);

        public Size GetSize(int index)
        {
            return BlankSize;
        }

        public void Draw(int index, Rectangle area, float opacity)
        {
            if (index < 0) return;
            using SolidBrush brush = new SolidBrush(Color.FromArgb((int)(255 * opacity), BlankColour));
            DXManager.Graphics.FillRectangle(brush, area);
        }
    }

    public static class Libraries
    {
        public static readonly MLibrary Prguse = new MLibrary(), Prguse2 = new MLibrary(), Items = new MLibrary(),
            MagIcon = new MLibrary(), BuffIcon = new MLibrary(), Title = new MLibrary();
    }
}
