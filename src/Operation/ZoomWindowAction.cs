/*
 * Lets the user drag a zoom rectangle. MouseDown with the left button records the anchor,
 * MouseMove tracks the opposite corner and redraws the action layer, and Draw outlines the
 * rectangle. MouseUp then passes the normalized corners to the canvas and completes. point1 being
 * set marks a drag in progress, and Escape or Terminate clears it and reports a terminated
 * completion.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Gsi.Framework.Shapes;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;

namespace ZalmeFen.Controls.ControlCanvas.Operation
{
    /// <summary>
    /// Zooms the view to a rectangle dragged with the left button.
    /// </summary>
    public class ZoomWindowAction : IAction
    {
        public event EventHandler<ActionResultEventArgs> ActionCompleted;

        private IActionReceiver iActReceiver;
        /// <summary>
        /// point1 is the press point and point2 the moving corner. point1 is null when no drag is
        /// in progress, and point2 is only read while point1 is set.
        /// </summary>
        private GsiPoint point1, point2;

        public void Draw(IShapeDraw graphics)
        {
            if (point1 != null)
            {
                // Min and max turn the two corners into minX, minY, maxX, maxY whichever way the
                // drag went.
                graphics.DrawNonDashedRectangle(Math.Min(point1.X, point2.X), Math.Min(point1.Y, point2.Y), Math.Max(point1.X, point2.X), Math.Max(point1.Y, point2.Y),
                    iActReceiver.Environment.SelectionWindowBorderColorInsideShapes, iActReceiver.Environment.SelectionWindowBackgroundColorInsideShapes);
            }
        }

        public void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
        {
        }

        public void Initialize(IActionReceiver actReceiver)
        {
            if (actReceiver == null)
                throw new ArgumentNullException("actReceiver");

            iActReceiver = actReceiver;
        }

        public void KeyDown(CanvasKeyEventArgs keyEventArgs)
        {
            if (keyEventArgs.KeyCode == Keys.Escape)
            {
                keyEventArgs.Handled = true;
                Terminate();
            }
        }

        public void KeyUp(CanvasKeyEventArgs keyEventArgs)
        {
        }

        public void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs.Button == MouseButtons.Left)
            {
                // Both corners start at the press point, so the first Draw shows a zero-size
                // rectangle. They are separate objects because Copy later changes point2 in place.
                point1 = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
                point2 = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
                mouseEventArgs.Handled = true;
            }
        }

        public void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if (point1 != null)
            {
                point2.Copy(mouseEventArgs.X, mouseEventArgs.Y);
                mouseEventArgs.Handled = true;
                iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
            }
        }

        public void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
            // A release with no left-button drag in progress is left unhandled for others.
            if (point1 == null || mouseEventArgs.Button != MouseButtons.Left)
            {
                return;
            }
            // The receiver must also implement ICanvas for the zoom call below; otherwise the cast
            // throws.
            point2.Copy(mouseEventArgs.X, mouseEventArgs.Y);
            mouseEventArgs.Handled = true;
            // The canvas fits the view to the rectangle; a zero-size rectangle leaves the view as it is.
            ((ICanvas)iActReceiver).ZoomRectangle(new GsiPoint(Math.Min(point1.X, point2.X), Math.Min(point1.Y, point2.Y)),
                new GsiPoint(Math.Max(point1.X, point2.X), Math.Max(point1.Y, point2.Y)));
            // The drag is cleared before completion is raised, so Draw no longer outlines the
            // rectangle.
            point1 = null;
            ActionCompleted?.Invoke(this, new ActionResultEventArgs());
        }

        public void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        public void Terminate()
        {
            // This clears any drag, redraws to remove the outline and reports the action as
            // terminated rather than completed.
            point1 = null;
            iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
            ActionCompleted?.Invoke(this, new ActionResultEventArgs(terminated: true));
        }
    }
}
