using System.Collections.Generic;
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
        private readonly Dictionary<int, Size> _sizes = new Dictionary<int, Size>();

        /// <summary>A library whose listed images have their own size; the others are ImageSize.</summary>
        public MLibrary(params (int Index, Size Size)[] sizes)
        {
            foreach ((int index, Size size) in sizes) _sizes[index] = size;
        }

        public Size GetSize(int index)
        {
            return _sizes.TryGetValue(index, out Size size) ? size : ImageSize;
        }

        public void Draw(int index, Rectangle area, float opacity)
        {
            if (index < 0) return;
            using SolidBrush brush = new SolidBrush(Color.FromArgb((int)(255 * opacity), Colour));
            DXManager.Graphics.FillRectangle(brush, area);
            // A lighter edge shows where a blank image (a button, an icon) stands.
            using Pen pen = new Pen(Color.FromArgb((int)(255 * opacity), 96, 96, 104));
            DXManager.Graphics.DrawRectangle(pen, area.X, area.Y, area.Width - 1, area.Height - 1);
        }
    }

    public static class Libraries
    {
        public static readonly MLibrary Prguse = new MLibrary((2448, new Size(400, 600))), Prguse2 = new MLibrary(), Title = new MLibrary((728, new Size(336, 420))),
            Items = new MLibrary { Colour = Color.FromArgb(255, 110, 90, 60) },
            MagIcon = new MLibrary { ImageSize = new Size(22, 22), Colour = Color.FromArgb(255, 60, 100, 150) },
            BuffIcon = new MLibrary { ImageSize = new Size(22, 22), Colour = Color.FromArgb(255, 60, 100, 150) };
    }
}
