/*
 * Lets the user insert an axis-aligned rectangle by picking two diagonal corners, and stores it as
 * a closed four-vertex polyline. Initialize pushes a point-getting action for the first corner.
 * When that completes, a second point-getting action is pushed, seeded at the first corner, and
 * Draw previews the rectangle spanned by the two actions' current points. A second corner that
 * shares an X or a Y with the first is rejected and asked for again. Otherwise the polyline is
 * added inside an undo token and selected, and ActionCompleted is raised. currentState names the
 * point action that is live, so Enter and Terminate stop the right one.
 */
using Gsi.Framework.Factory;
using Gsi.Framework.Shapes;
using Gsi.Framework.Shapes.Manipulator;
using Gsi.Framework.UndoRedo;
using Gsi.Framework.Utils;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.GettingAction;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZalmeFen.Controls.ControlCanvas.Insert
{
    public class Rectangle2PtInsertingAction : IAction
    {
        /// <summary>
        /// Raised with default arguments after a rectangle is inserted or Enter is pressed, and
        /// with the termination flag from Terminate.
        /// </summary>
        public event EventHandler<ActionResultEventArgs> ActionCompleted = null;

        #region Private Field
        /// <summary>
        /// Records which corner is being awaited. It is None after a rectangle is inserted or Enter
        /// ends the action.
        /// </summary>
        private enum Rectangle2PtInsertingState
        {
            None,
            FirstPoint,
            SecondPoint
        }
        /// <summary>
        /// Both actions are kept after they are removed from the receiver, because later handlers
        /// and Draw still read their AcquiredPoint values.
        /// </summary>
        private PointGettingAction firstPointGetting = null;
        private PointGettingAction secondPointGetting = null;
        private IActionReceiver iActionReceiver = null;
        private Rectangle2PtInsertingState currentState = Rectangle2PtInsertingState.None;
        #endregion

        #region Private Method

        /// <summary>
        /// Removes the first-corner action and, unless it was terminated, pushes the second-corner
        /// action. The second action's point is set after Initialize, so it starts on the first
        /// corner and the preview begins as a degenerate rectangle at that point.
        /// </summary>
        private void firstPointGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            iActionReceiver.RemoveAction(firstPointGetting);
            if (!args.TerminationOccurred)
            {
                secondPointGetting = iActionReceiver.CreatePointGettingAction();
                secondPointGetting.Tooltip = iActionReceiver.GetLocalizeString("RectangleSecondDiagonalPointTooltip");
                iActionReceiver.PushAction(secondPointGetting);

                secondPointGetting.Initialize(iActionReceiver);
                secondPointGetting.AcquiredPoint = firstPointGetting.AcquiredPoint.Clone2D();
                secondPointGetting.ActionCompleted += secondPointGetting_ActionCompleted;
                currentState = Rectangle2PtInsertingState.SecondPoint;
            }

            else
            {
                return;
            }
        }

        /// <summary>
        /// Removes the second-corner action first. A terminated one stops here without inserting
        /// anything.
        /// </summary>
        private void secondPointGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            iActionReceiver.RemoveAction(secondPointGetting);
            if (args.TerminationOccurred)
            {
                return;
            }
            else
            {
                /// 조건 체크 
                if (secondPointGetting.AcquiredPoint.X == firstPointGetting.AcquiredPoint.X || secondPointGetting.AcquiredPoint.Y == firstPointGetting.AcquiredPoint.Y)
                {
                    // A second corner on the same vertical or horizontal line as the first would
                    // give zero width or height, as with (10,10) and (10,25). In that case no
                    // rectangle is created, and a fresh second-corner action is pushed, again
                    // seeded at the first corner. Because the comparison is an exact float
                    // equality, any non-zero difference is accepted.
                    secondPointGetting = iActionReceiver.CreatePointGettingAction();
                    iActionReceiver.PushAction(secondPointGetting);
                    secondPointGetting.Initialize(iActionReceiver);
                    secondPointGetting.AcquiredPoint = firstPointGetting.AcquiredPoint.Clone2D();
                    secondPointGetting.ActionCompleted += secondPointGetting_ActionCompleted;
                    currentState = Rectangle2PtInsertingState.SecondPoint;
                }
                else
                {
                    /// 만든다
                    GsiPolyline newPolyline = ShapeFactory.CreateShape(GsiShapeType.Polyline) as GsiPolyline;
                    // Corners are normalized so the shape does not depend on which diagonal was
                    // picked. First (10,40) and second (30,20) give minX 10, maxX 30, minY 20 and
                    // maxY 40.
                    float minX = Math.Min(firstPointGetting.AcquiredPoint.X, secondPointGetting.AcquiredPoint.X);
                    float maxX = Math.Max(firstPointGetting.AcquiredPoint.X, secondPointGetting.AcquiredPoint.X);
                    float minY = Math.Min(firstPointGetting.AcquiredPoint.Y, secondPointGetting.AcquiredPoint.Y);
                    float maxY = Math.Max(firstPointGetting.AcquiredPoint.Y, secondPointGetting.AcquiredPoint.Y);

                    // Vertices run (minX,minY), (maxX,minY), (maxX,maxY), (minX,maxY); the example
                    // above gives (10,20), (30,20), (30,40), (10,40). Closed joins the last vertex
                    // back to the first.
                    newPolyline.Vertices.Add(new GsiPoint(minX, minY));
                    newPolyline.Vertices.Add(new GsiPoint(maxX, minY));
                    newPolyline.Vertices.Add(new GsiPoint(maxX, maxY));
                    newPolyline.Vertices.Add(new GsiPoint(minX, maxY));
                    newPolyline.Color = iActionReceiver.Environment.InsertingShapeColor;
                    newPolyline.Closed = true;
                    newPolyline.Manipulator = ShapeFactory.GetManipulator(GsiManipulatorType.PolylineCimScalable);

                    // IssueNewToken and ReturnToken bracket AddNewShapes so the insertion forms
                    // one undoable step labelled Rectangle Insert.
                    ActionToken insertToken = iActionReceiver.UndoRedoStack.IssueNewToken(iActionReceiver.CanvasId, "Rectangle Insert");
                    iActionReceiver.AddNewShapes(newPolyline);
                    iActionReceiver.UndoRedoStack.ReturnToken(insertToken);
                    // Leaves only the new rectangle selected.
                    iActionReceiver.ClearSelectedShapes();
                    iActionReceiver.AddToSelectedShapes(newPolyline);
                    currentState = Rectangle2PtInsertingState.None;
                    iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);

                    if (ActionCompleted != null)
                    {
                        ActionCompleted(this, new ActionResultEventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Starts another rectangle whose first corner is the previous second corner. The first
        /// action's point is replaced with a 2D clone of it, a new second-corner action is pushed
        /// and initialized, and its point is then copied from the first corner so the preview
        /// starts there. Both point actions must already exist, since this reads secondPointGetting
        /// and writes firstPointGetting.
        /// </summary>
        public void InitializeNewRectangle()
        {
            firstPointGetting.AcquiredPoint = secondPointGetting.AcquiredPoint.Clone2D();
            secondPointGetting = iActionReceiver.CreatePointGettingAction();
            iActionReceiver.PushAction(secondPointGetting);
            secondPointGetting.Initialize(iActionReceiver);
            secondPointGetting.ActionCompleted += secondPointGetting_ActionCompleted;
            secondPointGetting.AcquiredPoint.Copy(firstPointGetting.AcquiredPoint);
            currentState = Rectangle2PtInsertingState.SecondPoint;
        }
        #endregion
        public Rectangle2PtInsertingAction()
        {
            currentState = Rectangle2PtInsertingState.None;

        }

        /// <summary>
        /// Uses the same min/max normalization as the inserted polyline and draws the four edges in
        /// the same vertex order. Nothing is drawn until the first corner has been taken and the
        /// second action exists.
        /// </summary>
        public void Draw(IShapeDraw graphics)
        {
            if (firstPointGetting != null && secondPointGetting != null)
            {
                float minX = Math.Min(firstPointGetting.AcquiredPoint.X, secondPointGetting.AcquiredPoint.X);
                float maxX = Math.Max(firstPointGetting.AcquiredPoint.X, secondPointGetting.AcquiredPoint.X);
                float minY = Math.Min(firstPointGetting.AcquiredPoint.Y, secondPointGetting.AcquiredPoint.Y);
                float maxY = Math.Max(firstPointGetting.AcquiredPoint.Y, secondPointGetting.AcquiredPoint.Y);

                graphics.SetDrawingColor(iActionReceiver.Environment.InsertingShapeColor);
                graphics.DrawLine(minX, minY, maxX, minY);
                graphics.DrawLine(maxX, minY, maxX, maxY);
                graphics.DrawLine(maxX, maxY, minX, maxY);
                graphics.DrawLine(minX, maxY, minX, minY);
            }
        }

        /// <summary>
        /// Adds no context menu items.
        /// </summary>
        public void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
        {
        }

        /// <summary>
        /// Must be called before any input method, since they all use iActionReceiver. Pushes the
        /// first-corner action and records its state.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver)
        {
            if (actReceiver == null)
            {
                throw new ArgumentNullException(nameof(actReceiver));
            }
            iActionReceiver = actReceiver;

            firstPointGetting = iActionReceiver.CreatePointGettingAction();
            firstPointGetting.Tooltip = iActionReceiver.GetLocalizeString("RectangleFirstDiagonalPointTooltip");
            iActionReceiver.PushAction(firstPointGetting);
            firstPointGetting.Initialize(iActionReceiver);
            firstPointGetting.ActionCompleted += firstPointGetting_ActionCompleted;
            currentState = Rectangle2PtInsertingState.FirstPoint;
        }

        public void KeyDown(CanvasKeyEventArgs keyEventArgs)
        {
            if (keyEventArgs == null)
            {
                throw new ArgumentNullException(nameof(keyEventArgs));
            }
            if (keyEventArgs.KeyCode == Keys.Escape)
            {
                // Escape ends the action through Terminate, which reports termination and leaves
                // the selection unchanged.
                Terminate();
                keyEventArgs.Handled = true;
            }
            else if (keyEventArgs.KeyCode == Keys.Enter)
            {
                // Enter stops whichever corner action is waiting and reports a normal completion.
                // This path inserts no rectangle, even if a first corner was already taken.
                if (currentState == Rectangle2PtInsertingState.FirstPoint)
                {
                    firstPointGetting.Terminate();
                }
                else if (currentState == Rectangle2PtInsertingState.SecondPoint)
                {
                    secondPointGetting.Terminate();
                }
                currentState = Rectangle2PtInsertingState.None;
                iActionReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
                if (ActionCompleted != null)
                {
                    ActionCompleted(this, new ActionResultEventArgs());
                }
                keyEventArgs.Handled = true;
            }
        }

        public void KeyUp(CanvasKeyEventArgs keyEventArgs)
        {
            if (keyEventArgs == null)
            {
                throw new ArgumentNullException(nameof(keyEventArgs));
            }
            // Every key release is marked handled, whatever the key.
            keyEventArgs.Handled = true;
        }

        public void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException(nameof(mouseEventArgs));
            }
            // Only the left button is claimed; other buttons are left unhandled.
            if (mouseEventArgs.Button == MouseButtons.Left)
            {
                mouseEventArgs.Handled = true;
            }
        }

        public void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException(nameof(mouseEventArgs));
            }
            // Redraws the action layers on every move so that Draw's preview is repainted.
            iActionReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
            mouseEventArgs.Handled = true;
        }

        public void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException(nameof(mouseEventArgs));
            }
            mouseEventArgs.Handled = true;
        }

        public void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        /// <summary>
        /// Stops the corner action named by currentState; when the state is None, none is stopped.
        /// It then raises ActionCompleted with the termination flag and redraws only the action
        /// layers.
        /// </summary>
        public void Terminate()
        {
            if (currentState == Rectangle2PtInsertingState.FirstPoint)
            {
                firstPointGetting.Terminate();
            }
            else if (currentState == Rectangle2PtInsertingState.SecondPoint)
            {
                secondPointGetting.Terminate();
            }
            if (ActionCompleted != null)
            {
                ActionCompleted(this, new ActionResultEventArgs(true));
            }
            iActionReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
        }

    }
}
