/*
 * Inserts one delay marker at a point the user picks on the canvas. Initialize creates a
 * PointGettingAction, pushes it onto the receiver and subscribes to it. While that action runs,
 * MouseMove repaints the action layers so Draw shows the delay bitmap at the current acquired
 * point. When the point action completes it is removed. Unless it was terminated, a Delay shape
 * with start and end at that point is added between issuing and returning an undo token, made the
 * sole selection, and ActionCompleted is raised. Terminate cancels the point action and reports
 * completion with the termination flag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Gsi.Framework.Factory;
using Gsi.Framework.Shapes;
using Gsi.Framework.UndoRedo;
using Gsi.Framework.Util;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.GettingAction;
using ZalmeFen.Controls.ControlCanvas.Factory;

namespace ZalmeFen.Controls.ControlCanvas.Insert
{
    public class DelayInsertingAction : IAction
    {
        /// <summary>
        /// Set by Initialize and used by every later member, so no member except Initialize may run
        /// first.
        /// </summary>
        private IActionReceiver     iActReceiver;
        /// <summary>
        /// Supplies AcquiredPoint both for the live preview in Draw and for the shape finally
        /// added.
        /// </summary>
        private PointGettingAction  pointGettingAction;

        public event EventHandler<ActionResultEventArgs> ActionCompleted;

        /// <summary>
        /// The point action is removed before the termination check, so it leaves the receiver
        /// whether a point was picked or the pick was cancelled.
        /// </summary>
        private void pointGettingAction_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            iActReceiver.RemoveAction(pointGettingAction);

            // A cancelled pick adds no shape and raises nothing here; Terminate raises the
            // cancelled completion itself.
            if(args.TerminationOccurred)
            {
                return;
            }

            // The marker is placed at the acquired point, as the preview is.
            GsiDelay delay = ShapeFactory.CreateShape(GsiShapeType.Delay) as GsiDelay;
            // Start and end are the same point, so the marker has no extent; Draw places its
            // bitmap at StartPoint.
            delay.StartPoint = pointGettingAction.AcquiredPoint.Clone();
            delay.EndPoint = pointGettingAction.AcquiredPoint.Clone();

            // Adding the shape between issuing and returning a token for this canvas groups the
            // addition under the "delay Insert" label.
            ActionToken token = iActReceiver.UndoRedoStack.IssueNewToken(iActReceiver.CanvasId, "delay Insert");
            iActReceiver.AddNewShapes(delay);
            iActReceiver.UndoRedoStack.ReturnToken(token);

            // Clearing first makes the new delay the only selected shape.
            iActReceiver.ClearSelectedShapes();
            iActReceiver.AddToSelectedShapes(delay);

            if(ActionCompleted != null)
            {
                ActionCompleted(this, new ActionResultEventArgs());
            }
        }

        #region ActionInterface

        /// <summary>
        /// 현재 마우스 위치에 딜레이 이미지를 그림
        /// </summary>
        public void Draw(IShapeDraw graphics)
        {
            // A throwaway Delay shape holds the acquired point, and a new Bitmap is built from the
            // delay resource on every repaint and drawn at that point.
            graphics.SetDrawingColor(iActReceiver.Environment.InsertingShapeColor);

            GsiDelay delay = ShapeFactory.CreateShape(GsiShapeType.Delay) as GsiDelay;
            delay.StartPoint = pointGettingAction.AcquiredPoint;
            delay.EndPoint = pointGettingAction.AcquiredPoint;
            graphics.DrawImage(
                new System.Drawing.Bitmap(ZalmeFen.Controls.ControlCanvas.Properties.LocalizingResources.delay),
                delay.StartPoint.X, delay.StartPoint.Y);
        }

        public void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
        {
        }

        /// <summary>
        /// Action 초기화
        /// </summary>
        public void Initialize(IActionReceiver actReceiver)
        {
            if(actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }

            iActReceiver = actReceiver;

            // The point action is created, given its tooltip, pushed and subscribed before its own
            // Initialize runs.
            pointGettingAction = iActReceiver.CreatePointGettingAction();
            pointGettingAction.Tooltip = iActReceiver.GetLocalizeString("LaserSleepTooltip");

            iActReceiver.PushAction(pointGettingAction);
            pointGettingAction.ActionCompleted += pointGettingAction_ActionCompleted;
            pointGettingAction.Initialize(iActReceiver);
        }

        public void KeyDown(CanvasKeyEventArgs keyEventArgs)
        {
        }

        public void KeyUp(CanvasKeyEventArgs keyEventArgs)
        {
        }

        /// <summary>
        /// Marks left-button presses as handled and leaves other buttons for other handlers; the
        /// point itself is taken by the point action.
        /// </summary>
        public void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
            if(mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            if(mouseEventArgs.Button != MouseButtons.Left)
            {
                return;
            }

            mouseEventArgs.Handled = true;
        }

        /// <summary>
        /// Repainting only the action layers on every move lets Draw follow the acquired point
        /// without redrawing stored shapes.
        /// </summary>
        public void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if(mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
            mouseEventArgs.Handled = true;
        }

        public void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        public void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        /// <summary>
        /// Order matters: the point action is cancelled first, then completion is reported with the
        /// termination flag, then the preview is cleared by repainting the action layers.
        /// </summary>
        public void Terminate()
        {
            pointGettingAction.Terminate();

            if(ActionCompleted != null)
            {
                ActionCompleted(this, new ActionResultEventArgs(true));
            }

            iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
        }
        #endregion
    }
}
