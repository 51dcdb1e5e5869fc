/*
 * Lets the user edit one line shape on the canvas by dragging its start, end or midpoint hotspot,
 * dragging its body, or rotating it about its base point; it also serves multi-selection hotspot
 * moves, nudging and previews. The editingStatus field is a small state machine: MouseDown in None
 * picks a mode by hit-testing in a fixed order, and every other handler and Draw branch on that
 * mode. Endpoint and midpoint edits push a PointGettingAction, and its completion handler applies
 * the acquired point and records one undo token. Body moves are committed on MouseUp and rotations
 * in RotationCompleted. A finished endpoint, midpoint or rotation edit leaves JustFinished, which
 * the next mouse press consumes and clears.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Gsi.Framework.Shapes;
using Gsi.Framework.UndoRedo;
using Gsi.Framework.Util;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.GettingAction;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;

namespace ZalmeFen.Controls.ControlCanvas.Editor
{
    ///<summary>Action class for handling line editing operation on ControlCanvas</summary>
    public class LineEditingAction : ShapeEditingAction
    {
        #region Private Enum Definition
        //Private enum LineEditingStatus            
        private enum LineEditingStatus
        {
            /// <summary>
            /// The values are bit flags. StartPoint, MiddlePoint and EndPoint (1, 2, 4) equal the
            /// hotspot ids used below, so the multi-selection methods can cast ids straight to this
            /// enum and OR them into a mask. Moving (9) and Rotating (10) share bits with
            /// StartPoint, MiddlePoint and JustFinished, so the status itself must be compared with
            /// ==. A flag test such as (status &amp; StartPoint) would also match Moving.
            /// </summary>
            None = 0,
            StartPoint = 1,
            MiddlePoint = 1 << 1,
            EndPoint = 1 << 2,
            JustFinished = 1 << 3,
            Moving = LineEditingStatus.StartPoint | 1 << 3,
            Rotating = LineEditingStatus.MiddlePoint | 1 << 3
        }
        #endregion //Private Enum Definition

        #region Private Variables
        //Line on editing
        private GsiLine editingLine = null;

        //Editing status
        private LineEditingStatus editingStatus = LineEditingStatus.None;

        //Point Getting Action
        private PointGettingAction pointGetting = null;

        //Moving Status
        private GsiPoint movingStartedPoint = null;
        /// <summary>
        /// Set together when a body drag starts in MouseDown. MouseMove updates only the current
        /// point, and Draw previews the offset current minus start. MouseUp commits using the
        /// release position minus the start point, not movingCurrentPoint.
        /// </summary>
        private GsiPoint movingCurrentPoint = null;
        #endregion //Private Variables

        #region Public Fields
        /// <summary>Line that should be editable</summary>
        public GsiLine EditingLine
        {
            get
            {
                // Draw, OnShape, OnHotspots and the rotation members read editingLine without a
                // null test, so the line must be assigned before any of them runs.
                return editingLine;
            }
            set
            {
                editingLine = value;
            }
        }
        #endregion //Public Fields

        #region Abstract Member Overriding
        protected override GsiPoint RotationRefPoint
        {
            get
            {
                // Rotation is measured about the line's base point. RotationCompleted passes this
                // value to Rotate, so the committed rotation and the handle share one pivot.
                return editingLine.BasePoint.ToGsiPoint();
            }
        }

        public override GsiPoint RotationPoint
        {
            get
            {
                // Returns the same pivot as RotationRefPoint.
                return editingLine.BasePoint.ToGsiPoint();
            }
        }

        public override bool ShapeRotatable
        {
            get
            {
                // Always true, so the ShapeRotatable test in RotateShape never blocks a rotation
                // of an editable line.
                return true;
            }
        }
        #endregion //Abstract Member Overriding

        #region Private PointGetting Completed Event Handler
        //PointGettingAction completed event handler
        private void pointGetting_ActionCompleted(
            object sender, ActionResultEventArgs args)
        {
            //Remove point getting action 
            IActionReceiver.RemoveAction(pointGetting);

            //Get a copy of line
            GsiShape origLine = editingLine.Clone();

            //Check whether action is suspended
            if (args.TerminationOccurred)
            {
                // On cancellation the handler has already removed the point-getting action and
                // returns without touching the line or editingStatus. KeyDown and Terminate reset
                // the status themselves.
                return;
            }

            // An undo token is issued only inside a branch that really changes the line, so a
            // rejected point opens no empty undo entry.
            ActionToken undoRedoToken = null;

            //Check whether position is changed
            bool lineChanged = false;

            if (editingStatus == LineEditingStatus.StartPoint)
            {
                // A new start point equal in X and Y to the end point would give a zero-length
                // line, so it is refused. lineChanged stays false and the else branch at the
                // bottom restarts point getting while the status is still StartPoint. For example,
                // on line (0,0)-(10,0), picking (10,0) changes nothing and waits for another
                // point.
                if (!pointGetting.AcquiredPoint.EqualXY(editingLine.EndPoint))
                {
                    undoRedoToken = IActionReceiver.UndoRedoStack.IssueNewToken(
                        IActionReceiver.CanvasId, "Line Property Change");
                    lineChanged = true;

                    // The start point is overwritten in place. The old geometry survives only in
                    // origLine, which was cloned before this branch, and that clone becomes the
                    // undo state.
                    editingLine.StartPoint.Copy(pointGetting.AcquiredPoint);

                    //Raise ActionCompleted event
                    PerformActionCompleted();

                    //Raise ShapePropertyChanged event
                    IActionReceiver.ShapePropertyChanged(editingLine);
                }
            }
            else if (editingStatus == LineEditingStatus.EndPoint)
            {
                // Mirror of the start-point case: an end point equal to the start point is
                // refused, and another point is requested.
                if (!pointGetting.AcquiredPoint.EqualXY(editingLine.StartPoint))
                {
                    undoRedoToken = IActionReceiver.UndoRedoStack.IssueNewToken(
                        IActionReceiver.CanvasId, "Line Property Change");
                    lineChanged = true;

                    // The end point is overwritten in place, and origLine keeps the previous
                    // geometry for the undo command.
                    editingLine.EndPoint.Copy(pointGetting.AcquiredPoint);

                    //Raise ActionCompleted event
                    PerformActionCompleted();

                    //Raise ShapePropertyChanged event
                    IActionReceiver.ShapePropertyChanged(editingLine);
                }
            }
            else if (editingStatus == LineEditingStatus.MiddlePoint)
            {
                undoRedoToken = IActionReceiver.UndoRedoStack.IssueNewToken(
                    IActionReceiver.CanvasId, "Line Property Change");
                lineChanged = true;
                // A midpoint drag translates the whole line so that its midpoint lands on the
                // acquired point. For example, line (0,0)-(10,4) has midpoint (5,2); acquiring
                // (8,5) gives dx=3, dy=3 and the line becomes (3,3)-(13,7). This branch has no
                // equality test, so even a zero offset records an undo entry.
                GsiPoint midPoint = PointUtil.MidPoint(editingLine.StartPoint, editingLine.EndPoint);

                float dx = pointGetting.AcquiredPoint.X - midPoint.X;
                float dy = pointGetting.AcquiredPoint.Y - midPoint.Y;

                editingLine.Move(dx, dy);

                //Raise ActionCompleted event
                PerformActionCompleted();

                //Raise ShapePropertyChanged event
                IActionReceiver.ShapePropertyChanged(editingLine);
            }

            //Check whether any changes were performed on the shape (line)
            if (lineChanged && (undoRedoToken != null))
            {
                //Regist change
                ICommand changeLineCmd = CreateShapePropertyChangedCmd(origLine, editingLine);
                // The command pairs the clone taken before the edit with the edited line, so undo
                // restores the earlier geometry.
                undoRedoToken.AddCommand(changeLineCmd);

                //Finalize undo redo token
                IActionReceiver.UndoRedoStack.ReturnToken(undoRedoToken);

                //Set this action as JustFinished
                editingStatus = LineEditingStatus.JustFinished;

                // JustFinished makes Draw show the idle look and makes the next mouse press be
                // consumed, not start a new edit.
                IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
            }
            else
            {
                // When nothing changed (a refused endpoint, or a state outside these branches), a
                // fresh point-getting action is pushed so the user can pick again in the same
                // mode.
                StartPointGettingAction();
            }
        }

        /// <summary>
        /// Creates a new point-getting action for each pick, hooks its completion to the handler
        /// above, pushes it onto the receiver, and only then initializes it with snap targets.
        /// </summary>
        private void StartPointGettingAction()
        {
            pointGetting = IActionReceiver.CreatePointGettingAction();
            pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(
                pointGetting_ActionCompleted);
            IActionReceiver.PushAction(pointGetting);

            List<GsiPoint> pointSnapList = new List<GsiPoint>();
            // The snap targets are clones of the current start and end points plus a new midpoint,
            // so they stay fixed while the line is edited in place.
            pointSnapList.Add(EditingLine.StartPoint.Clone());
            pointSnapList.Add(EditingLine.EndPoint.Clone());

            // The midpoint is computed inline here, while other methods use PointUtil.MidPoint for
            // the same position.
            var midPoint = new GsiPoint((EditingLine.StartPoint.X + EditingLine.EndPoint.X) / 2, (EditingLine.StartPoint.Y + EditingLine.EndPoint.Y) / 2);
            pointSnapList.Add(midPoint);

            pointGetting.Initialize(IActionReceiver, pointSnapList);
        }
        #endregion //Private PointGetting Completed Event Handler

        public LineEditingAction()
        {
            // Editing starts idle. Nothing happens until MouseDown finds a hotspot or the body of
            // the line.
            editingStatus = LineEditingStatus.None;
        }

        #region Private Control
        //Move external selected hotspots by the distance of (dx, dy)
        public override void MoveSelectedHotspots(float dx, float dy, IList<ICommand> undoCommands)
        {
            //Check whether editing shape is editable
            if (!IsShapeEditable(editingLine))
            {
                //Error! No shape is selected!
                return;
            }

            //Check whether mouse is over on hotspot            
            bool edit1 = false;
            // Hotspot id 1 moves the start point and id 4 moves the end point. Id 2 (midpoint)
            // sets both flags, so the whole line translates. Because these are flags, duplicate or
            // combined selections move each point only once.
            bool edit2 = false;

            // Cloned before any point moves so the undo command can restore the earlier line.
            GsiShape origLine = editingLine.Clone();

            for (int i = 0; i < SelectedHotspots.Count; i++)
            {
                switch (SelectedHotspots[i].HotspotId)
                {
                    case 1:
                        edit1 = true;
                        break;
                    case 4:
                        edit2 = true;
                        break;
                    case 2:
                        edit1 = true;
                        edit2 = true;
                        break;
                }
            }

            if (edit1)
            {
                editingLine.StartPoint.Move(dx, dy);
            }

            if (edit2)
            {
                editingLine.EndPoint.Move(dx, dy);
            }

            // Once the line is editable, a command is appended whether or not a hotspot matched.
            // The caller owns undoCommands and its token.
            ICommand changeLineCmd = CreateShapePropertyChangedCmd(origLine, editingLine);
            undoCommands.Add(changeLineCmd);
        }

        ///<summary>Toggle the status of hotspots on that point (x, y)</summary>
        ///<param name="x">X coordinate position</param>
        ///<param name="y">Y coordinate position</param>
        ///<returns>True if any hotspot was toggled</returns>
        public override bool ToggleHotspotsSelections(float x, float y)
        {
            // Each of the three hotspots is tested separately, so on a very short line one click
            // can toggle several overlapping hotspots and still return true.
            bool toggled = false;

            if (IsShapeEditable(editingLine))
            {
                // Hotspot ids 1, 4 and 2 here match the enum values StartPoint, EndPoint and
                // MiddlePoint, so the casts in the multi-selection draw methods work.
                if (OnHotspot(x, y, editingLine.StartPoint))
                {
                    ToggleHotspot(1);
                    toggled = true;
                }

                if (OnHotspot(x, y, editingLine.EndPoint))
                {
                    ToggleHotspot(4);
                    toggled = true;
                }

                if (OnHotspot(x, y, PointUtil.MidPoint(editingLine.StartPoint, editingLine.EndPoint)))
                {
                    ToggleHotspot(2);
                    toggled = true;
                }
            }

            return toggled;
        }

        ///<summary>Add hotspot on the mouse position to selected HotspotCollection</summary>
        ///<param name="mouseEventArgs">CanvasMouseEventArgs instance holding the position</param>
        ///<returns>True if any hotspot was added</returns>
        public override bool AddHotspotsSelections(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            bool added = false;

            // Each hit snaps the event coordinates onto that hotspot before the next test. The
            // later end and midpoint tests therefore measure from the snapped position, not from
            // the raw click.
            if (IsShapeEditable(editingLine))
            {
                if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, editingLine.StartPoint))
                {
                    mouseEventArgs.X = editingLine.StartPoint.X;
                    mouseEventArgs.Y = editingLine.StartPoint.Y;
                    AddHotspot(1);
                    added = true;
                }

                if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, editingLine.EndPoint))
                {
                    AddHotspot(4);
                    added = true;
                    mouseEventArgs.X = editingLine.EndPoint.X;
                    mouseEventArgs.Y = editingLine.EndPoint.Y;
                }

                // The midpoint snap repeats the inline (start+end)/2 average. It equals
                // PointUtil.MidPoint only if that helper uses the same formula.
                if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, PointUtil.MidPoint(editingLine.StartPoint, editingLine.EndPoint)))
                {
                    AddHotspot(2);
                    mouseEventArgs.X = (editingLine.StartPoint.X + editingLine.EndPoint.X) / 2;
                    mouseEventArgs.Y = (editingLine.StartPoint.Y + editingLine.EndPoint.Y) / 2;
                    added = true;
                }

                // The cursor moves to the final, possibly snapped, coordinates whenever the line
                // is editable, even if no hotspot was added; then it stays at the click position.
                IActionReceiver.SetCursorPosition(mouseEventArgs.X, mouseEventArgs.Y);
            }

            return added;
        }

        ///<summary>Draw the selected hotspots of multiple selection</summary>
        ///<param name="graphics">Graphics instance</param>
        public override void DrawMultipleSelectedHotspots(IShapeDraw graphics)
        {
            // The hotspot size is stored in pixels and converted to canvas distance, so hotspots
            // keep the same screen size at any zoom.
            var selectedDrawingColor = IActionReceiver.Environment.EditingSelectedHotspotColor;
            float hotspotSize = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize);

            //Collect selected hotspots
            LineEditingStatus selectedStatus = LineEditingStatus.None;
            for (int i = 0; i < SelectedHotspots.Count; i++)
            {
                // Hotspot ids are ORed into one mask. For example, ids 1 and 4 give
                // StartPoint|EndPoint (5), and each flag test below draws its own hotspot.
                selectedStatus |= (LineEditingStatus)SelectedHotspots[i].HotspotId;
            }

            if ((selectedStatus & LineEditingStatus.MiddlePoint) == LineEditingStatus.MiddlePoint)
            {
                graphics.DrawEditableHotspot((editingLine.StartPoint.X + editingLine.EndPoint.X) / 2, (editingLine.StartPoint.Y + editingLine.EndPoint.Y) / 2, hotspotSize, selectedDrawingColor);
            }

            if ((selectedStatus & LineEditingStatus.StartPoint) == LineEditingStatus.StartPoint)
            {
                graphics.DrawEditableHotspot(editingLine.StartPoint.X, editingLine.StartPoint.Y, hotspotSize, selectedDrawingColor);
            }

            if ((selectedStatus & LineEditingStatus.EndPoint) == LineEditingStatus.EndPoint)
            {
                graphics.DrawEditableHotspot(editingLine.EndPoint.X, editingLine.EndPoint.Y, hotspotSize, selectedDrawingColor);
            }
        }

        ///<summary>Draw the line while it is edited within multiple selection</summary>
        ///<param name="graphics">Graphics instance</param>
        ///<param name="dx">Delta x-position</param>
        ///<param name="dy">Delta y-position</param>
        public override void DrawMultipleEditing(IShapeDraw graphics, float dx, float dy)
        {
            // Previews the line during a multi-selection drag by offset (dx, dy) without changing
            // the stored line.
            var normalDrawingColor = IActionReceiver.Environment.EditableHotspotColor;
            float hotspotSize = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize);

            float lineStartX = editingLine.StartPoint.X;
            float lineStartY = editingLine.StartPoint.Y;
            float lineEndX = editingLine.EndPoint.X;
            float lineEndY = editingLine.EndPoint.Y;

            //Collect selected hotspots
            LineEditingStatus selectedStatus = LineEditingStatus.None;
            for (int i = 0; i < SelectedHotspots.Count; i++)
            {
                selectedStatus |= (LineEditingStatus)SelectedHotspots[i].HotspotId;
            }

            // With no hotspot of this line selected, the line and its three hotspots are drawn
            // where they are now.
            if (selectedStatus == LineEditingStatus.None)
            {
                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawLine(lineStartX, lineStartY, lineEndX, lineEndY);
                graphics.DrawEditableHotspot(lineStartX, lineStartY, hotspotSize, normalDrawingColor);
                graphics.DrawEditableHotspot(lineEndX, lineEndY, hotspotSize, normalDrawingColor);
                graphics.DrawEditableHotspot((lineStartX + lineEndX) / 2, (lineStartY + lineEndY) / 2, hotspotSize, normalDrawingColor);
            }
            else
            {
                // A selected midpoint wins over everything else: both ends shift by the offset,
                // whatever endpoint flags are also set. This matches MoveSelectedHotspots, where
                // id 2 moves both points.
                if ((selectedStatus & LineEditingStatus.MiddlePoint) == LineEditingStatus.MiddlePoint)
                {
                    lineStartX += dx;
                    lineStartY += dy;
                    lineEndX += dx;
                    lineEndY += dy;
                }
                else
                {
                    // Without the midpoint, only the selected ends shift. For example, selecting
                    // only the start with offset (2,0) stretches the preview from its start while
                    // the end stays put.
                    if ((selectedStatus & LineEditingStatus.StartPoint) == LineEditingStatus.StartPoint)
                    {
                        lineStartX += dx;
                        lineStartY += dy;
                    }

                    if ((selectedStatus & LineEditingStatus.EndPoint) == LineEditingStatus.EndPoint)
                    {
                        lineEndX += dx;
                        lineEndY += dy;
                    }
                }

                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawLine(lineStartX, lineStartY, lineEndX, lineEndY);
                // The hotspots stay at the stored positions; only the preview line follows the
                // offset until the move is committed.
                graphics.DrawEditableHotspot(editingLine.StartPoint.X, editingLine.StartPoint.Y, hotspotSize, normalDrawingColor);
                graphics.DrawEditableHotspot(editingLine.EndPoint.X, editingLine.EndPoint.Y, hotspotSize, normalDrawingColor);
                graphics.DrawEditableHotspot((editingLine.StartPoint.X + editingLine.EndPoint.X) / 2, (editingLine.StartPoint.Y + editingLine.EndPoint.Y) / 2, hotspotSize, normalDrawingColor);
            }
        }
        #endregion //Private Control

        #region Public Virtual Method Overriding
        ///<summary>Determine whether point (x,y) is on the line</summary>
        ///<param name="x">X coordinate point</param>
        ///<param name="y">Y coordinate point</param>
        ///<returns> True if point of (x, y) is on selection of shape</returns>
        public override bool OnShape(float x, float y)
        {
            // Hits within half the selection distance, converted from pixels to canvas units. For
            // example, if the selection distance works out to 6 canvas units, any point within 3
            // units of the segment counts.
            return (editingLine.ShortestDistanceFromPoint(new GsiPoint(x, y))
                <= IActionReceiver.DistanceToReal(IActionReceiver.Environment.SelectionPixelDistance) / 2.0f);
        }

        ///<summary>Determine whether hotspot exist on point (x,y)</summary>
        ///<param name="x">X coordinate point</param>
        ///<param name="y">Y coordinate point</param>
        ///<returns> True if point of (x, y) covers hotspot</returns>
        public override bool OnHotspots(float x, float y)
        {
            // Unlike the hotspot selection methods, this does not check IsShapeEditable. It
            // reports whether (x, y) is on any of the three hotspots.
            bool onHotspot = false;

            if (OnHotspot(x, y, editingLine.StartPoint))
            {
                onHotspot = true;
            }

            if (OnHotspot(x, y, editingLine.EndPoint))
            {
                onHotspot = true;
            }

            if (OnHotspot(x, y, PointUtil.MidPoint(editingLine.StartPoint, editingLine.EndPoint)))
            {
                onHotspot = true;
            }

            return onHotspot;
        }

        ///<summary>Move the shape by the distance of (dx, dy)</summary>
        ///<param name="dx">Horizontal moving distance</param>
        ///<param name="dy">Vertical moving distance</param>
        ///<param name="undoCommands">Undo/Redo commands of movement</param>
        public override void MoveShape(float dx, float dy, IList<ICommand> undoCommands)
        {
            // Moves the whole line by (dx, dy) and records the change in the caller's command
            // list. It does nothing when the line is not editable.
            if (IsShapeEditable(editingLine))
            {
                //Get original line
                GsiShape origLine = editingLine.Clone();

                editingLine.Move(dx, dy);

                //Regist change
                ICommand changeLineCmd = CreateShapePropertyChangedCmd(origLine, editingLine);
                undoCommands.Add(changeLineCmd);
            }
        }

        ///<summary>Draw moving shapes</summary>
        ///<param name="graphics">Graphics instance to draw on</param>
        ///<param name="dx">Delta x-position</param>
        ///<param name="dy">Delta y-position</param>
        public override void DrawMovingShapes(IShapeDraw graphics, float dx, float dy)
        {
            if (IsShapeEditable(editingLine))
            {
                // Only the preview is offset; the stored line does not change until MoveShape or
                // MouseUp commits the move.
                float sx = editingLine.StartPoint.X + dx;
                float sy = editingLine.StartPoint.Y + dy;
                float ex = editingLine.EndPoint.X + dx;
                float ey = editingLine.EndPoint.Y + dy;

                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawLine(sx, sy, ex, ey);
            }
        }

        /// <summary>
        /// Commits a finished rotation with its own undo token. The clone is taken before Rotate so
        /// the undo command keeps the earlier geometry.
        /// </summary>
        protected override void RotationCompleted(float rotationAngle)
        {
            //Set the status as Just finished status
            editingStatus = LineEditingStatus.JustFinished;

            //Create undo token
            ActionToken token = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Shape Rotation");

            //Save original line
            var origLine = editingLine.Clone();

            //Apply rotation to the shape
            editingLine.Rotate(rotationAngle, RotationRefPoint);

            // The shape layers are redrawn because the stored line has changed, not only the
            // preview.
            IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);

            //Raise ActionCompleted event
            PerformActionCompleted();

            //Raise ShapePropertyChanged event
            IActionReceiver.ShapePropertyChanged(editingLine);

            //Regist change
            ICommand changeShapeCmd = CreateShapePropertyChangedCmd(origLine, editingLine);
            // Ordering note: the token gets its command after the events are raised, and is
            // returned only at the end.
            token.AddCommand(changeShapeCmd);

            //Release token
            IActionReceiver.UndoRedoStack.ReturnToken(token);
        }

        public override void DrawRotation(IShapeDraw graphics, float rotationAngle, GsiPoint rotationRefPoint)
        {
            var shapeColor = IActionReceiver.Environment.EditingShapeColor;


            // This is the standard 2D rotation about the reference point, written out: x' =
            // (x-rx)cos - (y-ry)sin + rx and y' = (x-rx)sin + (y-ry)cos + ry. Math.Cos takes
            // radians. For example, rotating (1,0) about (0,0) by pi/2 gives (0,1).
            float cosR = (float)Math.Cos(rotationAngle);
            float sinR = (float)Math.Sin(rotationAngle);

            float sx = editingLine.StartPoint.X;
            float sy = editingLine.StartPoint.Y;
            float ex = editingLine.EndPoint.X;
            float ey = editingLine.EndPoint.Y;

            float rotatedSx = (sx * cosR) - (sy * sinR)
                + (rotationRefPoint.X * (1 - cosR)) + (rotationRefPoint.Y * sinR);
            float rotatedSy = (sy * cosR) + (sx * sinR)
                + (rotationRefPoint.Y * (1 - cosR)) - (rotationRefPoint.X * sinR);
            float rotatedEx = (ex * cosR) - (ey * sinR)
                + (rotationRefPoint.X * (1 - cosR)) + (rotationRefPoint.Y * sinR);
            float rotatedEy = (ey * cosR) + (ex * sinR)
                + (rotationRefPoint.Y * (1 - cosR)) - (rotationRefPoint.X * sinR);

            // Only the rotated line is drawn here; the stored line is not changed. The pivot comes
            // from the parameter, not from RotationRefPoint.
            graphics.SetDrawingColor(shapeColor);
            graphics.DrawLine(rotatedSx, rotatedSy, rotatedEx, rotatedEy);
        }

        public override void RotateShape(float rotationAngle, GsiPoint rotationRefPoint
            , IList<ICommand> undoCommands)
        {
            // Rotation about an arbitrary pivot, for example a group rotation. The caller's
            // command list receives the undo entry, and no token is issued here.
            if (IsShapeEditable(editingLine) && ShapeRotatable)
            {
                //Get original shape
                GsiShape origLine = editingLine.Clone();

                //Apply rotation to the shape
                editingLine.Rotate(rotationAngle, rotationRefPoint);

                ICommand changeShapeCmd = CreateShapePropertyChangedCmd(origLine, editingLine);
                undoCommands.Add(changeShapeCmd);
            }
        }

        ///<summary>Draw editing shape</summary>
        ///<param name="graphics">Graphics instance</param>
        public override void Draw(IShapeDraw graphics)
        {
            //Start Calculating Drawing Position
            var normalDrawingColor = IActionReceiver.Environment.EditableHotspotColor;
            // The hotspot size is converted from pixels to canvas units so it looks the same at
            // any zoom.
            var editingDrawingColor = IActionReceiver.Environment.EditingSelectedHotspotColor;
            float hotspotSize = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize);

            float lineStartX = editingLine.StartPoint.X;
            float lineStartY = editingLine.StartPoint.Y;
            float lineEndX = editingLine.EndPoint.X;
            float lineEndY = editingLine.EndPoint.Y;        
            #region Draw Appropriate Shape according Status
            //Check for editing status
            if ((editingStatus == LineEditingStatus.None)
                || (editingStatus == LineEditingStatus.JustFinished))
            {
                //Set drawing color
                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                // Idle and JustFinished both draw the stored line with unselected hotspots and the
                // rotation handles.
                graphics.DrawLine(editingLine);

                //Draw hotspots
                graphics.DrawEditableHotspot(lineStartX, lineStartY, hotspotSize, normalDrawingColor);
                graphics.DrawEditableHotspot(lineEndX, lineEndY, hotspotSize, normalDrawingColor);                
                graphics.DrawEditableHotspot((lineStartX + lineEndX) / 2, (lineStartY + lineEndY) / 2, hotspotSize, normalDrawingColor);
                // false draws the rotation handles unhighlighted. The Rotating branch passes true
                // to draw the active rotation handle.
                DrawRotationSupportedHotspots(graphics, false);
            }   
            else if(editingStatus == LineEditingStatus.Rotating)
            {
                //No need to draw others - Draw only itself
                DrawRotationSupportedHotspots(graphics, true);
            }
            else
            {
                // The states below draw the three hotspots at their stored positions and then a
                // preview line built from the local coordinates. In the point-picking states,
                // pointGetting must be non-null here.
                if (editingStatus == LineEditingStatus.StartPoint)
                {
                    graphics.DrawEditableHotspot(editingLine.StartPoint.X, editingLine.StartPoint.Y, hotspotSize, editingDrawingColor);
                    graphics.DrawEditableHotspot(editingLine.EndPoint.X, editingLine.EndPoint.Y, hotspotSize, normalDrawingColor);
                    graphics.DrawEditableHotspot(((editingLine.StartPoint.X + editingLine.EndPoint.X)/2), ((editingLine.StartPoint.Y + editingLine.EndPoint.Y)/2), hotspotSize, normalDrawingColor);

                    // The preview start follows the point being acquired while the stored start
                    // point stays put until the completion handler copies it.
                    lineStartX = pointGetting.AcquiredPoint.X;
                    lineStartY = pointGetting.AcquiredPoint.Y;
                }
                else if (editingStatus == LineEditingStatus.EndPoint)
                {
                    graphics.DrawEditableHotspot(editingLine.StartPoint.X, editingLine.StartPoint.Y, hotspotSize, normalDrawingColor);
                    graphics.DrawEditableHotspot(editingLine.EndPoint.X, editingLine.EndPoint.Y, hotspotSize, normalDrawingColor);
                    graphics.DrawEditableHotspot(((editingLine.StartPoint.X + editingLine.EndPoint.X) / 2), ((editingLine.StartPoint.Y + editingLine.EndPoint.Y) / 2), hotspotSize, normalDrawingColor);

                    // The preview end follows the acquired point, and the stored end point is
                    // updated only on completion.
                    lineEndX = pointGetting.AcquiredPoint.X;
                    lineEndY = pointGetting.AcquiredPoint.Y;
                }
                else if (editingStatus == LineEditingStatus.MiddlePoint)
                {
                    graphics.DrawEditableHotspot(editingLine.StartPoint.X, editingLine.StartPoint.Y, hotspotSize, normalDrawingColor);
                    graphics.DrawEditableHotspot(editingLine.EndPoint.X, editingLine.EndPoint.Y, hotspotSize, normalDrawingColor);
                    graphics.DrawEditableHotspot(((editingLine.StartPoint.X + editingLine.EndPoint.X) / 2), ((editingLine.StartPoint.Y + editingLine.EndPoint.Y) / 2), hotspotSize, normalDrawingColor);
 
                    // Same translation as the completion handler, so the preview matches what will
                    // be committed: the midpoint moves onto the acquired point.
                    var midPoint = PointUtil.MidPoint(editingLine.StartPoint, editingLine.EndPoint);

                    //Calculate Drawing Position of Start/End point 
                    float dx = pointGetting.AcquiredPoint.X - midPoint.X;
                    float dy = pointGetting.AcquiredPoint.Y - midPoint.Y;

                    lineStartX = lineStartX + dx;
                    lineStartY = lineStartY + dy;
                    lineEndX = lineEndX + dx;
                    lineEndY = lineEndY + dy;       
                }
                else if (editingStatus == LineEditingStatus.Moving)
                {
                    //Obtain Delta X/Y
                    float deltaX = movingCurrentPoint.X - movingStartedPoint.X;
                    float deltaY = movingCurrentPoint.Y - movingStartedPoint.Y;

                    //Calculate Drawing Position of Start/End point after movement
                    lineStartX = lineStartX + deltaX;
                    lineStartY = lineStartY + deltaY;
                    lineEndX = lineEndX + deltaX;
                    lineEndY = lineEndY + deltaY;                    
                }

                //Set drawing color
                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawLine(lineStartX, lineStartY, lineEndX, lineEndY);
            }
            #endregion //Draw Appropriate Shape according Status
        }

        ///<summary>Append editable shape's context menu on passed menu collection</summary>
        ///<param name="menus">Menu collection to append menu of editable shape</param>
        public override void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
        {
        }

        ///<summary>Defines the actions on KeyDown event</summary>
        public override void KeyDown(CanvasKeyEventArgs keyEventArgs)
        {
            if (keyEventArgs == null)
            {
                throw new ArgumentNullException("keyEventArgs");
            }

            // Escape cancels an edit in progress. A live point-getting action is terminated only
            // in the three point-picking states; Moving, Rotating and JustFinished are simply
            // reset.
            if (keyEventArgs.KeyCode == Keys.Escape)
            {
                //Check whether it is editing state
                if (editingStatus != LineEditingStatus.None)
                {
                    //Terminate related getting action (if any)
                    if ((editingStatus == LineEditingStatus.StartPoint)
                        || (editingStatus == LineEditingStatus.EndPoint)
                        || (editingStatus == LineEditingStatus.MiddlePoint))
                    {
                        pointGetting.Terminate();
                    }

                    //Raise ActionCompleted event
                    PerformActionCompleted(new ActionResultEventArgs(true));

                    editingStatus = LineEditingStatus.None;
                    // Dropping the reference after cancelling keeps a cancelled action from being
                    // reused. A new one is created on the next hotspot press.
                    pointGetting = null;

                    //Set cursor
                    IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);
                    IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);

                    // Handled is set only when something was cancelled, so Escape in the idle
                    // state passes on to other handlers.
                    keyEventArgs.Handled = true;
                }
            }
            else
            {
                // Any other key goes to Nudge with the line being edited.
                Nudge(keyEventArgs, editingLine);
            }
        }

        ///<summary>Defines the actions on KeyUp event</summary>
        public override void KeyUp(CanvasKeyEventArgs keyEventArgs)
        {
        }

        ///<summary>Defines the actions on MouseDown event</summary>
        ///<param name="mouseEventArgs">CanvasMouseEventArgs instance for MouseDown event</param>
        public override void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            // Only a left press on an editable line can start an edit.
            if ((IsShapeEditable(editingLine))
                && (mouseEventArgs.Button == MouseButtons.Left))
            {
                // A new edit starts only from None. A press in any other state leaves the status
                // as it is, except JustFinished, which is cleared after the press is consumed.
                if (editingStatus == LineEditingStatus.None)
                {
                    // Hit-test order decides which mode wins when targets overlap: rotation
                    // handle, then start point, end point, midpoint, and finally the line body.
                    if (CanRotate(mouseEventArgs))
                    {
                        editingStatus = LineEditingStatus.Rotating;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, editingLine.StartPoint))
                    {
                        // The cursor jumps onto the hotspot so the point picking starts exactly at
                        // the current position.
                        IActionReceiver.SetCursorPosition(editingLine.StartPoint.X, editingLine.StartPoint.Y);
                        editingStatus = LineEditingStatus.StartPoint;
                        StartPointGettingAction();
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, editingLine.EndPoint))
                    {
                        IActionReceiver.SetCursorPosition(editingLine.EndPoint.X, editingLine.EndPoint.Y);
                        editingStatus = LineEditingStatus.EndPoint;
                        StartPointGettingAction();
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, PointUtil.MidPoint(editingLine.StartPoint, editingLine.EndPoint)))
                    {
                        var midPoint = PointUtil.MidPoint(editingLine.StartPoint, editingLine.EndPoint);

                        IActionReceiver.SetCursorPosition(midPoint.X, midPoint.Y);                    
                        editingStatus = LineEditingStatus.MiddlePoint;
                        StartPointGettingAction();
                    }
                    else if (((Control.ModifierKeys & Keys.Shift) == 0)
                        && OnShape(mouseEventArgs.X, mouseEventArgs.Y))
                    {
                        editingStatus = LineEditingStatus.Moving;
                        // Two separate points are created so MouseMove can update the current one
                        // without touching the start.
                        movingStartedPoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
                        movingCurrentPoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
                    }
                    else
                    {
                        editingStatus = LineEditingStatus.None;
                    }
                }

                // Any state but None marks the press as handled. This includes a press that only
                // clears JustFinished and a press during an active pick.
                mouseEventArgs.Handled = (editingStatus != LineEditingStatus.None);

                if (editingStatus == LineEditingStatus.JustFinished)
                {
                    editingStatus = LineEditingStatus.None;
                }
            }
            else if (editingStatus == LineEditingStatus.JustFinished)
            {
                editingStatus = LineEditingStatus.None;
                mouseEventArgs.Handled = true;
            }
        }

        ///<summary>Defines the actions on MouseMove event</summary>
        ///<param name="mouseEventArgs">CanvasMouseEventArgs instance for MouseMove event</param>
        public override void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            // Records the latest position for the Draw preview only. Nothing is committed until
            // MouseUp.
            if (editingStatus == LineEditingStatus.Moving)
            {
                movingCurrentPoint.Copy(mouseEventArgs.X, mouseEventArgs.Y);
            }

            // The move cursor shows during a drag, or while editing is allowed and the pointer is
            // on the line but not on a hotspot.
            if ((editingStatus == LineEditingStatus.Moving)
                || (IActionReceiver.Environment.AllowEditing && OnShape(mouseEventArgs.X, mouseEventArgs.Y)
                && (!OnHotspots(mouseEventArgs.X, mouseEventArgs.Y))))
            {
                IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Moving);
            }
            else
            {
                IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);
            }

            mouseEventArgs.Handled = true;
            // Only the action layers are redrawn here, since the stored line has not changed.
            IActionReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
        }

        ///<summary>Defines the actions on MouseUp event</summary>
        ///<param name="mouseEventArgs">CanvasMouseEventArgs instance for MouseUp event</param>
        public override void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            // Only body drags are committed on MouseUp. Endpoint and midpoint picks finish in the
            // point-getting completion handler.
            if (editingStatus == LineEditingStatus.Moving)
            {
                // The status goes straight to None, not JustFinished, so the press after a body
                // move is not swallowed.
                editingStatus = LineEditingStatus.None;

                // The offset is the release position minus the press position. For example, press
                // (2,3) and release (7,1) move the line by (5,-2).
                float xMovedPixel = mouseEventArgs.X - movingStartedPoint.X;
                float yMovedPixel = mouseEventArgs.Y - movingStartedPoint.Y;

                // A click without movement creates no undo token and raises no events.
                if ((xMovedPixel != 0) || (yMovedPixel != 0))
                {
                    //Get undo redo token
                    var undoRedoToken = IActionReceiver.UndoRedoStack.IssueNewToken(
                        IActionReceiver.CanvasId, "Line Move");

                    //Get a copy of original line
                    GsiShape origLine = editingLine.Clone();

                    // The clone above is taken before this Move so the undo command can restore
                    // the original position.
                    editingLine.Move(xMovedPixel, yMovedPixel);
                    IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);

                    //Raise ActionCompleted event
                    PerformActionCompleted();

                    //Raise ShapePropertyChanged event
                    IActionReceiver.ShapePropertyChanged(editingLine);

                    //Regist change
                    ICommand changeLineCmd = CreateShapePropertyChangedCmd(origLine, editingLine);
                    undoRedoToken.AddCommand(changeLineCmd);
                    IActionReceiver.UndoRedoStack.ReturnToken(undoRedoToken);
                }
            }
        }

        ///<summary>Defines the actions on MouseWheel event</summary>
        ///<param name="mouseEventArgs">CanvasMouseEventArgs instance for MouseWheel event</param>
        public override void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        ///<summary>Terminate the editing state</summary>
        public override void Terminate()
        {
            //Terminate pointGetting action if needed
            if ((editingStatus == LineEditingStatus.StartPoint)
                || (editingStatus == LineEditingStatus.EndPoint)
                || (editingStatus == LineEditingStatus.MiddlePoint))
            {
                // Only the point-picking states own a live point-getting action that must be
                // stopped.
                pointGetting.Terminate();
            }

            // The status is reset after terminating the point getting, so an idle action and
            // cursor remain whatever state editing was in.
            editingStatus = LineEditingStatus.None;

            //Set cursor
            IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);

            //Raise ActionCompleted event
            PerformActionCompleted(new ActionResultEventArgs(true, false));
        }
        #endregion //Public Virtual Method Overriding
    }
}
