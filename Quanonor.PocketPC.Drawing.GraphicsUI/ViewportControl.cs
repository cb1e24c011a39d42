/*
 * Turns DrawableControl into a drag-to-pan view over a ViewportDrawable target. Pressing records
 * the pointer position. Each move while pressed shifts Viewport.Offset by the opposite of the
 * pointer's movement since the last event and records the new position, and releasing ends the
 * drag.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Quanonor.PocketPC.Drawing.GraphicsUI
{
    public class ViewportControl : DrawableControl
    {
        private bool _isMouseDown;
        private Point _previousMousePosition;

        public ViewportControl()
        {
            _isMouseDown = false;
            _previousMousePosition = Point.Empty;

        }

        public override IDrawable Target
        {
            get
            {
                return base.Target;
            }
            set
            {
                // Null is still accepted, and it clears the target through the base setter.
                if (value != null && !(value is ViewportDrawable))
                {
                    throw new ArgumentException("value must be of type ViewportDrawable", "value");
                }

                base.Target = value;
            }
        }

        protected virtual ViewportDrawable Viewport
        {
            get
            {
                return (ViewportDrawable)Target;
            }
        }

        protected bool IsMouseDown
        {
            get
            {
                return _isMouseDown;
            }
            set
            {
                _isMouseDown = value;
            }
        }

        protected Point PreviousMousePosition
        {
            get
            {
                return _previousMousePosition;
            }
            set
            {
                _previousMousePosition = value;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The drag state is recorded before base.OnMouseDown, so MouseDown handlers already
            // see the drag as started.
            IsMouseDown = true;
            PreviousMousePosition = new Point(e.X, e.Y);

            base.OnMouseDown (e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (IsMouseDown)
            {
                Point offset = Viewport.Offset;
                // Subtracts the current position from the previous one: a drag from (100, 100) to
                // (90, 105) adds (10, -5) to the offset.
                offset.Offset(PreviousMousePosition.X - e.X, PreviousMousePosition.Y - e.Y);
                Viewport.Offset = offset;
                // Storing the new position makes each move apply only the distance since the last
                // event, not since the press.
                PreviousMousePosition = new Point(e.X, e.Y);
            }

            base.OnMouseMove (e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            IsMouseDown = false;
            PreviousMousePosition = Point.Empty;

            base.OnMouseUp (e);
        }
    }
}
