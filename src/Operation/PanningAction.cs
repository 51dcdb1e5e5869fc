/*
 * Pans the canvas viewport by dragging with the left or middle button. A press records the pointer
 * position and the current view origin, switches to a closed-hand cursor and turns off the layer
 * bitmap. Each move while pressed recomputes the origin from the press point and redraws the shape
 * layers. Release applies the final offset, restores the bitmap and the cursor saved in
 * Initialize, and raises ActionCompleted. Escape or Terminate during a drag puts the origin back
 * where it was at the press, so an aborted drag leaves the view as it was. Initialize must run
 * first because the handlers use the receiver it stores.
 */
using Gsi.Framework.Shapes;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZalmeFen.Controls.ControlCanvas.Operation
{
    public class PanningAction : IAction
    {
        public event EventHandler<ActionResultEventArgs> ActionCompleted;

        private IActionReceiver iActReceiver;

        /// <summary>
        /// Pointer position at the press; it is not updated while the drag goes on.
        /// </summary>
        private GsiPoint panPreviousPoint;

        private enum PanningStatus
        {
            None,
            MouseDownHappend,
        }

        private PanningStatus status;

        /// <summary>
        /// View origin saved at the press so Terminate can undo an unfinished pan.
        /// </summary>
        private float originalViewOriginalX;
        private float originalViewOriginalY;

        /// <summary>
        /// Cursor in use before the action started, put back on release and on Terminate.
        /// </summary>
        private Cursor oldCursor;

        public PanningAction()
        {
            panPreviousPoint = new GsiPoint();
            status = PanningStatus.None;
        }

        public void Draw(IShapeDraw graphics)
        {
        }

        public void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
        {
        }

        public void Initialize(IActionReceiver actReceiver)
        {
            if (actReceiver == null)
                throw new ArgumentNullException("actReceiver");

            iActReceiver = actReceiver;

            oldCursor = iActReceiver.CanvasCursor;

            iActReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.OpenHand);
        }

        public void KeyDown(CanvasKeyEventArgs keyEventArgs)
        {
            if (keyEventArgs == null)
                throw new ArgumentNullException("keyEventArgs");

            if (keyEventArgs.KeyCode == Keys.Escape)
            {
                Terminate();
            }
            // Every key is marked handled while panning, not only Escape.
            keyEventArgs.Handled = true;
        }

        public void KeyUp(CanvasKeyEventArgs keyEventArgs)
        {
            if (keyEventArgs == null)
                throw new ArgumentNullException("keyEventArgs");

            keyEventArgs.Handled = true;
        }

        public void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
                throw new ArgumentNullException("mouseEventArgs");

            if (mouseEventArgs.Button == MouseButtons.Left || mouseEventArgs.Button == MouseButtons.Middle)
            {
                status = PanningStatus.MouseDownHappend;

                iActReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.ClosedHand);

                panPreviousPoint.Copy(mouseEventArgs.X, mouseEventArgs.Y);

                // The layer bitmap stays off for the whole drag and is turned back on only on
                // release or Terminate.
                iActReceiver.UseLayerBitmap = false;

                originalViewOriginalX = iActReceiver.ViewOriginX;
                originalViewOriginalY = iActReceiver.ViewOriginY;

                mouseEventArgs.Handled = true;
            }
        }

        public void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
                throw new ArgumentNullException("mouseEventArgs");

            if (status == PanningStatus.MouseDownHappend)
            {
                // The new origin is the current origin shifted by the press point minus the
                // pointer: origin 100, press at X 50 and pointer at X 40 give 110.
                float panDeltaX = iActReceiver.ViewOriginX - mouseEventArgs.X + panPreviousPoint.X;
                float panDeltaY = iActReceiver.ViewOriginY - mouseEventArgs.Y + panPreviousPoint.Y;

                iActReceiver.UpdateViewport(panDeltaX, panDeltaY, iActReceiver.ZoomFactor);

                iActReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
            }

            mouseEventArgs.Handled = true;
        }

        public void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
                throw new ArgumentNullException("mouseEventArgs");

            // Releasing any button other than the two that start a drag is ignored and leaves the
            // drag running.
            if (status == PanningStatus.MouseDownHappend && (mouseEventArgs.Button == MouseButtons.Left || mouseEventArgs.Button == MouseButtons.Middle))
            {
                float panDeltaX = iActReceiver.ViewOriginX - mouseEventArgs.X + panPreviousPoint.X;
                float panDeltaY = iActReceiver.ViewOriginY - mouseEventArgs.Y + panPreviousPoint.Y;

                iActReceiver.UpdateViewport(panDeltaX, panDeltaY, iActReceiver.ZoomFactor);

                iActReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);

                iActReceiver.UseLayerBitmap = true;

                status = PanningStatus.None;

                iActReceiver.CanvasCursor = oldCursor;

                if (ActionCompleted != null)
                {
                    ActionCompleted(this, new ActionResultEventArgs());
                }

                mouseEventArgs.Handled = true;
            }
        }

        public void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
                throw new ArgumentNullException("mouseEventArgs");

            // Wheel events are marked handled and otherwise ignored.
            mouseEventArgs.Handled = true;
        }

        public void Terminate()
        {
            // Only a drag in progress is rolled back; without one, only the cursor is restored and
            // the termination reported.
            if(status == PanningStatus.MouseDownHappend)
            {
                iActReceiver.UpdateViewport(originalViewOriginalX, originalViewOriginalY, iActReceiver.ZoomFactor);

                iActReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);

                iActReceiver.UseLayerBitmap = true;

                status = PanningStatus.None;
            }

            iActReceiver.CanvasCursor = oldCursor;

            if (ActionCompleted != null)
            {
                ActionCompleted(this, new ActionResultEventArgs(terminated:true));
            }
        }
    }
}
