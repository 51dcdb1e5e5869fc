/*
 * Declares the contracts that link the canvas to the actions and custom shapes that work on it.
 * IActionReceiver is what an action or custom shape receives in Initialize. It exposes the
 * document, selection, viewport and undo stack, converts between pixel and real coordinates, and
 * can add, delete or select shapes and push or remove actions. ICanvas offers documents,
 * selection, editing, zoom and pan, and raises events when shapes or the viewport change.
 * ICustomShape draws itself at several layers and supplies its own editing action.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Gsi.Framework.Shapes;
using Gsi.Framework.Shapes.Associations;
using ZalmeFen.Controls.ControlCanvas.Factory;
using ZalmeFen.Controls.ControlCanvas.GettingAction;
using ZalmeFen.Controls.ControlCanvas.Model;
using System.Windows.Forms;
using Gsi.Framework.UndoRedo;
using System.Drawing;
namespace ZalmeFen.Controls.ControlCanvas.Interface
{
    /// <summary>
    /// interface for action received
    /// 指挥官
    /// </summary>
    public interface IActionReceiver
    {
        InsertingActionFactory InsertingActionFactory { get; }

        CanvasEnvironmentVariables Environment { get; }
        /// <summary>
        /// SelectedShapes is read-only, so an action changes the selection through
        /// AddToSelectedShapes and ClearSelectedShapes, not through this collection.
        /// </summary>
        ReadOnlyCollection<GsiShape> SelectedShapes { get; }
        ShapeDocument Document { get; set; }
        EditingActionFactory EditingActionFactory { get; }
        /// <summary>
        /// ViewOriginX, ViewOriginY and ZoomFactor are read-only here. UpdateViewport takes all
        /// three together, so origin and zoom are set in one call.
        /// </summary>
        float ViewOriginX { get; }
        float ViewOriginY { get; }

        float ZoomFactor { get; }
        bool UseLayerBitmap { get; set; }
        Cursor CanvasCursor { get; set; }
        IList<ICustomShape> CustomShapes { get; }
        float ClippingRectangleTop { get; }
        float ClippingRectangleBottom { get; }
        float ClippingRectangleLeft { get; }
        float ClippingRectangleRight { get; }
        UndoRedoStack UndoRedoStack { get; set; }
        int CanvasId { get; }
        int UndoRedoTargetDocumentId { get; }
        GsiPoint CurrentMousePointCoordinates { get; }
        /// <summary>
        /// 绘制中心线
        /// </summary>
        /// <param name="leftmid"></param>
        /// <param name="rigMid"></param>
        /// <param name="topmid"></param>
        /// <param name="bottommid"></param>
        /// <param name="thinkness"></param>
        void DrawCenterLine(GsiPoint leftmid, GsiPoint rigMid, GsiPoint topmid, GsiPoint bottommid, float thinkness = 2);
        int MaxSize { get; set; }

       
        void ShowDialog(Form form);
        void  Save2Picture(int x, int y, int width, int height, string filename);

        /// <summary>
        /// Add and delete accept either one shape or an IEnumerable, but the multi-shape
        /// AddToSelectedShapes needs an IList. A lazy sequence must therefore be turned into a list
        /// before it can be selected.
        /// </summary>
        void AddNewShapes(GsiShape shape);
        void AddNewShapes(IEnumerable<GsiShape> shapeList);
        void AddShapeAssociation(GsiShape dependentShape, IShapeAssociationHandler shapeChangeHandler);
        void AddToSelectedShapes(GsiShape shape);
        void AddToSelectedShapes(IList<GsiShape> shapes);
        void ClearSelectedShapes();
        void DeleteShapes(GsiShape shape);
        void DeleteShapes(IEnumerable<GsiShape> shapeList);
        /// <summary>
        /// Each Create method returns a concrete getting action type rather than IAction, so the
        /// caller can use that type's own members directly.
        /// </summary>
        AngleGettingAction CreateAngleGettingAction();
        LengthGettingAction CreateLengthGettingAction();
        LengthAndAngleGettingAction CreateLengthAndAngleGettingAction();
        PointGettingAction CreatePointGettingAction();
        ShapeGettingAction CreateShapeGettingAction();
        /// <summary>
        /// PushAction and RemoveAction use the IAction contract, so they accept any action type
        /// that implements it.
        /// </summary>
        void RemoveAction(IAction action);
        void PushAction(IAction action);

        /// <summary>
        /// Raise event for specific shape property changed
        ///  mainly for the cases that the shape refer to another shape
        /// </summary>
        void ShapePropertyChanged(GsiShape shape);

        /// <summary>
        /// Raise event for specific shape property changed
        /// mainly for the cases that the shape refer to another shape
        /// </summary>
        /// <param name="shapeList"></param>
        void ShapePropertyChanged(IEnumerable<GsiShape> shapeList);

        /// <summary>
        /// Point conversion has float-pair and GsiPoint overloads, and both return a GsiPoint.
        /// ToRealWheel has the same signature as ToReal but is a separate member, so the contract
        /// does not make the two interchangeable.
        /// </summary>
        GsiPoint ToPixel(float realX, float realY);
        GsiPoint ToReal(float pixelX, float pixelY);
        GsiPoint ToRealWheel(float pixelX, float pixelY);
        GsiPoint ToPixel(GsiPoint realPoint);
        GsiPoint ToReal(GsiPoint pixelPoint);
        void InvalidateView(InvalidateViewLevels level);
        void InvalidateView(InvalidateViewLevels level, bool force);
        /// <summary>
        /// These take a single length with no position, unlike the point conversions above.
        /// </summary>
        float DistanceToPixel(float realDistance);
        float DistanceToReal(float pixelDistance);
        void SetCursorPosition(float cursorRealX, float cursorRealY);
        /// <summary>
        /// Control, Cursor and Form here are Windows Forms types, so an implementation of this
        /// receiver depends on Windows Forms.
        /// </summary>
        void AddController(Control ctrl);
        void RemoveController(Control ctrl);
        void UpdateViewport(float viewOriginX, float viewOriginY, float zoomFactor);
        void AddToMaskedShapes(IEnumerable<GsiShape> shapes);
        void ClearMaskedShapes();
        string GetLocalizeString(string key);
        CompositeIndex FindShapeIndex(GsiShape shape);
    }

    /// <summary>
    /// ICanvas sets the factories through SetEditingActionFactory and SetInsertingActionFactory,
    /// while IActionReceiver can only read them.
    /// </summary>
    public interface ICanvas
    {
        /// <summary>
        /// id of the canvas
        /// </summary>
        int CanvasId { get; }

        /// <summary>
        /// the document assosiated with the canvas.
        /// you better not to set the document object explicitly. (for undo/redo)
        /// </summary>
        UndoRedoStack UndoRedoStack { get; set; }
        ShapeDocument Document { get; set; }
        CanvasEnvironmentVariables Environment { get; }
        bool AntiAliasEnabled { get; set; }
        GsiPoint CurrentMousePointCoordinates { get; }
        ReadOnlyCollection<GsiShape> SelectedShapes { get; }
        GsiLayer CurrentLayer { get; set; }
        bool IsDocumentDirty { get; set; }
        bool UseHardwareAcceleration { get; set; }
        float ViewOriginX { get; }
        float ViewOriginY { get; }
        float ZoomFactor { get; }
        /// <summary>
        /// FixedZoomFactor can be both read and set, while ZoomFactor is read-only here and is
        /// changed through UpdateViewport.
        /// </summary>
        float FixedZoomFactor { set; get; }
        GsiRectangle ClippingRectangle { get; }
        /// <summary>
        /// The centre and angle are floats but width and height are ints, so any fractional size is
        /// cut before the call.
        /// </summary>
        void DrawRect(float centerX,float centerY, int width, int height, float angle);

        /// <summary>
        /// If the last two arguments are omitted, the mark is 10 wide with a thickness of 2.
        /// </summary>
        void DrawMark(float x, float y, float width=10,float thickness=2);
        /// <summary>
        /// If the optional arguments are omitted, the text is drawn in Arial, regular style, size
        /// 12.
        /// </summary>
        void DrawString(float x, float y, string text, string fontName = "Arial", System.Drawing.FontStyle fontStyle = System.Drawing.FontStyle.Regular, int size = 12);
        void DrawBitmap(System.Drawing.Bitmap mp, float x, float y);
        void DeleteShapes(IEnumerable<GsiShape> shapeList);
        void DeleteOtherShapes();
        void DeleteShapes(GsiShape shape);
        /// <summary>
        /// All four shape events carry ShapeEventArgs, so one handler signature serves each of
        /// them.
        /// </summary>
        event EventHandler<Events.ShapeEventArgs> ShapePropertyChanged;
        event EventHandler<Events.ShapeEventArgs> ShapesAdded;
        event EventHandler<Events.ShapeEventArgs> ShapesDeleted;
        event EventHandler<Events.ShapeEventArgs> ShapesSelected;
        event EventHandler<Events.ContextMenuRequestedEventArgs> ContextMenuRequested;
        event EventHandler<Events.ViewportChangeEventArgs> ViewportChanged;
        event EventHandler<Events.LocalizeStringEventArgs> LocalizeString;
        void AddCustomShape(ICustomShape customShape);
        void RemoveCustomShape(ICustomShape customShape);
        void SelectShapes(IEnumerable<GsiShape> shapeList);
        void SelectLayer(GsiLayer layer);
        void AddToSelectedShapes(GsiShape shape);
        void AddToSelectedShapes(IList<GsiShape> shapeList);
        void RemoveFromSelectedShapes(GsiShape shape);
        void RemoveFromSelectedShapes(IList<GsiShape> shapeList);
        void StartInsertingNewShape(InsertingAction insertType);
        /// <summary>
        /// Start the operation if it enables
        /// to remove any remain action which is initiated completely
        /// </summary>
        void StartOperation(CanvasOperation operationType);
        void TerminateCurrentActions();
        void UpdateDrawing();

        /// <summary>
        /// I/O Operation   How to read and save from document file
        /// </summary>
        void SaveDocument(string fileName);
        /// <summary>
        /// Documents can be opened and saved either by file name or through a Stream, so callers
        /// are not tied to the file system.
        /// </summary>
        void OpenDocument(string fileName);
        void SaveDocument(System.IO.Stream stream);
        void OpenDocument(System.IO.Stream stream);


        /// <summary>
        /// Edit operations
        /// </summary>
        void Copy();

        /// <summary>
        /// Edit operations
        /// </summary>
        void Cut();

        /// <summary>
        /// Edit operations
        /// </summary>
        void Delete();

        /// <summary>
        /// Edit operations
        /// </summary>
        void Paste();


        /// <summary>
        /// Display Operators
        /// </summary>
        void UpdateViewport(float viewOriginX, float viewOriginY, float zoomFactor);

        void ZoomIn();
        void ZoomOut();
        void ZoomRectangle(GsiPoint lowerLeftCorner, GsiPoint upperRightPoint);
        void ZoomWindow();
        void ZoomAll();
        void Pan();
        void TerminatePanOrZoom();
        void ShowAllActionDialogs(bool show);
        void SetParentForm(System.Windows.Forms.IWin32Window iWin32Form);
        void SetEditingActionFactory(EditingActionFactory factory);
        void SetInsertingActionFactory(InsertingActionFactory factory);

        void SetDrawHandler(IShapeDrawCustom shapeDrawCustom);
    }

    /// <summary>
    /// Custom shape that Draw it's own appearance
    /// </summary>
    public interface ICustomShape
    {
        /// <summary>
        /// This function initialize custom shape with action receiver.
        /// Note! ICustomShape interface should contains the action receiver
        /// </summary>
        /// <param name="actReceiver"></param>
        void Initialize(IActionReceiver actReceiver);
        /// <summary>
        /// DrawOnBottom and every DrawOnTopOf method take the same IShapeDraw, so one custom shape
        /// can draw at each layer it is called for.
        /// </summary>
        void DrawOnTopOfSnapping(IShapeDraw graphics);
        void DrawOnTopOfActions(IShapeDraw graphics);
        void DrawOnTopOfShapes(IShapeDraw graphics);
        void DrawOnTopOfAxis(IShapeDraw graphics);
        void DrawOnTopOfGrid(IShapeDraw graphics);
        void DrawOnBottom(IShapeDraw graphics);
        /// <summary>
        /// The editing action is returned as an IAction, the same contract that
        /// IActionReceiver.PushAction accepts.
        /// </summary>
        IAction GetEditingAction();
        /// <summary>
        /// Returns a bool indicating whether the given point selects this shape.
        /// </summary>
        bool SelectShape(GsiPoint point);
    }

}
