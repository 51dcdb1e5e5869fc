/*
 * Lets the user insert straight line segments on the canvas by picking two points, and chains
 * further segments from the last end point while ContinuousMode is true. Initialize pushes a
 * point-getting action for the start point onto the receiver. That action's completion handler
 * removes it and pushes a second action for the end point, seeded at the start point, and Draw
 * previews the segment between the two actions' points. Each finished segment is added inside an
 * undo token and collected in addedLines, which Enter, Escape and the End Line menu item select
 * before the action finishes. currentState records which point action is live, so Enter and
 * Terminate stop the right one.
 */
using Gsi.Framework.Factory;
using Gsi.Framework.Shapes;
using Gsi.Framework.UndoRedo;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.GettingAction;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZalmeFen.Controls.ControlCanvas.Insert
{
    public class Line2PtInsertingAction : IAction
    {
        /// <summary>
        /// Defaults to true. When it is false, the action finishes after the first segment that is
        /// actually inserted and selects that segment.
        /// </summary>
        public bool ContinuousMode { get => continuousMode; set => continuousMode = value; }

        /// <summary>
        /// Raised with default arguments when the action ends normally (Enter, or one line in
        /// non-continuous mode), and with the termination flag when Terminate runs (Escape or End
        /// Line).
        /// </summary>
        public event EventHandler<ActionResultEventArgs> ActionCompleted = null;

        #region Private Field

        /// <summary>
        /// Tracks which point-getting action is waiting for input. None means neither is awaited.
        /// </summary>
        private enum Line2PtInsertingState
        {
            None,
            StartPoint,
            EndPoint
        }

        /// <summary>
        /// Both actions are kept after they are removed from the receiver, because later handlers
        /// and Draw still read their AcquiredPoint values.
        /// </summary>
        private PointGettingAction startPointGetting = null;
        private PointGettingAction endPointGetting = null;
        private IActionReceiver iActionReceiver = null;
        private Line2PtInsertingState currentState = Line2PtInsertingState.None;
        private bool continuousMode = true;

        /// <summary>
        /// Created on the first AppendToContextMenu call and reused afterwards.
        /// </summary>
        private ContextMenuItemInfo mnuEndLine = null;
        /// <summary>
        /// Holds every segment inserted during this action, in insertion order, so all of them can
        /// be selected when Enter, Escape or End Line ends the action.
        /// </summary>
        private List<GsiShape> addedLines = new List<GsiShape>();
        #endregion

        #region Private Method


        /// <summary>
        /// Removes the start-point action first, whether or not it was terminated. On termination
        /// nothing further happens; otherwise an end-point action is created and pushed.
        /// </summary>
        private void startPointGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            iActionReceiver.RemoveAction(startPointGetting);
            if (!args.TerminationOccurred)
            {
                // A Clone of the start point is passed as the end-point action's point list,
                // rather than the start action's own point object.
                GsiPoint cachedPoint = startPointGetting.AcquiredPoint.Clone();
                endPointGetting = iActionReceiver.CreatePointGettingAction();
                endPointGetting.Tooltip = iActionReceiver.GetLocalizeString("LineEndPointTooltip");
                iActionReceiver.PushAction(endPointGetting);
                endPointGetting.ActionCompleted += endPointGetting_ActionCompleted;
                endPointGetting.Initialize(iActionReceiver, new List<GsiPoint>() { cachedPoint });
                // Set after Initialize, so the end point begins at the start position and Draw's
                // preview starts as a zero-length segment there.
                endPointGetting.AcquiredPoint = startPointGetting.AcquiredPoint.Clone2D();
                currentState = Line2PtInsertingState.EndPoint;
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Removes the end-point action. A terminated one ends the chain here and inserts nothing.
        /// </summary>
        private void endPointGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            iActionReceiver.RemoveAction(endPointGetting);
            if (args.TerminationOccurred)
            {
                return;
            }
            else
            {
                if (startPointGetting.AcquiredPoint.EqualXY(endPointGetting.AcquiredPoint))
                {
                    // A click on the start position adds no line. For start (5,5) and end (5,5),
                    // EqualXY is true, and the code waits for another end point from (5,5).
                    InitializeNextLine();
                }
                else
                {
                    GsiLine newLine = ShapeFactory.CreateShape(GsiShapeType.Line) as GsiLine;
                    newLine.StartPoint = startPointGetting.AcquiredPoint;
                    newLine.EndPoint = endPointGetting.AcquiredPoint;
                    newLine.Color = iActionReceiver.Environment.InsertingShapeColor;

                    // The token brackets AddNewShapes so the insertion is recorded as one undoable
                    // step labelled Line Insert. It is returned only after the shape is added.
                    ActionToken insertToken = iActionReceiver.UndoRedoStack.IssueNewToken(iActionReceiver.CanvasId, "Line Insert");
                    iActionReceiver.AddNewShapes(newLine);
                    iActionReceiver.UndoRedoStack.ReturnToken(insertToken);
                    currentState = Line2PtInsertingState.None;

                    addedLines.Add(newLine);
                    iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                    // In continuous mode the segment's end becomes the next start. For example,
                    // after a line from (0,0) to (10,0), the next preview begins at (10,0).
                    if (continuousMode)
                    {
                        InitializeNextLine();
                    }
                    else
                    {
                        // Selects only this segment and reports completion. The end-point action
                        // was already removed above, so no point action remains on the receiver.
                        iActionReceiver.ClearSelectedShapes();
                        iActionReceiver.AddToSelectedShapes(newLine);
                        if (ActionCompleted != null)
                        {
                            ActionCompleted(this, new ActionResultEventArgs());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts another segment from the last end point. The start action's point is replaced by
        /// a 2D clone of the end point, then a new end-point action is pushed and initialized with
        /// a clone of that start. Here the handler is attached after Initialize, and the end point
        /// is filled with Copy rather than replaced by assignment.
        /// </summary>
        public void InitializeNextLine()
        {
            startPointGetting.AcquiredPoint = endPointGetting.AcquiredPoint.Clone2D();
            endPointGetting = iActionReceiver.CreatePointGettingAction();
            iActionReceiver.PushAction(endPointGetting);
            GsiPoint cachedPoint = startPointGetting.AcquiredPoint.Clone();
            endPointGetting.Tooltip = iActionReceiver.GetLocalizeString("LineEndPointTooltip");
            endPointGetting.Initialize(iActionReceiver, new List<GsiPoint>() { cachedPoint });
            endPointGetting.ActionCompleted += endPointGetting_ActionCompleted;
            endPointGetting.AcquiredPoint.Copy(startPointGetting.AcquiredPoint);
            currentState = Line2PtInsertingState.EndPoint;
        }

        /// <summary>
        /// Performs the same selection and termination as Escape in KeyDown.
        /// </summary>
        private void mnuEndLine_Clicked(object sender, EventArgs args)
        {
            iActionReceiver.ClearSelectedShapes();
            iActionReceiver.AddToSelectedShapes(addedLines);
            Terminate();
        }
        #endregion
        public Line2PtInsertingAction()
        {
            currentState = Line2PtInsertingState.None;
            continuousMode = true;
        }

        /// <summary>
        /// Draws nothing until a start point has been accepted and the end-point action exists.
        /// After that, it draws the segment between the two actions' current points in the
        /// inserting colour.
        /// </summary>
        public void Draw(IShapeDraw graphics)
        {
            if (startPointGetting != null && endPointGetting != null)
            {
                GsiPoint startPoint = startPointGetting.AcquiredPoint;
                GsiPoint endPoint = endPointGetting.AcquiredPoint;

                graphics.SetDrawingColor(iActionReceiver.Environment.InsertingShapeColor);
                graphics.DrawLine(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y);
            }
        }

        /// <summary>
        /// Adds the same End Line item instance on every call. Throws ArgumentNullException for a
        /// null list.
        /// </summary>
        public void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
        {
            if (menus == null)
            {
                throw new ArgumentNullException(nameof(menus));
            }
            if (mnuEndLine == null)
            {
                mnuEndLine = new ContextMenuItemInfo("Line2PtInserting_EndLine", "End Line", mnuEndLine_Clicked);
            }
            menus.Add(mnuEndLine);
        }

        /// <summary>
        /// Must run before any input method, since they all use iActionReceiver. Pushes the
        /// start-point action and sets the state, so Enter and Terminate know to stop it.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver)
        {
            if (actReceiver == null)
            {
                throw new ArgumentNullException(nameof(actReceiver));
            }
            iActionReceiver = actReceiver;

            startPointGetting = iActionReceiver.CreatePointGettingAction();
            iActionReceiver.PushAction(startPointGetting);
            startPointGetting.ActionCompleted += startPointGetting_ActionCompleted; // 기본 클릭 액션
            startPointGetting.Tooltip = iActionReceiver.GetLocalizeString("LineStartPointTooltip");
            startPointGetting.Initialize(iActionReceiver);
            currentState = Line2PtInsertingState.StartPoint;
        }

        public void KeyDown(CanvasKeyEventArgs keyEventArgs)
        {
            if (keyEventArgs == null)
            {
                throw new ArgumentNullException(nameof(keyEventArgs));
            }
            if (keyEventArgs.KeyCode == Keys.Escape)
            {
                // Escape selects every segment added so far, then ends the action through
                // Terminate, which reports it as terminated.
                iActionReceiver.ClearSelectedShapes();
                iActionReceiver.AddToSelectedShapes(addedLines);
                Terminate();
                keyEventArgs.Handled = true;
            }
            else if (keyEventArgs.KeyCode == Keys.Enter)
            {
                // Enter stops whichever point action is waiting, clears the state, selects the
                // added segments and reports a normal completion, unlike Escape, which reports
                // termination.
                if (currentState == Line2PtInsertingState.StartPoint)
                {
                    startPointGetting.Terminate();
                }
                else if (currentState == Line2PtInsertingState.EndPoint)
                {
                    endPointGetting.Terminate();
                }
                currentState = Line2PtInsertingState.None;
                iActionReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);

                iActionReceiver.ClearSelectedShapes();
                iActionReceiver.AddToSelectedShapes(addedLines);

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
        /// Stops the point action named by currentState; when the state is None, no point action is
        /// stopped. ActionCompleted is then raised with the termination flag, and the shape layers
        /// are redrawn.
        /// </summary>
        public void Terminate()
        {
            if (currentState == Line2PtInsertingState.StartPoint)
            {
                startPointGetting.Terminate();
            }
            else if (currentState == Line2PtInsertingState.EndPoint)
            {
                endPointGetting.Terminate();
            }
            if (ActionCompleted != null)
            {
                ActionCompleted(this, new ActionResultEventArgs(true));
            }
            iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
        }

    }
}
