/*
 * Collects an angle on the canvas by chaining up to three point-picking sub-actions: a reference
 * point, a direction point that fixes the start ray, and an end point whose ray closes the angle.
 * The angle is the rise in Atan2 angle from the start ray to the end ray, in radians, within [0,
 * 2π). The receiver creates each sub-action and the action pushes it; that sub-action's completion
 * handler removes it and pushes the next, and currentState records which one is live. The
 * Initialize overloads enter this chain at different stages. During the end stage, MouseMove
 * recomputes the angle and mirrors it in degrees in a numeric text box, where a typed value can
 * finish the action instead.
 */
using System;
using System.Collections.Generic;
using Gsi.Framework;
using Gsi.Framework.Shapes;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;

namespace ZalmeFen.Controls.ControlCanvas.GettingAction
{
    /// <summary>
    /// To select an angle with one reference point and two set of reference axes
    /// </summary>
    public class AngleGettingAction : IAction, IDisposable
    {
        #region IAction implementation

        /// <summary>
        /// Raised when the angle is settled from the points, from the text box, or by Terminate.
        /// The normal completions build ActionResultEventArgs with no arguments, while Terminate
        /// passes true. Every path that raises it first removes and disposes the text box.
        /// </summary>
        public event EventHandler<ActionResultEventArgs> ActionCompleted;

        #endregion
        #region priveate variables
        /// <summary>
        /// Point-picking sub-actions for the three stages. The receiver creates each one, this
        /// action pushes it onto the receiver, and the sub-action's own completion handler removes
        /// it again.
        /// </summary>
        private PointGettingAction referencePointGetting;
        private PointGettingAction directionPointGetting;
        private PointGettingAction endPointGetting;
        private float acquiredAngle;
        /// <summary>
        /// refPoint and directionPoint are filled with Copy or Clone2D. endPoint can instead be set
        /// to the end sub-action's AcquiredPoint object itself, in MouseMove and on completion.
        /// </summary>
        private GsiPoint refPoint;
        private GsiPoint directionPoint;
        private GsiPoint endPoint;
        private IActionReceiver iActReceiver;
        /// <summary>
        /// Changed only by the Initialize overloads, the completion handlers and the Refer Angle
        /// handler. Tooltip setters, MouseMove, Draw and Terminate all branch on it.
        /// </summary>
        private AngleGettingStatus currentState;
        /// <summary>
        /// Radius in screen pixels for the guide arc and for the box's distance from the reference
        /// point. It is converted with DistanceToReal each time it is used.
        /// </summary>
        private float angleShowRadiusInPixel;
        private bool showEndPointDirection;
        ContextMenuItemInfo mnuAngleGetting;
        ContextMenuItemInfo mnuReferAngle;
        /// <summary>
        /// While this is EnteringStarted, MouseMove stops writing the mouse angle into the box, so
        /// typed text is not overwritten.
        /// </summary>
        AngleGettingTextBoxStatus angleGettingTextBoxStatus;
        ZalmeFen.Controls.ControlCanvas.NumericTextBox angleTxtbox;
        /// <summary>
        /// Set by the Enter Angle menu item and never cleared in this class. For showing the box,
        /// drawing the guides and hiding that menu item, it counts the same as the environment's
        /// ShowOnscreenValueBoxes.
        /// </summary>
        private bool textBoxesEnabledFromMenu;
        /// <summary>
        /// Optional callback that receives angles in radians. When it is null, every computed or
        /// typed angle is accepted.
        /// </summary>
        private EventHandler<AngleValidationEventArgs> validateAngle;
        /// <summary>
        /// Stored so that each sub-action gets its text when it is created, including sub-actions
        /// recreated after a Refer Angle restart.
        /// </summary>
        string referencePointTooltip;
        string directionPointTooltip;
        string angleTooltip;
        #endregion private variables

