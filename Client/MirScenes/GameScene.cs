using Client.MirNetwork;
using Client.MirObjects;
using Client.MirScenes.Dialogs;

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

        public readonly ChatDialog ChatDialog;

        public GameScene()
        {
            ChatDialog = new ChatDialog { Parent = this };
            ChatDialog.ReceiveChat("Welcome, " + User?.Name + ".", ChatType.System);
        }

        public override void Process()
        {
            // A lost connection goes back to the start, which shows why and connects again.
            if (!Network.Connected)
            {
                ActiveScene = new LoginScene();
                Scene = null;
                Dispose();
            }
        }
    }
}
