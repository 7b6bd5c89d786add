/*
 * Builds every dialog as a child of the game screen, then each frame drops expired buffs and runs
 * the buff panels. Each server packet is routed by its type to the dialog or static field it
 * updates. LoginScene sets MapObject.User before constructing this scene, so the constructor can
 * bind the character window and greet the player. Key bindings toggle windows. When the connection
 * drops, Process hands control back to a new LoginScene and disposes this one.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Client.Admin;
using Client.MirControls;
using Client.MirNetwork;
using Client.MirObjects;
using Client.MirScenes.Dialogs;
using Client.MirSounds;
using C = ClientPackets;
using S = ServerPackets;

namespace Client.MirScenes
{
    /// <summary>
    /// The game screen: it creates the dialogs, runs what must run each frame and routes each
    /// server packet to the dialog that handles it.
    /// </summary>
    public sealed class GameScene : MirScene
    {
        public static GameScene Scene;
        /// <summary>
        /// Reads MapObject.User, which is null until a character has started, so several handlers
        /// below use ?. or a null guard.
        /// </summary>
        public static UserObject User => MapObject.User;
        /// <summary>Until when another inspect request waits.</summary>
        public static long InspectTime;
        /// <summary>The inventory cell whose item is picked up, if any.</summary>
        public static MirItemCell SelectedCell;
        /// <summary>
        /// Credit count from the last TransmogifyInfo packet; the same value is written into the
        /// label of both transmogify dialogs.
        /// </summary>
        public static uint Credit;
        /// <summary>The looks the player knows, for items and for armour, as the server sent them.</summary>
        public static UserItem[] KnownTransmogifyItem = new UserItem[0], KnownTransmogifyArmour = new UserItem[0];

        public readonly ChatDialog ChatDialog;
        public readonly GroupStatusPanel GroupStatusPanel;
        public readonly OptionDialog OptionDialog;
        public readonly ServerWindowDialog ServerWindow;
        public readonly GuildDialog GuildDialog;
        public readonly GuildTerritoryDialog GuildTerritoryDialog;
        public readonly WeeklyLeaderboardDialog WeeklyLeaderboardDialog;
        public readonly InspectDialog InspectDialog;
        public readonly TransmogifyItemDialog TransmogifyItemDialog;
        public readonly TransmogifyArmourDialog TransmogifyArmourDialog;

        /// <summary>The player's buffs, as the server sent them.</summary>
        public readonly List<Buff> Buffs = new List<Buff>();
        public readonly BuffDialog BuffsDialog;
        public readonly BuffDialog2 BuffsDialog2;
        public readonly BuffDialog3 BuffsDialog3;
        public readonly CompassDialog CompassDialog;
        public readonly InventoryDialog InventoryDialog, InventoryHeroDialog;
        public readonly CharacterDialog CharacterDialog, CharacterHeroDialog;
        public readonly HeroManageDialog HeroManageDialog;
        /// <summary>
        /// The hero's object exists for the whole scene, unlike User; UserInformation packets with
        /// Hero set fill it in.
        /// </summary>
        public readonly UserObject Hero = new UserObject { Name = "Hero" };
        public HeroClass HeroClassMode;
        /// <summary>
        /// Last value of Settings.ExpandedBuffWindow that Process acted on; comparing against it
        /// makes the overflow panels resize once per change rather than every frame.
        /// </summary>
        private bool _expandedBuffs = Settings.ExpandedBuffWindow;

        public GameScene()
        {
            ChatDialog = new ChatDialog { Parent = this };
            GroupStatusPanel = new GroupStatusPanel { Parent = this };
            BuffsDialog = new BuffDialog { Parent = this };
            BuffsDialog2 = new BuffDialog2 { Parent = this };
            BuffsDialog3 = new BuffDialog3 { Parent = this };
            CompassDialog = new CompassDialog { Parent = this };
            CharacterDialog = new CharacterDialog("Character", new Point(250, 60)) { Parent = this };
            InventoryDialog = new InventoryDialog("Inventory", new Point(680, 400)) { Parent = this };
            CharacterHeroDialog = new CharacterDialog("Hero", new Point(270, 80)) { Parent = this };
            InventoryHeroDialog = new InventoryDialog("Hero Inventory", new Point(660, 420)) { Parent = this };
            HeroManageDialog = new HeroManageDialog { Parent = this };
            // Each UserObject is linked to the character window that shows it; the player's is
            // linked only when a user already exists.
            Hero.Window = CharacterHeroDialog;
            if (User != null) User.Window = CharacterDialog;
            OptionDialog = new OptionDialog { Parent = this, Visible = false };
            // Hidden until the server opens it; drawn as a child so that its polling runs.
            ServerWindow = new ServerWindowDialog { Parent = this };
            // Centres the server window horizontally, clamped at 0 when it is wider than the
            // scene: a 1024-wide scene and a 600-wide window give x = 212.
            ServerWindow.Location = new Point(System.Math.Max(0, (Size.Width - ServerWindow.Size.Width) / 2), ServerWindow.Location.Y);
            GuildDialog = new GuildDialog { Parent = this };
            GuildTerritoryDialog = new GuildTerritoryDialog { Parent = this };
            WeeklyLeaderboardDialog = new WeeklyLeaderboardDialog { Parent = this, Visible = false };
            InspectDialog = new InspectDialog { Parent = this };
            TransmogifyItemDialog = new TransmogifyItemDialog { Parent = this, Visible = false };
            TransmogifyArmourDialog = new TransmogifyArmourDialog { Parent = this, Visible = false };
            // With no user, User?.Name yields null and the concatenation gives "Welcome, ."
            // instead of throwing.
            ChatDialog.ReceiveChat("Welcome, " + User?.Name + ".", ChatType.System);
            SoundManager.PlayMusic();
        }

        public override void Process()
        {
            // A lost connection goes back to the start, which shows why and connects again.
            if (!Network.Connected)
            {
                // The new login scene takes over before this one is disposed, and the static Scene
                // is cleared so nothing reaches this scene through it.
                ActiveScene = new LoginScene();
                Scene = null;
                // Unhooked because the static event would otherwise keep calling into this
                // disposed scene's server window.
                ServerAdminClient.ResponseReceived -= ServerWindow.OnAdminResponse;
                Dispose();
                return;
            }

            // A timed buff leaves when its time is up.
            if (Buffs.RemoveAll(b => !b.Infinite && !b.Paused && b.Expire <= CMain.Time) > 0) User?.RefreshStats();
            // The overflow panels resize only when their count changes, so a switch made on another panel is passed on.
            if (_expandedBuffs != Settings.ExpandedBuffWindow)
            {
                _expandedBuffs = Settings.ExpandedBuffWindow;
                BuffsDialog2.UpdateWindow();
                BuffsDialog3.UpdateWindow();
            }
            BuffsDialog.Process();
            BuffsDialog2.Process();
            BuffsDialog3.Process();
        }

        public override void ProcessPacket(Packet p)
        {
            // Cases are tried top to bottom, so each guarded case must stay above the unguarded
            // case of the same packet type; a packet that matches no case is ignored.
            switch (p)
            {
                // An empty member list clears the panel instead of setting zero members.
                case S.GroupStatus group when group.Members.Count == 0:
                    GroupStatusPanel.Clear();
                    break;
                case S.GroupStatus group:
                    GroupStatusPanel.SetMembers(group.Members);
                    break;
                case S.ServerAdmin admin:
                    ServerAdminClient.Receive(admin);
                    break;
                case S.Chat chat:
                    ChatDialog.ReceiveChat(chat.Message, ChatType.System);
                    break;
                case S.GuildStatus guild:
                    User.GuildName = guild.GuildName;
                    GuildDialog.Ranks = guild.Ranks;
                    break;
                case S.GuildTerritoryPage page:
                    GuildTerritoryDialog.ShowPage(page.Entries);
                    break;
                case S.WeeklyLeaderboard leaderboard:
                    WeeklyLeaderboardDialog.ReceiveLeaderboard(leaderboard);
                    break;
                case S.PlayerInspect inspect:
                    InspectDialog.ShowInspect(inspect);
                    break;
                case S.TransmogifyInfo transmogify:
                    Credit = transmogify.Credit;
                    // ToArray copies each list into a new array, so later changes to the packet's
                    // lists do not reach these fields.
                    KnownTransmogifyItem = transmogify.Items.ToArray();
                    KnownTransmogifyArmour = transmogify.Armours.ToArray();
                    // Both dialogs get the same text, with the cost left as "-".
                    TransmogifyItemDialog.CreditInfoLabel.Text = TransmogifyArmourDialog.CreditInfoLabel.Text = string.Format("Current Credits: {0}  - Cost to Transmogify : -", Credit);
                    break;
                // With Armour set, the armour dialog opens; otherwise the next case opens the item
                // dialog. Both also show the player's inventory window.
                case S.OpenTransmogify open when open.Armour:
                    TransmogifyArmourDialog.Show();
                    InventoryDialog.Show();
                    break;
                case S.OpenTransmogify:
                    TransmogifyItemDialog.Show();
                    InventoryDialog.Show();
                    break;
                case S.AddBuff add:
                    // A buff replaces any earlier one of the same type. The server's remaining
                    // time becomes an absolute expiry: at CMain.Time 10000 with 3000 remaining, it
                    // expires at 13000, which Process checks unless the buff is infinite or
                    // paused.
                    Buffs.RemoveAll(b => b.Type == add.Type);
                    Buffs.Add(new Buff { Type = add.Type, Infinite = add.Infinite, Paused = add.Paused, Expire = CMain.Time + add.Remaining, Stats = add.Stats });
                    User?.RefreshStats();
                    break;
                case S.RemoveBuff remove:
                    Buffs.RemoveAll(b => b.Type == remove.Type);
                    User?.RefreshStats();
                    break;
                case S.PauseBuff pause:
                    // The expiry is reset from the server's remaining time whether pausing or
                    // resuming, so a resumed buff runs for the time the server reports; no stat
                    // refresh happens here.
                    foreach (Buff buff in Buffs.FindAll(b => b.Type == pause.Type))
                    {
                        buff.Paused = pause.Paused;
                        buff.Expire = CMain.Time + pause.Remaining;
                    }
                    break;
                case S.SetCompass compass:
                    CompassDialog.SetTarget(compass.X, compass.Y, compass.Enabled);
                    break;
                // Without a user the guard fails and no later case matches, so the location is
                // dropped.
                case S.UserLocation location when User != null:
                    User.CurrentLocation = new Point(location.X, location.Y);
                    break;
                case S.UserInformation info:
                    // The Hero flag picks both the object and the bag window to fill; without a
                    // user, a player update is dropped.
                    UserObject owner = info.Hero ? Hero : User;
                    if (owner == null) break;
                    if (info.Hero) HeroClassMode = info.Mode;
                    owner.BaseStats = info.Stats;
                    owner.Inventory = info.Inventory;
                    owner.Equipment = info.Equipment;
                    (info.Hero ? InventoryHeroDialog : InventoryDialog).ShowItems(info.Inventory);
                    // Stats are refreshed only after base stats, inventory and equipment are all
                    // set; then the hero window shows the current mode.
                    owner.RefreshStats();
                    HeroManageDialog.RefreshMode();
                    break;
            }
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            // Every binding is checked, so a key that matches several bindings triggers each of
            // them.
            foreach (KeyBind bind in CMain.InputKeys.Keylist)
            {
                if (!bind.Matches(e.KeyCode, e.Control, CMain.Tilde)) continue;
                if (bind.function == KeybindOptions.WeeklyLeaderboard)
                {
                    WeeklyLeaderboardDialog.Toggle();
                    continue;
                }
                // Functions without a window here map to null and are skipped; a visible window is
                // hidden and a hidden one is shown.
                MirControl window = bind.function switch
                {
                    KeybindOptions.Options => OptionDialog,
                    KeybindOptions.Inventory => InventoryDialog,
                    KeybindOptions.Character => CharacterDialog,
                    KeybindOptions.Hero => HeroManageDialog,
                    _ => null,
                };
                if (window == null) continue;
                if (window.Visible) window.Hide();
                else window.Show();
            }
        }

        /// <summary>Switches the hero to the next mode, tells the server, and shows it in the hero window.</summary>
        public void ChangeHeroMode()
        {
            // Steps to the next HeroClass value and wraps from Taoist back to Warrior, relying on
            // the enum order between them.
            HeroClassMode = HeroClassMode == HeroClass.Taoist ? HeroClass.Warrior : HeroClassMode + 1;
            // The new mode is sent to the server and shown at once, without waiting for a reply.
            Network.Enqueue(new C.ChangeHeroMode { Mode = HeroClassMode });
            HeroManageDialog.RefreshMode();
        }

        /// <summary>Sets the skill mode, true for Ctrl and false for "~", and switches the skill binds to it.</summary>
        public void ChangeSkillMode(bool ctrl)
        {
            // SkillMode stores true for "~", so it is the inverse of ctrl: ChangeSkillMode(true)
            // stores false.
            Settings.SkillMode = !ctrl;
            OptionDialog.ToggleSkillButtons(ctrl);
        }
    }
}
