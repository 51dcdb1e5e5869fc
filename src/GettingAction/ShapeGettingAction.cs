/*
 * Lets the user pick shapes on a canvas by clicking near a shape, clicking inside one, dragging a
 * crossing window, pressing Ctrl+A or pressing Escape, and reports each pick through
 * ActionCompleted. A left click runs SelectShape, which tries nearby shapes, then shapes
 * containing the point, then custom shapes, and if all fail it pushes a nested
 * SelectionWindowAction whose completion callback finishes the window search. Mouse moves rerun
 * the same searches into a separate hover list so Draw can highlight what a click would pick. The
 * result of every path is left in acquiredShapes, acquiredCustomShape, selectedMechanism and
 * deselectAll for the listener to read. One of the Initialize overloads must run before any input
 * or drawing, because it sets the receiver and the lists these paths share.
 */
using System;
using System.Collections.Generic;
using Gsi.Framework.Algorithms;
using Gsi.Framework.Shapes;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.ControlCanvas.Operation;
using System.Windows.Forms;

namespace ZalmeFen.Controls.ControlCanvas.GettingAction
{
    public class ShapeGettingAction : IAction, IDisposable
    {
        /// <summary>
        /// Result list read by listeners through AcquiredShapes; every selection path clears or
        /// refills it before ActionCompleted fires.
        /// </summary>
        List<GsiShape> acquiredShapes;
        /// <summary>
        /// Set only when a click hits a custom shape; RestartSelection puts it back to null.
        /// </summary>
        ICustomShape acquiredCustomShape;
        public SelectionMethods SelectedMechanism { get { return selectedMechanism; } }
        public GsiPoint ClickedPoint { get { return clickedPoint; } }
        public GsiRectangle CrossingWindow { get { return crossingWindow; } }
        public bool DeselectAll
        {
            get { return deselectAll; }
            set { deselectAll = value; }
        }
        public List<GsiShape> AcquiredShapes { get { return acquiredShapes; } }
        public ICustomShape AcquiredCustomShape
        {
            get { return acquiredCustomShape; }
            set { acquiredCustomShape = value; }
        }
        public SelectionType SelectionTypesEnabled
        {
            get { return validSelectionType; }
            set { validSelectionType = value; }
        }
        public SelectionMethods ValidSelectionMethod
        {
            get { return validSelectionMethod; }
            set { validSelectionMethod = value; }
        }
        public bool MultipleSelectionEnabled
        {
            get { return multipleSelectionEnabled; }
            set { multipleSelectionEnabled = value; }
        }

        public bool HighlightShapesAtMouseMove
        {
            get { return highlightShapesAtMouseMove; }
            set { highlightShapesAtMouseMove = value; }
        }
        public string Tooltip
        {
            get { return tooltip.Tooltip; }
            set { tooltip.Tooltip = value; }
        }

        /// <summary>
        /// Canvas host supplying the document, unit conversion, custom shapes and the action stack;
        /// set by Initialize and used by nearly every member.
        /// </summary>
        IActionReceiver iActReceiver;
        bool deselectAll;
        SelectionWindowAction selectionWindowAction;
        /// <summary>
        /// Window while a drag window is open; MouseDown then holds back completion and
        /// FindShapeSelecting previews by rectangle instead of by point.
        /// </summary>
        ShapeGettingStatus status;
        SelectionMethods validSelectionMethod;
        SelectionType validSelectionType;
        bool multipleSelectionEnabled;
        SelectionMethods selectedMechanism;
        GsiRectangle crossingWindow;
        GsiPoint clickedPoint;

        /// <summary>
        /// Hover preview filled on each mouse move and kept apart from acquiredShapes; it exists
        /// only after Initialize.
        /// </summary>
        List<GsiShape> currentSelectedShapes;
        /// <summary>
        /// Optional callback that may remove shapes from a candidate list; if it empties a
        /// non-empty list, the selection counts as rejected.
        /// </summary>
        EventHandler<ShapeValidationEventArgs> shapeValidationHandler;
        /// <summary>
        /// One instance shared across searches and handed to the validation handler, so its
        /// SelectedMethod, ClickedPoint and CrossWindow reflect the latest search.
        /// </summary>
        SelectionMethodInfo selectionInfo;
        private bool highlightShapesAtMouseMove;
        CanvasTooltip tooltip;

