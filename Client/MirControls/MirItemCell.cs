using System.Drawing;
using Client.MirGraphics;
using Client.MirScenes;
using Client.MirScenes.Dialogs;

namespace Client.MirControls
{
    /// <summary>The grid an item cell belongs to.</summary>
    public enum MirGridType
    {
        Inventory,
        Transmogify,
        TransmogifyItem,
        TransmogifyArmour,
        TransmogifyArmourItem,
    }

    /// <summary>
    /// A cell of an item grid: a bordered box that shows its item's image, and its name and stats when
    /// hovered. A click on an inventory cell picks its item up (GameScene.SelectedCell), or puts it down.
    /// The cell of a transmogify window shows that window's chosen item.
    /// </summary>
    public class MirItemCell : MirImageControl
    {
        private static readonly Color Edge = Color.FromArgb(255, 80, 70, 50);
        private UserItem _item;

        public MirGridType GridType;
        public int ItemSlot;
        /// <summary>A locked cell's item is in use elsewhere and cannot be picked up.</summary>
        public bool Locked;

        public MirItemCell()
        {
            Size = new Size(36, 32);
            Library = Libraries.Items;
            Border = true;
            BorderColour = Edge;
            Click += (o, e) =>
            {
                if (GridType != MirGridType.Inventory || Locked) return;
                GameScene.SelectedCell = GameScene.SelectedCell == this || Item == null ? null : this;
            };
        }

        public UserItem Item
        {
            get
            {
                if (GridType == MirGridType.Transmogify) return TransmogifyItemDialog.TargetItem;
                if (GridType == MirGridType.TransmogifyArmour) return TransmogifyArmourDialog.TargetItem;
                return _item;
            }
            set { _item = value; }
        }

        protected internal override void DrawControl()
        {
            UserItem item = Item;
            Index = item == null ? -1 : 0;
            Hint = item == null ? null : item.FriendlyName + " (" + item.Info.Type + ")" + (item.Look.Length > 0 ? "\nLooks like " + item.Look : string.Empty) + Client.MirObjects.UserObject.StatText(item.Info.Stats);
            // The picked-up item's cell is outlined in lime, a locked one in red.
            if (GridType == MirGridType.Inventory)
                BorderColour = GameScene.SelectedCell == this ? Color.Lime : Locked ? Color.Red : Edge;
            base.DrawControl();
        }
    }
}
