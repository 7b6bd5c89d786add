/*
 * Builds a tree of controls through Parent and Controls. Draw paints a parent before its children
 * in list order, so later children appear on top. ControlAt searches the children in reverse, so
 * the front-most control wins a click. ActiveControl and MouseControl are static and shared by
 * every control. Dispose tears down the subtree from the end of the list and clears those statics.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Client.MirGraphics;
using Client.MirSounds;

namespace Client.MirControls
{
    /// <summary>
    /// The base of every control: a rectangle placed in its parent, drawn each frame onto the
    /// frame that DXManager holds, and fed mouse events by the active scene.
    /// </summary>
    public class MirControl : IDisposable
    {
        /// <summary>The control the mouse was pressed on; it gets the moves and the release.</summary>
        public static MirControl ActiveControl, MouseControl;

        /// <summary>
        /// List order is the stacking order: the last item is drawn last and hit-tested first.
        /// Change the list through Parent so that _parent stays in step.
        /// </summary>
        public readonly List<MirControl> Controls = new List<MirControl>();

        private MirControl _parent;
        private Size _size;
        private bool _visible = true;

        public Point Location;
        public bool Movable, Sort, NotControl, DrawControlTexture, Border, Enabled = true;
        public Color BackColour = Color.Empty, BorderColour = Color.Black, ForeColour = Color.White;
        public float Opacity = 1F;
        public string Hint;
        public SoundList Sound;
        public bool IsDisposed { get; private set; }

        public event EventHandler Click, DoubleClick, MouseEnter, MouseLeave, BeforeDraw, AfterDraw, SizeChanged;
        public event MouseEventHandler MouseDown, MouseUp, MouseMove, MouseWheel, OnMoving;

        public MirControl Parent
        {
            get { return _parent; }
            set
            {
                // Reparenting removes the control from the old list and appends it to the new one,
                // so it lands on top of its new siblings.
                if (_parent == value) return;
                _parent?.Controls.Remove(this);
                _parent = value;
                _parent?.Controls.Add(this);
            }
        }

        public virtual Size Size
        {
            get { return _size; }
            set
            {
                // SizeChanged fires only when the size actually changes.
                if (_size == value) return;
                _size = value;
                OnSizeChanged();
            }
        }

        protected virtual void OnSizeChanged()
        {
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Shown only while every parent is shown too.</summary>
        public bool Visible
        {
            // Setting Visible to true on a child of a hidden parent still reads false until every
            // ancestor is shown.
            get { return _visible && (_parent == null || _parent.Visible); }
            set { _visible = value; }
        }

        public Point DisplayLocation
        {
            // The location is summed up the chain: a parent at (10,20) with a child at (5,5) gives
            // the child (15,25) on screen.
            get { return _parent == null ? Location : new Point(_parent.DisplayLocation.X + Location.X, _parent.DisplayLocation.Y + Location.Y); }
        }

        public Rectangle DisplayRectangle => new Rectangle(DisplayLocation, Size);

        public virtual void Show() { Visible = true; }
        public virtual void Hide() { Visible = false; }

        public void BringToFront()
        {
            if (_parent == null) return;
            // Moving the control to the end of its parent's list draws it last and hit-tests it
            // first.
            _parent.Controls.Remove(this);
            _parent.Controls.Add(this);
        }

        public virtual bool IsMouseOver(Point p)
        {
            return Visible && DisplayRectangle.Contains(p);
        }

        /// <summary>The front-most control under p: this one, a child, or null.</summary>
        public MirControl ControlAt(Point p)
        {
            // A hidden, NotControl or disposed control hides its whole subtree from hit tests.
            // Children are not clipped to their parent, so a child outside the parent's rectangle
            // can still be hit.
            if (!Visible || NotControl || IsDisposed) return null;
            for (int i = Controls.Count - 1; i >= 0; i--)
            {
                MirControl found = Controls[i].ControlAt(p);
                if (found != null) return found;
            }
            return IsMouseOver(p) ? this : null;
        }

        protected Color Faded(Color colour)
        {
            // Opacity is clamped to 0..1 before scaling alpha, so Opacity 0.5 on alpha 255 gives
            // 127.
            float opacity = Math.Max(0F, Math.Min(1F, Opacity));
            return Color.FromArgb((int)(colour.A * opacity), colour);
        }

        public virtual void Draw()
        {
            if (!Visible || IsDisposed) return;
            BeforeDraw?.Invoke(this, EventArgs.Empty);
            DrawControl();
            for (int i = 0; i < Controls.Count; i++)
                Controls[i].Draw();
            AfterDraw?.Invoke(this, EventArgs.Empty);
        }

        protected internal virtual void DrawControl()
        {
            Graphics g = DXManager.Graphics;
            // The background is filled only when DrawControlTexture is set and the colour is not
            // fully transparent.
            if (DrawControlTexture && BackColour.A > 0)
                using (SolidBrush brush = new SolidBrush(Faded(BackColour)))
                    g.FillRectangle(brush, DisplayRectangle);
            DrawBorder();
        }

        protected void DrawBorder()
        {
            if (!Border) return;
            using Pen pen = new Pen(Faded(BorderColour));
            Rectangle r = DisplayRectangle;
            // DrawRectangle paints the right and bottom edges at x+width and y+height, so
            // subtracting 1 keeps the border inside the control.
            DXManager.Graphics.DrawRectangle(pen, r.X, r.Y, r.Width - 1, r.Height - 1);
        }

        public virtual void OnMouseDown(MouseEventArgs e)
        {
            ActiveControl = this;
            // Every Sort control from this one up to the root moves to the end of its parent's
            // list. ActiveControl is set even when the control is disabled.
            for (MirControl c = this; c != null; c = c._parent)
                if (c.Sort) c.BringToFront();
            if (Enabled) MouseDown?.Invoke(this, e);
        }

        public virtual void OnMouseMove(MouseEventArgs e, Point delta)
        {
            // The drag uses the delta that CMain.OnMouseMove computes, and only while this control
            // holds the press with the left button.
            if (Movable && ActiveControl == this && e.Button == MouseButtons.Left)
            {
                Location = new Point(Location.X + delta.X, Location.Y + delta.Y);
                OnMoving?.Invoke(this, e);
            }
            if (Enabled) MouseMove?.Invoke(this, e);
        }

        public virtual void OnMouseUp(MouseEventArgs e, bool over)
        {
            if (!Enabled) return;
            MouseUp?.Invoke(this, e);
            // over tells whether the release was on this control. The IsDisposed check stops a
            // click on a control that a MouseUp handler has just disposed.
            if (!over || IsDisposed) return;
            if (Sound != SoundList.None) SoundManager.PlaySound(Sound);
            Click?.Invoke(this, e);
        }

        public void OnDoubleClick(MouseEventArgs e) { if (Enabled) DoubleClick?.Invoke(this, e); }
        public void OnMouseWheel(MouseEventArgs e) { if (Enabled) MouseWheel?.Invoke(this, e); }
        public void OnMouseEnter() { MouseEnter?.Invoke(this, EventArgs.Empty); }
        public void OnMouseLeave() { MouseLeave?.Invoke(this, EventArgs.Empty); }

        public virtual void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            // Each child's Dispose sets its Parent to null, which removes it from this list, so
            // the count drops on every pass.
            while (Controls.Count > 0)
                Controls[Controls.Count - 1].Dispose();
            Parent = null;
            // The statics are cleared so that later mouse events are not routed to a disposed
            // control.
            if (ActiveControl == this) ActiveControl = null;
            if (MouseControl == this) MouseControl = null;
        }
    }
}
