/*
 * Lets a user reshape a circular arc through seven hotspots (center, start, end and mid points,
 * two angle arrows and a radius arrow), drag it by its body, or rotate it. A left mouse-down picks
 * a hotspot, sets status and pushes a point- or angle-getting sub-action. Draw previews the edit
 * from that sub-action's current value. The sub-action's completion handler refits the arc, writes
 * editingArc and records an undo command, or pushes a new sub-action when the fit fails.
 * Multi-selection moves reuse the same Edit helpers with a dx/dy offset. The scratch points
 * starting, ending and middle are refilled from editingArc before each use.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.GettingAction;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;
using Gsi.Framework.Shapes;
using Gsi.Framework.UndoRedo;
using Gsi.Framework.Util;

namespace ZalmeFen.Controls.ControlCanvas.Editor
{
    /// <summary>Arc editing action</summary>
    public class ArcEditingAction : ShapeEditingAction
    {
        #region Fields

        /// <summary>
        /// The arc that every edit writes into in place. Undo commands pair a clone taken just
        /// before a change with this same instance. All hotspot positions are derived on each call
        /// from its CenterPoint, MajorLength, StartAngle, AxisAngle and SweepAngle, treating it as
        /// a circle of radius MajorLength.
        /// </summary>
        private GsiEllipticalArc editingArc;
        /// <summary>
        /// Interaction state. It is None when idle, one hotspot value while that hotspot's drag
        /// runs, Moving while the body is dragged, and Rotating while the rotation knob is used. It
        /// becomes Finished after a committed edit, and then the next mouse-down only resets it to
        /// None and consumes the click.
        /// </summary>
        private ArcEditingStatus status;
        /// <summary>
        /// Sub-action that supplies the dragged point for the Center, StartPoint, EndPoint,
        /// MidPoint and Radius hotspots. A new one is created on each drag start and on each failed
        /// fit. Draw reads its AcquiredPoint while status names one of those hotspots.
        /// </summary>
        private PointGettingAction pointGetting;
        /// <summary>
        /// Sub-action that supplies the angle for the StartAngle and EndAngle arrows. It is created
        /// like pointGetting, with the arc center as its first point, and Draw reads it through
        /// AcquiredAngle.
        /// </summary>
        private AngleGettingAction angleGetting;
        /// <summary>
        /// Scratch position of the arc's start on the circle. This point, ending and middle are
        /// recomputed from editingArc immediately before each use, so values left by an earlier
        /// call are never relied on. EditStartAngle reads ending directly, which is why each of its
        /// callers refreshes ending first.
        /// </summary>
        private GsiPoint starting = new GsiPoint();
        private GsiPoint ending = new GsiPoint();
        /// <summary>
        /// Scratch point at the arc's angular middle, startAngle + axisAngle + sweepAngle / 2. It
        /// is the fixed third point when an end is dragged. It is the moved point when the midpoint
        /// or radius hotspot is dragged in the multi-selection path.
        /// </summary>
        private GsiPoint middle = new GsiPoint();
        /// <summary>
        /// False when the arc's sweep lies outside -2π..2π. The start, end, mid and angle hotspots
        /// are then drawn in the non-editable color and ignored by MouseDown,
        /// ToggleHotspotsSelections and AddHotspotsSelections. That leaves only the center, the
        /// radius, body moves and rotation.
        /// </summary>
        private bool canProceedComplexEditing;
        /// <summary>
        /// Flipped by every Shift key-down and cleared when an angle drag starts. While it is set,
        /// the angle preview and commit replace the sweep s with s - 2π, or with s + 2π when s is
        /// negative. Both ends stay put but the arc goes the other way round the circle; for
        /// example, 1.0 becomes about -5.2832.
        /// </summary>
        private bool shitfDown;
        /// <summary>
        /// Mouse position at the press that started a body drag; MouseUp measures the final offset
        /// from it.
        /// </summary>
        private GsiPoint movingStartedPoint;
        /// <summary>
        /// Latest mouse position during a body drag, updated by MouseMove. Only Draw uses it, to
        /// offset the preview by the current point minus the start point.
        /// </summary>
        private GsiPoint movingCurrentPoint;


        #endregion

        /// <summary>Initializes a new instance of the <see cref="ArcEditingAction"/> class.</summary>
        public ArcEditingAction()
        {
            status = ArcEditingStatus.None;
        }

        #region Properties

        /// <summary>Gets or sets the editing arc</summary>
        /// <value>The editing arc.</value>
        public GsiEllipticalArc EditingArc
        {
            get
            {
                return this.editingArc;
            }
            set
            {
                this.editingArc = value;
                // The flag is computed only here. Edits made by this class set
                // editingArc.SweepAngle directly and do not refresh it.
                this.canProceedComplexEditing = CanSupportComplexEditingFunctionalities(this.editingArc);
            }
        }

        /// <summary>Called to get the rotation reference point.</summary>
        /// <value>The rotation reference point.</value>
        protected override GsiPoint RotationRefPoint => this.editingArc.BasePoint.ToGsiPoint().Clone();

        /// <summary>Gets the corresponding shape's rotation point (the base point of the rotation knob)</summary>
        /// <value>The rotation point.</value>
        public override GsiPoint RotationPoint => this.editingArc.CenterPoint;

        /// <summary>Gets whether the corresponding shape is rotatable at present or not</summary>
        /// <value><c>true</c> if [shape rotatable]; otherwise, <c>false</c>.</value>
        public override bool ShapeRotatable => true;

        #endregion

        #region Methods

        /// <summary>
        /// Returns a fresh point at a hotspot's world position on a circle of radius MajorLength,
        /// with angles StartAngle and SweepAngle measured from AxisAngle. For center (0,0), radius
        /// 10, axis 0, start 0 and sweep π/2, the start point is (10,0), the end point (0,10) and
        /// the midpoint about (7.07,7.07). A status without a case, such as None or Moving, returns
        /// the new GsiPoint without copying anything into it.
        /// </summary>
        private GsiPoint HotSpotLocation(ArcEditingStatus location)
        {
            var angle = 0.0f;
            var offsetAngle = AngleHotspotOffsetAngle();
            var arcEditingStatus = new GsiPoint();
            switch (location)
            {
                case ArcEditingStatus.Center:
                    arcEditingStatus.Copy(editingArc.CenterPoint);
                    break;
                case ArcEditingStatus.StartPoint:
                    arcEditingStatus.Copy((float) (editingArc.CenterPoint.X + editingArc.MajorLength * Math.Cos(editingArc.StartAngle + editingArc.AxisAngle)), (float) (editingArc.CenterPoint.Y + editingArc.MajorLength * Math.Sin(editingArc.StartAngle + editingArc.AxisAngle)));
                    break;
                case ArcEditingStatus.StartAngle:
                    // The start arrow sits offsetAngle outside the arc: before the start for a
                    // positive sweep, after it for a negative one. This separates it along the
                    // circle from the start-point hotspot, which is drawn exactly at the start.
                    angle = editingArc.SweepAngle < 0.0 ? editingArc.StartAngle + editingArc.AxisAngle + offsetAngle : editingArc.StartAngle + editingArc.AxisAngle - offsetAngle;
                    arcEditingStatus.Copy((float)(editingArc.CenterPoint.X + editingArc.MajorLength * Math.Cos(angle)), (float)(editingArc.CenterPoint.Y + editingArc.MajorLength * Math.Sin(angle)));
                    break;
                case ArcEditingStatus.EndPoint:
                    arcEditingStatus.Copy((float)(editingArc.CenterPoint.X + editingArc.MajorLength * Math.Cos(editingArc.StartAngle + editingArc.AxisAngle + editingArc.SweepAngle)), (float)(editingArc.CenterPoint.Y + editingArc.MajorLength * Math.Sin(editingArc.StartAngle + editingArc.AxisAngle + editingArc.SweepAngle)));
                    break;
                case ArcEditingStatus.EndAngle:
                    // Mirror of the start arrow: the end arrow sits offsetAngle past the end in
                    // the direction of the sweep.
                    angle = editingArc.SweepAngle < 0.0 ? editingArc.StartAngle + editingArc.AxisAngle + editingArc.SweepAngle - offsetAngle : editingArc.StartAngle + editingArc.AxisAngle + editingArc.SweepAngle + offsetAngle;
                    arcEditingStatus.Copy((float)(editingArc.CenterPoint.X + editingArc.MajorLength * Math.Cos(angle)), (float)(editingArc.CenterPoint.Y + editingArc.MajorLength * Math.Sin(angle)));
                    break;
                case ArcEditingStatus.MidPoint:
                    angle = editingArc.StartAngle + editingArc.AxisAngle + editingArc.SweepAngle / 2f;
                    arcEditingStatus.Copy((float)(editingArc.CenterPoint.X + editingArc.MajorLength * Math.Cos(angle)), (float)(editingArc.CenterPoint.Y + editingArc.MajorLength * Math.Sin(angle)));
                    break;
                case ArcEditingStatus.Radius:
                    // The radius arrow is placed on the mid-angle ray, one hotspot size (as given
                    // by DistanceToReal) beyond the circle, so hit-testing for it lands outside
                    // the arc itself.
                    var radiusArrowDistance = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize) + editingArc.MajorLength;
                    angle = editingArc.StartAngle + editingArc.AxisAngle + editingArc.SweepAngle / 2f;
                    arcEditingStatus.Copy((float)(editingArc.CenterPoint.X + radiusArrowDistance * Math.Cos(angle)), (float)(editingArc.CenterPoint.Y + radiusArrowDistance * Math.Sin(angle)));
                    break;
            }
            return arcEditingStatus;
        }

        /// <summary>
        /// Angle in radians that spans 1.4 hotspot sizes along the circle, because arc length
        /// equals radius times angle. With a hotspot size of 0.5 and MajorLength 10, the offset is
        /// 0.5 / 10 * 1.4 = 0.07. A zero MajorLength makes the float division give infinity, or NaN
        /// when the size is zero as well.
        /// </summary>
        private float AngleHotspotOffsetAngle() => IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize) / editingArc.MajorLength * 1.4f;
        /// <summary>
        /// Completion handler of the angle sub-action. It rebuilds the start or end angle from
        /// AcquiredAngle, applies the Shift flip and commits the change under one undo token. When
        /// the angle gives a zero sweep, it starts a new angle sub-action so the drag continues.
        /// </summary>
        private void angleGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            // The sub-action is removed before anything else, so it leaves the action stack on
            // both the terminated and the completed path.
            IActionReceiver.RemoveAction(angleGetting);
            // Snapshot taken before any change; it becomes the old state in the undo command.
            var shape = editingArc.Clone();
            // A terminated sub-action returns here without touching the arc or status.
            if (args.TerminationOccurred)
                return;
            ActionToken newToken = null;
            var startAngle1 = editingArc.StartAngle;
            var sweepAngle1 = editingArc.SweepAngle;
            var axisAngle = editingArc.AxisAngle;
            // starting and ending are refreshed from the current arc because EditStartAngle reads
            // the ending field to find the fixed end direction.
            starting.Copy((float)(editingArc.CenterPoint.X + editingArc.MajorLength * Math.Cos(startAngle1 + axisAngle)), (float)(editingArc.CenterPoint.Y + editingArc.MajorLength * Math.Sin(startAngle1 + axisAngle)));
            ending.Copy((float)(editingArc.CenterPoint.X + editingArc.MajorLength * Math.Cos(startAngle1 + axisAngle + sweepAngle1)), (float)(editingArc.CenterPoint.Y + editingArc.MajorLength * Math.Sin(startAngle1 + axisAngle + sweepAngle1)));
            var result = false;
            if (status == ArcEditingStatus.StartAngle)
            {
                // Start angle dragged: the end stays where it is, and the sweep is recomputed to
                // reach it while keeping its sign.
                result = EditStartAngle(angleGetting.AcquiredAngle, ref startAngle1, ref sweepAngle1, ref axisAngle);
                if (result)
                {
                    // The token is issued only after a successful fit, so a rejected angle records
                    // nothing on the undo stack.
                    newToken = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Arc Property Change");
                    if (shitfDown)
                        sweepAngle1 = sweepAngle1 < 0f ? sweepAngle1 + 6.2831855f : sweepAngle1 - 6.2831855f;
                    editingArc.StartAngle = startAngle1;
                    editingArc.SweepAngle = sweepAngle1;
                }
            }
            else
            {
                // End angle dragged: the start stays where it is and only the sweep changes.
                result = EditEndAngle(angleGetting.AcquiredAngle, startAngle1, ref sweepAngle1, ref axisAngle);
                if (result)
                {
                    newToken = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Arc Property Change");
                    if (shitfDown)
                        sweepAngle1 = sweepAngle1 < 0f ? sweepAngle1 + 6.2831855f : sweepAngle1 - 6.2831855f;
                    editingArc.SweepAngle = sweepAngle1;
                }
            }
            // Commit order: report completion, notify the receiver of the property change, and
            // record the old clone against the current arc under the token. Then the token is
            // returned, status is marked Finished so the next click only resets it, and the shape
            // layers are redrawn.
            if (result && newToken != null)
            {
                PerformActionCompleted();
                IActionReceiver.ShapePropertyChanged(EditingArc);
                var cmd = CreateShapePropertyChangedCmd(shape, editingArc);
                newToken.AddCommand(cmd);
                IActionReceiver.UndoRedoStack.ReturnToken(newToken);
                status = ArcEditingStatus.Finished;
                IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
            }
            else
            {
                // Retry path for a zero sweep. A new angle sub-action is pushed with the same
                // center and second point as in MouseDown, while status keeps naming the dragged
                // arrow.
                var start = new GsiPoint(editingArc.CenterPoint.X, editingArc.CenterPoint.Y);
                angleGetting = IActionReceiver.CreateAngleGettingAction();
                angleGetting.ActionCompleted += angleGetting_ActionCompleted;
                IActionReceiver.PushAction(angleGetting);
                angleGetting.Initialize(IActionReceiver, start, new GsiPoint(start.X + 1f, start.Y));
            }
        }

        /// <summary>
        /// Completion handler of the point sub-action. Depending on status, it moves the center,
        /// refits the circle through the dragged point and the two fixed arc points, or sets the
        /// radius, then commits under one undo token. A failed fit pushes a new point sub-action
        /// instead.
        /// </summary>
        private void pointGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            IActionReceiver.RemoveAction(pointGetting);
            var shape = editingArc.Clone();
            if (args.TerminationOccurred)
                return;
            ActionToken newToken = null;
            var majorLength = editingArc.MajorLength;
            var x = editingArc.CenterPoint.X;
            var y = editingArc.CenterPoint.Y;
            var startAngle = editingArc.StartAngle;
            var sweepAngle = editingArc.SweepAngle;
            var axisAngle = editingArc.AxisAngle;
            starting.Copy((float)(x + majorLength * Math.Cos(startAngle + axisAngle)), (float)(y + majorLength * Math.Sin(startAngle + axisAngle)));
            ending.Copy((float)(x + majorLength * Math.Cos(startAngle + axisAngle + sweepAngle)), (float)(y + majorLength * Math.Sin(startAngle + axisAngle + sweepAngle)));
            // All three arc points are refreshed because each three-point fit keeps two of them
            // fixed and replaces the third with the acquired point.
            middle.Copy((float)(x + majorLength * Math.Cos(startAngle + axisAngle + sweepAngle / 2f)), (float)(y + majorLength * Math.Sin(startAngle + axisAngle + sweepAngle / 2f)));
            var result = false;
            // Moving the center always succeeds and keeps the radius and angles, so the whole arc
            // shifts with it.
            if (this.status == ArcEditingStatus.Center)
            {
                newToken = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Arc Property Change");
                editingArc.CenterPoint.Copy(pointGetting.AcquiredPoint.X, pointGetting.AcquiredPoint.Y);
                result = true;
            }
            else if (status == ArcEditingStatus.StartPoint)
            {
                // Dragged start point: the new circle passes through the fixed end, the fixed
                // middle and the acquired point. On success the center, radius, start angle and
                // sweep are all replaced.
                result = EditStartPoint(ending, middle, pointGetting.AcquiredPoint, ref x, ref y, ref majorLength, ref startAngle, ref sweepAngle, ref axisAngle);
                if (result)
                {
                    newToken = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Arc Property Change");
                    editingArc.CenterPoint.Copy(x, y);
                    editingArc.MajorLength = majorLength;
                    editingArc.StartAngle = startAngle;
                    editingArc.SweepAngle = sweepAngle;
                    // None of the Edit helpers assigns axisAngle, so this writes back the
                    // unchanged value.
                    editingArc.AxisAngle = axisAngle;
                }
            }
            else if (status == ArcEditingStatus.EndPoint)
            {
                result = EditEndPoint(starting, middle, pointGetting.AcquiredPoint, ref x, ref y, ref majorLength, ref startAngle, ref sweepAngle, ref axisAngle);
                if (result)
                {
                    newToken = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Arc Property Change");
                    editingArc.CenterPoint.Copy(x, y);
                    editingArc.MajorLength = majorLength;
                    editingArc.StartAngle = startAngle;
                    editingArc.SweepAngle = sweepAngle;
                }
            }
            else if (status == ArcEditingStatus.MidPoint)
            {
                result = EditMidPoint(starting, ending, pointGetting.AcquiredPoint, ref x, ref y, ref majorLength, ref startAngle, ref sweepAngle, ref axisAngle);
                if (result)
                {
                    newToken = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Arc Property Change");
                    editingArc.CenterPoint.Copy(x, y);
                    editingArc.MajorLength = majorLength;
                    editingArc.StartAngle = startAngle;
                    editingArc.SweepAngle = sweepAngle;
                }
            }
            else if (status == ArcEditingStatus.Radius)
            {
                // Radius drag: the new radius is the distance from the center to the acquired
                // point. A distance of exactly zero is rejected and leads to the retry path.
                var major = editingArc.CenterPoint.DistanceTo(pointGetting.AcquiredPoint);
                if (major != 0)
                {
                    newToken = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Arc Property Change");
                    editingArc.MajorLength = major;
                    result = true;
                }
            }
            if (result && newToken != null)
            {
                // Same commit sequence as the angle handler, except that status is set to Finished
                // before completion is reported.
                status = ArcEditingStatus.Finished;
                PerformActionCompleted();
                IActionReceiver.ShapePropertyChanged(EditingArc);
                var cmd = CreateShapePropertyChangedCmd(shape, editingArc);
                newToken.AddCommand(cmd);
                IActionReceiver.UndoRedoStack.ReturnToken(newToken);
                IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
            }
            else
            {
                // Retry path: a new point sub-action starts from a clone of the current center,
                // and status still names the dragged hotspot.
                pointGetting = IActionReceiver.CreatePointGettingAction();
                pointGetting.ActionCompleted += pointGetting_ActionCompleted;
                IActionReceiver.PushAction(pointGetting);
                pointGetting.Initialize(IActionReceiver, editingArc.CenterPoint.Clone());
            }
        }

        /// <summary>
        /// Draws all seven hotspots from the stored arc, not from any preview. The hotspot named by
        /// status uses the selected color. Otherwise start, end, mid and both angle arrows use
        /// complexHotspotColor, which is the non-editable color when canProceedComplexEditing is
        /// false, while center and radius keep the editable color.
        /// </summary>
        private void DrawHotSpots(IShapeDraw graphics)
        {
            var angle = 0.0f;
            var editableHotspotColor = IActionReceiver.Environment.EditableHotspotColor;
            var selectedHotspotColor = IActionReceiver.Environment.EditingSelectedHotspotColor;
            var nonEditableHotspotColor = IActionReceiver.Environment.NonEditableHotspotColor;
            var complexHotspotColor = canProceedComplexEditing ? editableHotspotColor : nonEditableHotspotColor;
            var hotspotSize = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize);
            var offsetAngle = AngleHotspotOffsetAngle();
            var centerX1 = editingArc.CenterPoint.X;
            var centerY1 = editingArc.CenterPoint.Y;
            var penColor = status == ArcEditingStatus.Center ? selectedHotspotColor : editableHotspotColor;
            graphics.DrawEditableHotspot(centerX1, centerY1, hotspotSize, penColor);
            var centerX2 = (float) (editingArc.CenterPoint.X + editingArc.MajorLength * Math.Cos(editingArc.StartAngle + editingArc.AxisAngle));
            var centerY2 = (float) (editingArc.CenterPoint.Y + editingArc.MajorLength * Math.Sin(editingArc.StartAngle + editingArc.AxisAngle));
            penColor = status == ArcEditingStatus.StartPoint ? selectedHotspotColor : complexHotspotColor;
            graphics.DrawEditableHotspot(centerX2, centerY2, hotspotSize, penColor);
            var centerX3 = (float) (editingArc.CenterPoint.X + editingArc.MajorLength * Math.Cos(editingArc.StartAngle + editingArc.AxisAngle + editingArc.SweepAngle));
            var centerY3 = (float) (editingArc.CenterPoint.Y + editingArc.MajorLength * Math.Sin(editingArc.StartAngle + editingArc.AxisAngle + editingArc.SweepAngle));
            penColor = status == ArcEditingStatus.EndPoint ? selectedHotspotColor : complexHotspotColor;
            graphics.DrawEditableHotspot(centerX3, centerY3, hotspotSize, penColor);
            angle = editingArc.StartAngle + editingArc.AxisAngle + editingArc.SweepAngle / 2f;
            var centerX4 = (float) (editingArc.CenterPoint.X + editingArc.MajorLength * Math.Cos(angle));
            var centerY4 = (float) (editingArc.CenterPoint.Y + editingArc.MajorLength * Math.Sin(angle));
            penColor = status == ArcEditingStatus.MidPoint ? selectedHotspotColor : complexHotspotColor;
            graphics.DrawEditableHotspot(centerX4, centerY4, hotspotSize, penColor);
            angle = editingArc.SweepAngle < 0f ? editingArc.StartAngle + editingArc.AxisAngle + offsetAngle : editingArc.StartAngle + editingArc.AxisAngle - offsetAngle;
            var centerX5 = (float) (editingArc.CenterPoint.X + editingArc.MajorLength * Math.Cos(angle));
            var centerY5 = (float) (editingArc.CenterPoint.Y + editingArc.MajorLength * Math.Sin(angle));
            penColor = status == ArcEditingStatus.StartAngle ? selectedHotspotColor : complexHotspotColor;
            // The arrow direction is the circle's tangent turned away from the arc. For a positive
            // sweep the start arrow uses its position angle minus π/2, the direction of decreasing
            // angle, and the end arrow below uses plus π/2.
            angle = editingArc.SweepAngle < 0f ? angle + 1.57079637f : angle - 1.57079637f;
            graphics.DrawHotspotArrow(centerX5, centerY5, angle, hotspotSize, penColor);
            angle = editingArc.SweepAngle < 0f ? editingArc.StartAngle + editingArc.AxisAngle + editingArc.SweepAngle - offsetAngle : editingArc.StartAngle + editingArc.AxisAngle + editingArc.SweepAngle + offsetAngle;
            var centerX6 = (float) (editingArc.CenterPoint.X + editingArc.MajorLength * Math.Cos(angle));
            var centerY6 = (float) (editingArc.CenterPoint.Y + editingArc.MajorLength * Math.Sin(angle));
            penColor = status == ArcEditingStatus.EndAngle ? selectedHotspotColor : complexHotspotColor;
            angle = editingArc.SweepAngle < 0f ? angle - 1.57079637f : angle + 1.57079637f;
            graphics.DrawHotspotArrow(centerX6, centerY6, angle, hotspotSize, penColor);
            // The drawn radius arrow sits 1.4 hotspot sizes outside the circle on the mid-angle
            // ray, and it is given that mid-angle itself as its direction, along the radius.
            var radiusArrowDistance = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize) * 1.4f + editingArc.MajorLength;
            angle = editingArc.StartAngle + editingArc.AxisAngle + editingArc.SweepAngle / 2f;
            var centerX7 = (float) (editingArc.CenterPoint.X + radiusArrowDistance * Math.Cos(angle));
            var centerY7 = (float) (editingArc.CenterPoint.Y + radiusArrowDistance * Math.Sin(angle));
            penColor = status == ArcEditingStatus.Radius ? selectedHotspotColor : editableHotspotColor;
            graphics.DrawHotspotArrow(centerX7, centerY7, angle, hotspotSize, penColor);
        }

        /// <summary>
        /// Finds the center of the circle through three points as the intersection of two
        /// perpendicular bisectors, each written y = slope * x + intercept. For p1 (0,0), p2 (2,0),
        /// p3 (0,2), the y1 == y2 branch gives slope1 0, intercept1 1, slope2 1 and intercept2 0,
        /// hence center (1,1), the midpoint of the hypotenuse. It returns null when no single
        /// circle exists.
        /// </summary>
        private static GsiPoint GetCenter(GsiPoint p1, GsiPoint p2, GsiPoint p3)
        {
            double centerX = 0.0;
            double centerY = 0.0;
            var x1 = (double) p1.X;
            var y1 = (double) p1.Y;
            var x2 = (double) p2.X;
            var y2 = (double) p2.Y;
            var x3 = (double) p3.X;
            var y3 = (double) p3.Y;
            // Three points on one horizontal or one vertical line have no circumcircle; three
            // equal points are caught here too.
            if (y1 == y2 && y1 == y3 || x1 == x2 && x1 == x3)
                return null;
            double slope1;
            double slope2;
            double intercept1;
            double intercept2;
            // A segment whose ends share a y value has a vertical bisector with no finite slope.
            // So when y1 == y2 the bisectors of p1-p3 and p2-p3 are used; the first check
            // guarantees y3 differs from both, so neither denominator is zero.
            if (y2 == y1)
            {
                slope1 = (0.0 - (x3 - x1)) / (y3 - y1);
                slope2 = (0.0 - (x2 - x3)) / (y2 - y3);
                intercept1 = (y1 + y3) / 2.0 - slope1 * (x1 + x3) / 2.0;
                intercept2 = (y2 + y3) / 2.0 - slope2 * (x2 + x3) / 2.0;
            }
            else if (y2 == y3)
            {
                // Here y2 == y3 while y1 differs, so the horizontal p2-p3 segment is skipped. The
                // bisectors of p1-p2 and p1-p3 are used instead, both with nonzero denominators.
                slope1 = (0.0 - (x2 - x1)) / (y2 - y1);
                slope2 = (0.0 - (x1 - x3)) / (y1 - y3);
                intercept1 = (y1 + y2) / 2.0 - slope1 * (x1 + x2) / 2.0;
                intercept2 = (y1 + y3) / 2.0 - slope2 * (x1 + x3) / 2.0;
            }
            else
            {
                // In this branch y2 differs from both y1 and y3, so the bisectors of p1-p2 and
                // p2-p3 both have finite slopes, even when y1 == y3.
                slope1 = (0.0 - (x2 - x1)) / (y2 - y1);
                slope2 = (0.0 - (x2 - x3)) / (y2 - y3);
                intercept1 = (y1 + y2) / 2.0 - slope1 * (x1 + x2) / 2.0;
                intercept2 = (y2 + y3) / 2.0 - slope2 * (x2 + x3) / 2.0;
            }
            // Equal slopes mean parallel bisectors. This happens for collinear points and whenever
            // two of the points coincide, since both bisectors then belong to the same segment.
            if (slope1 == slope2)
                return null;
            // Each bisector is y = slope*x + intercept. Setting the two equal gives x =
            // (intercept2 - intercept1) / (slope1 - slope2), and y follows by substitution.
            centerX = (intercept2 - intercept1) / (slope1 - slope2);
            // With the example points, (0 * 0 - 1 * 1) / (0 - 1) = 1 for y, matching x = (0 - 1) /
            // (0 - 1) = 1.
            centerY = (slope1 * intercept2 - slope2 * intercept1) / (slope1 - slope2);
            return new GsiPoint((float) centerX, (float) centerY);
        }

        /// <summary>
        /// Returns the angle at vertex b, in radians from 0 to π, by the law of cosines. For a
        /// (1,0), b (0,0) and c (0,1): bc = 1, ab = 1, ac = √2, so the cosine is (1 + 1 - 2) / 2 =
        /// 0 and the angle is π/2. If b coincides with a or c, it returns 0.
        /// </summary>
        private static float AngleABC(GsiPoint a, GsiPoint b, GsiPoint c)
        {
            var bc = b.DistanceTo(c);
            var ac = a.DistanceTo(c);
            var ab = a.DistanceTo(b);
            var angle = 0.0f;
            if (bc != 0.0 && ab != 0.0)
            {
                var cosine = (bc * bc + ab * ab - ac * ac) / (2f * bc * ab);
                // Rounding can push the cosine slightly beyond ±1, where Math.Acos returns NaN, so
                // it is clamped first.
                if (cosine < -1.0)
                    cosine = -1f;
                else if (cosine > 1.0)
                    cosine = 1f;
                angle = (float) Math.Acos(cosine);
            }
            return angle;
        }

        /// <summary>
        /// Fits a new circle through the fixed end, the fixed middle and the dragged start. The new
        /// start angle is the dragged point's polar angle around the new center, mapped into 0..2π
        /// and made relative to axisAngle. When the arc's ends are seen from a point on the arc
        /// under angle θ, the arc spans 2(π - θ); a semicircle seen from its top (θ = π/2) gives π.
        /// The sign of MathUtil.CrossProduct picks the direction. On failure the ref arguments are
        /// left as they were.
        /// </summary>
        private static bool EditStartPoint(GsiPoint ending, GsiPoint middle, GsiPoint current, ref float centerX, ref float centerY, ref float radius, ref float startAngle, ref float sweepAngle, ref float axisAngle)
        {
            var fitted = false;
            var center = GetCenter(ending, middle, current);
            if (center != null)
            {
                var d2 = center.DistanceTo(current);
                var direction = (float) Math.Atan2(current.Y - center.Y, current.X - center.X);
                var fullTurnDirection = direction < 0.0 ? (float) (Math.PI * 2.0 + direction) : direction;
                var newStartAngle = fullTurnDirection - axisAngle;
                var sweep = (float) (2.0 * (Math.PI - AngleABC(current, middle, ending)));
                var signedSweep = MathUtil.CrossProduct(current, middle, ending) < 0.0 ? -sweep : sweep;
                // A zero radius or a zero sweep is rejected, so the caller either keeps the old
                // arc or retries.
                if (d2 != 0.0 && signedSweep != 0.0)
                {
                    fitted = true;
                    centerX = center.X;
                    centerY = center.Y;
                    radius = d2;
                    startAngle = newStartAngle;
                    sweepAngle = signedSweep;
                }
            }
            return fitted;
        }

        /// <summary>
        /// Same fit as EditStartPoint, but with the start fixed instead. The start angle is taken
        /// from the unchanged starting point around the new center, and the angle at middle between
        /// starting and the dragged end gives the sweep.
        /// </summary>
        private static bool EditEndPoint(GsiPoint starting, GsiPoint middle, GsiPoint current, ref float centerX, ref float centerY, ref float radius, ref float startAngle, ref float sweepAngle, ref float axisAngle)
        {
            var fitted = false;
            var center = GetCenter(starting, middle, current);
            if (center != null)
            {
                var d2 = center.DistanceTo(current);
                var direction = (float) Math.Atan2(starting.Y - center.Y, starting.X - center.X);
                var fullTurnDirection = direction < 0.0 ? (float) (Math.PI * 2.0 + direction) : direction;
                var newStartAngle = fullTurnDirection - axisAngle;
                var sweep = (float) (2.0 * (Math.PI - AngleABC(starting, middle, current)));
                var signedSweep = MathUtil.CrossProduct(starting, middle, current) < 0.0 ? -sweep : sweep;
                if (d2 != 0.0 && signedSweep != 0.0)
                {
                    fitted = true;
                    centerX = center.X;
                    centerY = center.Y;
                    radius = d2;
                    startAngle = newStartAngle;
                    sweepAngle = signedSweep;
                }
            }
            return fitted;
        }

        /// <summary>
        /// Fits the circle through the fixed start, the fixed end and the dragged point, which
        /// becomes the vertex for the sweep. The dragged point only has to lie on the new arc. The
        /// midpoint hotspot is afterwards placed at the arc's angular middle, so it need not stay
        /// under the cursor.
        /// </summary>
        private static bool EditMidPoint(GsiPoint starting, GsiPoint ending, GsiPoint current, ref float centerX, ref float centerY, ref float radius, ref float startAngle, ref float sweepAngle, ref float axisAngle)
        {
            var fitted = false;
            var center = GetCenter(starting, ending, current);
            if (center != null)
            {
                var d2 = center.DistanceTo(current);
                var direction = (float) Math.Atan2(starting.Y - center.Y, starting.X - center.X);
                var fullTurnDirection = direction < 0.0 ? (float) (Math.PI * 2.0 + direction) : direction;
                var newStartAngle = fullTurnDirection - axisAngle;
                var sweep = (float) (2.0 * (Math.PI - AngleABC(starting, current, ending)));
                var signedSweep = MathUtil.CrossProduct(starting, current, ending) < 0.0 ? -sweep : sweep;
                if (d2 != 0.0 && signedSweep != 0.0)
                {
                    fitted = true;
                    centerX = center.X;
                    centerY = center.Y;
                    radius = d2;
                    startAngle = newStartAngle;
                    sweepAngle = signedSweep;
                }
            }
            return fitted;
        }

        /// <summary>
        /// Moves the start to direction angle while the end keeps the direction from the center to
        /// the ending field, which the caller must have filled. The new start is shifted by whole
        /// turns so the sweep keeps its sign. With axis 0, the end at π/2 and a positive sweep,
        /// angle π/4 gives sweep π/4, while 3π/4 is lowered to -5π/4 and gives 7π/4. The incoming
        /// start value is not used, and a resulting zero sweep returns false without changing
        /// anything.
        /// </summary>
        private bool EditStartAngle(float angle, ref float start, ref float sweep, ref float axisAngle)
        {
            var edited = false;
            var newStart = start;
            var newSweep = sweep;
            var angle1 = editingArc.CenterPoint.DirectionAngleTo(ending);
            // Only an upper bound is applied to angle1, bringing it to at most π. The dragged
            // angle is brought into -π..π by the two loops below.
            while (angle1 > Math.PI)
                angle1 = (float) (angle1 - Math.PI * 2.0);
            while (angle > Math.PI)
                angle = (float) (angle - Math.PI * 2.0);
            while (angle < -Math.PI)
                angle = (float) (angle + Math.PI * 2.0);
            if (newSweep >= 0.0)
            {
                newStart = angle - axisAngle;
                var endAngle = angle1 - axisAngle;
                // For a non-negative sweep the start is lowered by full turns until it is not past
                // the end, so end - start comes out non-negative. The negative branch mirrors this
                // upward.
                while (newStart > endAngle)
                    newStart -= 6.2831855f;
                newSweep = endAngle - newStart;
            }
            else
            {
                newStart = angle - axisAngle;
                var endAngle = angle1 - axisAngle;
                while (newStart < endAngle)
                    newStart += 6.2831855f;
                newSweep = endAngle - newStart;
            }
            if (newSweep != 0.0)
            {
                edited = true;
                start = newStart;
                sweep = newSweep;
            }
            return edited;
        }

        /// <summary>
        /// Sets the sweep so the arc ends at direction angle while the start stays fixed. The
        /// reference is the start direction in 0..2π from MathUtil.GetAngleInZeroTo2PI, and the
        /// dragged angle is moved by whole turns to the side that matches the current sweep sign.
        /// If the reference is 0 and the sweep positive, an angle of -π/2 is raised to 3π/2, giving
        /// sweep 3π/2; with a negative sweep the same angle gives -π/2. A zero result returns false
        /// and keeps the old sweep.
        /// </summary>
        private static bool EditEndAngle(float angle, float startAngle, ref float sweepAngle, ref float axisAngle)
        {
            var edited = false;
            var newSweep = sweepAngle;
            while (angle > Math.PI)
                angle = (float) (angle - Math.PI * 2.0);
            while (angle < -Math.PI)
                angle = (float) (angle + Math.PI * 2.0);

            var angleInZeroTo2Pi = MathUtil.GetAngleInZeroTo2PI(startAngle + axisAngle);
            if (newSweep >= 0.0)
            {
                while (angle < angleInZeroTo2Pi)
                    angle += 6.2831855f;
                newSweep = angle - angleInZeroTo2Pi;
            }
            else
            {
                while (angle > angleInZeroTo2Pi)
                    angle -= 6.2831855f;
                newSweep = angle - angleInZeroTo2Pi;
            }
            if (newSweep != 0.0)
            {
                edited = true;
                sweepAngle = newSweep;
            }
            return edited;
        }

        /// <summary>
        /// Only elliptical arcs are checked; any other shape counts as supported. An arc qualifies
        /// when its sweep lies within -2π..2π inclusive, so 6.0 passes and 7.0 does not.
        /// </summary>
        private static bool CanSupportComplexEditingFunctionalities(GsiShape shape)
        {
            var supported = true;
            if (shape is GsiEllipticalArc)
            {
                var sweepAngle = ((GsiEllipticalArc) shape).SweepAngle;
                var fullTurn = 6.2831855f;
                if (sweepAngle < -fullTurn || sweepAngle > fullTurn)
                    supported = false;
            }
            return supported;
        }

        /// <summary>
        /// Applies a dx/dy drag of the selected hotspots to editingArc and reports whether it
        /// changed. The selected ids are OR-ed into flags. If Center is among them, the whole arc
        /// translates. Otherwise exactly one other hotspot must be selected, since each XOR test is
        /// zero only for that single flag. Any other mix, or a failed fit, changes nothing and
        /// returns false.
        /// </summary>
        private bool MoveHotsSpots(float dx, float dy)
        {
            var result = false;
            if (IsShapeEditable(editingArc))
            {
                var majorLength = editingArc.MajorLength;
                var x = editingArc.CenterPoint.X;
                var y = editingArc.CenterPoint.Y;
                var startAngle = editingArc.StartAngle;
                var sweepAngle = editingArc.SweepAngle;
                var axisAngle = editingArc.AxisAngle;
                // This local shadows the status field, which is neither read nor changed here.
                var status = ArcEditingStatus.None;
                foreach (var t in SelectedHotspots)
                    status |= (ArcEditingStatus) t.HotspotId;
                var edited = false;
                if ((status & ArcEditingStatus.Center) > ArcEditingStatus.None)
                {
                    x += dx;
                    y += dy;
                    edited = true;
                }
                else
                {
                    starting.Copy((float) (x + majorLength * Math.Cos(startAngle + axisAngle)), (float) (y + majorLength * Math.Sin(startAngle + axisAngle)));
                    ending.Copy((float) (x + majorLength * Math.Cos(startAngle + axisAngle + sweepAngle)), (float) (y + majorLength * Math.Sin(startAngle + axisAngle + sweepAngle)));
                    middle.Copy((float) (x + majorLength * Math.Cos(startAngle + axisAngle + sweepAngle / 2f)), (float) (y + majorLength * Math.Sin(startAngle + axisAngle + sweepAngle / 2f)));
                    if ((status ^ ArcEditingStatus.StartPoint) == ArcEditingStatus.None)
                    {
                        starting.Move(dx, dy);
                        edited = EditStartPoint(ending, middle, starting, ref x, ref y, ref majorLength, ref startAngle, ref sweepAngle, ref axisAngle);
                    }
                    else if ((status ^ ArcEditingStatus.EndPoint) == ArcEditingStatus.None)
                    {
                        ending.Move(dx, dy);
                        edited = EditEndPoint(starting, middle, ending, ref x, ref y, ref majorLength, ref startAngle, ref sweepAngle, ref axisAngle);
                    }
                    else if ((status ^ ArcEditingStatus.MidPoint) == ArcEditingStatus.None)
                    {
                        middle.Move(dx, dy);
                        edited = EditMidPoint(starting, ending, middle, ref x, ref y, ref majorLength, ref startAngle, ref sweepAngle, ref axisAngle);
                    }
                    else if ((status ^ ArcEditingStatus.StartAngle) == ArcEditingStatus.None)
                    {
                        // For an angle arrow, the old start or end point is displaced by dx/dy and
                        // its direction from the center becomes the new angle. For example, start
                        // (10,0) around center (0,0) dragged by (0,10) gives atan2(10,10) = π/4.
                        var angle = (float) Math.Atan2(starting.Y + dy - y, starting.X + dx - x);
                        edited = EditStartAngle(angle, ref startAngle, ref sweepAngle, ref axisAngle);
                    }
                    else if ((status ^ ArcEditingStatus.EndAngle) == ArcEditingStatus.None)
                    {
                        var angle = (float) Math.Atan2(ending.Y + dy - y, ending.X + dx - x);
                        edited = EditEndAngle(angle, startAngle, ref sweepAngle, ref axisAngle);
                    }
                    else if ((status ^ ArcEditingStatus.Radius) == ArcEditingStatus.None)
                    {
                        // The radius hotspot moves the midpoint, and the new radius is the
                        // midpoint's distance from the unchanged center.
                        middle.Move(dx, dy);
                        majorLength = editingArc.CenterPoint.DistanceTo(middle);
                        edited = true;
                    }
                }
                if (edited)
                {
                    // Only the five values the edits can change are written back; AxisAngle is
                    // never touched.
                    editingArc.MajorLength = majorLength;
                    editingArc.CenterPoint.X = x;
                    editingArc.CenterPoint.Y = y;
                    editingArc.StartAngle = startAngle;
                    editingArc.SweepAngle = sweepAngle;
                    result = true;
                }
            }
            return result;
        }

        #endregion

        #region ShapeEditingAction

        /// <summary>Moves the selected hotspots.</summary>
        /// <param name="dx">The dx.</param>
        /// <param name="dy">The dy.</param>
        /// <param name="undoCommands">The undo commands.</param>
        public override void MoveSelectedHotspots(float dx, float dy, IList<ICommand> undoCommands)
        {
            // The pre-move clone goes into undoCommands only when the move actually changed the
            // arc.
            var shape = editingArc.Clone();
            if (MoveHotsSpots(dx, dy))
            {
                var cmd = CreateShapePropertyChangedCmd(shape, editingArc);
                undoCommands.Add(cmd);
            }
        }

        /// <summary>Moves the selected hotspots.</summary>
        /// <param name="dx">The dx.</param>
        /// <param name="dy">The dy.</param>
        public override void MoveSelectedHotspots(float dx, float dy)
        {
            // Same move as above, without recording anything for undo.
            MoveHotsSpots(dx, dy);
        }
        
        /// <summary>
        /// Toggles hotspots selections
        /// </summary>
        /// <param name="x">The x-coordinate in the canvas world</param>
        /// <param name="y">The y-coordinate in the canvas world</param>
        /// <returns><c>true</c> if one of the hotspots is toggled, otherwise <c>false</c></returns>
        public override bool ToggleHotspotsSelections(float x, float y)
        {
            // Toggles the first hotspot under (x, y), tested in the order center, start, end, mid,
            // start arrow, end arrow, radius. The five middle ones count only while
            // canProceedComplexEditing is true.
            var result = false;
            if (IsShapeEditable(editingArc))
            {
                if (OnHotspot(x, y, HotSpotLocation(ArcEditingStatus.Center)))
                {
                    ToggleHotspot((int) ArcEditingStatus.Center);
                    result = true;
                }
                else if (OnHotspot(x, y, HotSpotLocation(ArcEditingStatus.StartPoint)) && canProceedComplexEditing)
                {
                    ToggleHotspot((int) ArcEditingStatus.StartPoint);
                    result = true;
                }
                else if (OnHotspot(x, y, HotSpotLocation(ArcEditingStatus.EndPoint)) && canProceedComplexEditing)
                {
                    ToggleHotspot((int) ArcEditingStatus.EndPoint);
                    result = true;
                }
                else if (OnHotspot(x, y, HotSpotLocation(ArcEditingStatus.MidPoint)) && canProceedComplexEditing)
                {
                    ToggleHotspot((int) ArcEditingStatus.MidPoint);
                    result = true;
                }
                else if (OnHotspot(x, y, HotSpotLocation(ArcEditingStatus.StartAngle)) && canProceedComplexEditing)
                {
                    ToggleHotspot((int) ArcEditingStatus.StartAngle);
                    result = true;
                }
                else if (OnHotspot(x, y, HotSpotLocation(ArcEditingStatus.EndAngle)) && canProceedComplexEditing)
                {
                    ToggleHotspot((int) ArcEditingStatus.EndAngle);
                    result = true;
                }
                else if (OnHotspot(x, y, HotSpotLocation(ArcEditingStatus.Radius)))
                {
                    ToggleHotspot((int) ArcEditingStatus.Radius);
                    result = true;
                }
                // Entries are removed from the end of SelectedHotspots while SelectedHotspotCount
                // exceeds one.
                while (SelectedHotspotCount > 1)
                    SelectedHotspots.RemoveAt(SelectedHotspots.Count - 1);
            }
            return result;
        }
        
        /// <summary>
        /// Adds more hotspots selections when <code>CTRL</code> key is down
        /// </summary>
        /// <param name="mouseEventArgs">The mouse event argument</param>
        /// <returns><c>true</c> if one of the hotspots is selected, otherwise <c>false</c></returns>
        public override bool AddHotspotsSelections(CanvasMouseEventArgs mouseEventArgs)
        {
            // Adds to the selection but keeps it to one hotspot. With nothing selected, it adds
            // the first hotspot hit, using the same order and canProceedComplexEditing rule as
            // ToggleHotspotsSelections. With one selected, it adds nothing and returns true only
            // when the click is on that same hotspot. With more than one selected, it returns
            // false.
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException(nameof(mouseEventArgs));
            }
            var result = false;
            if (IsShapeEditable(editingArc))
            {
                if (SelectedHotspots.Count == 0)
                {
                    if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, HotSpotLocation(ArcEditingStatus.Center)))
                    {
                        AddHotspot((int) ArcEditingStatus.Center);
                        result = true;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, HotSpotLocation(ArcEditingStatus.StartPoint)) && canProceedComplexEditing)
                    {
                        AddHotspot((int) ArcEditingStatus.StartPoint);
                        result = true;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, HotSpotLocation(ArcEditingStatus.EndPoint)) && canProceedComplexEditing)
                    {
                        AddHotspot((int) ArcEditingStatus.EndPoint);
                        result = true;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, HotSpotLocation(ArcEditingStatus.MidPoint)) && canProceedComplexEditing)
                    {
                        AddHotspot((int) ArcEditingStatus.MidPoint);
                        result = true;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, HotSpotLocation(ArcEditingStatus.StartAngle)) && canProceedComplexEditing)
                    {
                        AddHotspot((int) ArcEditingStatus.StartAngle);
                        result = true;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, HotSpotLocation(ArcEditingStatus.EndAngle)) && canProceedComplexEditing)
                    {
                        AddHotspot((int) ArcEditingStatus.EndAngle);
                        result = true;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, HotSpotLocation(ArcEditingStatus.Radius)))
                    {
                        AddHotspot((int) ArcEditingStatus.Radius);
                        result = true;
                    }
                    while (SelectedHotspotCount > 1)
                        SelectedHotspots.RemoveAt(SelectedHotspots.Count - 1);
                }
                else if (SelectedHotspots.Count == 1)
                {
                    if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, HotSpotLocation(ArcEditingStatus.Center)))
                    {
                        if (SelectedHotspots[0].HotspotId == (int) ArcEditingStatus.Center)
                            result = true;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, HotSpotLocation(ArcEditingStatus.StartPoint)) && canProceedComplexEditing)
                    {
                        if (SelectedHotspots[0].HotspotId == (int) ArcEditingStatus.StartPoint)
                            result = true;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, HotSpotLocation(ArcEditingStatus.EndPoint)) && canProceedComplexEditing)
                    {
                        if (SelectedHotspots[0].HotspotId == (int) ArcEditingStatus.EndPoint)
                            result = true;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, HotSpotLocation(ArcEditingStatus.MidPoint)) && canProceedComplexEditing)
                    {
                        if (SelectedHotspots[0].HotspotId == (int) ArcEditingStatus.MidPoint)
                            result = true;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, HotSpotLocation(ArcEditingStatus.StartAngle)) && canProceedComplexEditing)
                    {
                        if (SelectedHotspots[0].HotspotId == (int) ArcEditingStatus.StartAngle)
                            result = true;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, HotSpotLocation(ArcEditingStatus.EndAngle)) && canProceedComplexEditing)
                    {
                        if (SelectedHotspots[0].HotspotId == (int) ArcEditingStatus.EndAngle)
                            result = true;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, HotSpotLocation(ArcEditingStatus.Radius)) && SelectedHotspots[0].HotspotId == (int) ArcEditingStatus.Radius)
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>Draws the arc while the selected hotspots are being moved.</summary>
        /// <param name="graphics">The graphics.</param>
        /// <param name="dx">Displacment in X</param>
        /// <param name="dy">Displacment in Y</param>
        public override void DrawMultipleEditing(IShapeDraw graphics, float dx, float dy)
        {
            // Preview of a multi-selection drag. The same rules as MoveHotsSpots are applied to
            // local copies, so editingArc is left unchanged. The Edit helpers' results are
            // ignored; when a fit fails the locals keep the stored values and the original arc is
            // drawn.
            var majorLength = editingArc.MajorLength;
            var x = editingArc.CenterPoint.X;
            var y = editingArc.CenterPoint.Y;
            var startAngle = editingArc.StartAngle;
            var sweepAngle = editingArc.SweepAngle;
            var axisAngle = editingArc.AxisAngle;
            var selected = ArcEditingStatus.None;
            foreach (var hotspot in SelectedHotspots)
                selected |= (ArcEditingStatus) hotspot.HotspotId;
            if (selected != ArcEditingStatus.None)
            {
                if ((selected & ArcEditingStatus.Center) > ArcEditingStatus.None)
                {
                    x += dx;
                    y += dy;
                }
                else
                {
                    starting.Copy((float) (x + majorLength * Math.Cos(startAngle + axisAngle)), (float) (y + majorLength * Math.Sin(startAngle + axisAngle)));
                    ending.Copy((float) (x + majorLength * Math.Cos(startAngle + axisAngle + sweepAngle)), (float) (y + majorLength * Math.Sin(startAngle + axisAngle + sweepAngle)));
                    middle.Copy((float) (x + majorLength * Math.Cos(startAngle + axisAngle + sweepAngle / 2f)), (float) (y + majorLength * Math.Sin(startAngle + axisAngle + sweepAngle / 2f)));
                    if ((selected ^ ArcEditingStatus.StartPoint) == ArcEditingStatus.None)
                    {
                        starting.Move(dx, dy);
                        EditStartPoint(ending, middle, starting, ref x, ref y, ref majorLength, ref startAngle, ref sweepAngle, ref axisAngle);
                    }
                    else if ((selected ^ ArcEditingStatus.EndPoint) == ArcEditingStatus.None)
                    {
                        ending.Move(dx, dy);
                        EditEndPoint(starting, middle, ending, ref x, ref y, ref majorLength, ref startAngle, ref sweepAngle, ref axisAngle);
                    }
                    else if ((selected ^ ArcEditingStatus.MidPoint) == ArcEditingStatus.None)
                    {
                        middle.Move(dx, dy);
                        EditMidPoint(starting, ending, middle, ref x, ref y, ref majorLength, ref startAngle, ref sweepAngle, ref axisAngle);
                    }
                    else if ((selected ^ ArcEditingStatus.StartAngle) == ArcEditingStatus.None)
                    {
                        // While an angle arrow is dragged, a line from the center to the moved
                        // start or end shows the new angle.
                        var angle = (float) Math.Atan2(starting.Y + dy - y, starting.X + dx - x);
                        EditStartAngle(angle, ref startAngle, ref sweepAngle, ref axisAngle);
                        var lineEndX = x + (float) (majorLength * Math.Cos(startAngle + axisAngle));
                        var lineEndY = y + (float) (majorLength * Math.Sin(startAngle + axisAngle));
                        graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                        graphics.DrawLine(x, y, lineEndX, lineEndY);
                    }
                    else if ((selected ^ ArcEditingStatus.EndAngle) == ArcEditingStatus.None)
                    {
                        var angle = (float) Math.Atan2(ending.Y + dy - y, ending.X + dx - x);
                        EditEndAngle(angle, startAngle, ref sweepAngle, ref axisAngle);
                        var lineEndX = x + (float) (majorLength * Math.Cos(startAngle + axisAngle + sweepAngle));
                        var lineEndY = y + (float) (majorLength * Math.Sin(startAngle + axisAngle + sweepAngle));
                        graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                        graphics.DrawLine(x, y, lineEndX, lineEndY);
                    }
                    else if ((selected ^ ArcEditingStatus.Radius) == ArcEditingStatus.None)
                    {
                        middle.Move(dx, dy);
                        majorLength = editingArc.CenterPoint.DistanceTo(middle);
                    }
                }
            }
            graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
            // The arc is drawn as a circle (minor/major ratio 1). The hotspots drawn after it come
            // from the stored arc, not from the preview.
            graphics.DrawEllipticalArc(x, y, majorLength, 1f, axisAngle, startAngle, sweepAngle);
            DrawHotSpots(graphics);
        }

        /// <summary>Draws the multiple selected hotspots.</summary>
        /// <param name="graphics">The graphics.</param>
        public override void DrawMultipleSelectedHotspots(IShapeDraw graphics)
        {
            // Highlights only the selected hotspots in the selected color, each at the same place
            // and with the same arrow direction that DrawHotSpots uses.
            var selectedHotspotColor = IActionReceiver.Environment.EditingSelectedHotspotColor;
            var hotspotSize = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize);
            var offsetAngle = AngleHotspotOffsetAngle();
            var status = ArcEditingStatus.None;
            for (var index = 0; index < SelectedHotspots.Count; ++index)
                status |= (ArcEditingStatus) SelectedHotspots[index].HotspotId;
            GsiPoint point = null;
            if ((int) (status & ArcEditingStatus.Center) > 0)
            {
                point = HotSpotLocation(ArcEditingStatus.Center);
                graphics.DrawEditableHotspot(point.X, point.Y, hotspotSize, selectedHotspotColor);
            }
            if ((int) (status & ArcEditingStatus.StartPoint) > 0)
            {
                point = HotSpotLocation(ArcEditingStatus.StartPoint);
                graphics.DrawEditableHotspot(point.X, point.Y, hotspotSize, selectedHotspotColor);
            }
            if ((int) (status & ArcEditingStatus.EndPoint) > 0)
            {
                point = HotSpotLocation(ArcEditingStatus.EndPoint);
                graphics.DrawEditableHotspot(point.X, point.Y, hotspotSize, selectedHotspotColor);
            }
            if ((int) (status & ArcEditingStatus.MidPoint) > 0)
            {
                point = HotSpotLocation(ArcEditingStatus.MidPoint);
                graphics.DrawEditableHotspot(point.X, point.Y, hotspotSize, selectedHotspotColor);
            }
            if ((int) (status & ArcEditingStatus.StartAngle) > 0)
            {
                var startAngle = editingArc.SweepAngle < 0.0 ? editingArc.StartAngle + editingArc.AxisAngle + offsetAngle : editingArc.StartAngle + editingArc.AxisAngle - offsetAngle;
                var x = (float) (editingArc.CenterPoint.X + editingArc.MajorLength * Math.Cos(startAngle));
                var y = (float) (editingArc.CenterPoint.Y + editingArc.MajorLength * Math.Sin(startAngle));
                startAngle = editingArc.SweepAngle < 0.0 ? startAngle + 1.57079637f : startAngle - 1.57079637f;
                graphics.DrawHotspotArrow(x, y, startAngle, hotspotSize, selectedHotspotColor);
            }
            if ((int) (status & ArcEditingStatus.EndAngle) > 0)
            {
                var endAngle = editingArc.SweepAngle < 0.0 ? editingArc.StartAngle + editingArc.AxisAngle + editingArc.SweepAngle - offsetAngle : editingArc.StartAngle + editingArc.AxisAngle + editingArc.SweepAngle + offsetAngle;
                var x = (float) (editingArc.CenterPoint.X + editingArc.MajorLength * Math.Cos(endAngle));
                var y = (float) (editingArc.CenterPoint.Y + editingArc.MajorLength * Math.Sin(endAngle));
                endAngle = editingArc.SweepAngle < 0.0 ? endAngle - 1.57079637f : endAngle + 1.57079637f;
                graphics.DrawHotspotArrow(x, y, endAngle, hotspotSize, selectedHotspotColor);
            }
            // Without the radius flag there is nothing left to draw, so the method returns early.
            if ((int) (status & ArcEditingStatus.Radius) <= 0)
                return;
            var radiusArrowDistance = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize) * 1.4f + editingArc.MajorLength;
            var midAngle = editingArc.StartAngle + editingArc.AxisAngle + editingArc.SweepAngle / 2f;
            var centerX = (float) (editingArc.CenterPoint.X + radiusArrowDistance * Math.Cos(midAngle));
            var centerY = (float) (editingArc.CenterPoint.Y + radiusArrowDistance * Math.Sin(midAngle));
            graphics.DrawHotspotArrow(centerX, centerY, midAngle, hotspotSize, selectedHotspotColor);
        }

        /// <summary>
        /// Tests whether the point is on the shape.
        /// </summary>
        /// <param name="x">The x-coordinate of the point</param>
        /// <param name="y">The x-coordinate of the point</param>
        /// <returns>If the point is on the shape return <c>true</c>, otherwise, <c>false</c>.</returns>
        public override bool OnShape(float x, float y)
        {
            // The point is on the arc when its shortest distance to the arc is within the
            // selection tolerance returned by DistanceToReal.
            return editingArc.ShortestDistanceFromPoint(new GsiPoint(x, y)) <= IActionReceiver.DistanceToReal(IActionReceiver.Environment.SelectionPixelDistance);
        }
        
        /// <summary>
        /// Tests whether the point is on one of the hotspots.
        /// </summary>
        /// <param name="x">The x-coordinate of the point</param>
        /// <param name="y">The x-coordinate of the point</param>
        /// <returns>If the point is on one of the hotspots return <c>true</c>, otherwise, <c>false</c>.</returns>
        public override bool OnHotspots(float x, float y)
        {
            // Unlike selection and MouseDown, this ignores canProceedComplexEditing, so every
            // hotspot counts for the cursor feedback in MouseMove.
            var result = false;
            if (OnHotspot(x, y, HotSpotLocation(ArcEditingStatus.Center)))
            {
                result = true;
            }
            else if (OnHotspot(x, y, HotSpotLocation(ArcEditingStatus.StartPoint)))
            {
                result = true;
            }
            else if (OnHotspot(x, y, HotSpotLocation(ArcEditingStatus.EndPoint)))
            {
                result = true;
            }
            else if (OnHotspot(x, y, HotSpotLocation(ArcEditingStatus.MidPoint)))
            {
                result = true;
            }
            else if (OnHotspot(x, y, HotSpotLocation(ArcEditingStatus.StartAngle)))
            {
                result = true;
            }
            else if (OnHotspot(x, y, HotSpotLocation(ArcEditingStatus.EndAngle)))
            {
                result = true;
            }
            else if (OnHotspot(x, y, HotSpotLocation(ArcEditingStatus.Radius)))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Moves shape
        /// </summary>
        /// <param name="dx">Displacment in X</param>
        /// <param name="dy">Displacment in Y</param>
        /// <param name="undoCommands">The undo action commands</param>
        public override void MoveShape(float dx, float dy, IList<ICommand> undoCommands)
        {
            // A non-editable arc is left unmoved and adds no undo command.
            if (IsShapeEditable(editingArc))
            {
                var shape = editingArc.Clone();
                editingArc.Move(dx, dy);
                var cmd = CreateShapePropertyChangedCmd(shape, editingArc);
                undoCommands.Add(cmd);
            }
        }

        /// <summary>
        /// Draws the multiple editing action for moving shape
        /// </summary>
        /// <param name="graphics">The graphics interface</param>
        /// <param name="dx">Displacment in X</param>
        /// <param name="dy">Displacment in Y</param>
        public override void DrawMovingShapes(IShapeDraw graphics, float dx, float dy)
        {
            // Preview only: the arc is drawn offset by dx/dy, and editingArc stays where it is.
            if (IsShapeEditable(editingArc))
            {
                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawEllipticalArc(editingArc.CenterPoint.X + dx, editingArc.CenterPoint.Y + dy, editingArc.MajorLength, editingArc.RatioMinorMajor, editingArc.AxisAngle, editingArc.StartAngle, editingArc.SweepAngle);
            }
        }

        /// <summary>Called when [rotation completed].</summary>
        /// <param name="rotationAngle">The rotation angle.</param>
        protected override void RotationCompleted(float rotationAngle)
        {
            // Setting Finished first makes the next mouse-down only reset status. The arc rotates
            // about RotationRefPoint, a clone of its BasePoint, and the pre-rotation clone and the
            // result go under one undo token.
            status = ArcEditingStatus.Finished;
            var newToken = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Shape Rotation");
            var shape = editingArc.Clone();
            editingArc.Rotate(rotationAngle, RotationRefPoint);
            IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
            PerformActionCompleted();
            IActionReceiver.ShapePropertyChanged(editingArc);
            var cmd = CreateShapePropertyChangedCmd(shape, editingArc);
            newToken.AddCommand(cmd);
            IActionReceiver.UndoRedoStack.ReturnToken(newToken);
        }

        /// <summary>Draws the rotation.</summary>
        /// <param name="graphics">The graphics.</param>
        /// <param name="rotationAngle">The rotation angle.</param>
        /// <param name="rotationRefPoint">The rotation ref point.</param>
        public override void DrawRotation(IShapeDraw graphics, float rotationAngle, GsiPoint rotationRefPoint)
        {
            var editingShapeColor = IActionReceiver.Environment.EditingShapeColor;
            var cos = (float) Math.Cos(rotationAngle);
            var sin = (float) Math.Sin(rotationAngle);
            var centerX = editingArc.CenterPoint.X;
            var y = editingArc.CenterPoint.Y;
            // Rotates the center about rotationRefPoint: x' = x cos - y sin + rx(1 - cos) + ry
            // sin, and likewise for y'. For center (2,0), reference (0,0) and angle π/2 this gives
            // (0,2). The axis angle gains the rotation, while start and sweep stay as they are
            // because they are measured from the axis.
            var centerX1 = centerX * cos - y * sin + rotationRefPoint.X * (1f - cos) + rotationRefPoint.Y * sin;
            var centerY = y * cos + centerX * sin + rotationRefPoint.Y * (1f - cos) - rotationRefPoint.X * sin;
            graphics.SetDrawingColor(editingShapeColor);
            graphics.DrawEllipticalArc(centerX1, centerY, editingArc.MajorLength, editingArc.RatioMinorMajor, editingArc.AxisAngle + rotationAngle, editingArc.StartAngle, editingArc.SweepAngle);
        }

        /// <summary>Rotates the shape.</summary>
        /// <param name="rotationAngle">The rotation angle.</param>
        /// <param name="rotationRefPoint">The rotation ref point.</param>
        /// <param name="undoCommands">The undo commands.</param>
        public override void RotateShape(float rotationAngle, GsiPoint rotationRefPoint, IList<ICommand> undoCommands)
        {
            // ShapeRotatable is always true here, so only editability decides whether the rotation
            // happens.
            if (IsShapeEditable(editingArc) && ShapeRotatable)
            {
                var shape = editingArc.Clone();
                editingArc.Rotate(rotationAngle, rotationRefPoint);
                var cmd = CreateShapePropertyChangedCmd(shape, editingArc);
                undoCommands.Add(cmd);
            }
        }

        /// <summary>Draws the action progress with the specified graphics.</summary>
        /// <param name="graphics">The graphics.</param>
        public override void Draw(IShapeDraw graphics)
        {
            // Idle or finished: the stored arc is drawn with all its hotspots and the rotation
            // hotspots.
            if (status == ArcEditingStatus.None || status == ArcEditingStatus.Finished)
            {
                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawEllipticalArc(editingArc);
                this.DrawHotSpots(graphics);
                this.DrawRotationSupportedHotspots(graphics, false);
            }
            else if (status == ArcEditingStatus.Rotating)
            {
                // While rotating, only the rotation hotspots are drawn here.
                this.DrawRotationSupportedHotspots(graphics, true);
            }
            else
            {
                // Any other status previews the running drag. Local copies of the arc values are
                // edited from the sub-action's current point or angle with the same helpers the
                // completion handlers use, so the preview follows the calculation that a commit
                // would make.
                var majorLength = editingArc.MajorLength;
                var x = editingArc.CenterPoint.X;
                var y = editingArc.CenterPoint.Y;
                var startAngle = editingArc.StartAngle;
                var sweepAngle = editingArc.SweepAngle;
                var axisAngle = editingArc.AxisAngle;
                this.starting.Copy((float) (x + majorLength * Math.Cos(startAngle + axisAngle)), (float) (y + majorLength * Math.Sin(startAngle + axisAngle)));
                this.ending.Copy((float) (x + majorLength * Math.Cos(startAngle + axisAngle + sweepAngle)), (float) (y + majorLength * Math.Sin(startAngle + axisAngle + sweepAngle)));
                this.middle.Copy((float) (x + majorLength * Math.Cos(startAngle + axisAngle + sweepAngle / 2f)), (float) (y + majorLength * Math.Sin(startAngle + axisAngle + sweepAngle / 2f)));
                if (this.status == ArcEditingStatus.Center)
                {
                    // Center drag: the preview circle is centered on the acquired point and keeps
                    // its radius and angles.
                    x = this.pointGetting.AcquiredPoint.X;
                    y = this.pointGetting.AcquiredPoint.Y;
                }
                else if (this.status == ArcEditingStatus.StartPoint)
                {
                    EditStartPoint(this.ending, this.middle, this.pointGetting.AcquiredPoint, ref x, ref y, ref majorLength, ref startAngle, ref sweepAngle, ref axisAngle);
                }
                else if (this.status == ArcEditingStatus.EndPoint)
                {
                    EditEndPoint(this.starting, this.middle, this.pointGetting.AcquiredPoint, ref x, ref y, ref majorLength, ref startAngle, ref sweepAngle, ref axisAngle);
                }
                else if (this.status == ArcEditingStatus.MidPoint)
                {
                    EditMidPoint(this.starting, this.ending, this.pointGetting.AcquiredPoint, ref x, ref y, ref majorLength, ref startAngle, ref sweepAngle, ref axisAngle);
                }
                else if (this.status == ArcEditingStatus.StartAngle)
                {
                    this.EditStartAngle(this.angleGetting.AcquiredAngle, ref startAngle, ref sweepAngle, ref axisAngle);
                    // The Shift flip is applied exactly as in angleGetting_ActionCompleted, so the
                    // preview shows the sweep that would be committed.
                    if (this.shitfDown)
                        sweepAngle = sweepAngle < 0.0 ? sweepAngle + 6.2831855f : sweepAngle - 6.2831855f;
                    var centerX = x + (float) (majorLength * Math.Cos(startAngle + axisAngle));
                    var centerY = y + (float) (majorLength * Math.Sin(startAngle + axisAngle));
                    graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                    graphics.DrawLine(x, y, centerX, centerY);
                }
                else if (this.status == ArcEditingStatus.EndAngle)
                {
                    EditEndAngle(this.angleGetting.AcquiredAngle, startAngle, ref sweepAngle, ref axisAngle);
                    if (this.shitfDown)
                        sweepAngle = sweepAngle < 0.0 ? sweepAngle + 6.2831855f : sweepAngle - 6.2831855f;
                    var centerX = x + (float) (majorLength * Math.Cos(startAngle + axisAngle + sweepAngle));
                    var centerY = y + (float) (majorLength * Math.Sin(startAngle + axisAngle + sweepAngle));
                    graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                    graphics.DrawLine(x, y, centerX, centerY);
                }
                else if (this.status == ArcEditingStatus.Radius)
                {
                    // Radius preview: the radius is the distance from the stored center to the
                    // acquired point.
                    majorLength = this.editingArc.CenterPoint.DistanceTo(this.pointGetting.AcquiredPoint);
                }
                else if (this.status == ArcEditingStatus.Moving)
                {
                    // Body drag: the preview is shifted by the mouse's travel since the press.
                    x += this.movingCurrentPoint.X - this.movingStartedPoint.X;
                    y += this.movingCurrentPoint.Y - this.movingStartedPoint.Y;
                }
                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawEllipticalArc(x, y, majorLength, 1f, axisAngle, startAngle, sweepAngle);
                this.DrawHotSpots(graphics);
            }
        }
        
        /// <summary>
        /// Appends additional menu items to the existing context menu
        /// </summary>
        /// <param name="menus">The menu info list to be bineded with the context menu</param>
        public override void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
        {
            // Do nothing here
        }

        /// <summary>
        /// Performs key downs within the action
        /// </summary>
        /// <param name="keyEventArgs">The key event argument</param>
        public override void KeyDown(CanvasKeyEventArgs keyEventArgs)
        {
            if (keyEventArgs == null)
            {
                throw new ArgumentNullException(nameof(keyEventArgs));
            }
            // Escape terminates the running sub-action, reports a completion with
            // ActionResultEventArgs(true) and returns to idle. With no hotspot or body drag
            // running (None, Finished or Rotating), no completion is reported, but status is still
            // reset to None.
            if (keyEventArgs.KeyCode == Keys.Escape)
            {
                if (status == ArcEditingStatus.StartAngle || status == ArcEditingStatus.EndAngle)
                {
                    angleGetting.Terminate();
                    PerformActionCompleted(new ActionResultEventArgs(true));
                    keyEventArgs.Handled = true;
                }
                else if (status == ArcEditingStatus.StartPoint || status == ArcEditingStatus.EndPoint || status == ArcEditingStatus.Center || status == ArcEditingStatus.MidPoint || status == ArcEditingStatus.Radius)
                {
                    pointGetting.Terminate();
                    PerformActionCompleted(new ActionResultEventArgs(true));
                    keyEventArgs.Handled = true;
                }
                else if (this.status == ArcEditingStatus.Moving)
                {
                    PerformActionCompleted(new ActionResultEventArgs(true));
                    keyEventArgs.Handled = true;
                }
                this.status = ArcEditingStatus.None;
                IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);
                IActionReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
            }
            else if (keyEventArgs.KeyCode == Keys.ShiftKey)
            {
                // Each Shift key-down flips the flag rather than tracking whether the key is held.
                // KeyUp does nothing, so the flag stays until the next Shift press or the next
                // angle drag.
                this.shitfDown = !this.shitfDown;
                IActionReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
                keyEventArgs.Handled = true;
            }
            else
            {
                // Any other key goes to the base class's Nudge with the edited arc.
                this.Nudge(keyEventArgs, this.EditingArc);
            }
        }

        /// <summary>Performs key ups within the action</summary>
        /// <param name="keyEventArgs">The key event argument.</param>
        public override void KeyUp(CanvasKeyEventArgs keyEventArgs)
        {
        }

        /// <summary>Performs mouse downs within the action</summary>
        /// <param name="mouseEventArgs">The mouse event argument</param>
        public override void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }
            GsiPoint gsiPoint = null;
            // Only a left press on an editable arc starts anything. A press while a drag is
            // already running is just marked handled.
            if (status != ArcEditingStatus.Finished && IsShapeEditable(editingArc) && mouseEventArgs.Button == MouseButtons.Left)
            {
                if (status == ArcEditingStatus.None)
                {
                    // Hit-testing order: rotation knob, center, start point, start arrow, end
                    // point, end arrow, midpoint, radius arrow, then the arc body. Where hotspots
                    // overlap, the first match wins.
                    if (this.CanRotate(mouseEventArgs))
                    {
                        status = ArcEditingStatus.Rotating;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, HotSpotLocation(ArcEditingStatus.Center)))
                    {
                        status = ArcEditingStatus.Center;
                        gsiPoint = HotSpotLocation(ArcEditingStatus.Center);
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, HotSpotLocation(ArcEditingStatus.StartPoint)) && canProceedComplexEditing)
                    {
                        status = ArcEditingStatus.StartPoint;
                        gsiPoint = HotSpotLocation(ArcEditingStatus.StartPoint);
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, HotSpotLocation(ArcEditingStatus.StartAngle)) && canProceedComplexEditing)
                    {
                        status = ArcEditingStatus.StartAngle;
                        // For the angle arrows, the cursor is placed on the start or end point
                        // itself rather than on the arrow, and the Shift flip is cleared.
                        gsiPoint = HotSpotLocation(ArcEditingStatus.StartPoint);
                        shitfDown = false;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, HotSpotLocation(ArcEditingStatus.EndPoint)) && canProceedComplexEditing)
                    {
                        status = ArcEditingStatus.EndPoint;
                        gsiPoint = HotSpotLocation(ArcEditingStatus.EndPoint);
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, HotSpotLocation(ArcEditingStatus.EndAngle)) && canProceedComplexEditing)
                    {
                        status = ArcEditingStatus.EndAngle;
                        gsiPoint = HotSpotLocation(ArcEditingStatus.EndPoint);
                        shitfDown = false;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, HotSpotLocation(ArcEditingStatus.MidPoint)) && canProceedComplexEditing)
                    {
                        status = ArcEditingStatus.MidPoint;
                        gsiPoint = HotSpotLocation(ArcEditingStatus.MidPoint);
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, HotSpotLocation(ArcEditingStatus.Radius)))
                    {
                        status = ArcEditingStatus.Radius;
                        // The radius drag starts with the cursor on the arc's midpoint.
                        gsiPoint = HotSpotLocation(ArcEditingStatus.MidPoint);
                    }
                    else if (OnShape(mouseEventArgs.X, mouseEventArgs.Y))
                    {
                        this.status = ArcEditingStatus.Moving;
                        this.movingStartedPoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
                        this.movingCurrentPoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
                    }
                    else
                    {
                        status = ArcEditingStatus.None;
                    }
                    // Hotspot drags move the cursor onto gsiPoint and push the matching
                    // sub-action; body moves and rotation need no sub-action.
                    if (status != ArcEditingStatus.None && status != ArcEditingStatus.Moving && status != ArcEditingStatus.Rotating)
                    {
                        IActionReceiver.SetCursorPosition(gsiPoint.X, gsiPoint.Y);
                        if (this.status == ArcEditingStatus.StartAngle)
                        {
                            // The angle sub-action is built around the arc center, with a second
                            // point one unit along +x.
                            var start = new GsiPoint(editingArc.CenterPoint.X, editingArc.CenterPoint.Y);
                            angleGetting = IActionReceiver.CreateAngleGettingAction();
                            angleGetting.ActionCompleted += angleGetting_ActionCompleted;
                            IActionReceiver.PushAction(angleGetting);
                            angleGetting.Initialize(IActionReceiver, start, new GsiPoint(start.X + 1f, start.Y));
                        }
                        else if (this.status == ArcEditingStatus.EndAngle)
                        {
                            var start = new GsiPoint(editingArc.CenterPoint.X, editingArc.CenterPoint.Y);
                            angleGetting = IActionReceiver.CreateAngleGettingAction();
                            angleGetting.ActionCompleted += angleGetting_ActionCompleted;
                            IActionReceiver.PushAction(angleGetting);
                            angleGetting.Initialize(IActionReceiver, start, new GsiPoint(start.X + 1f, start.Y));
                        }
                        else
                        {
                            pointGetting = IActionReceiver.CreatePointGettingAction();
                            pointGetting.ActionCompleted += pointGetting_ActionCompleted;
                            IActionReceiver.PushAction(pointGetting);
                            pointGetting.Initialize(IActionReceiver, editingArc.CenterPoint.Clone());
                        }
                    }
                }
                mouseEventArgs.Handled = status != ArcEditingStatus.None;
            }
            else if (status == ArcEditingStatus.Finished)
            {
                status = ArcEditingStatus.None;
                mouseEventArgs.Handled = true;
            }
        }

        /// <summary>Performs mouse moves within the action</summary>
        /// <param name="mouseEventArgs">The mouse event argument</param>
        public override void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }
            // During a body drag only the current point is recorded; the arc itself changes at
            // MouseUp.
            if (status == ArcEditingStatus.Moving)
            {
                movingCurrentPoint.Copy(mouseEventArgs.X, mouseEventArgs.Y);
            }
            // && binds tighter than ||. So the Moving cursor shows when editing is allowed and the
            // idle cursor is over the body but off every hotspot, or whenever a body drag is
            // running.
            if (IActionReceiver.Environment.AllowEditing && status == ArcEditingStatus.None && OnShape(mouseEventArgs.X, mouseEventArgs.Y) && !OnHotspots(mouseEventArgs.X, mouseEventArgs.Y) || status == ArcEditingStatus.Moving)
            {
                IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Moving);
            }
            else
            {
                IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);
            }
            // Every move is consumed, and the action layers repaint so Draw can refresh the
            // preview.
            mouseEventArgs.Handled = true;
            IActionReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
        }

        /// <summary>Performs mouse ups within the action</summary>
        /// <param name="mouseEventArgs">The mouse event argument</param>
        public override void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }
            // A body drag ends here. The offset is taken from the release position and the arc
            // moves under an Arc Move undo token. Status returns straight to None rather than
            // Finished, so the next press is handled normally.
            if (status == ArcEditingStatus.Moving)
            {
                status = ArcEditingStatus.None;
                var dx = mouseEventArgs.X - movingStartedPoint.X;
                var dy = mouseEventArgs.Y - movingStartedPoint.Y;
                var shape = editingArc.Clone();
                var newToken = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Arc Move");
                EditingArc.Move(dx, dy);
                IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                PerformActionCompleted();
                IActionReceiver.ShapePropertyChanged(editingArc);
                var cmd = CreateShapePropertyChangedCmd(shape, editingArc);
                newToken.AddCommand(cmd);
                IActionReceiver.UndoRedoStack.ReturnToken(newToken);
            }
        }
        
        /// <summary>Handles wheels within the action</summary>
        /// <param name="mouseEventArgs">The mouse event argument</param>
        public override void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
        {
            // Intetionally not handled the mouse wheel by this action
        }

        /// <summary>Called when the action is being terminated by user</summary>
        public override void Terminate()
        {
            // Stops whichever sub-action status shows to be running, then reports a completion
            // with ActionResultEventArgs(true, false) and repaints the shape layers.
            if (this.status == ArcEditingStatus.StartAngle || this.status == ArcEditingStatus.EndAngle)
            {
                this.angleGetting.Terminate();
            }
            else if (this.status == ArcEditingStatus.StartPoint || this.status == ArcEditingStatus.EndPoint || this.status == ArcEditingStatus.Center || this.status == ArcEditingStatus.MidPoint || this.status == ArcEditingStatus.Radius)
            {
                this.pointGetting.Terminate();
            }
            this.status = ArcEditingStatus.None;
            IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);
            PerformActionCompleted(new ActionResultEventArgs(true, false));
            IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);
            IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
        }
        #endregion
        #region Stuctures

        /// <summary>
        /// The single bits from Center to Radius double as hotspot ids, so MoveHotsSpots,
        /// DrawMultipleEditing and DrawMultipleSelectedHotspots can OR the selected ids into one
        /// set. Rotating is 257, the Finished and Center bits together. The status field is
        /// compared only with == and !=, so Rotating still acts as a state of its own.
        /// </summary>
        private enum ArcEditingStatus
        {
            None = 0,
            Center = 1,
            StartPoint = 2,
            StartAngle = 4,
            EndPoint = 8,
            EndAngle = 16,
            MidPoint = 32,
            Radius = 64,
            Moving = 128,
            Finished = 256,
            Rotating = 257,
        }
        #endregion
    }
}