        #region public properties
        public bool ShowEndPointDirection
        {
            get
            {
                return showEndPointDirection;
            }
            set
            {
                showEndPointDirection = value;
            }
        }
        /// <summary>
        /// Radians. Angles computed from points lie in [0, 2π). A typed angle is the box value
        /// times π/180, so the default -1000 to 1000 degree limits allow roughly -17.45 to 17.45.
        /// </summary>
        public float AcquiredAngle
        {
            get
            {
                return acquiredAngle;
            }
            set
            {
                acquiredAngle = value;
            }
        }
        public string ReferencePointTooltip
        {
            get
            {
                return referencePointTooltip;
            }
            set
            {
                referencePointTooltip = value;
                // Only the sub-action of the matching stage gets the new text at once; later
                // stages read it from the field when they are created.
                if (currentState == AngleGettingStatus.ReferencePoint)
                    referencePointGetting.Tooltip = value;
            }
        }
        public string AngleTooltip
        {
            get
            {
                return angleTooltip;
            }
            set
            {
                angleTooltip = value;
                if (currentState == AngleGettingStatus.EndPoint)
                    endPointGetting.Tooltip = value;
            }
        }
        public string ReferenceDirectionTooltip
        {
            get
            {
                return directionPointTooltip;
            }
            set
            {
                directionPointTooltip = value;
                if (currentState == AngleGettingStatus.DirectionPoint)
                    directionPointGetting.Tooltip = value;
            }
        }
        /// <summary>
        /// Stage of the pick sequence. It stays None until an Initialize overload runs.
        /// </summary>
        private enum AngleGettingStatus
        {
            None,
            ReferencePoint,
            DirectionPoint,
            EndPoint
        }

        /// <summary>
        /// Only EnteringStarted is ever tested, in MouseMove. The other values just reset the state
        /// or record a finished entry.
        /// </summary>
        private enum AngleGettingTextBoxStatus
        {
            None = 0x0000,
            EnteringStarted = 0x0004,
            ValueEntered = 0x0008
        }
        #endregion public properties
        /// <summary>
        /// Construct a new instance of the AngleGettingAction class.
        /// </summary>
        public AngleGettingAction()
        {
            currentState = AngleGettingStatus.None;
            // Points exist from construction, so Draw, MouseMove and GetAngle have objects to read
            // before any pick. Initialize overloads may replace refPoint and directionPoint.
            refPoint = new GsiPoint();
            directionPoint = new GsiPoint();
            endPoint = new GsiPoint();
            angleShowRadiusInPixel = 100f;
        }
        #region helper functions
        /// <summary>
        /// Builds the hidden degree-entry box and registers it through AddController, so
        /// iActReceiver must already be assigned; every caller sets it first. Values show with one
        /// decimal. The limits default to -1000 to 1000, and two Initialize overloads narrow them
        /// afterwards.
        /// </summary>
        private void InitilizeTextBox()
        {
            angleTxtbox = new ZalmeFen.Controls.ControlCanvas.NumericTextBox();
            
            angleTxtbox.Width = 39;
            angleTxtbox.TextFormat = "f1";            
            angleTxtbox.MinimumAllowed = -1000;
            angleTxtbox.MaximumAllowed = 1000;
            angleTxtbox.Visible = false;
            angleTxtbox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            angleTxtbox.UseDefaultTabOrder = false;
            angleTxtbox.ValueEnteringStarted += new EventHandler(angleTxtbox_ValueEnteringStarted);
            angleTxtbox.ValueEnteringFinished += new System.ComponentModel.CancelEventHandler(angleTxtbox_ValueEnteringFinished);
            angleTxtbox.ValueEnteringCanceled += new EventHandler(angleTxtbox_ValueEnteringCanceled);
            iActReceiver.AddController(angleTxtbox);
        }

        /// <summary>
        /// Centers the box on the bisector of the current angle, at the guide radius from refPoint.
        /// Example: a direction angle of 0 and an AcquiredAngle of π/2 give angleDir π/4, so the
        /// box sits midway between the two rays. It is then shifted by half its width and height so
        /// that point is its middle.
        /// </summary>
        private void PlaceTextBoxes()
        {
            float baseAngle = AcquiredAngle;
            baseAngle = refPoint.DirectionAngleTo(directionPoint);
            float distanceRealTime = iActReceiver.DistanceToReal(angleShowRadiusInPixel);
            double angleDir = AcquiredAngle / 2 + baseAngle;
            // A bisector in [0, 0.15) radians is moved 0.15 lower. For a base of 0 and an angle of
            // 0.2, angleDir goes from 0.1 to -0.05.
            if (angleDir >= 0 && angleDir < 0.15)
                angleDir -= 0.15;
            float cxPos = refPoint.X + distanceRealTime * (float)Math.Cos(angleDir);
            float cyPos = refPoint.Y + distanceRealTime * (float)Math.Sin(angleDir);
            System.Drawing.Point pt = iActReceiver.ToPixel(cxPos, cyPos).ToPoint();
            pt.X -= angleTxtbox.Width / 2;
            pt.Y -= angleTxtbox.Height / 2;
            UpdateTextBoxPlacement(angleTxtbox, pt);
        }

