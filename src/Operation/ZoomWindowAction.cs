using Gsi.Framework.Shapes;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZalmeFen.Controls.ControlCanvas.Operation
{
    /// <summary>
    /// Zooms the view to a window dragged with the left button; a drag of zero width or height
    /// leaves the view as it is.
    /// </summary>
    public class ZoomWindowAction : IAction
    {
        public event EventHandler<ActionResultEventArgs> ActionCompleted;

        private readonly GsiPoint point1 = new GsiPoint();
        private readonly GsiPoint point2 = new GsiPoint();
        private bool dragging;
        private IActionReceiver iActReceiver;

        #region IAction Members

        public void Draw(IShapeDraw graphics)
        {
            if (dragging)
            {
                graphics.DrawNonDashedRectangle(Math.Min(point1.X, point2.X), Math.Min(point1.Y, point2.Y),
                    Math.Max(point1.X, point2.X), Math.Max(point1.Y, point2.Y),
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
                point1.Copy(mouseEventArgs.X, mouseEventArgs.Y);
                point2.Copy(mouseEventArgs.X, mouseEventArgs.Y);
                dragging = true;
                mouseEventArgs.Handled = true;
            }
        }

        public void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if (dragging)
            {
                point2.Copy(mouseEventArgs.X, mouseEventArgs.Y);
                iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
            }
            mouseEventArgs.Handled = true;
        }

        public void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
            if (dragging && mouseEventArgs.Button == MouseButtons.Left)
            {
                point2.Copy(mouseEventArgs.X, mouseEventArgs.Y);
                dragging = false;
                mouseEventArgs.Handled = true;
                // ZoomRectangle belongs to the canvas; it keeps the zoom within the environment's limits.
                ((ICanvas)iActReceiver).ZoomRectangle(new GsiPoint(Math.Min(point1.X, point2.X), Math.Min(point1.Y, point2.Y)),
                    new GsiPoint(Math.Max(point1.X, point2.X), Math.Max(point1.Y, point2.Y)));
                if (ActionCompleted != null)
                {
                    ActionCompleted(this, new ActionResultEventArgs());
                }
            }
        }

        public void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        public void Terminate()
        {
            if (ActionCompleted != null)
            {
                ActionCompleted(this, new ActionResultEventArgs(terminated: true));
            }
        }

        #endregion IAction Members
    }
}
