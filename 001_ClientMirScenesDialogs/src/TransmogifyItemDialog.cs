/*
 * Lets the player choose an equipment look from a paged grid of known looks and a weapon,
 * jewellery, mount or similar piece from the cursor, then asks the server to give that piece the
 * look for a credit cost. Show copies the known looks into TransmogArray once and fills the
 * visible cells for the current page, and the Next and Back buttons move the page and refill. A
 * grid click stores the chosen look in the static TargetTransmogify and prices it by grade. Taking
 * the held item into the item cell locks its source cell until the next pick or Confirm releases
 * it.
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
    public sealed class TransmogifyItemDialog : MirImageControl
    {
        #region properties

        /// <summary>
        /// Holds 160 cells indexed 10 * row + column; only slots 0 to 79 are shown and filled.
        /// </summary>
        public MirItemCell[] itemGrid;
        /// <summary>
        /// Copy of the known item looks made by UpdateTransmogArray; it stays null until then, so
        /// the copy must be taken before UpdateInterface reads it.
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
        /// Source cell of TargetItem, kept locked while it is the chosen item; ItemCell_Click and
        /// Confirm unlock it.
        /// </summary>
        public MirItemCell OldCell;
        /// <summary>The grid cell clicked last, the one that shows the highlight.</summary>
        public MirItemCell LookCell;

        public readonly MirLabel InfoLabel, SelectionInfoLabel, CreditInfoLabel;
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
        /// True until the first UpdateTransmogArray call; nothing here sets it back, so later calls
        /// keep the first copy.
        /// </summary>
        public bool setTransmogArray = true;
        #endregion

        public TransmogifyItemDialog()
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

            // Shows the balance read at construction and a dash for the cost until
            // SetCreditCostText rewrites it.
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
                GridType = MirGridType.Transmogify,
                Library = Libraries.Items,
                Parent = this,
                Location = new Point(255, 540)

            };
            ItemCell.Click += (o, e) => ItemCell_Click();


            BeforeDraw += NPCDropPanel_BeforeDraw;
            AfterDraw += NPCDropPanel_AfterDraw;


            //Items
            itemGrid = new MirItemCell[160];
            for (int x = 0; x < 10; x++)
            {
                for (int y = 0; y < 16; y++)
                {
                    // Row-major index, so x = 4, y = 12 gives slot 124; through y % 8 it shares
                    // the screen position of slot 44 (x = 4, y = 4), and Show hides every slot
                    // from 80 up.
                    int i = 10 * y + x;
                    itemGrid[i] = new MirItemCell
                    {
                        ItemSlot = i,
                        GridType = MirGridType.TransmogifyItem,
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

            // Moves back only while Page is above 0.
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

            // Next has no upper limit, so pages past the end show only empty cells; it makes sure
            // the array exists before refilling.
            NextButton.Click += (o, e) =>
            {

                UpdateTransmogArray();
                Page++;
                UpdateInterface();
            };
        }

        public void UpdateInterface()
        {
            // Start index is Page * 80, the same value the branch below gives. Page 2 with 170
            // known looks fills cells 0 to 9 with entries 160 to 169 and empties cells 10 to 79.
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
                // Copies entry by entry into a new array of the same length taken from
                // GameScene.KnownTransmogifyItem.
                TransmogArray = new UserItem[GameScene.KnownTransmogifyItem.Length];
                for (int i = 0; i < GameScene.KnownTransmogifyItem.Length; i++)
                {
                    TransmogArray[i] = GameScene.KnownTransmogifyItem[i];
                }
            }

            
        }

        private void NPCDropPanel_BeforeDraw(object sender, EventArgs e)
        {
            // Puts InfoLabel at y 153 before every draw, overriding the y 110 from the
            // constructor.
            InfoLabel.Location = new Point(30, 153);
        }
        private void NPCDropPanel_AfterDraw(object sender, EventArgs e)
        {
        }
        private void NPCDropPanel_Click(object sender, EventArgs e)
        {

            // Clicks that are not mouse clicks carry no position and are ignored.
            MouseEventArgs me = e as MouseEventArgs;
            if (me == null)
            {
                return;
            }

            // Subtracting DisplayLocation turns the click into dialog-relative coordinates.
            int newX = me.X - DisplayLocation.X;
            int newY = me.Y - DisplayLocation.Y;

            // The tap area covers x 20 to 94 and y 55 to 129 relative to the dialog, as Contains
            // leaves out the right and bottom edges.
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
                // below, so this must come first.
                LookCell.BorderColour = cell.BorderColour;
                LookCell.BackColour = cell.BackColour;
            }
            LookCell = cell;
            // The highlight goes on even for an empty cell; the check below keeps an empty cell
            // from changing the chosen look.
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
            // any other grade 100. A Superior look thus shows the current balance, read fresh
            // here, and a cost of 200.
            if (TargetTransmogify.Info.Grade == ItemGrade.Peerless)
            {
                CreditCost = 500;
                string TransmogItemString = string.Format("Current Credits: {0}  - Cost to Transmogify : {1}", GameScene.Credit, CreditCost.ToString());
                CreditInfoLabel.Text = TransmogItemString;
            }
            else if (TargetTransmogify.Info.Grade == ItemGrade.VeryRare)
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
            // Acts only when an item is held on the cursor.
            if (GameScene.SelectedCell != null && GameScene.SelectedCell.Item != null)
            {
                // Unlocks the previous source cell so only the newest pick stays locked.
                if (OldCell != null)
                {
                    OldCell.Locked = false;
                    TargetItem = null;
                    OldCell = null;
                }

                TargetItem = GameScene.SelectedCell.Item;
                // Locking the source cell keeps the chosen item in place while it waits for
                // Confirm.
                OldCell = GameScene.SelectedCell;
                OldCell.Locked = true;
                // Clearing SelectedCell ends the cursor selection; only a reference to the item is
                // kept.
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
            // Weapon, Necklace, Bracelet, Ring, Artefact, Horse and Pets are the types accepted;
            // any other type gets a system chat message and nothing is sent.
            if (TargetItem.Info.Type == ItemType.Weapon) TransmogifyItem = true;
            if (TargetItem.Info.Type == ItemType.Necklace) TransmogifyItem = true;
            if (TargetItem.Info.Type == ItemType.Bracelet) TransmogifyItem = true;
            if (TargetItem.Info.Type == ItemType.Ring) TransmogifyItem = true;
            if (TargetItem.Info.Type == ItemType.Artefact) TransmogifyItem = true;
            if (TargetItem.Info.Type == ItemType.Horse) TransmogifyItem = true;
            if (TargetItem.Info.Type == ItemType.Pets) TransmogifyItem = true;
            if (!TransmogifyItem)
            {
                GameScene.Scene.ChatDialog.ReceiveChat("Only Wearable Equipment can be transmogified here.", ChatType.System);
                return;
            }

            // Items whose special mode is anything other than None are refused even when their
            // type passed.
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
            TargetTransmogify = null;
            TargetItem = null;
            // The source cell is unlocked only here on success, or in ItemCell_Click when another
            // item is picked.
            if (OldCell != null) OldCell.Locked = false;
            OldCell = null;
            
        }

        public void Hide()
        {
            // Only hides; page, selections, the locked source cell and the copied array remain for
            // the next Show.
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
