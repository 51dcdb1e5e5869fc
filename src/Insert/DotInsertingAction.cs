/*
 * Inserts one dot at a point the user picks. Initialize creates a PointGettingAction with the
 * dot-location tooltip, pushes it onto the receiver and subscribes to its completion. While it
 * runs, each mouse move repaints the action layers, and Draw previews a dot at the acquired point
 * in the inserting colour. When the point action completes it is removed. A terminated pick ends
 * there; otherwise a Dot shape at the point's X and Y is added between undo-token calls, selected
 * alone, and ActionCompleted is raised. Terminate cancels the pick and raises ActionCompleted with
 * the termination flag.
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
    
    public class DotInsertingAction : IAction
    {
        /// <summary>
        /// Assigned in Initialize; Draw, MouseMove, Terminate and the completion handler all use
        /// it, so Initialize must come first.
        /// </summary>
        private IActionReceiver     iActReceiver;
        /// <summary>
        /// Its AcquiredPoint feeds both the preview and the stored dot.
        /// </summary>
        private PointGettingAction  pointGettingAction;

        public event EventHandler<ActionResultEventArgs> ActionCompleted;
        /// <summary>
        /// Removal comes first so that a cancelled pick also takes the point action off the
        /// receiver.
        /// </summary>
        private void pointGettingAction_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            iActReceiver.RemoveAction(pointGettingAction);

            // With termination, no dot is added and this action raises nothing here, since
            // Terminate already reports the cancel.
            if(args.TerminationOccurred)
            {
                return;
            }

            // Only the X and Y values are copied into the dot, so the stored shape holds its own
            // numbers rather than the point object.
            GsiDot dot = ShapeFactory.CreateShape(GsiShapeType.Dot) as GsiDot;
            dot.X = pointGettingAction.AcquiredPoint.X;
            dot.Y = pointGettingAction.AcquiredPoint.Y;

            // The AddNewShapes call sits between issuing and returning a token for this canvas,
            // labelled "Dot Insert".
            ActionToken token = iActReceiver.UndoRedoStack.IssueNewToken(iActReceiver.CanvasId, "Dot Insert");
            iActReceiver.AddNewShapes(dot);
            iActReceiver.UndoRedoStack.ReturnToken(token);

            // The new dot replaces any previous selection.
            iActReceiver.ClearSelectedShapes();
            iActReceiver.AddToSelectedShapes(dot);

            if(ActionCompleted != null)
            {
                ActionCompleted(this, new ActionResultEventArgs());
            }
        }

        #region ActionInterface

        /// <summary>
        /// 마우스가 움직일 때 동시에 그림
        /// </summary>
        public void Draw(IShapeDraw graphics)
        {
            // Builds a fresh Dot at the current acquired point on each repaint and draws it in the
            // inserting colour; the preview is never stored.
            graphics.SetDrawingColor(iActReceiver.Environment.InsertingShapeColor);

            GsiDot dot = ShapeFactory.CreateShape(GsiShapeType.Dot) as GsiDot;
            dot.X  = pointGettingAction.AcquiredPoint.X;
            dot.Y  = pointGettingAction.AcquiredPoint.Y;

            graphics.DrawDot(dot);
        }

        public void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
        {
        }

        /// <summary>
        /// Action 초기화
        /// </summary>
        public void Initialize(IActionReceiver actReceiver)
        {
            // A null receiver is rejected before any state is set.
            if(actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }

            iActReceiver = actReceiver;

            // The tooltip comes from the receiver's localized strings under the DotLocationTooltip
            // key.
            pointGettingAction = iActReceiver.CreatePointGettingAction();
            pointGettingAction.Tooltip = iActReceiver.GetLocalizeString("DotLocationTooltip");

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
        /// 마우스 다운
        /// </summary>
        public void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
            if(mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            // Only left-button presses are marked handled here.
            if(mouseEventArgs.Button != MouseButtons.Left)
            {
                return;
            }

            mouseEventArgs.Handled = true;
        }

        /// <summary>
        /// 마우스가 움직임
        /// </summary>
        public void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if(mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            // Each move repaints the action layers so the preview dot tracks the pointer's
            // acquired point.
            iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
            mouseEventArgs.Handled = true;
        }

        /// <summary>
        /// 마우스 업
        /// </summary>
        public void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        /// <summary>
        /// 마우스 휠
        /// </summary>
        public void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        /// <summary>
        /// 종료
        /// </summary>
        public void Terminate()
        {
            // The point action is cancelled before completion is reported with the termination
            // flag, and the action layers are repainted last to remove the preview.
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
