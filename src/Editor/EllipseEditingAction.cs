/*
 * Lets a user edit an elliptical arc on the canvas through five hotspots: both ends of the major
 * axis, both ends of the minor axis, and the center. The user can also move or rotate the whole
 * shape. A left MouseDown picks a mode and stores it in editingState. Axis hotspots then hand
 * input to a pushed LengthGettingAction, and the center hotspot to a PointGettingAction; their
 * ActionCompleted handlers write the new values into the ellipse. Body drags finish in MouseUp and
 * rotations in RotationCompleted, and most committed changes clone the ellipse first so a
 * before/after command can go into an undo token or a caller's undo list. Draw reads editingState,
 * the child getter's live length and the two moving points to render previews while an interaction
 * is running.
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
    /// <summary>
    /// Editing behaviour for one GsiEllipticalArc, built on inherited helpers such as OnHotspot,
    /// ToggleHotspot, AddHotspot, SelectedHotspots, Nudge, PerformActionCompleted and
    /// CreateShapePropertyChangedCmd.
    /// </summary>
    public class EllipseEditingAction : ShapeEditingAction
    {
        #region Member Variables
        /// <summary>
        /// The shape being edited; methods read it without a null check, so EditingEllipse must be
        /// set before any input or drawing call reaches this action.
        /// </summary>
        private GsiEllipticalArc  editingEllipse;
        /// <summary>
        /// Current interaction mode. None is idle, the quadrant values and Center mean a child
        /// getter is running, Moving is a body drag, Rotating is a rotation, and JustFinished is a
        /// completed edit waiting for the next MouseDown.
        /// </summary>
        private EllipseEditingState editingState;

        /// <summary>
        /// Child action that collects a length along one axis direction while an axis hotspot is
        /// dragged; a new one is created on each start and again whenever a non-positive length
        /// comes back.
        /// </summary>
        private LengthGettingAction lengthGetting;
        /// <summary>
        /// Child action that collects the new center; it is live only while editingState is Center.
        /// </summary>
        private PointGettingAction pointGetting;

        /// <summary>
        /// Canvas position of the MouseDown that began a Center or Moving interaction; both Draw
        /// and MouseUp measure the drag from it.
        /// </summary>
        private GsiPoint movingStartedPoint;
        /// <summary>
        /// Latest mouse position during Moving or Center, updated in place by MouseMove; Draw
        /// shifts the preview by its difference from movingStartedPoint, so a start of (2,3) and a
        /// current point of (7,1) shift the arc by (5,-2).
        /// </summary>
        private GsiPoint movingCurrentPoint;
        #endregion

        #region Properties
        /// <summary>
        /// Setting this replaces the shape without resetting editingState or the selected hotspots.
        /// </summary>
        public GsiEllipticalArc EditingEllipse
        {
            get { return editingEllipse; }
            set { editingEllipse = value; }
        }
        /// <summary>
        /// Rotation is about the ellipse's base point; a fresh clone is returned on each read, so a
        /// caller that changes the point leaves the shape untouched.
        /// </summary>
        protected override GsiPoint RotationRefPoint => editingEllipse.BasePoint.ToGsiPoint().Clone();
        /// <summary>
        /// Same base-point clone as RotationRefPoint, exposed publicly.
        /// </summary>
        public override GsiPoint RotationPoint => editingEllipse.BasePoint.ToGsiPoint().Clone();

        /// <summary>
        /// Ellipses always accept rotation; RotateShape checks this together with editability.
        /// </summary>
        public override bool ShapeRotatable => true;
        #endregion

        #region EventHandler
        /// <summary>
        /// Commits an axis-hotspot drag when its LengthGettingAction finishes. A terminated getter
        /// changes nothing. A positive length rewrites the major length or the ratio, depending on
        /// which hotspot started the drag, and records one undo step. A zero or negative length
        /// starts a fresh getter in the same direction so the user can try again.
        /// </summary>
        private void lengthtGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            // The finished getter is removed first so it no longer receives input, whichever
            // branch follows.
            this.IActionReceiver.RemoveAction(this.lengthGetting);
            // On termination editingState keeps its quadrant value; KeyDown and Terminate reset it
            // themselves.
            if (args.TerminationOccurred)
            {
                return ;
            }                
            else if (this.lengthGetting.AcquiredLength > 0)
            {                
                // Snapshot taken before any axis changes so the undo command can restore the old
                // lengths.
                GsiShape clonedShape = editingEllipse.Clone();
                // The token stays open while the shape changes; the command is added afterwards
                // and the token goes back through ReturnToken.
                ActionToken token = this.IActionReceiver.UndoRedoStack.IssueNewToken(this.IActionReceiver.CanvasId, "Ellipse Property Change");
                
                // Despite its name, this holds the current minor axis length (major times the
                // minor/major ratio). Keeping it lets the major-axis cases change MajorLength
                // while the minor length stays the same. Example: major 10 and ratio 0.5 give 5; a
                // new major of 20 then stores ratio 5/20 = 0.25, so minor is still 5.
                float ratio = this.editingEllipse.RatioMinorMajor * this.editingEllipse.MajorLength;
                // First and third quadrant hotspots sit on the major axis, at the axis angle and
                // opposite it, so both of them set MajorLength.
                if (this.editingState == EllipseEditingState.FirstQuadrant)
                {
                    this.editingEllipse.MajorLength = System.Math.Abs(this.lengthGetting.AcquiredLength);
                    this.editingEllipse.RatioMinorMajor = ratio / System.Math.Abs(this.lengthGetting.AcquiredLength);
                    this.IActionReceiver.ShapePropertyChanged(this.editingEllipse);                    
                }
                else if (this.editingState == EllipseEditingState.SecondQuadrant)
                {                    
                    // A minor-axis hotspot changes only the ratio: the new minor length over the
                    // unchanged major. Example: major 10 and an acquired length of 4 give ratio
                    // 0.4.
                    this.editingEllipse.RatioMinorMajor = System.Math.Abs(this.lengthGetting.AcquiredLength) / this.editingEllipse.MajorLength;
                    this.IActionReceiver.ShapePropertyChanged(this.editingEllipse);
                }
                else if (this.editingState == EllipseEditingState.ThirdQuadrant)
                {                                     
                    this.editingEllipse.MajorLength = System.Math.Abs(this.lengthGetting.AcquiredLength);
                    this.editingEllipse.RatioMinorMajor = ratio/ System.Math.Abs(this.lengthGetting.AcquiredLength);
                    this.IActionReceiver.ShapePropertyChanged(this.editingEllipse);
                }                 
                else if (this.editingState == EllipseEditingState.FourthQuadrant)
                {
                    this.editingEllipse.RatioMinorMajor = System.Math.Abs(this.lengthGetting.AcquiredLength) / this.editingEllipse.MajorLength;                    
                    this.IActionReceiver.ShapePropertyChanged(this.editingEllipse);                    
                }

                // Completion is reported before the undo command is built; the command reads
                // editingEllipse, which already holds the new values, so it records the before and
                // after states correctly.
                this.PerformActionCompleted();               
                ICommand shapeCloned = CreateShapePropertyChangedCmd(clonedShape, this.editingEllipse);
                token.AddCommand(shapeCloned);
                this.IActionReceiver.UndoRedoStack.ReturnToken(token);

                // JustFinished makes Draw show the normal hotspots. It also lets the next
                // MouseDown be consumed and reset to None.
                this.editingState = EllipseEditingState.JustFinished;
                // Shape layers are repainted because the stored shape itself changed, not just the
                // action preview.
                this.IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
            }
            else
            {
                // For a non-positive length, a new getter replaces the old one, is subscribed to
                // this same handler and is pushed. The drag therefore restarts from the center in
                // the same direction. editingState keeps its quadrant value, so Draw keeps
                // previewing from the new getter's length.
                lengthGetting = this.IActionReceiver.CreateLengthGettingAction();
                lengthGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(this.lengthtGetting_ActionCompleted);
                this.IActionReceiver.PushAction(lengthGetting);

                // These direction offsets match MouseDown: the axis angle, +π/2, +π and +3π/2 for
                // the four hotspots in order.
                float axisAngle = this.editingEllipse.AxisAngle;
                if (this.editingState == EllipseEditingState.FirstQuadrant)
                {
                    lengthGetting.Initialize(this.IActionReceiver, this.editingEllipse.CenterPoint, axisAngle, true);
                }
                else if (this.editingState == EllipseEditingState.SecondQuadrant)
                {
                    lengthGetting.Initialize(this.IActionReceiver, this.editingEllipse.CenterPoint, axisAngle + (float)System.Math.PI / 2f, true);
                }
                else if (this.editingState == EllipseEditingState.ThirdQuadrant)
                {
                    lengthGetting.Initialize(this.IActionReceiver, this.editingEllipse.CenterPoint, axisAngle + (float)System.Math.PI, true);
                }
                else if (this.editingState == EllipseEditingState.FourthQuadrant)
                {
                    lengthGetting.Initialize(this.IActionReceiver, this.editingEllipse.CenterPoint, axisAngle + (float)System.Math.PI * 3f / 2f, true);
                }
            }
        }

        
        /// <summary>
        /// Commits a center move when the PointGettingAction finishes. The getter is removed and
        /// the state becomes JustFinished whether or not it was terminated, so even a cancelled
        /// center drag swallows the next MouseDown. Only a normal finish moves the center and
        /// records an undo step.
        /// </summary>
        private void pointGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {            
            this.IActionReceiver.RemoveAction(this.pointGetting);
            this.editingState = EllipseEditingState.JustFinished;
            // Snapshot taken before CenterPoint is replaced; on termination it is simply
            // discarded.
            GsiShape clonedShape = editingEllipse.Clone();

            if (args.TerminationOccurred == false)
            {
                ActionToken token = this.IActionReceiver.UndoRedoStack.IssueNewToken(this.IActionReceiver.CanvasId, "Ellipse Property Change");
                // The acquired point object itself becomes the new center.
                this.editingEllipse.CenterPoint = this.pointGetting.AcquiredPoint;            
                this.PerformActionCompleted();
                this.IActionReceiver.ShapePropertyChanged(this.editingEllipse);
                
                ICommand shapeCloned = CreateShapePropertyChangedCmd(clonedShape, editingEllipse);
                token.AddCommand(shapeCloned);

                this.IActionReceiver.UndoRedoStack.ReturnToken(token);
                // Shape layers are repainted because the stored center moved.
                this.IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
            }            
        }

        #endregion

        #region Action Parameters        
        /// <summary>
        /// Draws a small open arrowhead on the arc near its start, in the editable-hotspot colour.
        /// Its tip is the point that EllipseUtil yields for an arc length of 1.8 hotspot sizes. Its
        /// heading comes from two neighbouring points an eighth of the sweep on either side of the
        /// tip.
        /// </summary>
        private void DrawStartPointArrowHead(IShapeDraw graphics)
        {
            int editableHsColor = this.IActionReceiver.Environment.EditableHotspotColor;
            
            float startAngle = this.editingEllipse.StartAngle;
            float sweepAngle = this.editingEllipse.SweepAngle;
            float axisAngle = this.editingEllipse.AxisAngle;            
            GsiPoint center = this.editingEllipse.CenterPoint;
            float major = this.editingEllipse.MajorLength;
            float minor = this.editingEllipse.RatioMinorMajor * this.editingEllipse.MajorLength;

            // The hotspot size is configured in pixels; DistanceToReal converts it to drawing
            // units so the arrow keeps the same on-screen size at any zoom.
            float pixelSize = this.IActionReceiver.DistanceToReal(this.IActionReceiver.Environment.HotspotPixelSize);

            // The arc's start and sweep angles and both axis lengths go in; the returned angle
            // positions the arrow tip on the arc below.
            float angle = EllipseUtil.FindAngleForArcLength(pixelSize * 1.8f, startAngle, sweepAngle, major, minor);                        

            GsiPoint startPoint = EllipseUtil.FindPointOnEllipticalArc(angle, axisAngle, major, minor, center);
            // The neighbours straddle the tip, and the direction from one to the other
            // approximates the arc's tangent there; a larger sweep spreads them further apart.
            GsiPoint startPoint2 = EllipseUtil.FindPointOnEllipticalArc(angle - sweepAngle / 8, axisAngle, major, minor, center);
            GsiPoint startPoint3 = EllipseUtil.FindPointOnEllipticalArc(angle + sweepAngle / 8, axisAngle, major, minor, center);
            
            float radianAngle = PointUtil.DirectionAngleTo(startPoint2.X, startPoint2.Y, startPoint3);
                        
            // Each wing is first placed unrotated, one hotspot size behind the tip and half a size
            // to one side, so the arrow points along +X. Both wings are then rotated about the tip
            // by the tangent angle. Example: tip (0,0) and size 2 give wings at (-2,1) and (-2,-1)
            // before rotation.
            GsiPoint arrowPoint1 = new GsiPoint(startPoint.X - (pixelSize), startPoint.Y + (pixelSize / 2));
            arrowPoint1.Rotate(radianAngle, startPoint);
            GsiPoint arrowPoint2 = new GsiPoint(startPoint.X - (pixelSize), startPoint.Y - (pixelSize / 2));
            arrowPoint2.Rotate(radianAngle, startPoint);

            graphics.SetDrawingColor(editableHsColor);
            // One screen pixel expressed in drawing units, so the wings are one pixel thick
            // regardless of zoom.
            float vectorScreenDepth = this.IActionReceiver.DistanceToReal(1f);
            graphics.SetLineThickness(1f * vectorScreenDepth);            
            graphics.DrawLine(arrowPoint1, startPoint);
            graphics.DrawLine(arrowPoint2, startPoint);

            // Leaves the line thickness at one pixel for whatever is drawn next.
            graphics.SetLineThickness(vectorScreenDepth);
        }

        /// <summary>
        /// Applies a drag of (dx, dy) to the selected hotspots directly on the ellipse and records
        /// no undo step itself. It returns true whenever the shape is editable, even with nothing
        /// selected, and false otherwise.
        /// </summary>
        bool MoveHotsSpots(float dx, float dy)
        {
            bool moved = false;

            var axisAngle = editingEllipse.AxisAngle;
            var center = editingEllipse.CenterPoint;
            var major = editingEllipse.MajorLength;
            var minor = editingEllipse.RatioMinorMajor * editingEllipse.MajorLength;

            // Hotspot positions for axis angle a: the major end is center + major·(cos a, sin a),
            // and the minor end is center + minor·(−sin a, cos a), a quarter turn further. The
            // other two lie opposite them. Example: center (0,0), a = 0, major 10, minor 5 give
            // (10,0), (0,5), (−10,0) and (0,−5).
            var majorPoint = new GsiPoint(
                (float)(center.X + major * Math.Cos((double)axisAngle)),
                (float)(center.Y + major * Math.Sin((double)axisAngle)));
            var minorPoint = new GsiPoint(
                (float)(center.X - minor * Math.Sin((double)axisAngle)),
                (float)(center.Y + minor * Math.Cos((double)axisAngle)));
            var majorPoint2 = new GsiPoint(
                (float)(center.X - major * Math.Cos((double)axisAngle)),
                (float)(center.Y - major * Math.Sin((double)axisAngle)));
            var minorPoint2 = new GsiPoint(
                (float)(center.X + minor * Math.Sin((double)axisAngle)),
                (float)(center.Y - minor * Math.Cos((double)axisAngle)));

            // A non-editable shape is left as it is and the method reports false.
            if (IsShapeEditable(editingEllipse))
            {
                bool movableMajor = false;
                bool movableMinor = false;
                bool movableMinor2 = false;
                bool movableMajor2 = false;
                bool movableCenter = false;

                // Hotspot ids are EllipseEditingState values stored as int; any other id falls
                // through the switch and is ignored.
                for (int i = 0; i < SelectedHotspots.Count; i++)
                {
                    switch ((EllipseEditingState)SelectedHotspots[i].HotspotId)
                    {
                        case EllipseEditingState.Center: movableCenter = true; break;
                        case EllipseEditingState.FirstQuadrant: movableMajor = true; break;
                        case EllipseEditingState.SecondQuadrant: movableMinor = true; break;
                        case EllipseEditingState.ThirdQuadrant: movableMajor2 = true; break;
                        case EllipseEditingState.FourthQuadrant: movableMinor2 = true; break;
                    }
                }
                var temp = new GsiPoint();
                // A selected center takes priority: only the center moves, and any axis hotspots
                // in the same selection are ignored.
                if (movableCenter)
                {
                    // Moves the center point in place; lengths and angles are untouched.
                    editingEllipse.CenterPoint.Move(dx, dy);
                }
                else
                {
                    if (movableMajor)
                    {
                        // The hotspot is moved by the drag and then projected onto the line
                        // through the center at the axis angle, so only the part of the drag along
                        // the axis counts. The ratio is rescaled from the minor length captured
                        // above, so the minor axis keeps its length. Example: a = 0, major 10,
                        // minor 5 and a drag of (3,4): (13,4) projects to (13,0), major becomes 13
                        // and the ratio becomes 5/13.
                        temp.Copy(majorPoint.X + dx, majorPoint.Y + dy);
                        GsiPoint movedPoint = PointUtil.ProjectedPointOnGivenLine(center, axisAngle, temp);
                        // A distance is never negative, so dragging a hotspot across the center
                        // gives a positive length measured on the other side.
                        editingEllipse.MajorLength = (float)Math.Abs(editingEllipse.CenterPoint.DistanceTo(movedPoint));
                        editingEllipse.RatioMinorMajor = minor / editingEllipse.MajorLength;
                    }
                    // A minor-axis drag changes only the ratio. It divides by the current
                    // MajorLength, so if a major hotspot was also selected, that hotspot's new
                    // length is used because its branch runs first.
                    if (movableMinor)
                    {
                        temp.Copy(minorPoint.X + dx, minorPoint.Y + dy);
                        // The projection line is a quarter turn from the axis, the direction of
                        // minorPoint.
                        GsiPoint movedPoint = PointUtil.ProjectedPointOnGivenLine(center, (float)(Math.PI / 2.0) + axisAngle, temp);
                        editingEllipse.RatioMinorMajor = (float)Math.Abs(editingEllipse.CenterPoint.DistanceTo(movedPoint)) / editingEllipse.MajorLength;
                    }
                    if (movableMajor2)
                    {
                        temp.Copy(majorPoint2.X + dx, majorPoint2.Y + dy);
                        // The projection line points the opposite way along the axis, toward
                        // majorPoint2; the result is handled exactly like the first major hotspot.
                        GsiPoint movedPoint = PointUtil.ProjectedPointOnGivenLine(center, (float)Math.PI + axisAngle, temp);
                        editingEllipse.MajorLength = (float)Math.Abs(editingEllipse.CenterPoint.DistanceTo(movedPoint));
                        editingEllipse.RatioMinorMajor = minor / editingEllipse.MajorLength;
                    }
                    if (movableMinor2)
                    {
                        temp.Copy(minorPoint2.X + dx, minorPoint2.Y + dy);
                        // The projection line at 3π/2 from the axis points toward minorPoint2, and
                        // the ratio is computed as in the other minor case.
                        GsiPoint movedPoint = PointUtil.ProjectedPointOnGivenLine(center, (float)(Math.PI * 3.0 / 2.0) + axisAngle, temp);
                        editingEllipse.RatioMinorMajor = (float)Math.Abs(editingEllipse.CenterPoint.DistanceTo(movedPoint)) / editingEllipse.MajorLength;
                    }
                }
                moved = true;
            }
            return moved;
        }
        #endregion

        #region ACTION INTERFAC: public method

        #region General
        public EllipseEditingAction()
        {
            this.editingState = EllipseEditingState.None;
        }
        #endregion

        #region Hotspot
        /// <summary>
        /// Undoable variant. It clones the ellipse before moving the hotspots and adds a
        /// before/after command to the caller's list only when MoveHotsSpots reports a change, so
        /// nothing is added for a non-editable shape.
        /// </summary>
        public override void MoveSelectedHotspots(float dx, float dy, IList<ICommand> undoCommands)
        {
            GsiShape clonedShape = editingEllipse.Clone();
            if (this.MoveHotsSpots(dx, dy))
            {
                ICommand shapeCloned = CreateShapePropertyChangedCmd(clonedShape, this.editingEllipse);
                undoCommands.Add(shapeCloned);
            }
        }

        /// <summary>
        /// Same hotspot move with no undo record.
        /// </summary>
        public override void MoveSelectedHotspots(float dx,float dy)
        {
            this.MoveHotsSpots(dx, dy); 
        }

        /// <summary>
        /// Toggles whichever hotspots lie under (x, y), then trims the selection to one entry. Hit
        /// tests run in the order major, minor, opposite major, opposite minor, center, and every
        /// hit is toggled. On a tiny ellipse where hotspots overlap, several may therefore flip
        /// before trimming. A non-editable shape returns false untouched.
        /// </summary>
        public override bool ToggleHotspotsSelections(float x, float y)
        {
            bool hotspotChanged = false;
            if (this.IsShapeEditable(this.editingEllipse))
            {
                float axisAngle = this.editingEllipse.AxisAngle;
                GsiPoint center = this.editingEllipse.CenterPoint;
                float major = this.editingEllipse.MajorLength;
                float minor = this.editingEllipse.RatioMinorMajor * this.editingEllipse.MajorLength;

                GsiPoint majorPoint = new GsiPoint((float)(center.X + major * Math.Cos(axisAngle)), (float)(center.Y + major * Math.Sin(axisAngle)));
                GsiPoint minorPoint = new GsiPoint((float)(center.X - minor * Math.Sin(axisAngle)), (float)(center.Y + minor * Math.Cos(axisAngle)));
                GsiPoint majorPoint2 = new GsiPoint((float)(center.X - major * Math.Cos(axisAngle)), (float)(center.Y - major * Math.Sin(axisAngle)));
                GsiPoint minorPoint2 = new GsiPoint((float)(center.X + minor * Math.Sin(axisAngle)), (float)(center.Y - minor * Math.Cos(axisAngle)));

                if (OnHotspot(x, y, majorPoint))
                {
                    this.ToggleHotspot((int)EllipseEditingState.FirstQuadrant);
                    hotspotChanged = true;
                }
                if (OnHotspot(x, y, minorPoint))
                {
                    this.ToggleHotspot((int)EllipseEditingState.SecondQuadrant);
                    hotspotChanged = true;
                }
                if (OnHotspot(x, y, majorPoint2))
                {
                    this.ToggleHotspot((int)EllipseEditingState.ThirdQuadrant);
                    hotspotChanged = true;
                }
                if (OnHotspot(x, y, minorPoint2))
                {
                    this.ToggleHotspot((int)EllipseEditingState.FourthQuadrant);
                    hotspotChanged = true;
                }
                if (this.OnHotspot(x,y,center))
                {
                    this.ToggleHotspot((int)EllipseEditingState.Center);
                    hotspotChanged = true;
                }
                // Removes entries from the end of SelectedHotspots until at most one remains, so
                // the earliest entry survives.
                while (this.SelectedHotspotCount > 1)
                {
                    this.SelectedHotspots.RemoveAt(this.SelectedHotspots.Count - 1);
                }
            }
            return hotspotChanged;
        }

        /// <summary>
        /// With an empty selection, adds the first hotspot hit. With exactly one hotspot selected,
        /// it only reports whether the click is on that same hotspot. With more than one selected,
        /// or with a non-editable shape, it returns false.
        /// </summary>
        public override bool AddHotspotsSelections(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }
            bool hotspotChanged = false;

            if (this.IsShapeEditable(editingEllipse))
            {
                float axisAngle = this.editingEllipse.AxisAngle;
                GsiPoint center = this.editingEllipse.CenterPoint;
                float major = this.editingEllipse.MajorLength;
                float minor = this.editingEllipse.RatioMinorMajor * this.editingEllipse.MajorLength;

                GsiPoint majorPoint = new GsiPoint((float)(center.X + major * Math.Cos(axisAngle)), (float)(center.Y + major * Math.Sin(axisAngle)));
                GsiPoint minorPoint = new GsiPoint((float)(center.X - minor * Math.Sin(axisAngle)), (float)(center.Y + minor * Math.Cos(axisAngle)));
                GsiPoint majorPoint2 = new GsiPoint((float)(center.X - major * Math.Cos(axisAngle)), (float)(center.Y - major * Math.Sin(axisAngle)));
                GsiPoint minorPoint2 = new GsiPoint((float)(center.X + minor * Math.Sin(axisAngle)), (float)(center.Y - minor * Math.Cos(axisAngle)));

                if (this.SelectedHotspots.Count == 0)
                {
                    // Here the center is tested first, so when it overlaps an axis hotspot the
                    // center is chosen; the else-if chain lets at most one hotspot be added.
                    if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, center))
                    {
                        AddHotspot((int)EllipseEditingState.Center);
                        hotspotChanged = true;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, majorPoint))
                    {
                        this.AddHotspot((int)EllipseEditingState.FirstQuadrant);
                        hotspotChanged = true;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, minorPoint))
                    {
                        this.AddHotspot((int)EllipseEditingState.SecondQuadrant);
                        hotspotChanged = true;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, majorPoint2))
                    {
                        this.AddHotspot((int)EllipseEditingState.ThirdQuadrant);
                        hotspotChanged = true;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, minorPoint2))
                    {
                        this.AddHotspot((int)EllipseEditingState.FourthQuadrant);
                        hotspotChanged = true;
                    }
                    while (this.SelectedHotspotCount > 1)
                    {
                        this.SelectedHotspots.RemoveAt(this.SelectedHotspots.Count - 1);
                    }
                }
                else if (this.SelectedHotspots.Count == 1)
                {
                    // The selection is never changed in this branch, and true only confirms the
                    // click is on the hotspot already selected. A click on a different hotspot
                    // returns false, and because the chain stops at the first hit, a click on the
                    // center while an overlapping major hotspot is selected also returns false.
                    if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, center))
                    {
                        if (SelectedHotspots[0].HotspotId == (int)EllipseEditingState.Center)
                        {
                            hotspotChanged = true;
                        }
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, majorPoint))
                    {
                        if (this.SelectedHotspots[0].HotspotId == (int)EllipseEditingState.FirstQuadrant)
                        {
                            hotspotChanged = true;
                        }
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, minorPoint))
                    {
                        if (this.SelectedHotspots[0].HotspotId == (int)EllipseEditingState.SecondQuadrant)
                        {
                            hotspotChanged = true;
                        }
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, majorPoint2))
                    {
                        if (this.SelectedHotspots[0].HotspotId == (int)EllipseEditingState.ThirdQuadrant)
                        {
                            hotspotChanged = true;
                        }
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, minorPoint2))
                    {
                        if (this.SelectedHotspots[0].HotspotId == (int)EllipseEditingState.FourthQuadrant)
                        {
                            hotspotChanged = true;
                        }
                    }
                }
            }
            return hotspotChanged;
        }
        #endregion

        #region Draw
        /// <summary>
        /// Draws each selected hotspot in the selected-hotspot colour. The selected ids are OR-ed
        /// into one value; this works because the quadrant values and Center are distinct single
        /// bits. Example: ids 1 and 32 give 33, so both the major end and the center are drawn.
        /// </summary>
        public override void DrawMultipleSelectedHotspots(IShapeDraw graphics)
        {
            int editableHsColor = this.IActionReceiver.Environment.EditingSelectedHotspotColor;
            float pixelSize = this.IActionReceiver.DistanceToReal(this.IActionReceiver.Environment.HotspotPixelSize);

            float axisAngle = this.editingEllipse.AxisAngle;
            GsiPoint center = this.editingEllipse.CenterPoint;
            float major = this.editingEllipse.MajorLength;
            float minor = this.editingEllipse.RatioMinorMajor * this.editingEllipse.MajorLength;

            GsiPoint majorPoint = new GsiPoint((float)(center.X + major * Math.Cos(axisAngle)), (float)(center.Y + major * Math.Sin(axisAngle)));
            GsiPoint minorPoint = new GsiPoint((float)(center.X - minor * Math.Sin(axisAngle)), (float)(center.Y + minor * Math.Cos(axisAngle)));
            GsiPoint majorPoint2 = new GsiPoint((float)(center.X - major * Math.Cos(axisAngle)), (float)(center.Y - major * Math.Sin(axisAngle)));
            GsiPoint minorPoint2 = new GsiPoint((float)(center.X + minor * Math.Sin(axisAngle)), (float)(center.Y - minor * Math.Cos(axisAngle)));

            EllipseEditingState hotspotSelected = EllipseEditingState.None;
            for (int i = 0; i < this.SelectedHotspots.Count; i++)
            {
                hotspotSelected |= (EllipseEditingState)SelectedHotspots[i].HotspotId;
            }

            if ((hotspotSelected & EllipseEditingState.Center) > 0)
            {
                graphics.DrawEditableHotspot(center, pixelSize, editableHsColor);
            }
            if ((hotspotSelected & EllipseEditingState.FirstQuadrant) > 0)
            {
                graphics.DrawEditableHotspot(majorPoint, pixelSize, editableHsColor);
            }
            if ((hotspotSelected & EllipseEditingState.SecondQuadrant) > 0)
            {
                graphics.DrawEditableHotspot(minorPoint, pixelSize, editableHsColor);
            }
            if ((hotspotSelected & EllipseEditingState.ThirdQuadrant) > 0)
            {
                graphics.DrawEditableHotspot(majorPoint2, pixelSize, editableHsColor);
            }
            if ((hotspotSelected & EllipseEditingState.FourthQuadrant) > 0)
            {
                graphics.DrawEditableHotspot(minorPoint2, pixelSize, editableHsColor);
            }
        }
        /// <summary>
        /// Preview for a hotspot drag of (dx, dy) in progress. With nothing selected, the current
        /// arc and all hotspots are drawn. With exactly one hotspot selected, the arc is redrawn
        /// either with a shifted center or with one axis length recomputed by the same projection
        /// MoveHotsSpots uses, while the hotspot markers stay at their current positions.
        /// </summary>
        public override void DrawMultipleEditing(IShapeDraw graphics, float dx, float dy)
        {
            int editableHsColor = IActionReceiver.Environment.EditableHotspotColor;
            float pixelSize = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize);

            var axisAngle = editingEllipse.AxisAngle;
            var center = editingEllipse.CenterPoint;
            var major = editingEllipse.MajorLength;
            var minor = editingEllipse.RatioMinorMajor * editingEllipse.MajorLength;
            var startAngle = editingEllipse.StartAngle;
            var sweepAngle = editingEllipse.SweepAngle;

            var cx = center.X;
            var cy = center.Y;
            var majorPoint = new GsiPoint(
                (float)(center.X + major * Math.Cos((double)axisAngle)),
                (float)(center.Y + major * Math.Sin((double)axisAngle)));
            var minorPoint = new GsiPoint(
                (float)(center.X - minor * Math.Sin((double)axisAngle)),
                (float)(center.Y + minor * Math.Cos((double)axisAngle)));
            var majorPoint2 = new GsiPoint(
                (float)(center.X - major * Math.Cos((double)axisAngle)),
                (float)(center.Y - major * Math.Sin((double)axisAngle)));
            var minorPoint2 = new GsiPoint(
                (float)(center.X + minor * Math.Sin((double)axisAngle)),
                (float)(center.Y - minor * Math.Cos((double)axisAngle)));

            var hotspotSelected = EllipseEditingState.None;
            for (int i = 0; i < SelectedHotspots.Count; i++)
            {
                hotspotSelected |= (EllipseEditingState)SelectedHotspots[i].HotspotId;
            }

            // With no selection the preview is the unchanged shape.
            if (hotspotSelected == EllipseEditingState.None)
            {
                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawEllipticalArc(cx, cy, major, minor / major, axisAngle, startAngle, sweepAngle);
                graphics.DrawEditableHotspot(center, pixelSize, editableHsColor); // center
                graphics.DrawEditableHotspot(majorPoint, pixelSize, editableHsColor); // major
                graphics.DrawEditableHotspot(minorPoint, pixelSize, editableHsColor); // minor
                graphics.DrawEditableHotspot(majorPoint2, pixelSize, editableHsColor); // major
                graphics.DrawEditableHotspot(minorPoint2, pixelSize, editableHsColor); // minor
            }
            else
            {
                GsiPoint cur = new GsiPoint();
                GsiPoint temp = new GsiPoint();

                // The switch compares the combined value as a whole, so a selection of two or more
                // hotspots matches no case and the arc is drawn unchanged.
                switch (hotspotSelected)
                {
                    // A center drag shifts only the arc; the hotspot markers below still use the
                    // unshifted center.
                    case EllipseEditingState.Center: cx = cx + dx; cy = cy + dy; break;

                    case EllipseEditingState.FirstQuadrant:
                        {
                            cur.Copy(majorPoint.X + dx, majorPoint.Y + dy);
                            temp = PointUtil.ProjectedPointOnGivenLine(center, axisAngle, cur);
                            major = Math.Abs(editingEllipse.CenterPoint.DistanceTo(temp));
                            break;
                        }
                    case EllipseEditingState.SecondQuadrant:
                        {
                            cur.Copy(minorPoint.X + dx, minorPoint.Y + dy);
                            temp = PointUtil.ProjectedPointOnGivenLine(center, (float)(Math.PI / 2.0) + axisAngle, cur);
                            minor = Math.Abs(editingEllipse.CenterPoint.DistanceTo(temp));
                            break;
                        }
                    case EllipseEditingState.ThirdQuadrant:
                        {
                            cur.Copy(majorPoint2.X + dx, majorPoint2.Y + dy);
                            temp = PointUtil.ProjectedPointOnGivenLine(center, (float)Math.PI + axisAngle, cur);
                            major = Math.Abs(editingEllipse.CenterPoint.DistanceTo(temp));
                            break;
                        }
                    case EllipseEditingState.FourthQuadrant:
                        {
                            cur.Copy(minorPoint2.X + dx, minorPoint2.Y + dy);
                            temp = PointUtil.ProjectedPointOnGivenLine(center, (float)(Math.PI * 3.0 / 2.0) + axisAngle, cur);
                            minor = Math.Abs(editingEllipse.CenterPoint.DistanceTo(temp));
                            break;
                        }
                }
                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                // This overload takes a ratio, so minor/major is passed. A recomputed major with
                // an unchanged minor draws the same minor length that MoveHotsSpots will commit.
                graphics.DrawEllipticalArc(cx, cy, major, minor / major, axisAngle, startAngle, sweepAngle);
                graphics.DrawEditableHotspot(center, pixelSize, editableHsColor); // center
                graphics.DrawEditableHotspot(majorPoint, pixelSize, editableHsColor); // major
                graphics.DrawEditableHotspot(minorPoint, pixelSize, editableHsColor); // minor
                graphics.DrawEditableHotspot(majorPoint2, pixelSize, editableHsColor); // major
                graphics.DrawEditableHotspot(minorPoint2, pixelSize, editableHsColor); // minor
            }
        }
        #endregion

        #region Position Detection        
        /// <summary>
        /// Hit test for the arc itself. It is true when the nearest point on the arc lies within
        /// half the configured selection distance, converted from pixels to drawing units. Example:
        /// a selection distance of 10 px gives a tolerance of 5 px at the current zoom.
        /// </summary>
        public override bool OnShape(float x, float y)
        {
            if (this.editingEllipse.ShortestDistanceFromPoint(new GsiPoint(x, y)) <= this.IActionReceiver.DistanceToReal(this.IActionReceiver.Environment.SelectionPixelDistance / 2.0f))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// True when (x, y) is on any of the five hotspots; every test runs even after a hit.
        /// MouseMove uses this to keep the selecting cursor over hotspots.
        /// </summary>
        public override bool OnHotspots(float x, float y)
        {
            bool onHotspot = false;

            float axisAngle = editingEllipse.AxisAngle;
            GsiPoint center = editingEllipse.CenterPoint;
            float major = editingEllipse.MajorLength;
            float minor = editingEllipse.RatioMinorMajor * editingEllipse.MajorLength;

            GsiPoint majorPoint = new GsiPoint((float)(center.X + major * Math.Cos(axisAngle)), (float)(center.Y + major * Math.Sin(axisAngle)));
            GsiPoint minorPoint = new GsiPoint((float)(center.X - minor * Math.Sin(axisAngle)), (float)(center.Y + minor * Math.Cos(axisAngle)));
            GsiPoint majorPoint2 = new GsiPoint((float)(center.X - major * Math.Cos(axisAngle)), (float)(center.Y - major * Math.Sin(axisAngle)));
            GsiPoint minorPoint2 = new GsiPoint((float)(center.X + minor * Math.Sin(axisAngle)), (float)(center.Y - minor * Math.Cos(axisAngle)));

            if (OnHotspot(x, y, majorPoint))
            {
                onHotspot = true;
            }
            if (OnHotspot(x, y, minorPoint))
            {
                onHotspot = true;
            }
            if (OnHotspot(x, y, majorPoint2))
            {
                onHotspot = true;
            }
            if (OnHotspot(x, y, minorPoint2))
            {
                onHotspot = true;
            }
            if (OnHotspot(x, y, center))
            {
                onHotspot = true;
            }
            return onHotspot;
        }
        #endregion

        #region Shape Editing       
        /// <summary>
        /// Moves the whole ellipse by (dx, dy) and adds a before/after command to the caller's
        /// list; a non-editable shape is left alone and nothing is added.
        /// </summary>
        public override void MoveShape(float dx, float dy, IList<ICommand> undoCommands)
        {
            if (IsShapeEditable(editingEllipse))
            {
                GsiShape clonedShape = editingEllipse.Clone();
                this.editingEllipse.Move(dx, dy);
                ICommand shapeCloned = CreateShapePropertyChangedCmd(clonedShape, this.editingEllipse);
                undoCommands.Add(shapeCloned);
            }
        }
        /// <summary>
        /// Preview of a whole-shape move: only the center is offset, and every other parameter is
        /// the current one.
        /// </summary>
        public override void DrawMovingShapes(IShapeDraw graphics, float dx, float dy)
        {
            if (IsShapeEditable(editingEllipse))
            {
                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawEllipticalArc(
                    editingEllipse.CenterPoint.X + dx,
                    editingEllipse.CenterPoint.Y + dy,
                    editingEllipse.MajorLength, editingEllipse.RatioMinorMajor,
                    editingEllipse.AxisAngle,
                    editingEllipse.StartAngle,
                    editingEllipse.SweepAngle);
            }
        }
        
        /// <summary>
        /// Commits a rotation of rotationAngle radians about RotationRefPoint, the base point. The
        /// clone is taken before Rotate so the undo command holds the pre-rotation shape. The state
        /// becomes JustFinished so the next MouseDown is swallowed.
        /// </summary>
        protected override void RotationCompleted(float rotationAngle)
        {
           
            this.editingState = EllipseEditingState.JustFinished;
            ActionToken token = this.IActionReceiver.UndoRedoStack.IssueNewToken(this.IActionReceiver.CanvasId, "Shape Rotation");
            GsiShape clonedShape = this.editingEllipse.Clone();            

            this.editingEllipse.Rotate(rotationAngle, this.RotationRefPoint);
            // The shape layers are invalidated and completion is reported before the
            // property-change notice and the undo command.
            this.IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
            this.PerformActionCompleted();
            this.IActionReceiver.ShapePropertyChanged(this.editingEllipse);
            
            ICommand shapeCloned = CreateShapePropertyChangedCmd(clonedShape, this.editingEllipse);
            token.AddCommand(shapeCloned);

            this.IActionReceiver.UndoRedoStack.ReturnToken(token);
        }

        /// <summary>
        /// Preview of a rotation. The center is rotated about rotationRefPoint and the axis angle
        /// is increased by the same angle. The lengths, ratio, start and sweep angles are kept.
        /// </summary>
        public override void DrawRotation(IShapeDraw graphics, float rotationAngle, GsiPoint rotationRefPoint)
        {
            int editingShapeColor = this.IActionReceiver.Environment.EditingShapeColor;
           
            float tempCos = (float)Math.Cos(rotationAngle);
            float tempSin = (float)Math.Sin(rotationAngle);

            float cx = this.editingEllipse.CenterPoint.X;
            float cy = this.editingEllipse.CenterPoint.Y;

            // Expanded form of x' = rx + (x−rx)cos − (y−ry)sin and y' = ry + (x−rx)sin +
            // (y−ry)cos. Example: center (10,0), reference (0,0) and angle π/2 give (0,10).
            float movedCx = cx * tempCos - cy * tempSin + rotationRefPoint.X * (1 - tempCos) + rotationRefPoint.Y * tempSin;
            float movedCy = cy * tempCos + cx * tempSin + rotationRefPoint.Y * (1 - tempCos) - rotationRefPoint.X * tempSin;

            graphics.SetDrawingColor(editingShapeColor);
            graphics.DrawEllipticalArc(
                movedCx, movedCy,
                this.editingEllipse.MajorLength, this.editingEllipse.RatioMinorMajor,
                this.editingEllipse.AxisAngle + rotationAngle, 
                this.editingEllipse.StartAngle, this.editingEllipse.SweepAngle);
        }
        
        /// <summary>
        /// Undoable rotation about a caller-given point. It requires both editability and
        /// ShapeRotatable; otherwise nothing changes and nothing is added to undoCommands.
        /// </summary>
        public override void RotateShape(float rotationAngle, GsiPoint rotationRefPoint, IList<ICommand> undoCommands)
        {
            if (this.IsShapeEditable(this.editingEllipse) && this.ShapeRotatable)
            {
                GsiShape clonedShape = this.editingEllipse.Clone();             
                this.editingEllipse.Rotate(rotationAngle, rotationRefPoint);
                ICommand shapeCloned = CreateShapePropertyChangedCmd(clonedShape, this.editingEllipse);
                undoCommands.Add(shapeCloned);
            }
        }

        
        #endregion

        #region Draw        
        /// <summary>
        /// Draws the action layer for the current editingState. When idle or just finished, it
        /// draws the arc, all five hotspots, the rotation hotspots and the start arrow. When
        /// rotating, it draws only the rotation hotspots. During an axis drag, it draws the
        /// hotspots with the active one in the selected colour and previews the arc with the
        /// getter's live length. During Moving or Center, it draws the arc shifted by the mouse
        /// offset.
        /// </summary>
        public override void Draw(IShapeDraw graphics)
        {
            int editableHsColor = this.IActionReceiver.Environment.EditableHotspotColor;
            int editingSHsColor = this.IActionReceiver.Environment.EditingSelectedHotspotColor;
            float pixelSize = this.IActionReceiver.DistanceToReal(this.IActionReceiver.Environment.HotspotPixelSize);

            float axisAngle = editingEllipse.AxisAngle;
            GsiPoint center = editingEllipse.CenterPoint;
            float major = editingEllipse.MajorLength;
            float minor = editingEllipse.RatioMinorMajor * editingEllipse.MajorLength;

            float cx = center.X;
            float cy = center.Y;

            GsiPoint majorPoint = new GsiPoint((float)(center.X + major * Math.Cos(axisAngle)), (float)(center.Y + major * Math.Sin(axisAngle)));
            GsiPoint minorPoint = new GsiPoint((float)(center.X - minor * Math.Sin(axisAngle)), (float)(center.Y + minor * Math.Cos(axisAngle)));
            GsiPoint majorPoint2 = new GsiPoint((float)(center.X - major * Math.Cos(axisAngle)), (float)(center.Y - major * Math.Sin(axisAngle)));
            GsiPoint minorPoint2 = new GsiPoint((float)(center.X + minor * Math.Sin(axisAngle)), (float)(center.Y - minor * Math.Cos(axisAngle)));

            if (this.editingState == EllipseEditingState.None || this.editingState == EllipseEditingState.JustFinished)
            {
                graphics.SetDrawingColor(this.IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawEllipticalArc(this.editingEllipse);
                graphics.DrawEditableHotspot(majorPoint, pixelSize, editableHsColor); // major
                graphics.DrawEditableHotspot(minorPoint, pixelSize, editableHsColor); // minor
                graphics.DrawEditableHotspot(majorPoint2, pixelSize, editableHsColor); // major
                graphics.DrawEditableHotspot(minorPoint2, pixelSize, editableHsColor); // minor
                graphics.DrawEditableHotspot(center, pixelSize, editableHsColor); // center

                this.DrawRotationSupportedHotspots(graphics, false);
                this.DrawStartPointArrowHead(graphics);
            }
            else if (this.editingState == EllipseEditingState.Rotating)
            {
                this.DrawRotationSupportedHotspots(graphics,true);
            }
            else
            {                
                if (this.editingState == EllipseEditingState.FirstQuadrant)
                {
                    graphics.DrawEditableHotspot(majorPoint, pixelSize, editingSHsColor); // major
                    graphics.DrawEditableHotspot(minorPoint, pixelSize, editableHsColor); // minor
                    graphics.DrawEditableHotspot(majorPoint2, pixelSize, editableHsColor); // major
                    graphics.DrawEditableHotspot(minorPoint2, pixelSize, editableHsColor); // minor
                    graphics.DrawEditableHotspot(center, pixelSize, editableHsColor); // center

                    // The live length from the child getter replaces the major length for this
                    // preview only; the ellipse itself changes in lengthtGetting_ActionCompleted.
                    // Minor keeps its computed length, which matches the commit. Example: minor 5
                    // and a live length of 20 draw ratio 0.25.
                    major = Math.Abs(this.lengthGetting.AcquiredLength);
                }
                else if (editingState == EllipseEditingState.SecondQuadrant)
                {
                    graphics.DrawEditableHotspot(majorPoint, pixelSize, editableHsColor); // major
                    graphics.DrawEditableHotspot(minorPoint, pixelSize, editingSHsColor); // minor
                    graphics.DrawEditableHotspot(majorPoint2, pixelSize, editableHsColor); // major
                    graphics.DrawEditableHotspot(minorPoint2, pixelSize, editableHsColor); // minor
                    graphics.DrawEditableHotspot(center, pixelSize, editableHsColor); // center

                    // For a minor-axis preview, the live length replaces minor while major stays,
                    // giving the same ratio the commit will store.
                    minor = Math.Abs(this.lengthGetting.AcquiredLength);
                }
                else if (editingState == EllipseEditingState.ThirdQuadrant)
                {
                    graphics.DrawEditableHotspot(majorPoint, pixelSize, editableHsColor); // major
                    graphics.DrawEditableHotspot(minorPoint, pixelSize, editableHsColor); // minor
                    graphics.DrawEditableHotspot(majorPoint2, pixelSize, editingSHsColor); // major
                    graphics.DrawEditableHotspot(minorPoint2, pixelSize, editableHsColor); // minor
                    graphics.DrawEditableHotspot(center, pixelSize, editableHsColor); // center

                    major = Math.Abs(this.lengthGetting.AcquiredLength);
                }
                else if (editingState == EllipseEditingState.FourthQuadrant)
                {
                    graphics.DrawEditableHotspot(majorPoint, pixelSize, editableHsColor); // major
                    graphics.DrawEditableHotspot(minorPoint, pixelSize, editableHsColor); // minor
                    graphics.DrawEditableHotspot(majorPoint2, pixelSize, editableHsColor); // major
                    graphics.DrawEditableHotspot(minorPoint2, pixelSize, editingSHsColor); // minor
                    graphics.DrawEditableHotspot(center, pixelSize, editableHsColor); // center

                    minor = Math.Abs(this.lengthGetting.AcquiredLength);
                }
                else if (editingState == EllipseEditingState.Moving || editingState == EllipseEditingState.Center)
                {
                    // A body drag and a center drag preview alike, as a shift of the whole arc by
                    // the mouse offset since MouseDown.
                    float tempDx = movingCurrentPoint.X - movingStartedPoint.X;
                    float tempDy = movingCurrentPoint.Y - movingStartedPoint.Y;

                    cx += tempDx;
                    cy += tempDy;
                }
                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                // major, minor, cx and cy are local copies here, so the stored ellipse is not
                // touched by the preview.
                graphics.DrawEllipticalArc(cx, cy, major, minor / major, axisAngle, editingEllipse.StartAngle,  editingEllipse.SweepAngle);
            }
        }
        #endregion

        #region ActionEventHandler Members
        /// <summary>
        /// Escape cancels any active interaction. It terminates the running child getter for an
        /// axis or center drag, returns to None, restores the selecting cursor and reports
        /// completion with ActionResultEventArgs(true, true). When already in None, Escape is left
        /// unhandled. Every other key goes to the inherited Nudge together with the ellipse.
        /// </summary>
        public override void KeyDown(CanvasKeyEventArgs keyEventArgs)
        {
            if (keyEventArgs == null)
            {
                throw new ArgumentNullException("keyEventArgs");
            }

            if (keyEventArgs.KeyCode == Keys.Escape)
            {
                if (editingState != EllipseEditingState.None)
                {
                    if (this.editingState == EllipseEditingState.FirstQuadrant || 
                        this.editingState == EllipseEditingState.SecondQuadrant ||
                        this.editingState == EllipseEditingState.ThirdQuadrant || 
                        this.editingState == EllipseEditingState.FourthQuadrant)
                    {
                        this.lengthGetting.Terminate();
                    }
                    else if (this.editingState == EllipseEditingState.Center)
                    {
                        this.pointGetting.Terminate();
                    }
                    // The state is reset before completion is reported, so anything reacting to
                    // the completion sees None.
                    this.editingState = EllipseEditingState.None;
                    keyEventArgs.Handled = true;
                    IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);
                    PerformActionCompleted(new ActionResultEventArgs(true, true));
                }
            }
            else
            {
                // Non-Escape keys are passed on whatever the editing state.
                Nudge(keyEventArgs, editingEllipse);
            }           
        }
        public override void KeyUp(CanvasKeyEventArgs keyEventArgs){}
        
        /// <summary>
        /// Starts an interaction on a left click when the shape is editable and the state is not
        /// JustFinished; only the None state picks a new mode. Rotation is tested first, then the
        /// four axis hotspots, then the center, and last the arc body; the first match sets
        /// editingState. A MouseDown that arrives while JustFinished only resets the state to None
        /// and is consumed, whatever the button.
        /// </summary>
        public override void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            if (this.editingState != EllipseEditingState.JustFinished &&
                this.IsShapeEditable(this.editingEllipse) && mouseEventArgs.Button == MouseButtons.Left)
            {
                if (this.editingState == EllipseEditingState.None)
                {
                    
                    float axisAngle = this.editingEllipse.AxisAngle;
                    GsiPoint center = this.editingEllipse.CenterPoint;
                    float major = this.editingEllipse.MajorLength;
                    float minor = this.editingEllipse.RatioMinorMajor * this.editingEllipse.MajorLength;

                    GsiPoint majorPoint = new GsiPoint((float)(center.X + major * Math.Cos(axisAngle)), (float)(center.Y + major * Math.Sin(axisAngle)));
                    GsiPoint minorPoint = new GsiPoint((float)(center.X - minor * Math.Sin(axisAngle)), (float)(center.Y + minor * Math.Cos(axisAngle)));
                    GsiPoint majorPoint2 = new GsiPoint((float)(center.X - major * Math.Cos(axisAngle)), (float)(center.Y - major * Math.Sin(axisAngle)));
                    GsiPoint minorPoint2 = new GsiPoint((float)(center.X + minor * Math.Sin(axisAngle)), (float)(center.Y - minor * Math.Cos(axisAngle)));

                    if (this.CanRotate(mouseEventArgs))
                    {
                        this.editingState = EllipseEditingState.Rotating;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, majorPoint))
                    {
                        // The cursor is placed exactly on the hotspot before the length getter
                        // takes over.
                        this.IActionReceiver.SetCursorPosition(majorPoint.X, majorPoint.Y);
                        this.editingState = EllipseEditingState.FirstQuadrant;
                        // The getter is created, subscribed, pushed onto the receiver's actions
                        // and then initialized with the center and this hotspot's outward
                        // direction; its ActionCompleted handler commits the result.
                        lengthGetting = this.IActionReceiver.CreateLengthGettingAction();
                        lengthGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(this.lengthtGetting_ActionCompleted);
                        this.IActionReceiver.PushAction(lengthGetting);                        
                        lengthGetting.Initialize(this.IActionReceiver, this.editingEllipse.CenterPoint, axisAngle, true);
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, minorPoint))
                    {
                        this.IActionReceiver.SetCursorPosition(minorPoint.X, minorPoint.Y);
                        this.editingState = EllipseEditingState.SecondQuadrant;
                        lengthGetting = this.IActionReceiver.CreateLengthGettingAction();
                        lengthGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(this.lengthtGetting_ActionCompleted);
                        this.IActionReceiver.PushAction(lengthGetting);
                        // Offset +π/2 matches minorPoint's direction (−sin a, cos a).
                        lengthGetting.Initialize(this.IActionReceiver, this.editingEllipse.CenterPoint, axisAngle + (float)Math.PI / 2f, true);
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, majorPoint2))
                    {
                        this.IActionReceiver.SetCursorPosition(majorPoint2.X, majorPoint2.Y);
                        this.editingState = EllipseEditingState.ThirdQuadrant;
                        lengthGetting = this.IActionReceiver.CreateLengthGettingAction();
                        lengthGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(this.lengthtGetting_ActionCompleted);
                        this.IActionReceiver.PushAction(lengthGetting);
                        lengthGetting.Initialize(this.IActionReceiver, this.editingEllipse.CenterPoint, axisAngle + (float)Math.PI, true);
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, minorPoint2))
                    {
                        this.IActionReceiver.SetCursorPosition(minorPoint2.X, minorPoint2.Y);
                        this.editingState = EllipseEditingState.FourthQuadrant;
                        lengthGetting = this.IActionReceiver.CreateLengthGettingAction();
                        lengthGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(this.lengthtGetting_ActionCompleted);
                        this.IActionReceiver.PushAction(lengthGetting);
                        lengthGetting.Initialize(this.IActionReceiver, this.editingEllipse.CenterPoint, axisAngle + (float)Math.PI * 3f / 2f, true);
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, center))
                    {
                        // The point getter gets a clone of the center rather than the shape's own
                        // point. The moving points are also set so Draw can preview the shift as
                        // the mouse moves.
                        this.editingState = EllipseEditingState.Center;
                        pointGetting = this.IActionReceiver.CreatePointGettingAction();
                        pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(this.pointGetting_ActionCompleted);
                        this.IActionReceiver.PushAction(pointGetting);
                        pointGetting.Initialize(this.IActionReceiver, this.editingEllipse.CenterPoint.Clone());

                        movingStartedPoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
                        movingCurrentPoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
                    }
                    else if (((Control.ModifierKeys & Keys.Shift) == 0) && OnShape(mouseEventArgs.X, mouseEventArgs.Y))
                    {
                        this.editingState = EllipseEditingState.Moving;

                        movingStartedPoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
                        movingCurrentPoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
                    }
                    else
                    {
                        // A click on nothing keeps the state at None, so the event stays
                        // unhandled.
                        this.editingState = EllipseEditingState.None;
                    }
                }
                // Handled is true for any state other than None, including an interaction already
                // running when this MouseDown arrived.
                mouseEventArgs.Handled = this.editingState != EllipseEditingState.None;
            }
            else if (this.editingState == EllipseEditingState.JustFinished)
            {
                this.editingState = EllipseEditingState.None;
                mouseEventArgs.Handled = true;
            }
        }
        /// <summary>
        /// Tracks the mouse for Center and Moving previews and chooses the cursor. It always marks
        /// the event handled and invalidates only the action layers so Draw repaints the preview.
        /// </summary>
        public override void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            if (editingState == EllipseEditingState.Moving || editingState == EllipseEditingState.Center)
            {
                // Updates in place the point created in MouseDown.
                movingCurrentPoint.Copy(mouseEventArgs.X, mouseEventArgs.Y);
            }
            // && binds tighter than ||, so the moving cursor shows either when editing is allowed
            // and the mouse is over the arc but not a hotspot, or throughout a body drag.
            if (IActionReceiver.Environment.AllowEditing && OnShape(mouseEventArgs.X, mouseEventArgs.Y) && (OnHotspots(mouseEventArgs.X, mouseEventArgs.Y) == false)
                || (editingState == EllipseEditingState.Moving))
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
        /// Finishes only body drags; axis and center drags end through their getters'
        /// ActionCompleted handlers.
        /// </summary>
        public override void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentOutOfRangeException("mouseEventArgs");
            }

            if (editingState == EllipseEditingState.Moving)
            {
                // Going back to None rather than JustFinished lets the next MouseDown start
                // editing at once.
                editingState = EllipseEditingState.None;

                // The offset is measured from the MouseUp position itself, not from
                // movingCurrentPoint.
                float dx = mouseEventArgs.X - movingStartedPoint.X;
                float dy = mouseEventArgs.Y - movingStartedPoint.Y;

                // A zero offset ends the drag with no shape change and no undo entry; any non-zero
                // offset moves the ellipse and records one "Ellipse Move" step.
                if (dx != 0 || dy != 0)
                {
                    GsiShape clonedShape = editingEllipse.Clone();
                    ActionToken actToken = this.IActionReceiver.UndoRedoStack.IssueNewToken(this.IActionReceiver.CanvasId, "Ellipse Move");
                    // The property returns the same editingEllipse instance that was cloned above.
                    this.EditingEllipse.Move(dx, dy);                  
                    this.IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                    this.PerformActionCompleted();
                    this.IActionReceiver.ShapePropertyChanged(this.editingEllipse);
                    
                    ICommand shapeCloned = CreateShapePropertyChangedCmd(clonedShape, this.editingEllipse);
                    actToken.AddCommand(shapeCloned);
                    
                    this.IActionReceiver.UndoRedoStack.ReturnToken(actToken);
                }
            }
        }
        public override void MouseWheel(CanvasMouseEventArgs mouseEventArgs) { }   

        /// <summary>
        /// Ends the action from outside. It terminates any running child getter, resets to None,
        /// restores the selecting cursor and reports completion with ActionResultEventArgs(true,
        /// false). Unlike Escape, it does this from every state, including None.
        /// </summary>
        public override void Terminate()
        {
            if (this.editingState == EllipseEditingState.FirstQuadrant || 
                this.editingState == EllipseEditingState.SecondQuadrant ||
                this.editingState == EllipseEditingState.ThirdQuadrant ||
                this.editingState == EllipseEditingState.FourthQuadrant)
            {
                lengthGetting.Terminate();
            }
            else if (this.editingState == EllipseEditingState.Center)
            {
                pointGetting.Terminate();
            }
            editingState = EllipseEditingState.None;
            IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);
            PerformActionCompleted(new ActionResultEventArgs(true, false));
        }
        #endregion

        #endregion

        #region Enums
        /// <summary>
        /// The values serve both as editingState and as hotspot ids stored in SelectedHotspots. The
        /// four quadrant values and Center are distinct single bits, which lets the drawing code OR
        /// selected ids together and test them with &amp;. Rotating is only ever compared by
        /// equality.
        /// </summary>
        enum EllipseEditingState
        {
            None = 0, // 0000
            FirstQuadrant = 1, //0001
            SecondQuadrant = 2, //0010
            ThirdQuadrant = 4, // 0100
            FourthQuadrant = 8, // 1000
            JustFinished = 16, //00010000
            Center = 32, //00100000
            Moving = 64, // 01000000
            Rotating = 65,
        };
        #endregion
    }
}
