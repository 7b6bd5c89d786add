using System.Drawing;
using SlimDX.Direct3D9;

namespace Client.MirGraphics
{
    /// <summary>
    /// The renderer's stand-in: holds the Graphics of the back buffer that the current frame is
    /// drawn on (System.Drawing in place of Direct3D), and the sprite and radar texture that
    /// draw onto it (see stubs/SlimDX).
    /// </summary>
    public static class DXManager
    {
        public static Graphics Graphics;
        public static readonly Sprite Sprite = new Sprite();
        public static readonly Texture RadarTexture = new Texture(new Size(2, 2));
    }
}
