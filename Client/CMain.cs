using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirScenes;

namespace Client
{
    /// <summary>
    /// The game window. Each turn of its loop updates Time, hands the network's packets to the
    /// active scene, processes the scene and repaints it through a back buffer.
    /// </summary>
    public class CMain : Form
    {
        private static readonly Stopwatch Timer = Stopwatch.StartNew();

        /// <summary>Milliseconds since the client started.</summary>
        public static long Time;
        /// <summary>The mouse in the window's client coordinates.</summary>
        public static Point MPoint;
        public static KeyBindSettings InputKeys = new KeyBindSettings();
        /// <summary>Whether the "~" key is held.</summary>
        public static bool Tilde;

        private readonly Bitmap _buffer;
        /// <summary>Holds the keyboard while no text box does: a text box keeps the keys until it loses the focus.</summary>
        private readonly Button _keys = new Button { Location = new Point(-10, -10), Size = new Size(1, 1), TabStop = false };
        private readonly System.Windows.Forms.Timer _loop = new System.Windows.Forms.Timer { Interval = 16 };

        public CMain()
        {
            Text = "Game Client - " + Settings.AccountID;
            ClientSize = new Size(Settings.ScreenWidth, Settings.ScreenHeight);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            KeyPreview = true;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.Opaque, true);
            _buffer = new Bitmap(Settings.ScreenWidth, Settings.ScreenHeight);
            Controls.Add(_keys);

            MirScene.ActiveScene = new LoginScene();
            _loop.Tick += (o, e) => Loop();
            _loop.Start();
        }

        private void Loop()
        {
            Time = Timer.ElapsedMilliseconds;
            Network.Process();
            MirScene.ActiveScene?.Process();
            MirTextBox.SyncAll();
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Graphics g = Graphics.FromImage(_buffer))
            {
                DXManager.Graphics = g;
                g.Clear(Color.Black);
                MirScene.ActiveScene?.Draw();
                DXManager.Graphics = null;
            }
            e.Graphics.DrawImageUnscaled(_buffer, 0, 0);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A click outside the text boxes takes the keys back from them.
            ActiveControl = _keys;
            MPoint = e.Location;
            MirScene.ActiveScene?.HandleMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            Point delta = new Point(e.X - MPoint.X, e.Y - MPoint.Y);
            MPoint = e.Location;
            MirScene.ActiveScene?.HandleMouseMove(e, delta);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            MPoint = e.Location;
            MirScene.ActiveScene?.HandleMouseUp(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            MirScene.ActiveScene?.HandleMouseDoubleClick(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            MirScene.ActiveScene?.HandleMouseWheel(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Oemtilde) Tilde = true;
            // Keys typed into a text box stay there.
            if (ActiveControl is TextBox) return;
            MirScene.ActiveScene?.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Oemtilde) Tilde = false;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _loop.Stop();
            Network.Disconnect();
            base.OnFormClosed(e);
        }
    }
}
