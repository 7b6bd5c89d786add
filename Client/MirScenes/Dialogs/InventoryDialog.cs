using System.Collections.Generic;
using System.Drawing;
using Client.MirControls;

namespace Client.MirScenes.Dialogs
{
    /// <summary>A bag window (the player's or the hero's): a grid of item cells that shows the items as the server sent them.</summary>
    public sealed class InventoryDialog : GameWindow
    {
        public readonly MirItemCell[] Grid = new MirItemCell[40];

        public InventoryDialog(string title, Point location) : base(title, location, new Size(328, 212))
        {
            // Eight cells a row, 40 pixels apart, in five rows 36 apart.
            for (int i = 0; i < Grid.Length; i++)
                Grid[i] = new MirItemCell { Parent = this, Location = new Point(6 + i % 8 * 40, 26 + i / 8 * 36) };
        }

        public void ShowItems(List<UserItem> items)
        {
            for (int i = 0; i < Grid.Length; i++) Grid[i].Item = i < items.Count ? items[i] : null;
        }
    }
}