        /// <summary>
        /// Moves the box only when the new spot differs by more than 2 pixels on either axis. A
        /// shift from (100, 50) to (102, 51) keeps the old location, while one to (103, 50) moves
        /// it.
        /// </summary>
        private static void UpdateTextBoxPlacement(NumericTextBox textBox, System.Drawing.Point location)
        {
            if (Math.Abs(textBox.Location.X - location.X) > 2 ||
                Math.Abs(textBox.Location.Y - location.Y) > 2)
            {
                textBox.Location = location;
            }
        }

        /// <summary>
        /// Enables the box for the rest of this action. It appears at the next MouseMove in the end
        /// stage, because SetTextBoxesVisibility checks this flag.
        /// </summary>
        private void mnuAngleGetting_Clicked(object sender, EventArgs args)
        {
            textBoxesEnabledFromMenu = true;
        }
        /// <summary>
        /// Restarts the pick from a new reference point. The live sub-action is ended, the box is
        /// replaced by a fresh one with the default limits, and the angle resets to 0, while
        /// validateAngle is kept.
        /// </summary>
        private void mnuReferAngle_Clicked(object sender, EventArgs args)
        {
            // Each completion handler does nothing beyond RemoveAction when its result reports
            // termination, so ending the live stage here pushes no next stage.
            if (currentState == AngleGettingStatus.ReferencePoint)
            {
                referencePointGetting.Terminate();
            }
            else if (currentState == AngleGettingStatus.DirectionPoint)
            {
                directionPointGetting.Terminate();
            }
            else if (currentState == AngleGettingStatus.EndPoint)
            {
                endPointGetting.Terminate();
            }
            iActReceiver.RemoveController(angleTxtbox);
            angleTxtbox.Dispose();
            // Same order as Initialize(IActionReceiver): push the sub-action, rebuild the box, set
            // the tooltip, initialize it, then subscribe to it.
            referencePointGetting = iActReceiver.CreatePointGettingAction();
            iActReceiver.PushAction(referencePointGetting);
            InitilizeTextBox();
            referencePointGetting.Tooltip = referencePointTooltip;
            referencePointGetting.Initialize(iActReceiver);
            referencePointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(referencePointGetting_ActionCompleted);
            currentState = AngleGettingStatus.ReferencePoint;
            acquiredAngle = 0;
        }
        /// <summary>
        /// Reference stage finished: the picked point is copied into refPoint and the direction
        /// stage starts, initialized with that point. If termination is reported, nothing follows.
        /// </summary>
        private void referencePointGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            iActReceiver.RemoveAction(referencePointGetting);
            if (!args.TerminationOccurred)
            {
                refPoint.Copy(referencePointGetting.AcquiredPoint);
                directionPointGetting = iActReceiver.CreatePointGettingAction();
                directionPointGetting.Tooltip = directionPointTooltip;
                iActReceiver.PushAction(directionPointGetting);
                directionPointGetting.Initialize(iActReceiver, refPoint);
                directionPointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(directionPointGetting_ActionCompleted);
                currentState = AngleGettingStatus.DirectionPoint;
            }

        }

