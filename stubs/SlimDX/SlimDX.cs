// Stand-in for the DirectX wrapper the client names (SlimDX): only the members it calls, drawing
// with System.Drawing onto the frame that DXManager holds. The client compiles this file.
using System.Drawing;
using Client.MirGraphics;

namespace SlimDX
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}

namespace SlimDX.Direct3D9
{
    /// <summary>A plain white texture of a size.</summary>
    public sealed class Texture
    {
        public readonly Size Size;

        public Texture(Size size)
        {
            Size = size;
        }
    }

    public sealed class Sprite
    {
        /// <summary>Draws the source part of the white texture tinted with colour, its centre at position.</summary>
        public void Draw(Texture texture, Rectangle source, Vector3 center, Vector3 position, Color colour)
        {
            using SolidBrush brush = new SolidBrush(colour);
            DXManager.Graphics.FillRectangle(brush, position.X - center.X, position.Y - center.Y, source.Width, source.Height);
        }
    }
}
