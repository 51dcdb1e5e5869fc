/*
 * Edits one polyline on a canvas by mouse and keyboard: dragging one vertex, dragging a
 * Shift-selected group of vertices, moving the whole shape, inserting or removing vertices by
 * double-click, rotating, and switching between closed and open from the context menu. Mouse
 * presses set a status value, and Draw uses that status to choose its preview. Vertex drags push a
 * point-getting child action, and its completion handler writes the acquired point back into the
 * polyline. Each committed change clones the polyline first, changes it in place, and then records
 * a before/after property-changed command under an undo token. The overloads that take an undo
 * command list mutate the shape and append to the caller's list instead of issuing a token.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Gsi.Framework.Shapes;
using Gsi.Framework.UndoRedo;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.GettingAction;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;
using Gsi.Framework.Util;
namespace ZalmeFen.Controls.ControlCanvas.Editor
{
    /// <summary>
    /// Every member works on the single polyline held in editingPolyline. The status field links
    /// the input handlers, the pointGetting completion callback and Draw.
    /// </summary>
    public class PolylineEditingAction : ShapeEditingAction
    {
        /// <summary>
        /// Index of the vertex being dragged in single-vertex mode, or -1 when the press hit no
        /// vertex. AddOrRemoveVertices also uses it as scratch for its hit search.
        /// </summary>
        private int editingHotSpotIndex; 
        /// <summary>
        /// Shape changed in place by every commit. Members dereference it without a null check, so
        /// it must be assigned before any input or drawing reaches this action.
        /// </summary>
        private GsiPolyline editingPolyline; 
        /// <summary>
        /// Current interaction mode. The constructor starts it at None.
        /// </summary>
        private PolylineEditingStatus status; 
        /// <summary>
        /// Child action pushed onto the receiver while a vertex drag is under way. Draw reads its
        /// AcquiredPoint as the live vertex position in Vertex status, and the completion handler
        /// commits it.
        /// </summary>
        private PointGettingAction pointGetting; 
        /// <summary>
        /// Drag anchor. For whole-shape moves it is the press point; for group moves it is the
        /// pressed vertex. Drag offsets are measured from it.
        /// </summary>
        private GsiPoint movingStartPoint; 
        /// <summary>
        /// Live drag position, updated by MouseMove only in Moving and MoveHotSpot status and read
        /// only by the Draw previews.
        /// </summary>
        private GsiPoint movingCurrentPoint; 
        
        /// <summary>
        /// Created on first use in AppendToContextMenu and then reused for later menus.
        /// </summary>
        private ContextMenuItemInfo mnuMakePolylineClosed;
        private ContextMenuItemInfo mnuMakePolylineOpen;
        /// <summary>
        /// The setter only swaps the reference; it does not reset status or the Shift-selection in
        /// hotSpots.
        /// </summary>
        public GsiPolyline EditingPolyline
        {
            get { return editingPolyline; }
            set { editingPolyline = value; }
        }
        /// <summary>
        /// Vertex indices of the Shift-built group selection, separate from the base class
        /// SelectedHotspots. Entries are added only after a Contains check, so the list holds no
        /// duplicates.
        /// </summary>
        private List<int> hotSpots = new List<int>();
        /// <summary>
        /// None is idle, Vertex is a single-vertex drag, Moving is a whole-shape drag, Edit is
        /// Shift-selection, MoveHotSpot is a group drag, Finished follows a commit, and Rotating
        /// follows a press on a rotation handle.
        /// </summary>
        private enum PolylineEditingStatus
        {
            None, 
            Vertex, 
            Moving, 
            Edit, 
            MoveHotSpot, 
            Finished, 
            Rotating, 
        }
        public PolylineEditingAction()
        {
            status = PolylineEditingStatus.None;
        }
        /// <summary>
        /// Takes one snapshot, moves every base-class selected vertex by the same (dx, dy), and
        /// appends one before/after command to the caller's list. A non-editable shape is left
        /// unchanged and nothing is appended. HotspotId is used directly as the index into
        /// Vertices.
        /// </summary>
        public override void MoveSelectedHotspots(float dx, float dy, IList<ICommand> undoCommands)
        {
            if (!IsShapeEditable(editingPolyline))
                return;
            GsiShape changedShape = editingPolyline.Clone();
            for (int i = 0; i < SelectedHotspots.Count; i++)
            {
                editingPolyline.Vertices[SelectedHotspots[i].HotspotId].Move(dx, dy);
            }
            var undoCommand = CreateShapePropertyChangedCmd(changedShape, editingPolyline);
            undoCommands.Add(undoCommand);
        }
        /// <summary>
        /// Performs the same vertex move as the overload above, but takes no snapshot and records
        /// nothing for undo.
        /// </summary>
        public override void MoveSelectedHotspots(float dx, float dy)
        {
            if (!IsShapeEditable(editingPolyline))
                return;
            for (int i = 0; i < SelectedHotspots.Count; i++)
            {
                editingPolyline.Vertices[SelectedHotspots[i].HotspotId].Move(dx, dy);
            }
        }
        /// <summary>
        /// Both rotation points are the polyline's BasePoint, so RotationCompleted turns the shape
        /// about that point.
        /// </summary>
        protected override GsiPoint RotationRefPoint
        {
            get { return editingPolyline.BasePoint.ToGsiPoint(); }
        }
        public override GsiPoint RotationPoint
        {
            get { return editingPolyline.BasePoint.ToGsiPoint(); }
        }
        /// <summary>
        /// Always true, so the ShapeRotatable check in RotateShape never stops a rotation of this
        /// shape.
        /// </summary>
        public override bool ShapeRotatable
        {
            get { return true; }
        }
        /// <summary>
        /// Starts a group drag when the press lands on a vertex. The hit vertex joins hotSpots if
        /// it is not already there, becomes the drag anchor and receives the cursor, and a
        /// point-getting action seeded with neighbour snap points is pushed. On a miss the status
        /// falls back to None, and the existing hotSpots stay unchanged.
        /// </summary>
        private void StartEditingMultipleVertices(CanvasMouseEventArgs mouseEventArgs)
        {
            bool inVertex = false;
            // The hit radius is half the hotspot size converted from pixels to drawing units. For
            // example, if DistanceToReal returns 8 units, any press within 4 units of a vertex
            // counts as a hit.
            float candidateDisThreshold = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize) / 2;
            var i = 0;
            // The index is declared outside the loop so that, after the break, it still names the
            // hit vertex for the code below.
            for (; i < editingPolyline.Vertices.Count; i++)
            {
                if (editingPolyline.Vertices[i].DistanceTo(mouseEventArgs.X, mouseEventArgs.Y) <= candidateDisThreshold)
                {
                    if (!hotSpots.Contains(i))
                    {
                        hotSpots.Add(i);
                    }
                    inVertex = true;
                    break;
                }
            }
            if (inVertex)
            {
                status = PolylineEditingStatus.MoveHotSpot;
                // Start and current are separate objects, so MouseMove copying into the current
                // point leaves the anchor fixed.
                movingStartPoint = new GsiPoint(editingPolyline.Vertices[i].X, editingPolyline.Vertices[i].Y);
                movingCurrentPoint = new GsiPoint(editingPolyline.Vertices[i].X, editingPolyline.Vertices[i].Y);
                // The cursor is placed exactly on the vertex, the same point as the drag anchor,
                // so the group offset starts at zero.
                IActionReceiver.SetCursorPosition(editingPolyline.Vertices[i].X, editingPolyline.Vertices[i].Y);
                pointGetting = IActionReceiver.CreatePointGettingAction();
                // The completion handler commits the group move, and pointGetting_ActionCompleted
                // removes the child action again.
                pointGetting.ActionCompleted += pointGetting_ActionCompleted;
                IActionReceiver.PushAction(pointGetting);
                var snapPointList = FindSnapDirectionPointList(i);
                pointGetting.Initialize(IActionReceiver, snapPointList);
                return;
            }
            status = PolylineEditingStatus.None;
        }
        /// <summary>
        /// Returns clones of the edited vertex and its neighbours, in order previous, self, next. A
        /// closed polyline always yields three points, wrapping at both ends. For example, with 4
        /// vertices, index 3 gives vertices 2, 3, 0 and index 0 gives 3, 0, 1. An open polyline
        /// omits the missing neighbour at an end: index 0 gives 0, 1. The points are cloned so that
        /// later edits to the vertices do not change the list handed to the point-getting action.
        /// </summary>
        private List<GsiPoint> FindSnapDirectionPointList(int editingVerticeIndex)
        {
            List<GsiPoint> originalVertices = editingPolyline.Vertices;
            List<GsiPoint> snapPointList = new List<GsiPoint>();
            if (editingPolyline.Closed)
            {
                if (editingVerticeIndex == 0)
                {
                    // For index 0, (0 - 1) % Count would be -1 in C#, so the last vertex is chosen
                    // explicitly.
                    snapPointList.Add(originalVertices[originalVertices.Count - 1].Clone());
                }
                else
                {
                    // Here the index is at least 1, so the modulo leaves the previous index
                    // unchanged.
                    snapPointList.Add(originalVertices[(editingVerticeIndex - 1) % originalVertices.Count].Clone());
                }
                snapPointList.Add(originalVertices[editingVerticeIndex % originalVertices.Count].Clone());
                snapPointList.Add(originalVertices[(editingVerticeIndex + 1) % originalVertices.Count].Clone());
            }
            else
            {
                // Open ends have no wrap-around neighbour. With a single vertex, only that vertex
                // itself is returned.
                if (editingVerticeIndex != 0)
                {
                    snapPointList.Add(originalVertices[(editingVerticeIndex - 1) % originalVertices.Count].Clone());
                }
                snapPointList.Add(originalVertices[editingVerticeIndex % originalVertices.Count].Clone());
                if (editingVerticeIndex != originalVertices.Count - 1)
                {
                    snapPointList.Add(originalVertices[(editingVerticeIndex + 1) % originalVertices.Count].Clone());
                }
            }
            return snapPointList;
        }
        /// <summary>
        /// Flips the selection of the first vertex within the hit radius and pushes no child
        /// action. On a hit the status stays as it was (Edit when called from MouseDown); on a miss
        /// it drops to None, and hotSpots is kept.
        /// </summary>
        private void ToggleEditingSelectedHotspots(CanvasMouseEventArgs mouseEventArgs)
        {
            bool inVertex = false;
            float candidateDisThreshold = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize) / 2;
            for (var i = 0; i < editingPolyline.Vertices.Count; i++)
            {
                if (editingPolyline.Vertices[i].DistanceTo(mouseEventArgs.X, mouseEventArgs.Y) <= candidateDisThreshold)
                {
                    if (!hotSpots.Contains(i))
                    {
                        hotSpots.Add(i);
                        inVertex = true;
                    }
                    else
                    {
                        // The list has no duplicates, so this removes the only entry for the
                        // vertex.
                        hotSpots.RemoveAt(hotSpots.IndexOf(i));
                        inVertex = true;
                    }
                    break;
                }
            }
            if (!inVertex)
            {
                status = PolylineEditingStatus.None;
            }
        }
        /// <summary>
        /// The press is tested in priority order: a vertex hit starts a single-vertex drag through
        /// a pushed point-getting action; otherwise a hit on the outline starts a whole-shape move,
        /// which MouseUp commits; otherwise the cursor resets and the status becomes None.
        /// </summary>
        private void StartEditingSingleVertex(CanvasMouseEventArgs mouseEventArgs)
        {
            editingHotSpotIndex = -1;
            for (var i = 0; i < editingPolyline.Vertices.Count; i++)
            {
                // This uses the base class OnHotspot test, not the half-hotspot radius used by the
                // group-selection methods.
                if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, editingPolyline.Vertices[i]))
                {
                    editingHotSpotIndex = i;
                    break;
                }
            }
            if (editingHotSpotIndex >= 0)
            {
                status = PolylineEditingStatus.Vertex;
                IActionReceiver.SetCursorPosition(editingPolyline.Vertices[editingHotSpotIndex].X,
                                                    editingPolyline.Vertices[editingHotSpotIndex].Y);
                pointGetting = IActionReceiver.CreatePointGettingAction();
                pointGetting.ActionCompleted += pointGetting_ActionCompleted;
                IActionReceiver.PushAction(pointGetting);
                var snapPointList = FindSnapDirectionPointList(editingHotSpotIndex);
                pointGetting.Initialize(IActionReceiver, snapPointList);
            }
            else if (OnShape(mouseEventArgs.X, mouseEventArgs.Y))
            {
                status = PolylineEditingStatus.Moving;
                movingStartPoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
                movingCurrentPoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
            }
            else
            {
                IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);
                status = PolylineEditingStatus.None;
            }
        }
        /// <summary>
        /// Commits a finished vertex or group drag. The child action is removed first on every
        /// path, including termination. Vertex status copies the acquired point into the dragged
        /// vertex, MoveHotSpot status offsets every hotSpots vertex, and Edit status only raises
        /// completion without changing the shape.
        /// </summary>
        private void pointGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            IActionReceiver.RemoveAction(pointGetting);
            // The snapshot is taken before any branch changes the polyline, so the undo command
            // gets the state from before the edit.
            GsiShape changedShape = editingPolyline.Clone();
            // A terminated drag, from Escape or Terminate, leaves the polyline untouched and
            // returns before the view is invalidated.
            if (args.TerminationOccurred)
                return;
            if (status == PolylineEditingStatus.Vertex)
            {
                // Every commit here follows the same order: issue a token, mutate, notify the
                // receiver, build the before/after command, add it, and return the token.
                ActionToken actionToken = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Polyline Property Change");
                // Copy writes into the existing vertex object instead of replacing it in the list.
                editingPolyline.Vertices[editingHotSpotIndex].Copy(pointGetting.AcquiredPoint);
                PerformActionCompleted();
                IActionReceiver.ShapePropertyChanged(editingPolyline);
                ICommand cmd = CreateShapePropertyChangedCmd(changedShape, editingPolyline);
                actionToken.AddCommand(cmd);
                IActionReceiver.UndoRedoStack.ReturnToken(actionToken);
                // Finished makes Draw show the plain committed shape. The next single left press
                // or any other button press resets it to None.
                status = PolylineEditingStatus.Finished;
            }
            else if (status == PolylineEditingStatus.Edit)
            {
                // Edit status changes no geometry, so no undo entry is recorded.
                PerformActionCompleted();
            }
            else if (status == PolylineEditingStatus.MoveHotSpot)
            {
                ActionToken actionToken = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Polyline Property Change");
                for (int i = 0; i < hotSpots.Count; i++)
                {
                    // Every selected vertex moves by the same offset, measured from the pressed
                    // vertex to the acquired point, not from each vertex, so the selection keeps
                    // its shape. Example: pressed vertex at (10,10), acquired (13,8) moves each
                    // selected vertex by (3,-2).
                    editingPolyline.Vertices[hotSpots[i]].Move(pointGetting.AcquiredPoint.X - movingStartPoint.X,
                                                               pointGetting.AcquiredPoint.Y - movingStartPoint.Y);
                }
                // The selection is cleared after the group move, so the next Shift press starts a
                // new group.
                hotSpots.Clear();
                status = PolylineEditingStatus.Finished;
                PerformActionCompleted();
                IActionReceiver.ShapePropertyChanged(editingPolyline);
                ICommand cmd = CreateShapePropertyChangedCmd(changedShape, editingPolyline);
                actionToken.AddCommand(cmd);
                IActionReceiver.UndoRedoStack.ReturnToken(actionToken);
            }
            IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
        }
        /// <summary>
        /// Closes an open polyline as one undoable step. A running single-vertex drag is terminated
        /// first, so that its pending point is never applied to the changed shape.
        /// </summary>
        private void mnuMakePolylineClosed_Clicked(object sender, EventArgs args)
        {
            if (!editingPolyline.Closed)
            {
                if (status == PolylineEditingStatus.Vertex)
                {
                    pointGetting.Terminate();
                }
                GsiShape changedShape = editingPolyline.Clone();
                ActionToken actionToken = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Polyline Property Change");
                editingPolyline.Closed = true;
                IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                PerformActionCompleted();
                IActionReceiver.ShapePropertyChanged(editingPolyline);
                ICommand cmd = CreateShapePropertyChangedCmd(changedShape, editingPolyline);
                actionToken.AddCommand(cmd);
                IActionReceiver.UndoRedoStack.ReturnToken(actionToken);
            }
        }
        /// <summary>
        /// Mirrors the close handler: opens a closed polyline as one undoable step, terminating a
        /// running single-vertex drag first.
        /// </summary>
        private void mnuMakePolylineOpen_Clicked(object sender, EventArgs args)
        {
            if (editingPolyline.Closed)
            {
                if (status == PolylineEditingStatus.Vertex)
                {
                    pointGetting.Terminate();
                }
                GsiShape changedShape = editingPolyline.Clone();
                ActionToken actionToken = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Polyline Property Change");
                editingPolyline.Closed = false;
                IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                PerformActionCompleted();
                IActionReceiver.ShapePropertyChanged(editingPolyline);
                ICommand cmd = CreateShapePropertyChangedCmd(changedShape, editingPolyline);
                actionToken.AddCommand(cmd);
                IActionReceiver.UndoRedoStack.ReturnToken(actionToken);
            }
        }
        /// <summary>
        /// Handles a double-click. A click on a vertex removes it, but only while more than two
        /// vertices exist, so removal never leaves fewer than two. Otherwise the click is projected
        /// onto each segment, and the foot point is inserted into the first segment whose interior
        /// it falls in within the hit radius. A closed polyline also tests its closing segment. Any
        /// change becomes one undo step and marks the event handled.
        /// </summary>
        private void AddOrRemoveVertices(CanvasMouseEventArgs mouseEventArgs)
        {
            var candidateDisThreshold = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize) / 2;
            editingHotSpotIndex = -1;
            var editingHotSpotRemoved = false;
            var editingHotSpotInserted = false;
            var i = 0;
            var changedShape = editingPolyline.Clone();
            // With two or fewer vertices, a click on a vertex falls through to the insertion test
            // instead of removing it.
            if (editingPolyline.Vertices.Count > 2)
            {
                for (; i < editingPolyline.Vertices.Count; i++)
                {
                    if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, editingPolyline.Vertices[i]))
                    {
                        editingHotSpotIndex = i;
                        break;
                    }
                }
                if (editingHotSpotIndex >= 0)
                {
                    editingPolyline.Vertices.RemoveAt(editingHotSpotIndex);
                    editingHotSpotRemoved = true;
                }
            }
            if (!editingHotSpotRemoved)
            {
                i = 0;
                for (; i < editingPolyline.Vertices.Count - 1; i++)
                {
                    // v is the segment direction and w is the click relative to the segment start.
                    // c1 = w·v and c2 = |v|². The foot of the perpendicular is start + (c1/c2)·v.
                    // For example, segment (0,0)-(10,0) and click (4,1) give c1 = 40, c2 = 100, r
                    // = 0.4, and foot (4,0) at distance 1.
                    var vx = editingPolyline.Vertices[i + 1].X - editingPolyline.Vertices[i].X;
                    var vy = editingPolyline.Vertices[i + 1].Y - editingPolyline.Vertices[i].Y;
                    var wx = mouseEventArgs.X - editingPolyline.Vertices[i].X;
                    var wy = mouseEventArgs.Y - editingPolyline.Vertices[i].Y;
                    var c1 = vx * wx + vy * wy;
                    // A foot at or before the segment start is skipped. A zero-length segment
                    // gives c1 = 0 and is skipped here too, so c2 is never zero at the division.
                    if (c1 <= 0) continue;
                    var c2 = vx * vx + vy * vy;
                    // A foot at or past the segment end is skipped, which keeps r strictly between
                    // 0 and 1.
                    if (c2 <= c1) continue;
                    var r = c1 / c2;
                    var insertingPoint = new GsiPoint(r * vx + editingPolyline.Vertices[i].X, r * vy + editingPolyline.Vertices[i].Y);
                    if (insertingPoint.DistanceTo(mouseEventArgs.X, mouseEventArgs.Y) < candidateDisThreshold)
                    {
                        // The new point goes between vertices i and i+1, and only the first
                        // qualifying segment gets one.
                        editingPolyline.Vertices.Insert(i + 1, insertingPoint);
                        editingHotSpotInserted = true;
                        break;
                    }
                }
                // The closing segment runs from the last vertex back to vertex 0 and is tested
                // only when no inner segment took the point.
                if (editingPolyline.Closed && !editingHotSpotInserted)
                {
                    var vx = editingPolyline.Vertices[0].X - editingPolyline.Vertices[editingPolyline.Vertices.Count - 1].X;
                    var vy = editingPolyline.Vertices[0].Y - editingPolyline.Vertices[editingPolyline.Vertices.Count - 1].Y;
                    var wx = mouseEventArgs.X - editingPolyline.Vertices[editingPolyline.Vertices.Count - 1].X;
                    var wy = mouseEventArgs.Y - editingPolyline.Vertices[editingPolyline.Vertices.Count - 1].Y;
                    var c1 = vx * wx + vy * wy;
                    if (c1 > 0)
                    {
                        var c2 = vx * vx + vy * vy;
                        if (c2 > c1)
                        {
                            var r = c1 / c2;
                            var insertingPoint = new GsiPoint(r * vx + editingPolyline.Vertices[editingPolyline.Vertices.Count - 1].X,
                                                                r * vy + editingPolyline.Vertices[editingPolyline.Vertices.Count - 1].Y);
                            if (insertingPoint.DistanceTo(mouseEventArgs.X, mouseEventArgs.Y) < candidateDisThreshold)
                            {
                                // Appending after the last vertex places the point between the
                                // last vertex and vertex 0 in the closed ring.
                                editingPolyline.Vertices.Add(insertingPoint);
                                editingHotSpotInserted = true;
                            }
                        }
                    }
                }
            }
            // A closed ring cannot stay closed once a removal leaves two vertices, so it is
            // reopened as part of the same undo step.
            if (editingHotSpotRemoved && editingPolyline.Closed && editingPolyline.Vertices.Count <= 2)
            {
                editingPolyline.Closed = false;
            }
            // When nothing changed, no token is issued. MouseDown still marks the press handled
            // because the status is Finished.
            if ((editingHotSpotInserted || editingHotSpotRemoved))
            {
                ActionToken actionToken = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Polyline Property Change");
                mouseEventArgs.Handled = true;
                IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                PerformActionCompleted(new ActionResultEventArgs(false, true));
                IActionReceiver.ShapePropertyChanged(editingPolyline);
                ICommand cmd = CreateShapePropertyChangedCmd(changedShape, editingPolyline);
                actionToken.AddCommand(cmd);
                IActionReceiver.UndoRedoStack.ReturnToken(actionToken);
            }
        }
        /// <summary>
        /// Unlike the other hit loops this one does not break, so every vertex in range, such as
        /// coincident vertices, is toggled in the base-class selection. It returns true if any
        /// vertex was hit.
        /// </summary>
        public override bool ToggleHotspotsSelections(float x, float y)
        {
            bool result = false;
            if (IsShapeEditable(editingPolyline))
            {
                for (int i = 0; i < editingPolyline.Vertices.Count; i++)
                {
                    if (OnHotspot(x, y, editingPolyline.Vertices[i]))
                    {
                        result = true;
                        ToggleHotspot(i);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Same loop as ToggleHotspotsSelections, but it only adds vertices to the base-class
        /// selection and never removes any.
        /// </summary>
        public override bool AddHotspotsSelections(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
                throw new ArgumentNullException("mouseEventArgs");
            bool result = false;
            if (IsShapeEditable(editingPolyline))
            {
                for (int i = 0; i < editingPolyline.Vertices.Count; i++)
                {
                    if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, editingPolyline.Vertices[i]))
                    {
                        result = true;
                        AddHotspot(i);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Previews a move of the base-class selection. All hotspots are drawn at their stored
        /// positions first; then only the copies of the selected vertices are shifted by (dx, dy)
        /// for the outline. With nothing selected, the outline is drawn unchanged.
        /// </summary>
        public override void DrawMultipleEditing(IShapeDraw graphics, float dx, float dy)
        {
            int hotspotColor = IActionReceiver.Environment.EditableHotspotColor;
            float hotspotRadius = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize);
            var vertices = new GsiPoint[editingPolyline.Vertices.Count];
            for (var i = 0; i < editingPolyline.Vertices.Count; i++)
            {
                vertices[i] = new GsiPoint(editingPolyline.Vertices[i].X, editingPolyline.Vertices[i].Y);
                graphics.DrawEditableHotspot(vertices[i].X, vertices[i].Y, hotspotRadius, hotspotColor);
            }
            if (SelectedHotspots.Count == 0)
            {
                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawPolyline(vertices, editingPolyline.Closed);
            }
            else
            {
                for (int i = 0; i < SelectedHotspots.Count; i++)
                {
                    vertices[SelectedHotspots[i].HotspotId].X += dx;
                    vertices[SelectedHotspots[i].HotspotId].Y += dy;
                }
                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawPolyline(vertices, editingPolyline.Closed);
            }
        }
        /// <summary>
        /// Draws the selected hotspots at their stored, unmoved positions in the selected colour.
        /// </summary>
        public override void DrawMultipleSelectedHotspots(IShapeDraw graphics)
        {
            int hotspotSelectedColor = IActionReceiver.Environment.EditingSelectedHotspotColor;
            float hotspotRadius = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize);
            for (int i = 0; i < SelectedHotspots.Count; i++)
            {
                graphics.DrawEditableHotspot(editingPolyline.Vertices[SelectedHotspots[i].HotspotId].X,
                                                editingPolyline.Vertices[SelectedHotspots[i].HotspotId].Y,
                                                hotspotRadius, hotspotSelectedColor);
            }
        }
        /// <summary>
        /// A point is on the shape when its shortest distance to the outline is at most half the
        /// selection distance converted to drawing units. A negative distance counts as a miss.
        /// </summary>
        public override bool OnShape(float x, float y)
        {
            bool result = false;
            var distance = editingPolyline.ShortestDistanceFromPoint(new GsiPoint(x, y));
            if (distance >= 0f && distance <= (IActionReceiver.DistanceToReal(IActionReceiver.Environment.SelectionPixelDistance) / 2))
            {
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Returns on the first vertex hit using the same OnHotspot test as the edit methods.
        /// </summary>
        public override bool OnHotspots(float x, float y)
        {
            for (int i = 0; i < editingPolyline.Vertices.Count; i++)
            {
                if (OnHotspot(x, y, editingPolyline.Vertices[i]))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Moves the whole shape and appends one before/after command to the caller's list. A
        /// non-editable shape is left unchanged and nothing is appended.
        /// </summary>
        public override void MoveShape(float dx, float dy, IList<ICommand> undoCommands)
        {
            if (!IsShapeEditable(editingPolyline))
                return;
            GsiShape changedShape = editingPolyline.Clone();
            editingPolyline.Move(dx, dy);
            var undoCommand = CreateShapePropertyChangedCmd(changedShape, editingPolyline);
            undoCommands.Add(undoCommand);
        }
        /// <summary>
        /// Draws a shifted copy of the outline, so the shape itself does not change during the
        /// preview.
        /// </summary>
        public override void DrawMovingShapes(IShapeDraw graphics, float dx, float dy)
        {
            if (!IsShapeEditable(editingPolyline))
                return;
            GsiPoint[] vertices = new GsiPoint[editingPolyline.Vertices.Count];
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = new GsiPoint(editingPolyline.Vertices[i].X + dx,
                                              editingPolyline.Vertices[i].Y + dy);
            }
            graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
            graphics.DrawPolyline(vertices, editingPolyline.Closed);
        }
        /// <summary>
        /// Commits a finished handle rotation about BasePoint as one undo step named separately
        /// from property edits.
        /// </summary>
        protected override void RotationCompleted(float rotationAngle)
        {
            status = PolylineEditingStatus.Finished;
            ActionToken actionToken = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Shape Rotation");
            // The snapshot is taken before Rotate, so the command records the unrotated shape.
            GsiShape changedShape = editingPolyline.Clone();
            editingPolyline.Rotate(rotationAngle, RotationRefPoint);
            IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
            PerformActionCompleted();
            IActionReceiver.ShapePropertyChanged(editingPolyline);
            ICommand cmd = CreateShapePropertyChangedCmd(changedShape, editingPolyline);
            actionToken.AddCommand(cmd);
            IActionReceiver.UndoRedoStack.ReturnToken(actionToken);
        }
        /// <summary>
        /// Rotates cloned vertices about the given point, leaving the shape itself unchanged, and
        /// draws the result as a preview.
        /// </summary>
        public override void DrawRotation(IShapeDraw graphics, float rotationAngle, GsiPoint rotationRefPoint)
        {
            int shapeColor = IActionReceiver.Environment.EditingShapeColor;
            List<GsiPoint> vertices = PointUtil.CreateClone(editingPolyline.Vertices);
            for (int i = 0; i < vertices.Count; i++)
            {
                vertices[i].Rotate(rotationAngle, rotationRefPoint);
            }
            graphics.SetDrawingColor(shapeColor);
            graphics.DrawPolyline(vertices.ToArray(), editingPolyline.Closed);
        }
        /// <summary>
        /// Rotates about the caller's point, not BasePoint, and appends one before/after command to
        /// the caller's list.
        /// </summary>
        public override void RotateShape(float rotationAngle, GsiPoint rotationRefPoint, IList<ICommand> undoCommands)
        {
            if (!IsShapeEditable(editingPolyline) || !ShapeRotatable)
                return;
            GsiShape changedShape = editingPolyline.Clone();
            editingPolyline.Rotate(rotationAngle, rotationRefPoint);
            var undoCommand = CreateShapePropertyChangedCmd(changedShape, editingPolyline);
            undoCommands.Add(undoCommand);
        }
        /// <summary>
        /// Chooses the preview by status. In None or Finished it draws the committed shape with all
        /// hotspots and the rotation handles. In Rotating it draws only the handles. The other
        /// statuses draw a copied vertex array that is changed for the preview, while the hotspots
        /// stay at the stored positions.
        /// </summary>
        public override void Draw(IShapeDraw graphics)
        {
            int hotspotColor = IActionReceiver.Environment.EditableHotspotColor;
            int hotspotSelectedColor = IActionReceiver.Environment.EditingSelectedHotspotColor;
            float hotspotRadius = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize);
            if (status == PolylineEditingStatus.None || status == PolylineEditingStatus.Finished)
            {
                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawPolyline(editingPolyline);
                for (int j = 0; j < editingPolyline.Vertices.Count; j++)
                {
                    graphics.DrawEditableHotspot(editingPolyline.Vertices[j].X, 
                                                  editingPolyline.Vertices[j].Y, 
                                                  hotspotRadius, 
                                                  hotspotColor);
                }
                DrawRotationSupportedHotspots(graphics, false);
                return;
            }
            if (status == PolylineEditingStatus.Rotating)
            {
                DrawRotationSupportedHotspots(graphics, true);
                return;
            }
            // Copies are made so that the preview offsets below never touch the stored vertices.
            var vertices = new GsiPoint[editingPolyline.Vertices.Count];
            for (int i = 0; i < editingPolyline.Vertices.Count; i++)
            {
                vertices[i] = new GsiPoint(editingPolyline.Vertices[i].X,
                                            editingPolyline.Vertices[i].Y);
            }
            if (status == PolylineEditingStatus.Moving)
            {
                for (int i = 0; i < vertices.Length; i++)
                {
                    // Whole-shape drag: every copy is shifted by the current mouse point minus the
                    // press point.
                    vertices[i].X += movingCurrentPoint.X - movingStartPoint.X;
                    vertices[i].Y += movingCurrentPoint.Y - movingStartPoint.Y;
                }
                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawPolyline(vertices, editingPolyline.Closed);
                return;
            }
            if (status == PolylineEditingStatus.Vertex)
            {
                // The dragged vertex is replaced with the live acquired point. The array is local
                // and only drawn, so holding that object here changes nothing stored.
                vertices[editingHotSpotIndex] = pointGetting.AcquiredPoint;
                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawPolyline(vertices, editingPolyline.Closed);
                for (int i = 0; i < editingPolyline.Vertices.Count; i++)
                {
                    graphics.DrawEditableHotspot(editingPolyline.Vertices[i].X, 
                                                  editingPolyline.Vertices[i].Y, 
                                                  hotspotRadius, 
                                                  hotspotColor);
                }
                // The dragged vertex's hotspot is drawn again at its stored position in the
                // selected colour, on top of the normal one.
                graphics.DrawEditableHotspot(editingPolyline.Vertices[editingHotSpotIndex].X, 
                                              editingPolyline.Vertices[editingHotSpotIndex].Y, 
                                              hotspotRadius, 
                                              hotspotSelectedColor);
                return;
            }
            if (status == PolylineEditingStatus.MoveHotSpot)
            {
                for (int i = 0; i < hotSpots.Count; i++)
                {
                    // The drag preview offsets only the selected vertices, by the distance from
                    // the pressed vertex to the current mouse point.
                    vertices[hotSpots[i]].X += movingCurrentPoint.X - movingStartPoint.X;
                    vertices[hotSpots[i]].Y += movingCurrentPoint.Y - movingStartPoint.Y;
                }
                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawPolyline(vertices, editingPolyline.Closed);
                for (int i = 0; i < editingPolyline.Vertices.Count; i++)
                {
                    graphics.DrawEditableHotspot(editingPolyline.Vertices[i].X, 
                                                  editingPolyline.Vertices[i].Y, 
                                                  hotspotRadius, 
                                                  hotspotColor);
                }
                // Selected hotspots are drawn over the plain ones at their stored, not previewed,
                // positions.
                for (int i = 0; i < hotSpots.Count; i++)
                {
                    graphics.DrawEditableHotspot(editingPolyline.Vertices[hotSpots[i]].X, 
                                                  editingPolyline.Vertices[hotSpots[i]].Y, 
                                                  hotspotRadius, 
                                                  hotspotSelectedColor);
                }
                return;
            }
            // Shift-selection mode draws the outline unchanged and highlights the current group.
            if (status == PolylineEditingAction.PolylineEditingStatus.Edit)
            {
                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawPolyline(vertices, editingPolyline.Closed);
                for (int i = 0; i < editingPolyline.Vertices.Count; i++)
                {
                    graphics.DrawEditableHotspot(editingPolyline.Vertices[i].X, 
                                                  editingPolyline.Vertices[i].Y, 
                                                  hotspotRadius, 
                                                  hotspotColor);
                }
                for (int i = 0; i < hotSpots.Count; i++)
                {
                    graphics.DrawEditableHotspot(editingPolyline.Vertices[hotSpots[i]].X, 
                                                  editingPolyline.Vertices[hotSpots[i]].Y, 
                                                  hotspotRadius, 
                                                  hotspotSelectedColor);
                }
            }
        }
        /// <summary>
        /// Adds exactly one item: Open for a closed polyline, Close for an open one. Nothing is
        /// added when the shape is not editable, during rotation, when editing is disallowed, or
        /// when two or fewer vertices remain.
        /// </summary>
        public override void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
        {
            if (menus == null)
                throw new ArgumentNullException("menus");
            if (IsShapeEditable(editingPolyline) && status != PolylineEditingStatus.Rotating && IActionReceiver.Environment.AllowEditing)
            {
                if (editingPolyline.Vertices.Count <= 2)
                    return;
                if (editingPolyline.Closed)
                {
                    if (mnuMakePolylineOpen == null)
                    {
                        mnuMakePolylineOpen = new ContextMenuItemInfo("PolilineEditing_OpenPolyline", "Open Polyline", mnuMakePolylineOpen_Clicked);
                    }
                    menus.Add(mnuMakePolylineOpen);
                }
                else
                {
                    if (mnuMakePolylineClosed == null)
                    {
                        mnuMakePolylineClosed = new ContextMenuItemInfo("PolilineEditing_ClosePolyline", "Close Polyline", mnuMakePolylineClosed_Clicked);
                    }
                    menus.Add(mnuMakePolylineClosed);
                }
            }
        }
        /// <summary>
        /// Escape cancels any non-None status: a group drag loses its selection, a running child
        /// action is terminated, completion is raised as terminated, and the cursor and view are
        /// reset. Escape while None leaves the event unhandled. Other keys go to Nudge.
        /// </summary>
        public override void KeyDown(CanvasKeyEventArgs keyEventArgs)
        {
            if (keyEventArgs == null)
                throw new ArgumentNullException("keyEventArgs");
            if (keyEventArgs.KeyCode == Keys.Escape)
            {
                if (status != PolylineEditingStatus.None)
                {
                    if (status == PolylineEditingStatus.MoveHotSpot)
                        hotSpots.Clear();
                    if (status == PolylineEditingStatus.Vertex || status == PolylineEditingStatus.MoveHotSpot)
                    {
                        pointGetting.Terminate();
                    }
                    PerformActionCompleted(new ActionResultEventArgs(true, true));
                    status = PolylineEditingStatus.None;
                    // The reference is dropped after Terminate, so no finished child action stays
                    // attached.
                    pointGetting = null;
                    IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);
                    IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                    keyEventArgs.Handled = true;
                }
            }
            else
            {
                Nudge(keyEventArgs, EditingPolyline);
            }
        }
        public override void KeyUp(CanvasKeyEventArgs keyEventArgs)
        {
        }
        /// <summary>
        /// Only the left button starts edits. A double-click sets Finished and then adds or removes
        /// a vertex; a press on a rotation handle enters Rotating; otherwise the press starts or
        /// continues vertex editing.
        /// </summary>
        public override void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
                throw new ArgumentNullException("mouseEventArgs");
            if (mouseEventArgs.Button == MouseButtons.Left)
            {
                if (!IsShapeEditable(editingPolyline))
                    return;
                if (mouseEventArgs.Clicks == 2)
                {
                    status = PolylineEditingStatus.Finished;
                    AddOrRemoveVertices(mouseEventArgs);
                }
                else if (CanRotate(mouseEventArgs))
                {
                    status = PolylineEditingStatus.Rotating;
                    mouseEventArgs.Handled = true;
                }
                else
                {
                    // Reset so that a stale index from an earlier drag cannot be used by this
                    // press.
                    editingHotSpotIndex = -1;
                    // Exact equality means Shift alone. Shift combined with Ctrl or Alt does not
                    // enter Edit mode.
                    if (Control.ModifierKeys == Keys.Shift)
                    {
                        status = PolylineEditingStatus.Edit;
                    }
                    // Edit persists between presses. For example, Shift-clicking vertices 1 and 3
                    // leaves status Edit with hotSpots {1, 3}; a plain press on vertex 3 then
                    // drags both vertices. Statuses other than None and Edit match neither branch.
                    if (status == PolylineEditingStatus.None)
                    {
                        StartEditingSingleVertex(mouseEventArgs);
                        mouseEventArgs.Handled = (status != PolylineEditingStatus.None);
                    }
                    else if (status == PolylineEditingStatus.Edit)
                    {
                        // With Shift held the press only toggles membership; without it the press
                        // starts the group drag.
                        if (Control.ModifierKeys == Keys.Shift)
                        {
                            ToggleEditingSelectedHotspots(mouseEventArgs);
                            IActionReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
                        }
                        else
                        {
                            StartEditingMultipleVertices(mouseEventArgs);
                        }
                        mouseEventArgs.Handled = (status != PolylineEditingStatus.None);
                    }
                }
                // This overrides the assignments above: the press counts as handled whenever any
                // edit status is active, including Finished after a double-click. A Finished left
                // by a completed edit is cleared once a single press is consumed.
                mouseEventArgs.Handled = (status != PolylineEditingStatus.None);
                if (status == PolylineEditingStatus.Finished && mouseEventArgs.Clicks != 2)
                {
                    status = PolylineEditingStatus.None;
                }
            }
            else if (status == PolylineEditingStatus.Finished)
            {
                status = PolylineEditingStatus.None;
                mouseEventArgs.Handled = true;
            }
        }
        /// <summary>
        /// Tracks the live drag point for the Moving and MoveHotSpot previews, since a
        /// single-vertex drag gets its position from pointGetting. It also sets the move cursor
        /// over the outline but away from any vertex, and always invalidates the action layers.
        /// </summary>
        public override void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
                throw new ArgumentNullException("mouseEventArgs");
            if (status == PolylineEditingStatus.Moving)
            {
                movingCurrentPoint.Copy(mouseEventArgs.X, mouseEventArgs.Y);
            }
            else if (status == PolylineEditingStatus.MoveHotSpot)
            {
                movingCurrentPoint.Copy(mouseEventArgs.X, mouseEventArgs.Y);
            }
            if ((IActionReceiver.Environment.AllowEditing 
                && status == PolylineEditingStatus.None 
                && OnShape(mouseEventArgs.X, mouseEventArgs.Y)
                && !OnHotspots(mouseEventArgs.X, mouseEventArgs.Y))
                || status == PolylineEditingStatus.Moving)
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
        /// Only a whole-shape drag is committed here, using the release position rather than the
        /// last MouseMove point. Vertex and group drags commit through pointGetting_ActionCompleted
        /// instead.
        /// </summary>
        public override void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
                throw new ArgumentNullException("mouseEventArgs");
            if (status == PolylineEditingStatus.Moving)
            {
                // The status is reset before committing, so the redraw triggered by the commit
                // shows the plain shape.
                status = PolylineEditingStatus.None;
                GsiShape changedShape = editingPolyline.Clone();
                ActionToken actionToken = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Polyline Move");
                editingPolyline.Move(mouseEventArgs.X - movingStartPoint.X, mouseEventArgs.Y - movingStartPoint.Y);
                IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                PerformActionCompleted();
                IActionReceiver.ShapePropertyChanged(editingPolyline);
                ICommand cmd = CreateShapePropertyChangedCmd(changedShape, editingPolyline);
                actionToken.AddCommand(cmd);
                IActionReceiver.UndoRedoStack.ReturnToken(actionToken);
            }
        }
        public override void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
        {
        }
        /// <summary>
        /// Stops any running child drag, resets the status and cursor, and raises completion as
        /// terminated. The Shift-selection in hotSpots is kept.
        /// </summary>
        public override void Terminate()
        {
            if (status == PolylineEditingStatus.Vertex || status == PolylineEditingStatus.MoveHotSpot)
            {
                pointGetting.Terminate();
            }
            status = PolylineEditingStatus.None;
            IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);
            PerformActionCompleted(new ActionResultEventArgs(true, false));
        }
    }
}
