/*
 * Abstract base for editing a shape on the canvas through IAction. Subclasses supply hit tests,
 * hotspot selection, moving and drawing, while this class holds the list of selected hotspot ids,
 * arrow-key nudging with undo, hotspot hit tests and the rotation handle. Initialize must run
 * before the helpers, which read the receiver it stores. CanRotate pushes a RotationEditingAction
 * onto the receiver; DrawRotationSupportedHotspots previews its angle through DrawRotation, and
 * its completion handler removes it and passes the final angle to RotationCompleted.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Gsi.Framework.Shapes;
using Gsi.Framework.UndoRedo;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;

namespace ZalmeFen.Controls.ControlCanvas.Editor
{
    public abstract class ShapeEditingAction : IAction
    {
        private IActionReceiver iActionReceiver;
        /// <summary>
        /// Ids of selected hotspots. The list is created in the constructor so it is never null,
        /// and ToggleHotspot and AddHotspot keep one entry per id.
        /// </summary>
        private List<HotspotDescription> selectedHotspots;
        /// <summary>
        /// Set by CanRotate and kept after completion; drawing reads its angle only while rotation
        /// is in progress.
        /// </summary>
        private RotationEditingAction rotationAction;
        /// <summary>
        /// When true, DrawRotationSupportedHotspots draws nothing.
        /// </summary>
        private bool multipleEditingEnabled;

        #region Events

		public event EventHandler<ActionResultEventArgs> ActionCompleted;
        
        #endregion

        #region Protected Properties
        
        protected IActionReceiver IActionReceiver
        {
            get { return iActionReceiver; }
            set { iActionReceiver = value; }
        }

        #endregion
        
        #region Public Properties

        public List<HotspotDescription> SelectedHotspots
        {
            get { return selectedHotspots; }
        }

        /// <summary>
        /// Center the rotation turns about; the default returns a new GsiPoint on each read.
        /// </summary>
        protected virtual GsiPoint RotationRefPoint
        {
            get { return new GsiPoint(); }
        }

        /// <summary>
        /// Anchor of the rotation handle, which sits twice the hotspot size to its right.
        /// </summary>
        public virtual GsiPoint RotationPoint
        {
            get { return new GsiPoint(); }
        }

        /// <summary>
        /// False by default, so CanRotate never starts a rotation and no handle is drawn unless a
        /// subclass overrides it.
        /// </summary>
        public virtual bool ShapeRotatable 
        {
            get { return false; }
        }

        public virtual bool ShapeRotatableInMultipleEditing
        {
            get { return true; }
        }

        public bool MultipleEditingEnabled
        {
            get { return multipleEditingEnabled; }
            set { multipleEditingEnabled = value; }
        }

        public int SelectedHotspotCount
        {
            get { return selectedHotspots.Count; }
        }

        #endregion

        #region Public Methods

        public virtual void MoveSelectedHotspots(float dx, float dy)
        {   
        }

        /// <summary>
        /// Subclasses implement the move and add their undo commands to undoCommands; the
        /// two-argument overload above does nothing by default.
        /// </summary>
        public abstract void MoveSelectedHotspots(float dx, float dy, IList<ICommand> undoCommands);

        protected void PerformActionCompleted()
        {
            if (ActionCompleted != null)
                ActionCompleted(this, new ActionResultEventArgs());
        }

        protected void PerformActionCompleted(ActionResultEventArgs args)
        {
            if (ActionCompleted != null)
                ActionCompleted(this, args);
        }

        /// <summary>
        /// Step in real units: NudgeDistanceInReal, or NudgeDistanceInPixels in Pixel mode. Ctrl
        /// multiplies it by 8, otherwise Shift divides it by 4, so Ctrl wins when both are held.
        /// The keys are read from the live keyboard state, not from the event. A pixel step is
        /// scaled first and converted to real last: 2 pixels with Shift becomes 0.5 pixels, then
        /// DistanceToReal(0.5).
        /// </summary>
        private float GetNudgeDistance()
        {
            NudgeMode mode = IActionReceiver.Environment.NudgeMode;
            float dist = IActionReceiver.Environment.NudgeDistanceInReal;
            if (mode == NudgeMode.Pixel)
                dist = IActionReceiver.Environment.NudgeDistanceInPixels;

            if ((Control.ModifierKeys & Keys.Control) > 0)
                dist *= 8;
            else if ((Control.ModifierKeys & Keys.Shift) > 0)
                dist /= 4;

            if ( mode == NudgeMode.Pixel)
                dist = IActionReceiver.DistanceToReal(dist);
            return dist;
        }

        /// <summary>
        /// Moves the shape one step for an arrow key, only when editing is allowed and the shape is
        /// neither locked nor in a locked layer. Each branch opens the undo token and clones the
        /// shape before Move, so the command holds the state from before the nudge. Other keys
        /// issue no token and return false.
        /// </summary>
        protected virtual bool Nudge(CanvasKeyEventArgs keyEventArgs, GsiShape shape)
        {
            bool ret = false;
            ActionToken token = null;
            GsiShape prevState = null;
            bool nudged = false;
            if (IActionReceiver.Environment.AllowEditing && !CanvasUtil.IsShapeIsLockedOrInLockedLayer(shape, iActionReceiver.Document))
            {
                if (keyEventArgs.KeyCode == Keys.Left)
                {
                    token = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Nudge");
                    prevState = shape.Clone();
                    float dist = GetNudgeDistance();
                    shape.Move(-dist, 0);
                    nudged = true;
                }
                else if (keyEventArgs.KeyCode == Keys.Right)
                {
                    token = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Nudge");
                    prevState = shape.Clone();
                    float dist = GetNudgeDistance();
                    shape.Move(dist, 0);
                    nudged = true;
                }
                else if (keyEventArgs.KeyCode == Keys.Up)
                {
                    token = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Nudge");
                    prevState = shape.Clone();
                    float dist = GetNudgeDistance();
                    // Up moves by a negative y and Down by a positive y: the canvas draws y downward.
                    shape.Move(0, -dist);
                    nudged = true;
                }
                else if (keyEventArgs.KeyCode == Keys.Down)
                {
                    token = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Nudge");
                    prevState = shape.Clone();
                    float dist = GetNudgeDistance();
                    shape.Move(0, dist);
                    nudged = true;
                }

                if (nudged)
                {
                    // After the move, the code notifies listeners, redraws the shape layers and
                    // reports the property change. It then stores the undo command and hands the
                    // token back. The shape must be in the document, since command creation throws
                    // ArgumentException otherwise.
                    PerformActionCompleted(new ActionResultEventArgs(false, true));   
                    IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                    IActionReceiver.ShapePropertyChanged(shape);

                    ICommand cmd = CreateShapePropertyChangedCmd(prevState, shape);
                    token.AddCommand(cmd);
                    IActionReceiver.UndoRedoStack.ReturnToken(token);

                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns false when editing is disabled, the shape carries the Locked flag, or any locked
        /// layer's shape list contains it; otherwise true.
        /// </summary>
        protected bool IsShapeEditable(GsiShape shape)
        {
            if (!IActionReceiver.Environment.AllowEditing)
                return false;
            else if ((shape.ShapeFlag & GsiShapeFlag.Locked) > 0)
                return false;
            else
            {
                foreach (GsiLayer l in IActionReceiver.Document.LayerList)
                {
                    if ((l.LayerFlag & GsiLayerFlag.Locked) > 0 && l.ShapeList.Contains(shape))
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Tests the mouse against the rotation handle, placed at RotationPoint shifted right by
        /// twice the hotspot size in real units, within a box the size of the selection distance.
        /// For example, a hotspot that converts to 3 real units puts the handle 6 units right of
        /// RotationPoint. On a hit, it builds the action from clones of both points, subscribes
        /// before pushing it, and initializes it last; that initialization pushes the angle-getting
        /// action in turn. Returns true only when a rotation started.
        /// </summary>
        protected bool CanRotate(CanvasMouseEventArgs mouseEventArgs)
        {
            bool iniActionForRotation = false;

            if (ShapeRotatable)
            {
                float hotspotSize = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize);
                float diameter = 2*hotspotSize;

                float x = RotationPoint.X + diameter;
                float y = RotationPoint.Y;

                float range = iActionReceiver.DistanceToReal(iActionReceiver.Environment.SelectionPixelDistance);
                GsiPoint p = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
                if (p.InsideThresholdBox(x, y, range))
                {
                    rotationAction = new RotationEditingAction(RotationRefPoint.Clone(), RotationPoint.Clone());
                    rotationAction.PreviewRequested += new EventHandler<EventArgs>(rotationAction_PreviewRequested);
                    rotationAction.ActionCompleted += new EventHandler<ActionResultEventArgs>(rotationAction_ActionCompleted);
                    iActionReceiver.PushAction(rotationAction);
                    rotationAction.Initialize(IActionReceiver);
                    iniActionForRotation = true;
                }
            }
            return iniActionForRotation;
        }

        void rotationAction_PreviewRequested(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs only in single editing on a rotatable shape. It draws the pivot hotspot, an arc and
        /// the arrow handle, and the handle switches to the selected color while rotation is in
        /// progress. The reference center and the DrawRotation preview are added only in that
        /// state.
        /// </summary>
        protected void DrawRotationSupportedHotspots(IShapeDraw graphics, bool rotationInProgress)
        {
            if (!multipleEditingEnabled && ShapeRotatable)
            {
                int hsColor = IActionReceiver.Environment.EditableHotspotColor;
                int selectedHSColor = IActionReceiver.Environment.EditingSelectedHotspotColor;
                float hsSize = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize);
                int shapeColor = IActionReceiver.Environment.EditingShapeColor;
                int rotationHSColor = (rotationInProgress)?selectedHSColor:hsColor;
                // Math.PI, used as the unit for the arc limits and the arrow angle below.
                const float halfPie = (float)Math.PI;
                float diameter = 2 * hsSize;

                graphics.SetDrawingColor(shapeColor);
                graphics.DrawEditableHotspot(RotationPoint.X, RotationPoint.Y, hsSize / 2, rotationHSColor);
                graphics.DrawEllipticalArc(RotationPoint.X, RotationPoint.Y, diameter, 1.0f, 0, -3 * halfPie / 8, 3 * halfPie / 8);

                // draw the rotation hotspot
                float rotHS_angle = halfPie / 2;
                // Uses the same offset as the hit test in CanRotate, so the drawn handle is where
                // clicks are caught.
                float rotHS_x = RotationPoint.X + diameter;
                float rotHS_y = RotationPoint.Y;
                graphics.DrawHotspotArrow(rotHS_x, rotHS_y, rotHS_angle, 3*hsSize/4, rotationHSColor);

                if (rotationInProgress && rotationAction != null)
                {
                    float size = hsSize / 2;
                    // draw the rotation reference center
                    graphics.DrawEditableHotspot(RotationRefPoint.X, RotationRefPoint.Y, size / 5, selectedHSColor);
                    graphics.DrawCircle(RotationRefPoint.X, RotationRefPoint.Y, size);
                    // inform the rotation reference center and angle to the shape to draw
                    DrawRotation(graphics, rotationAction.RotationAngle, RotationRefPoint);
                }
            }
        }

        /// <summary>
        /// Removes the rotation action on every completion, but applies the angle only when it was
        /// not terminated.
        /// </summary>
        private void rotationAction_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            iActionReceiver.RemoveAction(rotationAction);
            if(!args.TerminationOccurred)
                RotationCompleted(rotationAction.RotationAngle);
        }

        /// <summary>
        /// Hook for subclasses to apply the final angle; it does nothing by default.
        /// </summary>
        protected virtual void RotationCompleted(float rotationAngle)
        {
        }

        public virtual void DrawRotation(IShapeDraw graphics, float rotationAngle, GsiPoint rotationRefPoint)
        {
        }

        public virtual void RotateShape(float rotationAngle, GsiPoint rotationRefPoint, IList<ICommand> undoCommands)
        {
        }

        public void ClearHotspotsSelections()
        {
            selectedHotspots.Clear();
        }

        public abstract bool ToggleHotspotsSelections(float x, float y);

        public abstract bool AddHotspotsSelections(CanvasMouseEventArgs mouseEventArgs);

        public abstract void DrawMultipleEditing(IShapeDraw graphics, float dx, float dy);

        public abstract void DrawMultipleSelectedHotspots(IShapeDraw graphics);

        public abstract bool OnShape(float x, float y);

        public abstract bool OnHotspots(float x, float y);

        public abstract void MoveShape(float dx, float dy, IList<ICommand> undoCommands);

        public abstract void DrawMovingShapes(IShapeDraw graphics, float dx, float dy);

        #endregion

        #region Protected Methods

        /// <summary>
        /// The list exists from construction, so SelectedHotspots and SelectedHotspotCount work
        /// before Initialize.
        /// </summary>
        protected ShapeEditingAction()
        {
            selectedHotspots = new List<HotspotDescription>();
        }
        
        /// <summary>
        /// Hit test against a square whose half-side is half the hotspot size; edges are excluded
        /// here but included by the GsiPoint overload.
        /// </summary>
        protected bool OnHotspot(float x, float y, float hotspotX, float hotspotY)
        {
            // Half the hotspot size in real units. If the hotspot converts to 6 units, the
            // half-side is 3, and a point exactly 3 away fails here but passes the GsiPoint
            // overload.
            float hotspotSize = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize) / 2;

            if (Math.Abs(x - hotspotX) < hotspotSize && Math.Abs(y - hotspotY) < hotspotSize)
                return true;
            return false;
        }

        protected bool OnHotspot(float x, float y, GsiPoint hotspot)
        {
            if (hotspot == null)
                throw new ArgumentNullException("hotspot");

            float hotspotSize = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize) / 2;
            if (Math.Abs(x - hotspot.X) <= hotspotSize && Math.Abs(y - hotspot.Y) <= hotspotSize)
                return true;
            return false;
        }

        /// <summary>
        /// Removes the first entry with this id and stops; if none matched, it appends one.
        /// Toggling the same id twice restores the set of ids, though not always their order.
        /// </summary>
        protected void ToggleHotspot(int hotspotId)
        {
            bool selected = false;
            for (int i = 0; i < selectedHotspots.Count; ++i)
            {
                if (selectedHotspots[i].HotspotId == hotspotId)
                {
                    selectedHotspots.RemoveAt(i);
                    selected = true;
                    break;
                }
            }

            if (!selected)
                selectedHotspots.Add(new HotspotDescription(hotspotId));
        }

        /// <summary>
        /// Adds the id only if it is absent and never removes, so repeated adds keep one entry.
        /// </summary>
        protected void AddHotspot(int hotspotId)
        {
            bool selected = false;
            for (int i = 0; i < selectedHotspots.Count; ++i)
            {
                if (selectedHotspots[i].HotspotId == hotspotId)
                {
                    selected = true;
                    break;
                }
            }

            if (!selected)
                selectedHotspots.Add(new HotspotDescription(hotspotId));
        }

        /// <summary>
        /// Finds the shape's layer and shape index in the document and throws ArgumentException if
        /// it is absent. The command stores the undo target document id, the shape, its snapshot
        /// and both indices.
        /// </summary>
        protected ICommand CreateShapePropertyChangedCmd(GsiShape snapshotOfShapeBeforeChange, GsiShape changedShape)
        {
            CompositeIndex cindex = IActionReceiver.FindShapeIndex(changedShape);
            if (cindex == null)
                throw new ArgumentException("The changedShape does not exist in the document. It should be a shape from the document.", "changedShape");

            return new ShapePropertyChangeCmd(IActionReceiver.UndoRedoTargetDocumentId, changedShape, snapshotOfShapeBeforeChange, cindex.ShapeIndex, cindex.LayerIndex);
        }

        #endregion

        #region IAction Members

        /// <summary>
        /// The IAction members default to no-ops, so subclasses override only the input they
        /// handle.
        /// </summary>
        public virtual void Draw(IShapeDraw graphics)
        {
        }

        public virtual void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
        {
        }

        /// <summary>
        /// Stores the receiver. An override that skips this leaves it null, and the helpers that
        /// read IActionReceiver then throw NullReferenceException.
        /// </summary>
        public virtual void Initialize(IActionReceiver actReceiver)
        {
            IActionReceiver = actReceiver;
        }

        public virtual void KeyDown(CanvasKeyEventArgs keyEventArgs)
        {
        }

        public virtual void KeyUp(CanvasKeyEventArgs keyEventArgs)
        {
        }

        public virtual void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        public virtual void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        public virtual void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        public virtual void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        public virtual void Terminate()
        {
        }

        #endregion

    }
}
