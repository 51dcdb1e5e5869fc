/*
 * Edits a four-vertex polyline as a rectangle whose vertices run 0 lower-left, 1 lower-right, 2
 * upper-right, 3 upper-left, with a hotspot at each vertex and at each edge midpoint. Pressing a
 * hotspot records the handle in editingStatus and pushes a PointGettingAction; Draw previews from
 * its acquired point, and its completion handler commits through the matching Modify method. Each
 * resize moves points to an anchor, unrotates them by the angle of edge 0→1, shifts them along one
 * local axis and rotates them back, so a rotated rectangle stays rectangular. Most edits clone the
 * polyline first so that an undo command can hold both states.
 */
using Gsi.Framework.Shapes;
using Gsi.Framework.Factory;
using Gsi.Framework.Shapes.Manipulator;
using Gsi.Framework.UndoRedo;
using Gsi.Framework.Util;
using Gsi.Framework.Shapes.Associations;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.GettingAction;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;

namespace ZalmeFen.Controls.ControlCanvas.Editor
{
    /// <summary>
    /// 사각형을 변경하는 EditingAction입니다.
    /// </summary>
    public class RectangleEditingAction : ShapeEditingAction
    {
        /// <summary>
        /// Tracks what the action is doing. The eight corner and midpoint values name the handle
        /// whose PointGettingAction is running. JustFinished marks a committed handle edit or
        /// rotation, so the next mouse press is consumed and cleared. Moving covers a press, drag
        /// and release of the whole shape. Rotating is entered when CanRotate accepts a press.
        /// </summary>
        private enum RectangleEditingStatus
        {
            None,
            LowerLeft,
            UpperLeft,
            UpperRight,
            LowerRight,
            LeftMiddle,
            UpperMiddle,
            RightMiddle,
            LowerMiddle,
            JustFinished,
            Moving,
            Rotating
        }
        /// <summary>
        /// The shape being edited. The handle, preview and hotspot-move paths read Vertices[0]
        /// through Vertices[3] directly, so they need at least four vertices.
        /// </summary>
        private GsiPolyline editingPolyline; 
        /// <summary>
        /// Starts as None. MouseDown, StartEditingVertex, the completion handlers, Escape and
        /// Terminate set it, and Draw reads it to choose the preview.
        /// </summary>
        private RectangleEditingStatus editingStatus;
        /// <summary>
        /// Set by StartEditingVertex and by the retry in its completion handler. Its AcquiredPoint
        /// drives every handle preview and every Modify method. Escape sets it to null.
        /// </summary>
        private PointGettingAction pointGettingAction; //정보 획득용도
        /// <summary>
        /// Canvas position of the press that started a whole-shape move. MouseUp measures the final
        /// offset from it.
        /// </summary>
        private GsiPoint movingStartedPoint; 
        /// <summary>
        /// Updated in place on each MouseMove while Moving, so that DrawRectangleMoving can preview
        /// the offset from movingStartedPoint. MouseDown replaces both points with new objects.
        /// </summary>
        private GsiPoint movingCurrentPoint;

        /// <summary>
        /// 편집되는 Rectangle을 얻거나 설정합니다.
        /// </summary>
        public GsiPolyline EditingRectangle
        {
            // Returns the live polyline that this action edits in place, not a copy.
            get
            {
                return editingPolyline;
            }
            set
            {
                // The setter stores the reference, so the edits made here change the caller's
                // polyline object.
                editingPolyline = value;
            }
        }

        /// <summary>
        /// Pivot used by RotationCompleted: the polyline's BasePoint converted to a GsiPoint. It is
        /// read fresh on each access, so it follows later moves.
        /// </summary>
        protected override GsiPoint RotationRefPoint
        {
            get { return editingPolyline.BasePoint.ToGsiPoint(); }
        }

        /// <summary>
        /// RectangleEditingAction의 회전점
        /// </summary>
        public override GsiPoint RotationPoint
        {
            // Returns the same point as RotationRefPoint.
            get { return editingPolyline.BasePoint.ToGsiPoint(); }
        }

        /// <summary>
        /// Fixed at false here. RotateShape checks it, so unless a subclass overrides it,
        /// RotateShape in this class neither rotates nor records anything.
        /// </summary>
        public override bool ShapeRotatable
        {
            get { return false; }
        }

        /// <summary>
        /// Runs when the point action pushed by StartEditingVertex, or by a retry below, completes.
        /// Unless that action was terminated, the acquired point goes through the Modify method for
        /// the active handle. A valid result is committed with an undo command. A zero width or
        /// height discards the token and pushes a fresh point action, so the same handle keeps
        /// editing.
        /// </summary>
        private void pointGettingAction_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            // Removed first, whether or not it was terminated, so a retry below can push a new
            // point action in its place.
            IActionReceiver.RemoveAction(pointGettingAction);

