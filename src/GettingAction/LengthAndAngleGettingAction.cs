/*
 * Collects a length and a direction angle measured from a reference point, either from the pointer
 * position tracked by a nested point-getting action or from two on-screen numeric boxes where the
 * user types a length and an angle in degrees. An Initialize overload pushes the nested point
 * action onto the receiver, subscribes to its completion and creates the boxes. MouseMove then
 * copies the point's distance and direction into AcquiredLength and AcquiredAngle for each value
 * not yet typed, repositions the boxes, and lets Draw show dashed guides. The action finishes when
 * both boxes have accepted a value, or when the nested point action completes and an optional
 * length validation handler accepts the length. Both routes remove and dispose the boxes and raise
 * ActionCompleted; Terminate does the same with a termination result.
 */
using Gsi.Framework;
using Gsi.Framework.Shapes;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace ZalmeFen.Controls.ControlCanvas.GettingAction
{
    /// <summary>
    /// The receiver drives this IAction through Draw and the key and mouse callbacks. An Initialize
    /// overload must run before any of them, because they all dereference iActReceiver and the
    /// boxes.
    /// </summary>
    public class LengthAndAngleGettingAction : IAction, IDisposable
    {
        #region Events

        /// <summary>
        /// Raised with parameterless ActionResultEventArgs on a normal finish and with
        /// ActionResultEventArgs(true) from Terminate. Handlers read AcquiredLength, AcquiredAngle
        /// or AcquiredPoint afterwards.
        /// </summary>
        public event EventHandler<ActionResultEventArgs> ActionCompleted;

        #endregion



        #region Fields

        private IActionReceiver iActReceiver;
        /// <summary>
        /// Origin of the measurement: a new GsiPoint in the overloads without a reference point,
        /// otherwise the result of Clone2D on the caller's point.
        /// </summary>
        private GsiPoint refPoint;
        private float acquiredLength;
        /// <summary>
        /// Stored in radians. The angle box shows and accepts degrees, and each transfer between
        /// the two converts.
        /// </summary>
        private float acquiredAngle;
        /// <summary>
        /// Reused object that the AcquiredPoint getter overwrites and returns on every read, so a
        /// caller holding the returned object sees it change on later reads.
        /// </summary>
        private GsiPoint acquiredPoint;
        /// <summary>
        /// Screen-pixel distances, converted to model units through DistanceToReal each time the
        /// boxes or guides are placed.
        /// </summary>
        private float lengthShowOffsetInPixels;
        private float angleShowRadiusInPixel;
        /// <summary>
        /// Entry state is tracked separately for length and angle. A value in ValueEntered is no
        /// longer overwritten from the pointer in MouseMove or pointGetting_ActionCompleted.
        /// </summary>
        private LengthGettingStatus lengthStatus;
        private AngleGettingStatus angleStatus;
        /// <summary>
        /// Decides which tooltip setter forwards to the live point action: ReferencePoint is set by
        /// the overload taking only a receiver and a bool, EndPoint by the overloads taking a
        /// reference point.
        /// </summary>
        private LengthAndAngleGettingStatus lengthAndAngleGettingStatus;

        private NumericTextBox lengthTxtbox;
        private NumericTextBox angleTxtbox;
        /// <summary>
        /// Nested action pushed onto the receiver. It supplies the tracked point, and its
        /// completion drives pointGetting_ActionCompleted. It is replaced by a new instance when
        /// validation rejects a clicked length.
        /// </summary>
        private PointGettingAction pointGetting;

        /// <summary>
        /// Set only by the context menu item and never cleared. It then counts the same as
        /// Environment.ShowOnscreenValueBoxes being on for the rest of this action's life.
        /// </summary>
        private bool textBoxesEnabledFromMenu;

        private ContextMenuItemInfo mnuEnterLengthAndAngle;
        /// <summary>
        /// Stays false until the first MouseMove, so Draw paints nothing before a pointer position
        /// has been read.
        /// </summary>
        private bool startDrawingGuides;

        /// <summary>
        /// When true, the length box refuses negative numbers and an entered length of zero or less
        /// is cancelled.
        /// </summary>
        private bool positiveOnlyMode;

        /// <summary>
        /// Both fields are set together by the overloads that take a validation handler. The
        /// typed-length path checks only validationRequired; the pointer paths also need a non-null
        /// handler.
        /// </summary>
        private EventHandler<LengthValidationEventArgs> validateLength;
        private bool validationRequired;
        /// <summary>
        /// Kept so that a retry after a rejected length can initialize the new point action with
        /// the same snap points as the first one.
        /// </summary>
        private IList<GsiPoint> snapDirectionPoints;
        private bool useSnapDirectionPoints;

        private string referencePointTooltip;
        private string lengthAndAngleTooltip;

        #endregion

        #region Properties

        public float AcquiredLength
        {
            get { return acquiredLength; }
            set { acquiredLength = value; }
        } 

        public float AcquiredAngle
        {
            get { return acquiredAngle; }
            set { acquiredAngle = value; }
        }

        public GsiPoint AcquiredPoint
        {
            // Polar-to-Cartesian conversion from refPoint. With refPoint (10, 5), length 4 and
            // angle π/2, the result is about (10, 9).
            get
            {
                acquiredPoint.X = refPoint.X + this.AcquiredLength * (float)Math.Cos(this.AcquiredAngle);
                acquiredPoint.Y = refPoint.Y + this.AcquiredLength * (float)Math.Sin(this.AcquiredAngle);
                return acquiredPoint;
            }
        }

        public string LengthAndAngleTooltip
        {
            get { return lengthAndAngleTooltip; }
            // Before Initialize, only the field changes; the reference-point overloads then copy
            // it into the new point action. Once those overloads set EndPoint, the live point
            // action's tooltip is updated as well. The status test also keeps pointGetting from
            // being touched while it is still null.
            set
            {
                lengthAndAngleTooltip = value;

                if (lengthAndAngleGettingStatus == LengthAndAngleGettingStatus.EndPoint)
                {
                    this.pointGetting.Tooltip = value;
                }
            }
        }
  
        public string ReferencePointTooltip
        {
            get { return referencePointTooltip; }
            // Same pattern as LengthAndAngleTooltip, forwarding only while the stage is
            // ReferencePoint.
            set
            {
                referencePointTooltip = value;

                if (lengthAndAngleGettingStatus == LengthAndAngleGettingStatus.ReferencePoint)
                {
                    this.pointGetting.Tooltip = value;
                }
            }
        }

        #endregion

        #region Events Handling

        /// <summary>
        /// Only sets the flag. The boxes appear on the next MouseMove through
        /// SetTextBoxesVisibility, and AppendToContextMenu stops offering the item.
        /// </summary>
        void mnuEnterLengthAndAngle_Clicked(object sender, EventArgs evernArgs)
        {
            this.textBoxesEnabledFromMenu = true;
        }

        /// <summary>
        /// Errors always go to the length box, including messages from length validation.
        /// </summary>
        public void SetTextBoxError(string error)
        {
            this.lengthTxtbox.ShowError(error);
        }

        /// <summary>
        /// Returning to None lets MouseMove drive the angle from the pointer again. The typed path
        /// cannot finish until a new angle is accepted.
        /// </summary>
        void angleTxtbox_ValueEnteringCanceled(object sender, EventArgs e)
        {
            this.angleStatus = AngleGettingStatus.None;
        }

        void lengthTxtbox_ValueEnteringCanceled(object sender, EventArgs e)
        {
            this.lengthStatus = LengthGettingStatus.None;
        }

        /// <summary>
        /// Called on every MouseMove. The Visible guards mean focus moves to the length box only
        /// when it changes from hidden to shown, so typing is not interrupted on later moves.
        /// </summary>
        private void SetTextBoxesVisibility()
        {
            // If one of the text boxes is not visible make them visible and focus the first one
            // If more textboxes had been added to modify the length, the first one must remain the length textbox
            if (this.iActReceiver.Environment.ShowOnscreenValueBoxes || this.textBoxesEnabledFromMenu)
            {
                if (!this.lengthTxtbox.Visible)
                {
                    this.lengthTxtbox.Visible = true;
                    this.lengthTxtbox.Focus();
                }

                if (!this.angleTxtbox.Visible)
                {
                    this.angleTxtbox.Visible = true;
                }
            }
            else
            {
                if (this.lengthTxtbox.Visible)
                {
                    this.lengthTxtbox.Visible = false;
                }

                if (this.angleTxtbox.Visible)
                {
                    this.angleTxtbox.Visible = false;
                }
            }
        }

        /// <summary>
        /// Converts the typed degrees to radians; for example, 90 gives about 1.5708. If the length
        /// is already typed, the action finishes here. Otherwise focus moves to the length box for
        /// the second value.
        /// </summary>
        void angleTxtbox_ValueEnteringFinished(object sender, EventArgs e)
        {
            this.angleStatus = AngleGettingStatus.ValueEntered;

            this.AcquiredAngle = this.angleTxtbox.TextBoxValue * (float)Math.PI / 180.0f;

            // The length box's side and midpoint depend on the angle, so both boxes are
            // repositioned with the new value.
            PlaceTextBoxes();

            if (this.lengthStatus == LengthGettingStatus.ValueEntered)
            {
                // If the terminated point action reports through its ActionCompleted,
                // pointGetting_ActionCompleted removes it and returns early on the termination
                // flag. In that case completion comes only from the event raised below.
                this.pointGetting.Terminate();

                // Detaching the entry handlers stops further box events from reaching this
                // instance. The boxes are then removed from the receiver before each one is
                // disposed.
                this.angleTxtbox.ValueEnteringStarted -= angleTxtbox_ValueEnteringStarted;
                this.angleTxtbox.ValueEnteringFinished -= angleTxtbox_ValueEnteringFinished;
                this.lengthTxtbox.ValueEnteringStarted -= lengthTxtbox_ValueEnteringStarted;
                this.lengthTxtbox.ValueEnteringFinished -= lengthTxtbox_ValueEnteringFinished;
                this.iActReceiver.RemoveController(this.lengthTxtbox);
                this.lengthTxtbox.Dispose();
                this.iActReceiver.RemoveController(this.angleTxtbox);
                this.angleTxtbox.Dispose();

                if (this.ActionCompleted != null)
                {
                    this.ActionCompleted(this, new ActionResultEventArgs());
                }
            }
            else
            {
                this.lengthTxtbox.Focus();
            }
        }

        void angleTxtbox_ValueEnteringStarted(object sender, EventArgs e)
        {
            this.angleStatus = AngleGettingStatus.EnteringStarted;
        }

        void lengthTxtbox_ValueEnteringStarted(object sender, EventArgs e)
        {
            this.lengthStatus = LengthGettingStatus.EnteringStarted;
        }

        /// <summary>
        /// Runs the validation handler first, then the positive-only check. Setting e.Cancel
        /// refuses the typed value and returns before any state changes. An accepted value fixes
        /// the length. If the angle is already typed, the action finishes exactly as in
        /// angleTxtbox_ValueEnteringFinished; otherwise focus moves to the angle box.
        /// </summary>
        void lengthTxtbox_ValueEnteringFinished(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.validationRequired)
            {
                LengthValidationEventArgs args = new LengthValidationEventArgs(this.lengthTxtbox.TextBoxValue);

                if (this.validateLength != null)
                {
                    this.validateLength(this, args);
                }

                // A rejected length shows the handler's message, or the fixed fallback text when
                // the handler gave none.
                if (!args.LengthIsValid)
                {
                    e.Cancel = true;

                    if (!string.IsNullOrEmpty(args.ErrorMessage))
                    {
                        SetTextBoxError(args.ErrorMessage);
                    }
                    else
                    {
                        SetTextBoxError("Length Is Invalid");
                    }
                }
            }

            // Checking positive only mode
            if (!e.Cancel && positiveOnlyMode && this.lengthTxtbox.IsValueValidAndSetError() && this.lengthTxtbox.TextBoxValue <= 0.0f)
            {
                // For example, in positive-only mode an entry of 0 is cancelled here even though
                // MinimumAllowed is 0, because the test is value <= 0.
                e.Cancel = true;
            }

            if (e.Cancel)
            {
                return;
            }


            this.lengthStatus = LengthGettingStatus.ValueEntered;
            this.AcquiredLength = this.lengthTxtbox.TextBoxValue;

            PlaceTextBoxes();

            if (this.angleStatus == AngleGettingStatus.ValueEntered)
            {
                this.pointGetting.Terminate();

                this.angleTxtbox.ValueEnteringStarted -= angleTxtbox_ValueEnteringStarted;
                this.angleTxtbox.ValueEnteringFinished -= angleTxtbox_ValueEnteringFinished;
                this.lengthTxtbox.ValueEnteringStarted -= lengthTxtbox_ValueEnteringStarted;
                this.lengthTxtbox.ValueEnteringFinished -= lengthTxtbox_ValueEnteringFinished;
                this.iActReceiver.RemoveController(this.lengthTxtbox);
                this.lengthTxtbox.Dispose();
                this.iActReceiver.RemoveController(this.angleTxtbox);
                this.angleTxtbox.Dispose();

                if (this.ActionCompleted != null)
                {
                    this.ActionCompleted(this, new ActionResultEventArgs());
                }
            }
            else
            {

                this.angleTxtbox.Focus();
            }
        }


        /// <summary>
        /// Places the length box at the midpoint of the measured segment, pushed sideways by the
        /// length offset, and the angle box on the bisector of the angle at the angle radius. For
        /// angle &gt; 0 the push is along (−sin, cos); for zero or negative angles it is along
        /// (sin, −cos). For example, angle 0 and length 10 from (0, 0) put the box centre at (5,
        /// −d), with d the offset in model units. Each box is then centred by subtracting half its
        /// width and height in pixels.
        /// </summary>
        private void PlaceTextBoxes()
        {
            float angle = this.AcquiredAngle;

            float distToRealLengthShowOffsetInPixels = this.iActReceiver.DistanceToReal(this.lengthShowOffsetInPixels);

            System.Drawing.Point textBoxLocation;

            if (angle > 0.0f)
            {
                float posX = this.refPoint.X + this.AcquiredLength * (float)Math.Cos(angle) / 2 - distToRealLengthShowOffsetInPixels * (float)Math.Sin(angle);
                float posY = this.refPoint.Y + this.AcquiredLength * (float)Math.Sin(angle) / 2 + distToRealLengthShowOffsetInPixels * (float)Math.Cos(angle);
                textBoxLocation = this.iActReceiver.ToPixel(posX, posY).ToPoint();
                textBoxLocation.X -= this.lengthTxtbox.Width / 2;
                textBoxLocation.Y -= this.lengthTxtbox.Height / 2;

                UpdateTextBoxPlacement(this.lengthTxtbox, textBoxLocation);
            }
            else
            {
                float posX = this.refPoint.X + this.AcquiredLength * (float)Math.Cos(angle) / 2 + distToRealLengthShowOffsetInPixels * (float)Math.Sin(angle);
                float posY = this.refPoint.Y + this.AcquiredLength * (float)Math.Sin(angle) / 2 - distToRealLengthShowOffsetInPixels * (float)Math.Cos(angle);
                textBoxLocation = this.iActReceiver.ToPixel(posX, posY).ToPoint();
                textBoxLocation.X -= this.lengthTxtbox.Width / 2;
                textBoxLocation.Y -= this.lengthTxtbox.Height / 2;

                UpdateTextBoxPlacement(this.lengthTxtbox, textBoxLocation);
            }

            // The variable is reused as a zero base, so the bisector is measured from direction 0.
            angle = 0.0f;

            float distToRealAngleShowRadiusInPixel = this.iActReceiver.DistanceToReal(this.angleShowRadiusInPixel);
            double locAngle = this.AcquiredAngle;
            // Angles just above π are wrapped to the negative side. For example, 4 rad becomes
            // about −2.283, giving a bisector of about −1.142.
            if (locAngle > Math.PI + 0.001)
            {
                locAngle = -2 * Math.PI + locAngle;
            }
            double angleTheta = locAngle / 2.0 + angle;

            // Bisectors within 0.15 rad of zero are shifted by 0.15 across zero. A 0.2 rad angle
            // gives 0.1 and then −0.05; −0.2 gives 0.05; exactly 0 gives −0.15.
            if (angleTheta < 0 && angleTheta > -0.15f) 
            {
                angleTheta += 0.15f;
            }
            else if (angleTheta >=0 && angleTheta < 0.15f)
            {
                angleTheta -= 0.15f;
            }

            float locLocX = this.refPoint.X + distToRealAngleShowRadiusInPixel * (float)Math.Cos(angleTheta);
            float locLocY = this.refPoint.Y + distToRealAngleShowRadiusInPixel * (float)Math.Sin(angleTheta);
            textBoxLocation = this.iActReceiver.ToPixel(locLocX, locLocY).ToPoint();
            textBoxLocation.X -= this.angleTxtbox.Width / 2;
            textBoxLocation.Y -= this.angleTxtbox.Height / 2;

            UpdateTextBoxPlacement(this.angleTxtbox, textBoxLocation);
        }

        /// <summary>
        /// Moves the box only when either coordinate differs by more than 2 pixels, so a change of
        /// up to 2 pixels on both axes leaves it where it is.
        /// </summary>
        private static void UpdateTextBoxPlacement(NumericTextBox textBox, System.Drawing.Point location)
        {
            if ((Math.Abs(textBox.Location.X - location.X) > 2) || (Math.Abs(textBox.Location.Y - location.Y) > 2))
            {
                textBox.Location = location;
            }
        }

        /// <summary>
        /// Finishes the action when the nested point action completes normally, and typed values
        /// take priority. The length comes from the clicked point only when neither box was typed;
        /// the angle comes from it whenever the angle was not typed. So with a typed angle and no
        /// typed length, the length kept is the one MouseMove last stored.
        /// </summary>
        private void pointGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            // Removed first in every case, including termination.
            this.iActReceiver.RemoveAction(this.pointGetting);

            if (args.TerminationOccurred)
            {
                return;
            }

            if (this.lengthStatus == LengthGettingStatus.None && this.angleStatus == AngleGettingStatus.None)
            {
                this.AcquiredLength = this.refPoint.DistanceTo(this.pointGetting.AcquiredPoint);
            }

            if (this.angleStatus == AngleGettingStatus.None)
            {
                this.AcquiredAngle = this.refPoint.DirectionAngleTo(this.pointGetting.AcquiredPoint);
            }

            // Validation
            if (this.validateLength != null && this.validationRequired)
            {
                // The length checked here is either the typed one or the one from the click. A
                // rejection does not finish the action; it starts a new point action instead.
                LengthValidationEventArgs args2 = new LengthValidationEventArgs(acquiredLength);
                this.validateLength(this, args2);

                if (!args2.LengthIsValid)
                {
                    // The retry repeats the Initialize steps: a new point action, pushed before
                    // its Initialize, the same snap setting, and the same completion handler, so
                    // this method runs again on the next click. It uses referencePointTooltip and
                    // the acquiredPoint field, which holds the value from the last read of
                    // AcquiredPoint.
                    this.pointGetting = this.iActReceiver.CreatePointGettingAction();
                    this.pointGetting.Tooltip = referencePointTooltip;

                    this.pointGetting.ForceDisableTextBoxes = true;
                    this.iActReceiver.PushAction(this.pointGetting);
                    
                    if (this.useSnapDirectionPoints)
                    {
                        this.pointGetting.Initialize(this.iActReceiver, this.snapDirectionPoints);
                    }
                    else
                    {
                        this.pointGetting.Initialize(this.iActReceiver);
                    }

                    this.pointGetting.AcquiredPoint.Copy(this.acquiredPoint);

                    this.pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);
                }
                else
                {
                    // Both boxes are removed here.
                    this.iActReceiver.RemoveController(this.lengthTxtbox);
                    this.lengthTxtbox.Dispose();
                    this.iActReceiver.RemoveController(this.angleTxtbox);
                    this.angleTxtbox.Dispose();

                    if (this.ActionCompleted != null)
                    {
                        this.ActionCompleted(this, new ActionResultEventArgs());
                    }
                }
            }
            else
            {
                // With no handler or no validation flag, the click always finishes the action.
                this.iActReceiver.RemoveController(this.lengthTxtbox);
                this.lengthTxtbox.Dispose();
                this.iActReceiver.RemoveController(this.angleTxtbox);
                this.angleTxtbox.Dispose();

                if (this.ActionCompleted != null)
                {
                    this.ActionCompleted(this, new ActionResultEventArgs());
                }
            }
        }

        #endregion

        #region Members

        /// <summary>
        /// Must run after iActReceiver and refPoint are set. It reads the environment's maximum,
        /// and PlaceTextBoxes converts coordinates through the receiver. The boxes start hidden;
        /// SetTextBoxesVisibility shows them on the first mouse move that needs them.
        /// </summary>
        private void InitializeTextBoxes()
        {
#pragma warning disable
            lengthTxtbox = new NumericTextBox();
            lengthTxtbox.Width = 43;
            lengthTxtbox.TextFormat = "f4";

            // The length range is [0, max] in positive-only mode and [−max, max] otherwise, with
            // max taken from Environment.OnscreenValueBoxesMaxValue.
            if (positiveOnlyMode == true)
            {
                lengthTxtbox.NegativeNotAllowed = true;
                lengthTxtbox.MinimumAllowed = 0.0f;
            }
            else
            {
                lengthTxtbox.MinimumAllowed = -this.iActReceiver.Environment.OnscreenValueBoxesMaxValue;
            }

            lengthTxtbox.MaximumAllowed = this.iActReceiver.Environment.OnscreenValueBoxesMaxValue;

            lengthTxtbox.Visible = false;
            lengthTxtbox.BorderStyle = System.Windows.Forms.BorderStyle.None;

            lengthTxtbox.ValueEnteringStarted += new EventHandler(lengthTxtbox_ValueEnteringStarted);
            lengthTxtbox.ValueEnteringFinished += new System.ComponentModel.CancelEventHandler(lengthTxtbox_ValueEnteringFinished);
            lengthTxtbox.ValueEnteringCanceled += new EventHandler(lengthTxtbox_ValueEnteringCanceled);

            angleTxtbox = new NumericTextBox();
            angleTxtbox.Width = 39;
            // The angle box holds degrees with one decimal. Its range of ±1000 degrees allows
            // values beyond a full turn.
            angleTxtbox.TextFormat = "f1";
            angleTxtbox.MinimumAllowed = -1000;
            angleTxtbox.MaximumAllowed = 1000;
            angleTxtbox.Visible = false;
            angleTxtbox.BorderStyle = System.Windows.Forms.BorderStyle.None;

            // Each box names the other as the control to focus on leave, and default tab order is
            // off, so focus alternates between length and angle.
            angleTxtbox.ControlToFocusOnLeave = this.lengthTxtbox;
            this.lengthTxtbox.ControlToFocusOnLeave = this.angleTxtbox;
            angleTxtbox.UseDefaultTabOrder = false;
            this.lengthTxtbox.UseDefaultTabOrder = false;
 
            angleTxtbox.ValueEnteringStarted += new EventHandler(angleTxtbox_ValueEnteringStarted);
            angleTxtbox.ValueEnteringFinished += new System.ComponentModel.CancelEventHandler(angleTxtbox_ValueEnteringFinished);
            angleTxtbox.ValueEnteringCanceled += new EventHandler(angleTxtbox_ValueEnteringCanceled);

            // Positions come from the current length and angle, which are zero unless set through
            // the properties, and are computed before the boxes are added to the receiver.
            this.PlaceTextBoxes();

            this.iActReceiver.AddController(lengthTxtbox);
            this.iActReceiver.AddController(angleTxtbox);
#pragma warning restore
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Sets defaults only: 40 pixels of sideways offset for the length box and 100 pixels of
        /// radius for the angle box. The receiver, reference point and boxes come from an
        /// Initialize overload.
        /// </summary>
        public LengthAndAngleGettingAction()
        {
            acquiredPoint = new GsiPoint();

            lengthShowOffsetInPixels = 40.0f;
            angleShowRadiusInPixel = 100.0f;

            lengthStatus = LengthGettingStatus.None;
            angleStatus = AngleGettingStatus.None;
        }

        #endregion

        #region IAction Members

        /// <summary>
        /// Draws only when the boxes are on and a mouse move has happened. The length guide is a
        /// dashed three-segment bracket: out sideways from refPoint by the offset to C, parallel to
        /// the measured line for len, then back to the measured end point. The side uses the same
        /// angle &gt; 0 rule as PlaceTextBoxes, so the length box sits at the middle of the
        /// bracket's far side.
        /// </summary>
        public void Draw(IShapeDraw graphics)
        {
            if ((this.iActReceiver.Environment.ShowOnscreenValueBoxes || this.textBoxesEnabledFromMenu) && this.startDrawingGuides)
            {
                float len = this.AcquiredLength;
                float ang = this.AcquiredAngle;

                float distToRealextBoxShowOffsetInPixels = this.iActReceiver.DistanceToReal(lengthShowOffsetInPixels);
                // Draw Length guides
                // length to value
                double xStart, yStart;
                if (ang > 0)
                {
                    xStart = this.refPoint.X;
                    yStart = this.refPoint.Y;
                    double xC = this.refPoint.X - distToRealextBoxShowOffsetInPixels * Math.Sin(ang);
                    double yC = this.refPoint.Y + distToRealextBoxShowOffsetInPixels * Math.Cos(ang);
                    double xEnd = xC + len * Math.Cos(ang);
                    double yEnd = yC + len * Math.Sin(ang);
                    double xCent = this.refPoint.X + len * Math.Cos(ang);
                    double yCent = this.refPoint.Y + len * Math.Sin(ang);

                    graphics.EnableDashMode();
                    graphics.SetDrawingColor(this.iActReceiver.Environment.ActionGuidesAndTextColor);

                    graphics.DrawLine((float)xStart, (float)yStart, (float)xC, (float)yC);
                    graphics.DrawLine((float)xC, (float)yC, (float)xEnd, (float)yEnd);
                    graphics.DrawLine((float)xEnd, (float)yEnd, (float)xCent, (float)yCent);

                    graphics.DisableDashMode();

                }
                else
                {
                    xStart = this.refPoint.X;
                    yStart = this.refPoint.Y;
                    double xC = this.refPoint.X + distToRealextBoxShowOffsetInPixels * Math.Sin(ang);
                    double yC = this.refPoint.Y - distToRealextBoxShowOffsetInPixels * Math.Cos(ang);
                    double xEnd = xC + len * Math.Cos(ang);
                    double yEnd = yC + len * Math.Sin(ang);
                    double xCent = this.refPoint.X + len * Math.Cos(ang);
                    double yCent = this.refPoint.Y + len * Math.Sin(ang);

                    graphics.EnableDashMode();
                    graphics.SetDrawingColor(this.iActReceiver.Environment.ActionGuidesAndTextColor);
                    graphics.DrawLine((float)xStart, (float)yStart, (float)xC, (float)yC);
                    graphics.DrawLine((float)xC, (float)yC, (float)xEnd, (float)yEnd);
                    graphics.DrawLine((float)xEnd, (float)yEnd, (float)xCent, (float)yCent);

                    graphics.DisableDashMode();

                }

                // Draw angle guides
                // angle to value
                ang = 0;
                {
                    // The angle guide is a dashed base line from refPoint along direction 0 out to
                    // the angle radius, plus an arc of that radius given start 0 and locAng.
                    // locAng is wrapped above π the same way as in PlaceTextBoxes.
                    float distToRealextBoxShowRadiusInPixel = this.iActReceiver.DistanceToReal(this.angleShowRadiusInPixel);
                    double locAng = this.AcquiredAngle;

                    if (locAng > Math.PI + 0.001)
                    {
                        locAng = -2 * Math.PI + locAng;
                    }
                    double ang2 = locAng / 2.0 + ang;

                    xStart = this.refPoint.X + distToRealextBoxShowRadiusInPixel * Math.Cos(ang2);
                    yStart = this.refPoint.Y + distToRealextBoxShowRadiusInPixel * Math.Sin(ang2);

                    graphics.SetDrawingColor(this.iActReceiver.Environment.ActionGuidesAndTextColor);

                    graphics.EnableDashMode();

                    xStart = this.refPoint.X + distToRealextBoxShowRadiusInPixel * Math.Cos(ang);
                    yStart = this.refPoint.Y + distToRealextBoxShowRadiusInPixel * Math.Sin(ang);

                    graphics.DrawLine(this.refPoint.X, this.refPoint.Y, (float)xStart, (float)yStart);
                    graphics.DrawEllipticalArc(this.refPoint.X, this.refPoint.Y, distToRealextBoxShowRadiusInPixel, 1.0f, 0.0f, ang, (float)locAng);

                    graphics.DisableDashMode();
                }
                // Black borders are drawn here because the boxes are created with
                // BorderStyle.None.
                graphics.DrawBorder(this.lengthTxtbox, GsiColor.Black);
                graphics.DrawBorder(this.angleTxtbox, GsiColor.Black);
            }
        }

        /// <summary>
        /// Offers the menu item only while the boxes are off both in the environment and from the
        /// menu. The item is created on first need, and the same instance is added on later calls.
        /// </summary>
        public void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
        {
            #region Check Parameters

#pragma warning disable
            if (menus == null)
            {
                throw new ArgumentNullException("menus");
            }
#pragma warning restore
            #endregion

            if (!this.iActReceiver.Environment.ShowOnscreenValueBoxes && !this.textBoxesEnabledFromMenu)
            {
                if (this.mnuEnterLengthAndAngle == null)
                {
                    this.mnuEnterLengthAndAngle = new ContextMenuItemInfo("LengthAndAngleGettingAction_EnterLengthAndAngle",
                        "Enter Length and Angle", new EventHandler(mnuEnterLengthAndAngle_Clicked));
                }

                menus.Add(this.mnuEnterLengthAndAngle);
            }
        }

        /// <summary>
        /// In every overload the order matters. The receiver is stored first, and the point action
        /// is pushed and initialized before its completion handler is attached. InitializeTextBoxes
        /// runs last because it needs the receiver and the reference point.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver)
        {
            #region Check Parameters

            if (actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }
            #endregion

            this.iActReceiver = actReceiver;

            this.refPoint = new GsiPoint();
            this.pointGetting = this.iActReceiver.CreatePointGettingAction();

            this.pointGetting.ForceDisableTextBoxes = true;
            this.iActReceiver.PushAction(this.pointGetting);
            this.pointGetting.Initialize(this.iActReceiver);
            this.pointGetting.AcquiredPoint.Copy(this.refPoint);

            this.pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);

            this.InitializeTextBoxes();
        }

        /// <summary>
        /// Records positive-only mode before the boxes are created, so the length box limits
        /// include it. It also sets the ReferencePoint stage, so ReferencePointTooltip changes
        /// reach the point action.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, bool positiveLengthOnly)
        {
            #region Check Parameters

            if (actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }

            #endregion


            this.iActReceiver = actReceiver;
            this.positiveOnlyMode = positiveLengthOnly;

            this.iActReceiver = actReceiver;

            this.refPoint = new GsiPoint();
            this.pointGetting = this.iActReceiver.CreatePointGettingAction();

            this.pointGetting.Tooltip = this.referencePointTooltip;

            this.pointGetting.ForceDisableTextBoxes = true;
            this.iActReceiver.PushAction(this.pointGetting);
            this.pointGetting.Initialize(this.iActReceiver);
            this.pointGetting.AcquiredPoint.Copy(this.refPoint);

            this.pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);

            lengthAndAngleGettingStatus = LengthAndAngleGettingStatus.ReferencePoint;

            this.InitializeTextBoxes();
        }

        /// <summary>
        /// Measures from the Clone2D result of referencePoint and initializes the point action with
        /// it. The EndPoint stage makes LengthAndAngleTooltip the live tooltip.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, GsiPoint referencePoint)
        {
            #region Check Parameters

            if (actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }

            if (referencePoint == null)
            {
                throw new ArgumentNullException("referencePoint");
            }
            #endregion

            this.iActReceiver = actReceiver;

            this.refPoint = referencePoint.Clone2D();
            this.pointGetting = this.iActReceiver.CreatePointGettingAction();

            this.pointGetting.Tooltip = this.lengthAndAngleTooltip;

            this.pointGetting.ForceDisableTextBoxes = true;

            this.iActReceiver.PushAction(this.pointGetting);

            this.pointGetting.Initialize(this.iActReceiver, this.refPoint);
            this.pointGetting.AcquiredPoint.Copy(referencePoint);

            this.pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);

            lengthAndAngleGettingStatus = LengthAndAngleGettingStatus.EndPoint;

            this.InitializeTextBoxes();
        }

        /// <summary>
        /// Adds a length validation handler. validationRequired becomes true even for a null
        /// handler; the typed-length path then still builds and tests the args, while the pointer
        /// paths skip validation.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, GsiPoint referencePoint,
            EventHandler<LengthValidationEventArgs> validateLength)
        {
            #region Check Parameters
            if (actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }

            if (referencePoint == null)
            {
                throw new ArgumentNullException("referencePoint");
            }

            #endregion

            this.iActReceiver = actReceiver;

            this.validateLength = validateLength;
            this.validationRequired = true;

            this.refPoint = referencePoint.Clone2D();
            this.pointGetting = this.iActReceiver.CreatePointGettingAction();

            this.pointGetting.Tooltip = this.lengthAndAngleTooltip;

            this.pointGetting.ForceDisableTextBoxes = true;

            this.iActReceiver.PushAction(this.pointGetting);

            this.pointGetting.Initialize(this.iActReceiver, this.refPoint);
            this.pointGetting.AcquiredPoint.Copy(referencePoint);

            this.pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);

            this.lengthAndAngleGettingStatus = LengthAndAngleGettingStatus.EndPoint;

            this.InitializeTextBoxes();
        }

        /// <summary>
        /// Reference point plus positive-only mode, without validation.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, GsiPoint referencePoint, bool positiveLengthOnly)
        {
            #region Check Parameters

            if (actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }

            if (referencePoint == null)
            {
                throw new ArgumentNullException("referencePoint");
            }

            #endregion

            this.iActReceiver = actReceiver;
            this.positiveOnlyMode = positiveLengthOnly;

            this.refPoint = referencePoint.Clone2D();
            this.pointGetting = this.iActReceiver.CreatePointGettingAction();

            this.pointGetting.Tooltip = this.lengthAndAngleTooltip;

            this.pointGetting.ForceDisableTextBoxes = true;

            this.iActReceiver.PushAction(this.pointGetting);

            this.pointGetting.Initialize(this.iActReceiver, this.refPoint);
            this.pointGetting.AcquiredPoint.Copy(referencePoint);

            this.pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);

            this.lengthAndAngleGettingStatus = LengthAndAngleGettingStatus.EndPoint;

            this.InitializeTextBoxes();
        }

        /// <summary>
        /// Combines the reference point, positive-only mode and length validation.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, GsiPoint referencePoint, bool positiveLengthOnly,
            EventHandler<LengthValidationEventArgs> validateLength)
        {
            #region Check Parameters

            if (actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }

            if (referencePoint == null)
            {
                throw new ArgumentNullException("referencePoint");
            }

            #endregion

            this.iActReceiver = actReceiver;

            this.validateLength = validateLength;
            this.validationRequired = true;

            this.positiveOnlyMode = positiveLengthOnly;

            this.refPoint = referencePoint.Clone2D();
            this.pointGetting = this.iActReceiver.CreatePointGettingAction();

            this.pointGetting.Tooltip = this.lengthAndAngleTooltip;

            this.pointGetting.ForceDisableTextBoxes = true;

            this.iActReceiver.PushAction(this.pointGetting);

            this.pointGetting.Initialize(this.iActReceiver, this.refPoint);
            this.pointGetting.AcquiredPoint.Copy(referencePoint);

            this.pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);

            this.lengthAndAngleGettingStatus = LengthAndAngleGettingStatus.EndPoint;

            this.InitializeTextBoxes();
        }

        /// <summary>
        /// Initializes the point action with snapDirectionPoints instead of the reference point,
        /// and records them with useSnapDirectionPoints for reuse.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, GsiPoint referencePoint, IList<GsiPoint> snapDirectionPoints)
        {
            #region Check Parameters

            if (actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }

            if (referencePoint == null)
            {
                throw new ArgumentNullException("referencePoint");
            }

            #endregion

            this.iActReceiver = actReceiver;

            this.snapDirectionPoints = snapDirectionPoints;
            this.useSnapDirectionPoints = true;

            this.refPoint = referencePoint.Clone2D();
            this.pointGetting = this.iActReceiver.CreatePointGettingAction();

            this.pointGetting.Tooltip = this.lengthAndAngleTooltip;

            this.pointGetting.ForceDisableTextBoxes = true;

            this.iActReceiver.PushAction(this.pointGetting);

            this.pointGetting.Initialize(this.iActReceiver, snapDirectionPoints);

            this.pointGetting.AcquiredPoint.Copy(referencePoint);

            this.pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);

            this.lengthAndAngleGettingStatus = LengthAndAngleGettingStatus.EndPoint;

            this.InitializeTextBoxes();
        }

        /// <summary>
        /// Snap points plus validation. A rejected clicked length restarts the point action with
        /// the same snap points.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, GsiPoint referencePoint, IList<GsiPoint> snapDirectionPoints,
            EventHandler<LengthValidationEventArgs> validateLength)
        {
            #region Check Parameters

            if (actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }

            if (referencePoint == null)
            {
                throw new ArgumentNullException("referencePoint");
            }


            #endregion

            this.iActReceiver = actReceiver;

            this.validateLength = validateLength;
            this.validationRequired = true;

            this.snapDirectionPoints = snapDirectionPoints;
            this.useSnapDirectionPoints = true;

            this.snapDirectionPoints = snapDirectionPoints;
            this.useSnapDirectionPoints = true;

            this.refPoint = referencePoint.Clone2D();
            this.pointGetting = this.iActReceiver.CreatePointGettingAction();

            this.pointGetting.Tooltip = this.lengthAndAngleTooltip;

            this.pointGetting.ForceDisableTextBoxes = true;

            this.iActReceiver.PushAction(this.pointGetting);

            this.pointGetting.Initialize(this.iActReceiver, snapDirectionPoints);

            this.pointGetting.AcquiredPoint.Copy(referencePoint);

            this.pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);

            this.lengthAndAngleGettingStatus = LengthAndAngleGettingStatus.EndPoint;

            this.InitializeTextBoxes();
        }

        /// <summary>
        /// Snap points plus positive-only mode, without validation.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, GsiPoint referencePoint, IList<GsiPoint> snapDirectionPoints,
            bool positiveLengthOnly)
        {
            #region Check Parameters

            if (actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }

            if (referencePoint == null)
            {
                throw new ArgumentNullException("referencePoint");
            }

            #endregion

            this.iActReceiver = actReceiver;

            this.snapDirectionPoints = snapDirectionPoints;
            this.useSnapDirectionPoints = true;
            this.positiveOnlyMode = positiveLengthOnly;

            this.refPoint = referencePoint.Clone2D();
            this.pointGetting = this.iActReceiver.CreatePointGettingAction();

            this.pointGetting.Tooltip = this.lengthAndAngleTooltip;

            this.pointGetting.ForceDisableTextBoxes = true;

            this.iActReceiver.PushAction(this.pointGetting);

            this.pointGetting.Initialize(this.iActReceiver, snapDirectionPoints);

            this.pointGetting.AcquiredPoint.Copy(referencePoint);

            this.pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);

            this.lengthAndAngleGettingStatus = LengthAndAngleGettingStatus.EndPoint;

            this.InitializeTextBoxes();
        }

        /// <summary>
        /// Snap points, positive-only mode and validation together.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, GsiPoint referencePoint, IList<GsiPoint> snapDirectionPoints,
            bool positiveLengthOnly, EventHandler<LengthValidationEventArgs> validateLength)
        {
            #region Check Parameters

            if (actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }

            if (referencePoint == null)
            {
                throw new ArgumentNullException("referencePoint");
            }

            #endregion

            this.iActReceiver = actReceiver;

            this.validateLength = validateLength;
            this.validationRequired = true;

            this.snapDirectionPoints = snapDirectionPoints;
            this.useSnapDirectionPoints = true;
            this.positiveOnlyMode = positiveLengthOnly;

            this.refPoint = referencePoint.Clone2D();
            this.pointGetting = this.iActReceiver.CreatePointGettingAction();

            this.pointGetting.Tooltip = this.lengthAndAngleTooltip;

            this.pointGetting.ForceDisableTextBoxes = true;

            this.iActReceiver.PushAction(this.pointGetting);

            this.pointGetting.Initialize(this.iActReceiver, snapDirectionPoints);

            this.pointGetting.AcquiredPoint.Copy(referencePoint);

            this.pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);

            this.lengthAndAngleGettingStatus = LengthAndAngleGettingStatus.EndPoint;

            this.InitializeTextBoxes();
        }

        /// <summary>
        /// Return pressed while either box is mid-entry refreshes the action layers and marks the
        /// key handled. Any other key, or Return outside entry, is left unhandled.
        /// </summary>
        public void KeyDown(CanvasKeyEventArgs keyEventArgs)
        {
            #region Check Parameters

            if (keyEventArgs == null)
            {
                throw new ArgumentNullException("keyEventArgs");
            }

            #endregion

            if (keyEventArgs.KeyCode == Keys.Return)
            {
                if (this.lengthStatus == LengthGettingStatus.EnteringStarted || this.angleStatus == AngleGettingStatus.EnteringStarted)
                {
                    this.iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
                    keyEventArgs.Handled = true;
                }
            }
        }

        public void KeyUp(CanvasKeyEventArgs keyEventArgs)
        {
        }

        public void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        /// <summary>
        /// Reads the nested point action's current point. With boxes on, nothing updates while a
        /// box is mid-entry. Otherwise each value not yet typed follows the pointer and is shown in
        /// its box, the angle in degrees (π/4 becomes 45). With boxes off, both values follow the
        /// pointer.
        /// </summary>
        public void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            #region Check Parameters

            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            #endregion

            // Saved so that a length rejected by validation can be rolled back.
            float oldLength = this.acquiredLength;
            float oldAngle = this.acquiredAngle;

            if (this.iActReceiver.Environment.ShowOnscreenValueBoxes || textBoxesEnabledFromMenu)
            {
                if (this.lengthStatus == LengthGettingStatus.EnteringStarted || this.angleStatus == AngleGettingStatus.EnteringStarted)
                {
                    return;
                }

                if (this.lengthStatus != LengthGettingStatus.ValueEntered)
                {
                    this.AcquiredLength = this.refPoint.DistanceTo(pointGetting.AcquiredPoint);
                    this.lengthTxtbox.TextBoxValue = this.AcquiredLength;
                }

                if (this.angleStatus != AngleGettingStatus.ValueEntered)
                {
                    this.AcquiredAngle = this.refPoint.DirectionAngleTo(pointGetting.AcquiredPoint);
                    this.angleTxtbox.TextBoxValue = this.AcquiredAngle * 180.0f / (float)Math.PI;
                }

                this.PlaceTextBoxes();
            }
            else
            {
                this.AcquiredLength = this.refPoint.DistanceTo(pointGetting.AcquiredPoint);
                this.AcquiredAngle = this.refPoint.DirectionAngleTo(pointGetting.AcquiredPoint);
            }



            if (this.validateLength != null && this.validationRequired)
            {
                LengthValidationEventArgs localArgs = new LengthValidationEventArgs(acquiredLength);
                this.validateLength(this, localArgs);

                if (!localArgs.LengthIsValid)
                {
                    // Both fields go back to their values before this move, so AcquiredPoint and
                    // Draw keep the last accepted state. The boxes keep the values already written
                    // above.
                    acquiredLength = oldLength;
                    acquiredAngle = oldAngle;
                }
            }




            this.startDrawingGuides = true;

            this.SetTextBoxesVisibility();
        }

        public void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        public void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        /// <summary>
        /// Cancels the whole action: the point action is terminated, the boxes are removed and
        /// disposed, and ActionCompleted carries ActionResultEventArgs(true).
        /// </summary>
        public void Terminate()
        {
            pointGetting.Terminate();

            this.iActReceiver.RemoveController(this.lengthTxtbox);
            this.iActReceiver.RemoveController(this.angleTxtbox);
            this.lengthTxtbox.Dispose();
            this.angleTxtbox.Dispose();

            if (this.ActionCompleted != null)
            {
                this.ActionCompleted(this, new ActionResultEventArgs(true));
            }
        }

        #endregion

        #region IDispose

        /// <summary>
        /// Stops this Dispose path from disposing the boxes more than once.
        /// </summary>
        private bool isDisposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The boxes are disposed only on the explicit Dispose path. The finalizer path only marks
        /// the instance disposed, following the standard pattern of not touching other managed
        /// objects during finalization.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!isDisposed && disposing)
            {
                if (lengthTxtbox != null)
                {
                    lengthTxtbox.Dispose();
                }

                if (angleTxtbox != null)
                {
                    angleTxtbox.Dispose();
                }
            }

            isDisposed = true;
        }

        ~LengthAndAngleGettingAction()
        {
            Dispose(false);
        }

        #endregion

        #region Enumerations

        /// <summary>
        /// Per-value entry progress: None while the pointer drives the value, EnteringStarted once
        /// typing begins, and ValueEntered once the value is accepted. Cancelling entry returns the
        /// value to None.
        /// </summary>
        private enum LengthGettingStatus
        {
            None,
            EnteringStarted,
            ValueEntered
        }

        private enum AngleGettingStatus
        {
            None = 0,
            EnteringStarted = 4,
            ValueEntered = 8
        }

        /// <summary>
        /// The stage the live point action serves, used only to route tooltip changes.
        /// </summary>
        private enum LengthAndAngleGettingStatus
        {
            None,
            ReferencePoint,
            EndPoint
        }
        #endregion
    }
}
