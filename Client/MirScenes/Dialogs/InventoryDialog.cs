using System.Collections.Generic;
using System.Drawing;
using Client.MirControls;

namespace Client.MirScenes.Dialogs
{
    /// <summary>A bag window (the player's or the hero's): a grid of item cells that shows the items as the server sent them.</summary>
    public sealed class InventoryDialog : MirControl
    {
        public readonly MirItemCell[] Grid = new MirItemCell[40];

        public InventoryDialog(string title, Point location)
        {
            Location = location;
            Size = new Size(328, 212);
            Movable = true;
            Sort = true;
            DrawControlTexture = true;
            BackColour = Color.FromArgb(220, 16, 16, 20);
            Border = true;
            BorderColour = Color.FromArgb(255, 120, 100, 60);
            Visible = false;
            new MirLabel { Parent = this, Location = new Point(8, 4), Size = new Size(200, 18), ForeColour = Color.Gold, Text = title, NotControl = true };
            new MirLabel { Parent = this, Location = new Point(304, 4), Size = new Size(18, 18), Text = "X" }.Click += (o, e) => Hide();
            // Eight cells a row, 40 pixels apart, in five rows 36 apart.
            for (int i = 0; i < Grid.Length; i++)
                Grid[i] = new MirItemCell { Parent = this, Location = new Point(6 + i % 8 * 40, 26 + i / 8 * 36) };
        }

        public void ShowItems(List<UserItem> items)
        {
            for (int i = 0; i < Grid.Length; i++) Grid[i].Item = i < items.Count ? items[i] : null;
        }

        public override void Show()
        {
            base.Show();
            BringToFront();
        }
    }
}
