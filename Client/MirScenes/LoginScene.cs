/*
 * Drives the login as a frame-polled sequence. The constructor connects, and Process sends the
 * login once the connection is up, or shows the failure and reconnects after a delay.
 * ProcessPacket reacts to each server reply by showing the outcome or asking to start the
 * account's first character. When the game starts, it creates the player's UserObject under the
 * remembered name, makes a new GameScene active and disposes itself.
 */
using System.Drawing;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirNetwork;
using Client.MirObjects;
using C = ClientPackets;
using S = ServerPackets;

namespace Client.MirScenes
{
    /// <summary>
    /// The start: connects, logs in with the account in the settings and starts its first
    /// character, then shows the game scene. It draws only a line that tells how far it got, or why
    /// it stopped.
    /// </summary>
    public sealed class LoginScene : MirScene
    {
        /// <summary>
        /// Wait before reconnecting, in the same units as CMain.Time.
        /// </summary>
        private const long RetryDelay = 5000;

        private readonly MirLabel _status;
        /// <summary>
        /// Set once the login is queued, so Process sends it only once per connection; Connect
        /// clears it.
        /// </summary>
        private bool _loginSent;
        /// <summary>
        /// Zero means no retry is scheduled yet.
        /// </summary>
        private long _retryTime;
        /// <summary>
        /// Kept from LoginSuccess because only Result is read from the StartGame reply.
        /// </summary>
        private string _characterName;

        public LoginScene()
        {
            _status = new MirLabel
            {
                Parent = this,
                Location = new Point(0, Size.Height / 2 - 20),
                Size = new Size(Size.Width, 40),
                Font = new Font(Settings.FontName, 10F),
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak,
                NotControl = true
            };
            Connect();
        }

        private void Connect()
        {
            _loginSent = false;
            _status.Text = string.Format("Connecting to {0}:{1}...", Settings.IPAddress, Settings.Port);
            Network.Connect();
        }

        public override void Process()
        {
            if (Network.Connected && !_loginSent)
            {
                _loginSent = true;
                _status.Text = "Logging in as " + Settings.AccountID + "...";
                Network.Enqueue(new C.Login { AccountID = Settings.AccountID, Password = Settings.Password });
            }
            else if (!Network.Connected && Network.Failure != null)
            {
                // The reason stays on screen, and the connection is tried again every few seconds.
                if (_retryTime == 0)
                {
                    // On the first failed frame, the retry is scheduled and the reason shown; a
                    // failure seen at time 2000 reconnects at 7000.
                    _retryTime = CMain.Time + RetryDelay;
                    _status.Text = string.Format("Cannot connect to {0}:{1}: {2}", Settings.IPAddress, Settings.Port, Network.Failure);
                }
                else if (CMain.Time >= _retryTime)
                {
                    // Cleared before reconnecting, so a later failure schedules a fresh wait.
                    _retryTime = 0;
                    Connect();
                }
            }
        }

        public override void ProcessPacket(Packet p)
        {
            switch (p)
            {
                case S.Login login:
                    // Result 1 is reported as a wrong password; any other result is shown by its
                    // number.
                    _status.Text = login.Result == 1 ? "Login failed: wrong password for " + Settings.AccountID + "." : "Login failed (result " + login.Result + ").";
                    break;
                case S.LoginBanned banned:
                    _status.Text = string.Format("Login failed: {0} is banned until {1:yyyy-MM-dd HH:mm}. Reason: {2}", Settings.AccountID, banned.ExpiryDate, banned.Reason);
                    break;
                case S.LoginSuccess success when success.Characters.Count == 0:
                    _status.Text = "Login failed: the account has no character.";
                    break;
                case S.LoginSuccess success:
                    // Only the first character in the list is ever started.
                    _characterName = success.Characters[0].Name;
                    _status.Text = "Starting " + _characterName + "...";
                    Network.Enqueue(new C.StartGame { CharacterIndex = success.Characters[0].Index });
                    break;
                case S.StartGame start when start.Result == 1:
                    MapObject.User = new UserObject { Name = _characterName };
                    // GameScene's constructor reads MapObject.User, so the user must be set before
                    // it runs.
                    ActiveScene = GameScene.Scene = new GameScene();
                    Dispose();
                    break;
                case S.StartGame start:
                    _status.Text = "The server did not start the game (result " + start.Result + ").";
                    break;
            }
        }
    }
}