        public event EventHandler<ActionResultEventArgs> ActionCompleted;

        /// <summary>
        /// Runs when the nested window action ends: it pops that action, gathers shapes for the
        /// dragged rectangle, validates them and fires ActionCompleted unless validation rejected
        /// the result.
        /// </summary>
        void selectionWindowAction_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            // The window action is removed even when it was terminated, so the stack never keeps a
            // stale window.
            iActReceiver.RemoveAction(selectionWindowAction);
            if (args.TerminationOccurred)
            {
                return;
            }

            bool validationSuccess = true;

            acquiredShapes.Clear();

            // Corners go in as (x1, x2, y1, y2) from the two window points; this local shadows the
            // field until it is stored at the end.
            var crossingWindow = new GsiRectangle(
              selectionWindowAction.WindowPoint1.X,
              selectionWindowAction.WindowPoint2.X,
              selectionWindowAction.WindowPoint1.Y,
              selectionWindowAction.WindowPoint2.Y);

            List<GsiShape> tempShapes = new List<GsiShape>();
            selectedMechanism = SelectionMethods.CrossingWindow;
            selectionInfo.SelectedMethod = SelectionMethods.CrossingWindow;

            // SelectOnlyInsideShapes picks the search mode inside SearchToSelection; both branches
            // then apply the same validation and copy.
            if (selectionWindowAction.SelectOnlyInsideShapes)
            {
                if (SearchToSelection(crossingWindow, tempShapes, selectionWindowAction.SelectOnlyInsideShapes))
                {
                    if (shapeValidationHandler != null)
                    {
                        // A handler that empties a non-empty list rejects the pick; e.g. 3 shapes
                        // filtered to 0 gives validationSuccess false and no completion event.
                        bool hadValue = tempShapes.Count > 0;

                        ShapeValidationEventArgs args2 = new ShapeValidationEventArgs(tempShapes, selectionInfo);
                        shapeValidationHandler(this, args2);

                        if (hadValue && tempShapes.Count == 0)
                            validationSuccess = false;
                    }

                    acquiredShapes.Clear();
                    acquiredShapes.AddRange(tempShapes);
                }
            }
            else
            {
                if (SearchToSelection(crossingWindow, tempShapes, selectionWindowAction.SelectOnlyInsideShapes))
                {
                    if (shapeValidationHandler != null)
                    {
                        bool hadValue = tempShapes.Count > 0;

                        ShapeValidationEventArgs args2 = new ShapeValidationEventArgs(tempShapes, selectionInfo);
                        shapeValidationHandler(this, args2);

                        if (hadValue && tempShapes.Count == 0)
                            validationSuccess = false;
                    }

                    acquiredShapes.Clear();
                    acquiredShapes.AddRange(tempShapes);
                }
            }

            // Stored for the CrossingWindow property, so listeners can read the rectangle that was
            // used.
            this.crossingWindow = crossingWindow;

            // Clears the Window state so the next MouseDown may report completion directly again.
            status = ShapeGettingStatus.None;

            if (validationSuccess && ActionCompleted != null)
            {
                ActionCompleted(this, new ActionResultEventArgs());
            }
        }

