/*
 * Drives interactive editing of one elliptical arc on a canvas: its center, the four ends of its
 * two axes, its start and end points, whole-shape dragging and rotation. A left press on a hotspot
 * sets editingState and pushes a length, angle or point sub-action onto IActionReceiver. That
 * sub-action's completion handler applies the acquired value, wraps a before/after shape command
 * in an undo token and sets JustFinished. While a sub-action or drag is live, Draw and MouseMove
 * read editingState and the sub-action's current value to paint a preview. A second path, driven
 * by SelectedHotspots, moves and previews hotspots by an offset and adds undo commands to a
 * caller's list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Gsi.Framework.Shapes;
using Gsi.Framework.Util;
using Gsi.Framework.UndoRedo;

using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.ControlCanvas.GettingAction;
using ZalmeFen.Controls.ControlCanvas.Interface;

namespace ZalmeFen.Controls.ControlCanvas.Editor
{
    /// <summary>
    /// Most members dereference editingEllipticalArc, so EditingEllipticalArc must be assigned
    /// before input or drawing calls reach this action. editingState is the one switch that decides
    /// which sub-action is live, which hotspot is highlighted and how Draw previews. JustFinished
    /// marks a committed edit until the next mouse press clears it.
    /// </summary>
    public class EllipticalArcEditingAction : ShapeEditingAction
    {
        #region Private Fields

        /// <summary>
        /// The arc being edited. The completion handlers, MoveHotsSpots, MoveShape, MouseUp,
        /// RotationCompleted and RotateShape change it in place; the preview methods only read it.
        /// </summary>
        private GsiEllipticalArc editingEllipticalArc;
        /// <summary>
        /// Current interaction phase. None means idle and ready for a hotspot press. The quadrant
        /// states, StartAngle, EndAngle and Center mean a sub-action is pushed. Moving is a body
        /// drag, Rotating hands drawing to the rotation hotspots, and JustFinished follows a commit
        /// and swallows the next press.
        /// </summary>
        private EllipticalArcEditingState editingState;
        /// <summary>
        /// Live sub-actions, recreated each time their hotspot is pressed or an input is refused.
        /// Each is read only while editingState names its hotspot; for example, Draw reads
        /// lengthGetting.AcquiredLength only in the four quadrant states and
        /// angleGetting.AcquiredAngle only in StartAngle and EndAngle.
        /// </summary>
        private LengthGettingAction lengthGetting;
        private AngleGettingAction angleGetting;
        /// <summary>
        /// Used only for the Center hotspot; its completion handler writes AcquiredPoint into
        /// CenterPoint.
        /// </summary>
        private PointGettingAction pointGetting;
        /// <summary>
        /// Canvas positions where a body or center drag began and where the mouse is now. MouseDown
        /// creates both, MouseMove updates the current one, and Draw offsets the previewed center
        /// by their difference.
        /// </summary>
        private GsiPoint movingStartedPoint;
        private GsiPoint movingCurrentPoint;
        /// <summary>
        /// Canvas position of the arc's end point, which EditStartAngle uses as the fixed end
        /// direction while the start moves. MouseDown resets it and then stores the computed end
        /// point. The StartAngle branches of MoveHotsSpots and DrawMultipleEditing overwrite it
        /// with their own copy of the end point before they call EditStartAngle.
        /// </summary>
        private GsiPoint ending;

        #endregion

        #region Constructors

        /// <summary>
        /// Starts idle. No arc or sub-action exists yet, so EditingEllipticalArc has to be assigned
        /// before input arrives.
        /// </summary>
        public EllipticalArcEditingAction()
            : base()
        {
            editingState = EllipticalArcEditingState.None;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Plain accessor for the arc under edit. Assigning a different arc leaves editingState and
        /// any pushed sub-action as they are.
        /// </summary>
        public GsiEllipticalArc EditingEllipticalArc
        {
            get
            {
                return editingEllipticalArc;
            }
            set
            {
                editingEllipticalArc = value;
            }
        }

        #region Operation Objects

        /// <summary>
        /// Point that RotationCompleted rotates about: the arc's BasePoint, converted to a GsiPoint
        /// and cloned.
        /// </summary>
        protected override GsiPoint RotationRefPoint
        {
            get
            {
                return editingEllipticalArc.BasePoint.ToGsiPoint().Clone();
            }
        }

        /// <summary>
        /// Returns the same BasePoint-derived point as RotationRefPoint.
        /// </summary>
        public override GsiPoint RotationPoint
        {
            get
            {
                return editingEllipticalArc.BasePoint.ToGsiPoint().Clone();
            }
        }

        /// <summary>
        /// Always true, so RotateShape's guard depends only on IsShapeEditable.
        /// </summary>
        public override bool ShapeRotatable
        {
            get
            {
                return true;
            }
        }
        #endregion
        #endregion

        #region Private Event Handlers for Getting Actions

        /// <summary>
        /// Completion handler for the axis-length sub-action started from a quadrant hotspot. It
        /// pops the sub-action and, unless input was terminated, turns AcquiredLength into new axis
        /// values for the quadrant named by editingState. An accepted result is committed with undo
        /// and ends in JustFinished. A refused one restarts length input along the same axis
        /// direction.
        /// </summary>
        void lengthtGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            // Removed before anything else, so the restart branch below can push a fresh
            // sub-action in its place.
            IActionReceiver.RemoveAction(lengthGetting);

            // Snapshot of the arc before any change. It becomes the 'before' side of the undo
            // command.
            GsiShape undoBackup = editingEllipticalArc.Clone();

            // On termination nothing is changed and editingState keeps its quadrant value. KeyDown
            // and Terminate set it back to None themselves after they terminate the sub-action.
            if (args.TerminationOccurred)
            {
                return;
            }
            else
            {
                ActionToken undoActionToken = null;
                // Current minor axis length, which stays fixed when a major-axis hotspot changes
                // MajorLength. Example: MajorLength 10 and RatioMinorMajor 0.5 give 5.
                float minorLength = editingEllipticalArc.RatioMinorMajor * editingEllipticalArc.MajorLength;

                bool validEditing = false;
                float newMajorLength = 0.0f;
                float newRatioMinorMajor = 0.0f;

                switch (editingState)
                {
                    // The first and third quadrant hotspots sit on the major axis. AcquiredLength
                    // becomes MajorLength, and the ratio is recomputed so the minor length does
                    // not change. Example: minor 5 and an acquired length of 20 give a ratio of
                    // 0.25, still a minor length of 5.
                    case EllipticalArcEditingState.FirstQuadrant:
                        newMajorLength = lengthGetting.AcquiredLength;
                        newRatioMinorMajor = minorLength / lengthGetting.AcquiredLength;
                        // Refuses a zero major length and any ratio of zero or below. While the
                        // minor length is positive, this also refuses a negative length.
                        if (newMajorLength != 0.0f && newRatioMinorMajor > 0.0f)
                        {
                            validEditing = true;
                            // The undo token is issued only after the values pass, so a refused
                            // length never opens a token.
                            undoActionToken = IActionReceiver.UndoRedoStack.IssueNewToken(
                                IActionReceiver.CanvasId,
                                "Elliptical Arc Property Change");

                            editingEllipticalArc.MajorLength = newMajorLength;
                            editingEllipticalArc.RatioMinorMajor = newRatioMinorMajor;

                            IActionReceiver.ShapePropertyChanged(editingEllipticalArc);
                        }
                        break;

                    // The second and fourth quadrant hotspots sit on the minor axis, so only the
                    // ratio changes, to AcquiredLength over MajorLength. Example: major 10 and an
                    // acquired length of 4 give ratio 0.4, a minor length of 4.
                    case EllipticalArcEditingState.SecondQuadrant:
                        newRatioMinorMajor = lengthGetting.AcquiredLength / editingEllipticalArc.MajorLength;
                        // A ratio of zero or below is refused. With a positive MajorLength, this
                        // refuses any length that is not positive.
                        if (newRatioMinorMajor > 0.0f)
                        {
                            validEditing = true;
                            undoActionToken = IActionReceiver.UndoRedoStack.IssueNewToken(
                                IActionReceiver.CanvasId,
                                "Elliptical Arc Property Change");

                            editingEllipticalArc.RatioMinorMajor = newRatioMinorMajor;

                            IActionReceiver.ShapePropertyChanged(editingEllipticalArc);
                        }
                        break;

                    // Same rule as the first quadrant. The opposite end of the major axis changes
                    // the same MajorLength.
                    case EllipticalArcEditingState.ThirdQuadrant:
                        newMajorLength = lengthGetting.AcquiredLength;
                        newRatioMinorMajor = minorLength / lengthGetting.AcquiredLength;
                        if (newMajorLength != 0.0f && newRatioMinorMajor > 0.0f)
                        {
                            validEditing = true;
                            undoActionToken = IActionReceiver.UndoRedoStack.IssueNewToken(
                                IActionReceiver.CanvasId,
                                "Elliptical Arc Property Change");

                            editingEllipticalArc.MajorLength = newMajorLength;
                            editingEllipticalArc.RatioMinorMajor = newRatioMinorMajor;

                            IActionReceiver.ShapePropertyChanged(editingEllipticalArc);
                        }
                        break;

                    // Same rule as the second quadrant, from the other end of the minor axis.
                    case EllipticalArcEditingState.FourthQuadrant:
                        newRatioMinorMajor = lengthGetting.AcquiredLength / editingEllipticalArc.MajorLength;
                        if (newRatioMinorMajor > 0.0f)
                        {
                            validEditing = true;
                            undoActionToken = IActionReceiver.UndoRedoStack.IssueNewToken(
                                IActionReceiver.CanvasId,
                                "Elliptical Arc Property Change");

                            editingEllipticalArc.RatioMinorMajor = newRatioMinorMajor;

                            IActionReceiver.ShapePropertyChanged(editingEllipticalArc);
                        }
                        break;
                }

                // validEditing and a token are set together inside each accepting case, so this is
                // true exactly when a case accepted the length.
                if (validEditing && undoActionToken != null)
                {
                    // JustFinished keeps Draw on the idle rendering and makes the next MouseDown
                    // only reset the state.
                    editingState = EllipticalArcEditingState.JustFinished;

                    // Completion is reported before the undo token is filled and handed back.
                    PerformActionCompleted();

                    // Save the undo action token
                    IActionReceiver.ShapePropertyChanged(editingEllipticalArc);

                    // The command pairs the pre-edit clone with the edited arc. It goes into the
                    // token issued above, and ReturnToken hands the token back to UndoRedoStack.
                    ICommand cmd = CreateShapePropertyChangedCmd(undoBackup, editingEllipticalArc);
                    undoActionToken.AddCommand(cmd);
                    IActionReceiver.UndoRedoStack.ReturnToken(undoActionToken);

                    // The shape layers are repainted because the stored arc changed.
                    IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                }
                else
                {
                    // Refused length: a new length sub-action is created and pushed, measured from
                    // CenterPoint along the same hotspot direction MouseDown used, with
                    // ValidateAxisLength attached again. editingState stays on the quadrant, so
                    // the next completion comes back here.
                    float axisAngle = editingEllipticalArc.AxisAngle;

                    lengthGetting = IActionReceiver.CreateLengthGettingAction();
                    // The new instance is subscribed to this same handler, so refusals repeat
                    // until a valid length or a termination arrives.
                    lengthGetting.ActionCompleted += lengthtGetting_ActionCompleted;
                    EventHandler<LengthValidationEventArgs> handlerForValidation =
                        new EventHandler<LengthValidationEventArgs>(ValidateAxisLength);
                    // Pushed before Initialize, in the same order MouseDown uses.
                    IActionReceiver.PushAction(lengthGetting);

                    // The direction offsets match the hotspot positions: none for the first
                    // quadrant, +π/2 for the second, +π for the third and +3π/2 for the fourth.
                    if (editingState == EllipticalArcEditingState.FirstQuadrant)
                    {
                        lengthGetting.Initialize(
                            IActionReceiver,
                            editingEllipticalArc.CenterPoint, axisAngle, true, handlerForValidation);
                    }
                    else if (editingState == EllipticalArcEditingState.SecondQuadrant)
                    {
                        lengthGetting.Initialize(
                            IActionReceiver,
                            editingEllipticalArc.CenterPoint, axisAngle + (float)(Math.PI / 2.0), true, handlerForValidation);
                    }
                    else if (editingState == EllipticalArcEditingState.ThirdQuadrant)
                    {
                        lengthGetting.Initialize(
                            IActionReceiver,
                            editingEllipticalArc.CenterPoint, axisAngle + (float)Math.PI, true, handlerForValidation);
                    }
                    else if (editingState == EllipticalArcEditingState.FourthQuadrant)
                    {
                        lengthGetting.Initialize(
                            IActionReceiver,
                            editingEllipticalArc.CenterPoint, axisAngle + (float)(Math.PI * 1.5), true, handlerForValidation);
                    }
                }
            }
        }

        /// <summary>
        /// Completion handler for the start or end angle sub-action. AcquiredAngle is a direction
        /// seen from the center. EditStartAngle or EditEndAngle turns it into a start and sweep
        /// relative to the axis, and these are converted from direction angles to the ellipse's
        /// parametric angles before being stored. A refused result pushes a fresh angle sub-action
        /// instead of finishing.
        /// </summary>
        void angleGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            IActionReceiver.RemoveAction(angleGetting);

            // Pre-edit snapshot for the undo command, taken before the termination check as in the
            // length handler.
            GsiShape undoBackup = editingEllipticalArc.Clone();

            // Termination changes nothing and leaves editingState as it is.
            if (args.TerminationOccurred)
            {
                return;
            }
            else
            {
                ActionToken undoActionToken = null;
                // Locals are seeded with the stored values. The edit helpers overwrite them
                // through ref only when they accept the angle.
                float startAngle = editingEllipticalArc.StartAngle;
                float sweepAngle = editingEllipticalArc.SweepAngle;
                float axisAngle = editingEllipticalArc.AxisAngle;

                bool validEditing = false;

                // Any state other than StartAngle is handled as an end-angle edit.
                if (editingState == EllipticalArcEditingState.StartAngle)
                {
                    // EditStartAngle keeps the end direction stored in ending fixed. It returns
                    // false when the resulting sweep would be zero.
                    validEditing = EditStartAngle(angleGetting.AcquiredAngle, ref startAngle, ref sweepAngle, ref axisAngle);

                    if (validEditing)
                    {
                        float ratioMinorMajor = editingEllipticalArc.RatioMinorMajor;

                        // A zero ratio would send every angle with a non-zero sine to ±π/2 in the
                        // conversion below. Substituting 1 makes the conversion return the
                        // direction angle unchanged.
                        if (ratioMinorMajor == 0.0f)
                        {
                            ratioMinorMajor = 1.0f;
                        }

                        // Converts a direction angle θ, relative to the axis, into the parametric
                        // angle t of the ellipse point in that direction. For major a and minor b,
                        // tan t = tan θ · a/b, and atan2(sin θ, cos θ · ratio) gives t in the
                        // correct quadrant. Example: θ = π/4 with ratio 0.5 gives atan2(0.707,
                        // 0.354) ≈ 1.107.
                        float newStartAngle = (float)Math.Atan2(
                            Math.Sin(startAngle),
                            Math.Cos(startAngle) * ratioMinorMajor);

                        // The end direction is start plus sweep, converted in the same way.
                        float newTerminalAngle = (float)Math.Atan2(
                            Math.Sin(sweepAngle + startAngle),
                            Math.Cos(sweepAngle + startAngle) * ratioMinorMajor);

                        // atan2 returns values in (-π, π], so the terminal angle is shifted by
                        // whole turns until it lies on the sweep's side of the start: at or above
                        // it for a positive sweep, at or below it otherwise. Example: start 2.5
                        // and terminal -2.9 with a positive sweep take one turn to 3.383, a sweep
                        // of about 0.883.
                        if (sweepAngle > 0.0f)
                        {
                            while (newTerminalAngle < newStartAngle)
                            {
                                newTerminalAngle += (float)(Math.PI * 2.0);
                            }
                        }
                        else
                        {
                            while (newTerminalAngle > newStartAngle)
                            {
                                newTerminalAngle -= (float)(Math.PI * 2.0);
                            }
                        }

                        float newSweepAngle = newTerminalAngle - newStartAngle;

                        // The token is issued only when this difference is non-zero. Otherwise
                        // validEditing is cleared and the angle is asked for again below.
                        if (newTerminalAngle - startAngle != 0)
                        {
                            undoActionToken = IActionReceiver.UndoRedoStack.IssueNewToken(
                                IActionReceiver.CanvasId,
                                "Elliptical Arc Property Change");

                            validEditing = true;

                            // Start and sweep are written together, so both hold the converted
                            // parametric values.
                            editingEllipticalArc.StartAngle = newStartAngle;
                            editingEllipticalArc.SweepAngle = newSweepAngle;
                        }
                        else
                        {
                            validEditing = false;
                        }
                    }
                }
                else
                {
                    // EditEndAngle keeps the start fixed and returns only a new sweep, through its
                    // ref parameter. False means the sweep would be zero.
                    validEditing = EditEndAngle(angleGetting.AcquiredAngle, startAngle, ref sweepAngle, ref axisAngle);

                    if (validEditing)
                    {
                        float ratioMinorMajor = editingEllipticalArc.RatioMinorMajor;

                        if (ratioMinorMajor == 0.0f)
                        {
                            ratioMinorMajor = 1.0f;
                        }

                        // sweep plus start is the new end direction relative to the axis,
                        // converted to a parametric angle like the start above. Example: start 0,
                        // sweep π/4 and ratio 0.5 give about 1.107.
                        float newTerminalAngle = (float)Math.Atan2(
                            Math.Sin(sweepAngle + startAngle),
                            Math.Cos(sweepAngle + startAngle) * ratioMinorMajor);

                        // Wrapped against the stored start, so the resulting sweep keeps the sign
                        // of the direction sweep.
                        if (sweepAngle > 0.0f)
                        {
                            while (newTerminalAngle < startAngle)
                            {
                                newTerminalAngle += (float)(Math.PI * 2.0);
                            }
                        }
                        else
                        {
                            while (newTerminalAngle > startAngle)
                            {
                                newTerminalAngle -= (float)(Math.PI * 2.0);
                            }
                        }

                        float newSweepAngle = newTerminalAngle - startAngle;

                        // A zero sweep opens no token and leads to a new angle request.
                        if (newSweepAngle != 0.0f)
                        {
                            undoActionToken = IActionReceiver.UndoRedoStack.IssueNewToken(
                                IActionReceiver.CanvasId,
                                "Elliptical Arc Property Change");

                            validEditing = true;

                            // StartAngle is written back unchanged alongside the new sweep.
                            editingEllipticalArc.StartAngle = startAngle;
                            editingEllipticalArc.SweepAngle = newSweepAngle;
                        }
                        else
                        {
                            validEditing = false;
                        }
                    }
                }

                // True only when one of the branches above accepted the angle and issued a token.
                if (validEditing && undoActionToken != null)
                {
                    // act as if edit operation has been completed
                    PerformActionCompleted();

                    // Save the undo action token
                    IActionReceiver.ShapePropertyChanged(EditingEllipticalArc);

                    // Undo command from the pre-edit clone to the edited arc, returned to
                    // UndoRedoStack inside its token.
                    ICommand cmd = CreateShapePropertyChangedCmd(undoBackup, editingEllipticalArc);
                    undoActionToken.AddCommand(cmd);
                    IActionReceiver.UndoRedoStack.ReturnToken(undoActionToken);

                    // Ends the edit. As in the length handler, this puts Draw back on the idle
                    // view until the next press clears the state.
                    editingState = EllipticalArcEditingState.JustFinished;

                    IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                }
                else
                {
                    // Retry path: editingState stays StartAngle or EndAngle, so the new
                    // sub-action's completion comes back here and MouseDown keeps ignoring
                    // presses.
                    GsiPoint center = editingEllipticalArc.CenterPoint;

                    // Angle getting again, because the editing was refused
                    angleGetting = IActionReceiver.CreateAngleGettingAction();
                    angleGetting.ActionCompleted += angleGetting_ActionCompleted;
                    IActionReceiver.PushAction(angleGetting);
                    // Initialized as in MouseDown, with the center and a reference point one unit
                    // along +X from it.
                    angleGetting.Initialize(
                        IActionReceiver,
                        center, new GsiPoint(center.X + 1.0f, center.Y));
                }
            }
        }

        /// <summary>
        /// Completion handler for the Center hotspot's point sub-action. Unless input was
        /// terminated, it moves the center to AcquiredPoint and records the change in an undo
        /// token. In both cases it sets JustFinished and repaints the shape layers.
        /// </summary>
        void pointGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            IActionReceiver.RemoveAction(pointGetting);

            //This is necessary to to the same as the base ShapeEditingAction,
            //since after the editing the client dirty flag should be set.
            GsiShape undoBackup = ((GsiShape)editingEllipticalArc).Clone();

            // A point is committed without validation, so each completion that was not terminated
            // becomes one undo entry.
            if (!args.TerminationOccurred)
            {
                ActionToken undoActionToken = IActionReceiver.UndoRedoStack.IssueNewToken(
                    IActionReceiver.CanvasId, "Elliptical Arc Property Change");
                // Only CenterPoint is assigned; axes and angles are not touched.
                editingEllipticalArc.CenterPoint = pointGetting.AcquiredPoint;

                PerformActionCompleted();

                // Save the undo action token
                IActionReceiver.ShapePropertyChanged(EditingEllipticalArc);

                ICommand shapeSizeChangedCmd =
                    CreateShapePropertyChangedCmd(undoBackup, editingEllipticalArc);
                undoActionToken.AddCommand(shapeSizeChangedCmd);
                IActionReceiver.UndoRedoStack.ReturnToken(undoActionToken);
            }

            // Unlike the length and angle handlers, a termination also ends in JustFinished here.
            editingState = EllipticalArcEditingState.JustFinished;

            IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
            return;
        }
        #endregion

        #region Other Private Methods
        /// <summary>
        /// Computes a new start and sweep, relative to the axis, for a start point moved to
        /// direction angle, while the end direction given by the ending field stays fixed. The
        /// start is shifted by whole turns so the sweep keeps the sign of the incoming sweep. Start
        /// and sweep are written back only when the sweep is non-zero, which the return value
        /// reports; axisAngle is read but not assigned. Example: axis 0, end direction π/2, new
        /// direction 0.5 and a positive sweep give start 0.5 and sweep about 1.071.
        /// </summary>
        private bool EditStartAngle(float angle, ref float start, ref float sweep, ref float axisAngle)
        {
            bool validEditing = false;

            float startAngle = start;
            float sweepAngle = sweep;
            // Direction from the center to the stored end point. ending must hold the current end
            // point before this runs; MouseDown and the StartAngle branches of MoveHotsSpots and
            // DrawMultipleEditing set it.
            float terminalAngle = editingEllipticalArc.CenterPoint.DirectionAngleTo(this.ending);

            // Folds the end direction down until it is at most π.
            while (terminalAngle > Math.PI)
            {
                terminalAngle = (float)(terminalAngle - Math.PI * 2.0);
            }

            // Folds the new direction into [-π, π]. Example: 4.0 becomes about -2.283.
            while (angle > Math.PI)
            {
                angle = (float)(angle - Math.PI * 2.0);
            }
            while (angle < -Math.PI)
            {
                angle = (float)(angle + Math.PI * 2.0);
            }

            // For a sweep that is not negative, the start is angle minus axis, and whole turns are
            // taken off until it is no longer above the terminal, so the sweep comes out
            // non-negative.
            if (sweepAngle >= 0)
            {
                startAngle = angle - axisAngle;
                terminalAngle -= axisAngle;

                while (startAngle > terminalAngle)
                {
                    startAngle -= (float)(Math.PI * 2.0f);
                }

                sweepAngle = terminalAngle - startAngle;
            }
            else
            {
                // Mirror case for a negative sweep: the start is raised by whole turns until it is
                // not below the terminal, so the sweep comes out non-positive.
                startAngle = angle - axisAngle;
                terminalAngle -= axisAngle;

                while (startAngle < terminalAngle)
                {
                    startAngle += (float)(Math.PI * 2.0f);
                }

                sweepAngle = terminalAngle - startAngle;
            }

            // A zero sweep is refused, and start and sweep keep the values passed in.
            if (sweepAngle != 0)
            {
                validEditing = true;

                start = startAngle;
                sweep = sweepAngle;
            }

            return validEditing;
        }

        /// <summary>
        /// Computes the sweep from the stored start to a new end direction angle, keeping the
        /// sweep's sign. The start relative to the axis becomes an absolute angle by adding
        /// axisAngle and passing through MathUtil.GetAngleInZeroTo2PI, and the new direction is
        /// then shifted by whole turns to the correct side of it. Only sweepAngle reaches the
        /// caller: startAngle is a value parameter and axisAngle is not assigned. Returns false,
        /// with sweepAngle as it was, when the sweep is zero.
        /// </summary>
        private static bool EditEndAngle(float angle, float startAngle, ref float sweepAngle, ref float axisAngle)
        {
            bool validEditing = false;

            float newStartAngle = startAngle;
            float newSweepAngle = sweepAngle;

            // Folds the new direction into [-π, π] before it is compared with the start.
            while (angle > Math.PI)
            {
                angle = (float)(angle - Math.PI * 2.0);
            }
            while (angle < -Math.PI)
            {
                angle = (float)(angle + Math.PI * 2.0);
            }

            newStartAngle += axisAngle;

            newStartAngle = MathUtil.GetAngleInZeroTo2PI(newStartAngle);

            // For a sweep that is not negative, the end is raised by whole turns until it is not
            // below the start, giving a non-negative sweep. The other branch lowers it until it is
            // not above, giving a non-positive sweep.
            if (sweepAngle >= 0.0f)
            {
                while (angle < newStartAngle)
                {
                    angle += (float)(Math.PI * 2.0f);
                }

                newSweepAngle = angle - newStartAngle;
            }
            else
            {
                while (angle > newStartAngle)
                {
                    angle -= (float)(Math.PI * 2.0f);
                }

                newSweepAngle = angle - newStartAngle;
            }

            if (newSweepAngle != 0)
            {
                validEditing = true;

                startAngle = newStartAngle;
                sweepAngle = newSweepAngle;
            }

            return validEditing;
        }

        /// <summary>
        /// Paints the editable hotspots from the arc's stored values: the center and the four axis
        /// ends as points, and arrows at the start and end points. Hotspot size is HotspotPixelSize
        /// converted to canvas units.
        /// </summary>
        private void DrawHotSpots(IShapeDraw graphics)
        {
            int selectedHotspotColor = IActionReceiver.Environment.EditingSelectedHotspotColor;
            int hotspotColor = IActionReceiver.Environment.EditableHotspotColor;
            float pickRadius =
                IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize);
            float arrowAngle = 0.0f;

            float startAngle = this.editingEllipticalArc.StartAngle;
            float sweepAngle = this.editingEllipticalArc.SweepAngle;
            float axisAngle = this.editingEllipticalArc.AxisAngle;
            GsiPoint center = this.editingEllipticalArc.CenterPoint;
            float majorLength = this.editingEllipticalArc.MajorLength;
            float minorLength = this.editingEllipticalArc.RatioMinorMajor * majorLength;

            // Axis ends: p1 and p3 lie MajorLength along the axis direction and its opposite, and
            // p2 and p4 lie the minor length at 90° and 270° from it. Example: center (0,0), major
            // 10, ratio 0.5 and axis 0 give (10,0), (0,5), (-10,0) and (0,-5).
            GsiPoint p1 = new GsiPoint(
                (float)(center.X + majorLength * Math.Cos(axisAngle)),
                (float)(center.Y + majorLength * Math.Sin(axisAngle)));
            GsiPoint p2 = new GsiPoint(
                (float)(center.X - minorLength * Math.Sin(axisAngle)),
                (float)(center.Y + minorLength * Math.Cos(axisAngle)));
            GsiPoint p3 = new GsiPoint(
                (float)(center.X - majorLength * Math.Cos(axisAngle)),
                (float)(center.Y - majorLength * Math.Sin(axisAngle)));
            GsiPoint p4 = new GsiPoint(
                (float)(center.X + minorLength * Math.Sin(axisAngle)),
                (float)(center.Y - minorLength * Math.Cos(axisAngle)));

            // Start and end points use the parametric form: center, plus a·cos t along the axis,
            // plus b·sin t across it, rotated by the axis angle. With the example above, start 0
            // and sweep π/2 put the start at (10,0) and the end at (0,5), on top of p1 and p2.
            double sx = center.X + majorLength * Math.Cos(startAngle) * Math.Cos(axisAngle)
                    - minorLength * Math.Sin(startAngle) * Math.Sin(axisAngle);
            double sy = center.Y + majorLength * Math.Cos(startAngle) * Math.Sin(axisAngle)
                    + minorLength * Math.Sin(startAngle) * Math.Cos(axisAngle); ;
            double ex = center.X + majorLength * Math.Cos(startAngle + sweepAngle) * Math.Cos(axisAngle)
                    - minorLength * Math.Sin(startAngle + sweepAngle) * Math.Sin(axisAngle);
            double ey = center.Y + majorLength * Math.Cos(startAngle + sweepAngle) * Math.Sin(axisAngle)
                    + minorLength * Math.Sin(startAngle + sweepAngle) * Math.Cos(axisAngle);
            GsiPoint start = new GsiPoint((float)sx, (float)sy);
            GsiPoint end = new GsiPoint((float)ex, (float)ey);

            // Each hotspot compares editingState with its own state. The seven states differ, so
            // at most one hotspot gets the selected color.
            int drawColor = editingState == EllipticalArcEditingState.FirstQuadrant ?
                selectedHotspotColor : hotspotColor;
            graphics.DrawEditableHotspot(p1, pickRadius, drawColor);

            drawColor = editingState == EllipticalArcEditingState.SecondQuadrant ?
                selectedHotspotColor : hotspotColor;
            graphics.DrawEditableHotspot(p2, pickRadius, drawColor);

            drawColor = editingState == EllipticalArcEditingState.ThirdQuadrant ?
                selectedHotspotColor : hotspotColor;
            graphics.DrawEditableHotspot(p3, pickRadius, drawColor);

            drawColor = editingState == EllipticalArcEditingState.FourthQuadrant ?
                selectedHotspotColor : hotspotColor;
            graphics.DrawEditableHotspot(p4, pickRadius, drawColor);

            drawColor = editingState == EllipticalArcEditingState.Center ?
                selectedHotspotColor : hotspotColor;
            graphics.DrawEditableHotspot(center, pickRadius, drawColor);


            // atan2(b·cos t, -a·sin t) is the tangent direction in which t grows. For a positive
            // sweep the start arrow is turned by π and the end arrow is not, so both arrows point
            // away from the arc; the negative-sweep branch swaps which arrow is turned. Adding
            // axisAngle brings the direction into canvas coordinates. Example: t = 0 gives π/2, so
            // the start arrow gets 3π/2 plus the axis angle.
            if (editingEllipticalArc.SweepAngle > 0.0f)
            {
                arrowAngle = (float)(
                    Math.Atan2(minorLength * Math.Cos(editingEllipticalArc.StartAngle),
                    -majorLength * Math.Sin(editingEllipticalArc.StartAngle))
                    + Math.PI);

                drawColor = editingState == EllipticalArcEditingState.StartAngle ?
                    selectedHotspotColor : hotspotColor;
                graphics.DrawHotspotArrow(start, arrowAngle + axisAngle, pickRadius, drawColor);

                arrowAngle = (float)(
                    Math.Atan2(minorLength * Math.Cos(editingEllipticalArc.StartAngle + editingEllipticalArc.SweepAngle),
                    -majorLength * Math.Sin(editingEllipticalArc.StartAngle + editingEllipticalArc.SweepAngle)));

                drawColor = editingState == EllipticalArcEditingState.EndAngle ?
                    selectedHotspotColor : hotspotColor;
                graphics.DrawHotspotArrow(end, arrowAngle + axisAngle, pickRadius, drawColor);
            }
            else
            {
                arrowAngle = (float)(
                    Math.Atan2(minorLength * Math.Cos(editingEllipticalArc.StartAngle),
                    -majorLength * Math.Sin(editingEllipticalArc.StartAngle)));

                drawColor = editingState == EllipticalArcEditingState.StartAngle ?
                    selectedHotspotColor : hotspotColor;
                graphics.DrawHotspotArrow(start, arrowAngle + axisAngle, pickRadius, drawColor);

                arrowAngle = (float)(
                    Math.Atan2(minorLength * Math.Cos(editingEllipticalArc.StartAngle + editingEllipticalArc.SweepAngle),
                    -majorLength * Math.Sin(editingEllipticalArc.StartAngle + editingEllipticalArc.SweepAngle))
                    + Math.PI);

                drawColor = editingState == EllipticalArcEditingState.EndAngle ?
                    selectedHotspotColor : hotspotColor;
                graphics.DrawHotspotArrow(end, arrowAngle + axisAngle, pickRadius, drawColor);
            }

        }

        /// <summary>
        /// Validation callback given to every length sub-action: a length must exceed one
        /// thousandth of the current MajorLength, for minor-axis edits as well. Example: with
        /// MajorLength 10, a length of 0.01 or less is refused with the error message, and anything
        /// above is accepted.
        /// </summary>
        private void ValidateAxisLength(object sender, LengthValidationEventArgs args)
        {
            float majorLength = editingEllipticalArc.MajorLength;

            if (args.Length <= majorLength / (float)1000.0)
            {
                args.LengthIsValid = false;
                args.ErrorMessage = "Length is too small compare to major length";
            }
            else
            {
                args.LengthIsValid = true;
            }
        }
        #endregion

        #region Public Methods

        #region Hotspot Operation Methods

        /// <summary>
        /// Applies an offset (dx, dy) to the selected hotspot directly on the arc, with no undo
        /// record; MoveSelectedHotspots adds the undo. An axis hotspot is moved, projected back
        /// onto its own axis line through the center, and the distance from the center becomes the
        /// new major length or minor ratio. Start and end hotspots go through EditStartAngle or
        /// EditEndAngle plus the parametric conversion. Returns true whenever the arc is editable,
        /// even if no branch matched.
        /// </summary>
        private bool MoveHotsSpots(float dx, float dy)
        {
            bool validEditing = false;
            if (IsShapeEditable(editingEllipticalArc))
            {
                float startAngle = this.editingEllipticalArc.StartAngle;
                float sweepAngle = this.editingEllipticalArc.SweepAngle;
                float axisAngle = this.editingEllipticalArc.AxisAngle;
                GsiPoint center = this.editingEllipticalArc.CenterPoint;
                float majorLength = this.editingEllipticalArc.MajorLength;
                float minorLength = this.editingEllipticalArc.RatioMinorMajor * majorLength;
                float cx = center.X;
                float cy = center.Y;
                EllipticalArcEditingState selectedHotspot = EllipticalArcEditingState.None;

                // ToggleHotspotsSelections and AddHotspotsSelections trim SelectedHotspots to one
                // entry, so after them this is that hotspot's id. An empty list leaves None, which
                // no branch matches.
                for (int s = 0; s < SelectedHotspots.Count; s++)
                {
                    selectedHotspot |= ((EllipticalArcEditingState)SelectedHotspots[s].HotspotId);
                }

                // x ^ y is zero exactly when x equals y, so each test checks the combined id
                // against one state. The center is handled first, as a plain shift of
                // CenterPoint's coordinates.
                if ((selectedHotspot ^ EllipticalArcEditingState.Center) == 0)
                {
                    cx += dx;
                    cy += dy;
                    this.editingEllipticalArc.CenterPoint.X = cx;
                    this.editingEllipticalArc.CenterPoint.Y = cy;
                }
                else
                {
                    GsiPoint movedPoint = new GsiPoint();
                    GsiPoint project;

                    GsiPoint p1 = new GsiPoint(
                        (float)(center.X + majorLength * Math.Cos(axisAngle)),
                        (float)(center.Y + majorLength * Math.Sin(axisAngle)));
                    GsiPoint p2 = new GsiPoint(
                        (float)(center.X - minorLength * Math.Sin(axisAngle)),
                        (float)(center.Y + minorLength * Math.Cos(axisAngle)));
                    GsiPoint p3 = new GsiPoint(
                        (float)(center.X - majorLength * Math.Cos(axisAngle)),
                        (float)(center.Y - majorLength * Math.Sin(axisAngle)));
                    GsiPoint p4 = new GsiPoint(
                        (float)(center.X + minorLength * Math.Sin(axisAngle)),
                        (float)(center.Y - minorLength * Math.Cos(axisAngle)));

                    double sx = center.X + majorLength * Math.Cos(startAngle) * Math.Cos(axisAngle)
                            - minorLength * Math.Sin(startAngle) * Math.Sin(axisAngle);
                    double sy = center.Y + majorLength * Math.Cos(startAngle) * Math.Sin(axisAngle)
                            + minorLength * Math.Sin(startAngle) * Math.Cos(axisAngle); ;
                    double ex = center.X + majorLength * Math.Cos(startAngle + sweepAngle) * Math.Cos(axisAngle)
                            - minorLength * Math.Sin(startAngle + sweepAngle) * Math.Sin(axisAngle);
                    double ey = center.Y + majorLength * Math.Cos(startAngle + sweepAngle) * Math.Sin(axisAngle)
                            + minorLength * Math.Sin(startAngle + sweepAngle) * Math.Cos(axisAngle);
                    GsiPoint start = new GsiPoint((float)sx, (float)sy);
                    GsiPoint end = new GsiPoint((float)ex, (float)ey);

                    if ((selectedHotspot ^ EllipticalArcEditingState.FirstQuadrant) == 0)
                    {
                        // Example: center (0,0), axis 0, major 10 and minor 5, with p1 dragged by
                        // (3, 4), give the moved point (13, 4). If the projection onto the axis
                        // lands at (13, 0), the major becomes 13 and the ratio 5/13, keeping the
                        // minor length at 5.
                        movedPoint.Copy(p1.X + dx, p1.Y + dy);
                        project = PointUtil.ProjectedPointOnGivenLine(center, axisAngle, movedPoint);

                        editingEllipticalArc.MajorLength = Math.Abs(editingEllipticalArc.CenterPoint.DistanceTo(project));
                        editingEllipticalArc.RatioMinorMajor = minorLength / editingEllipticalArc.MajorLength;
                    }
                    else if((selectedHotspot ^ EllipticalArcEditingState.SecondQuadrant) == 0)
                    {
                        movedPoint.Copy(p2.X + dx, p2.Y + dy);
                        // Minor-axis ends project onto the line at axis + π/2 (axis + 3π/2 for
                        // p4). Only the ratio changes, to the projected distance over the
                        // unchanged major length.
                        project = PointUtil.ProjectedPointOnGivenLine(center, (float)(Math.PI / 2.0) + axisAngle, movedPoint);

                        editingEllipticalArc.RatioMinorMajor = Math.Abs(editingEllipticalArc.CenterPoint.DistanceTo(project))
                            / editingEllipticalArc.MajorLength;
                    }
                    else if ((selectedHotspot ^ EllipticalArcEditingState.ThirdQuadrant) == 0)
                    {

                        movedPoint.Copy(p3.X + dx, p3.Y + dy);
                        project = PointUtil.ProjectedPointOnGivenLine(center, (float)Math.PI + axisAngle, movedPoint);

                        editingEllipticalArc.MajorLength = Math.Abs(editingEllipticalArc.CenterPoint.DistanceTo(project));
                        editingEllipticalArc.RatioMinorMajor = minorLength / editingEllipticalArc.MajorLength;
                    }
                    else if ((selectedHotspot ^ EllipticalArcEditingState.FourthQuadrant) == 0)
                    {
                        movedPoint.Copy(p4.X + dx, p4.Y + dy);
                        project = PointUtil.ProjectedPointOnGivenLine(center, (float)Math.PI * 1.5f + axisAngle, movedPoint);

                        editingEllipticalArc.RatioMinorMajor = Math.Abs(editingEllipticalArc.CenterPoint.DistanceTo(project)) / editingEllipticalArc.MajorLength;
                    }
                    else if ((selectedHotspot ^ EllipticalArcEditingState.StartAngle) == 0)
                    {
                        // The start point is dragged, and its new direction from the center is
                        // taken. ending is refreshed from the current end point so that
                        // EditStartAngle measures against it.
                        start.Move(dx, dy);

                        float resultAngle = center.DirectionAngleTo(start);

                        ending = new GsiPoint();
                        ending.Copy(end);

                        EditStartAngle(resultAngle, ref startAngle, ref sweepAngle, ref axisAngle);

                        float ratioMinorMajor = editingEllipticalArc.RatioMinorMajor;

                        if (ratioMinorMajor == 0.0f)
                        {
                            ratioMinorMajor = 1.0f;
                        }

                        // Same direction-to-parametric conversion and whole-turn wrap as in
                        // angleGetting_ActionCompleted.
                        float tempStartAngle = (float)Math.Atan2(
                            Math.Sin(startAngle),
                            Math.Cos(startAngle) * ratioMinorMajor);

                        float tempTermainalAngle = (float)Math.Atan2(
                            Math.Sin(sweepAngle + startAngle),
                            Math.Cos(sweepAngle + startAngle) * ratioMinorMajor);

                        if (sweepAngle > 0.0f)
                        {
                            while (tempTermainalAngle < tempStartAngle)
                            {
                                tempTermainalAngle += (float)(Math.PI * 2.0);
                            }
                        }
                        else
                        {
                            while (tempTermainalAngle > tempStartAngle)
                            {
                                tempTermainalAngle -= (float)(Math.PI * 2.0);
                            }
                        }

                        editingEllipticalArc.StartAngle = tempStartAngle;
                        editingEllipticalArc.SweepAngle = tempTermainalAngle - tempStartAngle;
                    }
                    else if ((selectedHotspot ^ EllipticalArcEditingState.EndAngle) == 0)
                    {
                        // The end point is dragged, and EditEndAngle gives a new sweep from the
                        // unchanged start. The end direction is then converted to a parametric
                        // angle and wrapped against the stored start before SweepAngle is set.
                        end.Move(dx, dy);

                        EditEndAngle(center.DirectionAngleTo(end), startAngle, ref sweepAngle, ref axisAngle);

                        float ratioMinorMajor = editingEllipticalArc.RatioMinorMajor;

                        if (ratioMinorMajor == 0.0f)
                        {
                            ratioMinorMajor = 1.0f;
                        }

                        float newTerminalAngle = (float)Math.Atan2(
                            Math.Sin(sweepAngle + startAngle),
                            Math.Cos(sweepAngle + startAngle) * ratioMinorMajor);

                        if (sweepAngle > 0.0f)
                        {
                            while (newTerminalAngle < startAngle)
                            {
                                newTerminalAngle += (float)(Math.PI * 2.0);
                            }
                        }
                        else
                        {
                            while (newTerminalAngle > startAngle)
                            {
                                newTerminalAngle -= (float)(Math.PI * 2.0);
                            }
                        }

                        editingEllipticalArc.SweepAngle = newTerminalAngle - startAngle;
                    }
                    else if ((selectedHotspot ^ EllipticalArcEditingState.Center) == 0)
                    {
                        cx += dx;
                        cy += dy;
                        this.editingEllipticalArc.CenterPoint.X = cx;
                        this.editingEllipticalArc.CenterPoint.Y = cy;
                    }
                }

                // Reported as an edit for any editable arc, which makes MoveSelectedHotspots
                // record an undo command.
                validEditing = true;
            }
            return (validEditing);
        }
        #endregion

        #endregion

        #region Template (Do not have to be overridden)

        #region Editing Method

        /// <summary>
        /// Offsets the selected hotspot and, when the arc is editable, appends one before/after
        /// command to the caller's list. No token is issued here.
        /// </summary>
        public override void MoveSelectedHotspots(float dx, float dy, IList<ICommand> undoCommands)
        {
            GsiShape undoBackup = editingEllipticalArc.Clone();
            if (MoveHotsSpots(dx, dy))
            {
                ICommand cmd = CreateShapePropertyChangedCmd(undoBackup, editingEllipticalArc);
                undoCommands.Add(cmd);
            }
        }

        /// <summary>
        /// Same hotspot move, with no undo record.
        /// </summary>
        public override void MoveSelectedHotspots(float dx, float dy)
        {
            MoveHotsSpots(dx, dy);
        }
        #endregion

        #region Selecting Method

        /// <summary>
        /// Toggles every hotspot under (x, y), tested in the order p1 to p4, center, start, end,
        /// then trims SelectedHotspots to its first entry. Returns true when any hotspot was hit,
        /// and false on a miss or for an arc that is not editable. Coincident hotspots are all
        /// toggled before the trim; with a start angle of 0 the start point sits on p1, so both are
        /// toggled and only the first list entry survives.
        /// </summary>
        public override bool ToggleHotspotsSelections(float x, float y)
        {
            bool select = false;

            if (IsShapeEditable(editingEllipticalArc))
            {
                float startAngle = this.editingEllipticalArc.StartAngle;
                float sweepAngle = this.editingEllipticalArc.SweepAngle;
                float axisAngle = this.editingEllipticalArc.AxisAngle;
                GsiPoint center = this.editingEllipticalArc.CenterPoint;
                float majorLength = this.editingEllipticalArc.MajorLength;
                float minorLength = this.editingEllipticalArc.RatioMinorMajor * majorLength;

                GsiPoint p1 = new GsiPoint(
                    (float)(center.X + majorLength * Math.Cos(axisAngle)),
                    (float)(center.Y + majorLength * Math.Sin(axisAngle)));
                GsiPoint p2 = new GsiPoint(
                    (float)(center.X - minorLength * Math.Sin(axisAngle)),
                    (float)(center.Y + minorLength * Math.Cos(axisAngle)));
                GsiPoint p3 = new GsiPoint(
                    (float)(center.X - majorLength * Math.Cos(axisAngle)),
                    (float)(center.Y - majorLength * Math.Sin(axisAngle)));
                GsiPoint p4 = new GsiPoint(
                    (float)(center.X + minorLength * Math.Sin(axisAngle)),
                    (float)(center.Y - minorLength * Math.Cos(axisAngle)));

                double sx = center.X + majorLength * Math.Cos(startAngle) * Math.Cos(axisAngle)
                        - minorLength * Math.Sin(startAngle) * Math.Sin(axisAngle);
                double sy = center.Y + majorLength * Math.Cos(startAngle) * Math.Sin(axisAngle)
                        + minorLength * Math.Sin(startAngle) * Math.Cos(axisAngle); ;
                double ex = center.X + majorLength * Math.Cos(startAngle + sweepAngle) * Math.Cos(axisAngle)
                        - minorLength * Math.Sin(startAngle + sweepAngle) * Math.Sin(axisAngle);
                double ey = center.Y + majorLength * Math.Cos(startAngle + sweepAngle) * Math.Sin(axisAngle)
                        + minorLength * Math.Sin(startAngle + sweepAngle) * Math.Cos(axisAngle);
                GsiPoint start = new GsiPoint((float)sx, (float)sy);
                GsiPoint end = new GsiPoint((float)ex, (float)ey);

                if (OnHotspot(x, y, p1))
                {
                    ToggleHotspot((int)EllipticalArcEditingState.FirstQuadrant);
                    select = true;
                }

                if (OnHotspot(x, y, p2))
                {
                    ToggleHotspot((int)EllipticalArcEditingState.SecondQuadrant);
                    select = true;
                }

                if (OnHotspot(x, y, p3))
                {
                    ToggleHotspot((int)EllipticalArcEditingState.ThirdQuadrant);
                    select = true;
                }

                if (OnHotspot(x, y, p4))
                {
                    ToggleHotspot((int)EllipticalArcEditingState.FourthQuadrant);
                    select = true;
                }

                if (OnHotspot(x, y, center))
                {
                    ToggleHotspot((int)EllipticalArcEditingState.Center);
                    select = true;
                }

                if (OnHotspot(x, y, start))
                {
                    ToggleHotspot((int)EllipticalArcEditingState.StartAngle);
                    select = true;
                }

                if (OnHotspot(x, y, end))
                {
                    ToggleHotspot((int)EllipticalArcEditingState.EndAngle);
                    select = true;
                }

                // If selected hotspot is more than 1, clear the entries but the first one.
                while (SelectedHotspotCount > 1)
                {
                    SelectedHotspots.RemoveAt(SelectedHotspots.Count - 1);
                }
            }
            return (select);
        }

        /// <summary>
        /// Hit test for a press in the multi-selection path. With nothing selected, it adds the
        /// first hotspot under the mouse in the order center, p1 to p4, start, end, and returns
        /// true if it found one. With one hotspot selected, it adds nothing and returns true only
        /// when the first hotspot under the mouse is that same one. With two or more selected, or
        /// an arc that is not editable, it returns false.
        /// </summary>
        public override bool AddHotspotsSelections(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            bool select = false;

            if (IsShapeEditable(editingEllipticalArc))
            {
                float startAngle = this.editingEllipticalArc.StartAngle;
                float sweepAngle = this.editingEllipticalArc.SweepAngle;
                float axisAngle = this.editingEllipticalArc.AxisAngle;
                GsiPoint center = this.editingEllipticalArc.CenterPoint;
                float majorLength = this.editingEllipticalArc.MajorLength;
                float minorLength = this.editingEllipticalArc.RatioMinorMajor * majorLength;

                GsiPoint p1 = new GsiPoint(
                    (float)(center.X + majorLength * Math.Cos(axisAngle)),
                    (float)(center.Y + majorLength * Math.Sin(axisAngle)));
                GsiPoint p2 = new GsiPoint(
                    (float)(center.X - minorLength * Math.Sin(axisAngle)),
                    (float)(center.Y + minorLength * Math.Cos(axisAngle)));
                GsiPoint p3 = new GsiPoint(
                    (float)(center.X - majorLength * Math.Cos(axisAngle)),
                    (float)(center.Y - majorLength * Math.Sin(axisAngle)));
                GsiPoint p4 = new GsiPoint(
                    (float)(center.X + minorLength * Math.Sin(axisAngle)),
                    (float)(center.Y - minorLength * Math.Cos(axisAngle)));

                double sx = center.X + majorLength * Math.Cos(startAngle) * Math.Cos(axisAngle)
                        - minorLength * Math.Sin(startAngle) * Math.Sin(axisAngle);
                double sy = center.Y + majorLength * Math.Cos(startAngle) * Math.Sin(axisAngle)
                        + minorLength * Math.Sin(startAngle) * Math.Cos(axisAngle); ;
                double ex = center.X + majorLength * Math.Cos(startAngle + sweepAngle) * Math.Cos(axisAngle)
                        - minorLength * Math.Sin(startAngle + sweepAngle) * Math.Sin(axisAngle);
                double ey = center.Y + majorLength * Math.Cos(startAngle + sweepAngle) * Math.Sin(axisAngle)
                        + minorLength * Math.Sin(startAngle + sweepAngle) * Math.Cos(axisAngle);
                GsiPoint start = new GsiPoint((float)sx, (float)sy);
                GsiPoint end = new GsiPoint((float)ex, (float)ey);

                // If there is no selected hotspot, add the one under the mouse
                if (SelectedHotspots.Count == 0)
                {
                    if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, center))
                    {
                        AddHotspot((int)EllipticalArcEditingState.Center);
                        select = true;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, p1))
                    {
                        AddHotspot((int)EllipticalArcEditingState.FirstQuadrant);
                        select = true;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, p2))
                    {
                        AddHotspot((int)EllipticalArcEditingState.SecondQuadrant);
                        select = true;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, p3))
                    {
                        AddHotspot((int)EllipticalArcEditingState.ThirdQuadrant);
                        select = true;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, p4))
                    {
                        AddHotspot((int)EllipticalArcEditingState.FourthQuadrant);
                        select = true;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, start))
                    {
                        AddHotspot((int)EllipticalArcEditingState.StartAngle);
                        select = true;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, end))
                    {
                        AddHotspot((int)EllipticalArcEditingState.EndAngle);
                        select = true;
                    }

                    // Keeps the single-selection rule that MoveHotsSpots and the drawing methods
                    // rely on.
                    while (SelectedHotspotCount > 1)
                    {
                        SelectedHotspots.RemoveAt(SelectedHotspots.Count - 1);
                    }
                }
                else if (SelectedHotspots.Count == 1)
                {
                    // Uses the same order as above, so a press on coincident hotspots is matched
                    // only against the first in that order. Where the start point sits on p1, this
                    // path picks FirstQuadrant while MouseDown picks StartAngle.
                    if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, center))
                    {
                        if (SelectedHotspots[0].HotspotId == (int)EllipticalArcEditingState.Center)
                        {
                            select = true;
                        }
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, p1))
                    {
                        if (SelectedHotspots[0].HotspotId == (int)EllipticalArcEditingState.FirstQuadrant)
                        {
                            select = true;
                        }
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, p2))
                    {
                        if (SelectedHotspots[0].HotspotId == (int)EllipticalArcEditingState.SecondQuadrant)
                        {
                            select = true;
                        }
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, p3))
                    {
                        if (SelectedHotspots[0].HotspotId == (int)EllipticalArcEditingState.ThirdQuadrant)
                        {
                            select = true;
                        }
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, p4))
                    {
                        if (SelectedHotspots[0].HotspotId == (int)EllipticalArcEditingState.FourthQuadrant)
                        {
                            select = true;
                        }
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, start))
                    {
                        if (SelectedHotspots[0].HotspotId == (int)EllipticalArcEditingState.StartAngle)
                        {
                            select = true;
                        }
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, end))
                    {
                        if (SelectedHotspots[0].HotspotId == (int)EllipticalArcEditingState.EndAngle)
                        {
                            select = true;
                        }
                    }
                }
            }

            return select;
        }
        #endregion

        #region Draw Method

        /// <summary>
        /// Draws only the selected hotspot, in the selected color, from the arc's stored values.
        /// The start arrow direction includes the extra π turn and the end arrow does not, as in
        /// DrawHotSpots' positive-sweep case.
        /// </summary>
        public override void DrawMultipleSelectedHotspots(IShapeDraw graphics)
        {
            int selectedHotspotColor = IActionReceiver.Environment.EditingSelectedHotspotColor;
            float pickRadius =
                IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize);
            float startAngle = this.editingEllipticalArc.StartAngle;
            float sweepAngle = this.editingEllipticalArc.SweepAngle;
            float axisAngle = this.editingEllipticalArc.AxisAngle;
            GsiPoint center = this.editingEllipticalArc.CenterPoint;
            float majorLength = this.editingEllipticalArc.MajorLength;
            float minorLength = this.editingEllipticalArc.RatioMinorMajor * majorLength;
            float arrowAngle = 0.0f;

            GsiPoint p1 = new GsiPoint(
                (float)(center.X + majorLength * Math.Cos(axisAngle)),
                (float)(center.Y + majorLength * Math.Sin(axisAngle)));
            GsiPoint p2 = new GsiPoint(
                (float)(center.X - minorLength * Math.Sin(axisAngle)),
                (float)(center.Y + minorLength * Math.Cos(axisAngle)));
            GsiPoint p3 = new GsiPoint(
                (float)(center.X - majorLength * Math.Cos(axisAngle)),
                (float)(center.Y - majorLength * Math.Sin(axisAngle)));
            GsiPoint p4 = new GsiPoint(
                (float)(center.X + minorLength * Math.Sin(axisAngle)),
                (float)(center.Y - minorLength * Math.Cos(axisAngle)));

            double sx = center.X + majorLength * Math.Cos(startAngle) * Math.Cos(axisAngle)
                    - minorLength * Math.Sin(startAngle) * Math.Sin(axisAngle);
            double sy = center.Y + majorLength * Math.Cos(startAngle) * Math.Sin(axisAngle)
                    + minorLength * Math.Sin(startAngle) * Math.Cos(axisAngle); ;
            double ex = center.X + majorLength * Math.Cos(startAngle + sweepAngle) * Math.Cos(axisAngle)
                    - minorLength * Math.Sin(startAngle + sweepAngle) * Math.Sin(axisAngle);
            double ey = center.Y + majorLength * Math.Cos(startAngle + sweepAngle) * Math.Sin(axisAngle)
                    + minorLength * Math.Sin(startAngle + sweepAngle) * Math.Cos(axisAngle);
            GsiPoint start = new GsiPoint((float)sx, (float)sy);
            GsiPoint end = new GsiPoint((float)ex, (float)ey);

            EllipticalArcEditingState selectedHotspot = EllipticalArcEditingState.None;
            for (int s = 0; s < SelectedHotspots.Count; s++)
            {
                selectedHotspot |= ((EllipticalArcEditingState)SelectedHotspots[s].HotspotId);
            }

            // Each test is true only when the combined id equals that state, so at most one of
            // these draws runs.
            if((selectedHotspot ^ EllipticalArcEditingState.Center) == 0)
            {
                graphics.DrawEditableHotspot(center, pickRadius, selectedHotspotColor);
            }
            if((selectedHotspot ^ EllipticalArcEditingState.FirstQuadrant) == 0)
            {
                graphics.DrawEditableHotspot(p1, pickRadius, selectedHotspotColor);
            }
            if((selectedHotspot ^ EllipticalArcEditingState.SecondQuadrant) == 0)
            {
                graphics.DrawEditableHotspot(p2, pickRadius, selectedHotspotColor);
            }
            if((selectedHotspot ^ EllipticalArcEditingState.ThirdQuadrant) == 0)
            {
                graphics.DrawEditableHotspot(p3, pickRadius, selectedHotspotColor);
            }
            if((selectedHotspot ^ EllipticalArcEditingState.FourthQuadrant) == 0)
            {
                graphics.DrawEditableHotspot(p4, pickRadius, selectedHotspotColor);
            }
            if((selectedHotspot ^ EllipticalArcEditingState.StartAngle) == 0)
            {
                arrowAngle = (float)(
                    Math.Atan2(minorLength * Math.Cos(editingEllipticalArc.StartAngle),
                    -majorLength * Math.Sin(editingEllipticalArc.StartAngle))
                    + Math.PI);
                graphics.DrawHotspotArrow(start, arrowAngle + axisAngle, pickRadius, selectedHotspotColor);
            }
            if ((selectedHotspot ^ EllipticalArcEditingState.EndAngle) == 0){
                arrowAngle = (float)(
                    Math.Atan2(minorLength * Math.Cos(editingEllipticalArc.StartAngle + editingEllipticalArc.SweepAngle),
                    -majorLength * Math.Sin(editingEllipticalArc.StartAngle + editingEllipticalArc.SweepAngle)));

                graphics.DrawHotspotArrow(end, arrowAngle + axisAngle, pickRadius, selectedHotspotColor);
            }

        }

        /// <summary>
        /// Previews a hotspot drag by (dx, dy) without changing the arc. It copies the stored
        /// values into locals, applies the same rules as MoveHotsSpots to the locals, and draws the
        /// resulting arc in the editing color. It then overlays DrawHotSpots, which reads the
        /// stored, unmoved values. Start and end previews also draw a line from the center to the
        /// new start or end point.
        /// </summary>
        public override void DrawMultipleEditing(IShapeDraw graphics, float dx, float dy)
        {
            int shapeColor = IActionReceiver.Environment.EditableHotspotColor;
            float pickRadius =
                IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize);

            float axisAngle = this.editingEllipticalArc.AxisAngle;
            GsiPoint center = this.editingEllipticalArc.CenterPoint;
            float majorLength = this.editingEllipticalArc.MajorLength;
            float minorLength = this.editingEllipticalArc.RatioMinorMajor * majorLength;
            float startAngle = this.editingEllipticalArc.StartAngle;
            float sweepAngle = this.editingEllipticalArc.SweepAngle;

            float centerX = center.X;
            float centerY = center.Y;
            GsiPoint p1 = new GsiPoint(
                (float)(center.X + majorLength * Math.Cos(axisAngle)),
                (float)(center.Y + majorLength * Math.Sin(axisAngle)));
            GsiPoint p2 = new GsiPoint(
                (float)(center.X - minorLength * Math.Sin(axisAngle)),
                (float)(center.Y + minorLength * Math.Cos(axisAngle)));
            GsiPoint p3 = new GsiPoint(
                (float)(center.X - majorLength * Math.Cos(axisAngle)),
                (float)(center.Y - majorLength * Math.Sin(axisAngle)));
            GsiPoint p4 = new GsiPoint(
                (float)(center.X + minorLength * Math.Sin(axisAngle)),
                (float)(center.Y - minorLength * Math.Cos(axisAngle)));

            double sx = center.X + majorLength * Math.Cos(startAngle) * Math.Cos(axisAngle)
                    - minorLength * Math.Sin(startAngle) * Math.Sin(axisAngle);
            double sy = center.Y + majorLength * Math.Cos(startAngle) * Math.Sin(axisAngle)
                    + minorLength * Math.Sin(startAngle) * Math.Cos(axisAngle); ;
            double ex = center.X + majorLength * Math.Cos(startAngle + sweepAngle) * Math.Cos(axisAngle)
                    - minorLength * Math.Sin(startAngle + sweepAngle) * Math.Sin(axisAngle);
            double ey = center.Y + majorLength * Math.Cos(startAngle + sweepAngle) * Math.Sin(axisAngle)
                    + minorLength * Math.Sin(startAngle + sweepAngle) * Math.Cos(axisAngle);
            GsiPoint start = new GsiPoint((float)sx, (float)sy);
            GsiPoint end = new GsiPoint((float)ex, (float)ey);

            EllipticalArcEditingState selectedHotspot = EllipticalArcEditingState.None;
            for (int s = 0; s < SelectedHotspots.Count; s++)
            {
                selectedHotspot |= ((EllipticalArcEditingState)SelectedHotspots[s].HotspotId);
            }

            // With no selection, the stored arc is drawn together with the five point hotspots in
            // the editable color, and no arrows.
            if(selectedHotspot == EllipticalArcEditingState.None)
            {
                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawEllipticalArc(
                   centerX,
                   centerY,
                   majorLength,
                   minorLength / majorLength,
                   axisAngle,
                   startAngle,
                   sweepAngle);
                graphics.DrawEditableHotspot(center, pickRadius, shapeColor);
                graphics.DrawEditableHotspot(p1, pickRadius, shapeColor);
                graphics.DrawEditableHotspot(p2, pickRadius, shapeColor);
                graphics.DrawEditableHotspot(p3, pickRadius, shapeColor);
                graphics.DrawEditableHotspot(p4, pickRadius, shapeColor);
            }
            else
            {
                // A center drag only offsets the drawing position; center itself still feeds the
                // hotspot and projection maths.
                if ((selectedHotspot ^ EllipticalArcEditingState.Center) == 0)
                {
                    centerX += dx;
                    centerY += dy;
                }
                else
                if((selectedHotspot ^ EllipticalArcEditingState.FirstQuadrant) == 0)
                {
                    GsiPoint movedPoint = new GsiPoint();
                    GsiPoint project;

                    movedPoint.Copy(p1.X + dx, p1.Y + dy);
                    project = PointUtil.ProjectedPointOnGivenLine(center, axisAngle, movedPoint);

                    // Only majorLength changes in the locals, so the drawn ratio minorLength /
                    // majorLength keeps the minor length, as MoveHotsSpots does. Example: major 10
                    // becoming 13 with minor 5 draws a ratio of 5/13.
                    majorLength = Math.Abs(editingEllipticalArc.CenterPoint.DistanceTo(project));
                }
                else
                if((selectedHotspot ^ EllipticalArcEditingState.SecondQuadrant) == 0)
                {
                    GsiPoint movedPoint = new GsiPoint();
                    GsiPoint project;

                    movedPoint.Copy(p2.X + dx, p2.Y + dy);
                    project = PointUtil.ProjectedPointOnGivenLine(center, (float)(Math.PI / 2.0) + axisAngle, movedPoint);

                    // Minor-axis drags change minorLength directly, so the drawn ratio becomes the
                    // projected distance over the unchanged major length.
                    minorLength = Math.Abs(editingEllipticalArc.CenterPoint.DistanceTo(project));
                }
                else
                if((selectedHotspot ^ EllipticalArcEditingState.ThirdQuadrant) == 0)
                {
                    GsiPoint movedPoint = new GsiPoint();
                    GsiPoint project;

                    movedPoint.Copy(p3.X + dx, p3.Y + dy);
                    project = PointUtil.ProjectedPointOnGivenLine(center, (float)Math.PI + axisAngle, movedPoint);

                    majorLength = Math.Abs(editingEllipticalArc.CenterPoint.DistanceTo(project));
                }
                else
                if((selectedHotspot ^ EllipticalArcEditingState.FourthQuadrant) == 0)
                {
                    GsiPoint movedPoint = new GsiPoint();
                    GsiPoint project;
                    movedPoint.Copy(p4.X + dx, p4.Y + dy);
                    project = PointUtil.ProjectedPointOnGivenLine(center, (float)Math.PI * 1.5f + axisAngle, movedPoint);

                    minorLength = Math.Abs(editingEllipticalArc.CenterPoint.DistanceTo(project));
                }
                else
                if((selectedHotspot ^ EllipticalArcEditingState.StartAngle) == 0)
                {
                    start.Move(dx, dy);
                    float resultAngle = center.DirectionAngleTo(start);

                    // ending is overwritten here as well, because EditStartAngle reads it. This is
                    // the only field the preview writes.
                    ending = new GsiPoint();
                    ending.Copy(end);

                    EditStartAngle(resultAngle, ref startAngle, ref sweepAngle, ref axisAngle);

                    float ratioMinorMajor = editingEllipticalArc.RatioMinorMajor;

                    if (ratioMinorMajor == 0.0f)
                    {
                        ratioMinorMajor = 1.0f;
                    }

                    float tempStartAngle = (float)Math.Atan2(
                        Math.Sin(startAngle),
                        Math.Cos(startAngle) * ratioMinorMajor);

                    float tempTermainalAngle = (float)Math.Atan2(
                        Math.Sin(sweepAngle + startAngle),
                        Math.Cos(sweepAngle + startAngle) * ratioMinorMajor);

                    if (sweepAngle > 0.0f)
                    {
                        while (tempTermainalAngle < tempStartAngle)
                        {
                            tempTermainalAngle += (float)(Math.PI * 2.0);
                        }
                    }
                    else
                    {
                        while (tempTermainalAngle > tempStartAngle)
                        {
                            tempTermainalAngle -= (float)(Math.PI * 2.0);
                        }
                    }

                    startAngle = tempStartAngle;
                    sweepAngle = tempTermainalAngle - tempStartAngle;

                    // Canvas position of the previewed start point, computed from the locals, for
                    // the line from the center.
                    double ax = center.X + majorLength * Math.Cos(startAngle) * Math.Cos(axisAngle) - minorLength * Math.Sin(startAngle) * Math.Sin(axisAngle);
                    double ay = center.Y + majorLength * Math.Cos(startAngle) * Math.Sin(axisAngle) + minorLength * Math.Sin(startAngle) * Math.Cos(axisAngle); ;

                    graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                    graphics.DrawLine(
                        centerX, centerY, (float)ax, (float)ay);
                }
                else
                if((selectedHotspot ^ EllipticalArcEditingState.EndAngle) == 0)
                {
                    end.Move(dx, dy);

                    EditEndAngle(center.DirectionAngleTo(end), startAngle, ref sweepAngle, ref axisAngle);

                    float ratioMinorMajor = editingEllipticalArc.RatioMinorMajor;
                    if (ratioMinorMajor == 0.0f)
                    {
                        ratioMinorMajor = 1.0f;
                    }

                    float newTerminalAngle = (float)Math.Atan2(
                        Math.Sin(sweepAngle + startAngle),
                        Math.Cos(sweepAngle + startAngle) * ratioMinorMajor);

                    if (sweepAngle > 0.0f)
                    {
                        while (newTerminalAngle < startAngle)
                        {
                            newTerminalAngle += (float)(Math.PI * 2.0);
                        }
                    }
                    else
                    {
                        while (newTerminalAngle > startAngle)
                        {
                            newTerminalAngle -= (float)(Math.PI * 2.0);
                        }
                    }

                    sweepAngle = newTerminalAngle - startAngle;

                    // ex and ey are reused for the previewed end point.
                    ex = center.X + majorLength * Math.Cos(startAngle + sweepAngle) * Math.Cos(axisAngle) - minorLength * Math.Sin(startAngle + sweepAngle) * Math.Sin(axisAngle);
                    ey = center.Y + majorLength * Math.Cos(startAngle + sweepAngle) * Math.Sin(axisAngle) + minorLength * Math.Sin(startAngle + sweepAngle) * Math.Cos(axisAngle);

                    graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                    graphics.DrawLine(
                        (float)centerX, (float)centerY, (float)ex, (float)ey);
                }
                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                // The arc is drawn from the previewed locals; centerX and centerY carry the offset
                // only in the Center case.
                graphics.DrawEllipticalArc(
                   centerX,
                   centerY,
                   majorLength,
                   minorLength / majorLength,
                   axisAngle,
                   startAngle,
                   sweepAngle);
                DrawHotSpots(graphics);
            }

        }
        #endregion

        #region Post-editing Property Change
        /// <summary>
        /// Hit test on the curve: true when the distance reported by ShortestDistanceFromPoint is
        /// at most half of SelectionPixelDistance, converted to canvas units. Example: a selection
        /// distance of 8 pixels gives a band of 4 pixels either side of the arc.
        /// </summary>
        public override bool OnShape(float x, float y)
        {
            bool retValue = false;
            GsiPoint point = new GsiPoint(x, y);
            if (editingEllipticalArc.ShortestDistanceFromPoint(point) <=
                IActionReceiver.DistanceToReal(IActionReceiver.Environment.SelectionPixelDistance / 2.0f))
            {
                retValue = true;
            }
            return (retValue);
        }

        /// <summary>
        /// True when (x, y) is over any of the seven hotspots, tested against the stored values.
        /// Unlike the selection methods, it does not check IsShapeEditable, and it runs every test.
        /// </summary>
        public override bool OnHotspots(float x, float y)
        {
            bool foundHotspot = false;
            float axisAngle = this.editingEllipticalArc.AxisAngle;
            float startAngle = this.editingEllipticalArc.StartAngle;
            float sweepAngle = this.editingEllipticalArc.SweepAngle;
            GsiPoint center = this.editingEllipticalArc.CenterPoint;
            float majorLength = this.editingEllipticalArc.MajorLength;
            float minorLength = this.editingEllipticalArc.RatioMinorMajor * majorLength;

            GsiPoint p1 = new GsiPoint(
                (float)(center.X + majorLength * Math.Cos(axisAngle)),
                (float)(center.Y + majorLength * Math.Sin(axisAngle)));
            GsiPoint p2 = new GsiPoint(
                (float)(center.X - minorLength * Math.Sin(axisAngle)),
                (float)(center.Y + minorLength * Math.Cos(axisAngle)));
            GsiPoint p3 = new GsiPoint(
                (float)(center.X - majorLength * Math.Cos(axisAngle)),
                (float)(center.Y - majorLength * Math.Sin(axisAngle)));
            GsiPoint p4 = new GsiPoint(
                (float)(center.X + minorLength * Math.Sin(axisAngle)),
                (float)(center.Y - minorLength * Math.Cos(axisAngle)));
            double sx = center.X + majorLength * Math.Cos(startAngle) * Math.Cos(axisAngle)
                    - minorLength * Math.Sin(startAngle) * Math.Sin(axisAngle);
            double sy = center.Y + majorLength * Math.Cos(startAngle) * Math.Sin(axisAngle)
                    + minorLength * Math.Sin(startAngle) * Math.Cos(axisAngle); ;
            double ex = center.X + majorLength * Math.Cos(startAngle + sweepAngle) * Math.Cos(axisAngle)
                    - minorLength * Math.Sin(startAngle + sweepAngle) * Math.Sin(axisAngle);
            double ey = center.Y + majorLength * Math.Cos(startAngle + sweepAngle) * Math.Sin(axisAngle)
                    + minorLength * Math.Sin(startAngle + sweepAngle) * Math.Cos(axisAngle);
            GsiPoint start = new GsiPoint((float)sx, (float)sy);
            GsiPoint end = new GsiPoint((float)ex, (float)ey);

            if (OnHotspot(x, y, p1))
            {
                foundHotspot = true;
            }

            if (OnHotspot(x, y, p2))
            {
                foundHotspot = true;
            }

            if (OnHotspot(x, y, p3))
            {
                foundHotspot = true;
            }

            if (OnHotspot(x, y, p4))
            {
                foundHotspot = true;
            }

            if(OnHotspot(x, y, start))
            {
                foundHotspot = true;
            }

            if(OnHotspot(x, y, end))
            {
                foundHotspot = true;
            }

            if (OnHotspot(x, y, center))
            {
                foundHotspot = true;
            }
            return foundHotspot;
        }

        /// <summary>
        /// For an editable arc, moves the whole arc by (dx, dy) and appends one before/after
        /// command to the caller's list. No token is issued here.
        /// </summary>
        public override void MoveShape(float dx, float dy, IList<ICommand> undoCommands)
        {
            if (IsShapeEditable(editingEllipticalArc))
            {
                // This is necessary to make the same as the base ShapeEditingAction,
                // since after the editing the client dirty flag should be set.
                GsiShape undoBackup = editingEllipticalArc.Clone();
                editingEllipticalArc.Move(dx, dy);

                ICommand shapeSizeChangedCmd =
                    CreateShapePropertyChangedCmd(undoBackup, editingEllipticalArc);
                undoCommands.Add(shapeSizeChangedCmd);
            }
        }

        /// <summary>
        /// Preview of a whole-shape move: the stored arc drawn with its center offset by (dx, dy),
        /// with nothing changed.
        /// </summary>
        public override void DrawMovingShapes(IShapeDraw graphics, float dx, float dy)
        {
            if (IsShapeEditable(editingEllipticalArc))
            {
                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawEllipticalArc(
                    editingEllipticalArc.CenterPoint.X + dx, editingEllipticalArc.CenterPoint.Y + dy, editingEllipticalArc.MajorLength, editingEllipticalArc.RatioMinorMajor,
                    editingEllipticalArc.AxisAngle, editingEllipticalArc.StartAngle, editingEllipticalArc.SweepAngle);
            }
        }
        /// <summary>
        /// Commits a rotation by rotationAngle about RotationRefPoint, the arc's base point, as one
        /// 'Shape Rotation' undo entry. editingState becomes JustFinished first, so any repaint
        /// after this uses the idle rendering.
        /// </summary>
        protected override void RotationCompleted(float rotationAngle)
        {
            editingState = EllipticalArcEditingState.JustFinished;

            //This is necessary to to the same as the base ShapeEditingAction,
            //since after the editing the client dirty flag should be set.
            ActionToken undoActionToken =
                IActionReceiver.UndoRedoStack.IssueNewToken(
                    IActionReceiver.CanvasId,
                    "Shape Rotation");
            // Cloned after the token is issued but before Rotate, so the clone holds the unrotated
            // arc.
            GsiShape undoBackup = editingEllipticalArc.Clone();
            editingEllipticalArc.Rotate(rotationAngle, RotationRefPoint);

            IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);

            PerformActionCompleted();

            IActionReceiver.ShapePropertyChanged(editingEllipticalArc);

            ICommand shapeSizeChangedCmd
                = CreateShapePropertyChangedCmd(undoBackup, editingEllipticalArc);
            undoActionToken.AddCommand(shapeSizeChangedCmd);
            IActionReceiver.UndoRedoStack.ReturnToken(undoActionToken);
        }

        /// <summary>
        /// Previews a rotation without changing the arc. Rotating about a reference point moves the
        /// center and adds rotationAngle to the axis angle. Start and sweep are relative to the
        /// axis, so they stay the same.
        /// </summary>
        public override void DrawRotation(IShapeDraw graphics, float rotationAngle, GsiPoint rotationRefPoint)
        {
            int color = IActionReceiver.Environment.EditingShapeColor;
            float cosine = (float)Math.Cos(rotationAngle);
            float sine = (float)Math.Sin(rotationAngle);

            float cx = editingEllipticalArc.CenterPoint.X;
            float cy = editingEllipticalArc.CenterPoint.Y;
            // Center rotated about rotationRefPoint: x' = rx + (cx - rx)·cos - (cy - ry)·sin,
            // written out in expanded form, and likewise for y'. Example: center (2, 0) rotated
            // about (1, 0) by π/2 gives (1, 1).
            float rotatedCx = cx * cosine - cy * sine
                            + rotationRefPoint.X * (1.0f - cosine) + rotationRefPoint.Y * sine;
            float rotatedCy = cy * cosine + cx * sine
                            + rotationRefPoint.Y * (1.0f - cosine) - rotationRefPoint.X * sine;

            graphics.SetDrawingColor(color);

            //This draws ellipse with rotated center point and new axis angle.
            graphics.DrawEllipticalArc(rotatedCx, rotatedCy,
                                       editingEllipticalArc.MajorLength, editingEllipticalArc.RatioMinorMajor,
                                       editingEllipticalArc.AxisAngle + rotationAngle,
                                       editingEllipticalArc.StartAngle,
                                       editingEllipticalArc.SweepAngle);
        }

        /// <summary>
        /// For an editable arc, rotates it about rotationRefPoint and appends one before/after
        /// command to the caller's list. ShapeRotatable is always true here.
        /// </summary>
        public override void RotateShape(float rotationAngle, GsiPoint rotationRefPoint, IList<ICommand> undoCommands)
        {
            if (IsShapeEditable(editingEllipticalArc) && ShapeRotatable)
            {
                // This is necessary to make the same as the base ShapeEditingAction,
                // since after the editing the client dirty flag should be set.
                GsiShape undoBackup = editingEllipticalArc.Clone();
                editingEllipticalArc.Rotate(rotationAngle, rotationRefPoint);

                ICommand shapeSizeChangedCmd =
                    CreateShapePropertyChangedCmd(undoBackup, editingEllipticalArc);
                undoCommands.Add(shapeSizeChangedCmd);
            }
        }

        #endregion

        #region Draw

        /// <summary>
        /// Paints the editing view according to editingState. None and JustFinished draw the stored
        /// arc, its full ellipse dashed, the hotspots and the rotation hotspots; Rotating draws
        /// only the rotation hotspots. Every other state builds a preview in locals from the live
        /// sub-action or drag, draws it solid and as a dashed full ellipse, and overlays the
        /// hotspots at their stored positions.
        /// </summary>
        public override void Draw(IShapeDraw graphics)
        {
            // We need local copies of editingCenter, axisAngle, etc, because
            // we might be drawing a outline to show the result while the user is editing.
            // If we are not we just use the values of editing ellipse.
            float startAngle = editingEllipticalArc.StartAngle;
            float sweepAngle = editingEllipticalArc.SweepAngle;
            float axisAngle = editingEllipticalArc.AxisAngle;
            GsiPoint center = editingEllipticalArc.CenterPoint;
            float majorLength = editingEllipticalArc.MajorLength;
            float minorLength = editingEllipticalArc.RatioMinorMajor * majorLength;

            float centerX = center.X;
            float centerY = center.Y;

            if (editingState == EllipticalArcEditingState.None ||
                editingState == EllipticalArcEditingState.JustFinished)
            {
                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawEllipticalArc(editingEllipticalArc);

                // The dashed outline is the full ellipse, from 0 to 2π, with the arc's center,
                // axes and axis angle.
                graphics.EnableDashMode();
                graphics.DrawEllipticalArc(centerX, centerY, majorLength,
                                           editingEllipticalArc.RatioMinorMajor,
                                           axisAngle, 0, (float)(Math.PI * 2));
                graphics.DisableDashMode();

                DrawHotSpots(graphics);

                DrawRotationSupportedHotspots(graphics, false);
            }
            else if (editingState == EllipticalArcEditingState.Rotating)
            {
                DrawRotationSupportedHotspots(graphics, true);
            }
            else
            {
                // Quadrant previews read the sub-action's AcquiredLength into the same axis the
                // completion handler changes. The drawn ratio minorLength / majorLength matches
                // what the handler will store.
                if (editingState == EllipticalArcEditingState.FirstQuadrant)
                {
                    majorLength = lengthGetting.AcquiredLength;
                }
                else if (editingState == EllipticalArcEditingState.SecondQuadrant)
                {
                    minorLength = lengthGetting.AcquiredLength;
                }
                else if (editingState == EllipticalArcEditingState.ThirdQuadrant)
                {
                    majorLength = lengthGetting.AcquiredLength;
                }
                else if (editingState == EllipticalArcEditingState.FourthQuadrant)
                {
                    minorLength = lengthGetting.AcquiredLength;
                }
                else if (editingState == EllipticalArcEditingState.StartAngle)
                {
                    // The start-angle preview runs the handler's steps on
                    // angleGetting.AcquiredAngle, using the ending set in MouseDown, and draws a
                    // line from the center to the previewed start point.
                    EditStartAngle(angleGetting.AcquiredAngle, ref startAngle, ref sweepAngle, ref axisAngle);

                    float ratioMinorMajor = editingEllipticalArc.RatioMinorMajor;

                    if (ratioMinorMajor == 0.0f)
                    {
                        ratioMinorMajor = 1.0f;
                    }

                    float tempStartAngle = (float)Math.Atan2(
                        Math.Sin(startAngle),
                        Math.Cos(startAngle) * ratioMinorMajor);

                    float tempTermainalAngle = (float)Math.Atan2(
                        Math.Sin(sweepAngle + startAngle),
                        Math.Cos(sweepAngle + startAngle) * ratioMinorMajor);

                    if (sweepAngle > 0.0f)
                    {
                        while (tempTermainalAngle < tempStartAngle)
                        {
                            tempTermainalAngle += (float)(Math.PI * 2.0);
                        }
                    }
                    else
                    {
                        while (tempTermainalAngle > tempStartAngle)
                        {
                            tempTermainalAngle -= (float)(Math.PI * 2.0);
                        }
                    }

                    startAngle = tempStartAngle;
                    sweepAngle = tempTermainalAngle - tempStartAngle;

                    double ax = center.X + majorLength * Math.Cos(startAngle) * Math.Cos(axisAngle) - minorLength * Math.Sin(startAngle) * Math.Sin(axisAngle);
                    double ay = center.Y + majorLength * Math.Cos(startAngle) * Math.Sin(axisAngle) + minorLength * Math.Sin(startAngle) * Math.Cos(axisAngle); ;

                    graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                    graphics.DrawLine(
                        centerX, centerY, (float)ax, (float)ay);
                }
                else if (editingState == EllipticalArcEditingState.EndAngle)
                {
                    // The end-angle preview follows the end branch of angleGetting_ActionCompleted
                    // and draws a line to the previewed end point.
                    EditEndAngle(angleGetting.AcquiredAngle, startAngle, ref sweepAngle, ref axisAngle);

                    float ratioMinorMajor = editingEllipticalArc.RatioMinorMajor;

                    if (ratioMinorMajor == 0.0f)
                    {
                        ratioMinorMajor = 1.0f;
                    }

                    float newTerminalAngle = (float)Math.Atan2(
                        Math.Sin(sweepAngle + startAngle),
                        Math.Cos(sweepAngle + startAngle) * ratioMinorMajor);

                    if (sweepAngle > 0.0f)
                    {
                        while (newTerminalAngle < startAngle)
                        {
                            newTerminalAngle += (float)(Math.PI * 2.0);
                        }
                    }
                    else
                    {
                        while (newTerminalAngle > startAngle)
                        {
                            newTerminalAngle -= (float)(Math.PI * 2.0);
                        }
                    }

                    sweepAngle = newTerminalAngle - startAngle;

                    double ex = center.X + majorLength * Math.Cos(startAngle + sweepAngle) * Math.Cos(axisAngle) - minorLength * Math.Sin(startAngle + sweepAngle) * Math.Sin(axisAngle);
                    double ey = center.Y + majorLength * Math.Cos(startAngle + sweepAngle) * Math.Sin(axisAngle) + minorLength * Math.Sin(startAngle + sweepAngle) * Math.Cos(axisAngle);

                    graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                    graphics.DrawLine(
                        (float)centerX, (float)centerY, (float)ex, (float)ey);
                }
                else if (editingState == EllipticalArcEditingState.Moving ||
                         editingState == EllipticalArcEditingState.Center)
                {
                    // The center is offset by the drag distance so far. Example: a drag from (5,
                    // 5) to (8, 9) draws the arc offset by (3, 4). In the Center state, this makes
                    // the preview follow the mouse while the point sub-action is live.
                    float dx = movingCurrentPoint.X - movingStartedPoint.X;
                    float dy = movingCurrentPoint.Y - movingStartedPoint.Y;

                    centerX = centerX + dx;
                    centerY = centerY + dy;
                }

                graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
                graphics.DrawEllipticalArc(
                    centerX,
                    centerY,
                    majorLength,
                    minorLength / majorLength,
                    axisAngle,
                   startAngle,
                    sweepAngle);

                graphics.EnableDashMode();
                graphics.DrawEllipticalArc(
                    centerX,
                    centerY,
                    majorLength,
                    minorLength / majorLength,
                    axisAngle,
                    0,
                    (float)(2.0 * Math.PI));

                graphics.DisableDashMode();
                DrawHotSpots(graphics);
            }
        }
        #endregion
        #endregion

        #region Template (Could be Overridden)

        #region User Input
        /// <summary>
        /// Escape cancels any state other than None. The sub-action matching editingState is
        /// terminated, the state returns to None, the cursor goes back to selecting, the action
        /// layers are repainted, and completion is reported with ActionResultEventArgs(true).
        /// Escape while in None is left unhandled, and any other key is passed to Nudge with the
        /// arc.
        /// </summary>
        public override void KeyDown(CanvasKeyEventArgs keyEventArgs)
        {
            if (keyEventArgs == null)
            {
                throw new ArgumentNullException("keyEventArgs");
            }

            if(keyEventArgs.KeyCode == Keys.Escape)
            {
                if(editingState != EllipticalArcEditingState.None)
                {
                    // Moving, Rotating and JustFinished have no sub-action, so they are only
                    // reset.
                    if(editingState == EllipticalArcEditingState.FirstQuadrant ||
                       editingState == EllipticalArcEditingState.SecondQuadrant ||
                       editingState == EllipticalArcEditingState.ThirdQuadrant ||
                       editingState == EllipticalArcEditingState.FourthQuadrant)
                    {
                        lengthGetting.Terminate();
                    }
                    else if(editingState == EllipticalArcEditingState.Center)
                    {
                        pointGetting.Terminate();
                    }
                    else if(editingState == EllipticalArcEditingState.StartAngle || editingState == EllipticalArcEditingState.EndAngle)
                    {
                        angleGetting.Terminate();
                    }

                    editingState = EllipticalArcEditingState.None;

                    IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(
                       CanvasCursorType.Selecting);

                    IActionReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);

                    PerformActionCompleted(new ActionResultEventArgs(true));
                    keyEventArgs.Handled = true;
                }
            }
            else
            {
                Nudge(keyEventArgs, editingEllipticalArc);
            }
        }

        public override void KeyUp(CanvasKeyEventArgs keyEventArgs)
        {
        }

        /// <summary>
        /// Starts an edit on a left press while the arc is idle and editable. Targets are tried in
        /// the order rotation, start, end, p1 to p4, center, then the curve itself (only without
        /// Shift), and the first hit decides editingState. A hotspot hit moves the cursor onto the
        /// hotspot and pushes the matching sub-action. A press after JustFinished only returns the
        /// state to None.
        /// </summary>
        public override void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }
            // Reset on every press. The idle branch below stores the current end point in it.
            ending = new GsiPoint();

            // When editing start and end angle by number pad, the mouse does not work
            if (editingState == EllipticalArcEditingState.StartAngle || editingState == EllipticalArcEditingState.EndAngle)
            {
                mouseEventArgs.Handled = true;
                return;
            }

            // JustFinished is excluded here, so the press after a commit falls to the reset branch
            // instead of starting a new edit.
            if (editingState != EllipticalArcEditingState.JustFinished &&
                IsShapeEditable(editingEllipticalArc) && mouseEventArgs.Button == MouseButtons.Left)
            {
                if (editingState == EllipticalArcEditingState.None)
                {
                    float startAngle = this.editingEllipticalArc.StartAngle;
                    float sweepAngle = this.editingEllipticalArc.SweepAngle;
                    float axisAngle = this.editingEllipticalArc.AxisAngle;
                    GsiPoint center = this.editingEllipticalArc.CenterPoint;
                    float majorLength = this.editingEllipticalArc.MajorLength;
                    float minorLength = this.editingEllipticalArc.RatioMinorMajor * majorLength;

                    GsiPoint p1 = new GsiPoint(
                        (float)(center.X + majorLength * Math.Cos(axisAngle)),
                        (float)(center.Y + majorLength * Math.Sin(axisAngle)));
                    GsiPoint p2 = new GsiPoint(
                        (float)(center.X - minorLength * Math.Sin(axisAngle)),
                        (float)(center.Y + minorLength * Math.Cos(axisAngle)));
                    GsiPoint p3 = new GsiPoint(
                        (float)(center.X - majorLength * Math.Cos(axisAngle)),
                        (float)(center.Y - majorLength * Math.Sin(axisAngle)));
                    GsiPoint p4 = new GsiPoint(
                        (float)(center.X + minorLength * Math.Sin(axisAngle)),
                        (float)(center.Y - minorLength * Math.Cos(axisAngle)));
                    double sx = center.X + majorLength * Math.Cos(startAngle) * Math.Cos(axisAngle)
                            - minorLength * Math.Sin(startAngle) * Math.Sin(axisAngle);
                    double sy = center.Y + majorLength * Math.Cos(startAngle) * Math.Sin(axisAngle)
                            + minorLength * Math.Sin(startAngle) * Math.Cos(axisAngle); ;
                    double ex = center.X + majorLength * Math.Cos(startAngle + sweepAngle) * Math.Cos(axisAngle)
                            - minorLength * Math.Sin(startAngle + sweepAngle) * Math.Sin(axisAngle);
                    double ey = center.Y + majorLength * Math.Cos(startAngle + sweepAngle) * Math.Sin(axisAngle)
                            + minorLength * Math.Sin(startAngle + sweepAngle) * Math.Cos(axisAngle);
                    GsiPoint start = new GsiPoint((float)sx, (float)sy);
                    // Also stored in ending: EditStartAngle reads it as the fixed end while the
                    // start angle is edited.
                    GsiPoint end = ending = new GsiPoint((float)ex, (float)ey);

                    // Rotation handles are checked before every other target.
                    if (CanRotate(mouseEventArgs))
                    {
                        editingState = EllipticalArcEditingState.Rotating;
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, start))
                    {
                        // Start is tried before the axis ends, so with a start angle of 0 a press
                        // on the shared spot edits the start angle, not the major axis.
                        IActionReceiver.SetCursorPosition(start.X, start.Y);
                        editingState = EllipticalArcEditingState.StartAngle;
                        // The angle sub-action is subscribed, pushed, then initialized with the
                        // center and a point one unit along +X. angleGetting_ActionCompleted reads
                        // editingState to tell a start edit from an end edit.
                        angleGetting = IActionReceiver.CreateAngleGettingAction();
                        angleGetting.ActionCompleted += angleGetting_ActionCompleted;

                        IActionReceiver.PushAction(angleGetting);
                        angleGetting.Initialize(
                            IActionReceiver, center,
                            new GsiPoint(center.X + 1.0f, center.Y));
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, end))
                    {
                        IActionReceiver.SetCursorPosition(end.X, end.Y);
                        editingState = EllipticalArcEditingState.EndAngle;
                        angleGetting = IActionReceiver.CreateAngleGettingAction();
                        angleGetting.ActionCompleted += angleGetting_ActionCompleted;

                        IActionReceiver.PushAction(angleGetting);
                        angleGetting.Initialize(
                            IActionReceiver, center,
                            new GsiPoint(center.X + 1.0f, center.Y));
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, p1))
                    {
                        // Quadrant hotspots get a length sub-action measured from the center along
                        // the hotspot's direction and validated by ValidateAxisLength.
                        IActionReceiver.SetCursorPosition(p1.X, p1.Y);
                        editingState = EllipticalArcEditingState.FirstQuadrant;

                        lengthGetting = IActionReceiver.CreateLengthGettingAction();
                        lengthGetting.ActionCompleted +=
                            lengthtGetting_ActionCompleted;
                        EventHandler<LengthValidationEventArgs> handlerForValidation =
                             new EventHandler<LengthValidationEventArgs>(ValidateAxisLength);

                        IActionReceiver.PushAction(lengthGetting);
                        lengthGetting.Initialize(
                             IActionReceiver,
                             editingEllipticalArc.CenterPoint, axisAngle, true, handlerForValidation);
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, p2))
                    {
                        IActionReceiver.SetCursorPosition(p2.X, p2.Y);
                        editingState = EllipticalArcEditingState.SecondQuadrant;

                        lengthGetting = IActionReceiver.CreateLengthGettingAction();
                        lengthGetting.ActionCompleted +=
                            lengthtGetting_ActionCompleted;
                        EventHandler<LengthValidationEventArgs> handlerForValidation =
                             new EventHandler<LengthValidationEventArgs>(ValidateAxisLength);

                        IActionReceiver.PushAction(lengthGetting);
                        lengthGetting.Initialize(
                             IActionReceiver,
                             editingEllipticalArc.CenterPoint, axisAngle + (float)(Math.PI / 2.0), true, handlerForValidation);
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, p3))
                    {
                        IActionReceiver.SetCursorPosition(p3.X, p3.Y);
                        editingState = EllipticalArcEditingState.ThirdQuadrant;

                        lengthGetting = IActionReceiver.CreateLengthGettingAction();
                        lengthGetting.ActionCompleted +=
                            lengthtGetting_ActionCompleted;
                        EventHandler<LengthValidationEventArgs> handlerForValidation =
                            new EventHandler<LengthValidationEventArgs>(ValidateAxisLength);

                        IActionReceiver.PushAction(lengthGetting);
                        lengthGetting.Initialize(
                            IActionReceiver,
                            editingEllipticalArc.CenterPoint, axisAngle + (float)Math.PI, true, handlerForValidation);
                    }
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, p4))
                    {
                        IActionReceiver.SetCursorPosition(p4.X, p4.Y);
                        editingState = EllipticalArcEditingState.FourthQuadrant;

                        lengthGetting = IActionReceiver.CreateLengthGettingAction();
                        lengthGetting.ActionCompleted +=
                            lengthtGetting_ActionCompleted;
                        EventHandler<LengthValidationEventArgs> handlerForValidation =
                            new EventHandler<LengthValidationEventArgs>(ValidateAxisLength);

                        IActionReceiver.PushAction(lengthGetting);
                        lengthGetting.Initialize(
                            IActionReceiver,
                            editingEllipticalArc.CenterPoint, axisAngle + (float)(Math.PI * 1.5), true, handlerForValidation);
                    } // End of Radius editing
                    else if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, center))
                    {
                        // A center press records drag anchors, so MouseMove and Draw can preview
                        // the center following the mouse, while the point sub-action supplies the
                        // committed position.
                        movingStartedPoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
                        movingCurrentPoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);

                        // The mouse cursor should follow the center point
                        IActionReceiver.SetCursorPosition(center.X, center.Y);
                        editingState = EllipticalArcEditingState.Center;

                        pointGetting = IActionReceiver.CreatePointGettingAction();
                        pointGetting.ActionCompleted += pointGetting_ActionCompleted;

                        IActionReceiver.PushAction(pointGetting);
                        // Initialized with a clone of the center.
                        pointGetting.Initialize(IActionReceiver, editingEllipticalArc.CenterPoint.Clone());
                    }
                    else if ((Control.ModifierKeys & Keys.Shift) == 0 && OnShape(mouseEventArgs.X, mouseEventArgs.Y))
                    {
                        // A press on the curve without Shift starts a whole-shape drag, which
                        // MouseUp applies.
                        editingState = EllipticalArcEditingState.Moving;

                        movingStartedPoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
                        movingCurrentPoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
                    }
                    else
                    {
                        // A miss leaves the state at None, so the press is not marked handled.
                        editingState = EllipticalArcEditingState.None;
                    }
                } // End of starting editing

                // Handled stays false only when nothing was hit from None. Presses in other
                // non-finished states are always handled.
                mouseEventArgs.Handled = editingState != EllipticalArcEditingState.None;
            }
            else if (editingState == EllipticalArcEditingState.JustFinished)
            {
                // Any press after a commit, with any button, only clears JustFinished and is
                // consumed.
                editingState = EllipticalArcEditingState.None;
                mouseEventArgs.Handled = true;
            }
        }

        /// <summary>
        /// Tracks the drag for Moving and Center and chooses the cursor. It always marks the event
        /// handled and repaints the action layers, so Draw refreshes the preview on each move.
        /// </summary>
        public override void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            // Update current point for displaying dynamic feedback when user move the shape
            if (editingState == EllipticalArcEditingState.Moving || editingState == EllipticalArcEditingState.Center)
            {
                movingCurrentPoint.Copy(mouseEventArgs.X, mouseEventArgs.Y);
            }

            // The moving cursor shows over the bare curve while idle and throughout a body drag;
            // the selecting cursor shows everywhere else, hotspots included.
            if ((OnShape(mouseEventArgs.X, mouseEventArgs.Y) && OnHotspots(mouseEventArgs.X, mouseEventArgs.Y) == false && editingState == EllipticalArcEditingState.None)
                || editingState == EllipticalArcEditingState.Moving)
            {
                IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Moving);
            }
            else
            {
                IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(
                   CanvasCursorType.Selecting);
            }

            mouseEventArgs.Handled = true;
            IActionReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
        }

        /// <summary>
        /// Commits a body drag: the offset from the press point to the release point moves the arc
        /// as one 'Elliptical Arc Move' undo entry. Only the Moving state is handled here; the
        /// Center state is committed by the point sub-action's handler.
        /// </summary>
        public override void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentOutOfRangeException("mouseEventArgs");
            }
            if (editingState == EllipticalArcEditingState.Moving)
            {
                // The state is cleared first, so even a drag of zero length ends the move.
                editingState = EllipticalArcEditingState.None;
                // Example: a press at (5, 5) and a release at (8, 9) move the arc by (3, 4).
                float dx = mouseEventArgs.X - movingStartedPoint.X;
                float dy = mouseEventArgs.Y - movingStartedPoint.Y;

                // Move only when there is actually movement
                if (dx != 0 || dy != 0)
                {
                    // Backup editing shape and create undo command
                    GsiShape undoBackup = editingEllipticalArc.Clone();

                    ActionToken actionToken = IActionReceiver.UndoRedoStack.IssueNewToken(
                        IActionReceiver.CanvasId, "Elliptical Arc Move");
                    editingEllipticalArc.Move(dx, dy);
                    IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                    PerformActionCompleted();

                    // Save the undo action token
                    IActionReceiver.ShapePropertyChanged(editingEllipticalArc);

                    ICommand c = CreateShapePropertyChangedCmd(undoBackup, editingEllipticalArc);
                    actionToken.AddCommand(c);
                    IActionReceiver.UndoRedoStack.ReturnToken(actionToken);
                }
            }
        }

        public override void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
        {
            // Turn this off, panning and zooming only when not editing
        }

        /// <summary>
        /// Ends the action from outside. It terminates the sub-action for the current state,
        /// returns to None with the selecting cursor, and reports completion with
        /// ActionResultEventArgs(true, false). Unlike Escape, it runs in any state, None included,
        /// and requests no repaint.
        /// </summary>
        public override void Terminate()
        {
            if (editingState == EllipticalArcEditingState.FirstQuadrant ||
                editingState == EllipticalArcEditingState.SecondQuadrant ||
                editingState == EllipticalArcEditingState.ThirdQuadrant ||
                editingState == EllipticalArcEditingState.FourthQuadrant)
            {
                lengthGetting.Terminate();
            }
            else if (editingState == EllipticalArcEditingState.Center)
            {
                pointGetting.Terminate();
            }
            else if (editingState == EllipticalArcEditingState.StartAngle || editingState == EllipticalArcEditingState.EndAngle)
            {
                angleGetting.Terminate();
            }

            editingState = EllipticalArcEditingState.None;

            IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(
               CanvasCursorType.Selecting);
            PerformActionCompleted(new ActionResultEventArgs(true, false));
        }
        #endregion

        #endregion

        #region Nested Types

        /// <summary>
        /// Interaction states. The values from Center to EndAngle also serve as hotspot ids: they
        /// are cast to int for ToggleHotspot and AddHotspot and cast back from HotspotId in
        /// MoveHotsSpots, DrawMultipleSelectedHotspots and DrawMultipleEditing.
        /// </summary>
        private enum EllipticalArcEditingState : int
        {
            None = 0,
            Center = 1,
            FirstQuadrant = 2,
            SecondQuadrant = 3,
            ThirdQuadrant = 4,
            FourthQuadrant = 5,
            StartAngle = 6,
            EndAngle = 7,
            JustFinished = 8,
            Moving = 9,
            Rotating = 10,
        }

        #endregion
    }
}
