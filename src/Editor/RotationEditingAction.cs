/*
 * Runs one rotation gesture as an IAction by handing angle input to an angle-getting sub-action
 * obtained from the receiver. Initialize creates, pushes and starts that sub-action around the
 * reference point. Each mouse move copies its current angle, raises PreviewRequested and redraws
 * the action layers so listeners can preview. When the sub-action finishes without termination,
 * the final angle is kept and ActionCompleted fires; Escape and Terminate end the gesture early.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Gsi.Framework.Shapes;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.GettingAction;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;

namespace ZalmeFen.Controls.ControlCanvas.Editor
{
    public class RotationEditingAction : IAction
    {
        private IActionReceiver iActReceiver;
        private GsiPoint referencePoint;
        private GsiPoint rotationPoint;
        private AngleGettingAction angleGetting;
        /// <summary>
        /// Current angle that listeners read through RotationAngle; Initialize and Escape reset it
        /// to 0.
        /// </summary>
        private float rotationAngle;

        #region Public Properties

        public float RotationAngle
        {
            get { return rotationAngle; }
        }

        #endregion

        #region Events

        public event EventHandler<EventArgs> PreviewRequested;

        public event EventHandler<ActionResultEventArgs> ActionCompleted;

        #endregion

        #region Event Handlers

        /// <summary>
        /// The sub-action is removed from the receiver on every completion. The angle is taken and
        /// ActionCompleted raised only when the sub-action was not terminated, so a terminated
        /// sub-action produces no event from here.
        /// </summary>
        private void angleGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            iActReceiver.RemoveAction(angleGetting);
            if (!args.TerminationOccurred)
            {
                rotationAngle = angleGetting.AcquiredAngle;
                iActReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                if (ActionCompleted != null)
                    ActionCompleted(this, new ActionResultEventArgs());
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves both points null, and Initialize dereferences rotationPoint, so only the
        /// two-point constructor yields an instance that can be initialized.
        /// </summary>
        public RotationEditingAction()
            : base()
        {
        }

        public RotationEditingAction(GsiPoint referencePoint, GsiPoint rotationPoint)
        {
            this.referencePoint = referencePoint;
            this.rotationPoint = rotationPoint;
        }

        #endregion

        #region IAction Members

        public void Draw(IShapeDraw graphics)
        {
        }

        public void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
        {
        }

        public void Initialize(IActionReceiver actReceiver)
        {
            if (actReceiver == null)
                throw new ArgumentNullException("actReceiver");

            iActReceiver = actReceiver;
            angleGetting = iActReceiver.CreateAngleGettingAction();
            // The sub-action is pushed before it is initialized, and the completion handler is
            // attached before that initialization runs.
            iActReceiver.PushAction(angleGetting);
            GsiPoint p2 = rotationPoint.Clone2D();
            angleGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(angleGetting_ActionCompleted);
            angleGetting.Initialize(iActReceiver, referencePoint, p2);
            angleGetting.ShowEndPointDirection = true;
            angleGetting.AngleTooltip = iActReceiver.GetLocalizeString("RotatingAngleTooltip");
            rotationAngle = 0;
        }

        public void KeyDown(CanvasKeyEventArgs keyEventArgs)
        {
            if (keyEventArgs == null)
                throw new ArgumentNullException("keyEventArgs");

            // Escape ends the gesture with angle 0 and raises ActionCompleted with default
            // arguments. Delete is marked handled and has no other effect here.
            if (keyEventArgs.KeyCode == Keys.Escape)
            {
                angleGetting.Terminate();
                rotationAngle = 0;
                if (ActionCompleted != null)
                    ActionCompleted(this, new ActionResultEventArgs());
                iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
                keyEventArgs.Handled = true;
            }
            else if (keyEventArgs.KeyCode == Keys.Delete)
            {
                keyEventArgs.Handled = true;
            }
        }

        public void KeyUp(CanvasKeyEventArgs keyEventArgs)
        {
        }

        public void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
                throw new ArgumentNullException("mouseEventArgs");
        }

        public void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
                throw new ArgumentNullException("mouseEventArgs");
            rotationAngle = angleGetting.AcquiredAngle;
            if (PreviewRequested != null)
                PreviewRequested(this, new EventArgs());
            iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
        }

        /// <summary>
        /// Marks the release handled; the angle is finalized by the sub-action's completion, not
        /// here.
        /// </summary>
        public void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
                throw new ArgumentNullException("mouseEventArgs");
            mouseEventArgs.Handled = true;
        }

        public void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        /// <summary>
        /// Ends the sub-action and reports completion with arguments (true, false), unlike the
        /// default arguments Escape sends.
        /// </summary>
        public void Terminate()
        {
            angleGetting.Terminate();
            if (ActionCompleted != null)
                ActionCompleted(this, new ActionResultEventArgs(true, false));
            iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
        }
        
        #endregion
    }
}
