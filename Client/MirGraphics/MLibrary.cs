using System.Drawing;

namespace Client.MirGraphics
{
    /// <summary>
    /// Missing art: each library image is a plain blank rectangle (of the library's size and
    /// colour, so that icons and items stand out from panels); nothing decodes art files.
    /// </summary>
    public sealed class MLibrary
    {
        public static readonly Size BlankSize = new Size(32, 32);

        public Size ImageSize = BlankSize;
        public Color Colour = Color.FromArgb(255, 48, 48, 52);

        public Size GetSize(int index)
        {
            return ImageSize;
        }

        public void Draw(int index, Rectangle area, float opacity)
        {
            if (index < 0) return;
            using SolidBrush brush = new SolidBrush(Color.FromArgb((int)(255 * opacity), Colour));
            DXManager.Graphics.FillRectangle(brush, area);
        }
    }

    public static class Libraries
    {
        public static readonly MLibrary Prguse = new MLibrary(), Prguse2 = new MLibrary(), Title = new MLibrary(),
            Items = new MLibrary { Colour = Color.FromArgb(255, 110, 90, 60) },
            MagIcon = new MLibrary { ImageSize = new Size(22, 22), Colour = Color.FromArgb(255, 60, 100, 150) },
            BuffIcon = new MLibrary { ImageSize = new Size(22, 22), Colour = Color.FromArgb(255, 60, 100, 150) };
    }
}