        /// <summary>
        /// Direction stage finished: the point is copied into directionPoint and the end stage
        /// starts, with ForceDisableTextBoxes set as on every end sub-action created here.
        /// </summary>
        private void directionPointGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            iActReceiver.RemoveAction(directionPointGetting);
            if (!args.TerminationOccurred)
            {
                directionPoint.Copy(directionPointGetting.AcquiredPoint);
                endPointGetting = iActReceiver.CreatePointGettingAction();
                endPointGetting.Tooltip = angleTooltip;
                endPointGetting.ForceDisableTextBoxes = true;
                iActReceiver.PushAction(endPointGetting);
                endPointGetting.Initialize(iActReceiver, refPoint);
                endPointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(endPointGetting_ActionCompleted);
                currentState = AngleGettingStatus.EndPoint;
            }
        }

        /// <summary>
        /// End stage finished: computes the final angle, offers it to the validator if there is
        /// one, then either completes the action or restarts the end stage. If termination is
        /// reported, the action stays in its current state with nothing pushed.
        /// </summary>
        private void endPointGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            iActReceiver.RemoveAction(endPointGetting);
            if (args.TerminationOccurred)
            {
            }
            else
            {
                // Saved before endPoint is reassigned. If the angle is rejected, the backup point
                // seeds the restarted sub-action and the backup angle is put back.
                GsiPoint backup = endPoint.Clone();
                float AcquiredAngleBackup = acquiredAngle;
                endPoint = endPointGetting.AcquiredPoint;
                double angle1 = Math.Atan2(directionPoint.Y - refPoint.Y, directionPoint.X - refPoint.X);
                double angle2 = Math.Atan2(endPoint.Y - refPoint.Y, endPoint.X - refPoint.X);

                // angle1 is lifted into [0, 2π) and angle2 into [angle1, angle1 + 2π), so their
                // difference is the sweep in [0, 2π). Example: from the origin, direction (1, 0)
                // and end (0, -1) give angle1 0 and angle2 -π/2, which is lifted to 3π/2, so the
                // angle is 3π/2.
                while (angle1 < 0)
                    angle1 += 2 * Math.PI;
                while (angle2 < angle1)
                    angle2 += 2 * Math.PI;

                acquiredAngle = (float)(angle2 - angle1);
                if (validateAngle != null)
                {
                    AngleValidationEventArgs angleValidationEvent = new AngleValidationEventArgs(acquiredAngle);
                    validateAngle(this, angleValidationEvent);
                    if (angleValidationEvent.AngleIsValid)
                    {
                        iActReceiver.RemoveController(angleTxtbox);
                        angleTxtbox.Dispose();
                        if (ActionCompleted != null)
                            ActionCompleted(this, new ActionResultEventArgs());
                    }
                    else
                    {
                        // Rejected: a new end sub-action starts at the previous end point and the
                        // previous angle is restored, so the user picks again. This sub-action
                        // gets no tooltip.
                        endPointGetting = iActReceiver.CreatePointGettingAction();
                        endPointGetting.ForceDisableTextBoxes = true;
                        endPointGetting.AcquiredPoint.Copy(backup);
                        acquiredAngle = AcquiredAngleBackup;
                        iActReceiver.PushAction(endPointGetting);
                        endPointGetting.Initialize(iActReceiver, refPoint);
                        endPointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(endPointGetting_ActionCompleted);
                        currentState = AngleGettingStatus.EndPoint;
                    }
                }
                else
                {
                    // Without a validator the computed angle is always accepted.
                    iActReceiver.RemoveController(angleTxtbox);
                    angleTxtbox.Dispose();
                    if (ActionCompleted != null)
                        ActionCompleted(this, new ActionResultEventArgs());
                }
            }
        }

        /// <summary>
        /// Ends the typing state so MouseMove writes the mouse angle into the box again.
        /// </summary>
        private void angleTxtbox_ValueEnteringCanceled(object sender, EventArgs e)
        {
            angleGettingTextBoxStatus = AngleGettingTextBoxStatus.None;
        }

        /// <summary>
        /// Finishes the action from a typed value. The box holds degrees, so 90 becomes about
        /// 1.5708 radians for both the validator and AcquiredAngle.
        /// </summary>
        private void angleTxtbox_ValueEnteringFinished(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (validateAngle != null)
            {
                // The validator gets radians, as on the mouse paths.
                AngleValidationEventArgs args = new AngleValidationEventArgs(angleTxtbox.TextBoxValue * (float)Math.PI / 180);
                validateAngle(this, args);
                if (!args.AngleIsValid)
                {
                    // Setting Cancel leaves the box open with the error shown. The validator's
                    // message is used when it gives one, otherwise a fixed text.
                    e.Cancel = true;
                    if (!string.IsNullOrEmpty(args.ErrorMessage))
                        SetTextBoxError(args.ErrorMessage);
                    else
                        SetTextBoxError("Angle Is Invalid");
                }
            }
            if (!e.Cancel)
            {
                // The live sub-action is ended, whichever stage it is in, so the typed angle
                // replaces any pick.
                if (currentState == AngleGettingStatus.ReferencePoint)
                    referencePointGetting.Terminate();
                else if (currentState == AngleGettingStatus.DirectionPoint)
                    directionPointGetting.Terminate();
                else if (currentState == AngleGettingStatus.EndPoint)
                    endPointGetting.Terminate();
                angleGettingTextBoxStatus = AngleGettingTextBoxStatus.ValueEntered;
                AcquiredAngle = angleTxtbox.TextBoxValue * (float)Math.PI / 180;

                // The handlers are detached before the box is removed from the receiver and
                // disposed.
                angleTxtbox.ValueEnteringStarted -= new EventHandler(angleTxtbox_ValueEnteringStarted);
                angleTxtbox.ValueEnteringFinished -= new System.ComponentModel.CancelEventHandler(angleTxtbox_ValueEnteringFinished);
                iActReceiver.RemoveController(angleTxtbox);
                angleTxtbox.Dispose();
                if (ActionCompleted != null)
                    ActionCompleted(this, new ActionResultEventArgs());
            }
        }

        /// <summary>
        /// Shows the message on whichever box is current. Refer Angle replaces the box, and the
        /// finishing paths dispose it.
        /// </summary>
        public void SetTextBoxError(string error)
        {
            angleTxtbox.ShowError(error);
        }

        private void angleTxtbox_ValueEnteringStarted(object sender, EventArgs e)
        {
            angleGettingTextBoxStatus = AngleGettingTextBoxStatus.EnteringStarted;
        }

        /// <summary>
        /// The box is visible only in the end stage and only when the environment or the menu
        /// enables it. Focus is taken only at the moment it turns visible, not on every later move.
        /// </summary>
        private void SetTextBoxesVisibility()
        {
            if (currentState == AngleGettingStatus.EndPoint &&
                (iActReceiver.Environment.ShowOnscreenValueBoxes || textBoxesEnabledFromMenu))
            {
                if (!angleTxtbox.Visible)
                {
                    angleTxtbox.Visible = true;
                    angleTxtbox.Focus();
                }
            }
            else
            {
                if (angleTxtbox.Visible)
                    angleTxtbox.Visible = false;
            }
        }

        /// <summary>
        /// Gives the same sweep as the end-stage handler, with the roles swapped. directionAngle is
        /// lifted to at least endPointAngle, then (2π + end - direction) mod 2π lands in [0, 2π).
        /// Example: origin, direction (1, 0), end (0, 1): end is π/2, direction 0 is lifted to 2π,
        /// and the result is π/2. Coincident rays give 2π mod 2π = 0.
        /// </summary>
        private static float GetAngle(GsiPoint refPoint, GsiPoint directionPoint, GsiPoint endPoint)
        {
            double endPointAngle = System.Math.Atan2(endPoint.Y - refPoint.Y, endPoint.X - refPoint.X);
            double directionAngle = System.Math.Atan2(directionPoint.Y - refPoint.Y, directionPoint.X - refPoint.X);
            while (endPointAngle < 0)
                endPointAngle += 2 * System.Math.PI;
            while (directionAngle < endPointAngle)
                directionAngle += 2 * System.Math.PI;
            return (float)((2 * System.Math.PI + endPointAngle - directionAngle) % (System.Math.PI * 2));
        }
        #endregion
        #region IAction implementation
        /// <summary>
        /// Draws guides only in two cases. In the end stage, when the box is enabled, it draws a
        /// dashed radius along the start ray, an arc around refPoint of radius r given the start
        /// angle and the acquired angle as its last two arguments, optionally the end ray, and a
        /// black border around the box.
        /// </summary>
        public void Draw(IShapeDraw graphics)
        {
            if (currentState == AngleGettingStatus.EndPoint)
            {
                if (iActReceiver.Environment.ShowOnscreenValueBoxes || textBoxesEnabledFromMenu)
                {
                    float r = iActReceiver.DistanceToReal(angleShowRadiusInPixel);
                    double angle = AcquiredAngle;
                    float ang1 = refPoint.DirectionAngleTo(directionPoint);

                    graphics.SetDrawingColor(iActReceiver.Environment.ActionGuidesAndTextColor);
                    graphics.EnableDashMode();
                    double x = refPoint.X + r * Math.Cos((float)ang1);
                    double y = refPoint.Y + r * Math.Sin((float)ang1);
                    graphics.DrawLine(refPoint.X, refPoint.Y, (float)x, (float)y);
                    graphics.DrawEllipticalArc(refPoint.X, refPoint.Y, r, 1, 0, ang1, (float)angle);
                    if (ShowEndPointDirection)
                        graphics.DrawLine(refPoint.X, refPoint.Y, endPoint.X, endPoint.Y);

                    graphics.DisableDashMode();
                    graphics.DrawBorder(angleTxtbox, GsiColor.Black);
                }
            }
            else if (currentState == AngleGettingStatus.DirectionPoint)
            {
                graphics.SetDrawingColor(iActReceiver.Environment.ActionGuidesAndTextColor);
                graphics.EnableDashMode();
                // In the direction stage the dashed line follows the direction sub-action's
                // current point, and only when ShowEndPointDirection is set.
                if (ShowEndPointDirection)
                    graphics.DrawLine(refPoint.X, refPoint.Y, directionPointGetting.AcquiredPoint.X, directionPointGetting.AcquiredPoint.Y);
                graphics.DisableDashMode();
            }
        }

        /// <summary>
        /// Enter Angle is offered only while neither the environment nor the menu flag enables the
        /// box, so one click removes it from later menus. Refer Angle is added in every stage
        /// except ReferencePoint. Both items are built on first use and reused.
        /// </summary>
        public void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
        {
            if (!iActReceiver.Environment.ShowOnscreenValueBoxes && !textBoxesEnabledFromMenu)
            {
                if (mnuAngleGetting == null)
                {
                    mnuAngleGetting = new ContextMenuItemInfo("AngleGettingAction_EnterAngle", "Enter Angle", new EventHandler(mnuAngleGetting_Clicked));
                }
                menus.Add(mnuAngleGetting);
            }
            if (currentState != AngleGettingStatus.ReferencePoint)
            {
                if (mnuReferAngle == null)
                {
                    mnuReferAngle = new ContextMenuItemInfo("AngleGettingAction_ReferAngle", "Refer Angle", new EventHandler(mnuReferAngle_Clicked));
                }
                menus.Add(mnuReferAngle);
            }
        }

        /// <summary>
        /// Full sequence starting at the reference point. The receiver must not be null, and it is
        /// stored before InitilizeTextBox, which registers the box with it.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver)
        {
            if (actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }
            iActReceiver = actReceiver;
            referencePointGetting = iActReceiver.CreatePointGettingAction();
            iActReceiver.PushAction(referencePointGetting);
            InitilizeTextBox();
            referencePointGetting.Tooltip = referencePointTooltip;
            referencePointGetting.Initialize(iActReceiver);
            referencePointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(referencePointGetting_ActionCompleted);
            currentState = AngleGettingStatus.ReferencePoint;
        }

        /// <summary>
        /// Starts at the direction stage, using Clone2D of the given reference point as refPoint.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, GsiPoint referencePoint)
        {
            if (actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }
            if (referencePoint == null)
            {
                throw new ArgumentNullException("referencePoint");
            }
            iActReceiver = actReceiver;
            refPoint = referencePoint.Clone2D();
            InitilizeTextBox();
            directionPointGetting = iActReceiver.CreatePointGettingAction();
            directionPointGetting.Tooltip = directionPointTooltip;
            iActReceiver.PushAction(directionPointGetting);
            directionPointGetting.Initialize(iActReceiver, refPoint);
            directionPointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(directionPointGetting_ActionCompleted);
            currentState = AngleGettingStatus.DirectionPoint;
        }

        /// <summary>
        /// Starts directly at the end stage from the given reference and start points, with no
        /// validator and the default box limits.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, GsiPoint referencePoint, GsiPoint angleStartingDirectionPoint)
        {
            if (actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }
            if (referencePoint == null)
            {
                throw new ArgumentNullException("referencePoint");
            }
            if (angleStartingDirectionPoint == null)
            {
                throw new ArgumentNullException("angleStartingDirectionPoint");
            }
            iActReceiver = actReceiver;
            refPoint = referencePoint.Clone2D();
            directionPoint = angleStartingDirectionPoint.Clone2D();
            InitilizeTextBox();
            endPointGetting = iActReceiver.CreatePointGettingAction();
            endPointGetting.ForceDisableTextBoxes = true;
            endPointGetting.Tooltip = angleTooltip;
            iActReceiver.PushAction(endPointGetting);
            endPointGetting.Initialize(iActReceiver, refPoint);
            endPointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(endPointGetting_ActionCompleted);
            currentState = AngleGettingStatus.EndPoint;
        }

        /// <summary>
        /// Same as the previous overload, plus a validator that is asked on each end-stage mouse
        /// move, on end-pick completion and on typed values. Null means every angle is accepted.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, GsiPoint referencePoint, GsiPoint angleStartingDirectionPoint, EventHandler<AngleValidationEventArgs> validateAngle)
        {
            if (actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }
            if (referencePoint == null)
            {
                throw new ArgumentNullException("referencePoint");
            }
            if (angleStartingDirectionPoint == null)
            {
                throw new ArgumentNullException("angleStartingDirectionPoint");
            }
            iActReceiver = actReceiver;
            refPoint = referencePoint.Clone2D();
            directionPoint = angleStartingDirectionPoint.Clone2D();
            this.validateAngle = validateAngle;
            InitilizeTextBox();
            endPointGetting = iActReceiver.CreatePointGettingAction();
            endPointGetting.ForceDisableTextBoxes = true;
            endPointGetting.Tooltip = angleTooltip;
            iActReceiver.PushAction(endPointGetting);
            endPointGetting.Initialize(iActReceiver, refPoint);
            endPointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(endPointGetting_ActionCompleted);
            currentState = AngleGettingStatus.EndPoint;
        }
        /// <summary>
        /// Also preloads an end point: the sub-action's AcquiredPoint is set to it and the angle is
        /// computed with GetAngle, so AcquiredAngle has a value before the first mouse move.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, GsiPoint referencePoint, GsiPoint angleStartingDirectionPoint, GsiPoint angleEndDirectionPoint,
            EventHandler<AngleValidationEventArgs> validateAngle)
        {
            if (actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }
            if (referencePoint == null)
            {
                throw new ArgumentNullException("referencePoint");
            }
            if (angleStartingDirectionPoint == null)
            {
                throw new ArgumentNullException("angleStartingDirectionPoint");
            }
            iActReceiver = actReceiver;
            refPoint = referencePoint.Clone2D();
            directionPoint = angleStartingDirectionPoint.Clone2D();
            this.validateAngle = validateAngle;
            InitilizeTextBox();
            endPointGetting = iActReceiver.CreatePointGettingAction();
            endPointGetting.ForceDisableTextBoxes = true;
            endPointGetting.Tooltip = angleTooltip;
            endPointGetting.AcquiredPoint.Copy(angleEndDirectionPoint);
            endPoint = endPointGetting.AcquiredPoint.Clone2D();
            acquiredAngle = GetAngle(refPoint, directionPoint, endPoint);
            iActReceiver.PushAction(endPointGetting);
            endPointGetting.Initialize(iActReceiver, refPoint);
            endPointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(endPointGetting_ActionCompleted);
            currentState = AngleGettingStatus.EndPoint;
        }

        /// <summary>
        /// The limits restrict the degrees typed in the box and may come in either order: (90, -45)
        /// gives -45 to 90. The mouse-computed angle is not checked against them.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, GsiPoint referencePoint, GsiPoint angleStartingDirectionPoint, float angleMinimumLimit, float angleMaximumLimit)
        {
            if (actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }
            if (referencePoint == null)
            {
                throw new ArgumentNullException("referencePoint");
            }
            if (angleStartingDirectionPoint == null)
            {
                throw new ArgumentNullException("angleStartingDirectionPoint");
            }
            iActReceiver = actReceiver;
            refPoint = referencePoint.Clone2D();
            directionPoint = angleStartingDirectionPoint.Clone2D();
            InitilizeTextBox();
            angleTxtbox.MinimumAllowed = Math.Min(angleMinimumLimit, angleMaximumLimit);
            angleTxtbox.MaximumAllowed = Math.Max(angleMinimumLimit, angleMaximumLimit);
            endPointGetting = iActReceiver.CreatePointGettingAction();
            endPointGetting.ForceDisableTextBoxes = true;
            endPointGetting.Tooltip = angleTooltip;
            iActReceiver.PushAction(endPointGetting);
            endPointGetting.Initialize(iActReceiver, refPoint);
            endPointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(endPointGetting_ActionCompleted);
            currentState = AngleGettingStatus.EndPoint;
        }
        /// <summary>
        /// Combines the validator with the box limits; the setup is otherwise the same as in the
        /// two overloads above.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, GsiPoint referencePoint, GsiPoint angleStartingDirectionPoint,
            EventHandler<AngleValidationEventArgs> validateAngle, float angleMinimumLimit, float angleMaximumLimit)
        {
            if (actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }
            if (referencePoint == null)
            {
                throw new ArgumentNullException("referencePoint");
            }
            if (angleStartingDirectionPoint == null)
            {
                throw new ArgumentNullException("angleStartingDirectionPoint");
            }
            iActReceiver = actReceiver;
            refPoint = referencePoint.Clone2D();
            directionPoint = angleStartingDirectionPoint.Clone2D();
            this.validateAngle = validateAngle;
            InitilizeTextBox();
            angleTxtbox.MinimumAllowed = Math.Min(angleMinimumLimit, angleMaximumLimit);
            angleTxtbox.MaximumAllowed = Math.Max(angleMinimumLimit, angleMaximumLimit);
            endPointGetting = iActReceiver.CreatePointGettingAction();
            endPointGetting.ForceDisableTextBoxes = true;
            endPointGetting.Tooltip = angleTooltip;
            iActReceiver.PushAction(endPointGetting);
            endPointGetting.Initialize(iActReceiver, refPoint);
            endPointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(endPointGetting_ActionCompleted);
            currentState = AngleGettingStatus.EndPoint;
        }
        public void KeyDown(CanvasKeyEventArgs keyEventArgs)
        {
        }

        public void KeyUp(CanvasKeyEventArgs keyEventArgs)
        {
        }

        public void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        /// <summary>
        /// Live update in the end stage, skipped while the user is typing. endPoint is set to the
        /// end sub-action's AcquiredPoint. A rejected angle restores the previous angle, and a
        /// clone of the previous end point.
        /// </summary>
        public void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }
            if (currentState == AngleGettingStatus.EndPoint && angleGettingTextBoxStatus != AngleGettingTextBoxStatus.EnteringStarted)
            {
                float backup = acquiredAngle;
                GsiPoint backupEndPoint = endPoint.Clone();
                endPoint = endPointGetting.AcquiredPoint;
                acquiredAngle = GetAngle(refPoint, directionPoint, endPoint);
                if (validateAngle != null)
                {
                    AngleValidationEventArgs validation = new AngleValidationEventArgs(acquiredAngle);
                    validateAngle(this, validation);
                    if (!validation.AngleIsValid)
                    {
                        acquiredAngle = backup;
                        endPoint = backupEndPoint;
                    }
                }
                // The box shows degrees, so π/2 radians appears as 90.0 in the f1 format.
                angleTxtbox.TextBoxValue = acquiredAngle * 180f / (float)Math.PI;
                PlaceTextBoxes();
            }
            // Runs on every move in every stage, which is how the box appears after Enter Angle
            // and hides outside the end stage.
            SetTextBoxesVisibility();
        }

        public void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        public void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        /// <summary>
        /// Cancels from any stage: ends the live sub-action, drops the box, and raises
        /// ActionCompleted built with true rather than with no arguments.
        /// </summary>
        public void Terminate()
        {
            if (currentState == AngleGettingStatus.ReferencePoint)
            {
                referencePointGetting.Terminate();
            }
            else if (currentState == AngleGettingStatus.DirectionPoint)
            {
                directionPointGetting.Terminate();
            }
            else if (currentState == AngleGettingStatus.EndPoint)
            {
                endPointGetting.Terminate();
            }
            iActReceiver.RemoveController(angleTxtbox);
            angleTxtbox.Dispose();
            if (ActionCompleted != null)
                ActionCompleted(this, new ActionResultEventArgs(true));
        }
        #endregion IAction implementation
        #region IDisposable implementations
        /// <summary>
        /// Destruct this instance of AngleGettingAction.
        /// </summary>
        ~AngleGettingAction()
        {
            // Called from the finalizer with disposing false, so the box is not touched here.
            Dispose(false);
        }

        private bool isDisposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Disposes the box only when called from Dispose() and not yet disposed. The finishing
        /// paths may already have disposed it.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!isDisposed & disposing)
            {
                if (angleTxtbox != null)
                    angleTxtbox.Dispose();
            }
            isDisposed = true;
        }
        #endregion IDisposable implementations
    }
}
