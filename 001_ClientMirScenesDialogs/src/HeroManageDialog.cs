/*
 * A small movable window for hero actions. The constructor builds a title, a mode label and five
 * buttons through AddButton, each button running an action when clicked. The mode label changes
 * only in RefreshMode, which reads GameScene.Scene.HeroClassMode. Show calls RefreshMode, so the
 * label is current each time the window opens.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirObjects;
using ClientPackets;
using ServerPackets;
using SharedColor = System.Drawing.Color;
using SharedPoint = System.Drawing.Point;
using SharedRectangle = System.Drawing.Rectangle;

namespace Client.MirScenes.Dialogs
{
    public sealed class HeroManageDialog : MirControl
    {
        /// <summary>
        /// Shows the hero mode text, updated only by RefreshMode.
        /// </summary>
        private readonly MirLabel _mode;

        public HeroManageDialog()
        {
            Location = new SharedPoint(220, 150);
            Size = new System.Drawing.Size(220, 168);
            Movable = true;
            Sort = true;
            DrawControlTexture = true;
            BackColour = SharedColor.FromArgb(220, 16, 16, 20);
            Border = true;
            BorderColour = SharedColor.FromArgb(255, 120, 100, 60);
            Visible = false;
            MirLabel title = new MirLabel();
            title.Parent = this;
            title.Location = new SharedPoint(8, 8);
            title.Size = new System.Drawing.Size(160, 18);
            title.ForeColour = SharedColor.Gold;
            title.Text = "Hero";
            MirLabel closeBtn = new MirLabel
            {
                Parent = this,
                Location = new SharedPoint(188, 8),
                Size = new System.Drawing.Size(24, 18),
                ForeColour = SharedColor.White,
                Text = "X",
            };
            closeBtn.Click += (o, e) => Hide();
            _mode = new MirLabel
            {
                Parent = this,
                Location = new SharedPoint(8, 32),
                Size = new System.Drawing.Size(200, 18),
                ForeColour = SharedColor.Orange,
                Text = "Mode",
            };

            // Buttons sit in columns at x 8 and 112. Each is 96 px wide, so the columns are 8 px
            // apart, and the rows are at y 58, 86 and 128.
            AddButton("Inventory", 8, 58, () => GameScene.Scene.InventoryHeroDialog.Show());
            AddButton("Character", 112, 58, () => GameScene.Scene.CharacterHeroDialog.Show());
            // Summoning goes through a chat command message rather than a dedicated packet.
            AddButton("Summon", 8, 86, () => Network.Enqueue(new ClientPackets.Chat { Message = "@SUMMONHERO" }));
            // This button does not call RefreshMode, so the label keeps its old text until
            // RefreshMode runs again.
            AddButton("Next mode", 112, 86, () => GameScene.Scene.ChangeHeroMode());
            AddButton("Close", 8, 128, () => Hide());
        }

        public void RefreshMode()
        {
            _mode.Text = "Mode: " + GameScene.Scene.HeroClassMode.ToString();
        }

        /// <summary>
        /// RefreshMode runs before base.Show, so the window appears with the current mode text.
        /// </summary>
        public override void Show()
        {
            RefreshMode();
            base.Show();
            BringToFront();
        }

        /// <summary>
        /// Styles a label as a button with centred text; each button captures its own onClick
        /// delegate.
        /// </summary>
        private void AddButton(string text, int x, int y, Action onClick)
        {
            MirLabel button = new MirLabel
            {
                Parent = this,
                Location = new SharedPoint(x, y),
                Size = new System.Drawing.Size(96, 22),
                ForeColour = SharedColor.FromArgb(255, 220, 180),
                Text = text,
                BackColour = SharedColor.FromArgb(255, 55, 50, 40),
                Border = true,
                BorderColour = SharedColor.FromArgb(255, 120, 100, 60),
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
            };
            button.Click += (o, e) => onClick();
        }
    }
}
