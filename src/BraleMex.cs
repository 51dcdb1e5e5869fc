/*
 * Hosts an OGLCanvas child control and turns it into an interactive shape editor. It holds the
 * shape document, the selection, per-layer masks and the undo/redo token, and draws everything in
 * fixed passes on each paint. Mouse and key events from the child are converted to real
 * coordinates and offered to a stack of actions, from the most recently pushed down, until one
 * marks the event handled; after that a repaint is requested if an invalidate level is pending.
 * Inserting, editing, operation, pan, zoom and custom-shape actions are pushed on demand and
 * removed by their ActionCompleted handlers. The base ShapeGettingAction, pushed first, feeds the
 * selection logic. Document edits are recorded as undo commands only while the current token was
 * issued for this canvas's id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Gsi.Framework.Algorithms;
using Gsi.Framework.Factory;
using Gsi.Framework.Shapes;
using Gsi.Framework.Shapes.Associations;
using Gsi.Framework.UndoRedo;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.Factory;
using ZalmeFen.Controls.ControlCanvas.GettingAction;
using ZalmeFen.Controls.ControlCanvas.Insert;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.ControlCanvas.Operation;

namespace ZalmeFen.Controls.ControlCanvas
{
    /// <summary>
    /// Implements both IActionReceiver and ICanvas. The iActionReceiver and iCanvas fields point
    /// back at this instance, so calls made through them reach the explicit interface members, such
    /// as the two separate UpdateViewport implementations.
    /// </summary>
    public class BraleMex : UserControl, IActionReceiver, ICanvas
    {
        /// <summary>
        /// Id returned by UndoRedoStack.RegisterTarget for the current document. It is passed into
        /// every recorded command, so undo and redo act on that document, and it is renewed
        /// whenever Document is set.
        /// </summary>
        private int undoRedoTargetDocumentId;
        private readonly ContextMenu contextMenu = new System.Windows.Forms.ContextMenu();
        /// <summary>
        /// Unique id from IdFactory. OwnsValidToken compares it with the issued token's
        /// ComponentId, so only tokens issued with this id collect this canvas's commands.
        /// </summary>
        private int canvasId;
        private CanvasEnvironmentVariables environment;
        private InsertingActionFactory insertingFactory;
        private EditingActionFactory editingActionFactory;
        /// <summary>
        /// Current selection, shared by the selection handlers, the editing action factory, Cut,
        /// Delete and the ShapesSelected event arguments.
        /// </summary>
        private PagedList<GsiShape> selectedShapeList;
        private ShapeDocument shapeDocument;
        private UndoRedoStack undoRedoStack;
        /// <summary>
        /// Maps a shape to its layer and shape index in the current document. It is rebuilt when
        /// the document changes and before each lookup in the multi-shape DeleteShapes.
        /// </summary>
        private ShapeCompositeIndexSearcher compositeIndexSearcher;
        private bool useLayerBitmap;
        private List<ICustomShape> customShapeList;
        private Cursor actionCursor;
        private GsiPoint currentMousePointCoordinates;
        /// <summary>
        /// Id, not index, of the layer that receives new shapes. AddNewShapes and UpdateDrawing
        /// fall back to the first layer when no layer has this id.
        /// </summary>
        private int currentLayerID;
        /// <summary>
        /// Set after undo, after redo and when a token is returned, and read and written through
        /// IsDocumentDirty.
        /// </summary>
        private bool dirtyBit;
        private IActionReceiver iActionReceiver;
        private ICanvas iCanvas;
        private IContainer components = null;

        /// <summary>
        /// Input is dispatched from the end of this list backwards, so the most recently pushed
        /// action sees events first. Index 0 holds the ShapeGettingAction added in the constructor,
        /// and TerminateCurrentActions leaves that entry alone.
        /// </summary>
        private List<IAction> actionStack;
        /// <summary>
        /// Bit flags for pending redraws. InvalidateView(level) ORs bits in, the forced overload
        /// replaces the whole value, and DrawLayers and DrawActions clear the bits they have
        /// handled.
        /// </summary>
        private InvalidateViewLevels invalidViewLevel;
        /// <summary>
        /// Token most recently issued by the undo stack, kept until it is returned. Commands are
        /// added to it only when OwnsValidToken confirms it belongs to this canvas.
        /// </summary>
        private ActionToken currentToken;
        private IShapeDrawCustom shapeDrawCustom;
        /// <summary>
        /// Each of these fields holds the action that was pushed, so its completion handler can
        /// remove that exact instance. The pan and zoom fields are also cleared on completion, and
        /// a null value means that none of that kind is active.
        /// </summary>
        private IAction operationAction;
        private IAction insertingAction;
        private IAction editingAction;
        private IAction panningAction;
        private IAction zoomingAction;
        private IAction customShapeEditingAction;
        private IWin32Window iWin32ParentForm;
        private CanvasOperationActionFactory operationActionFactory;
        private IShapeDraw iShapeDraw;
        /// <summary>
        /// Gates all construction and AddCustomShape/ZoomRectangle. It is true unless the control
        /// sits on a site that reports design mode.
        /// </summary>
        private bool oglLoaded;
        /// <summary>
        /// Per-layer sets of shape indices to leave out when layers are drawn. Entries refer to
        /// layer and shape positions, so they are cleared whenever a new document is set.
        /// </summary>
        private List<LayerMaskedShapes> layerMaskedShapesList;
        /// <summary>
        /// DrawLayers may skip its pass only when this flag and useLayerBitmap are both true and no
        /// ShapeLayers redraw is pending.
        /// </summary>
        private bool layerBitmapStored;
        private OGLCanvas oglCanvas;

        public BraleMex()
        {
            // The id is taken before anything else, so undo tokens issued later with CanvasId can
            // be matched by OwnsValidToken.
            canvasId = IdFactory.GetUniqueId();
            environment = new CanvasEnvironmentVariables();

            // When Site is null or not in design mode, oglLoaded is set; otherwise the whole setup
            // below is skipped and most fields stay null.
            if (Site == null || !Site.DesignMode)
            {
                oglLoaded = true;
            }

            if (oglLoaded)
            {
                iCanvas = this;
                iActionReceiver = this;

                // Creates oglCanvas and wires its events, so this call has to come before the
                // child is initialized, sized or used.
                InitializeComponent();

                oglCanvas.Initialize(iActionReceiver);
                actionStack = new List<IAction>();
                layerMaskedShapesList = new List<LayerMaskedShapes>();
                // The undo stack and its event handlers must exist before Document is assigned,
                // because the Document setter registers the new document as an undo target on this
                // stack.
                undoRedoStack = new UndoRedoStack();
                UpdateUndoRedoStackEvents(undoRedoStack);
                // Assigning through iCanvas runs the Document setter, which needs oglCanvas,
                // undoRedoStack and layerMaskedShapesList. The selection list is still null here,
                // so the setter skips clearing it.
                iCanvas.Document = new ShapeDocument();
                // Reads LayerList[0], so a freshly created ShapeDocument is expected to already
                // contain a layer.
                currentLayerID = shapeDocument.LayerList[0].Id;
                iShapeDraw = oglCanvas;

                // This action must be at actionStack[0] before OnCanvasEnvironmentChanged runs,
                // because that method casts the first entry to ShapeGettingAction. Highlighting on
                // mouse move is switched off for it.
                var c = new ShapeGettingAction { HighlightShapesAtMouseMove = false };
                actionStack.Add(c);

                c.Initialize(iActionReceiver);
                // Every completed pick by the base action is turned into a selection change by
                // SelectionCompleted.
                c.ActionCompleted += SelectionCompleted;

                environment.EnvironmentChanged += CanvasEnviromentChanged;
                // The selection rules start from the environment, not from the action's own defaults.
                OnCanvasEnvironmentChanged();
                oglCanvas.ViewportChanged += oglCanvas_ViewportChanged;

                // Created only after the document is set, which is why the Document setter checks
                // for null before clearing the selection.
                selectedShapeList = new PagedList<GsiShape>();

                currentMousePointCoordinates = new GsiPoint();
                invalidViewLevel = InvalidateViewLevels.ShapeLayers;
                useLayerBitmap = false;
                customShapeList = new List<ICustomShape>();

                InitializeFactories();
                // The default cursor is stored only. SetActionCursor applies it to the child after
                // the next input event.
                iActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);
            }
        }

        /// <summary>
        /// Runs the resize logic once on load, so the child is sized and the unit ratio is set
        /// before the first paint.
        /// </summary>
        private void Canvas_Load(object sender, EventArgs e)
        {
            Canvas_Resize(this, new EventArgs());
        }

        private void Canvas_Resize(object sender, EventArgs e)
        {
            // Skipped until the child has a window handle, since sizing and the unit ratio depend
            // on its client rectangle.
            if (oglCanvas != null && oglCanvas.IsHandleCreated)
            {
                AdjustCanvasPosition();

                // Until a custom shape fits an image into the view, a real unit is one pixel; this
                // also rebuilds the viewport.
                oglCanvas.UpdateUnitRatio(oglCanvas.ClientRectangle.Width, oglCanvas.ClientRectangle.Height);
                if (iActionReceiver != null)
                {
                    // Marks the shape layers for redraw without repainting at once; the next input
                    // event or paint picks it up.
                    iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                }
            }
        }
        #region Canvas Factories
        private void InitializeFactories()
        {
            // first we establish the handlers which are responsible for a specific task
            insertingFactory = new InsertingActionFactory();
            operationActionFactory = new CanvasOperationActionFactory();
            editingActionFactory = new EditingActionFactory();
        }
        #endregion Canvas Factories

        /// <summary>
        /// DrawMark, DrawString and DrawRect draw straight onto the child and request a repaint.
        /// They return quietly when the child has no handle yet.
        /// </summary>
        public void DrawMark(float x, float y, float width, float thickness)
        {
            if (oglCanvas == null || oglCanvas.IsHandleCreated == false)
                return;

            oglCanvas.DrawMark(x, y, width, thickness);
            InvalidateCanvas();
        }

        public int MaxSize { get; set; }

        public void DrawString(float x, float y, string text, String fontName = "Arial", FontStyle fontStyle = FontStyle.Regular, int size = 12)
        {
            if (oglCanvas == null || oglCanvas.IsHandleCreated == false)
                return;

            oglCanvas.DrawString(x, y, text, fontName, fontStyle, size);
            InvalidateCanvas();
        }

        public void DrawRect(float centerX, float centerY, int width, int height, float angle)
        {
            if (oglCanvas == null || oglCanvas.IsHandleCreated == false)
                return;

            oglCanvas.DrawRotateRect(centerX, centerY, width, height, angle);
            InvalidateCanvas();
        }

        /// <summary>
        /// Hands the region and file name to the child. There is no handle check here, unlike the
        /// draw helpers above.
        /// </summary>
        public void Save2Picture(int x, int y, int width, int height, String filename)
        {
            if (oglCanvas != null)
                oglCanvas.Save2Picture(x, y, width, height, filename);
        }

        /// <summary>
        /// Re-raises the child's viewport change with this control as sender and the same
        /// arguments.
        /// </summary>
        private void oglCanvas_ViewportChanged(object sender, ViewportChangeEventArgs eventArgs)
        {
            if (ViewportChanged != null)
            {
                ViewportChanged(this, eventArgs);
            }
        }

        private void CanvasEnviromentChanged(object sender, EventArgs e)
        {
            OnCanvasEnvironmentChanged();
        }

        /// <summary>
        /// Rebuilds the base action's selection rules from environment.SelectionMethod. Example:
        /// with CrossingWindow and ClearSelectionWhenNothingSelected set, the result is
        /// ClickOnTheShape, CrossingWindow, PressSelectAllKey, PressDeselectAllKey and
        /// ClickOnNothingFiresSelected, with multiple selection on.
        /// </summary>
        private void OnCanvasEnvironmentChanged()
        {
            // change shape getting action properties

            var a = (ShapeGettingAction)(actionStack[0]);

            // Starting from None drops any flags left by a previous environment before the new
            // ones are ORed in.
            a.ValidSelectionMethod = SelectionMethods.None;

            a.ValidSelectionMethod |= SelectionMethods.ClickOnTheShape;

            if ((environment.SelectionMethod & CanvasSelectionMethods.ClickInsideTheShape) > 0)
            {
                a.ValidSelectionMethod |= SelectionMethods.ClickInsideTheShape;
            }

            // CrossingWindow is checked first, so it wins when NoMultipleSelection is also set.
            if ((environment.SelectionMethod & CanvasSelectionMethods.CrossingWindow) > 0)
            {
                a.ValidSelectionMethod |= SelectionMethods.CrossingWindow |
                                          SelectionMethods.PressSelectAllKey |
                                          SelectionMethods.PressDeselectAllKey;
                a.MultipleSelectionEnabled = true;
            }
            else if ((environment.SelectionMethod & CanvasSelectionMethods.NoMultipleSelection) > 0)
            {
                a.ValidSelectionMethod |= SelectionMethods.PressDeselectAllKey;
                a.MultipleSelectionEnabled = false;
            }
            else
            {
                a.ValidSelectionMethod |= SelectionMethods.PressSelectAllKey |
                                          SelectionMethods.PressDeselectAllKey;
                a.MultipleSelectionEnabled = true;
            }

            if ((environment.SelectionMethod & CanvasSelectionMethods.ClearSelectionWhenNothingSelected) > 0)
            {
                a.ValidSelectionMethod |= SelectionMethods.ClickOnNothingFiresSelected;
            }
            
            AdjustCanvasPosition();
        }

        /// <summary>
        /// Stretches the child over the control and puts it at 0,0 using the outer Width and
        /// Height. It is ignored before the child's handle exists.
        /// </summary>
        private void AdjustCanvasPosition()
        {
            if (oglCanvas.IsHandleCreated)
            {
                int w = Width;
                int h = Height;
                Point p = new Point();
                p.X = p.Y = 0;
                oglCanvas.Width = w;
                oglCanvas.Height = h;
                oglCanvas.Location = p;
            }
        }

        public event EventHandler<ShapeEventArgs> ShapePropertyChanged;

        public event EventHandler<ShapeEventArgs> ShapesAdded;

        public event EventHandler<ShapeEventArgs> ShapesDeleted;

        public event EventHandler<ShapeEventArgs> ShapesSelected;

        public event EventHandler<ContextMenuRequestedEventArgs> ContextMenuRequested;

        public event EventHandler<ViewportChangeEventArgs> ViewportChanged;

        private event EventHandler<CustomShapeEventArgs> CustomShapeSelected;

        /// <summary>
        /// Runs when the base ShapeGettingAction finishes a pick. A terminated pick, or a disabled
        /// AllowSelection, leaves the selection untouched, but the view is still force-repainted at
        /// the end. Otherwise exactly one of four outcomes applies: deselect all, shapes acquired,
        /// custom shape acquired, or clicked on nothing.
        /// </summary>
        private void SelectionCompleted(object sender, ActionResultEventArgs param)
        {
            if (!param.TerminationOccurred && iActionReceiver.Environment.AllowSelection)
            {
                var a = (ShapeGettingAction)(actionStack[0]);

                if (a.DeselectAll)
                {
                    // Running actions, such as an editing action built on the old selection, are
                    // ended before the selection changes under them.
                    TerminateCurrentActions();

                    selectedShapeList.Clear();

                    a.RestartSelection();

                    if (ShapesSelected != null)
                    {
                        ShapesSelected(this, new ShapeEventArgs());
                    }
                }
                else
                {

                    // The Shift state is read at completion time, not at the moment of the click.
                    bool shift = ((ModifierKeys & Keys.Shift) > 0);
                    bool noMultipleSelection = (environment.SelectionMethod & CanvasSelectionMethods.NoMultipleSelection) > 0;
                    bool allowRemove = (environment.SelectionMethod & CanvasSelectionMethods.ShiftToRemove) > 0;
                    bool allowToggle = (environment.SelectionMethod & CanvasSelectionMethods.ShiftToToggle) > 0;
                    bool clickOnNothingFiresSelected = (environment.SelectionMethod & CanvasSelectionMethods.ClearSelectionWhenNothingSelected) > 0;

                    // When several modes are set, NoMultipleSelection is checked first, then
                    // ShiftToToggle, then ShiftToRemove, and plain replacement applies otherwise.
                    // Example: NoMultipleSelection with ShiftToToggle and Shift held toggles each
                    // acquired shape.
                    if (a.AcquiredShapes.Count > 0)
                    {
                        TerminateCurrentActions();

                        if (noMultipleSelection)
                        {
                            if (allowToggle)
                            {
                                SelectWhenNoMultipleAndShiftToToggle(a);
                            }
                            else
                            {
                                SelectWhenNoMultiple(a);
                            }
                        }
                        else if (allowToggle)
                        {
                            SelectWhenShiftToToggle(a);
                        }
                        else if (allowRemove)
                        {
                            SelectWhenShiftToRemove(a);
                        }
                        else
                        {
                            SelectReplaceAll(a);
                        }

                        // A new editing action is built for the resulting selection, including
                        // when it ended up empty. Whether an action is pushed is left to the
                        // factory.
                        ActivateEditingForSelectedShapes();

                        if (ShapesSelected != null)
                        {
                            var arg = new ShapeEventArgs(selectedShapeList);
                            ShapesSelected(this, arg);
                        }
                    }
                    else if (a.AcquiredCustomShape != null)
                    {
                        IAction acquiredCustomShapeEditingAction = a.AcquiredCustomShape.GetEditingAction();

                        if (acquiredCustomShapeEditingAction != null)
                        {
                            TerminateCurrentActions();

                            customShapeEditingAction = acquiredCustomShapeEditingAction;

                            selectedShapeList.Clear();
                            a.RestartSelection();

                            iActionReceiver.PushAction(customShapeEditingAction);
                            // The handler removes this action from the stack when it completes.
                            customShapeEditingAction.ActionCompleted += customShapeEditingAction_ActionCompleted;
                            customShapeEditingAction.Initialize(iActionReceiver);

                            if (CustomShapeSelected != null)
                            {
                                var arg = new CustomShapeEventArgs(a.AcquiredCustomShape);
                                CustomShapeSelected(this, arg);
                            }
                        }
                    }
                    else if (clickOnNothingFiresSelected && !(shift && (allowRemove || allowToggle)))
                    {
                        TerminateCurrentActions();

                        selectedShapeList.Clear();

                        if (ShapesSelected != null)
                        {
                            ShapesSelected(this, new ShapeEventArgs());
                        }
                    }

                    // Re-arms the base action for the next pick on all three non-deselect paths.
                    a.RestartSelection();
                }
            }

            // Forced with ShapeLayers, so the layers and selection highlighting are redrawn at
            // once on every completion.
            iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers, true);
        }

        /// <summary>
        /// Removes the finished custom-shape action and, if asked to keep the selection, builds an
        /// editing action for the current selection.
        /// </summary>
        private void customShapeEditingAction_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            iActionReceiver.RemoveAction(customShapeEditingAction);
            if (args.KeepSelectedShapes)
            {
                ActivateEditingForSelectedShapes();
            }
        }

        /// <summary>
        /// With Shift held, each acquired shape is added if absent and removed if present. Repeated
        /// Shift-clicks can therefore build a selection of more than one shape even in this mode.
        /// Without Shift, the selection is replaced only when exactly one shape was acquired;
        /// otherwise it is left unchanged.
        /// </summary>
        private void SelectWhenNoMultipleAndShiftToToggle(ShapeGettingAction shapeGettingAction)
        {
            if ((ModifierKeys & Keys.Shift) > 0)
            {
                // no shape list is created-> the shapes one by one can be added and removed

                //the found shapes are added one by one
                foreach (GsiShape egs in shapeGettingAction.AcquiredShapes)
                {
                    int index = selectedShapeList.IndexOf(egs);


                    if (index < 0)
                    {
                        selectedShapeList.Add(egs);
                    }
                    else
                    {

                        selectedShapeList.RemoveAt(index);
                    }
                }
            }
            else if (shapeGettingAction.AcquiredShapes.Count == 1)
            {
                GsiShape egs = shapeGettingAction.AcquiredShapes[0];
                selectedShapeList.Clear();
                selectedShapeList.Add(egs);
            }
        }

        /// <summary>
        /// Keeps only the first acquired shape. The caller calls this only when at least one shape
        /// was acquired.
        /// </summary>
        private void SelectWhenNoMultiple(ShapeGettingAction shapeGettingAction)
        {
            GsiShape egs = shapeGettingAction.AcquiredShapes[0];
            selectedShapeList.Clear();
            selectedShapeList.Add(egs);
        }

        /// <summary>
        /// Shift held removes every acquired shape that is selected. Without Shift, both branches
        /// end in the union of old and acquired shapes, but the first one moves the acquired shapes
        /// to the end. Example: selected {A,B} and acquired {B,C,D}; three is more than two, so B
        /// is removed, giving {A}, and then {A,B,C,D}. Acquiring only {C} gives {A,B,C}.
        /// </summary>
        private void SelectWhenShiftToRemove(ShapeGettingAction shapeGettingAction)
        {
            if ((ModifierKeys & Keys.Shift) > 0)
            {
                //one by one shapes are removed from selected_list
                foreach (GsiShape egs in shapeGettingAction.AcquiredShapes)
                {
                    int index = selectedShapeList.IndexOf(egs);

                    if (index >= 0)
                    {
                        selectedShapeList.RemoveAt(index);
                    }
                }
            }
            else if (shapeGettingAction.AcquiredShapes.Count > selectedShapeList.Count)
            {
                // Walks backwards so that RemoveAt does not shift the indices still to be visited.
                for (int i = selectedShapeList.Count - 1; i >= 0; i--)
                {
                    GsiShape egs = selectedShapeList[i];

                    if (shapeGettingAction.AcquiredShapes.Contains(egs))
                    {
                        selectedShapeList.RemoveAt(i);
                    }
                }

                AddShapesFromAListToPagedList(shapeGettingAction.AcquiredShapes, selectedShapeList);
            }
            else
            {
                foreach (GsiShape egs in shapeGettingAction.AcquiredShapes)
                {
                    if (selectedShapeList.IndexOf(egs) < 0)
                        selectedShapeList.Add(egs);
                }
            }
        }

        /// <summary>
        /// Shift held toggles each acquired shape, as in the single-selection variant but with no
        /// count limit. Without Shift, the selection becomes exactly the acquired shapes.
        /// </summary>
        private void SelectWhenShiftToToggle(ShapeGettingAction shapeGettingAction)
        {
            if ((ModifierKeys & Keys.Shift) > 0)
            {
                // no shape list is created-> the shapes one by one can be added and removed

                //the shapes are added one by one
                foreach (GsiShape egs in shapeGettingAction.AcquiredShapes)
                {
                    int index = selectedShapeList.IndexOf(egs);
                    if (index < 0)
                    {
                        selectedShapeList.Add(egs);
                    }
                    else
                    {
                        selectedShapeList.RemoveAt(index);
                    }
                }
            }
            else
            {
                selectedShapeList.Clear();
                AddShapesFromAListToPagedList(shapeGettingAction.AcquiredShapes, selectedShapeList);
            }
        }

        private void SelectReplaceAll(ShapeGettingAction shapeGettingAction)
        {
            selectedShapeList.Clear();
            AddShapesFromAListToPagedList(shapeGettingAction.AcquiredShapes, selectedShapeList);
        }

        private static void AddShapesFromAListToPagedList(IList<GsiShape> shapeListToAdd, PagedList<GsiShape> pagedList)
        {
            pagedList.AddRange(shapeListToAdd);
        }

        /// <summary>
        /// Hooks all six undo/redo events to this canvas. It is called only from the constructor
        /// with the stack created there.
        /// </summary>
        private void UpdateUndoRedoStackEvents(UndoRedoStack stack)
        {
            stack.ActionTokenIssued += undoRedoStack_ActionTokenIssued;
            stack.ActionTokenReturned += undoRedoStack_ActionTokenReturned;
            
            stack.AfterRedoAction += undoRedoStack_AfterRedoAction;
            stack.AfterUndoAction += undoRedoStack_AfterUndoAction;
            stack.BeforeRedoAction += undoRedoStack_BeforeRedoAction;
            stack.BeforeUndoAction += undoRedoStack_BeforeUndoAction;
        }

        /// <summary>
        /// Before undo or redo, running actions are ended and the selection emptied, so neither
        /// still refers to shapes the step is about to change.
        /// </summary>
        private void undoRedoStack_BeforeUndoAction(object sender, UndoRedoEventArgs args)
        {
            TerminateCurrentActions();
            iActionReceiver.ClearSelectedShapes();
        }

        private void undoRedoStack_BeforeRedoAction(object sender, UndoRedoEventArgs args)
        {
            TerminateCurrentActions();
            iActionReceiver.ClearSelectedShapes();
        }

        /// <summary>
        /// After undo or redo, every shape is invalidated, the view is repainted at once and the
        /// document is marked dirty.
        /// </summary>
        private void undoRedoStack_AfterUndoAction(object sender, UndoRedoEventArgs args)
        {
            iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers, true);
            InvalidateFullShapeDocument();
            DirtyBit = true;
        }
        private void undoRedoStack_AfterRedoAction(object sender, UndoRedoEventArgs args)
        {
            iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers, true);
            InvalidateFullShapeDocument();
            DirtyBit = true;
        }
        /// <summary>
        /// Returning the token closes the undo step. Later edits are not recorded until a new token
        /// is issued, and the document counts as changed.
        /// </summary>
        private void undoRedoStack_ActionTokenReturned(object sender, ActionTokenIssueEventArgs args)
        {
            currentToken = null;
            DirtyBit = true;
        }
        private void undoRedoStack_ActionTokenIssued(object sender, ActionTokenIssueEventArgs args)
        {
            // Any issued token is stored here, even one issued for another component;
            // OwnsValidToken filters by id when commands are added.
            currentToken = args.ActionToken;
        }

        public InsertingActionFactory InsertingActionFactory
        {
            get { return insertingFactory; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CanvasEnvironmentVariables Environment
        {
            get { return environment; }
            // A null value is ignored. Otherwise the change handler is moved from the old object
            // to the new one and the selection rules are rebuilt from it.
            set
            {
                if (value != null)
                {
                    // The change handler moves to the new object, whose selection rules apply at once.
                    environment.EnvironmentChanged -= CanvasEnviromentChanged;
                    environment = value;
                    environment.EnvironmentChanged += CanvasEnviromentChanged;
                    OnCanvasEnvironmentChanged();
                }
            }
        }

        public ReadOnlyCollection<GsiShape> SelectedShapes
        {
            // Builds a new PagedList from the current selection and returns it wrapped read-only.
            get { return new PagedList<GsiShape>(selectedShapeList).AsReadOnly(); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ShapeDocument Document
        {
            get { return shapeDocument; }
            set
            {
                // The viewer gets the document first. The undo target and the index searcher are
                // then rebuilt for the new document, since both hold the old one; the selection
                // and the masks, which name the old document's shapes, are emptied.
                oglCanvas.Document = value;
                shapeDocument = value;
                undoRedoTargetDocumentId = undoRedoStack.RegisterTarget(shapeDocument);
                compositeIndexSearcher = new ShapeCompositeIndexSearcher(shapeDocument);
                // During construction there is no selection yet.
                if (selectedShapeList != null)
                    ClearSelectedShapes();
                layerMaskedShapesList.Clear();
            }
        }

        public EditingActionFactory EditingActionFactory
        {
            get { return editingActionFactory; }
        }

        public float ViewOriginX
        {
            get { return oglCanvas.ViewOriginX; }
        }

        public float ViewOriginY
        {
            get { return oglCanvas.ViewOriginY; }
        }

        public float ZoomFactor
        {
            get { return oglCanvas.ZoomFactor; }
        }

        public bool UseLayerBitmap
        {
            get { return useLayerBitmap; }
            set { useLayerBitmap = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Cursor CanvasCursor
        {
            get { return actionCursor; }
            set
            {
                actionCursor = value;
            }
        }

        /// <summary>
        /// Access to CustomShape so the implementing app can change the visibility of any shape.
        /// </summary>
        public IList<ICustomShape> CustomShapes
        {
            get { return customShapeList; }
        }

        public float ClippingRectangleTop
        {
            get { return oglCanvas.ClippingRectangleTop; }
        }

        public float ClippingRectangleBottom
        {
            get { return oglCanvas.ClippingRectangleBottom; }
        }

        public float ClippingRectangleLeft
        {
            get { return oglCanvas.ClippingRectangleLeft; }
        }

        public float ClippingRectangleRight
        {
            get { return oglCanvas.ClippingRectangleRight; }
        }

        public UndoRedoStack UndoRedoStack
        {
            get { return undoRedoStack; }
            set { undoRedoStack = value; }
        }

        public int CanvasId
        {
            get { return canvasId; }
        }

        public int UndoRedoTargetDocumentId
        {
            get { return undoRedoTargetDocumentId; }
        }

        public GsiPoint CurrentMousePointCoordinates
        {
            get { return currentMousePointCoordinates; }
        }

        public bool AntiAliasEnabled
        {
            get { return oglCanvas.AntialiasEnabled; }
            set { oglCanvas.AntialiasEnabled = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public GsiLayer CurrentLayer
        {
            // Linear search by id. It returns the last layer with a matching id, or null when the
            // current id names no layer. The setter stores value.Id without checking that the
            // layer belongs to the document.
            get
            {
                GsiLayer l = null;

                foreach (GsiLayer layer in shapeDocument.LayerList)
                {
                    if (layer.Id == currentLayerID)
                    {
                        l = layer;
                    }
                }

                return l;
            }
            set { currentLayerID = value.Id; }
        }

        public bool IsDocumentDirty { get => DirtyBit; set => DirtyBit = value; }

        private bool DirtyBit
        {
            get { return dirtyBit; }
            set
            {
                dirtyBit = value;
            }
        }

        public bool UseHardwareAcceleration
        {
            get { return oglCanvas.UseHardwareAcceleration; }
            set { oglCanvas.UseHardwareAcceleration = value; }
        }

        public float FixedZoomFactor
        {
            get
            {
                return oglCanvas.FixedZoomFactor;
            }
            set
            {
                oglCanvas.FixedZoomFactor = value;
            }
        }

        private InvalidateViewLevels InvalidViewLevel
        {
            get { return invalidViewLevel; }
            set { invalidViewLevel = value; }
        }

        /// <summary>
        /// Assembled from the four edges in left, right, bottom, top order.
        /// </summary>
        public GsiRectangle ClippingRectangle
        {
            get
            {
                return new GsiRectangle(iActionReceiver.ClippingRectangleLeft,
                    iActionReceiver.ClippingRectangleRight,
                    iActionReceiver.ClippingRectangleBottom,
                    iActionReceiver.ClippingRectangleTop);
            }
        }

        /// <summary>
        /// Clamps the zoom to the environment limits, applies the viewport through the receiver
        /// implementation, then marks the shape layers and repaints. Example: with a maximum of 10,
        /// a request of 25 is applied as 10.
        /// </summary>
        void ICanvas.UpdateViewport(float viewOriginX, float viewOriginY, float zoomFactor)
        {
            zoomFactor = zoomFactor > iCanvas.Environment.MaximumZoomFactor ? iCanvas.Environment.MaximumZoomFactor :
                zoomFactor < iCanvas.Environment.MinimumZoomFactor ? iCanvas.Environment.MinimumZoomFactor : zoomFactor;

            iActionReceiver.UpdateViewport(viewOriginX, viewOriginY, zoomFactor);
            iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
            InvalidateCanvas();
        }
        #region IActionReceiver Members

        /// <summary>
        /// Clamps in the same way, then writes the origin and zoom to the child and rebuilds its
        /// viewport. It marks nothing for redraw itself.
        /// </summary>
        void IActionReceiver.UpdateViewport(float viewOriginX, float viewOriginY, float zoomFactor)
        {
            zoomFactor = zoomFactor > iCanvas.Environment.MaximumZoomFactor ? iCanvas.Environment.MaximumZoomFactor :
                zoomFactor < iCanvas.Environment.MinimumZoomFactor ? iCanvas.Environment.MinimumZoomFactor : zoomFactor;

            oglCanvas.ViewOriginX = viewOriginX;
            oglCanvas.ViewOriginY = viewOriginY;
            oglCanvas.ZoomFactor = zoomFactor;

            oglCanvas.UpdateViewport(false);
        }

        /// <summary>
        /// Association updates are recorded as one aggregate command only when this canvas owns the
        /// open token. The event is raised either way.
        /// </summary>
        void IActionReceiver.ShapePropertyChanged(GsiShape shape)
        {
            if (OwnsValidToken())
            {
                var aggregateShapeCmd = shapeDocument.ShapeAssociations.ShapePropertyChanged(shape, undoRedoTargetDocumentId);
                currentToken.AddCommand(aggregateShapeCmd);
            }

            var args = new ShapeEventArgs(shape);

            if (ShapePropertyChanged != null)
            {
                ShapePropertyChanged(this, args);
            }
        }

        void IActionReceiver.ShapePropertyChanged(IEnumerable<GsiShape> shapeList)
        {
            if (OwnsValidToken())
            {
                var aggregateShapeCmd = shapeDocument.ShapeAssociations.ShapePropertyChanged(shapeList, undoRedoTargetDocumentId);
                currentToken.AddCommand(aggregateShapeCmd);
            }

            var args = new ShapeEventArgs(shapeList);

            if (ShapePropertyChanged != null)
            {
                ShapePropertyChanged(this, args);
            }
        }

        /// <summary>
        /// The wheel delta is negated as it is wrapped, so rolling forward, which gives a positive
        /// WinForms delta, reaches the actions and ZoomUsingMouseWheel as a negative value. Actions
        /// are asked from the top of the snapshot down. Only when none handles it, and the
        /// environment allows it, does the wheel zoom the view.
        /// </summary>
        private void oglCanvas_MouseWheel(object sender, MouseEventArgs e)
        {
            GsiPoint realCoord = iActionReceiver.ToReal(e.X, e.Y);

            var wheelArgs = new CanvasMouseEventArgs(e.Button, e.Clicks, -e.Delta, realCoord, ModifierKeys);

            List<IAction> tempStack = GetActionStackSnapShot();

            int i = tempStack.Count - 1;
            while (i >= 0 && !wheelArgs.Handled)
            {
                tempStack[i].MouseWheel(wheelArgs);
                i--;
            }

            if (!wheelArgs.Handled && environment.AllowZoomByMouseWheel)
            {
                ZoomUsingMouseWheel(wheelArgs);
            }
            // Raises this control's own MouseWheel event for outside subscribers after the actions
            // had their turn.
            OnMouseWheel(e);

            InvalidateIfNeeded();
            SetActionCursor();
        }

        private void ZoomUsingMouseWheel(CanvasMouseEventArgs e)
        {
            // when the mouse wheel is rolled forward (away from the user), a value greater than 120 is passed in
            // therefore zoom factor is decreased, the program interprets this as a zoom  in
            double wheelZoomIn = iActionReceiver.Environment.ZoomInOrOutStep;
            double wheelZoomOut = iActionReceiver.Environment.ZoomInOrOutStep;

            float newZoomFactor = 1.0f;
            float lastZoomFactor = oglCanvas.ZoomFactor;

            // Flips the sign of the exponent when CanvasZoomDirection is true, so the same wheel
            // direction zooms the other way.
            int bitmapSideFactor = (Environment.CanvasZoomDirection == false) ? 1 : -1;

            if (e.Delta > 0)
            {
                // Example: a delta of 120, a step of 1.25 and the direction flag false give 2.0 /
                // 1.25 = 1.6. With the flag true, the exponent becomes -1 and the same roll gives
                // 2.5.
                newZoomFactor = (float)(lastZoomFactor / (Math.Pow(wheelZoomIn, (bitmapSideFactor * (e.Delta)) / 120d)));

                if (newZoomFactor > iCanvas.Environment.MaximumZoomFactor)
                {
                    newZoomFactor = iCanvas.Environment.MaximumZoomFactor;
                }
            }
            else if (e.Delta < 0)
            {
                // Mirrors the branch above: one notch backward (Delta -120) with a step of 1.25
                // multiplies the factor by 1.25.
                newZoomFactor = (float)(lastZoomFactor * (Math.Pow(wheelZoomOut, (-1) * bitmapSideFactor * (e.Delta) / 120d)));

                if (newZoomFactor < iCanvas.Environment.MinimumZoomFactor)
                {
                    newZoomFactor = iCanvas.Environment.MinimumZoomFactor;
                }
            }

            // Which branch zooms in depends on CanvasZoomDirection, so the result is kept within
            // both limits.
            newZoomFactor = Math.Min(Math.Max(newZoomFactor, iCanvas.Environment.MinimumZoomFactor), iCanvas.Environment.MaximumZoomFactor);

            // Rescales the origin around the pointer position carried in the args. Example: origin
            // 0, pointer at 100, zoom going from 1 to 2: (0 - 100) / 2 + 100 = 50, so the origin
            // moves halfway toward the pointer.
            oglCanvas.ViewOriginX = (oglCanvas.ViewOriginX - e.X) / (newZoomFactor / lastZoomFactor) + e.X;
            oglCanvas.ViewOriginY = (oglCanvas.ViewOriginY - e.Y) / (newZoomFactor / lastZoomFactor) + e.Y;

            oglCanvas.ZoomFactor = newZoomFactor;

            oglCanvas.UpdateViewport(false);
            iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
        }

        private void oglCanvas_Paint(object sender, PaintEventArgs e)
        {
            DrawAll();
        }

        /// <summary>
        /// Draws in a fixed order, so later passes paint over earlier ones: the background and
        /// bottom custom shapes, then the document layers and custom shapes over them, then the
        /// actions and custom shapes over those. Last come the child's own shapes, the top custom
        /// shapes and the buffer flush. The drawing mode tells the child which pass is running, and
        /// it is reset to None at the end. Nothing is drawn in design mode.
        /// </summary>
        private void DrawAll()
        {
            if (!DesignMode)
            {
                oglCanvas.SetDrawingMode(CanvasDrawingMode.None);
                InitializeClearAndDrawBackground();
                DrawCustomShapesBottom();

                oglCanvas.SetDrawingMode(CanvasDrawingMode.Layers);
                DrawLayers();
                DrawCustomShapesOnTopOfShapes();

                oglCanvas.SetDrawingMode(CanvasDrawingMode.Actions);
                DrawActions();
                DrawCustomShapesOnTopOfActions();

                oglCanvas.DrawShapes();
                DrawCustomShapesOnTopOfSnapping();

                FlushDrawBuffers();
                oglCanvas.SetDrawingMode(CanvasDrawingMode.None);
            }
        }

        private void FlushDrawBuffers()
        {
            oglCanvas.FlushDrawBuffers();
        }

        private void DrawCustomShapesOnTopOfSnapping()
        {
            for (int i = 0; i < customShapeList.Count; i++)
            {
                customShapeList[i].DrawOnTopOfSnapping(iShapeDraw);
            }
        }

        /// <summary>
        /// Actions are drawn from index 0 upwards, so the most recent one ends up on top. Hotspots
        /// are flushed after each action, and the ActionLayers bit is cleared once all are drawn.
        /// </summary>
        private void DrawActions()
        {
            for (int i = 0; i < actionStack.Count; i++)
            {
                actionStack[i].Draw(iShapeDraw);
                oglCanvas.FlushHotspotsDrawn();
            }

            invalidViewLevel &= ~InvalidateViewLevels.ActionLayers;
        }

        private void DrawCustomShapesOnTopOfActions()
        {
            for (int i = 0; i < customShapeList.Count; i++)
            {
                customShapeList[i].DrawOnTopOfActions(iShapeDraw);
            }
        }

        private void DrawCustomShapesOnTopOfShapes()
        {
            for (int i = 0; i < customShapeList.Count; i++)
            {
                customShapeList[i].DrawOnTopOfShapes(iShapeDraw);
            }
        }

        private void DrawLayers()
        {
            // With useLayerBitmap false, which is the default set in the constructor, this
            // condition is always true and every layer is redrawn on each paint.
            if (!(layerBitmapStored && useLayerBitmap) || (InvalidViewLevel & InvalidateViewLevels.ShapeLayers) > 0)
            {
                DateTime transStart = DateTime.Now;

                int i;

                for (i = 0; i < shapeDocument.LayerList.Count; i++)
                {
                    var lyr = shapeDocument.LayerList[i];

                    // Hidden layers are skipped.
                    if ((lyr.LayerFlag & LayerFlags.Hidden) == 0)
                    {
                        SortedList<int, int> currentShapesToLayerMask = new SortedList<int, int>();

                        // Masks are matched by layer position i. If several entries share an
                        // index, the last one wins, and with no entry an empty list masks nothing.
                        foreach (LayerMaskedShapes lms in layerMaskedShapesList)
                        {
                            if (lms.LayerIndex == i)
                            {
                                currentShapesToLayerMask = lms.ShapeIndices;
                            }
                        }

                        var ls = lyr.ShapeList;

                        oglCanvas.DrawShapesWithShapeColorsHidingMaskedShapes(ls, currentShapesToLayerMask);
                    }
                }

                // Once shapes are redrawn, the actions over them are marked for redraw too.
                invalidViewLevel &= ~InvalidateViewLevels.ShapeLayers;
                invalidViewLevel |= InvalidateViewLevels.ActionLayers;
            }
        }


        private void InitializeClearAndDrawBackground()
        {
            oglCanvas.InitializeClearAndDrawBackground(((IActionReceiver)this).Environment.CanvasBackgroundColor);
        }

        /// <summary>
        /// Updates the stored point object in place rather than replacing the reference, so the
        /// object returned by CurrentMousePointCoordinates keeps showing the latest pointer
        /// position.
        /// </summary>
        private void oglCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            GsiPoint realCoord = iActionReceiver.ToReal(e.X, e.Y);
            currentMousePointCoordinates.Copy(realCoord);

            var moveArgs = new CanvasMouseEventArgs(e.Button, e.Clicks, e.Delta, realCoord, ModifierKeys);
            var tempStack = GetActionStackSnapShot();
            var i = tempStack.Count - 1;

            while (i >= 0 && moveArgs.Handled == false)
            {
                tempStack[i].MouseMove(moveArgs);
                i--;
            }
            OnMouseMove(e);

            InvalidateIfNeeded();
            SetActionCursor();
        }

        /// <summary>
        /// Resets the view to origin 0,0 and zoom 1 on any double click. The double click is not
        /// offered to the actions, and the redraw flag is only set here.
        /// </summary>
        private void OglCanvas_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            GsiPoint realCoord = iActionReceiver.ToReal(e.X, e.Y);

            CanvasMouseEventArgs moveArgs = new CanvasMouseEventArgs(e.Button, e.Clicks, e.Delta, realCoord, ModifierKeys);

            oglCanvas.ViewOriginX = 0;
            oglCanvas.ViewOriginY = 0;
            oglCanvas.ZoomFactor = 1;

            oglCanvas.UpdateViewport(false);
            iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);

            OnMouseDoubleClick(e);
        }

        private void oglCanvas_MouseDown(object sender, MouseEventArgs e)
        {
            GsiPoint realCoord = iActionReceiver.ToReal(e.X, e.Y);

            var mouseDownArgs = new CanvasMouseEventArgs(e.Button, e.Clicks, e.Delta, realCoord, ModifierKeys);

            // A middle press starts a temporary pan only when no pan is running. The pan is
            // pushed, initialized and handed this first press directly. If panning by wheel button
            // is not allowed, the press goes nowhere; a middle press while a pan is already active
            // goes through the normal dispatch below.
            if (mouseDownArgs.Button == MouseButtons.Middle && panningAction == null)
            {
                if (iActionReceiver.Environment.AllowPanByMouseWheelButton)
                {
                    panningAction = operationActionFactory.CreateOperationAction(CanvasOperation.Pan);

                    iActionReceiver.PushAction(panningAction);
                    panningAction.Initialize(iActionReceiver);
                    panningAction.ActionCompleted += panningAction_ActionCompleted;
                    panningAction.MouseDown(mouseDownArgs);
                }
            }
            else
            {
                List<IAction> tempStack = GetActionStackSnapShot();

                int i = tempStack.Count - 1;
                while (i >= 0 && mouseDownArgs.Handled == false)
                {
                    tempStack[i].MouseDown(mouseDownArgs);
                    i--;
                }

                // A right click that no action handled opens the context menu.
                if (!mouseDownArgs.Handled && e.Button == MouseButtons.Right)
                {
                    ShowContextMenu(e);
                }
            }

            OnMouseDown(e);

            InvalidateIfNeeded();
            SetActionCursor();
        }

        /// <summary>
        /// Executes the menu call back with all the menus
        /// </summary>
        /// <param name="e"></param>
        private void ShowContextMenu(MouseEventArgs e)
        {
            // Items are collected from the top action down, so the newest action's entries come
            // first. A ContextMenuRequested handler can mark the request handled or change its
            // Menus. The menu is built from the event's Menus and shown only when the collected
            // list is not empty and nobody handled the request.
            contextMenu.MenuItems.Clear();

            var actionsSnapShot = GetActionStackSnapShot();

            var contextMenusInfoList = new List<ContextMenuItemInfo>();

            for (int i = actionsSnapShot.Count - 1; i >= 0; i--)
            {
                actionsSnapShot[i].AppendToContextMenu(contextMenusInfoList);
            }

            var contextMenuRequestedEventArgs = new ContextMenuRequestedEventArgs(contextMenusInfoList, oglCanvas, new Point(e.X, e.Y));

            if (ContextMenuRequested != null)
            {
                ContextMenuRequested(this, contextMenuRequestedEventArgs);
            }

            if (contextMenusInfoList != null && contextMenusInfoList.Count > 0 && contextMenuRequestedEventArgs.Handled == false)
            {
                List<MenuItem> menuItemList = CreateMenu(contextMenuRequestedEventArgs.Menus);

                contextMenu.MenuItems.AddRange(menuItemList.ToArray());
                contextMenu.Show(oglCanvas, new Point(e.X, e.Y));
            }
        }

        /// <summary>
        /// Builds MenuItems recursively from the info tree. Each item keeps its info in Tag, and
        /// items with submenus get the click handler as well.
        /// </summary>
        private List<MenuItem> CreateMenu(IList<ContextMenuItemInfo> menus)
        {
            var items = new List<MenuItem>();

            for (var i = 0; i < menus.Count; i++)
            {
                ContextMenuItemInfo info = menus[i];

                var menuItem = new MenuItem();

                menuItem.Text = info.Text;
                menuItem.Enabled = info.Enabled;
                menuItem.Visible = info.Visible;
                menuItem.Click += ContextMenuItem_Click;

                if (info.SubMenuItems != null)
                {
                    List<MenuItem> subMenus = CreateMenu(info.SubMenuItems);
                    menuItem.MenuItems.AddRange(subMenus.ToArray());
                }

                menuItem.Tag = info;
                items.Add(menuItem);
            }

            return items;
        }

        private void ContextMenuItem_Click(object sender, EventArgs e)
        {
            // The info object from Tag runs its own click action; items with a Tag of another type
            // would fail here.
            var item = sender as MenuItem;
            if (item != null)
            {
                (item.Tag as ContextMenuItemInfo).PerformClick();
            }
        }

        private void oglCanvas_MouseUp(object sender, MouseEventArgs e)
        {
            GsiPoint realCoord = iActionReceiver.ToReal(e.X, e.Y);

            var mouseUpArgs = new CanvasMouseEventArgs(e.Button, e.Clicks, e.Delta, realCoord, ModifierKeys);

            List<IAction> tempStack = GetActionStackSnapShot();

            int i = tempStack.Count - 1;
            while (i >= 0 && !mouseUpArgs.Handled)
            {
                tempStack[i].MouseUp(mouseUpArgs);
                i--;
            }
            OnMouseUp(e);

            InvalidateIfNeeded();
            SetActionCursor();
        }

        /// <summary>
        /// Keys go to actions from the top down. An unhandled Delete falls back to deleting the
        /// selection when the environment allows deletion.
        /// </summary>
        private void oglCanvas_KeyDown(object sender, KeyEventArgs e)
        {
            var arg = new CanvasKeyEventArgs(e.KeyCode, e.Control, e.Alt, e.Shift);

            var tempStack = GetActionStackSnapShot();

            var i = tempStack.Count - 1;
            while (i >= 0 && !arg.Handled)
            {
                tempStack[i].KeyDown(arg);
                i--;
            }

            // Keys.Delete relais on both the editing (in reversed shapes order) and BraleMex
            if (!arg.Handled && arg.KeyCode == Keys.Delete && iActionReceiver.Environment.AllowDeletion)
            {
                ICanvas temp = this;

                temp.Delete();
            }
            OnKeyDown(e);

            InvalidateIfNeeded();
            SetActionCursor();
        }

        private void SetActionCursor()
        {
            oglCanvas.Cursor = actionCursor;
        }

        /// <summary>
        /// Repaints only when some invalidate level is pending.
        /// </summary>
        private void InvalidateIfNeeded()
        {
            if (InvalidViewLevel != InvalidateViewLevels.None)
            {
                InvalidateCanvas();
            }
        }

        private void InvalidateCanvas()
        {
            oglCanvas.Invalidate();
        }

        /// <summary>
        /// Dispatch walks a copy, so actions that push or remove entries while handling an event do
        /// not shift the indices being walked.
        /// </summary>
        private List<IAction> GetActionStackSnapShot()
        {
            var list = new List<IAction>();
            list.AddRange(actionStack);
            return list;
        }

        /// <summary>
        /// A hosted control's key presses are routed into the same key dispatch as the canvas, and
        /// RemoveController undoes this.
        /// </summary>
        public void AddController(Control ctrl)
        {
            oglCanvas.Controls.Add(ctrl);
            ctrl.KeyDown += oglCanvas_KeyDown;
        }

        /// <summary>
        /// The custom shape is initialized with this receiver before it joins the draw passes, and
        /// the view is repainted.
        /// </summary>
        public void AddCustomShape(ICustomShape customShape)
        {
            if (oglLoaded)
            {
                customShape.Initialize(iActionReceiver);
                customShapeList.Add(customShape);
                iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                InvalidateCanvas();
            }
        }

        private void DrawCustomShapesBottom()
        {
            for (int i = 0; i < customShapeList.Count; i++)
            {
                customShapeList[i].DrawOnBottom(iShapeDraw);
            }
        }

        /// <summary>
        /// Draws straight onto the child with the bitmap's pixel size, without requesting a
        /// repaint.
        /// </summary>
        public void DrawBitmap(Bitmap mp, float x, float y)
        {
            oglCanvas.DrawImage(new GsiImage()
            {
                Location = new GsiPoint() { X = x, Y = y },
                ImageWidth = mp.Width,
                ImageHeight = mp.Height,
                ImageData = mp
            }
            );
        }

        /// <summary>
        /// Appends the shape to the current layer. If that id matches no layer, the first layer is
        /// used, or a new one is created when the document has none, and it becomes current. The
        /// add command records the new last position; example: a layer holding 3 shapes stores
        /// index 3.
        /// </summary>
        public void AddNewShapes(GsiShape shape)
        {
            GsiLayer lastLayer = null;
            int layerIndex = -1;

            for (int i = 0; i < shapeDocument.LayerList.Count; i++)
            {
                if (currentLayerID == shapeDocument.LayerList[i].Id)
                {
                    lastLayer = shapeDocument.LayerList[i];
                    layerIndex = i;
                }
            }

            if (lastLayer == null)
            {
                if (shapeDocument.LayerList.Count > 0)
                {
                    lastLayer = shapeDocument.LayerList[0];
                }
                else
                {
                    lastLayer = new GsiLayer();
                    shapeDocument.LayerList.Add(lastLayer);
                }

                layerIndex = 0;
                currentLayerID = lastLayer.Id;
            }

            lastLayer.ShapeList.Add(shape);

            if (OwnsValidToken())
            {
                var shapeAddCmd = new ShapeAddCmd(undoRedoTargetDocumentId, shape, lastLayer, lastLayer.ShapeList.Count - 1, layerIndex);
                currentToken.AddCommand(shapeAddCmd);
            }

            var shapeResult = new ShapeEventArgs(shape);
            shapeResult.Layer = lastLayer;

            if (ShapesAdded != null)
            {
                ShapesAdded(this, shapeResult);
            }
        }

        /// <summary>
        /// True only while a token is open and was issued with this canvas's id.
        /// </summary>
        private bool OwnsValidToken()
        {
            if (currentToken != null && currentToken.ComponentId == canvasId)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the same layer choice as the single-shape overload. The recorded commands are read
        /// back from the layer after AddShapes, one per new slot. Example: prevCount 3 and two
        /// shapes appended give commands for indices 3 and 4.
        /// </summary>
        public void AddNewShapes(IEnumerable<GsiShape> shapeList)
        {
            GsiLayer lastLayer = null;
            var layerIndex = -1;

            for (int i = 0; i < shapeDocument.LayerList.Count; i++)
            {
                if (currentLayerID == shapeDocument.LayerList[i].Id)
                {
                    layerIndex = i;
                    lastLayer = shapeDocument.LayerList[i];
                }
            }

            if (lastLayer == null)
            {
                if (shapeDocument.LayerList.Count > 0)
                {
                    lastLayer = shapeDocument.LayerList[0];
                }
                else
                {
                    lastLayer = new GsiLayer();
                    shapeDocument.LayerList.Add(lastLayer);
                }
                layerIndex = 0;
                currentLayerID = lastLayer.Id;
            }

            var prevCount = lastLayer.ShapeList.Count;
            lastLayer.AddShapes(shapeList);

            if (OwnsValidToken())
            {
                // this loop is to notify the command that was issued to the relevant undoRedoTarget that a modification has occured to a shape
                for (; prevCount < lastLayer.ShapeList.Count; prevCount++)
                {
                    var shapeAddCmd = new ShapeAddCmd(undoRedoTargetDocumentId, lastLayer.ShapeList[prevCount], lastLayer, prevCount, layerIndex);
                    currentToken.AddCommand(shapeAddCmd);
                }
            }

            var shapeResult = new ShapeEventArgs(shapeList);
            shapeResult.Layer = lastLayer;

            if (ShapesAdded != null)
            {
                ShapesAdded(this, shapeResult);
            }
        }

        /// <summary>
        /// register an association made between a dependentShape and an associatedShape on the IShapeChangeHandler.
        /// Adding the command to the undoRedoStack.
        /// </summary>
        /// <param name="dependentShape">dependent shape which handles notification</param>
        /// <param name="shapeChangeHandler"> contains what to do if the associated shape is changed.</param>
        public void AddShapeAssociation(GsiShape dependentShape, IShapeAssociationHandler shapeChangeHandler)
        {
            // The association is registered at once; the addition is recorded for undo only while
            // this canvas owns the token.
            shapeDocument.ShapeAssociations.Register(dependentShape, shapeChangeHandler);

            if (OwnsValidToken())
            {
                ICommand shapeAssociationAdditionCommand = new ShapeAssociationAdditionCmd(undoRedoTargetDocumentId, shapeChangeHandler);
                currentToken.AddCommand(shapeAssociationAdditionCommand);
            }
        }

        /// <summary>
        /// Groups shapes by layer position, storing each shape index as both key and value, and
        /// ignores duplicates. Example: shapes at (0,2), (0,5) and (1,1) give two entries: layer 0
        /// with {2,5} and layer 1 with {1}.
        /// </summary>
        public void AddToMaskedShapes(IEnumerable<GsiShape> shapes)
        {
            foreach (GsiShape s in shapes)
            {
                CompositeIndex ci = compositeIndexSearcher.FindShapeIndex(s);

                bool foundLayer = false;

                foreach (LayerMaskedShapes layerMaskedShape in layerMaskedShapesList)
                {
                    if (layerMaskedShape.LayerIndex == ci.LayerIndex)
                    {
                        if (!layerMaskedShape.ShapeIndices.ContainsKey(ci.ShapeIndex))
                        {
                            layerMaskedShape.ShapeIndices.Add(ci.ShapeIndex, ci.ShapeIndex);
                        }

                        foundLayer = true;
                    }

                    // Once the matching layer entry has taken the index, the scan stops.
                    if (foundLayer)
                    {
                        break;
                    }
                }

                if (!foundLayer)
                {
                    var lms = new LayerMaskedShapes();
                    lms.LayerIndex = ci.LayerIndex;
                    lms.ShapeIndices.Add(ci.ShapeIndex, ci.ShapeIndex);
                    layerMaskedShapesList.Add(lms);
                }
            }
        }

        /// <summary>
        /// Shapes that are non-selectable, or in a non-selectable layer, are ignored. No duplicate
        /// check is made, and no editing action is started; the event carries the whole selection.
        /// </summary>
        public void AddToSelectedShapes(GsiShape shape)
        {
            if (!CanvasUtil.IsShapeIsNonSelectableOrInNonSelectableLayer(shape, iActionReceiver.Document))
            {
                selectedShapeList.Add(shape);

                if (ShapesSelected != null)
                {
                    var arg = new
                        ShapeEventArgs(selectedShapeList);
                    ShapesSelected(this, arg);
                }
            }
        }

        /// <summary>
        /// Same filter per shape, but the event is raised once, and only if at least one shape was
        /// added.
        /// </summary>
        public void AddToSelectedShapes(IList<GsiShape> shapes)
        {
            bool selectionChanged = false;

            for (int i = 0; i < shapes.Count; i++)
            {
                if (!CanvasUtil.IsShapeIsNonSelectableOrInNonSelectableLayer(shapes[i], iActionReceiver.Document, compositeIndexSearcher))
                {
                    selectedShapeList.Add(shapes[i]);
                    selectionChanged = true;
                }
            }

            if (selectionChanged)
            {
                if (ShapesSelected != null)
                {
                    var arg = new ShapeEventArgs(selectedShapeList);
                    ShapesSelected(this, arg);
                }
            }
        }

        public void ClearMaskedShapes()
        {
            layerMaskedShapesList.Clear();
        }

        /// <summary>
        /// Empties the selection and raises ShapesSelected, without ending running actions.
        /// </summary>
        public void ClearSelectedShapes()
        {
            selectedShapeList.Clear();

            if (ShapesSelected != null)
            {
                ShapesSelected(this, new ShapeEventArgs(selectedShapeList));
            }
        }

        public void Copy()
        {
            CopyDataManager.CopySelectedShapesToClipboard(iActionReceiver);
        }

        /// <summary>
        /// These factory methods return new, uninitialized getting actions; the caller pushes and
        /// initializes them.
        /// </summary>
        public AngleGettingAction CreateAngleGettingAction()
        {
            var a = new AngleGettingAction();
            return a;
        }

        public LengthAndAngleGettingAction CreateLengthAndAngleGettingAction()
        {
            var a = new LengthAndAngleGettingAction();
            return a;
        }

        public LengthGettingAction CreateLengthGettingAction()
        {
            var a = new LengthGettingAction();
            return a;
        }

        public PointGettingAction CreatePointGettingAction()
        {
            var a = new PointGettingAction();
            return a;
        }

        public ShapeGettingAction CreateShapeGettingAction()
        {
            var a = new ShapeGettingAction();
            return a;
        }

        public void Cut()
        {
            //it doest matter if we hold non editable , non selectable or hidden shapes
            //on the selectedShapes list, because all methods used also check if these shapes are un editable or not

            //shapes that are in locked layers are removed from shapesList

            IList<GsiShape> shapesNotLockedOrNotInLockedLayers =
                CanvasUtil.GetShapesNotLockedOrNotInLockedLayers(selectedShapeList, shapeDocument);

            if (shapesNotLockedOrNotInLockedLayers.Count > 0)
            {
                TerminateCurrentActions();

                CopyDataManager.CopySelectedShapesToClipboard(iActionReceiver);

                // Issuing the token with canvasId makes OwnsValidToken true, so DeleteShapes
                // records its commands into this step. Returning the token closes the step and
                // marks the document dirty.
                var actionToken = undoRedoStack.IssueNewToken(canvasId, "Cut Shapes");

                iActionReceiver.DeleteShapes(shapesNotLockedOrNotInLockedLayers);

                undoRedoStack.ReturnToken(actionToken);

                InvalidateFullShapeDocument();

                iActionReceiver.ClearSelectedShapes();

                iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers, true);
            }
        }

        private void InvalidateFullShapeDocument()
        {
            var iter = shapeDocument.GetEnumerator();
            while (iter.MoveNext())
            {
                iter.Current.InvalidateShape();
            }
        }

        /// <summary>
        /// Same sequence as Cut without the clipboard copy. Nothing happens when every selected
        /// shape is locked or lies in a locked layer.
        /// </summary>
        public void Delete()
        {
            //shapes that are in locked layers are removed from shapesList

            IList<GsiShape> shapeList = CanvasUtil.GetShapesNotLockedOrNotInLockedLayers(selectedShapeList, shapeDocument);

            if (shapeList.Count > 0)
            {
                TerminateCurrentActions();

                var actionToken = undoRedoStack.IssueNewToken(canvasId, "Delete Shapes");

                iActionReceiver.DeleteShapes(shapeList);

                undoRedoStack.ReturnToken(actionToken);

                InvalidateFullShapeDocument();

                iActionReceiver.ClearSelectedShapes();
                iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers, true);
            }
        }

        public void DeleteOtherShapes()
        {
            if (oglCanvas != null && oglCanvas.IsHandleCreated == true)
            {
                oglCanvas.ClearOther();
            }
        }

        public void DrawCenterLine(GsiPoint leftmid, GsiPoint rigMid, GsiPoint topmid, GsiPoint bottommid, float thinkness = 2)
        {
            if (oglCanvas != null && oglCanvas.IsHandleCreated == true)
            {
                oglCanvas.DrawCenterLine(leftmid, rigMid, topmid, bottommid, thinkness);
            }
        }

        /// <summary>
        /// Finds the first layer holding this exact instance. A locked match stops the search
        /// without deleting anything. The association commands are produced before the removal and
        /// recorded ahead of the delete command, which keeps the original layer and shape positions
        /// for restoring.
        /// </summary>
        public void DeleteShapes(GsiShape shape)
        {
            bool shapeDeleted = false;

            for (int i = 0; i < shapeDocument.LayerList.Count; i++)
            {
                if (shapeDeleted)
                {
                    break;
                }

                GsiLayer layer = shapeDocument.LayerList[i];
                IList<GsiShape> shapes = layer.ShapeList;

                for (var j = 0; j < shapes.Count; j++)
                {
                    if (shapes[j] == shape)
                    {
                        if (!CanvasUtil.IsShapeIsLockedOrInLockedLayer(shape, shapeDocument, compositeIndexSearcher))
                        {
                            var shapeDeleteCommand = shapeDocument.ShapeAssociations.ShapeDeleted(shape, undoRedoTargetDocumentId);
                            var shapeUnregisterCommand = shapeDocument.ShapeAssociations.UnregisterAssociatedShape(shape, undoRedoTargetDocumentId);

                            if (OwnsValidToken())
                            {
                                currentToken.AddCommand(shapeDeleteCommand);
                                currentToken.AddCommand(shapeUnregisterCommand);
                                var shapeDeleteCmd = new ShapeDeleteCmd(undoRedoTargetDocumentId, shape, layer, j, i);
                                currentToken.AddCommand(shapeDeleteCmd);
                            }

                            shapes.RemoveAt(j);
                            shapeDeleted = true;
                        }
                        break;
                    }
                }
            }

            if (shapeDeleted)
            {
                iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);

                var shapeList = new ShapeEventArgs(shape);

                if (ShapesDeleted != null)
                {
                    ShapesDeleted(this, shapeList);
                }
            }
        }

        /// <summary>
        /// Works on a copy of the input. Locked shapes and shapes in locked layers are skipped
        /// silently. The index searcher is rebuilt for every shape because earlier removals shift
        /// positions. A shape that cannot be found, including one listed twice, throws after the
        /// earlier deletions are already done, and ShapesDeleted is not raised in that case.
        /// </summary>
        public void DeleteShapes(IEnumerable<GsiShape> shapeList)
        {
            bool result = false;

            var deletedShapeList = new List<GsiShape>();

            var shapesToDelete = new List<GsiShape>(shapeList);

            for (int i = 0; i < shapesToDelete.Count; i++)
            {
                GsiShape shape = shapesToDelete[i];
                if ((shape.ShapeFlag & ShapeFlags.Locked) != 0)
                {
                    continue;
                }

                compositeIndexSearcher = new ShapeCompositeIndexSearcher(shapeDocument);
                CompositeIndex ci = compositeIndexSearcher.FindShapeIndex(shape);

                if (ci != null)
                {
                    GsiLayer layer = shapeDocument.LayerList[ci.LayerIndex];

                    if ((layer.LayerFlag & LayerFlags.Locked) == 0)
                    {
                        var shapesInLayer = layer.ShapeList;

                        var shapeDeletedCommand = shapeDocument.ShapeAssociations.ShapeDeleted(shape, undoRedoTargetDocumentId);
                        var shapeUnregisterCommand =
                            shapeDocument.ShapeAssociations.UnregisterAssociatedShape(shape, undoRedoTargetDocumentId);

                        if (OwnsValidToken())
                        {
                            currentToken.AddCommand(shapeDeletedCommand);
                            currentToken.AddCommand(shapeUnregisterCommand);
                            var shapeDeleteCmd = new ShapeDeleteCmd(undoRedoTargetDocumentId, shape, layer, ci.ShapeIndex, ci.LayerIndex);
                            currentToken.AddCommand(shapeDeleteCmd);
                        }

                        shapesInLayer.RemoveAt(ci.ShapeIndex);
                        deletedShapeList.Add(shape);
                        result = true;
                    }
                }
                else
                    throw new ArgumentException("Not all shapes were deleted. Probably there may be duplicated shapes or shapes which are not found in the document");
            }

            if (result)
            {
                iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);

                var arg = new ShapeEventArgs(deletedShapeList);

                if (ShapesDeleted != null)
                {
                    ShapesDeleted(this, arg);
                }
            }
        }

        public float DistanceToPixel(float realDistance)
        {
            return oglCanvas.DistanceToPixel(realDistance);
        }

        public float DistanceToReal(float pixelDistance)
        {
            return oglCanvas.DistanceToReal(pixelDistance);
        }

        public CompositeIndex FindShapeIndex(GsiShape shape)
        {
            return compositeIndexSearcher.FindShapeIndex(shape);
        }

        public event EventHandler<LocalizeStringEventArgs> LocalizeString;

        /// <summary>
        /// Raises a localization event so that implementor can replace default strings
        /// </summary>
        /// <param name="key">Replaceable keys are exposed from CanvasResources</param>
        /// <returns></returns> 
        public string GetLocalizeString(string key)
        {
            //validate key
            System.Reflection.PropertyInfo info = typeof(CanvasResources).GetProperty(key,
                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);

            if (info == null)
            {
                Debugger.Break();
                throw new ArgumentException(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    "Given key {0} is not available in CanvasResources. Please check spelling", key));
            }

            var loc_value = (string)info.GetValue(null, null);

            var args = new LocalizeStringEventArgs(key, loc_value);

            if (LocalizeString != null)
            {
                LocalizeString(this, args);
            }

            return args.LocalizedString;
        }

        /// <summary>
        /// Only ORs the level into the pending flags; the repaint happens after the next input
        /// event or paint.
        /// </summary>
        public void InvalidateView(InvalidateViewLevels level)
        {
            invalidViewLevel |= level;
        }

        /// <summary>
        /// Replaces the pending flags instead of ORing them. A forced call repaints
        /// unconditionally; otherwise the repaint happens only when the new level is not None.
        /// </summary>
        public void InvalidateView(InvalidateViewLevels level, bool force)
        {
            invalidViewLevel = level;
            if (force)
            {
                InvalidateCanvas();
            }
            else
            {
                InvalidateIfNeeded();
            }
        }

        public void OpenDocument(string fileName)
        {
            TerminateCurrentActions();

            // A read-only file is opened with read access only. Otherwise FileMode.Open uses
            // read-write access. Both paths replace the document through the setter, which also
            // clears the selection and masks.
            if ((new FileInfo(fileName).Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                using (var br = new BinaryReader(new FileStream(fileName, FileMode.Open, FileAccess.Read)))
                {
                    var newDoc = new ShapeDocument();
                    newDoc.Deserialize(br);
                    iActionReceiver.Document = newDoc;
                }
            }
            else
            {
                using (var br = new BinaryReader(new FileStream(fileName, FileMode.Open)))
                {
                    var newDoc = new ShapeDocument();
                    newDoc.Deserialize(br);
                    iActionReceiver.Document = newDoc;
                }
            }
        }

        public void OpenDocument(Stream stream)
        {
            TerminateCurrentActions();

            // Disposing the BinaryReader also closes the caller's stream.
            using (var br = new BinaryReader(stream))
            {
                var newDoc = new ShapeDocument();
                newDoc.Deserialize(br);
                iActionReceiver.Document = newDoc;
            }
        }

        /// <summary>
        /// Starts an explicit pan without ending other actions; a second call while one is active
        /// does nothing.
        /// </summary>
        public void Pan()
        {
            if (panningAction == null)
            {
                panningAction = operationActionFactory.CreateOperationAction(CanvasOperation.Pan);

                iActionReceiver.PushAction(panningAction);
                panningAction.Initialize(iActionReceiver);
                panningAction.ActionCompleted += panningAction_ActionCompleted;
            }
        }

        private void panningAction_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            iActionReceiver.RemoveAction(panningAction);

            panningAction = null;
        }

        public void Paste()
        {
            TerminateCurrentActions();
            iCanvas.StartOperation(CanvasOperation.Paste);
        }

        /// <summary>
        /// The new action is appended to the top, so it gets input first.
        /// </summary>
        public void PushAction(IAction action)
        {
            actionStack.Add(action);
        }

        public void RemoveAction(IAction action)
        {
            // With one entry or fewer, nothing is removed and an exception is thrown. Otherwise
            // the last occurrence is removed and disposed if it is IDisposable; an action not on
            // the stack also throws.
            if (actionStack.Count >= 2)
            {
                int i = actionStack.LastIndexOf(action);
                if (i >= 0)
                {
                    actionStack.RemoveAt(i);
                    (action as IDisposable)?.Dispose();
                }
                else
                {
                    throw new ArgumentException("The provided IAction is not currently on the action stack.");
                }
            }
            else
            {
                throw new
                    ArgumentException
                    ("Last ShapeGettingAction Should not be removed.\n" +
                     "One should sensibly pop actions. Whatever he puts, he can remove. But nothing else.");
            }
        }

        public void RemoveController(Control ctrl)
        {
            oglCanvas.Controls.Remove(ctrl);
            ctrl.KeyDown -= oglCanvas_KeyDown;
            Focus();
        }

        public void RemoveCustomShape(ICustomShape customShape)
        {
            customShapeList.Remove(customShape);
            iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
            InvalidateCanvas();
        }

        /// <summary>
        /// Ends running actions before changing the selection, then rebuilds the editing action and
        /// forces a repaint.
        /// </summary>
        public void RemoveFromSelectedShapes(GsiShape shape)
        {
            TerminateCurrentActions();

            if (selectedShapeList.Contains(shape))
            {
                selectedShapeList.Remove(shape);
            }

            ActivateEditingForSelectedShapes();

            iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers, true);
        }

        /// <summary>
        /// The factory decides, from the current selection, whether an editing action exists; when
        /// it returns null nothing is pushed. The action is pushed before its handler is attached
        /// and before it is initialized, and the field then holds the newest one.
        /// </summary>
        private void ActivateEditingForSelectedShapes()
        {
            editingAction = editingActionFactory.CreateEditingAction(selectedShapeList);

            if (editingAction != null)
            {
                iActionReceiver.PushAction(editingAction);
                editingAction.ActionCompleted += EditingCompleted;
                editingAction.Initialize(iActionReceiver);
                iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers, true);
            }
        }

        /// <summary>
        /// Removes the finished editing action and invalidates all shapes. When KeepSelectedShapes
        /// is set, a fresh editing action is built for the same selection.
        /// </summary>
        private void EditingCompleted(object sender, ActionResultEventArgs param)
        {
            iActionReceiver.RemoveAction(editingAction);
            editingAction = null;
            InvalidateFullShapeDocument();
            if (param.KeepSelectedShapes)
            {
                ActivateEditingForSelectedShapes();
            }
        }

        public void RemoveFromSelectedShapes(IList<GsiShape> shapeList)
        {
            TerminateCurrentActions();

            foreach (GsiShape shape in shapeList)
            {
                if (selectedShapeList.Contains(shape))
                {
                    selectedShapeList.Remove(shape);
                }
            }

            ActivateEditingForSelectedShapes();

            iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers, true);
        }

        public void SaveDocument(string fileName)
        {
            TerminateCurrentActions();

            // A hidden file is overwritten with OpenOrCreate, since Create fails on hidden files.
            // OpenOrCreate does not truncate, so the old content is cut off first.
            if ((new FileInfo(fileName).Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
            {
                using (FileStream fs = new FileStream(fileName, FileMode.OpenOrCreate))
                {
                    fs.SetLength(0);
                    using (BinaryWriter bw = new BinaryWriter(fs))
                    {
                        shapeDocument.Serialize(bw);
                    }
                }
            }
            else
            {
                using (var fs = new FileStream(fileName, FileMode.Create))
                {
                    // Any other file is created or truncated by FileMode.Create.
                    using (var bw = new BinaryWriter(fs))
                    {
                        shapeDocument.Serialize(bw);
                    }
                }
            }
        }

        public void SaveDocument(Stream stream)
        {
            // The caller's stream is disposed once the document is written.
            using (stream)
            {
                using (var bw = new BinaryWriter(stream))
                {
                    shapeDocument.Serialize(bw);
                }
            }
        }

        /// <summary>
        /// A layer not in the document's list is ignored and the current layer stays the same.
        /// </summary>
        public void SelectLayer(GsiLayer layer)
        {
            if (shapeDocument.LayerList.IndexOf(layer) >= 0)
            {
                currentLayerID = layer.Id;
            }
        }

        /// <summary>
        /// Replaces the selection with the given shapes that are neither non-selectable nor hidden
        /// and that sit in no non-selectable or hidden layer. It then starts editing for them and
        /// forces a repaint.
        /// </summary>
        public void SelectShapes(IEnumerable<GsiShape> shapeList)
        {
            TerminateCurrentActions();
            selectedShapeList.Clear();

            var locList = new List<GsiLayer>();

            for (int i = 0; i < shapeDocument.LayerList.Count; i++)
            {
                if ((shapeDocument.LayerList[i].LayerFlag & LayerFlags.NonSelectable) > 0 ||
                    (shapeDocument.LayerList[i].LayerFlag & LayerFlags.Hidden) > 0)
                {
                    locList.Add(shapeDocument.LayerList[i]);
                }
            }

            foreach (GsiShape shape in shapeList)
            {
                if ((shape.ShapeFlag & ShapeFlags.NonSelectable) == 0 &&
                    (shape.ShapeFlag & ShapeFlags.Hidden) == 0)
                {
                    bool allow = true;

                    for (int i = 0; i < locList.Count; i++)
                    {
                        if (locList[i].ShapeList.Contains(shape))
                        {
                            allow = false;
                            break;
                        }
                    }

                    if (allow)
                    {
                        selectedShapeList.Add(shape);
                    }
                }
            }

            ActivateEditingForSelectedShapes();

            iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers, true);
        }

        public void SetCursorPosition(float cursorRealX, float cursorRealY)
        {
            oglCanvas.SetCursorPosition(cursorRealX, cursorRealY);
        }

        /// <summary>
        /// The handler is kept here and also handed to the child.
        /// </summary>
        public void SetDrawHandler(IShapeDrawCustom shapeDrawCustom)
        {
            this.shapeDrawCustom = shapeDrawCustom;
            oglCanvas.shapeDrawCustom = shapeDrawCustom;
        }

        /// <summary>
        /// A replaced factory is used only for actions created after the call.
        /// </summary>
        public void SetEditingActionFactory(EditingActionFactory factory)
        {
            editingActionFactory = factory;
        }

        public void SetInsertingActionFactory(InsertingActionFactory factory)
        {
            insertingFactory = factory;
        }

        public void SetParentForm(IWin32Window iWin32Form)
        {
            iWin32ParentForm = iWin32Form;
        }

        public void ShowAllActionDialogs(bool show)
        {
        }

        /// <summary>
        /// Shows the form modelessly. With a parent form it is centred over that form and owned by
        /// it; otherwise the window from SetParentForm is the owner, or there is none.
        /// </summary>
        public void ShowDialog(Form form)
        {
            form.TopLevel = true;

            if (ParentForm != null)
            {
                CenterChild(form, ParentForm).Show(ParentForm);
            }
            else if (iWin32ParentForm != null)
            {
                form.Show(iWin32ParentForm);
            }
            else
            {
                form.Show();
            }
        }

        private static Form CenterChild(Form child, Control parent)
        {
            child.StartPosition = FormStartPosition.Manual;
            // Integer arithmetic. Example: a parent at (100,50), 800x600, and a child of 200x100
            // give (100 + 300, 50 + 250) = (400, 300).
            child.Location = new Point(parent.Location.X + (parent.Width - child.Width) / 2,
                parent.Location.Y + (parent.Height - child.Height) / 2);
            return child;
        }

        /// <summary>
        /// Ends running actions, clears the selection and notifies listeners, then pushes the
        /// common inserting action. The factory's result is cast to CommonInsertAction for the
        /// two-argument Initialize, so it must be of that type.
        /// </summary>
        public void StartInsertingNewShape(InsertingAction insertType)
        {
            TerminateCurrentActions();
            FocusToCanvas();

            selectedShapeList.Clear();
            if (ShapesSelected != null)
            {
                var arg = new ShapeEventArgs(selectedShapeList);
                ShapesSelected(this, arg);
            }

            insertingAction = insertingFactory.CreateCommonInsertingAction();
            iActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Inserting);

            iActionReceiver.PushAction(insertingAction);
            insertingAction.ActionCompleted += InsertingCompleted;
            ((CommonInsertAction)insertingAction).Initialize(iActionReceiver, insertType);

            iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers, true);
            InvalidateCanvas();
        }

        /// <summary>
        /// Removes the inserting action and invalidates all shapes. When KeepSelectedShapes is set,
        /// editing restarts and listeners get the selection. The selecting cursor is restored.
        /// </summary>
        private void InsertingCompleted(object sender, ActionResultEventArgs param)
        {
            iActionReceiver.RemoveAction(insertingAction);
            insertingAction = null;
            InvalidateFullShapeDocument();
            if (param.KeepSelectedShapes)
            {
                ActivateEditingForSelectedShapes();

                if (ShapesSelected != null)
                {
                    var arg = new
                        ShapeEventArgs(selectedShapeList);
                    ShapesSelected(this, arg);
                }
            }
            iActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);
        }

        private void FocusToCanvas()
        {
            Focus();
        }

        /// <summary>
        /// A null result from the factory means no action is pushed, but the action layers are
        /// still marked and the control repainted.
        /// </summary>
        public void StartOperation(CanvasOperation operationType)
        {
            TerminateCurrentActions();
            FocusToCanvas();
            operationAction = operationActionFactory.CreateOperationAction(operationType);

            if (operationAction != null)
            {
                iActionReceiver.PushAction(operationAction);
                operationAction.ActionCompleted += OperationCompleted;
                operationAction.Initialize(iActionReceiver);
            }


            iActionReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
            InvalidateCanvas();
        }

        /// <summary>
        /// Removes the finished operation and invalidates all shapes. When asked to keep the
        /// selection, an editing action is rebuilt as in ActivateEditingForSelectedShapes but
        /// without the forced repaint, and the selecting cursor is restored.
        /// </summary>
        private void OperationCompleted(object sender, ActionResultEventArgs param)
        {
            iActionReceiver.RemoveAction(operationAction);
            operationAction = null;
            InvalidateFullShapeDocument();
            if (param.KeepSelectedShapes)
            {
                editingAction = editingActionFactory.CreateEditingAction(selectedShapeList);

                if (editingAction != null)
                {
                    iActionReceiver.PushAction(editingAction);
                    editingAction.ActionCompleted += EditingCompleted;
                    editingAction.Initialize(iActionReceiver);
                }
            }

            iActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);
        }

        public void TerminateCurrentActions()
        {
            // The loop ends only when terminating the entry at index 1 takes it off the stack, as
            // the completion handlers here do with RemoveAction.
            while (actionStack.Count > 1)
            {
                actionStack[1].Terminate();
            }
        }

        /// <summary>
        /// Ends only the pan or zoom action, leaving other actions on the stack.
        /// </summary>
        public void TerminatePanOrZoom()
        {
            if (panningAction != null)
            {
                panningAction.Terminate();
            }

            if (zoomingAction != null)
            {
                zoomingAction.Terminate();
            }
        }

        public GsiPoint ToPixel(float realX, float realY)
        {
            return oglCanvas.ToPixel(realX, realY);
        }

        public GsiPoint ToPixel(GsiPoint realPoint)
        {
            return oglCanvas.ToPixel(realPoint);
        }

        public GsiPoint ToReal(float pixelX, float pixelY)
        {
            return oglCanvas.ToReal(pixelX, pixelY);
        }

        public GsiPoint ToRealWheel(float pixelX, float pixelY)
        {
            return oglCanvas.ToRealWheel(pixelX, pixelY);
        }

        public GsiPoint ToReal(GsiPoint pixelPoint)
        {
            return oglCanvas.ToReal(pixelPoint);
        }

        /// <summary>
        /// Rechecks the current layer after outside changes to the layer list. It falls back to the
        /// first layer, creating one if the list is empty, then repaints.
        /// </summary>
        public void UpdateDrawing()
        {
            bool currentLayerExists = false;

            for (var i = 0; i < shapeDocument.LayerList.Count; i++)
            {
                if (currentLayerID == shapeDocument.LayerList[i].Id)
                {
                    currentLayerExists = true;
                }
            }

            if (!currentLayerExists)
            {
                if (shapeDocument.LayerList.Count == 0)
                {
                    shapeDocument.LayerList.Add(new GsiLayer());
                }

                currentLayerID = shapeDocument.LayerList[0].Id;
            }

            iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
            InvalidateCanvas();
        }

        public void ZoomAll()
        {
            // Find bounding box
            GsiRectangle shapeBox = iActionReceiver.Document.DocumentBoundingBox;

            if (shapeBox == null)
            {
                return;
            }

            float shapeBoxWidth = shapeBox.Width;
            float shapeBoxHeight = shapeBox.Height;

            // An empty or flat bounding box leaves the view unchanged, which also avoids dividing
            // by zero below.
            if (shapeBoxWidth == 0 || shapeBoxHeight == 0)
                return;

            float clippingWidth = iActionReceiver.ClippingRectangleRight - iActionReceiver.ClippingRectangleLeft;
            float clippingHeight = iActionReceiver.ClippingRectangleTop - iActionReceiver.ClippingRectangleBottom;

            // Fits the box along its limiting side. Example: at zoom 1 with a 400x400 clipping
            // area, a 200x100 box has ratio 2 > 1, so zoom = 1 / 200 * 400 = 2 before clamping;
            // the view is then centred on the box.
            if (shapeBoxWidth / shapeBoxHeight > clippingWidth / clippingHeight)
            {
                float zoomFactorAtWidth = oglCanvas.ZoomFactor / shapeBoxWidth * (oglCanvas.ClippingRectangleRight - oglCanvas.ClippingRectangleLeft);

                zoomFactorAtWidth = zoomFactorAtWidth > iCanvas.Environment.MaximumZoomFactor ? iCanvas.Environment.MaximumZoomFactor :
                    zoomFactorAtWidth < iCanvas.Environment.MinimumZoomFactor ? iCanvas.Environment.MinimumZoomFactor : zoomFactorAtWidth;

                oglCanvas.ZoomFactor = zoomFactorAtWidth;
                CentreViewOn(shapeBox.Center.X, shapeBox.Center.Y);
                oglCanvas.UpdateViewport(false);
                iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
            }
            else
            {
                float zoomFactorAtHeight = oglCanvas.ZoomFactor / shapeBoxHeight * (oglCanvas.ClippingRectangleTop - oglCanvas.ClippingRectangleBottom);

                zoomFactorAtHeight = zoomFactorAtHeight > iCanvas.Environment.MaximumZoomFactor ? iCanvas.Environment.MaximumZoomFactor :
                    zoomFactorAtHeight < iCanvas.Environment.MinimumZoomFactor ? iCanvas.Environment.MinimumZoomFactor : zoomFactorAtHeight;

                oglCanvas.ZoomFactor = zoomFactorAtHeight;
                CentreViewOn(shapeBox.Center.X, shapeBox.Center.Y);
                oglCanvas.UpdateViewport(false);

                iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
            }

            InvalidateCanvas();
        }

        public void ZoomIn()
        {
            // Multiplies by the step, only capped at the maximum. Example: 2 * 1.25 = 2.5. The
            // origin is not moved, unlike the wheel zoom.
            float zoomFactor = oglCanvas.ZoomFactor * iActionReceiver.Environment.ZoomInOrOutStep;

            if (zoomFactor > environment.MaximumZoomFactor)
            {
                zoomFactor = environment.MaximumZoomFactor;
            }

            oglCanvas.ZoomFactor = zoomFactor;

            oglCanvas.UpdateViewport(false);

            iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
            InvalidateCanvas();
        }

        public void ZoomOut()
        {
            // Divides by the step, only floored at the minimum. Example: 2 / 1.25 = 1.6.
            float zoomFactor = oglCanvas.ZoomFactor / iActionReceiver.Environment.ZoomInOrOutStep;

            if (zoomFactor < environment.MinimumZoomFactor)
            {
                zoomFactor = environment.MinimumZoomFactor;
            }

            oglCanvas.ZoomFactor = zoomFactor;

            oglCanvas.UpdateViewport(false);

            iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
            InvalidateCanvas();
        }

        /// <summary>
        /// Same fitting as ZoomAll, but the limiting side is chosen by the child's pixel aspect
        /// ratio. A zero-size rectangle or client area leaves the view unchanged. Example: a
        /// 300x100 rectangle in an 800x600 client has 3 &gt; 1.33, so the width decides.
        /// </summary>
        public void ZoomRectangle(GsiPoint lowerLeftCorner, GsiPoint upperRightPoint)
        {
            if (!oglLoaded)
            {
                return;
            }

            float shapeBoxWidth = upperRightPoint.X - lowerLeftCorner.X;
            float shapeBoxHeight = upperRightPoint.Y - lowerLeftCorner.Y;

            if (shapeBoxWidth != 0 && shapeBoxHeight != 0 && oglCanvas.ClientRectangle.Width != 0 && oglCanvas.ClientRectangle.Height != 0)
            {
                //to zoom the drawing window horizontally
                if ((shapeBoxWidth / shapeBoxHeight) > ((float)oglCanvas.ClientRectangle.Width / oglCanvas.ClientRectangle.Height))
                {
                    float zoomFactorAtWidth = oglCanvas.ZoomFactor / shapeBoxWidth * (oglCanvas.ClippingRectangleRight - oglCanvas.ClippingRectangleLeft);

                    zoomFactorAtWidth = zoomFactorAtWidth > iCanvas.Environment.MaximumZoomFactor ? iCanvas.Environment.MaximumZoomFactor :
                        zoomFactorAtWidth < iCanvas.Environment.MinimumZoomFactor ? iCanvas.Environment.MinimumZoomFactor : zoomFactorAtWidth;

                    oglCanvas.ZoomFactor = zoomFactorAtWidth;
                    CentreViewOn((upperRightPoint.X + lowerLeftCorner.X) / 2, (upperRightPoint.Y + lowerLeftCorner.Y) / 2);
                    oglCanvas.UpdateViewport(false);

                    iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                    InvalidateCanvas();
                }
                else  //to zoom the drawing window vertically
                {
                    float zoomFactorAtHeight = oglCanvas.ZoomFactor / shapeBoxHeight *
                                               (oglCanvas.ClippingRectangleTop - oglCanvas.ClippingRectangleBottom);

                    zoomFactorAtHeight = zoomFactorAtHeight > iCanvas.Environment.MaximumZoomFactor ? iCanvas.Environment.MaximumZoomFactor :
                        zoomFactorAtHeight < iCanvas.Environment.MinimumZoomFactor ? iCanvas.Environment.MinimumZoomFactor : zoomFactorAtHeight;

                    oglCanvas.ZoomFactor = zoomFactorAtHeight;
                    CentreViewOn((upperRightPoint.X + lowerLeftCorner.X) / 2, (upperRightPoint.Y + lowerLeftCorner.Y) / 2);
                    oglCanvas.UpdateViewport(false);

                    iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                    InvalidateCanvas();
                }
            }
        }

        /// <summary>
        /// The view origin is the top-left corner, so it is moved until the real point shows at
        /// the centre of the view at the current zoom.
        /// </summary>
        private void CentreViewOn(float x, float y)
        {
            // Example: a clipping rectangle from 0 to 400 across and 0 to 300 up has its centre at
            // (200,150); centring on x = 250 adds 50 to ViewOriginX.
            oglCanvas.ViewOriginX += x - (oglCanvas.ClippingRectangleLeft + oglCanvas.ClippingRectangleRight) / 2;
            oglCanvas.ViewOriginY += y - (oglCanvas.ClippingRectangleBottom + oglCanvas.ClippingRectangleTop) / 2;
        }

        /// <summary>
        /// Only one zoom-window action at a time; its completion handler removes it and clears the
        /// field.
        /// </summary>
        public void ZoomWindow()
        {
            if (zoomingAction == null)
            {
                zoomingAction = new ZoomWindowAction();
                iActionReceiver.PushAction(zoomingAction);
                zoomingAction.ActionCompleted += zoomingAction_ActionCompleted;
                zoomingAction.Initialize(iActionReceiver);
            }
        }

        private void zoomingAction_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            iActionReceiver.RemoveAction(zoomingAction);

            zoomingAction = null;
        }
        #endregion IActionReceiver Members

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the child docked to fill the control with the identity viewport, and wires its
        /// input and paint events to the handlers above, plus this control's load and resize.
        /// </summary>
        private void InitializeComponent()
        {
            oglCanvas = new OGLCanvas();
            SuspendLayout();
            // 
            // oglCanvas
            // 
            oglCanvas.Dock = DockStyle.Fill;
            oglCanvas.FixedZoomFactor = 1F;
            oglCanvas.Location = new Point(0, 0);
            oglCanvas.Name = "oglCanvas";
            oglCanvas.TabIndex = 0;
            oglCanvas.ViewOriginX = 0F;
            oglCanvas.ViewOriginY = 0F;
            oglCanvas.ZoomFactor = 1F;
            oglCanvas.Paint += oglCanvas_Paint;
            oglCanvas.MouseWheel += oglCanvas_MouseWheel;
            oglCanvas.KeyDown += oglCanvas_KeyDown;
            oglCanvas.MouseDown += oglCanvas_MouseDown;
            oglCanvas.MouseMove += oglCanvas_MouseMove;
            oglCanvas.MouseUp += oglCanvas_MouseUp;
            oglCanvas.MouseDoubleClick += OglCanvas_MouseDoubleClick;
            // 
            // Canvas
            // 
            Load += Canvas_Load;
            Resize += Canvas_Resize;
            Controls.Add(oglCanvas);
            AutoScaleDimensions = new SizeF(8F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Name = "Canvas";
            ResumeLayout(false);
        }
    }
}