            // The snapshot must be taken before the Modify call, because the Modify methods copy
            // the new coordinates into the polyline's own vertices. It becomes the undo state.
            GsiShape cloned = editingPolyline.Clone();
            bool isModified = false;
            // A terminated point action changes nothing here. Escape and Terminate reset
            // editingStatus themselves after terminating it.
            if (!args.TerminationOccurred)
            {
                // The token is issued before the edit and is then either returned with a command
                // or disposed, so no token outlives this handler.
                ActionToken undoRedoToken = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Rectangle Property Change");
                // A state other than the eight handle values leaves isModified false and takes the
                // retry branch.
                switch (this.editingStatus)
                {
                    case RectangleEditingStatus.LowerLeft:
                        isModified = ModifyLowerLeftPoint();
                        break;
                    case RectangleEditingStatus.UpperLeft:
                        isModified = ModifyUpperLeftPoint();
                        break;
                    case RectangleEditingStatus.UpperRight:
                        isModified = ModifyUpperRightPoint();
                        break;
                    case RectangleEditingStatus.LowerRight:
                        isModified = ModifyLowerRightPoint();
                        break;
                    case RectangleEditingStatus.LeftMiddle:
                        isModified = ModifyLeftMiddlePoint();
                        break;
                    case RectangleEditingStatus.UpperMiddle:
                        isModified = ModifyUpperMiddlePoint();
                        break;
                    case RectangleEditingStatus.RightMiddle:
                        isModified = ModifyRightMiddlePoint();
                        break;
                    case RectangleEditingStatus.LowerMiddle:
                        isModified = ModifyLowerMiddlePoint();
                        break;
                }
                if (isModified)
                {
                    // JustFinished makes the next MouseDown be consumed and reset to None. Draw
                    // adds nothing beyond the hotspots in this state.
                    this.editingStatus = RectangleEditingStatus.JustFinished;
                    IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                    // Order matters: the view is invalidated and completion is raised before the
                    // property-change notice, and the command is built last from the snapshot and
                    // the edited polyline.
                    PerformActionCompleted(new ActionResultEventArgs(false, true));
                    IActionReceiver.ShapePropertyChanged(editingPolyline);
                    ICommand cmdShapePropertyChanged = CreateShapePropertyChangedCmd(cloned, editingPolyline);
                    undoRedoToken.AddCommand(cmdShapePropertyChanged);
                    IActionReceiver.UndoRedoStack.ReturnToken(undoRedoToken);
                }
                else
                {
                    // The edit was rejected and nothing was written to the polyline, so the token
                    // is thrown away.
                    IActionReceiver.UndoRedoStack.DisposeToken(undoRedoToken);
                    // A new point action starts without a seed point. editingStatus keeps its
                    // handle value, so Draw keeps previewing that handle.
                    pointGettingAction = IActionReceiver.CreatePointGettingAction();
                    pointGettingAction.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGettingAction_ActionCompleted);
                    IActionReceiver.PushAction(pointGettingAction);
                    pointGettingAction.Initialize(IActionReceiver);
                }
            }
        }

        /// <summary>
        /// Preview for Moving. It draws a clone shifted by the distance from the press to the
        /// latest mouse position and leaves the real polyline untouched until MouseUp. Example: a
        /// press at (5,5) with the mouse now at (8,3) gives a shift of (3,-2).
        /// </summary>
        private void DrawRectangleMoving(IShapeDraw graphics)
        {
            float dx = movingCurrentPoint.X - movingStartedPoint.X;
            float dy = movingCurrentPoint.Y - movingStartedPoint.Y;
            GsiPolyline polylineTemp = new GsiPolyline();
            polylineTemp = (GsiPolyline)this.editingPolyline.Clone();
            polylineTemp.Move(dx, dy);
            graphics.DrawPolyline(polylineTemp);
        }

        /// <summary>
        /// Preview for the left-edge handle, the edge from vertex 3 to vertex 0. It works on clones
        /// only. The edge slides along the rectangle's own width axis to the acquired point, and
        /// the cursor's component along the edge is ignored. The arithmetic matches
        /// ModifyLeftMiddlePoint, but no width check is made here.
        /// </summary>
        private void DrawModifyLeftMiddlePoint(IShapeDraw graphics)
        {
            GsiPoint p0 = editingPolyline.Vertices[0].Clone();
            GsiPoint p1 = editingPolyline.Vertices[1].Clone();
            GsiPoint p2 = editingPolyline.Vertices[2].Clone();
            GsiPoint p3 = editingPolyline.Vertices[3].Clone();
            GsiPoint movingP = pointGettingAction.AcquiredPoint.Clone();

            // The midpoint of the moving edge is the origin of the local frame. Vertices 1 and 2
            // are not transformed, so they keep their world coordinates.
            GsiPoint pCenter = new GsiPoint((p0.X + p3.X) / 2, (p0.Y + p3.Y) / 2);
            // Direction of the bottom edge 0→1. Every handle uses this one angle as the
            // rectangle's rotation. Example: a bottom edge from (0,0) to (0,10) gives π/2.
            float angle = (float)Math.Atan2(p1.Y - p0.Y, p1.X - p0.X);

            // Translate to the midpoint, then unrotate, so that the cursor's local X is its signed
            // offset from the left edge along the width axis.
            p0.Move(-pCenter.X, -pCenter.Y);
            p0.Rotate(-angle);
            p3.Move(-pCenter.X, -pCenter.Y);
            p3.Rotate(-angle);
            movingP.Move(-pCenter.X, -pCenter.Y);
            movingP.Rotate(-angle);


            // Both ends of the edge move by the same local X, which keeps the edge perpendicular
            // to the bottom edge. Example: for the rectangle (0,0),(10,0),(10,5),(0,5) with the
            // cursor at (-3,4), the center is (0,2.5) and the local cursor is (-3,1.5), so
            // vertices 0 and 3 become (-3,0) and (-3,5).
            p0.X += movingP.X;
            p3.X += movingP.X;

            p0.Rotate(angle);
            p0.Move(pCenter.X, pCenter.Y);

            p3.Rotate(angle);
            p3.Move(pCenter.X, pCenter.Y);

            movingP.Rotate(angle);
            movingP.Move(pCenter.X, pCenter.Y);
            // The rectangle is drawn from the clones, with the two moved vertices in their usual
            // positions.
            DrawRectangle(graphics, p0, p1, p2, p3);
        }

        /// <summary>
        /// Preview for the top-edge handle, vertices 2 and 3, anchored at their midpoint. It
        /// follows the same steps as the left-edge preview, but the edge moves by the cursor's
        /// local Y, so only the height changes.
        /// </summary>
        private void DrawModifyUpperMiddlePoint(IShapeDraw graphics)
        {
            GsiPoint p0 = editingPolyline.Vertices[0].Clone();
            GsiPoint p1 = editingPolyline.Vertices[1].Clone();
            GsiPoint p2 = editingPolyline.Vertices[2].Clone();
            GsiPoint p3 = editingPolyline.Vertices[3].Clone();
            GsiPoint movingP = pointGettingAction.AcquiredPoint.Clone();

            GsiPoint pCenter = new GsiPoint((p2.X + p3.X) / 2, (p2.Y + p3.Y) / 2);
            float angle = (float)Math.Atan2(p1.Y - p0.Y, p1.X - p0.X);

            p2.Move(-pCenter.X, -pCenter.Y);
            p2.Rotate(-angle);
            p3.Move(-pCenter.X, -pCenter.Y);
            p3.Rotate(-angle);
            movingP.Move(-pCenter.X, -pCenter.Y);
            movingP.Rotate(-angle);


            // Example: for the rectangle (0,0),(10,0),(10,5),(0,5) with the cursor at (7,8), the
            // center is (5,5) and the local cursor is (2,3), so vertices 2 and 3 become (10,8) and
            // (0,8).
            p2.Y += movingP.Y;
            p3.Y += movingP.Y;

            p2.Rotate(angle);
            p2.Move(pCenter.X, pCenter.Y);

            p3.Rotate(angle);
            p3.Move(pCenter.X, pCenter.Y);

            movingP.Rotate(angle);
            movingP.Move(pCenter.X, pCenter.Y);
            DrawRectangle(graphics, p0, p1, p2, p3);
        }

        /// <summary>
        /// Preview for the right-edge handle, vertices 1 and 2, anchored at their midpoint. Only
        /// the cursor's local X counts, so only the width changes.
        /// </summary>
        private void DrawModifyRightMiddlePoint(IShapeDraw graphics)
        {
            GsiPoint p0 = editingPolyline.Vertices[0].Clone();
            GsiPoint p1 = editingPolyline.Vertices[1].Clone();
            GsiPoint p2 = editingPolyline.Vertices[2].Clone();
            GsiPoint p3 = editingPolyline.Vertices[3].Clone();
            GsiPoint movingP = pointGettingAction.AcquiredPoint.Clone();

            GsiPoint pCenter = new GsiPoint((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
            float angle = (float)Math.Atan2(p1.Y - p0.Y, p1.X - p0.X);

            p1.Move(-pCenter.X, -pCenter.Y);
            p1.Rotate(-angle);
            p2.Move(-pCenter.X, -pCenter.Y);
            p2.Rotate(-angle);
            movingP.Move(-pCenter.X, -pCenter.Y);
            movingP.Rotate(-angle);


            // Example: for the rectangle (0,0),(10,0),(10,5),(0,5) with the cursor at (14,3), the
            // center is (10,2.5) and the local cursor is (4,0.5), so vertices 1 and 2 become
            // (14,0) and (14,5).
            p1.X += movingP.X;
            p2.X += movingP.X;

            p1.Rotate(angle);
            p1.Move(pCenter.X, pCenter.Y);

            p2.Rotate(angle);
            p2.Move(pCenter.X, pCenter.Y);

            movingP.Rotate(angle);
            movingP.Move(pCenter.X, pCenter.Y);
            DrawRectangle(graphics, p0, p1, p2, p3);
        }

        /// <summary>
        /// Preview for the bottom-edge handle, vertices 0 and 1. These also define the rotation
        /// angle, but moving both by the same local Y shifts the edge without turning it, so the
        /// angle is unchanged.
        /// </summary>
        private void DrawModifyLowerMiddlePoint(IShapeDraw graphics)
        {
            GsiPoint p0 = editingPolyline.Vertices[0].Clone();
            GsiPoint p1 = editingPolyline.Vertices[1].Clone();
            GsiPoint p2 = editingPolyline.Vertices[2].Clone();
            GsiPoint p3 = editingPolyline.Vertices[3].Clone();
            GsiPoint movingP = pointGettingAction.AcquiredPoint.Clone();

            GsiPoint pCenter = new GsiPoint((p0.X + p1.X) / 2, (p0.Y + p1.Y) / 2);
            float angle = (float)Math.Atan2(p1.Y - p0.Y, p1.X - p0.X);

            p0.Move(-pCenter.X, -pCenter.Y);
            p0.Rotate(-angle);
            p1.Move(-pCenter.X, -pCenter.Y);
            p1.Rotate(-angle);
            movingP.Move(-pCenter.X, -pCenter.Y);
            movingP.Rotate(-angle);


            // Example: for the rectangle (0,0),(10,0),(10,5),(0,5) with the cursor at (3,-2), the
            // center is (5,0) and the local cursor is (-2,-2), so vertices 0 and 1 become (0,-2)
            // and (10,-2).
            p0.Y += movingP.Y;
            p1.Y += movingP.Y;

            p0.Rotate(angle);
            p0.Move(pCenter.X, pCenter.Y);

            p1.Rotate(angle);
            p1.Move(pCenter.X, pCenter.Y);

            movingP.Rotate(angle);
            movingP.Move(pCenter.X, pCenter.Y);
            DrawRectangle(graphics, p0, p1, p2, p3);
        }

        /// <summary>
        /// Commits the bottom-edge handle using the same transform as DrawModifyLowerMiddlePoint.
        /// Vertices 0 and 1 are overwritten only if the new height is not zero. Returns whether the
        /// polyline changed.
        /// </summary>
        private bool ModifyLowerMiddlePoint()
        {
            bool isValidRectangle = false;

            GsiPoint p0 = editingPolyline.Vertices[0].Clone();
            GsiPoint p1 = editingPolyline.Vertices[1].Clone();
            GsiPoint p2 = editingPolyline.Vertices[2].Clone();
            GsiPoint p3 = editingPolyline.Vertices[3].Clone();
            GsiPoint movingP = pointGettingAction.AcquiredPoint.Clone();

            GsiPoint pCenter = new GsiPoint((p0.X + p1.X) / 2, (p0.Y + p1.Y) / 2);
            float angle = (float)Math.Atan2(p1.Y - p0.Y, p1.X - p0.X);

            p0.Move(-pCenter.X, -pCenter.Y);
            p0.Rotate(-angle);
            p1.Move(-pCenter.X, -pCenter.Y);
            p1.Rotate(-angle);
            movingP.Move(-pCenter.X, -pCenter.Y);
            movingP.Rotate(-angle);


            p0.Y += movingP.Y;
            p1.Y += movingP.Y;

            p0.Rotate(angle);
            p0.Move(pCenter.X, pCenter.Y);

            p1.Rotate(angle);
            p1.Move(pCenter.X, pCenter.Y);

            movingP.Rotate(angle);
            movingP.Move(pCenter.X, pCenter.Y);

            // Height is measured from the new vertex 0 to the untouched vertex 3. Only placing the
            // bottom edge exactly on the top edge's line fails, and the handler then retries.
            if (IsvalidRectngleHeight(p0, editingPolyline.Vertices[3]))
            {
                isValidRectangle = true;
                editingPolyline.Vertices[0].Copy(p0);
                editingPolyline.Vertices[1].Copy(p1);
            }
            return isValidRectangle;
        }

        /// <summary>
        /// Commits the right-edge handle using the same transform as DrawModifyRightMiddlePoint.
        /// Returns whether vertices 1 and 2 were written.
        /// </summary>
        private bool ModifyRightMiddlePoint()
        {
            bool isValidRectangle = false;

            GsiPoint p0 = editingPolyline.Vertices[0].Clone();
            GsiPoint p1 = editingPolyline.Vertices[1].Clone();
            GsiPoint p2 = editingPolyline.Vertices[2].Clone();
            GsiPoint p3 = editingPolyline.Vertices[3].Clone();
            GsiPoint movingP = pointGettingAction.AcquiredPoint.Clone();

            GsiPoint pCenter = new GsiPoint((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
            float angle = (float)Math.Atan2(p1.Y - p0.Y, p1.X - p0.X);

            p1.Move(-pCenter.X, -pCenter.Y);
            p1.Rotate(-angle);
            p2.Move(-pCenter.X, -pCenter.Y);
            p2.Rotate(-angle);
            movingP.Move(-pCenter.X, -pCenter.Y);
            movingP.Rotate(-angle);


            p1.X += movingP.X;
            p2.X += movingP.X;

            p1.Rotate(angle);
            p1.Move(pCenter.X, pCenter.Y);

            p2.Rotate(angle);
            p2.Move(pCenter.X, pCenter.Y);

            movingP.Rotate(angle);
            movingP.Move(pCenter.X, pCenter.Y);

            // Width is measured from the untouched vertex 0 to the new vertex 1. Only a right edge
            // moved exactly onto the left edge's line fails.
            if (IsvalidRectngleWidth(editingPolyline.Vertices[0], p1))
            {
                isValidRectangle = true;
                editingPolyline.Vertices[1].Copy(p1);
                editingPolyline.Vertices[2].Copy(p2);
            }
            return isValidRectangle;
        }

        /// <summary>
        /// Commits the top-edge handle using the same transform as DrawModifyUpperMiddlePoint.
        /// Returns whether vertices 2 and 3 were written.
        /// </summary>
        private bool ModifyUpperMiddlePoint()
        {
            bool isValidRectangle = false;

            GsiPoint p0 = editingPolyline.Vertices[0].Clone();
            GsiPoint p1 = editingPolyline.Vertices[1].Clone();
            GsiPoint p2 = editingPolyline.Vertices[2].Clone();
            GsiPoint p3 = editingPolyline.Vertices[3].Clone();
            GsiPoint movingP = pointGettingAction.AcquiredPoint.Clone();

            GsiPoint pCenter = new GsiPoint((p2.X + p3.X) / 2, (p2.Y + p3.Y) / 2);
            float angle = (float)Math.Atan2(p1.Y - p0.Y, p1.X - p0.X);

            p2.Move(-pCenter.X, -pCenter.Y);
            p2.Rotate(-angle);
            p3.Move(-pCenter.X, -pCenter.Y);
            p3.Rotate(-angle);
            movingP.Move(-pCenter.X, -pCenter.Y);
            movingP.Rotate(-angle);


            p2.Y += movingP.Y;
            p3.Y += movingP.Y;

            p2.Rotate(angle);
            p2.Move(pCenter.X, pCenter.Y);

            p3.Rotate(angle);
            p3.Move(pCenter.X, pCenter.Y);

            movingP.Rotate(angle);
            movingP.Move(pCenter.X, pCenter.Y);

            // Height is measured from the untouched vertex 0 to the new vertex 3. Only a top edge
            // moved exactly onto the bottom edge's line fails.
            if (IsvalidRectngleHeight(editingPolyline.Vertices[0], p3))
            {
                isValidRectangle = true;
                editingPolyline.Vertices[2].Copy(p2);
                editingPolyline.Vertices[3].Copy(p3);
            }
            return isValidRectangle;
        }

        /// <summary>
        /// Commits the left-edge handle using the same transform as DrawModifyLeftMiddlePoint.
        /// Returns whether vertices 0 and 3 were written.
        /// </summary>
        private bool ModifyLeftMiddlePoint()
        {
            bool isValidRectangle = false;

            GsiPoint p0 = editingPolyline.Vertices[0].Clone();
            GsiPoint p1 = editingPolyline.Vertices[1].Clone();
            GsiPoint p2 = editingPolyline.Vertices[2].Clone();
            GsiPoint p3 = editingPolyline.Vertices[3].Clone();
            GsiPoint movingP = pointGettingAction.AcquiredPoint.Clone();

            GsiPoint pCenter = new GsiPoint((p0.X + p3.X) / 2, (p0.Y + p3.Y) / 2);
            float angle = (float)Math.Atan2(p1.Y - p0.Y, p1.X - p0.X);

            p0.Move(-pCenter.X, -pCenter.Y);
            p0.Rotate(-angle);
            p3.Move(-pCenter.X, -pCenter.Y);
            p3.Rotate(-angle);
            movingP.Move(-pCenter.X, -pCenter.Y);
            movingP.Rotate(-angle);


            p0.X += movingP.X;
            p3.X += movingP.X;

            p0.Rotate(angle);
            p0.Move(pCenter.X, pCenter.Y);

            p3.Rotate(angle);
            p3.Move(pCenter.X, pCenter.Y);

            movingP.Rotate(angle);
            movingP.Move(pCenter.X, pCenter.Y);

            // Width is measured from the new vertex 0 to the untouched vertex 1. Only a left edge
            // moved exactly onto the right edge's line fails.
            if (IsvalidRectngleWidth(p0, editingPolyline.Vertices[1]))
            {
                isValidRectangle = true;
                editingPolyline.Vertices[0].Copy(p0);
                editingPolyline.Vertices[3].Copy(p3);
            }
            return isValidRectangle;
        }

        /// <summary>
        /// Commits a drag of the lower-left corner with vertex 2 as the fixed opposite corner. In
        /// the frame anchored at the old vertex 0, vertex 1 takes the cursor's local Y and vertex 3
        /// its local X, so both adjacent edges follow the new corner and keep their directions.
        /// Example: the rectangle (0,0),(10,0),(10,5),(0,5) with the cursor at (-2,-1) becomes
        /// (-2,-1),(10,-1),(10,5),(-2,5).
        /// </summary>
        private bool ModifyLowerLeftPoint()
        {
            bool isValidRectangle = false;

            // extract features
            GsiPoint p0 = editingPolyline.Vertices[0].Clone();
            GsiPoint p1 = editingPolyline.Vertices[1].Clone();
            GsiPoint p2 = editingPolyline.Vertices[2].Clone();
            GsiPoint p3 = editingPolyline.Vertices[3].Clone();
            GsiPoint movingP = pointGettingAction.AcquiredPoint.Clone();

            // Taken from the unmodified vertices, so a corner edit keeps the rectangle's rotation.
            float angle = (float)Math.Atan2(p1.Y - p0.Y, p1.X - p0.X);

            // An untransformed copy of the cursor point. It becomes vertex 0 directly, because in
            // the local frame the new corner sits exactly at the cursor.
            GsiPoint MovedP = new GsiPoint(movingP.X, movingP.Y, movingP.Z);
            // Vertex 0 is the anchor and is not itself translated. Vertex 2 is never transformed.
            p1.Move(-p0.X, -p0.Y);
            p1.Rotate(-angle);

            p3.Move(-p0.X, -p0.Y);
            p3.Rotate(-angle);

            movingP.Move(-p0.X, -p0.Y);
            movingP.Rotate(-angle);

            p1.Y += movingP.Y;
            p3.X += movingP.X;


            p1.Rotate(angle);
            p1.Move(p0.X, p0.Y);

            p3.Rotate(angle);
            p3.Move(p0.X, p0.Y);

            // Width runs from the cursor to the new vertex 1 and height from the cursor to the new
            // vertex 3. The check fails only when the cursor lies exactly on the line of the far
            // right edge or of the top edge.
            if (IsvalidRectngleWidthAndHeight(MovedP, p1, p3))
            {
                isValidRectangle = true;
                editingPolyline.Vertices[0].Copy(MovedP);
                editingPolyline.Vertices[3].Copy(p3);
                editingPolyline.Vertices[1].Copy(p1);
            }

            return isValidRectangle;
        }

        /// <summary>
        /// Commits a drag of the lower-right corner, anchored at the old vertex 1, with vertex 3
        /// fixed. Vertex 0 takes the cursor's local Y, vertex 2 its local X, and the cursor point
        /// itself becomes vertex 1.
        /// </summary>
        private bool ModifyLowerRightPoint()
        {
            bool isValidRectangle = false;

            // extract features
            GsiPoint p0 = editingPolyline.Vertices[0].Clone();
            GsiPoint p1 = editingPolyline.Vertices[1].Clone();
            GsiPoint p2 = editingPolyline.Vertices[2].Clone();
            GsiPoint p3 = editingPolyline.Vertices[3].Clone();
            GsiPoint movingP = pointGettingAction.AcquiredPoint.Clone();

            float angle = (float)Math.Atan2(p1.Y - p0.Y, p1.X - p0.X);

            GsiPoint MovedP = new GsiPoint(movingP.X, movingP.Y, movingP.Z);
            p0.Move(-p1.X, -p1.Y);
            p0.Rotate(-angle);

            p2.Move(-p1.X, -p1.Y);
            p2.Rotate(-angle);

            movingP.Move(-p1.X, -p1.Y);
            movingP.Rotate(-angle);


            // Vertex 0 shares the bottom edge with the dragged corner, so it follows the local Y.
            // Vertex 2 shares the right edge, so it follows the local X.
            p0.Y += movingP.Y;
            p2.X += movingP.X;
            p0.Rotate(angle);
            p0.Move(p1.X, p1.Y);

            p2.Rotate(angle);
            p2.Move(p1.X, p1.Y);

            // The check uses the new vertex 0, the cursor as vertex 1 and the untouched vertex 3.
            // This measures the width and the height of the left edge as they will be after the
            // edit.
            if (IsvalidRectngleWidthAndHeight(p0, MovedP, editingPolyline.Vertices[3]))
            {
                isValidRectangle = true;
                editingPolyline.Vertices[1].Copy(MovedP);
                editingPolyline.Vertices[2].Copy(p2);
                editingPolyline.Vertices[0].Copy(p0);
            }

            return isValidRectangle;
        }

        /// <summary>
        /// Commits a drag of the upper-right corner, anchored at the old vertex 2, with vertex 0
        /// fixed. Vertex 3 takes the cursor's local Y, vertex 1 its local X, and the cursor point
        /// becomes vertex 2.
        /// </summary>
        private bool ModifyUpperRightPoint()
        {
            bool isValidRectangle = false;
            // extract features
            GsiPoint p0 = editingPolyline.Vertices[0].Clone();
            GsiPoint p1 = editingPolyline.Vertices[1].Clone();
            GsiPoint p2 = editingPolyline.Vertices[2].Clone();
            GsiPoint p3 = editingPolyline.Vertices[3].Clone();
            GsiPoint movingP = pointGettingAction.AcquiredPoint.Clone();

            float angle = (float)Math.Atan2(p1.Y - p0.Y, p1.X - p0.X);

            GsiPoint MovedP = new GsiPoint(movingP.X, movingP.Y, movingP.Z);
            p1.Move(-p2.X, -p2.Y);
            p1.Rotate(-angle);

            p3.Move(-p2.X, -p2.Y);
            p3.Rotate(-angle);

            movingP.Move(-p2.X, -p2.Y);
            movingP.Rotate(-angle);

            // Vertex 3 shares the top edge with the dragged corner and vertex 1 shares the right
            // edge, which gives the split between the Y and X shifts.
            p3.Y += movingP.Y;
            p1.X += movingP.X;

            p1.Rotate(angle);
            p1.Move(p2.X, p2.Y);

            p3.Rotate(angle);
            p3.Move(p2.X, p2.Y);

            // The check uses the fixed vertex 0 and the new vertices 1 and 3, which span the new
            // width and height from the fixed corner.
            if (IsvalidRectngleWidthAndHeight(p0, p1, p3))
            {
                isValidRectangle = true;
                editingPolyline.Vertices[2].Copy(MovedP);
                editingPolyline.Vertices[3].Copy(p3);
                editingPolyline.Vertices[1].Copy(p1);
            }

            return isValidRectangle;
        }

        /// <summary>
        /// Commits a drag of the upper-left corner, anchored at the old vertex 3, with vertex 1
        /// fixed. Vertex 2 takes the cursor's local Y, vertex 0 its local X, and the cursor point
        /// becomes vertex 3.
        /// </summary>
        private bool ModifyUpperLeftPoint()
        {
            bool isValidRectangle = false;
            // extract features
            GsiPoint p0 = editingPolyline.Vertices[0].Clone();
            GsiPoint p1 = editingPolyline.Vertices[1].Clone();
            GsiPoint p2 = editingPolyline.Vertices[2].Clone();
            GsiPoint p3 = editingPolyline.Vertices[3].Clone();
            GsiPoint movingP = pointGettingAction.AcquiredPoint.Clone();

            float angle = (float)Math.Atan2(p1.Y - p0.Y, p1.X - p0.X);

            GsiPoint MovedP = new GsiPoint(movingP.X, movingP.Y, movingP.Z);
            p0.Move(-p3.X, -p3.Y);
            p0.Rotate(-angle);

            p2.Move(-p3.X, -p3.Y);
            p2.Rotate(-angle);

            movingP.Move(-p3.X, -p3.Y);
            movingP.Rotate(-angle);

            // Vertex 2 shares the top edge with the dragged corner and vertex 0 shares the left
            // edge.
            p2.Y += movingP.Y;
            p0.X += movingP.X;

            p0.Rotate(angle);
            p0.Move(p3.X, p3.Y);

            p2.Rotate(angle);
            p2.Move(p3.X, p3.Y);

            // The check uses the new vertex 0, the fixed vertex 1 and the cursor as vertex 3.
            if (IsvalidRectngleWidthAndHeight(p0, p1, MovedP))
            {
                isValidRectangle = true;
                editingPolyline.Vertices[3].Copy(MovedP);
                editingPolyline.Vertices[2].Copy(p2);
                editingPolyline.Vertices[0].Copy(p0);
            }

            return isValidRectangle;
        }

        /// <summary>
        /// Preview counterpart of ModifyLowerLeftPoint. It applies the same frame transform to
        /// clones and does not check width or height, so a degenerate outline can appear here even
        /// though the handler would reject it.
        /// </summary>
        private void DrawModifyLowerLeftPoint(IShapeDraw graphics)
        {
            GsiPoint p0 = editingPolyline.Vertices[0].Clone();
            GsiPoint p1 = editingPolyline.Vertices[1].Clone();
            GsiPoint p2 = editingPolyline.Vertices[2].Clone();
            GsiPoint p3 = editingPolyline.Vertices[3].Clone();
            GsiPoint movingP = pointGettingAction.AcquiredPoint.Clone();

            float angle = (float)Math.Atan2(p1.Y - p0.Y, p1.X - p0.X);

            p1.Move(-p0.X, -p0.Y);
            p1.Rotate(-angle);

            p3.Move(-p0.X, -p0.Y);
            p3.Rotate(-angle);

            movingP.Move(-p0.X, -p0.Y);
            movingP.Rotate(-angle);

            p1.Y += movingP.Y;
            p3.X += movingP.X;

            p1.Rotate(angle);
            p1.Move(p0.X, p0.Y);

            p3.Rotate(angle);
            p3.Move(p0.X, p0.Y);

            // Rotating and translating back returns movingP to the acquired point, up to float
            // rounding, so the drawn corner tracks the cursor.
            movingP.Rotate(angle);
            movingP.Move(p0.X, p0.Y);

            // Vertex 2 is drawn unchanged as the fixed opposite corner.
            DrawRectangle(graphics, movingP, p1, p2, p3);
        }

        /// <summary>
        /// Preview counterpart of ModifyLowerRightPoint, anchored at vertex 1. Vertex 0 follows the
        /// local Y, vertex 2 follows the local X, and the cursor is drawn as vertex 1.
        /// </summary>
        private void DrawModifyLowerRightPoint(IShapeDraw graphics)
        {
            GsiPoint p0 = editingPolyline.Vertices[0].Clone();
            GsiPoint p1 = editingPolyline.Vertices[1].Clone();
            GsiPoint p2 = editingPolyline.Vertices[2].Clone();
            GsiPoint p3 = editingPolyline.Vertices[3].Clone();
            GsiPoint movingP = pointGettingAction.AcquiredPoint.Clone();

            float angle = (float)Math.Atan2(p1.Y - p0.Y, p1.X - p0.X);

            p0.Move(-p1.X, -p1.Y);
            p0.Rotate(-angle);

            p2.Move(-p1.X, -p1.Y);
            p2.Rotate(-angle);

            movingP.Move(-p1.X, -p1.Y);
            movingP.Rotate(-angle);

            p0.Y += movingP.Y;
            p2.X += movingP.X;

            p0.Rotate(angle);
            p0.Move(p1.X, p1.Y);

            p2.Rotate(angle);
            p2.Move(p1.X, p1.Y);

            movingP.Rotate(angle);
            movingP.Move(p1.X, p1.Y);

            // Vertex 3 is drawn unchanged as the fixed opposite corner.
            DrawRectangle(graphics, p0, movingP, p2, p3);
        }

        /// <summary>
        /// Preview counterpart of ModifyUpperRightPoint, anchored at vertex 2. Vertex 3 follows the
        /// local Y, vertex 1 follows the local X, and the cursor is drawn as vertex 2.
        /// </summary>
        private void DrawModifyUpperRightPoint(IShapeDraw graphics)
        {
            GsiPoint p0 = editingPolyline.Vertices[0].Clone();
            GsiPoint p1 = editingPolyline.Vertices[1].Clone();
            GsiPoint p2 = editingPolyline.Vertices[2].Clone();
            GsiPoint p3 = editingPolyline.Vertices[3].Clone();
            GsiPoint movingP = pointGettingAction.AcquiredPoint.Clone();

            float angle = (float)Math.Atan2(p1.Y - p0.Y, p1.X - p0.X);

            p1.Move(-p2.X, -p2.Y);
            p1.Rotate(-angle);

            p3.Move(-p2.X, -p2.Y);
            p3.Rotate(-angle);

            movingP.Move(-p2.X, -p2.Y);
            movingP.Rotate(-angle);

            p3.Y += movingP.Y;
            p1.X += movingP.X;

            p1.Rotate(angle);
            p1.Move(p2.X, p2.Y);

            p3.Rotate(angle);
            p3.Move(p2.X, p2.Y);

            movingP.Rotate(angle);
            movingP.Move(p2.X, p2.Y);

            // Vertex 0 is drawn unchanged as the fixed opposite corner.
            DrawRectangle(graphics, p0, p1, movingP, p3);
        }

        /// <summary>
        /// Preview counterpart of ModifyUpperLeftPoint, anchored at vertex 3. Vertex 2 follows the
        /// local Y, vertex 0 follows the local X, and the cursor is drawn as vertex 3.
        /// </summary>
        private void DrawModifyUpperLeftPoint(IShapeDraw graphics)
        {
            GsiPoint p0 = editingPolyline.Vertices[0].Clone();
            GsiPoint p1 = editingPolyline.Vertices[1].Clone();
            GsiPoint p2 = editingPolyline.Vertices[2].Clone();
            GsiPoint p3 = editingPolyline.Vertices[3].Clone();
            GsiPoint movingP = pointGettingAction.AcquiredPoint.Clone();

            float angle = (float)Math.Atan2(p1.Y - p0.Y, p1.X - p0.X);

            p0.Move(-p3.X, -p3.Y);
            p0.Rotate(-angle);

            p2.Move(-p3.X, -p3.Y);
            p2.Rotate(-angle);

            movingP.Move(-p3.X, -p3.Y);
            movingP.Rotate(-angle);

            p2.Y += movingP.Y;
            p0.X += movingP.X;

            p0.Rotate(angle);
            p0.Move(p3.X, p3.Y);

            p2.Rotate(angle);
            p2.Move(p3.X, p3.Y);

            movingP.Rotate(angle);
            movingP.Move(p3.X, p3.Y);

            // Vertex 1 is drawn unchanged as the fixed opposite corner.
            DrawRectangle(graphics, p0, p1, p2, movingP);
        }

        /// <summary>
        /// Draws four lines that close back to pt0, so a preview appears as a closed quadrilateral
        /// whatever the polyline's Closed flag says.
        /// </summary>
        private static void DrawRectangle(IShapeDraw graphics, GsiPoint pt0, GsiPoint pt1, GsiPoint pt2, GsiPoint pt3)
        {
            graphics.DrawLine(pt0, pt1);
            graphics.DrawLine(pt1, pt2);
            graphics.DrawLine(pt2, pt3);
            graphics.DrawLine(pt3, pt0);
        }

        /// <summary>
        /// Finds the first hotspot under the cursor and maps it to a handle state. It checks vertex
        /// i, then the midpoint of edge i→i+1, before moving on to i+1. On a hit it pushes a
        /// PointGettingAction seeded at the hotspot, moves the cursor there and marks the event
        /// handled. On a miss nothing changes.
        /// </summary>
        private void StartEditingVertex(CanvasMouseEventArgs mouseEventArgs)
        {
            bool pointFound = false;
            GsiPoint modifiedPoint = new GsiPoint();
            for (int i = 0; i < editingPolyline.Vertices.Count; ++i)
            {
                if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, editingPolyline.Vertices[i]))
                {
                    // The vertex order fixes the handle names. An index of 4 or more matches no
                    // case, so editingStatus keeps its old value while pointFound is still set.
                    switch (i)
                    {
                        case 0:
                            editingStatus = RectangleEditingStatus.LowerLeft;
                            break;
                        case 1:
                            editingStatus = RectangleEditingStatus.LowerRight;
                            break;
                        case 2:
                            editingStatus = RectangleEditingStatus.UpperRight;
                            break;
                        case 3:
                            editingStatus = RectangleEditingStatus.UpperLeft;
                            break;
                    }
                    pointFound = true;
                    modifiedPoint.Copy(editingPolyline.Vertices[i]);
                    break;
                }
                else
                {
                    // The modulo closes the loop, so i = 3 gives the edge from vertex 3 back to
                    // vertex 0, which is the left edge.
                    GsiPoint midPoint = PointUtil.MidPoint(editingPolyline.Vertices[i], editingPolyline.Vertices[(i + 1) % editingPolyline.Vertices.Count]);
                    if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, midPoint))
                    {
                        switch (i)
                        {
                            case 0:
                                editingStatus = RectangleEditingStatus.LowerMiddle;
                                break;
                            case 1:
                                editingStatus = RectangleEditingStatus.RightMiddle;
                                break;
                            case 2:
                                editingStatus = RectangleEditingStatus.UpperMiddle;
                                break;
                            case 3:
                                editingStatus = RectangleEditingStatus.LeftMiddle;
                                break;
                        }
                        pointFound = true;
                        modifiedPoint.Copy(midPoint);
                        break;
                    }
                }
            }
            // The point action is created only after the loop, so at most one is pushed per press.
            if (pointFound)
            {
                pointGettingAction = IActionReceiver.CreatePointGettingAction();
                pointGettingAction.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGettingAction_ActionCompleted);
                IActionReceiver.PushAction(pointGettingAction);
                // Seeding with modifiedPoint and copying it into AcquiredPoint makes the first
                // preview frame equal the current rectangle instead of starting from some other
                // point.
                pointGettingAction.Initialize(IActionReceiver, modifiedPoint);
                pointGettingAction.AcquiredPoint.Copy(modifiedPoint);
                // Moves the canvas cursor onto the hotspot, so the point action starts from the
                // handle's exact position.
                IActionReceiver.SetCursorPosition(modifiedPoint.X, modifiedPoint.Y);
                mouseEventArgs.Handled = true;
            }
        }

        /// <summary>
        /// Handles a double-click. If there are more than two vertices and a vertex hotspot is hit,
        /// that vertex is removed. Otherwise the click is projected onto each edge, and a vertex is
        /// inserted where it falls within half a hotspot of an edge's interior. Any change detaches
        /// associated hatches, replaces the manipulator and is recorded as one undo entry.
        /// </summary>
        private void AddOrRemoveVertices(CanvasMouseEventArgs mouseEventArgs)
        {
            // The environment's hotspot pixel size, converted with DistanceToReal and halved, so
            // the insertion tolerance is the hotspot radius in canvas units.
            float hitRange = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize) / 2;
            int targetVertexIndex = -1;
            bool verticesRemoved = false;
            bool verticesAdded = false;
            int i = 0;


            // Snapshot for the undo command, taken before either the removal or the insertion
            // changes the vertex list.
            GsiShape cloned = this.editingPolyline.Clone();

            // With two or fewer vertices removal is skipped, so a double-click on a vertex falls
            // through to the insertion test.
            if (editingPolyline.Vertices.Count > 2)
            {
                for (; i < editingPolyline.Vertices.Count; ++i)
                {
                    if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, editingPolyline.Vertices[i]))
                    {
                        targetVertexIndex = i;
                        break;
                    }
                }
                if (targetVertexIndex >= 0)
                {
                    // Only the first vertex found under the cursor is removed.
                    editingPolyline.Vertices.RemoveAt(targetVertexIndex);
                    verticesRemoved = true;
                }
            }
            if (!verticesRemoved)
            {
                // The open edges i→i+1 are tested in order and the first one close enough wins.
                // The closing edge is tested only after all of them.
                for (i = 0; i < editingPolyline.Vertices.Count - 1; ++i)
                {
                    float segX = editingPolyline.Vertices[i + 1].X - editingPolyline.Vertices[i].X;
                    float segY = editingPolyline.Vertices[i + 1].Y - editingPolyline.Vertices[i].Y;
                    float ptX = mouseEventArgs.X - editingPolyline.Vertices[i].X;
                    float ptY = mouseEventArgs.Y - editingPolyline.Vertices[i].Y;
                    // Dot product of the edge vector and the vector from the edge start to the
                    // click. Dividing it by the squared edge length gives the projection parameter
                    // along the edge.
                    float dotProduct = segX * ptX + segY * ptY;

                    // Together with the next test, this keeps the parameter strictly between 0 and
                    // 1, so clicks that project onto an endpoint or beyond it are ignored.
                    if (dotProduct > 0)
                    {
                        float segLenSquared = segX * segX + segY * segY;

                        if (segLenSquared > dotProduct)
                        {
                            // Example: the edge (0,0)→(10,0) with a click at (4,0.3) gives a dot
                            // product of 40, a squared length of 100, a parameter of 0.4 and the
                            // foot point (4,0), which is 0.3 from the click.
                            float param = dotProduct / segLenSquared;
                            GsiPoint closest = new GsiPoint(param * segX + editingPolyline.Vertices[i].X, param * segY + editingPolyline.Vertices[i].Y);

                            if (closest.DistanceTo(mouseEventArgs.X, mouseEventArgs.Y) < hitRange)
                            {
                                // Inserting at i + 1 puts the new vertex between the two ends of
                                // the edge it lies on.
                                editingPolyline.Vertices.Insert(i + 1, closest);
                                verticesAdded = true;
                                break;
                            }
                        }
                    }
                }
                // For a closed polyline, the edge from the last vertex back to vertex 0 is tested
                // the same way. A vertex found there is appended, which places it between the last
                // vertex and vertex 0.
                if (editingPolyline.Closed && !verticesAdded)
                {
                    float segX = editingPolyline.Vertices[0].X - editingPolyline.Vertices[editingPolyline.Vertices.Count - 1].X;
                    float segY = editingPolyline.Vertices[0].Y - editingPolyline.Vertices[editingPolyline.Vertices.Count - 1].Y;
                    float ptX = mouseEventArgs.X - editingPolyline.Vertices[editingPolyline.Vertices.Count - 1].X;
                    float ptY = mouseEventArgs.Y - editingPolyline.Vertices[editingPolyline.Vertices.Count - 1].Y;
                    float dotProduct = segX * ptX + segY * ptY;

                    if (dotProduct > 0)
                    {
                        float segLenSquared = segX * segX + segY * segY;

                        if (segLenSquared > dotProduct)
                        {
                            float param = dotProduct / segLenSquared;
                            GsiPoint closest = new GsiPoint(param * segX + editingPolyline.Vertices[editingPolyline.Vertices.Count - 1].X, param * segY + editingPolyline.Vertices[editingPolyline.Vertices.Count - 1].Y);

                            if (closest.DistanceTo(mouseEventArgs.X, mouseEventArgs.Y) < hitRange)
                            {
                                editingPolyline.Vertices.Add(closest);
                                verticesAdded = true;
                            }
                        }
                    }
                }
            }

            if (verticesAdded || verticesRemoved)
            {
                ActionToken undoRedoToken = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Rectangle Property Change");
                // The handlers are first copied into a new list, so the loop enumerates a snapshot
                // even if unregistering changes the document's association set.
                foreach (IShapeAssociationHandler handler in new List<IShapeAssociationHandler>(IActionReceiver.Document.ShapeAssociations.GetHandlers(editingPolyline)))
                {
                    if (handler.AssociatedShape.ShapeType == GsiShapeType.Hatch)
                    {
                        // An associated hatch is detached. Associativity is turned off, its
                        // boundary is replaced by deep clones of the current boundary shapes, and
                        // it is unregistered. Both the unregister commands and a remove command
                        // holding the old and new boundary lists go into the same token.
                        GsiHatch hatch = (GsiHatch)handler.AssociatedShape;
                        hatch.Associativity = false;
                        ReadOnlyCollection<GsiShape> boundaryList = hatch.BoundaryShapeList;
                        hatch.ClearBoundaryShapes();
                        hatch.AddBoundaryShapes(ShapeUtil.CreateDeepClone(boundaryList));
                        IList<ICommand> unregCmdList = IActionReceiver.Document.ShapeAssociations.UnregisterAssociatedShape(hatch, IActionReceiver.UndoRedoTargetDocumentId);
                        ICommand unregCmd = new HatchAssociationRemoveCmd(IActionReceiver.UndoRedoTargetDocumentId, IActionReceiver.Document, hatch, boundaryList, hatch.BoundaryShapeList);
                        undoRedoToken.AddCommand(unregCmdList);
                        undoRedoToken.AddCommand(unregCmd);
                    }
                }
                // Once the vertex count has changed, the polyline no longer has the four vertices
                // the rectangle handles index, so its manipulator is set to the None type from
                // ShapeFactory.
                editingPolyline.Manipulator = ShapeFactory.GetManipulator(GsiManipulatorType.None);
                mouseEventArgs.Handled = true;
                IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                // Completion is raised before the property-change notice and before the command is
                // recorded, in the same order as the handle commit.
                PerformActionCompleted(new ActionResultEventArgs(false, true));

                IActionReceiver.ShapePropertyChanged(editingPolyline);
                ICommand cmdShapePropertyChanged = CreateShapePropertyChangedCmd(cloned, editingPolyline);
                undoRedoToken.AddCommand(cmdShapePropertyChanged);
                IActionReceiver.UndoRedoStack.ReturnToken(undoRedoToken);
            }
        }

        /// <summary>
        /// Width is the distance p0→p1 and height is p0→p3. Only an exact zero fails, so any
        /// positive length passes however small it is.
        /// </summary>
        private static bool IsvalidRectngleWidthAndHeight(GsiPoint p0, GsiPoint p1, GsiPoint p3)
        {
            bool result = false;
            float width = Math.Abs(p0.DistanceTo(p1));
            float height = Math.Abs(p0.DistanceTo(p3));

            if (width > 0.0f && height > 0.0f)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Passes unless p0 and p1 coincide exactly.
        /// </summary>
        private static bool IsvalidRectngleWidth(GsiPoint p0, GsiPoint p1)
        {
            bool result = false;
            float width = Math.Abs(p0.DistanceTo(p1));

            if (width > 0.0f)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Passes unless p0 and p3 coincide exactly.
        /// </summary>
        private static bool IsvalidRectngleHeight(GsiPoint p0, GsiPoint p3)
        {
            bool result = false;
            float height = Math.Abs(p0.DistanceTo(p3));

            if (height > 0.0f)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Moves the selected hotspots by (dx, dy) and keeps the shape rectangular. Ids below the
        /// vertex count are vertices, and id count + i is the midpoint of edge i→i+1. The work is
        /// done on a cloned vertex list, so a rejected move leaves the polyline untouched. Returns
        /// true when the polyline was updated.
        /// </summary>
        private bool MoveHotsSpots(float dx, float dy)
        {
            bool isMoved = false;

            if (IsShapeEditable(editingPolyline))
            {
                bool result = false;
                List<GsiPoint> vertices = PointUtil.CreateClone(editingPolyline.Vertices);
                GsiShape integrityCheckingClone = editingPolyline.Clone();
                // Later iterations see the working list as earlier ones left it, so several
                // selected hotspots combine.
                for (int i = 0; i < this.SelectedHotspots.Count; i++)
                {
                    int count = editingPolyline.Vertices.Count;
                    // Ids at or above the vertex count are edge midpoints. Example with four
                    // vertices: id 6 is segment 2, the edge from vertex 2 to vertex 3, which is
                    // the top edge.
                    if (this.SelectedHotspots[i].HotspotId > count - 1)
                    {
                        int segmentIndex = this.SelectedHotspots[i].HotspotId - count;

                        // points to move
                        int p0i = segmentIndex;
                        int p1i = (segmentIndex + 1) % count;

                        GsiPoint midP = PointUtil.MidPoint(this.editingPolyline.Vertices[p0i], this.editingPolyline.Vertices[p1i]);

                        GsiPoint modified_midP = midP.Clone2D();
                        modified_midP.Move(dx, dy);

                        // Read from the working list, so an earlier hotspot in this loop that
                        // moved vertex 0 or 1 changes the angle used for later ones.
                        float angle = (float)Math.Atan2(vertices[1].Y - vertices[0].Y, vertices[1].X - vertices[0].X);

                        // unrotate and revert translation
                        vertices[p0i].Move(-midP.X, -midP.Y);
                        vertices[p0i].Rotate(-angle);

                        vertices[p1i].Move(-midP.X, -midP.Y);
                        vertices[p1i].Rotate(-angle);

                        modified_midP.Move(-midP.X, -midP.Y);
                        modified_midP.Rotate(-angle);

                        // Segments 0 and 2 are the bottom and top edges and move along the local Y
                        // axis. Segments 1 and 3, the right and left edges, move along local X.
                        if (p0i == 0 || p0i == 2)
                        {
                            vertices[p0i].Y += modified_midP.Y;
                            vertices[p1i].Y += modified_midP.Y;
                        }
                        else
                        {
                            vertices[p0i].X += modified_midP.X;
                            vertices[p1i].X += modified_midP.X;
                        }

                        // rotate back and make translation
                        vertices[p0i].Rotate(angle);
                        vertices[p0i].Move(midP.X, midP.Y);

                        vertices[p1i].Rotate(angle);
                        vertices[p1i].Move(midP.X, midP.Y);

                        modified_midP.Rotate(angle);
                        modified_midP.Move(midP.X, midP.Y);

                        // result is reassigned on every pass, so the commit below depends on the
                        // check made for the last selected hotspot.
                        result = (p0i == 0 || p0i == 2) ? IsvalidRectngleHeight(vertices[0], vertices[3]) : IsvalidRectngleWidth(vertices[0], vertices[1]);
                    }
                    else
                    {
                        // A selected vertex moves freely. Its two neighbours each slide along one
                        // local axis so the edges meeting at it stay perpendicular, and the
                        // opposite vertex stays put.
                        int vertexIndex = this.SelectedHotspots[i].HotspotId;
                        GsiPoint modifiedPoint = editingPolyline.Vertices[vertexIndex].Clone2D();
                        modifiedPoint.Move(dx, dy);
                        // Adding count before subtracting keeps the index non-negative. With four
                        // vertices, vertex 0 gives prev 3 and after 1.
                        int prevIndex = (vertexIndex + count - 1) % count;
                        int afterIndex = (vertexIndex + 1) % count;
                        float angle = (float)Math.Atan2(vertices[1].Y - vertices[0].Y, vertices[1].X - vertices[0].X);

                        vertices[prevIndex].Move(-vertices[vertexIndex].X, -vertices[vertexIndex].Y);
                        vertices[prevIndex].Rotate(-angle);
                        vertices[afterIndex].Move(-vertices[vertexIndex].X, -vertices[vertexIndex].Y);
                        vertices[afterIndex].Rotate(-angle);
                        modifiedPoint.Move(-vertices[vertexIndex].X, -vertices[vertexIndex].Y);
                        modifiedPoint.Rotate(-angle);
                        // When the previous neighbour is vertex 0 or 2, the moved vertex is 1 or
                        // 3. Its edge to that neighbour is horizontal in the local frame, so the
                        // neighbour takes the local Y shift and the next vertex the local X shift;
                        // otherwise the roles swap. Example: moving vertex 1 of
                        // (0,0),(10,0),(10,5),(0,5) by (2,-1) gives (0,-1),(12,-1),(12,5),(0,5).
                        if (prevIndex == 0 || prevIndex == 2)
                        {
                            vertices[prevIndex].Y += modifiedPoint.Y;
                            vertices[afterIndex].X += modifiedPoint.X;
                        }
                        else
                        {
                            vertices[prevIndex].X += modifiedPoint.X;
                            vertices[afterIndex].Y += modifiedPoint.Y;
                        }
                        vertices[prevIndex].Rotate(angle);
                        vertices[prevIndex].Move(vertices[vertexIndex].X, vertices[vertexIndex].Y);
                        vertices[afterIndex].Rotate(angle);
                        vertices[afterIndex].Move(vertices[vertexIndex].X, vertices[vertexIndex].Y);
                        modifiedPoint.Rotate(angle);
                        modifiedPoint.Move(vertices[vertexIndex].X, vertices[vertexIndex].Y);
                        // The moved vertex is replaced in the working list only. The real vertices
                        // are touched only by the copy loop below.
                        vertices[vertexIndex] = modifiedPoint;
                        result = IsvalidRectngleWidthAndHeight(vertices[0], vertices[1], vertices[3]); 
                    }

                }
                // The coordinates are copied into the polyline's existing vertex objects one index
                // at a time.
                if (result)
                {
                    for (int i = 0; i < editingPolyline.Vertices.Count; ++i)
                    {
                        editingPolyline.Vertices[i].Copy(vertices[i]);
                    }
                    isMoved = true;
                }
                
            }

            return isMoved;
        }

        /// <summary>
        /// Starts idle. None is the enum's first member and so also its default value.
        /// </summary>
        public RectangleEditingAction()
        {
            this.editingStatus = RectangleEditingStatus.None;
        }

        #region IActionObject 멤버

        /// <summary>
        /// Draws the action layer. While rotating, only the rotation hotspots are drawn. Otherwise
        /// every vertex and edge-midpoint hotspot is drawn, and then the state decides the rest: a
        /// handle state previews from the point action and highlights its hotspot, None draws the
        /// polyline and rotation hotspots, Moving draws the shifted clone, and JustFinished adds
        /// nothing.
        /// </summary>
        public override void Draw(IShapeDraw graphics)
        {
            graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
            int hotspotColor = IActionReceiver.Environment.EditableHotspotColor;
            // The hotspot size is configured in pixels and converted to canvas units before
            // drawing.
            float hotspotSize = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize);
            int selectedHotspotColor = IActionReceiver.Environment.EditingSelectedHotspotColor;
            GsiPoint pt = null;
            if (editingStatus == RectangleEditingStatus.Rotating)
            {
                DrawRotationSupportedHotspots(graphics, true);
            }
            else
            {
                // The modulo makes the last midpoint the one on the closing edge, matching the ids
                // used by StartEditingVertex and the selection methods.
                for (int i = 0; i < editingPolyline.Vertices.Count; ++i)
                {
                    graphics.DrawEditableHotspot(editingPolyline.Vertices[i], hotspotSize, hotspotColor);
                    GsiPoint midPoint = PointUtil.MidPoint(editingPolyline.Vertices[i], editingPolyline.Vertices[(i + 1) % editingPolyline.Vertices.Count]);
                    graphics.DrawEditableHotspot(midPoint, hotspotSize, hotspotColor);
                }
                switch (editingStatus)
                {
                    case RectangleEditingStatus.JustFinished:
                        break;
                    case RectangleEditingStatus.LowerLeft:
                        this.DrawModifyLowerLeftPoint(graphics);
                        graphics.DrawEditableHotspot(editingPolyline.Vertices[0], hotspotSize, selectedHotspotColor);
                        break;
                    case RectangleEditingStatus.UpperLeft:
                        this.DrawModifyUpperLeftPoint(graphics);
                        graphics.DrawEditableHotspot(editingPolyline.Vertices[3], hotspotSize, selectedHotspotColor);
                        break;
                    case RectangleEditingStatus.UpperRight:
                        this.DrawModifyUpperRightPoint(graphics);
                        graphics.DrawEditableHotspot(editingPolyline.Vertices[2], hotspotSize, selectedHotspotColor);
                        break;
                    case RectangleEditingStatus.LowerRight:
                        this.DrawModifyLowerRightPoint(graphics);
                        graphics.DrawEditableHotspot(editingPolyline.Vertices[1], hotspotSize, selectedHotspotColor);
                        break;
                    case RectangleEditingStatus.LeftMiddle:
                        this.DrawModifyLeftMiddlePoint(graphics);
                        // The left-edge hotspot is the midpoint of vertices 3 and 0, the same
                        // point that StartEditingVertex matched with i = 3.
                        pt = PointUtil.MidPoint(editingPolyline.Vertices[3], editingPolyline.Vertices[0]);
                        graphics.DrawEditableHotspot(pt, hotspotSize, selectedHotspotColor);
                        break;
                    case RectangleEditingStatus.UpperMiddle:
                        this.DrawModifyUpperMiddlePoint(graphics);
                        pt = PointUtil.MidPoint(editingPolyline.Vertices[2], editingPolyline.Vertices[3]);
                        graphics.DrawEditableHotspot(pt, hotspotSize, selectedHotspotColor);
                        break;
                    case RectangleEditingStatus.RightMiddle:
                        this.DrawModifyRightMiddlePoint(graphics);
                        pt = PointUtil.MidPoint(editingPolyline.Vertices[1], editingPolyline.Vertices[2]);
                        graphics.DrawEditableHotspot(pt, hotspotSize, selectedHotspotColor);
                        break;
                    case RectangleEditingStatus.LowerMiddle:
                        this.DrawModifyLowerMiddlePoint(graphics);
                        pt = PointUtil.MidPoint(editingPolyline.Vertices[0], editingPolyline.Vertices[1]);
                        graphics.DrawEditableHotspot(pt, hotspotSize, selectedHotspotColor);
                        break;
                    // Only the idle state draws the polyline and the non-active rotation hotspots.
                    case RectangleEditingStatus.None:
                        graphics.DrawPolyline(editingPolyline);
                        this.DrawRotationSupportedHotspots(graphics, false);
                        break;
                    // Hotspots stay at the original positions while the moved clone is drawn.
                    case RectangleEditingStatus.Moving:
                        this.DrawRectangleMoving(graphics);
                        break;
                }
            }
        }

        /// <summary>
        /// Adds no context-menu entries.
        /// </summary>
        public override void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
        {
        }

        /// <summary>
        /// Throws on a null argument. Escape cancels any active state and consumes the key. Any
        /// other key goes to Nudge with the polyline.
        /// </summary>
        public override void KeyDown(CanvasKeyEventArgs keyEventArgs)
        {
            if (keyEventArgs == null) { throw new ArgumentNullException("keyEventArgs"); }
            if (keyEventArgs.KeyCode == Keys.Escape)
            {
                if (editingStatus != RectangleEditingStatus.None)
                {
                    // Only the eight handle states have a running point action to terminate.
                    // Moving, Rotating and JustFinished do not.
                    if (this.editingStatus == RectangleEditingStatus.LowerLeft ||
                       this.editingStatus == RectangleEditingStatus.LowerRight ||
                       this.editingStatus == RectangleEditingStatus.UpperLeft ||
                       this.editingStatus == RectangleEditingStatus.UpperRight ||
                       this.editingStatus == RectangleEditingStatus.LowerMiddle ||
                       this.editingStatus == RectangleEditingStatus.UpperMiddle ||
                       this.editingStatus == RectangleEditingStatus.LeftMiddle ||
                       this.editingStatus == RectangleEditingStatus.RightMiddle)
                    {
                        this.pointGettingAction.Terminate();
                    }
                    PerformActionCompleted(new ActionResultEventArgs(true));
                    editingStatus = RectangleEditingStatus.None;
                    // Cleared, so nothing refers to the ended point action. The next handle press
                    // creates a new one.
                    pointGettingAction = null;
                    IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);
                    IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                    keyEventArgs.Handled = true;
                }
            }
            else
            {
                // Non-Escape keys reach Nudge whatever the current state is.
                Nudge(keyEventArgs, editingPolyline);
            }
        }

        public override void KeyUp(CanvasKeyEventArgs keyEventArgs)
        {
        }

        /// <summary>
        /// Throws on a null argument. The left button is ignored unless the polyline is editable. A
        /// double-click goes to AddOrRemoveVertices, and a single press in None starts, in priority
        /// order, rotation, handle editing or a whole-shape move. Other buttons only clear
        /// JustFinished.
        /// </summary>
        public override void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null) { throw new ArgumentNullException("mouseEventArgs"); }
            if (mouseEventArgs.Button == MouseButtons.Left)
            {
                if (!IsShapeEditable(editingPolyline))
                {
                    return;
                }
                // Clicks == 2 marks the second press of a double-click. editingStatus is set to
                // None before the vertex change.
                if (mouseEventArgs.Clicks == 2)
                {
                    editingStatus = RectangleEditingStatus.None;
                    this.AddOrRemoveVertices(mouseEventArgs);
                }
                else if (editingStatus == RectangleEditingStatus.None)
                {
                    // Rotation is tested before hotspots, so where a rotation grip overlaps a
                    // hotspot the press starts a rotation.
                    if (CanRotate(mouseEventArgs))
                    {
                        editingStatus = RectangleEditingStatus.Rotating;
                        mouseEventArgs.Handled = true;
                    }
                    else if (OnHotspots(mouseEventArgs.X, mouseEventArgs.Y))
                    {
                        // StartEditingVertex itself checks which hotspot was hit, in the same
                        // order that OnHotspots used.
                        this.StartEditingVertex(mouseEventArgs);
                    }
                    else if ((Control.ModifierKeys & Keys.Shift) == 0)
                    {
                        // With Shift held, a press on the shape body is not taken as a move.
                        if (OnShape(mouseEventArgs.X, mouseEventArgs.Y))
                        {
                            editingStatus = RectangleEditingStatus.Moving;
                            // Two separate point objects, because MouseMove copies into
                            // movingCurrentPoint while movingStartedPoint must stay at the press
                            // position.
                            movingStartedPoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
                            movingCurrentPoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
                            mouseEventArgs.Handled = true;
                            IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                        }
                    }
                }
                // This overwrites the Handled values set above. The event counts as handled
                // whenever any state other than None is active. A JustFinished left by a completed
                // edit is cleared once the press is consumed.
                mouseEventArgs.Handled = (editingStatus != RectangleEditingStatus.None);
                if (editingStatus == RectangleEditingStatus.JustFinished)
                {
                    editingStatus = RectangleEditingStatus.None;
                }
            }
            else
            {
                // A non-left press right after an edit or rotation is consumed once and resets the
                // state.
                if (editingStatus == RectangleEditingStatus.JustFinished)
                {
                    editingStatus = RectangleEditingStatus.None;
                    mouseEventArgs.Handled = true;
                }
            }
        }

        /// <summary>
        /// Throws on a null argument. Updates the move preview point and the cursor, always marks
        /// the event handled and invalidates the action layers.
        /// </summary>
        public override void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null) { throw new ArgumentNullException("mouseEventArgs"); }
            if (editingStatus == RectangleEditingStatus.Moving)
            {
                movingCurrentPoint.Copy(mouseEventArgs.X, mouseEventArgs.Y);
            }
            // && binds tighter than ||, so the move cursor shows either over the shape body away
            // from every hotspot while editing is allowed, or at any time during a move.
            if (IActionReceiver.Environment.AllowEditing &&
                OnShape(mouseEventArgs.X, mouseEventArgs.Y) &&
                !OnHotspots(mouseEventArgs.X, mouseEventArgs.Y) || 
                editingStatus == RectangleEditingStatus.Moving)
            {
                IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Moving);
            }
            else
            {
                IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);
            }
            mouseEventArgs.Handled = true;
            IActionReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
        }

        /// <summary>
        /// Throws on a null argument. Ends a whole-shape move: the offset from the press to the
        /// release position is applied to the real polyline and recorded under "Rectangle Move". A
        /// release at the press point gives dx = dy = 0 and is still recorded.
        /// </summary>
        public override void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null) { throw new ArgumentNullException("mouseEventArgs"); }
            if (editingStatus == RectangleEditingStatus.Moving)
            {
                // Reset first, so the state is None before completion is raised.
                this.editingStatus = RectangleEditingStatus.None;
                float dx = mouseEventArgs.X - movingStartedPoint.X;
                float dy = mouseEventArgs.Y - movingStartedPoint.Y;

                // Snapshot taken before Move, so the command holds the original position.
                GsiShape cloned = this.editingPolyline.Clone();

                ActionToken undoRedoToken = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Rectangle Move");
                this.editingPolyline.Move(dx, dy);
                PerformActionCompleted();

                IActionReceiver.ShapePropertyChanged(this.editingPolyline);
                ICommand cmdShapePropertyChanged = CreateShapePropertyChangedCmd(cloned, this.editingPolyline);
                undoRedoToken.AddCommand(cmdShapePropertyChanged);
                IActionReceiver.UndoRedoStack.ReturnToken(undoRedoToken);
            }
            // Invalidated on every release, also when no move was active.
            IActionReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
        }

        public override void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        /// <summary>
        /// Stops the action from outside. It ends any running point action and returns to None with
        /// the selecting cursor. Unlike Escape, it keeps the pointGettingAction reference, does not
        /// invalidate the view and reports completion with (true, false).
        /// </summary>
        public override void Terminate()
        {
            if (this.editingStatus == RectangleEditingStatus.LowerLeft ||
                this.editingStatus == RectangleEditingStatus.LowerRight ||
                this.editingStatus == RectangleEditingStatus.UpperLeft ||
                this.editingStatus == RectangleEditingStatus.UpperRight ||
                this.editingStatus == RectangleEditingStatus.LowerMiddle ||
                this.editingStatus == RectangleEditingStatus.UpperMiddle ||
                this.editingStatus == RectangleEditingStatus.LeftMiddle ||
                this.editingStatus == RectangleEditingStatus.RightMiddle)
            {
                this.pointGettingAction.Terminate();
            }
            editingStatus = RectangleEditingStatus.None;
            IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);
            PerformActionCompleted(new ActionResultEventArgs(true, false));
        }

        /// <summary>
        /// Undo-aware variant. A snapshot is taken first, and a command is added to the caller's
        /// list only if MoveHotsSpots accepted the move.
        /// </summary>
        public override void MoveSelectedHotspots(float dx, float dy, IList<ICommand> undoCommands)
        {
            GsiShape cloned = this.editingPolyline.Clone();
            if (MoveHotsSpots(dx, dy))
            {
                ICommand cmdShapePropertyChanged = CreateShapePropertyChangedCmd(cloned, editingPolyline);
                undoCommands.Add(cmdShapePropertyChanged);
            }
        }

        /// <summary>
        /// Same move with no undo command recorded.
        /// </summary>
        public override void MoveSelectedHotspots(float dx, float dy)
        {
            this.MoveHotsSpots(dx,dy);
        }

        /// <summary>
        /// Toggles the hotspot under (x, y), with vertices as id i and midpoints as count + i. With
        /// nothing selected, the first hit is toggled on, vertex i before midpoint i and then i+1.
        /// With one selected, only a hit on that same hotspot toggles it off. With two or more
        /// selected nothing happens, so this method never selects a second hotspot. Returns whether
        /// a toggle happened.
        /// </summary>
        public override bool ToggleHotspotsSelections(float x, float y)
        {
            bool handled = false;
            IList<GsiPoint> pointList = this.editingPolyline.Vertices;
            if (IsShapeEditable(editingPolyline))
            {
                if (this.SelectedHotspots.Count == 0)
                {
                    for (int i = 0; i < pointList.Count; ++i)
                    {
                        GsiPoint midPoint = PointUtil.MidPoint(editingPolyline.Vertices[i], editingPolyline.Vertices[(i + 1) % editingPolyline.Vertices.Count]);
                        if (OnHotspot(x, y, pointList[i]))
                        {
                            this.ToggleHotspot(i);
                            handled = true;
                            break;
                        }
                        else if (OnHotspot(x, y, midPoint))
                        {
                            this.ToggleHotspot(editingPolyline.Vertices.Count + i);
                            handled = true;
                            break;
                        }
                    }
                }
                else if (this.SelectedHotspots.Count == 1)
                {
                    for (int i = 0; i < pointList.Count; ++i)
                    {
                        GsiPoint midPoint = PointUtil.MidPoint(editingPolyline.Vertices[i], editingPolyline.Vertices[(i + 1) % editingPolyline.Vertices.Count]);
                        if (OnHotspot(x, y, pointList[i]))
                        {
                            // A hit on a different hotspot ends the search without any change, and
                            // the method returns false.
                            if (this.SelectedHotspots[0].HotspotId == i)
                            {
                                this.ToggleHotspot(i);
                                handled = true;
                            }
                            break;
                        }
                        else if (OnHotspot(x, y, midPoint))
                        {
                            if (this.SelectedHotspots[0].HotspotId == editingPolyline.Vertices.Count + i)
                            {
                                this.ToggleHotspot(editingPolyline.Vertices.Count + i);
                                handled = true;
                            }
                            break;
                        }
                    }
                }
            }
            return handled;
        }

        /// <summary>
        /// Throws on a null argument. Works like ToggleHotspotsSelections but never deselects. With
        /// none selected it adds the first hit. With one selected it returns true only for a press
        /// on that same hotspot and adds nothing.
        /// </summary>
        public override bool AddHotspotsSelections(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null) { throw new ArgumentNullException("mouseEventArgs"); }
            bool handled = false;
            IList<GsiPoint> pointList = this.editingPolyline.Vertices;
            if (IsShapeEditable(editingPolyline))
            {
                if (this.SelectedHotspots.Count == 0)
                {
                    for (int i = 0; i < pointList.Count; ++i)
                    {
                        GsiPoint midPoint = PointUtil.MidPoint(editingPolyline.Vertices[i], editingPolyline.Vertices[(i + 1) % editingPolyline.Vertices.Count]);
                        if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, pointList[i]))
                        {
                            this.AddHotspot(i);
                            handled = true;
                            break;
                        }
                        else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, midPoint))
                        {
                            this.AddHotspot(editingPolyline.Vertices.Count + i);
                            handled = true;
                            break;
                        }
                    }
                }
                else if (this.SelectedHotspots.Count == 1)
                {
                    for (int i = 0; i < pointList.Count; ++i)
                    {
                        GsiPoint midPoint = PointUtil.MidPoint(editingPolyline.Vertices[i], editingPolyline.Vertices[(i + 1) % editingPolyline.Vertices.Count]);
                        if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, pointList[i]))
                        {
                            if (this.SelectedHotspots[0].HotspotId == i)
                            {
                                handled = true;
                            }
                            break;
                        }
                        else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, midPoint))
                        {
                            if (this.SelectedHotspots[0].HotspotId == editingPolyline.Vertices.Count + i)
                            {
                                handled = true;
                            }
                            break;
                        }
                    }
                }
            }
            return handled;
        }

        /// <summary>
        /// Previews a hotspot move by (dx, dy) without changing the polyline. It draws the current
        /// outline and every hotspot, then replays the MoveHotsSpots transform on a cloned vertex
        /// list and draws it after each selected hotspot, so later outlines include earlier moves.
        /// No width or height check is applied.
        /// </summary>
        public override void DrawMultipleEditing(IShapeDraw graphics, float dx, float dy)
        {
            int hotspotColor = IActionReceiver.Environment.EditableHotspotColor;
            float hotspotSize = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize);

            graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
            graphics.DrawPolyline(editingPolyline);

            // A plain copy of the current vertex positions, drawn as the outline when no hotspot
            // is selected.
            GsiPoint[] bufferPoints = new GsiPoint[this.editingPolyline.Vertices.Count];

            for (int i = 0; i < editingPolyline.Vertices.Count; ++i)
            {
                GsiPoint midPoint = PointUtil.MidPoint(editingPolyline.Vertices[i], editingPolyline.Vertices[(i + 1) % editingPolyline.Vertices.Count]);
                graphics.DrawEditableHotspot(midPoint, hotspotSize, hotspotColor);
                graphics.DrawEditableHotspot(editingPolyline.Vertices[i], hotspotSize, hotspotColor);
                bufferPoints[i] = new GsiPoint(editingPolyline.Vertices[i].X, editingPolyline.Vertices[i].Y);
            }

            List<GsiPoint> vertices = PointUtil.CreateClone(editingPolyline.Vertices);
            if (this.SelectedHotspots.Count == 0)
            {
                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawPolyline(bufferPoints, editingPolyline.Closed);
            }
            else
            {
                for (int i = 0; i < this.SelectedHotspots.Count; i++)
                {
                    int count = editingPolyline.Vertices.Count;
                    // Same id split and edge transform as MoveHotsSpots: ids from count upward are
                    // midpoints of edge id − count.
                    if (this.SelectedHotspots[i].HotspotId > count - 1)
                    {
                        int segmentIndex = this.SelectedHotspots[i].HotspotId - count;
                        // points to move
                        int p0i = segmentIndex;
                        int p1i = (segmentIndex + 1) % count;

                        GsiPoint midP = PointUtil.MidPoint(this.editingPolyline.Vertices[p0i], this.editingPolyline.Vertices[p1i]);

                        GsiPoint modified_midP = midP.Clone2D();
                        modified_midP.Move(dx, dy);

                        float angle = (float)Math.Atan2(vertices[1].Y - vertices[0].Y, vertices[1].X - vertices[0].X);

                        // unrotate and revert translation
                        vertices[p0i].Move(-midP.X, -midP.Y);
                        vertices[p0i].Rotate(-angle);
                        vertices[p1i].Move(-midP.X, -midP.Y);
                        vertices[p1i].Rotate(-angle);
                        modified_midP.Move(-midP.X, -midP.Y);
                        modified_midP.Rotate(-angle);
                        if (p0i == 0 || p0i == 2)
                        {
                            vertices[p0i].Y += modified_midP.Y;
                            vertices[p1i].Y += modified_midP.Y;
                        }
                        else
                        {
                            vertices[p0i].X += modified_midP.X;
                            vertices[p1i].X += modified_midP.X;
                        }

                        // rotate back and make translation
                        vertices[p0i].Rotate(angle);
                        vertices[p0i].Move(midP.X, midP.Y);

                        vertices[p1i].Rotate(angle);
                        vertices[p1i].Move(midP.X, midP.Y);

                        modified_midP.Rotate(angle);
                        modified_midP.Move(midP.X, midP.Y);
                        graphics.DrawPolyline(vertices.ToArray(), editingPolyline.Closed);
                    }
                    else
                    {
                        // Same vertex transform as MoveHotsSpots. Both neighbours slide along one
                        // local axis each, and the vertex takes the moved position.
                        int vertexIndex = this.SelectedHotspots[i].HotspotId;
                        GsiPoint modifiedPoint = editingPolyline.Vertices[vertexIndex].Clone2D();
                        modifiedPoint.Move(dx, dy);

                        int prevIndex = (vertexIndex + count - 1) % count;
                        int afterIndex = (vertexIndex + 1) % count;
                        float angle = (float)Math.Atan2(vertices[1].Y - vertices[0].Y, vertices[1].X - vertices[0].X);
                        vertices[prevIndex].Move(-vertices[vertexIndex].X, -vertices[vertexIndex].Y);
                        vertices[prevIndex].Rotate(-angle);
                        vertices[afterIndex].Move(-vertices[vertexIndex].X, -vertices[vertexIndex].Y);
                        vertices[afterIndex].Rotate(-angle);
                        modifiedPoint.Move(-vertices[vertexIndex].X, -vertices[vertexIndex].Y);
                        modifiedPoint.Rotate(-angle);

                        if (prevIndex == 0 || prevIndex == 2)
                        {
                            vertices[prevIndex].Y += modifiedPoint.Y;
                            vertices[afterIndex].X += modifiedPoint.X;
                        }
                        else
                        {
                            vertices[prevIndex].X += modifiedPoint.X;
                            vertices[afterIndex].Y += modifiedPoint.Y;
                        }


                        vertices[prevIndex].Rotate(angle);
                        vertices[prevIndex].Move(vertices[vertexIndex].X, vertices[vertexIndex].Y);
                        vertices[afterIndex].Rotate(angle);
                        vertices[afterIndex].Move(vertices[vertexIndex].X, vertices[vertexIndex].Y);
                        modifiedPoint.Rotate(angle);
                        modifiedPoint.Move(vertices[vertexIndex].X, vertices[vertexIndex].Y);

                        vertices[vertexIndex] = modifiedPoint;
                        
                        graphics.DrawPolyline(vertices.ToArray(), editingPolyline.Closed);
                    }

                }
            }
        }

        /// <summary>
        /// Highlights the selected hotspots. An id of count or more resolves to the midpoint of
        /// edge id − count, and an id below count to that vertex.
        /// </summary>
        public override void DrawMultipleSelectedHotspots(IShapeDraw graphics)
        {
            int selectedHotspotColor = IActionReceiver.Environment.EditingSelectedHotspotColor;
            float hotspotSize = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize);
            for (int i = 0;i < this.SelectedHotspots.Count; ++i)
            {
                if (this.SelectedHotspots[i].HotspotId > editingPolyline.Vertices.Count - 1)
                {
                    int segmentIndex = this.SelectedHotspots[i].HotspotId - editingPolyline.Vertices.Count;
                    GsiPoint midPoint = PointUtil.MidPoint(editingPolyline.Vertices[segmentIndex], editingPolyline.Vertices[(segmentIndex + 1) % editingPolyline.Vertices.Count]);

                    graphics.DrawEditableHotspot(midPoint, hotspotSize, selectedHotspotColor);
                }
                else if(this.SelectedHotspots[i].HotspotId < editingPolyline.Vertices.Count)
                {
                    graphics.DrawEditableHotspot(editingPolyline.Vertices[this.SelectedHotspots[i].HotspotId].X, editingPolyline.Vertices[this.SelectedHotspots[i].HotspotId].Y, hotspotSize, selectedHotspotColor);
                }
            }

        }

        public override bool OnShape(float x, float y)
        {
            // A point is on the shape when its shortest distance to the polyline is at most half
            // the selection distance, converted from pixels to canvas units.
            return editingPolyline.ShortestDistanceFromPoint(new GsiPoint(x, y)) <= IActionReceiver.DistanceToReal(IActionReceiver.Environment.SelectionPixelDistance) / 2;
        }

        /// <summary>
        /// Checks the same hotspots in the same order as StartEditingVertex, so for the same point
        /// a true result here means StartEditingVertex finds a hit.
        /// </summary>
        public override bool OnHotspots(float x, float y)
        {
            for (int i = 0; i < editingPolyline.Vertices.Count; ++i)
            {
                if (OnHotspot(x, y, editingPolyline.Vertices[i]))
                {
                    return true;
                }
                GsiPoint midPoint = PointUtil.MidPoint(editingPolyline.Vertices[i], editingPolyline.Vertices[(i + 1) % editingPolyline.Vertices.Count]);
                if (OnHotspot(x, y, midPoint))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves the whole polyline by (dx, dy) and appends one undo command to the caller's list.
        /// A polyline that is not editable is left alone and nothing is appended.
        /// </summary>
        public override void MoveShape(float dx, float dy, IList<ICommand> undoCommands)
        {
            if (IsShapeEditable(editingPolyline))
            {
                GsiShape cloned = this.editingPolyline.Clone();
                this.editingPolyline.Move(dx, dy);
                ICommand cmdShapePropertyChanged = CreateShapePropertyChangedCmd(cloned, this.editingPolyline);
                undoCommands.Add(cmdShapePropertyChanged);
            }
        }

        /// <summary>
        /// Preview for MoveShape. It draws offset copies of the vertices with the polyline's Closed
        /// flag, and only when the polyline is editable.
        /// </summary>
        public override void DrawMovingShapes(IShapeDraw graphics, float dx, float dy)
        {
            if (IsShapeEditable(editingPolyline))
            {
                GsiPoint[] points = new GsiPoint[editingPolyline.Vertices.Count];
                for (int i = 0; i < points.Length; ++i)
                {
                    points[i] = new GsiPoint(editingPolyline.Vertices[i].X + dx, editingPolyline.Vertices[i].Y + dy);
                }
                graphics.SetDrawingColor(this.IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawPolyline(points, this.editingPolyline.Closed);
            }
        }

        /// <summary>
        /// Commits an interactive rotation about RotationRefPoint, the polyline's BasePoint, as a
        /// "Shape Rotation" undo entry. It sets JustFinished so that the next press is consumed.
        /// </summary>
        protected override void RotationCompleted(float rotationAngle)
        {
            editingStatus = RectangleEditingStatus.JustFinished;
            ActionToken undoRedoToken = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Shape Rotation");
            GsiShape originalClone = editingPolyline.Clone();
            // The snapshot is taken just before this call, so the command holds the unrotated
            // shape.
            editingPolyline.Rotate(rotationAngle, this.RotationRefPoint);
            IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
            this.PerformActionCompleted();
            IActionReceiver.ShapePropertyChanged(editingPolyline);
            ICommand cmdShapePropertyChanged = CreateShapePropertyChangedCmd(originalClone, editingPolyline);
            undoRedoToken.AddCommand(cmdShapePropertyChanged);
            IActionReceiver.UndoRedoStack.ReturnToken(undoRedoToken);
        }

        /// <summary>
        /// Preview for rotation. It rotates clones of the vertices about the given reference point
        /// and draws them with the polyline's Closed flag.
        /// </summary>
        public override void DrawRotation(IShapeDraw graphics, float rotationAngle, GsiPoint rotationRefPoint)
        {
            int shapeColor = IActionReceiver.Environment.EditingShapeColor;
            List<GsiPoint> vertices = PointUtil.CreateClone(editingPolyline.Vertices);
            for (int i = 0; i < vertices.Count; ++i)
            {
                vertices[i].Rotate(rotationAngle, rotationRefPoint);
            }
            graphics.SetDrawingColor(shapeColor);
            graphics.DrawPolyline(vertices.ToArray(), editingPolyline.Closed);
        }

        /// <summary>
        /// Needs both an editable polyline and ShapeRotatable. Because ShapeRotatable returns false
        /// in this class, nothing is rotated or added to undoCommands here.
        /// </summary>
        public override void RotateShape(float rotationAngle, GsiPoint rotationRefPoint, IList<ICommand> undoCommands)
        {
            if (IsShapeEditable(editingPolyline) && ShapeRotatable)
            {
                GsiShape originalClone = editingPolyline.Clone();
                editingPolyline.Rotate(rotationAngle, rotationRefPoint);

                ICommand cmdShapePropertyChanged = CreateShapePropertyChangedCmd(originalClone, editingPolyline);
                undoCommands.Add(cmdShapePropertyChanged);
            }
        }

        #endregion
    }
}
