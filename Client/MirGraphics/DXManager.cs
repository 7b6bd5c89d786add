using System.Drawing;

namespace Client.MirGraphics
{
    /// <summary>
    /// The renderer's stand-in: holds the Graphics of the back buffer that the current frame is
    /// drawn on (System.Drawing in place of Direct3D).
    /// </summary>
    public static class DXManager
    {
        public static Graphics Graphics;
    }
}