        /// <summary>
        /// Returns on the first custom shape, in receiver list order, whose SelectShape accepts the
        /// point, and stores it in acquiredCustomShape.
        /// </summary>
        bool SearchCustomShapesAndAddToSelection(GsiPoint point)
        {
            var result = false;

            IList<ICustomShape> customShapeList = iActReceiver.CustomShapes;
            for (int i = 0; i < customShapeList.Count; ++i)
            {
                ICustomShape customShape = customShapeList[i];
                if (customShape.SelectShape(point))
                {
                    acquiredCustomShape = customShape;
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Finds shapes whose distance from the point is below the selection tolerance; adds only
        /// the closest unless multiple selection is on and Ctrl is held, in which case every shape
        /// in range is added.
        /// </summary>
        bool SearchShapesToSelection(GsiPoint point, IList<GsiShape> currentlySelectedShapeList)
        {
            // The tolerance is set in pixels and converted to document units so the hit area stays
            // the same on screen at any zoom.
            float distance = iActReceiver.DistanceToReal(iActReceiver.Environment.SelectionPixelDistance);
            ShapeDocument doc = iActReceiver.Document;
            // Ctrl must be the only modifier held, since ModifierKeys is compared for equality;
            // Ctrl+Shift therefore still gives a single pick.
            bool isToSelectionSingle = !(multipleSelectionEnabled && Control.ModifierKeys == Keys.Control);
            bool existsNearShape = false;
            GsiShape nearShape = null;
            // Starting at the tolerance means any hit under it beats the start; e.g. tolerance 5
            // with shapes at 3 and 1 keeps the one at 1.
            float minDistance = distance;
            int shapeCount = 0;

            // First pass only counts shapes in visible layers, hidden shapes included, to decide
            // whether the closest-shape comparison is worth its cost.
            int k = 0;
            for (; k < doc.LayerList.Count; k++)
            {
                GsiLayer layer = doc.LayerList[k];
                if ((layer.LayerFlag & LayerState.ShowOnlyLayerAlpha) == 0
                    && (layer.LayerFlag & LayerState.Hidden) == 0)
                {
                    shapeCount += doc.LayerList[k].ShapeList.Count;
                }
            }

            for (int i = 0; i < doc.LayerList.Count; ++i)
            {
                GsiLayer layer = doc.LayerList[i];
                // Layers flagged ShowOnlyLayerAlpha or Hidden are skipped, as in every search in
                // this class.
                if ((layer.LayerFlag & LayerState.ShowOnlyLayerAlpha) != 0 ||
                    (layer.LayerFlag & LayerState.Hidden) != 0)
                    continue;

                IList<GsiShape> shapeList = layer.ShapeList;
                for (int j = 0; j < shapeList.Count; ++j)
                {
                    GsiShape shape = shapeList[j];
                    if ((shape.ShapeFlag & ShapeState.Hidden) != 0 || (shape.ShapeFlag & ShapeState.ShowAlphaOnSamePlace) != 0)
                        continue;
                    float currentDistance = shape.ShortestDistanceFromPoint(point);
                    // Negative distances are ignored, so a shape reporting a negative value is
                    // never hit.
                    if (0 <= currentDistance && currentDistance < distance)
                    {
                        existsNearShape = true;
                        if (isToSelectionSingle)
                        {
                            // Above 10,000 visible-layer shapes the closest-distance check is
                            // skipped: the first hit is taken and the rest of that layer is not
                            // scanned.
                            if (shapeCount > 10000)
                            {
                                nearShape = shape;
                                break;
                            }
                            else if (currentDistance < minDistance)
                            {
                                minDistance = currentDistance;
                                nearShape = shape;
                            }
                        }
                        else
                        {
                            currentlySelectedShapeList.Add(shape);
                        }
                    }
                }
            }
            // Returns true whenever some shape was in range, which in multiple mode means the list
            // already holds all of them.
            if (isToSelectionSingle && existsNearShape && nearShape != null)
            {
                currentlySelectedShapeList.Add(nearShape);
            }

            return existsNearShape;
        }

        /// <summary>
        /// Sends the rectangle search to the fully-inside test or the crosses-or-inside test,
        /// appending matches to the caller's list.
        /// </summary>
        bool SearchToSelection(GsiRectangle rect, IList<GsiShape> currentlySelectedShapeList, bool selectOnlyIndeRectangle)
        {
            if (selectOnlyIndeRectangle)
            {
                return SearchToSelectionOnlyInsideShapes(rect, currentlySelectedShapeList);
            }

            return SearchToSelectionCrossesOrInsideRectangle(rect, currentlySelectedShapeList);
        }
        /// <summary>
        /// Adds visible shapes that cross or lie inside the rectangle; without multiple selection
        /// the scan of a layer ends after its first match.
        /// </summary>
        bool SearchToSelectionCrossesOrInsideRectangle(GsiRectangle rect, IList<GsiShape> currentlySelectedShapeList)
        {
            var doc = iActReceiver.Document;
            bool result = true;
            for (int i = 0; i < doc.LayerList.Count; ++i)
            {
                GsiLayer layer = doc.LayerList[i];
                if ((layer.LayerFlag & LayerState.ShowOnlyLayerAlpha) != 0 ||
                    (layer.LayerFlag & LayerState.Hidden) != 0)
                    continue;

                IList<GsiShape> shapeList = layer.ShapeList;
                for (int j = 0; j < shapeList.Count; ++j)
                {
                    GsiShape shape = shapeList[j];
                    if ((shape.ShapeFlag & ShapeState.Hidden) != 0 || (shape.ShapeFlag & ShapeState.ShowAlphaOnSamePlace) != 0)
                        continue;
                    if (shape.CrossesOrInsideRectangle(rect) == true)
                    {
                        currentlySelectedShapeList.Add(shape);
                        result = true;

                        if (multipleSelectionEnabled == false)
                            break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Same scan as the crossing search, but a shape qualifies only if InsideRectangle holds,
        /// so shapes cut by the window edge are left out.
        /// </summary>
        bool SearchToSelectionOnlyInsideShapes(GsiRectangle rect, IList<GsiShape> currentlySelectedShapeList)
        {
            var doc = iActReceiver.Document;
            bool result = true;
            for (int i = 0; i < doc.LayerList.Count; ++i)
            {
                GsiLayer layer = doc.LayerList[i];
                if ((layer.LayerFlag & LayerState.ShowOnlyLayerAlpha) != 0 ||
                    (layer.LayerFlag & LayerState.Hidden) != 0)
                    continue;

                IList<GsiShape> shapeList = layer.ShapeList;
                for (int j = 0; j < shapeList.Count; ++j)
                {
                    GsiShape shape = shapeList[j];
                    if ((shape.ShapeFlag & ShapeState.Hidden) != 0 || (shape.ShapeFlag & ShapeState.ShowAlphaOnSamePlace) != 0)
                        continue;
                    if (shape.InsideRectangle(rect) == true)
                    {
                        currentlySelectedShapeList.Add(shape);
                        result = true;

                        if (multipleSelectionEnabled == false)
                            break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Collects every visible shape that contains the point and adds only the one with the
        /// smallest area, so the innermost of nested shapes wins.
        /// </summary>
        bool SearchShapesWherePointIsInsideToSelection(GsiPoint point, IList<GsiShape> currentlySelectedShapeList)
        {
            var doc = iActReceiver.Document;
            bool result = false;
            List<GsiShape> estimatedShapeList = new List<GsiShape>();
            for (int i = 0; i < doc.LayerList.Count; ++i)
            {
                GsiLayer layer = doc.LayerList[i];
                if ((layer.LayerFlag & LayerState.ShowOnlyLayerAlpha) != 0 ||
                    (layer.LayerFlag & LayerState.Hidden) != 0)
                    continue;

                IList<GsiShape> shapeList = layer.ShapeList;
                for (int j = 0; j < shapeList.Count; ++j)
                {
                    GsiShape shape = shapeList[j];
                    if ((shape.ShapeFlag & ShapeState.Hidden) != 0 || (shape.ShapeFlag & ShapeState.ShowAlphaOnSamePlace) != 0)
                        continue;
                    if (shape.WhereThePointIs(point) == PointLocation.Inside)
                    {
                        estimatedShapeList.Add(shape);
                    }
                }
            }

            // E.g. a point inside a rectangle of area 400 and a nested one of area 100 selects the
            // 100 one; with equal areas the first found is kept, since the test is strict.
            float minArea = float.PositiveInfinity;
            GsiShape estimatedShape = null;

            foreach (GsiShape shape in estimatedShapeList)
            {
                float currentArea = AreaCalculator.AreaOfShape(shape);

                if (currentArea < minArea)
                {
                    minArea = currentArea;
                    estimatedShape = shape;
                }
            }

            // No containing shape leaves the list untouched and returns false, which lets
            // SelectShape fall back to custom shapes.
            if (estimatedShape != null)
            {
                currentlySelectedShapeList.Add(estimatedShape);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Defaults allow every selection method and shapes only, and turn hover highlighting on;
        /// the tooltip stays hidden until the first mouse move.
        /// </summary>
        public ShapeGettingAction()
        {
            acquiredShapes = new List<GsiShape>();
            this.validSelectionMethod = SelectionMethods.All;
            validSelectionType = SelectionType.ShapesOnly;
            highlightShapesAtMouseMove = true;
            tooltip = new CanvasTooltip();
            tooltip.Visible = false;
        }
        /// <summary>
        /// Resets the result so the same instance can take another pick; flags and handlers set
        /// through properties or Initialize are kept.
        /// </summary>
        public void RestartSelection()
        {
            deselectAll = false;
            acquiredShapes.Clear();
            acquiredCustomShape = null;
            status = ShapeGettingStatus.None;
        }
        /// <summary>
        /// Draws the hover highlight with a 2-pixel line in highlight color, then puts the
        /// thickness back to 1 pixel so later drawing is not thickened.
        /// </summary>
        public void Draw(IShapeDraw graphics)
        {
            if (highlightShapesAtMouseMove &&
                currentSelectedShapes.Count > 0 &&
                iActReceiver.Environment.HighlightTheShapesSelecting)
            {
                graphics.SetLineThickness(iActReceiver.DistanceToReal(2));
                graphics.SetDrawingColor(iActReceiver.Environment.ShapeHighlightingColor);
                graphics.DrawShapes(acquiredShapes);
                graphics.SetLineThickness(iActReceiver.DistanceToReal(1));
            }

            // The tooltip sits 10 pixels (in document units) from the cursor: +offset in X and
            // -offset in Y.
            var offset = iActReceiver.DistanceToReal(10);
            tooltip.Show(graphics, iActReceiver.CurrentMousePointCoordinates.X + offset, iActReceiver.CurrentMousePointCoordinates.Y - offset);
        }

        public void AppendToContextMenu(IList<ContextMenuItemInfo> menus) { }

        /// <summary>
        /// Each overload sets the receiver and creates the hover list and the shared
        /// SelectionMethodInfo; the others also set allowed methods, a validation handler or both.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver)
        {
            if (actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }

            iActReceiver = actReceiver;
            currentSelectedShapes = new List<GsiShape>();
            selectionInfo = new SelectionMethodInfo();
            tooltip.Initialize(actReceiver);
        }

        public void Initialize(IActionReceiver actReceiver, SelectionMethods validSelectionMethods)
        {
            if (actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }

            iActReceiver = actReceiver;
            this.validSelectionMethod = validSelectionMethods;
            currentSelectedShapes = new List<GsiShape>();
            selectionInfo = new SelectionMethodInfo();
            tooltip.Initialize(actReceiver);
        }

        public void Initialize(IActionReceiver actReceiver, SelectionMethods validSelectionMethods, EventHandler<ShapeValidationEventArgs> validationHandler)
        {
            if (actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }

            iActReceiver = actReceiver;
            this.validSelectionMethod = validSelectionMethods;
            currentSelectedShapes = new List<GsiShape>();

            shapeValidationHandler = validationHandler;

            selectionInfo = new SelectionMethodInfo();
            tooltip.Initialize(actReceiver);
        }

        public void Initialize(IActionReceiver actReceiver, EventHandler<ShapeValidationEventArgs> validationHandler)
        {
            if (actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }

            iActReceiver = actReceiver;
            currentSelectedShapes = new List<GsiShape>();
            shapeValidationHandler = validationHandler;
            selectionInfo = new SelectionMethodInfo();
            tooltip.Initialize(actReceiver);
        }

        /// <summary>
        /// Escape reports a deselect-all when allowed, and Ctrl+A selects every selectable shape
        /// when multiple selection and PressSelectAllKey are both allowed; either one marks the key
        /// as handled.
        /// </summary>
        public void KeyDown(CanvasKeyEventArgs keyEventArgs)
        {
            if (keyEventArgs == null)
            {
                throw new ArgumentNullException("keyEventArgs");
            }

            if (keyEventArgs.KeyCode == Keys.Escape)
            {
                if ((ValidSelectionMethod & SelectionMethods.PressDeselectAllKey) > 0)
                {
                    // Listeners see deselectAll true with selectedMechanism PressDeselectAllKey;
                    // acquiredShapes is left as it was.
                    deselectAll = true;
                    selectedMechanism = SelectionMethods.PressDeselectAllKey;

                    if (ActionCompleted != null)
                    {
                        ActionCompleted(this, new ActionResultEventArgs());
                    }

                    keyEventArgs.Handled = true;
                }
            }
            else if ((Control.ModifierKeys & Keys.Control) > 0
              && multipleSelectionEnabled
              && (ValidSelectionMethod & SelectionMethods.PressSelectAllKey) > 0
              && keyEventArgs.KeyCode == Keys.A)
            {
                bool validationSucess = true;
                var tempShapes = new List<GsiShape>();

                selectedMechanism = SelectionMethods.PressSelectAllKey;
                selectionInfo.SelectedMethod = SelectionMethods.PressSelectAllKey;

                // Unlike the mouse searches, Ctrl+A skips shapes through CanvasUtil, which also
                // takes selectability into account.
                foreach (GsiLayer layer in iActReceiver.Document.LayerList)
                {
                    foreach (GsiShape shape in layer.ShapeList)
                    {
                        if (CanvasUtil.IsShapeIsHiddenOrNonSelectableOrInHiddenLayerOrInNonSelectableLayer(shape, layer))
                            continue;
                        tempShapes.Add(shape);
                    }
                }

                if (shapeValidationHandler != null)
                {
                    bool hadValue = tempShapes.Count > 0;

                    ShapeValidationEventArgs args2 = new ShapeValidationEventArgs(tempShapes, selectionInfo);
                    shapeValidationHandler(this, args2);

                    if (hadValue && tempShapes.Count == 0)
                        validationSucess = false;
                }

                // The candidates are appended, so the result is whatever acquiredShapes already
                // held plus the validated shapes.
                acquiredShapes.AddRange(tempShapes);

                if (validationSucess && ActionCompleted != null)
                {
                    ActionCompleted(this, new ActionResultEventArgs());
                }

                keyEventArgs.Handled = true;
            }
        }

        public void KeyUp(CanvasKeyEventArgs keyEventArgs)
        {

        }

        /// <summary>
        /// Only the left button selects; the list is cleared first so a failed click does not leave
        /// an earlier pick behind.
        /// </summary>
        public void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            if (mouseEventArgs.Button == MouseButtons.Left)
            {
                var mousePoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
                acquiredShapes.Clear();

                bool bOk = SelectShape(mousePoint);
                // While a drag window is open, completion comes from the window callback instead.
                // When ClickOnNothingFiresSelected is allowed, completion is reported even if the
                // click picked nothing.
                if (status != ShapeGettingStatus.Window && (bOk || (validSelectionMethod & SelectionMethods.ClickOnNothingFiresSelected) > 0))
                {
                    if (ActionCompleted != null)
                    {
                        ActionCompleted(this, new ActionResultEventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Tries shape hits, then containment, then custom shapes, then opens a crossing window;
        /// returns true only if a shape or custom shape was picked.
        /// </summary>
        private bool SelectShape(GsiPoint pointClicked)
        {
            var result = false;
            var isOkToSearchWindow = false;
            var isOkToSearchCustomShapes = false;

            List<GsiShape> tempShapes = new List<GsiShape>();

            // With other selection types the shape searches are skipped and the click goes
            // straight to custom shapes.
            if (validSelectionType == SelectionType.ShapesOnly
                || validSelectionType == SelectionType.ShapesFirstThenCustomShapes)
            {
                // * 마우스로 선택하는 부분 * //
                clickedPoint = new GsiPoint(pointClicked.X, pointClicked.Y);
                tempShapes.Clear();
                isOkToSearchWindow = SearchShapesToSelection(pointClicked, tempShapes);
                if (isOkToSearchWindow)
                {
                    selectedMechanism = SelectionMethods.ClickOnTheShape;
                    selectionInfo.SelectedMethod = SelectionMethods.ClickOnTheShape;

                    if (shapeValidationHandler != null)
                    {
                        bool hadValue = tempShapes.Count > 0;

                        ShapeValidationEventArgs args2 = new ShapeValidationEventArgs(tempShapes, selectionInfo);
                        shapeValidationHandler(this, args2);

                        // Rejection by the handler counts as a miss, so the flow below still tries
                        // custom shapes and may open a window.
                        if (hadValue && tempShapes.Count == 0)
                            isOkToSearchWindow = false;

                    }

                    acquiredShapes.Clear();
                    acquiredShapes.AddRange(tempShapes);
                }
                else
                {
                    // Containment is tried only after no shape lay within the tolerance, and only
                    // when ClickInsideTheShape is allowed.
                    if ((validSelectionMethod & SelectionMethods.ClickInsideTheShape) > 0)
                    {
                        tempShapes.Clear();
                        isOkToSearchWindow = SearchShapesWherePointIsInsideToSelection(pointClicked, tempShapes);
                        if (isOkToSearchWindow)
                        {
                            selectedMechanism = SelectionMethods.ClickInsideTheShape;
                            selectionInfo.SelectedMethod = SelectionMethods.ClickInsideTheShape;

                            if (shapeValidationHandler != null)
                            {
                                bool hadValue = tempShapes.Count > 0;

                                ShapeValidationEventArgs args2 = new ShapeValidationEventArgs(tempShapes, selectionInfo);
                                shapeValidationHandler(this, args2);

                                if (hadValue && tempShapes.Count == 0)
                                    isOkToSearchWindow = false;

                            }

                            acquiredShapes.Clear();
                            acquiredShapes.AddRange(tempShapes);
                        }
                    }
                }
            }

            if (!isOkToSearchWindow)
            {
                isOkToSearchCustomShapes = SearchCustomShapesAndAddToSelection(new GsiPoint(pointClicked.X, pointClicked.Y));
            }

            if (!isOkToSearchWindow && !isOkToSearchCustomShapes)
            {
                if ((validSelectionMethod & SelectionMethods.CrossingWindow) > 0)
                {
                    // Order matters: subscribe before pushing so completion is never missed, then
                    // initialize, then set both corners to the click point so the window starts at
                    // zero size.
                    selectionWindowAction = new SelectionWindowAction();
                    selectionWindowAction.ActionCompleted += new EventHandler<ActionResultEventArgs>(selectionWindowAction_ActionCompleted);
                    iActReceiver.PushAction(selectionWindowAction);
                    selectionWindowAction.Initialize(iActReceiver);
                    selectionWindowAction.WindowPoint1.Copy(pointClicked.X, pointClicked.Y);
                    selectionWindowAction.WindowPoint2.Copy(pointClicked.X, pointClicked.Y);
                    // Window state stops MouseDown from reporting completion now and makes hover
                    // previews use the rectangle.
                    status = ShapeGettingStatus.Window;
                }
            }

            if (isOkToSearchWindow | isOkToSearchCustomShapes)
                result = true;

            return result;
        }

        /// <summary>
        /// Hover version of the click search: it fills currentSelectedShapes and updates the shared
        /// selection info but leaves acquiredShapes alone.
        /// </summary>
        private void FindShapeSelecting(GsiPoint mousePoint, SelectionMethodInfo selectionInfo)
        {
            currentSelectedShapes.Clear();

            if (status == ShapeGettingStatus.Window)
            {
                GsiRectangle crossingWindow = new GsiRectangle(
                  selectionWindowAction.WindowPoint1.X,
                  selectionWindowAction.WindowPoint2.X,
                  selectionWindowAction.WindowPoint1.Y,
                  selectionWindowAction.WindowPoint2.Y);
                SearchToSelection(crossingWindow, currentSelectedShapes, selectionWindowAction.SelectOnlyInsideShapes);
                selectedMechanism = SelectionMethods.CrossingWindow;
                selectionInfo.SelectedMethod = SelectionMethods.CrossingWindow;
                // Clones are stored so later changes to the window or point do not alter what the
                // handler was given.
                selectionInfo.CrossWindow = crossingWindow.Clone();
            }
            else
            {
                if (validSelectionType == SelectionType.ShapesOnly
                    || validSelectionType == SelectionType.ShapesFirstThenCustomShapes)
                {
                    if (SearchShapesToSelection(mousePoint, currentSelectedShapes))
                    {
                        selectedMechanism = SelectionMethods.ClickOnTheShape;
                        selectionInfo.SelectedMethod = SelectionMethods.ClickOnTheShape;
                        selectionInfo.ClickedPoint = mousePoint.Clone();
                    }
                    else
                    {
                        if ((validSelectionMethod & SelectionMethods.ClickInsideTheShape) > 0)
                        {
                            currentSelectedShapes.Clear();
                            if (SearchShapesWherePointIsInsideToSelection(mousePoint, currentSelectedShapes))
                            {
                                selectedMechanism = SelectionMethods.ClickInsideTheShape;
                                selectionInfo.SelectedMethod = SelectionMethods.ClickInsideTheShape;
                                selectionInfo.ClickedPoint = mousePoint.Clone();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each move recomputes the hover set, lets the handler filter it, copies it into
        /// acquiredShapes and repaints the action layers.
        /// </summary>
        public void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            // * select시 mouse point가있는 shape를 현재 select list에 추가한다.
            if (highlightShapesAtMouseMove)
            {
                var mousePoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
                FindShapeSelecting(mousePoint, selectionInfo);

                // The handler may trim currentSelectedShapes here; its result is not treated as a
                // rejection, the filtered list is simply used.
                if (shapeValidationHandler != null)
                {
                    ShapeValidationEventArgs args = new ShapeValidationEventArgs(currentSelectedShapes, selectionInfo);
                    shapeValidationHandler(this, args);
                }

                acquiredShapes.Clear();
                acquiredShapes.AddRange(currentSelectedShapes);
                iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
            }

            // The tooltip is shown after any mouse move, even with hover highlighting off.
            tooltip.Visible = true;
        }

        public void MouseUp(CanvasMouseEventArgs mouseEventArgs) { }

        public void MouseWheel(CanvasMouseEventArgs mouseEventArgs) { }

        /// <summary>
        /// Ends a nested window action if one is open, then fires ActionCompleted built with true,
        /// unlike the normal completion paths.
        /// </summary>
        public void Terminate()
        {
            if (status == ShapeGettingStatus.Window)
            {
                selectionWindowAction.Terminate();
            }
            if (ActionCompleted != null)
            {
                ActionCompleted(this, new ActionResultEventArgs(true));
            }
        }

        /// <summary>
        /// Only two states: None for direct picks and Window while the nested drag window is
        /// active.
        /// </summary>
        enum ShapeGettingStatus
        {
            None,
            Window,
        }

        bool isDisposed = false;

        #region Dispose IDisposable members
        /// <summary>
        /// Public disposal releases the tooltip and suppresses finalization; the finalizer path
        /// skips the tooltip, which is managed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the ShapeGettingAction is reclaimed by garbage collection.
        /// </summary>
        ~ShapeGettingAction()
        {
            Dispose(false);
        }
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    if (tooltip != null)
                        tooltip.Dispose();
                }
            }
            isDisposed = true;
        }
        #endregion
    }
}
