using System.Drawing;
using System.Windows.Forms;
using Client.Admin;
using Client.MirNetwork;
using Client.MirObjects;
using Client.MirScenes.Dialogs;
using Client.MirSounds;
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
        public static UserObject User => MapObject.User;
        /// <summary>Until when another inspect request waits.</summary>
        public static long InspectTime;

        public readonly ChatDialog ChatDialog;
        public readonly GroupStatusPanel GroupStatusPanel;
        public readonly OptionDialog OptionDialog;
        public readonly ServerWindowDialog ServerWindow;
        public readonly GuildDialog GuildDialog;
        public readonly GuildTerritoryDialog GuildTerritoryDialog;
        public readonly WeeklyLeaderboardDialog WeeklyLeaderboardDialog;
        public readonly InspectDialog InspectDialog;

        public GameScene()
        {
            ChatDialog = new ChatDialog { Parent = this };
            GroupStatusPanel = new GroupStatusPanel { Parent = this };
            OptionDialog = new OptionDialog { Parent = this, Visible = false };
            // Hidden until the server opens it; drawn as a child so that its polling runs.
            ServerWindow = new ServerWindowDialog { Parent = this };
            ServerWindow.Location = new Point(System.Math.Max(0, (Size.Width - ServerWindow.Size.Width) / 2), ServerWindow.Location.Y);
            GuildDialog = new GuildDialog { Parent = this };
            GuildTerritoryDialog = new GuildTerritoryDialog { Parent = this };
            WeeklyLeaderboardDialog = new WeeklyLeaderboardDialog { Parent = this, Visible = false };
            InspectDialog = new InspectDialog { Parent = this };
            ChatDialog.ReceiveChat("Welcome, " + User?.Name + ".", ChatType.System);
            SoundManager.PlayMusic();
        }

        public override void Process()
        {
            // A lost connection goes back to the start, which shows why and connects again.
            if (!Network.Connected)
            {
                ActiveScene = new LoginScene();
                Scene = null;
                ServerAdminClient.ResponseReceived -= ServerWindow.OnAdminResponse;
                Dispose();
            }
        }

        public override void ProcessPacket(Packet p)
        {
            switch (p)
            {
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
            }
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            foreach (KeyBind bind in CMain.InputKeys.Keylist)
            {
                if (!bind.Matches(e.KeyCode, e.Control, CMain.Tilde)) continue;
                if (bind.function == KeybindOptions.Options)
                {
                    if (OptionDialog.Visible) OptionDialog.Hide();
                    else OptionDialog.Show();
                }
                else if (bind.function == KeybindOptions.WeeklyLeaderboard)
                    WeeklyLeaderboardDialog.Toggle();
            }
        }

        /// <summary>Sets the skill mode, true for Ctrl and false for "~", and switches the skill binds to it.</summary>
        public void ChangeSkillMode(bool ctrl)
        {
            Settings.SkillMode = !ctrl;
            OptionDialog.ToggleSkillButtons(ctrl);
        }
    }
}
