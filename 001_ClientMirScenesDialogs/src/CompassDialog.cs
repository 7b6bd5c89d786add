/*
 * Points the local user toward a chosen map cell. SetTarget arms tracking and shows the label. On
 * each draw, the BeforeDraw handler rebuilds the text from the user's current cell, and then the
 * AfterDraw handler paints a dotted arrow beside the label. Both handlers share the Tracking and
 * Target fields. Tracking turns itself off once the user is within two cells of the target.
 */
using System;
using System.Drawing;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirObjects;
using SharedColor = System.Drawing.Color;
using SharedPoint = System.Drawing.Point;
using SharedRectangle = System.Drawing.Rectangle;

namespace Client.MirScenes.Dialogs
{
    // Label that names a compass direction and distance toward a target cell,
    // plus a simple on-screen arrow. It reads the target and current cell fresh
    // every draw, so it follows the player live.
    public sealed class CompassDialog : MirLabel
    {
        /// <summary>
        /// Cleared both by SetTarget with enabled false and by RefreshHeading on arrival; while
        /// false, the label stays hidden.
        /// </summary>
        public bool Tracking;
        public SharedPoint Target;

        public CompassDialog()
        {
            AutoSize = true;
            ForeColour = SharedColor.Gold;
            OutLine = true;
            OutLineColour = SharedColor.Black;
            Location = new SharedPoint(8, 40);
            Visible = false;
            NotControl = true;

            // RefreshHeading runs before painting so Text and Visible are settled first, and the
            // arrow drawn afterwards can use the label's resulting size.
            BeforeDraw += (o, e) => RefreshHeading();
            AfterDraw += (o, e) => DrawArrow();
        }

        /// <summary>
        /// Target is overwritten even when enabled is false, but nothing reads it until tracking is
        /// enabled again.
        /// </summary>
        public void SetTarget(int x, int y, bool enabled)
        {
            Tracking = enabled;
            Target = new SharedPoint(x, y);
            Visible = enabled;
        }

        private void RefreshHeading()
        {
            if (!Tracking || MapObject.User == null)
            {
                Visible = false;
                return;
            }

            SharedPoint current = MapObject.User.CurrentLocation;
            int dx = Target.X - current.X;
            int dy = Target.Y - current.Y;
            // Chebyshev distance, so a diagonal step counts as one cell: dx 5 and dy -3 give 5.
            int distance = Math.Max(Math.Abs(dx), Math.Abs(dy));

            // Within two cells counts as arrived; clearing Tracking keeps the compass off until
            // SetTarget is called again.
            if (distance <= 2)
            {
                Tracking = false;
                Visible = false;
                return;
            }

            // For dx 5 and dy -3 this reads "Compass NE 5".
            Text = "Compass " + Heading(dx, dy) + " " + distance.ToString();
            Visible = true;
        }

        private void DrawArrow()
        {
            // Checking Visible skips the arrow on the frame where RefreshHeading has just hidden
            // the label.
            if (!Visible || !Tracking || MapObject.User == null || DXManager.RadarTexture == null) return;

            SharedPoint current = MapObject.User.CurrentLocation;
            int dx = Target.X - current.X;
            int dy = Target.Y - current.Y;
            // A zero offset has no direction to point in.
            if (dx == 0 && dy == 0) return;

            // Heading treats negative dy as north, the same way screen y runs, so the map offset
            // is used as a screen angle without flipping its sign.
            double angle = Math.Atan2(dy, dx);
            // The arrow starts 10 px right of the label's right edge, level with its vertical
            // middle.
            float startX = DisplayLocation.X + Size.Width + 10;
            float startY = DisplayLocation.Y + (Size.Height / 2f);

            //a row of dots along the angle, pointing toward the target
            for (int step = 0; step <= 14; step += 3)
            {
                // Steps 0, 3, 6, 9 and 12 give five 2×2 dots reaching 12 px out along the angle.
                float pointX = startX + (float)(Math.Cos(angle) * step);
                float pointY = startY + (float)(Math.Sin(angle) * step);
                DXManager.Sprite.Draw(DXManager.RadarTexture, new SharedRectangle(0, 0, 2, 2), new SlimDX.Vector3(0F, 0F, 0F), new SlimDX.Vector3(pointX, pointY, 0F), SharedColor.Gold);
            }
        }

        /// <summary>
        /// The vertical letter comes first, so dx -1 and dy 1 give "SW", dx 0 and dy -4 give "N",
        /// and only a zero offset gives "here".
        /// </summary>
        private static string Heading(int dx, int dy)
        {
            string vertical = dy < 0 ? "N" : (dy > 0 ? "S" : string.Empty);
            string horizontal = dx > 0 ? "E" : (dx < 0 ? "W" : string.Empty);

            if (vertical.Length == 0)
            {
                return horizontal.Length == 0 ? "here" : horizontal;
            }

            return vertical + horizontal;
        }
    }
}
