/*
 * Lets the player choose an armour look from a paged grid of known looks and an armour piece from
 * the cursor, then asks the server to give that piece the look for a credit cost. Show copies the
 * known looks into TransmogArray once and fills the visible cells for the current page, and the
 * Next and Back buttons move the page and refill. A grid click stores the chosen look in the
 * static TargetTransmogify and prices it by grade. A click on the item cell or its tap area takes
 * the held item as TargetItem, and Confirm checks both, sends the request and clears them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirSounds;

namespace Client.MirScenes.Dialogs
{
    public sealed class TransmogifyArmourDialog : MirImageControl
    {
        #region properties

        /// <summary>
        /// Holds 160 cells indexed 10 * row + column, but Show makes only slots 0 to 79 visible and
        /// UpdateInterface fills only those.
        /// </summary>
        public MirItemCell[] itemGrid;
        /// <summary>
        /// Copy of the known armour looks made by UpdateTransmogArray; it stays null until then,
        /// and UpdateInterface reads it, so the copy must be taken first.
        /// </summary>
        public UserItem[] TransmogArray;

        public MirButton ConfirmButton, CloseButton, HoldButton, NextButton, BackButton;
        public readonly MirItemCell ItemCell;
        /// <summary>
        /// Static, so the chosen item and look are shared by every instance of this dialog and
        /// survive Hide; Confirm clears both after sending.
        /// </summary>
        public static UserItem TargetItem;
        public static UserItem TargetTransmogify;

        /// <summary>
        /// Cell whose lock ItemCell_Click releases before it takes a new item; Confirm sets it back
        /// to null.
        /// </summary>
        public MirItemCell OldCell;
        /// <summary>The grid cell clicked last, the one that shows the highlight.</summary>
        public MirItemCell LookCell;

        public readonly MirLabel InfoLabel, SelectionInfoLabel,CreditInfoLabel;
        public PanelType PType;
        /// <summary>
        /// Credits for the chosen look, set by SetCreditCostText from the look's grade.
        /// </summary>
        public int CreditCost;
        public List<KeyValuePair<MirItemCell, ulong>> Selected = new List<KeyValuePair<MirItemCell, ulong>>();

        /// <summary>
        /// Page picks which 80-entry block of TransmogArray the visible cells show, starting at 0.
        /// </summary>
        public int Page, PageCount;
        /// <summary>
        /// True until the first UpdateTransmogArray call; nothing here sets it back to true, so
        /// later calls keep the first copy.
        /// </summary>
        public bool setTransmogArray = true;
        #endregion

        public TransmogifyArmourDialog()
        {
            Index = 2448;
            Library = Libraries.Prguse;
            Location = new Point(10, -50);
            Sort = true;
            Movable = true;

            MirImageControl retouch = new MirImageControl { Index = 2447, Library = Libraries.Prguse, Location = new Point(25, 77), Parent = this };

            //Confirm Button
            ConfirmButton = new MirButton { HoverIndex = 291, Index = 290, Location = new Point(330, 525), Library = Libraries.Title, Parent = this, PressedIndex = 292, Sound = SoundList.ButtonA };
            ConfirmButton.Click += (o, e) => Confirm();


            //Cancel Button
            CloseButton = new MirButton { HoverIndex = 361, Index = 360, Location = new Point(363, 120), Library = Libraries.Prguse2, Parent = this, PressedIndex = 362, Sound = SoundList.ButtonA };
            CloseButton.Click += (o, e) => Hide();



            // Clicks on the dialog body go to NPCDropPanel_Click, which forwards those inside the
            // tap area to ItemCell_Click.
            Click += NPCDropPanel_Click;


            //Info
            InfoLabel = new MirLabel
            {
                AutoSize = true,
                Location = new Point(30, 110),
                Parent = this,
                NotControl = true,
                Text = string.Format("Please Select the item you want your item to look like.")
            };

            // Shows the credit balance read at construction and a dash for the cost;
            // SetCreditCostText rewrites both once a look is picked.
            CreditInfoLabel = new MirLabel
            {
                AutoSize = true,
                Location = new Point(30, 120),
                Parent = this,
                NotControl = true,
                Text = string.Format("Current Credits: {0}  - Cost to Transmogify : -", GameScene.Credit),
                

            };

            SelectionInfoLabel = new MirLabel
            {
                AutoSize = true,
                Location = new Point(240, 470),
                Parent = this,
                NotControl = true,
                Text = string.Format("Item to Transmogify")
            };
            //Info

            //Item Cell
            ItemCell = new MirItemCell
            {
                BorderColour = Color.Lime,
                GridType = MirGridType.TransmogifyArmour,
                Library = Libraries.Items,
                Parent = this,
                Location = new Point(255, 540)

            };
            ItemCell.Click += (o, e) => ItemCell_Click();


            // The before-draw handler repositions InfoLabel on every draw.
            BeforeDraw += NPCDropPanel_BeforeDraw;
            AfterDraw += NPCDropPanel_AfterDraw;


            //Items
            itemGrid = new MirItemCell[160];
            for (int x = 0; x < 10; x++)
            {
                for (int y = 0; y < 16; y++)
                {
                    // Row-major index: x = 3, y = 9 gives slot 93. Rows 8 to 15 reuse the
                    // positions of rows 0 to 7 through y % 8, with steps of 37 pixels across and
                    // 33 down, so slot 93 sits where slot 13 does; Show hides slots 80 and up.
                    int i = 10 * y + x;
                    itemGrid[i] = new MirItemCell
                    {
                        ItemSlot = i,
                        GridType = MirGridType.TransmogifyArmourItem,
                        Library = Libraries.Items,
                        Parent = this,
                        Location = new Point(x * 36 + 9 + x, (y % 8) * 32 + 175 + (y % 8))
                    };
                    itemGrid[i].Click += Grid_Click;
                }
            }

            
            BackButton = new MirButton
            {
                Index = 398,
                Location = new Point(160, 440),
                Library = Libraries.Prguse,
                Parent = this,
                PressedIndex = 399,
                Sound = SoundList.ButtonA
            };

            // Moves back only while Page is above 0, so the first page is the floor.
            BackButton.Click += (o, e) =>
            {
                if (Page > 0)
                {
                    Page--;
                    UpdateInterface();
                }
            };

            NextButton = new MirButton
            {
                Index = 396,
                Location = new Point(210, 440),
                Library = Libraries.Prguse,
                Parent = this,
                PressedIndex = 397,
                Sound = SoundList.ButtonA
            };

            // Next has no upper limit, so pages past the end of TransmogArray show only empty
            // cells. It runs UpdateTransmogArray first so the array exists before UpdateInterface
            // reads it.
            NextButton.Click += (o, e) =>
            {

                UpdateTransmogArray();
                Page++;
                UpdateInterface();
            };
        }

        public void UpdateInterface()
        {
            // Start index into TransmogArray is Page * 80; the branch below arrives at the same
            // value. For example Page 1 with 100 known looks fills cells 0 to 19 with entries 80
            // to 99 and empties cells 20 to 79.
            int SelectIndex = Page * 80;


            if (Page == 0)
            {
                SelectIndex = 0;
            }
            else
            {
                SelectIndex = Page * 80;
            }

            // The 80 shown cells take this page's entries.
            for (int i = 0; i < 80; i++)
            {


                if (SelectIndex + i <= TransmogArray.Length - 1)
                {
                    // A null entry empties the cell, as positions past the end of the array do.
                    if (TransmogArray[SelectIndex + i] != null)
                    {
                        itemGrid[i].Item = TransmogArray[SelectIndex + i];
                    }
                    else
                    {
                        itemGrid[i].Item = null;
                    }
                }
                else
                {
                    itemGrid[i].Item = null;
                }

                
            }
        }

        public void UpdateTransmogArray()
        {
            if (setTransmogArray)
            {
                setTransmogArray = false;
                // Copies entry by entry into a new array of the same length, so the paging works
                // on this dialog's own array.
                TransmogArray = new UserItem[GameScene.KnownTransmogifyArmour.Length];
                for (int i = 0; i < GameScene.KnownTransmogifyArmour.Length; i++)
                {
                    TransmogArray[i] = GameScene.KnownTransmogifyArmour[i];
                }
            }

            
        }

        private void NPCDropPanel_BeforeDraw(object sender, EventArgs e)
        {
            // Puts InfoLabel at y 153 before every draw, overriding the y 110 set in the
            // constructor.
            InfoLabel.Location = new Point(30, 153);
        }
        private void NPCDropPanel_AfterDraw(object sender, EventArgs e)
        {
        }
        private void NPCDropPanel_Click(object sender, EventArgs e)
        {

            // Only mouse clicks carry a position; other click events are ignored.
            MouseEventArgs me = e as MouseEventArgs;
            if (me == null)
            {
                return;
            }

            // Converts the click to dialog-relative coordinates by subtracting DisplayLocation.
            int newX = me.X - DisplayLocation.X;
            int newY = me.Y - DisplayLocation.Y;

            // The tap area spans x 20 to 94 and y 55 to 129 relative to the dialog, since
            // Rectangle.Contains leaves out the right and bottom edges.
            Rectangle TapRectangl = new Rectangle(20, 55, 75, 75);
            if (TapRectangl.Contains(newX, newY))
            {
                ItemCell_Click();
            }
        }

        private void Grid_Click(object sender, EventArgs e)
        {
            MirItemCell cell = (MirItemCell)sender;


            // The cell clicked before gives its highlight back, so only this one shows it.
            if (LookCell != null && LookCell != cell)
            {
                // The previous cell takes the clicked cell's colours from before the recolouring
                // below, so this step must run first.
                LookCell.BorderColour = cell.BorderColour;
                LookCell.BackColour = cell.BackColour;
            }
            LookCell = cell;
            // The highlight is applied even to an empty cell; the check below then stops an empty
            // cell from changing the chosen look.
            cell.BorderColour = Color.Lime;
            cell.BackColour = Color.FromArgb(255, 255, 125, 125);


            if (cell == null || cell.Item == null) return;

            // The look is kept as the item object itself, which Confirm sends whole.
            TargetTransmogify = cell.Item;
            SetCreditCostText(TargetTransmogify);

            string TransmogItemString = string.Format("Your item will look like: {0}", cell.Item.FriendlyName);
            InfoLabel.Text = TransmogItemString;
        }

        public void SetCreditCostText(UserItem TargetTransmogify)
        {
            // Cost follows the look's grade: Peerless 500, VeryRare 400, Rare 300, Superior 200,
            // any other grade 100. A Rare look thus shows the current balance, read fresh here,
            // and a cost of 300.
            if (TargetTransmogify.Info.Grade == ItemGrade.Peerless)
            {
                CreditCost = 500;
                string TransmogItemString = string.Format("Current Credits: {0}  - Cost to Transmogify : {1}",GameScene.Credit, CreditCost.ToString());
                CreditInfoLabel.Text = TransmogItemString;
            }else if (TargetTransmogify.Info.Grade == ItemGrade.VeryRare)
            {
                CreditCost = 400;
                string TransmogItemString = string.Format("Current Credits: {0}  - Cost to Transmogify : {1}", GameScene.Credit, CreditCost.ToString());
                CreditInfoLabel.Text = TransmogItemString;
            }
            else if (TargetTransmogify.Info.Grade == ItemGrade.Rare)
            {
                CreditCost = 300;
                string TransmogItemString = string.Format("Current Credits: {0}  - Cost to Transmogify : {1}", GameScene.Credit, CreditCost.ToString());
                CreditInfoLabel.Text = TransmogItemString;
            }
            else if (TargetTransmogify.Info.Grade == ItemGrade.Superior)
            {
                CreditCost = 200;
                string TransmogItemString = string.Format("Current Credits: {0}  - Cost to Transmogify : {1}", GameScene.Credit, CreditCost.ToString());
                CreditInfoLabel.Text = TransmogItemString;
            }
            else
            {
                CreditCost = 100;
                string TransmogItemString = string.Format("Current Credits: {0}  - Cost to Transmogify : {1}", GameScene.Credit, CreditCost.ToString());
                CreditInfoLabel.Text = TransmogItemString;
            }
        }

        private void ItemCell_Click()
        {
            // Acts only when an item is held on the cursor; a click with nothing held does
            // nothing.
            if (GameScene.SelectedCell != null && GameScene.SelectedCell.Item != null)
            {
                // Releases the lock on the previous source cell before TargetItem is replaced.
                if (OldCell != null)
                {
                    OldCell.Locked = false;
                    TargetItem = null;
                    OldCell = null;
                }

                // Only a reference to the item is kept; clearing SelectedCell ends the cursor
                // selection.
                TargetItem = GameScene.SelectedCell.Item;
                GameScene.SelectedCell = null;
            }
        }

        private void Confirm()
        {
            // Both an item and a look must be chosen, otherwise the click is ignored without a
            // message.
            if (TargetItem == null) return;
            if (TargetTransmogify == null) return;

            bool TransmogifyItem = false;
            // Only Armour-type items pass; anything else gets a system chat message and nothing is
            // sent.
            if (TargetItem.Info.Type == ItemType.Armour) TransmogifyItem = true;
            if (!TransmogifyItem)
            {
                GameScene.Scene.ChatDialog.ReceiveChat("Only Wearable Armour can be transmogified here.", ChatType.System);
                return;
            }
            // Items whose special mode is anything other than None are refused as well.
            if (TargetItem.Info.Unique != SpecialItemMode.None)
            {
                GameScene.Scene.ChatDialog.ReceiveChat("Artifacts Cannot be transmogified.", ChatType.System);
                return;
            }

            // The request carries the item's UniqueID and the whole chosen look item; nothing here
            // changes the item itself.
            MirNetwork.Network.Enqueue(new ClientPackets.TransmogifyItem { TargetItemUniqueID = TargetItem.UniqueID, TransmogifyItemtarget = TargetTransmogify });
            GameScene.User.RefreshStats();
            // Hides and reshows the inventory dialog straight away, before any reply to the
            // request.
            GameScene.Scene.InventoryDialog.Hide();
            GameScene.Scene.InventoryDialog.Show();
            // Clearing the statics means the next request needs a fresh pick of both item and
            // look.
            TargetTransmogify = null;
            TargetItem = null;
            OldCell = null;

        }

        public void Hide()
        {
            // Only hides; page, selections and the copied array remain for the next Show.
            Visible = false;
        }

        /// <summary>
        /// Shows only the first 80 slots, filled with the current page of the known looks.
        /// </summary>
        public void Show()
        {
            Visible = true;
            // The array must exist before UpdateInterface fills the cells from it.
            UpdateTransmogArray();
            UpdateInterface();
            foreach (var cell in itemGrid)
            {
                if (cell.ItemSlot < 80)
                {
                    cell.Visible = true;
                }
                else
                {
                    cell.Visible = false;
                }
            }
        }


       
        /// <summary>
        /// Searches all 160 cells, hidden ones included, and returns the first whose item has the
        /// given UniqueID, or null when none matches.
        /// </summary>
        public MirItemCell GetCell(ulong id)
        {
            for (int i = 0; i < itemGrid.Length; i++)
            {
                if (itemGrid[i].Item != null && itemGrid[i].Item.UniqueID == id)
                    return itemGrid[i];
            }
            return null;
        }
    }
}
