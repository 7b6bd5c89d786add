/*
 * Tests the two transmogify windows. Each test logs a character in, then sends the server a
 * console command that opens the item or armour window. It pages through the looks and moves a bag
 * item onto the window's cell, picks a look and confirms. Labels, chat messages, credits and the
 * item's look are then checked. Each test sets _scene before the helpers read it. Corner draws a
 * single cell into a one-pixel bitmap to read its highlight colour.
 */
using System.Drawing;
using System.Linq;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirScenes;
using Client.MirScenes.Dialogs;
using Xunit;

namespace Client.Tests
{
    /// <summary>The two transmogify windows against the stand-in, opened from its console as an NPC would.</summary>
    public class TransmogifyTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;
        private GameScene _scene;

        public TransmogifyTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Empty cells are skipped by the null check; First throws if no bag cell holds an item of
        /// that name.
        /// </summary>
        private MirItemCell Bag(string name) => _scene.InventoryDialog.Grid.First(c => c.Item?.FriendlyName == name);

        /// <summary>The colour the cell draws at its top left corner.</summary>
        private static Color Corner(MirItemCell cell)
        {
            using Bitmap frame = new Bitmap(1, 1);
            // The bitmap is one pixel, so only the colour the cell draws at its top left corner is
            // kept.
            using (Graphics g = Graphics.FromImage(frame))
            {
                // Drawing goes through DXManager.Graphics, so it points at this bitmap during Draw
                // and is reset to null afterwards.
                DXManager.Graphics = g;
                // Shifting by the negative display location puts the cell's top left corner on
                // pixel (0, 0).
                g.TranslateTransform(-cell.DisplayLocation.X, -cell.DisplayLocation.Y);
                cell.Draw();
                DXManager.Graphics = null;
            }
            return frame.GetPixel(0, 0);
        }

        /// <summary>Picks the bag's item up, drops it on the window's cell, picks a look and confirms.</summary>
        private void Transmogify(string item, MirItemCell window, MirItemCell look, MirButton confirm)
        {
            MirItemCell cell = Bag(item);
            Ui.Click(_scene, cell);
            // Clicking a bag cell selects it and draws it with a lime corner.
            Assert.Same(cell, GameScene.SelectedCell);
            Assert.Equal(Color.Lime.ToArgb(), Corner(cell).ToArgb());
            Ui.Click(_scene, window);
            // Clicking the window's cell moves the selected item into it and clears the selection.
            Assert.Null(GameScene.SelectedCell);
            Assert.Equal(item, window.Item.FriendlyName);
            Ui.Click(_scene, look);
            Assert.Equal(Color.Lime.ToArgb(), Corner(look).ToArgb());
            Ui.Click(_scene, confirm);
        }

        private string LastChat() => _scene.ChatDialog.History.Last().Text;

        [Fact]
        public void ItemTakesAKnownLookForItsGradesCostAndArmourOrUniqueIsRefused()
        {
            _scene = Loop.LogIn(_server.Port, "Tailor");
            _server.Command("transmog Tailor");
            TransmogifyItemDialog dialog = _scene.TransmogifyItemDialog;
            // Waits until the server's command has opened both windows and filled the first look.
            Loop.Until(() => dialog.Visible && _scene.InventoryDialog.Visible && dialog.itemGrid[0].Item != null);
            Assert.Equal("Bone_Sword", dialog.itemGrid[0].Item.FriendlyName);
            // No look is picked yet, so the cost shows "-".
            Assert.Equal("Current Credits: 1000  - Cost to Transmogify : -", dialog.CreditInfoLabel.Text);

            // Every page forward and back: 110 looks make two pages, and a third stays empty.
            Ui.Click(_scene, dialog.NextButton);
            // The second page starts with Bone_Saddle, and its cell 20 is already empty.
            Assert.Equal("Bone_Saddle", dialog.itemGrid[0].Item.FriendlyName);
            Assert.Null(dialog.itemGrid[20].Item);
            Ui.Click(_scene, dialog.NextButton);
            Assert.Null(dialog.itemGrid[0].Item);
            Ui.Click(_scene, dialog.BackButton);
            // Two Back clicks return from the empty third page to the first.
            Ui.Click(_scene, dialog.BackButton);
            Assert.Equal("Bone_Sword", dialog.itemGrid[0].Item.FriendlyName);

            Transmogify("Wooden_Sword", dialog.ItemCell, dialog.itemGrid[1], dialog.ConfirmButton);
            // The cost of 300 shows once a look is picked, before the server replies.
            Assert.EndsWith("Cost to Transmogify : 300", dialog.CreditInfoLabel.Text);
            // Credits fall from 1000 to 700, the 300 shown above.
            Loop.Until(() => Bag("Wooden_Sword").Item.Look == "Iron_Sword" && GameScene.Credit == 700);
            // After the change completes, the item is unlocked again.
            Assert.False(Bag("Wooden_Sword").Locked);

            Transmogify("Cloth_Armour", dialog.ItemCell, dialog.itemGrid[0], dialog.ConfirmButton);
            // The refusal arrives as the newest chat line.
            Assert.Equal("Only Wearable Equipment can be transmogified here.", LastChat());
            Transmogify("Teleport_Ring", dialog.ItemCell, dialog.itemGrid[0], dialog.ConfirmButton);
            Assert.Equal("Artifacts Cannot be transmogified.", LastChat());
        }

        [Fact]
        public void ArmourTakesAnArmourLookAndOtherItemsAreRefused()
        {
            _scene = Loop.LogIn(_server.Port, "Armourer");
            _server.Command("transmog Armourer armour");
            TransmogifyArmourDialog dialog = _scene.TransmogifyArmourDialog;
            // Waits for the armour window and its first look.
            Loop.Until(() => dialog.Visible && dialog.itemGrid[0].Item != null);
            // Pages past the known looks stay empty.
            Ui.Click(_scene, dialog.NextButton);
            Ui.Click(_scene, dialog.NextButton);
            Assert.Null(dialog.itemGrid[0].Item);
            Ui.Click(_scene, dialog.BackButton);
            Ui.Click(_scene, dialog.BackButton);

            Transmogify("Wooden_Sword", dialog.ItemCell, dialog.itemGrid[0], dialog.ConfirmButton);
            Assert.Equal("Only Wearable Armour can be transmogified here.", LastChat());
            // The armour goes through, and the window is reused after the refused sword.
            Transmogify("Cloth_Armour", dialog.ItemCell, dialog.itemGrid[0], dialog.ConfirmButton);
            Loop.Until(() => Bag("Cloth_Armour").Item.Look == "Bone_Armour" && GameScene.Credit == 900);
            // After success the label shows the new credits and the cost resets to "-".
            Assert.Equal("Current Credits: 900  - Cost to Transmogify : -", dialog.CreditInfoLabel.Text);
        }
    }
}
