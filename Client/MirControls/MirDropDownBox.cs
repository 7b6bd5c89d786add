/*
 * Shows the chosen item with a down arrow. A click builds one label per item, stacked below the
 * box. Clicking a label closes the list and stores that item's index in _WantedIndex. _options
 * holds the open list, so whether it is empty doubles as the open flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Client.MirControls
{
    /// <summary>
    /// Shows the selected item; a click opens the list below it. Picking an item sets _WantedIndex
    /// and raises ValueChanged: the handler decides whether SelectedIndex follows.
    /// </summary>
    public class MirDropDownBox : MirControl
    {
        public readonly List<string> Items = new List<string>();
        public int SelectedIndex = -1;
        public int _WantedIndex = -1;
        public event EventHandler ValueChanged;

        private readonly MirLabel _shown;
        /// <summary>
        /// Non-empty only while the list is open; SetOpen rebuilds it from Items on each opening.
        /// </summary>
        private readonly List<MirLabel> _options = new List<MirLabel>();

        public MirDropDownBox()
        {
            BackColour = Color.FromArgb(255, 24, 24, 28);
            DrawControlTexture = true;
            Border = true;
            BorderColour = Color.Gray;
            _shown = new MirLabel { Parent = this, NotControl = true, DrawFormat = TextFormatFlags.VerticalCenter };
            // An empty _options opens the list, and a filled one closes it.
            Click += (o, e) => SetOpen(_options.Count == 0);
        }

        private void SetOpen(bool open)
        {
            // The old labels are disposed first, so reopening never stacks a second set.
            foreach (MirLabel option in _options) option.Dispose();
            _options.Clear();
            if (!open) return;
            BringToFront();
            for (int i = 0; i < Items.Count; i++)
            {
                // A copy made on each pass, so each label's click handler keeps its own index
                // instead of the loop's last value.
                int index = i;
                // Each label is the size of the box and sits one box height lower per row: with a
                // 20-pixel box, item 0 is at y 20 and item 1 at y 40.
                MirLabel option = new MirLabel
                {
                    Parent = this,
                    Location = new Point(0, Size.Height * (i + 1)),
                    Size = Size,
                    Text = Items[i],
                    ForeColour = ForeColour,
                    BackColour = BackColour,
                    Border = true,
                    BorderColour = BorderColour,
                    DrawFormat = TextFormatFlags.VerticalCenter
                };
                option.MouseEnter += (o, e) => option.BackColour = Color.FromArgb(255, 70, 60, 40);
                option.MouseLeave += (o, e) => option.BackColour = BackColour;
                option.Click += (o, e) =>
                {
                    // The list closes before the index is stored and the event raised, and
                    // SelectedIndex is left unchanged.
                    SetOpen(false);
                    _WantedIndex = index;
                    ValueChanged?.Invoke(this, EventArgs.Empty);
                };
                _options.Add(option);
            }
        }

        protected internal override void DrawControl()
        {
            base.DrawControl();
            _shown.Size = Size;
            _shown.ForeColour = ForeColour;
            // An index outside Items, such as the starting -1, shows only the arrow.
            _shown.Text = SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] + "  \u25BE" : "\u25BE";
        }
    }
}
