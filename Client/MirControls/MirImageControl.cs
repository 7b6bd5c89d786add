using System.Drawing;
using Client.MirGraphics;

namespace Client.MirControls
{
    /// <summary>A control that draws one image of a library.</summary>
    public class MirImageControl : MirControl
    {
        public MLibrary Library;
        public int Index = -1;
        /// <summary>The buff an icon of the buff panels stands for.</summary>
        public Buff Buff;

        /// <summary>With no size of its own, the control takes its image's size.</summary>
        public override Size Size
        {
            get { return base.Size.IsEmpty && Library != null && Index >= 0 ? Library.GetSize(Index) : base.Size; }
            set { base.Size = value; }
        }

        protected virtual int DrawIndex => Index;

        protected internal override void DrawControl()
        {
            base.DrawControl();
            Library?.Draw(DrawIndex, DisplayRectangle, Opacity);
            DrawBorder();
        }
    }
}
