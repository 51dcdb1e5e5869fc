/*
 * Implements a canvas action that measures a length from a start point to an end point. It picks
 * the points through nested point-getting actions and offers an on-screen numeric box for typing
 * the value instead. The user picks both points, or only the end point when an Initialize overload
 * receives a reference point; lengthGettingStatus records which phase is active. During the
 * end-point phase, MouseMove recomputes the length from the point getter's current point, writes
 * it into the box and positions the box beside the segment, and Draw paints dashed guides around
 * it. Picking the end point or accepting a typed value raises ActionCompleted, and Terminate
 * raises it with termination set. Optional modes project the end point onto a fixed direction,
 * keep lengths non-negative, and run a caller-supplied validation handler before a length is
 * accepted.
 */
using Gsi.Framework;
using Gsi.Framework.Shapes;
using Gsi.Framework.Util;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZalmeFen.Controls.ControlCanvas.GettingAction
{
    public class LengthGettingAction : IAction, IDisposable
    {
        /// <summary>
        /// Current phase: None until an Initialize overload runs, StartPoint while the first point
        /// is picked, EndPoint while the length is being tracked. Draw, MouseMove, the tooltip
        /// setters and Terminate all branch on it.
        /// </summary>
        private LengthGettingStatus lengthGettingStatus;
        /// <summary>
        /// Tracks the typing state of the length box. While it is EnteringStarted, MouseMove stops
        /// overwriting the box with mouse-derived lengths.
        /// </summary>
        private LengthGettingTextBoxStatus lengthGettingTextBoxStatus;
        /// <summary>
        /// In directional mode this can be negative when the end point falls behind the start along
        /// directionalAngle. In other modes it is a plain distance.
        /// </summary>
        private float acquiredLength;
        private IActionReceiver iActReceiver;
        private GsiPoint startPoint;
        private GsiPoint endPoint;
        /// <summary>
        /// Direction of the line the end point is projected onto when directionalMode is set; it is
        /// passed to Math.Sin and Math.Cos, so it is treated as radians.
        /// </summary>
        private float directionalAngle;
        private bool directionalMode;
        /// <summary>
        /// When set, directional lengths are never negated, and the box rejects negative and zero
        /// values.
        /// </summary>
        private bool positiveOnlyMode;
        /// <summary>
        /// The nested action that supplies the picked or tracked point. It is replaced by a new
        /// instance each time another point is needed.
        /// </summary>
        private PointGettingAction pointGetting;
        private NumericTextBox lengthTxtbox;
        /// <summary>
        /// Screen distance between the measured segment and both the length box and the dashed
        /// guide line, converted to drawing units on each use.
        /// </summary>
        private float lengthShowOffsetInPixels;
        private ContextMenuItemInfo mnuEnterLength;
        /// <summary>
        /// Set only by the overloads that take a validation handler; the handler is then consulted
        /// on mouse moves, clicks and typed values.
        /// </summary>
        private bool validationRequired;
        private EventHandler<LengthValidationEventArgs> validateLength;
        /// <summary>
        /// Set from the context menu so the box and guides appear even when the environment's
        /// ShowOnscreenValueBoxes is off.
        /// </summary>
        private bool textBoxesEnabledFromMenu;
        private String startPointTooltip;
        private String endPointTooltip;
        private bool isDisposed;

        public GsiPoint StartPoint
        {
            get { return startPoint; }
            set { startPoint = value; }
        }
        public GsiPoint EndPoint
        {
            get { return endPoint; }
            set { endPoint = value; }
        }
        public float AcquiredLength
        {
            get { return acquiredLength; }
            set { acquiredLength = value; }
        }
        /// <summary>
        /// Can be set before Initialize: pointGetting is touched only while the start-point phase
        /// is active, and otherwise the value is stored for the next point getter the action
        /// creates.
        /// </summary>
        public string StartPointTooltip
        {
            set
            {
                startPointTooltip = value;
                if (lengthGettingStatus == LengthGettingStatus.StartPoint)
                    pointGetting.Tooltip = value;
            }
            get { return startPointTooltip; }
        }
        /// <summary>
        /// Pushed to the live point getter only during the end-point phase; otherwise it waits
        /// until the end-point getter is created.
        /// </summary>
        public string EndPointTooltip
        {
            set
            {
                endPointTooltip = value;
                if (lengthGettingStatus == LengthGettingStatus.EndPoint)
                   pointGetting.Tooltip = value;
            }
            get { return endPointTooltip; }
        }

        public event EventHandler<ActionResultEventArgs> ActionCompleted;

        /// <summary>
        /// Builds the numeric length box, wires its three entry events and registers it with the
        /// receiver while hidden. It requires iActReceiver, so every Initialize overload sets that
        /// first. It also sets the phase to EndPoint, which is why the two start-point overloads
        /// call it before switching the phase to StartPoint.
        /// </summary>
        private void InitilizeTextBox()
        {
            lengthTxtbox = new NumericTextBox();
            lengthTxtbox.Width = 43;///Length defined for 4 digit in textbox currently.
            lengthTxtbox.TextFormat = "f4";
            lengthTxtbox.BorderStyle = BorderStyle.None;
            // Positive-only boxes accept 0 up to the environment maximum; otherwise the range is
            // symmetric, from minus that maximum to plus it.
            if (positiveOnlyMode)
            {
                lengthTxtbox.NegativeNotAllowed=true;
                lengthTxtbox.MinimumAllowed = 0;
            }
            else
                lengthTxtbox.MinimumAllowed = -1 * iActReceiver.Environment.OnscreenValueBoxesMaxValue;
            lengthTxtbox.MaximumAllowed = iActReceiver.Environment.OnscreenValueBoxesMaxValue;
            lengthTxtbox.ValueEnteringStarted += lengthTxtbox_ValueEnteringStarted;
            lengthTxtbox.ValueEnteringFinished += lengthTxtbox_ValueEnteringFinished;
            lengthTxtbox.ValueEnteringCanceled += lengthTxtbox_ValueEnteringCanceled;
            iActReceiver.AddController(lengthTxtbox);
            lengthTxtbox.Visible = false;
            lengthTxtbox.UseDefaultTabOrder = false;
            lengthGettingStatus = LengthGettingStatus.EndPoint;
        }
        /// <summary>
        /// Centres the box on the midpoint of the segment, pushed sideways by the offset along the
        /// segment's normal. Example with an offset of d: start (0,0) and end (10,0) give angle 0,
        /// so the else branch runs and the box centre is (0+10·1/2+d·0, 0+0−d·1) = (5, −d).
        /// </summary>
        private void PlaceTextBoxes()
        {
            float angle = startPoint.DirectionAngleTo(endPoint);
            float offSet = iActReceiver.DistanceToReal(lengthShowOffsetInPixels);
            float length = Math.Abs(AcquiredLength);
            // For positive angles the offset goes along (−sin, cos); otherwise it goes along (sin,
            // −cos). The side therefore switches at angle zero, and the box and the guides in Draw
            // always share it.
            if (angle > 0)
            {
                float tboxx = this.startPoint.X + length * (float)Math.Cos(angle) / 2f - offSet * (float)Math.Sin(angle);
                float tboxy = this.startPoint.Y + length * (float)Math.Sin(angle) / 2f + offSet * (float)Math.Cos(angle);
                System.Drawing.Point pix = iActReceiver.ToPixel(tboxx, tboxy).ToPoint();
                // ToPixel gives the box centre, so half the box size is subtracted to get its
                // top-left corner; a 43-pixel width shifts the box by 21 pixels through integer
                // division.
                pix.X -= lengthTxtbox.Width / 2;
                pix.Y -= lengthTxtbox.Height / 2;
                lengthTxtbox.Location = pix;
            }
            else
            {
                float tboxx = this.startPoint.X + length * (float)Math.Cos(angle) / 2f + offSet * (float)Math.Sin(angle);
                float tboxy = this.startPoint.Y + length * (float)Math.Sin(angle) / 2f - offSet * (float)Math.Cos(angle);
                System.Drawing.Point pix = iActReceiver.ToPixel(tboxx, tboxy).ToPoint();
                pix.X -= lengthTxtbox.Width / 2;
                pix.Y -= lengthTxtbox.Height / 2;
                lengthTxtbox.Location = pix;
            }
        }
        /// <summary>
        /// Called on every mouse move. It shows and focuses the box only once the start point is
        /// known, and hides it again if both the environment setting and the menu flag are off.
        /// </summary>
        private void SetTextBoxesVisibility()
        {
            if (iActReceiver.Environment.ShowOnscreenValueBoxes || textBoxesEnabledFromMenu)
            {
                // Checking Visible first means Focus runs only when the box first appears, not on
                // every mouse move.
                if (!lengthTxtbox.Visible)
                {
                    if (lengthGettingStatus != LengthGettingStatus.StartPoint)
                    {
                        lengthTxtbox.Visible = true;
                        lengthTxtbox.Focus();
                    }
                }
            }
            else
            {
                if (lengthTxtbox.Visible)
                    lengthTxtbox.Visible = false;
            }
        }
        /// <summary>
        /// Set The Error string in the textbox.
        /// </summary>
        public void SetTextBoxError(string error)
        {
            lengthTxtbox.ShowError(error);
        }
        /// <summary>
        /// Marks that the user is typing so MouseMove leaves the box value alone.
        /// </summary>
        private void lengthTxtbox_ValueEnteringStarted(object sender, EventArgs e)
        {
            lengthGettingTextBoxStatus = LengthGettingTextBoxStatus.EnteringStarted;
        }
        /// <summary>
        /// Runs when the user finishes typing a value. Setting e.Cancel rejects the value and
        /// leaves the action running. An accepted value ends the whole action, even if the end
        /// point has not been clicked.
        /// </summary>
        private void lengthTxtbox_ValueEnteringFinished(object sender, CancelEventArgs e)
        {
            // The caller's validator runs first; once it rejects a value, the positive-only check
            // below is skipped and the validator's message, or a default one, is shown.
            if (validationRequired)
            {
                LengthValidationEventArgs eValidation = new LengthValidationEventArgs(lengthTxtbox.TextBoxValue);
                if (validateLength != null)
                    validateLength(this, eValidation);
                if (!eValidation.LengthIsValid)
                {
                    e.Cancel = true;
                    if (!string.IsNullOrEmpty(eValidation.ErrorMessage))
                        SetTextBoxError(eValidation.ErrorMessage);
                    else
                        SetTextBoxError("Length Is Invalid");
                }
            }
            if (!e.Cancel)
            {
                // In positive-only mode a value the box itself accepts but which is zero or less
                // is still refused, so typing 0 keeps the action open.
                if ((positiveOnlyMode) && (lengthTxtbox.IsValueValidAndSetError()) &&
                    (lengthTxtbox.TextBoxValue <= 0))
                    e.Cancel = true;
            }
            // Acceptance order: store the typed value, detach and dispose the box, stop the point
            // getter that is still tracking the mouse, then report completion.
            if(!e.Cancel)
            {
                lengthGettingTextBoxStatus = LengthGettingTextBoxStatus.ValueEntered;
                AcquiredLength = lengthTxtbox.TextBoxValue;
                iActReceiver.RemoveController(lengthTxtbox);
                lengthTxtbox.Dispose();// Dispose textBox 
                pointGetting.Terminate();
                if (ActionCompleted != null)
                    ActionCompleted(this, new ActionResultEventArgs());
            }
        }
        /// <summary>
        /// Returning to None lets MouseMove resume writing mouse-derived lengths into the box.
        /// </summary>
        private void lengthTxtbox_ValueEnteringCanceled(object sender, EventArgs e)
        {
            lengthGettingTextBoxStatus = LengthGettingTextBoxStatus.None;
        }

        /// <summary>
        /// Called when a nested point getter finishes. The getter is removed from the receiver
        /// first because each phase creates a new one. A terminated pick changes nothing here;
        /// Terminate reports that case.
        /// </summary>
        private void pointGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            iActReceiver.RemoveAction(pointGetting);
            if (args.TerminationOccurred)
            {
            }
            else
            {
                if (lengthGettingStatus == LengthGettingStatus.StartPoint)
                {
                    // The new end-point getter starts at the start point, and the length resets to
                    // 0, so the first tracked length is measured from there.
                    startPoint.Copy(pointGetting.AcquiredPoint);
                    pointGetting = iActReceiver.CreatePointGettingAction();
                    pointGetting.Tooltip = endPointTooltip;
                    pointGetting.AcquiredPoint.Copy(startPoint);
                    pointGetting.ForceDisableTextBoxes = true;
                    pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);
                    iActReceiver.PushAction(pointGetting);
                    pointGetting.Initialize(iActReceiver);
                    lengthGettingStatus = LengthGettingStatus.EndPoint;
                    acquiredLength = 0;
                }
                else if (lengthGettingStatus == LengthGettingStatus.EndPoint)
                {
                    // The previous length and end point are kept so they can be restored if the
                    // validator rejects the clicked point.
                    float orgLength = acquiredLength;
                    GsiPoint orgPt = endPoint.Clone();
                    if (directionalMode)
                    {
                        // The end point becomes the point returned for the line through startPoint
                        // at directionalAngle. The sign compares the start-to-end direction with
                        // directionalAngle using a 0.01 tolerance. Example with angle 0 and start
                        // (0,0): a projected point at (−3,0) points the opposite way, so the
                        // length is −3, or 3 in positive-only mode.
                        GsiPoint projPoint =
                            PointUtil.ProjectedPointOnGivenLine(startPoint, directionalAngle, pointGetting.AcquiredPoint);
                        endPoint.Copy(projPoint);
                        if (positiveOnlyMode || MathUtil.AngleEq(startPoint.DirectionAngleTo(endPoint), directionalAngle, 0.01f))
                            acquiredLength = startPoint.DistanceTo(endPoint);
                        else
                            acquiredLength = -1 * startPoint.DistanceTo(endPoint);
                    }
                    else
                    {
                        endPoint.Copy(pointGetting.AcquiredPoint);
                        acquiredLength = startPoint.DistanceTo(endPoint);
                    }
                    if ((validateLength != null) && (validationRequired))
                    {
                        LengthValidationEventArgs eValidation = new LengthValidationEventArgs(acquiredLength);
                        validateLength(this, eValidation);
                        // A rejected click restores the last valid length and end point. It also
                        // pushes a fresh point getter seeded with that end point, so the user
                        // keeps picking and the action does not complete.
                        if (!eValidation.LengthIsValid)
                        {
                            pointGetting = iActReceiver.CreatePointGettingAction();
                            pointGetting.ForceDisableTextBoxes = true;
                            pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);
                            iActReceiver.PushAction(pointGetting);
                            pointGetting.Initialize(iActReceiver);
                            pointGetting.AcquiredPoint.Copy(orgPt);
                            acquiredLength = orgLength;
                            endPoint = orgPt;
                        }
                        else
                        {
                            // A valid click, or one made with no validation, detaches and disposes
                            // the box before reporting completion; the point getter has already
                            // finished on its own.
                            iActReceiver.RemoveController(lengthTxtbox);
                            lengthTxtbox.Dispose();
                            if (ActionCompleted != null)
                                ActionCompleted(this, new ActionResultEventArgs());
                        }
                    }
                    else
                    {
                        iActReceiver.RemoveController(lengthTxtbox);
                        lengthTxtbox.Dispose();
                        if (ActionCompleted != null)
                            ActionCompleted(this, new ActionResultEventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Only sets the flag; the box appears on the next mouse move, when SetTextBoxesVisibility
        /// checks it, and Draw starts painting the guides.
        /// </summary>
        private void mnuEnterLength_Clicked(object sender, EventArgs evernArgs)
        {
            textBoxesEnabledFromMenu = true;
        }

        #region IDisposable implementation
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// disposing is true only when called from Dispose(); the finalizer passes false, so the
        /// managed text box is left alone on that path.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    if (lengthTxtbox != null)
                        lengthTxtbox.Dispose();
                }
            }
            isDisposed = true;   // Mark as disposed to avoid further use or dispose.
        }
        ~LengthGettingAction() // Destructor
        {
            Dispose(false); // Dispose of only unmanaged resources
        }
        #endregion IDisposable implementation

        #region Constructor(s)
        /// <summary>
        /// The length starts at −1 and the phase at None until an Initialize overload prepares the
        /// action; the guide offset is 40 pixels.
        /// </summary>
        public LengthGettingAction()
        {
            startPoint = new GsiPoint();
            endPoint = new GsiPoint();
            acquiredLength = -1f;
            lengthGettingStatus = LengthGettingStatus.None;
            lengthShowOffsetInPixels =40f;
        }
        #endregion Constructor(s)

        #region IShapeAction Implementation
        /// <summary>
        /// Paints only during the end-point phase while the box is enabled. It draws three dashed
        /// lines: out from the start point by the offset, parallel to the segment for its length,
        /// and back to the segment's far end, with the box's border drawn last.
        /// </summary>
        public void Draw(IShapeDraw graphics)
        {
            if (lengthGettingStatus == LengthGettingStatus.EndPoint)
            {
                if (iActReceiver.Environment.ShowOnscreenValueBoxes || textBoxesEnabledFromMenu)
                {
                    float angle = startPoint.DirectionAngleTo(endPoint);
                    float offSet = iActReceiver.DistanceToReal(lengthShowOffsetInPixels);
                    // The absolute value is used because the angle already points from start to
                    // end, so a negative directional length must not flip the guide backwards.
                    float length = Math.Abs(AcquiredLength);
                    if (angle > 0)
                    {
                        double nextXOrgenal = this.startPoint.X;
                        double nextYOrgenal = this.startPoint.Y;

                        double nextXArg1 = this.startPoint.X - offSet * Math.Sin(angle);
                        double nextYArg1 = this.startPoint.Y + offSet * Math.Cos(angle);

                        double nextXArg2 = nextXArg1 + length * Math.Cos(angle);
                        double nextYArg2 = nextYArg1 + length * Math.Sin(angle);
                        double nextXOrgenalArrg1 = this.startPoint.X + length * Math.Cos(angle);
                        double nextYOrgenalArrg1 = this.startPoint.Y + length * Math.Sin(angle);
                        graphics.EnableDashMode();
                        graphics.SetDrawingColor(iActReceiver.Environment.ActionGuidesAndTextColor);
                        graphics.DrawLine((float)nextXOrgenal, (float)nextYOrgenal, (float)nextXArg1, (float)nextYArg1);
                        graphics.DrawLine((float)nextXArg1, (float)nextYArg1, (float)nextXArg2, (float)nextYArg2);
                        graphics.DrawLine((float)nextXArg2, (float)nextYArg2, (float)nextXOrgenalArrg1,
                            (float)nextYOrgenalArrg1);
                        graphics.DisableDashMode();
                    }
                    else
                    {
                        double nextXOrgenal = this.startPoint.X;
                        double nextYOrgenal = this.startPoint.Y;

                        double nextXArg1 = this.startPoint.X + offSet * Math.Sin(angle);
                        double nextYArg1 = this.startPoint.Y - offSet * Math.Cos(angle);

                        double nextXArg2 = nextXArg1 + length * Math.Cos(angle);
                        double nextYArg2 = nextYArg1 + length * Math.Sin(angle);
                        double nextXOrgenalArrg1 = this.startPoint.X + length * Math.Cos(angle);
                        double nextYOrgenalArrg1 = this.startPoint.Y + length * Math.Sin(angle);
                        graphics.EnableDashMode();
                        graphics.SetDrawingColor(iActReceiver.Environment.ActionGuidesAndTextColor);
                        graphics.DrawLine((float)nextXOrgenal, (float)nextYOrgenal, (float)nextXArg1, (float)nextYArg1);
                        graphics.DrawLine((float)nextXArg1, (float)nextYArg1, (float)nextXArg2, (float)nextYArg2);
                        graphics.DrawLine((float)nextXArg2, (float)nextYArg2, (float)nextXOrgenalArrg1,
                            (float)nextYOrgenalArrg1);
                        graphics.DisableDashMode();
                    }
                    graphics.DrawBorder(lengthTxtbox, GsiColor.Black);
                }
            }
        }

        /// <summary>
        /// Offers "Enter Length" only while the box would otherwise stay hidden. The menu item is
        /// created once and reused on later calls.
        /// </summary>
        public void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
        {
            if (menus == null)
                throw new ArgumentNullException("menus");

            if (!iActReceiver.Environment.ShowOnscreenValueBoxes && !textBoxesEnabledFromMenu)
            {
                if (mnuEnterLength == null)
                    mnuEnterLength = new ContextMenuItemInfo("LengthGettingAction_EnterLength", "Enter Length",
                        mnuEnterLength_Clicked);
                menus.Add(mnuEnterLength);
            }
        }
        /// <summary>
        /// Two-point mode: InitilizeTextBox runs before the phase is set to StartPoint, which
        /// overrides the EndPoint phase that InitilizeTextBox leaves behind.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver)
        {
            if (actReceiver == null)
                throw new ArgumentNullException("actReceiver");

            iActReceiver = actReceiver;
            InitilizeTextBox();
            pointGetting = iActReceiver.CreatePointGettingAction();
            pointGetting.Tooltip = startPointTooltip;
            pointGetting.ForceDisableTextBoxes = true;
            iActReceiver.PushAction(pointGetting);
            pointGetting.Initialize(iActReceiver);
            pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);
            lengthGettingStatus = LengthGettingStatus.StartPoint;
        }

        /// <summary>
        /// Same as the two-point overload, except positiveOnlyMode is set before InitilizeTextBox
        /// so the box gets the non-negative range.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, bool positiveLengthOnly)
        {
            if (actReceiver == null)
                throw new ArgumentNullException("actReceiver");

            iActReceiver = actReceiver;
            positiveOnlyMode = positiveLengthOnly;
            InitilizeTextBox();
            pointGetting = iActReceiver.CreatePointGettingAction();
            pointGetting.Tooltip = startPointTooltip;
            pointGetting.ForceDisableTextBoxes = true;
            iActReceiver.PushAction(pointGetting);
            pointGetting.Initialize(iActReceiver);
            pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);
            lengthGettingStatus = LengthGettingStatus.StartPoint;
        }
        /// <summary>
        /// One-point mode: the reference point fixes the start and seeds both the end point and the
        /// point getter, so tracking begins at length 0.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, GsiPoint referencePoint)
        {
            if (actReceiver == null)
                throw new ArgumentNullException("actReceiver");

            iActReceiver = actReceiver;
            startPoint.Copy(referencePoint);
            endPoint.Copy(referencePoint);
            acquiredLength = 0f;
            pointGetting = iActReceiver.CreatePointGettingAction();
            pointGetting.Tooltip = endPointTooltip;
            pointGetting.ForceDisableTextBoxes = true;
            iActReceiver.PushAction(pointGetting);
            pointGetting.Initialize(iActReceiver);
            pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);
            pointGetting.AcquiredPoint.Copy(referencePoint);
            lengthGettingStatus = LengthGettingStatus.EndPoint;
            InitilizeTextBox();

        }
        /// <summary>
        /// Like the reference-point overload, with positiveOnlyMode set before InitilizeTextBox so
        /// the box range reflects it.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, GsiPoint referencePoint, bool positiveLengthOnly)
        {
            if (actReceiver == null)
                throw new ArgumentNullException("actReceiver");

            iActReceiver = actReceiver;
            startPoint.Copy(referencePoint);
            endPoint.Copy(referencePoint);
            acquiredLength = 0f;
            positiveOnlyMode = positiveLengthOnly;
            pointGetting = iActReceiver.CreatePointGettingAction();
            pointGetting.Tooltip = endPointTooltip;
            pointGetting.ForceDisableTextBoxes = true;
            iActReceiver.PushAction(pointGetting);
            pointGetting.Initialize(iActReceiver);
            pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);
            pointGetting.AcquiredPoint.Copy(referencePoint);
            lengthGettingStatus = LengthGettingStatus.EndPoint;
            InitilizeTextBox();
        }

        /// <summary>
        /// Like the reference-point overload, but stores the validator and turns on validation for
        /// mouse moves, clicks and typed values.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, GsiPoint referencePoint,
            EventHandler<LengthValidationEventArgs> validateLength)
        {
            if (actReceiver == null)
                throw new ArgumentNullException("actReceiver");

            iActReceiver = actReceiver;
            startPoint.Copy(referencePoint);
            endPoint.Copy(referencePoint);
            acquiredLength = 0f;
            this.validateLength = validateLength;
            this.validationRequired = true;

            pointGetting = iActReceiver.CreatePointGettingAction();
            pointGetting.Tooltip = endPointTooltip;
            pointGetting.ForceDisableTextBoxes = true;
            iActReceiver.PushAction(pointGetting);
            pointGetting.Initialize(iActReceiver);
            pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);
            pointGetting.AcquiredPoint.Copy(referencePoint);
            lengthGettingStatus = LengthGettingStatus.EndPoint;
            InitilizeTextBox();

        }
        /// <summary>
        /// Combines the reference point, validator and positive-only mode; the flags are set before
        /// InitilizeTextBox reads positiveOnlyMode.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, GsiPoint referencePoint,
           EventHandler<LengthValidationEventArgs> validateLength, bool positiveLengthOnly)
        {
            if (actReceiver == null)
                throw new ArgumentNullException("actReceiver");

            iActReceiver = actReceiver;
            startPoint.Copy(referencePoint);
            endPoint.Copy(referencePoint);
            acquiredLength = 0f;
            this.validateLength = validateLength;
            this.validationRequired = true;
            this.positiveOnlyMode = positiveLengthOnly;

            pointGetting = iActReceiver.CreatePointGettingAction();
            pointGetting.Tooltip = endPointTooltip;
            pointGetting.ForceDisableTextBoxes = true;
            iActReceiver.PushAction(pointGetting);
            pointGetting.Initialize(iActReceiver);
            pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);
            pointGetting.AcquiredPoint.Copy(referencePoint);
            lengthGettingStatus = LengthGettingStatus.EndPoint;
            InitilizeTextBox();

        }

        /// <summary>
        /// Directional one-point mode: end points are projected onto the line through the reference
        /// point at directionalAngle. The phase becomes EndPoint through InitilizeTextBox.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, GsiPoint referencePoint, float directionalAngle)
        {
            if (actReceiver == null)
                throw new ArgumentNullException("actReceiver");

            iActReceiver = actReceiver;
            startPoint.Copy(referencePoint);
            endPoint.Copy(referencePoint);
            acquiredLength = 0f;
            this.directionalAngle = directionalAngle;
            directionalMode = true;
            pointGetting = iActReceiver.CreatePointGettingAction();
            pointGetting.Tooltip = endPointTooltip;
            iActReceiver.PushAction(pointGetting);
            pointGetting.ForceDisableTextBoxes = true;
            pointGetting.Initialize(iActReceiver);

            pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);
            pointGetting.AcquiredPoint.Copy(referencePoint);
            InitilizeTextBox();

        }
        /// <summary>
        /// Directional mode with positive-only lengths, so the sign test is skipped and lengths
        /// stay non-negative.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, GsiPoint referencePoint, float directionalAngle,bool positiveLengthOnly)
        {
            if (actReceiver == null)
                throw new ArgumentNullException("actReceiver");

            iActReceiver = actReceiver;
            startPoint.Copy(referencePoint);
            endPoint.Copy(referencePoint);
            acquiredLength = 0f;
            this.directionalAngle = directionalAngle;
            directionalMode = true;
            this.positiveOnlyMode = positiveLengthOnly;
            pointGetting = iActReceiver.CreatePointGettingAction();
            pointGetting.Tooltip = endPointTooltip;
            iActReceiver.PushAction(pointGetting);
            pointGetting.ForceDisableTextBoxes = true;
            pointGetting.Initialize(iActReceiver);
            pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);
            pointGetting.AcquiredPoint.Copy(referencePoint);
            InitilizeTextBox();
        }
        /// <summary>
        /// Directional mode with validation; a rejected projected length leaves the last valid one
        /// in place.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, GsiPoint referencePoint, float directionalAngle,
            EventHandler<LengthValidationEventArgs> validateLength)
        {
            if (actReceiver == null)
                throw new ArgumentNullException("actReceiver");

            iActReceiver = actReceiver;
            startPoint.Copy(referencePoint);
            endPoint.Copy(referencePoint);
            acquiredLength = 0f;
            this.directionalAngle = directionalAngle;
            directionalMode = true;
            this.validateLength = validateLength;
            this.validationRequired = true;
            pointGetting = iActReceiver.CreatePointGettingAction();
            pointGetting.Tooltip = endPointTooltip;
            iActReceiver.PushAction(pointGetting);
            pointGetting.ForceDisableTextBoxes = true;
            pointGetting.Initialize(iActReceiver);
            pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);
            pointGetting.AcquiredPoint.Copy(referencePoint);
            lengthGettingStatus = LengthGettingStatus.EndPoint;
            InitilizeTextBox();
        }
        /// <summary>
        /// Enables all options together: directional projection, positive-only lengths and
        /// validation.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, GsiPoint referencePoint, float directionalAngle,
            bool positiveLengthOnly, EventHandler<LengthValidationEventArgs> validateLength)
        {
            if (actReceiver == null)
                throw new ArgumentNullException("actReceiver");

            iActReceiver = actReceiver;
            startPoint.Copy(referencePoint);
            endPoint.Copy(referencePoint);
            acquiredLength = 0f;
            this.directionalAngle = directionalAngle;
            directionalMode = true;
            this.positiveOnlyMode = positiveLengthOnly;
            this.validateLength = validateLength;
            this.validationRequired = true;

            pointGetting = iActReceiver.CreatePointGettingAction();
            pointGetting.Tooltip = endPointTooltip;
            iActReceiver.PushAction(pointGetting);
            pointGetting.ForceDisableTextBoxes = true;
            pointGetting.Initialize(iActReceiver);
            pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);
            pointGetting.AcquiredPoint.Copy(referencePoint);
            lengthGettingStatus = LengthGettingStatus.EndPoint;
            InitilizeTextBox();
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
        /// Tracks the length while the end point is sought, unless the user is typing. A length the
        /// validator rejects is dropped, so the box keeps the last valid value.
        /// </summary>
        public void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
                throw new ArgumentNullException("mouseEventArgs");

            if ((lengthGettingStatus == LengthGettingStatus.EndPoint) && 
                (lengthGettingTextBoxStatus != LengthGettingTextBoxStatus.EnteringStarted))
            {
                float orgLength = acquiredLength;
                GsiPoint orgPt = endPoint.Clone();
                if (directionalMode)
                {
                    GsiPoint projPoint =
                        PointUtil.ProjectedPointOnGivenLine(startPoint, //startPoint
                            directionalAngle, pointGetting.AcquiredPoint); // end Point
                    endPoint.Copy(projPoint);
                    // Same signed-length rule as a click: the distance is negated only when the
                    // projected end point lies against directionalAngle and positive-only mode is
                    // off.
                    if (positiveOnlyMode || MathUtil.AngleEq(startPoint.DirectionAngleTo(endPoint), directionalAngle, 0.01f))
                        acquiredLength = startPoint.DistanceTo(endPoint);
                    else
                        acquiredLength = -1 * startPoint.DistanceTo(endPoint);
                }
                else
                {
                    endPoint.Copy(pointGetting.AcquiredPoint);
                    acquiredLength = startPoint.DistanceTo(endPoint);
                }
                if ((validateLength != null) && (validationRequired))
                {
                    LengthValidationEventArgs eValidation = new LengthValidationEventArgs(acquiredLength);
                    validateLength(this, eValidation);
                    if (!eValidation.LengthIsValid)
                    {
                        acquiredLength = orgLength;
                        endPoint = orgPt;
                    }
                }
                lengthTxtbox.TextBoxValue = acquiredLength;
                PlaceTextBoxes();
            }
            // Runs in every phase, so a menu choice or a change to the environment setting takes
            // effect on the next mouse move.
            SetTextBoxesVisibility();
        }

        public void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
           
        }

        public void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
        {
           
        }

        /// <summary>
        /// Stops the active point getter, then detaches and disposes the box and raises
        /// ActionCompleted with termination set. It uses iActReceiver and lengthTxtbox, so an
        /// Initialize overload must have run first.
        /// </summary>
        public void Terminate()
        {
            if (lengthGettingStatus == LengthGettingStatus.StartPoint)
            {
                pointGetting.Terminate();
            }
            else if (lengthGettingStatus == LengthGettingStatus.EndPoint)
            {
                pointGetting.Terminate();
            }
            iActReceiver.RemoveController(lengthTxtbox);
            lengthTxtbox.Dispose();
            if (ActionCompleted != null)
                ActionCompleted(this, new ActionResultEventArgs(true));
        }
        #endregion IShapeAction Implementation

        #region Internal enum(s)
        /// <summary>
        /// Phase of the two-point pick; None exists only between construction and Initialize.
        /// </summary>
        private enum LengthGettingStatus
        {
            None = 0,
            StartPoint = 1,
            EndPoint = 2,
        }
        /// <summary>
        /// Typing state of the length box; only EnteringStarted changes behaviour, by pausing mouse
        /// updates.
        /// </summary>
        private enum LengthGettingTextBoxStatus
        {
            None = 0,
            EnteringStarted = 1,
            ValueEntered=2,
        }
        #endregion Internal enum(s)
    }
}
