using System.Drawing;
using Client.MirGraphics;

namespace Client.MirControls
{
    /// <summary>A cell of an item grid: a bordered box that shows its item's image, and its name and stats when hovered.</summary>
    public class MirItemCell : MirImageControl
    {
        private UserItem _item;

        public MirItemCell()
        {
            Size = new Size(36, 32);
            Library = Libraries.Items;
            Border = true;
            BorderColour = Color.FromArgb(255, 80, 70, 50);
        }

        public UserItem Item
        {
            get { return _item; }
            set
            {
                _item = value;
                Index = value == null ? -1 : 0;
                Hint = value == null ? null : value.FriendlyName + " (" + value.Info.Type + ")" + Client.MirObjects.UserObject.StatText(value.Info.Stats);
            }
        }
    }
}
