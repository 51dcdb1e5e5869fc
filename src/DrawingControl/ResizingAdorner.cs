/*
 * Adds drag grips around a drawing item on a design canvas and turns their drags into changes of
 * the item's position, size, rotation or end points. The constructor reads the item's ItemType and
 * builds only the grips that type uses, and wires each one to DragStarted, DragDelta and
 * DragCompleted handlers; ArrangeOverride then places those same grips. A move or resize drag
 * starts in Thumb_DragStarted, which records the mouse start and a ReportItemImageControl snapshot
 * of the item's geometry. The delta handlers compute new ItemLeft, ItemTop, ItemWidth and
 * ItemHeight from the event delta or from that snapshot. ReportItemResizingCompleted then detaches
 * the snapshots and clears both maps. Circle edge midpoints are mirrored into dependency
 * properties and onto the DesignPanel.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Point = System.Windows.Point;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    /// <summary>
    /// 调整元素大小的支持的装饰器
    /// </summary>
    public class ResizingAdorner : Adorner
    {
        /// <summary>
        /// 设计界面的顶级Canvas
        /// </summary>
        Canvas designCanvas;

        #region Width,Height
        // 调整元素大小的最小宽度
        double _minWidth = 0; //元素最小宽度
        // 调整元素大小的最小高度
        double _minHeight = 0;
        #endregion

        #region 边角定位器
        // 边角定位器
        Thumb topLeftThumb, topRightThumb, bottomLeftThumb, bottomRightThumb;
        /// <summary>
        /// The four side-midpoint grips. Circle items get only these plus the move grip, while the
        /// default branch builds them together with the four corners.
        /// </summary>
        Thumb topMidddleThumb, bottomMiddleThumb, leftMiddleThumb, rightMiddleThumb;
        /// <summary>
        /// The move grip exists for every item type. BuildMovingThumb also gives it a context menu
        /// whose single entry deletes the adorned item through the DesignPanel.
        /// </summary>
        Thumb movingThumb;
        /// <summary>
        /// Only the default branch of the constructor creates this grip; for every other item type
        /// it stays null and ArrangeOverride does not touch it.
        /// </summary>
        Thumb rotateThumb;
        #endregion

        #region 变量
        // childElement观察器
        VisualCollection visualChildren;

        // 设计界面对象
        DesignPanel designPanel;

        //存放元素设计的body对象
        Canvas bodyCanvas;

        /// <summary>
        /// The adorned element cast to IReportItemControl. The constructor reads its ItemType
        /// straight away, so the adorned element must implement that interface or construction
        /// fails with a null reference.
        /// </summary>
        IReportItemControl reportControl;
        /// <summary>
        /// Created and arranged only in the default branch. It covers the item's full desired size,
        /// with zero border thickness and the BorderBrushStyle brush.
        /// </summary>
        Border border;
        /// <summary>
        /// Mouse position at drag start. Thumb_DragStarted records it relative to bodyCanvas and
        /// MovingThumb_DragStarted relative to the item itself. Each delta handler subtracts it
        /// from a position taken against the matching element, so pairing a start handler with a
        /// different delta handler would mix coordinate spaces.
        /// </summary>
        Point  startMousePoistion; //鼠标拖动起始点
        /// <summary>
        /// Rotation in degrees that the item already had when the rotate grip was pressed.
        /// HandleRotate adds the drag angle to this value rather than to the current angle, so
        /// repeated deltas do not accumulate.
        /// </summary>
        double initialAngle;
        /// <summary>
        /// Set by Thumb_DragStarted from the item's RenderTransform and used by HandlemovingThumb
        /// to rotate the drag delta; it stays null when the item has no RotateTransform.
        /// </summary>
        RotateTransform rotateTransform;
        /// <summary>
        /// Vector from the item centre to the mouse at rotate-drag start, measured in bodyCanvas
        /// coordinates.
        /// </summary>
        private Vector startVector;
        /// <summary>
        /// Centre of the item's box, ItemLeft + ItemWidth / 2 and ItemTop + ItemHeight / 2, fixed
        /// for the whole rotate drag.
        /// </summary>
        private Point centerPoint;
        /// <summary>
        /// Copied from the item's RenderTransformOrigin at each move or resize drag start.
        /// </summary>
        private Point transformOrigin;
        /// <summary>
        /// Rotation of the item in radians captured at drag start (degrees × π / 180, so 90 becomes
        /// about 1.5708). It is zero when there is no RotateTransform.
        /// </summary>
        private double angle;
        #endregion

        #region dependencyproperty
        // CircleTopPixel
        public static readonly DependencyProperty CircleTopPixelProperty =
            DependencyProperty.Register("CircleTopPixel", typeof(Point), typeof(ResizingAdorner),
              new PropertyMetadata(OnCircleTopPixelChanged));

        /// <summary>
        /// Midpoint of the circle's top edge in item coordinates, (ItemLeft + ItemWidth / 2,
        /// ItemTop). UpdateCirclrPixel writes it together with the other three edge points.
        /// </summary>
        public Point CircleTopPixel
        {
            get { return (Point)GetValue(CircleTopPixelProperty); }
            set { SetValue(CircleTopPixelProperty, value); }
        }

        // CircleBottomPixel
        public static readonly DependencyProperty CircleBottomPixelProperty =
            DependencyProperty.Register("CircleBottomPixel", typeof(Point), typeof(ResizingAdorner),
              new PropertyMetadata(OnCircleBottomPixelChanged));

        /// <summary>
        /// Midpoint of the bottom edge, (ItemLeft + ItemWidth / 2, ItemTop + ItemHeight).
        /// </summary>
        public Point CircleBottomPixel
        {
            get { return (Point)GetValue(CircleBottomPixelProperty); }
            set { SetValue(CircleBottomPixelProperty, value); }
        }

        // CircleLeftPixel
        public static readonly DependencyProperty CircleLeftPixelProperty =
            DependencyProperty.Register("CircleLeftPixel", typeof(Point), typeof(ResizingAdorner),
              new PropertyMetadata(OnCircleLeftPixelChanged));

        /// <summary>
        /// Midpoint of the left edge, (ItemLeft, ItemTop + ItemHeight / 2).
        /// </summary>
        public Point CircleLeftPixel
        {
            get { return (Point)GetValue(CircleLeftPixelProperty); }
            set { SetValue(CircleLeftPixelProperty, value); }
        }

        // CircleRightPixel
        public static readonly DependencyProperty CircleRightPixelProperty =
            DependencyProperty.Register("CircleRightPixel", typeof(Point), typeof(ResizingAdorner),
              new PropertyMetadata(OnCircleRightPixelChanged));

        /// <summary>
        /// Midpoint of the right edge, (ItemLeft + ItemWidth, ItemTop + ItemHeight / 2).
        /// </summary>
        public Point CircleRightPixel
        {
            get { return (Point)GetValue(CircleRightPixelProperty); }
            set { SetValue(CircleRightPixelProperty, value); }
        }

        /// <summary>
        /// Raised by Thumb_DragCompleted after a circle's move grip is released and the edge points
        /// have been recomputed. The event args passed are null, so handlers must not read them.
        /// </summary>
        public event EventHandler CircleMoveFinish;

        #endregion

        private static void OnCircleTopPixelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            var adorner = d as ResizingAdorner;
            if (e.NewValue != null)
            { adorner.CircleTopPixel = (Point)e.NewValue; }
        }

        private static void OnCircleBottomPixelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var adorner = d as ResizingAdorner;
            if (e.NewValue != null)
            { adorner.CircleBottomPixel = (Point)e.NewValue; }
        }

        private static void OnCircleLeftPixelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var adorner = d as ResizingAdorner;
            if (e.NewValue != null)
            { adorner.CircleLeftPixel = (Point)e.NewValue; }
        }

        private static void OnCircleRightPixelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var adorner = d as ResizingAdorner;
            if (e.NewValue != null)
            { adorner.CircleRightPixel = (Point)e.NewValue; }
        }       

        /// <summary>
        /// body Canvas
        /// </summary>
        public Canvas GetBodyCanvas()
        {
            // Returns the canvas passed to the constructor; the delta handlers measure mouse
            // positions and clamp bounds against it.
            return bodyCanvas;
        }

        public Thumb GetMovingThumb()
        {
            // Returns the move grip, which the constructor creates for every item type.
            return movingThumb;
        }

        /// <summary>
        /// End-point grips for MeasureAngle and MeasureHShape items. SetThumbsArrange places entry
        /// i at the i-th point of the region's list, so the count must not exceed that list's
        /// length.
        /// </summary>
        public List<Thumb> Thumbs = new List<Thumb>();

        /// <summary>
        /// Per-drag location data keyed by item name. Thumb_DragStarted adds a fresh
        /// ReportItemLocationInfo for the dragged item; its ItemTop and ItemLeft are added to the
        /// snapshot position when the move grip is used.
        /// </summary>
        Dictionary<string, ReportItemLocationInfo> selectedReportItemsParentInfo = new Dictionary<string, ReportItemLocationInfo>();

        /// <summary>
        /// Per-drag snapshots keyed by item name. Thumb_DragStarted fills it. The corner and side
        /// handlers read the starting geometry from it by indexer, so they throw
        /// KeyNotFoundException if no start handler ran first. ReportItemResizingCompleted takes
        /// the images out of the visual tree and empties it.
        /// </summary>
        Dictionary<string, ReportItemImageControl> reportItemImages = new Dictionary<string, ReportItemImageControl>();

        // ResizingAdorner构造函数
        public ResizingAdorner(UIElement adornedElement, DesignPanel panel, Canvas bodyCanvas)
          : base(adornedElement)
        {
            // The DesignPanel supplies the grip styles, the scaleLevel that sizes the grips, the
            // selection list, the body canvas used for snapshots and the delete command.
            designPanel = panel;
            this.bodyCanvas = bodyCanvas;

            // 设置childrens
            visualChildren = new VisualCollection(this);

            reportControl = adornedElement as IReportItemControl;

            // The move grip is built before the type switch because every branch wires it; the
            // branches differ only in which handlers it gets.
            BuildMovingThumb(ref movingThumb, Cursors.SizeAll);
            
            // Lines and measures get only two end grips. topLeftThumb follows the first end and
            // bottomRightThumb the second, and each resizes from the mouse offset against the
            // snapshot taken in Thumb_DragStarted.
            if (reportControl.ItemType == DrawingReportItem.Line||reportControl.ItemType == DrawingReportItem.Measure)
            {
                BuildAdornerCorner(ref topLeftThumb, Cursors.SizeNWSE);
                BuildAdornerCorner(ref bottomRightThumb, Cursors.SizeNWSE);

                topLeftThumb.DragDelta += new DragDeltaEventHandler(HandleTopLeftDrag);
                topLeftThumb.DragCompleted += new DragCompletedEventHandler(ReportItemResizingCompleted);
                topLeftThumb.DragStarted += Thumb_DragStarted;

                bottomRightThumb.DragDelta += new DragDeltaEventHandler(HandleBottomRight);
                bottomRightThumb.DragCompleted += new DragCompletedEventHandler(ReportItemResizingCompleted);
                bottomRightThumb.DragStarted += Thumb_DragStarted;

             
             
                movingThumb.DragStarted += Thumb_DragStarted;
                movingThumb.DragDelta += movingThumb_Drag;
                movingThumb.DragCompleted += ReportItemResizingCompleted;

             
            }else if (reportControl.ItemType == DrawingReportItem.Polygon)
            {
                // Polygons get only the move grip, which movingThumb_Drag moves with canvas
                // clamping.
                movingThumb.DragCompleted += ReportItemResizingCompleted;
                
        
                movingThumb.DragStarted += Thumb_DragStarted;
                movingThumb.DragDelta += movingThumb_Drag;
            }
            else if (reportControl.ItemType == DrawingReportItem.MeasureAngle)
            {
                // Angle measures get one grip per point of the region's PointList, plus a move
                // grip that repositions the control through Canvas.SetLeft and SetTop. These
                // handlers do not touch the snapshot maps, and no DragCompleted handler is
                // attached.
                var measureAngleControl = reportControl as MeasureAngleControl;

                movingThumb.DragStarted +=MovingThumb_DragStarted;
                movingThumb.DragDelta += MovingThumb_DragDelta;

                CreateEndPointThumbs(measureAngleControl.Region.PointList);

            }
            else if (reportControl.ItemType == DrawingReportItem.MeasureHShape)
            {
                // Same wiring as the angle measure, except that the grips follow the region's
                // EndPoints list.
                var measureAngleControl = reportControl as MeasureHShapeControl;

                movingThumb.DragStarted += MovingThumb_DragStarted;
                movingThumb.DragDelta += MovingThumb_DragDelta;

                CreateEndPointThumbs(measureAngleControl.Region.EndPoints);

            }
            else if (reportControl.ItemType == DrawingReportItem.Circle)
            {
                // 创建边角
                BuildAdornerCorner(ref topMidddleThumb, Cursors.SizeNS);
                BuildAdornerCorner(ref bottomMiddleThumb, Cursors.SizeNS);
                BuildAdornerCorner(ref leftMiddleThumb, Cursors.SizeWE);
                BuildAdornerCorner(ref rightMiddleThumb, Cursors.SizeWE);
                // Seeds the edge-point properties and the DesignPanel copies before any drag, so
                // they hold valid values from the moment the adorner exists.
                UpdateCirclrPixel(reportControl.ItemTop,
                            reportControl.ItemLeft, reportControl.ItemWidth, reportControl.ItemHeight);
                //添加事件处理
                topMidddleThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
                // Each side grip resizes through HandleResize, which for a circle also refreshes
                // the edge points on every delta.
                topMidddleThumb.DragCompleted += new DragCompletedEventHandler(ReportItemResizingCompleted);
                topMidddleThumb.DragStarted += Thumb_DragStarted;

                bottomMiddleThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
                bottomMiddleThumb.DragCompleted += new DragCompletedEventHandler(ReportItemResizingCompleted);
                bottomMiddleThumb.DragStarted += Thumb_DragStarted;

                leftMiddleThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
                leftMiddleThumb.DragCompleted += new DragCompletedEventHandler(ReportItemResizingCompleted);
                leftMiddleThumb.DragStarted += Thumb_DragStarted;

                rightMiddleThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
                rightMiddleThumb.DragCompleted += new DragCompletedEventHandler(ReportItemResizingCompleted);
                rightMiddleThumb.DragStarted += Thumb_DragStarted;

            
                movingThumb.DragStarted += Thumb_DragStarted;
                movingThumb.DragDelta += movingThumb_Drag;
                // Circles also refresh the edge points and raise CircleMoveFinish when the move
                // grip is released.
                movingThumb.DragCompleted += Thumb_DragCompleted;
                // This handler must stay after Thumb_DragCompleted. It empties reportItemImages,
                // which Thumb_DragCompleted reads to find the circle snapshots; handlers run in
                // subscription order.
                movingThumb.DragCompleted += ReportItemResizingCompleted;
            }
            else if (reportControl.ItemType == DrawingReportItem.Point)
            {
                // Points get only the move grip, which ArrangeOverride positions above the adorned
                // element's top-left corner.
                movingThumb.DragCompleted += ReportItemResizingCompleted;
                movingThumb.DragStarted += Thumb_DragStarted;
                movingThumb.DragDelta += movingThumb_Drag;
            }
            else
            {
                // 创建边角
                BuildAdornerCorner(ref topLeftThumb, Cursors.SizeNWSE);
                // Corner cursors point along the diagonal each grip resizes: NESW for top-right
                // and bottom-left, NWSE for the other two.
                BuildAdornerCorner(ref topRightThumb, Cursors.SizeNESW);
                BuildAdornerCorner(ref bottomLeftThumb, Cursors.SizeNESW);
                BuildAdornerCorner(ref bottomRightThumb, Cursors.SizeNWSE);
                BuildAdornerCorner(ref topMidddleThumb, Cursors.SizeNS);
                BuildAdornerCorner(ref bottomMiddleThumb, Cursors.SizeNS);
                BuildAdornerCorner(ref leftMiddleThumb, Cursors.SizeWE);
                BuildAdornerCorner(ref rightMiddleThumb, Cursors.SizeWE);
                BuildRotateAdornerCorner(ref rotateThumb, Cursors.Hand);

                // The border is built only here, so ArrangeOverride may arrange it only in its
                // default branch.
                border = new Border();
                border.BorderThickness = new Thickness(0);
                // TryFindResource returns null when no resource matches; the cast then yields a
                // null brush and no exception is thrown.
                border.BorderBrush = (Brush)designPanel.TryFindResource("BorderBrushStyle");
                
                visualChildren.Add(border);

                // 添加事件处理
                topLeftThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
                // All eight handles share HandleResize, which tells them apart by comparing sender
                // with each grip field.
                topLeftThumb.DragCompleted += new DragCompletedEventHandler(ReportItemResizingCompleted);
                topLeftThumb.DragStarted += Thumb_DragStarted;
               
                topMidddleThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
                topMidddleThumb.DragCompleted += new DragCompletedEventHandler(ReportItemResizingCompleted);
                topMidddleThumb.DragStarted += Thumb_DragStarted;
              
                topRightThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
                topRightThumb.DragCompleted += new DragCompletedEventHandler(ReportItemResizingCompleted);
                topRightThumb.DragStarted += Thumb_DragStarted;
             
                bottomLeftThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
                bottomLeftThumb.DragCompleted += new DragCompletedEventHandler(ReportItemResizingCompleted);
                bottomLeftThumb.DragStarted += Thumb_DragStarted;

                bottomMiddleThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
                bottomMiddleThumb.DragCompleted += new DragCompletedEventHandler(ReportItemResizingCompleted);
                bottomMiddleThumb.DragStarted += Thumb_DragStarted;
               
                bottomRightThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
                bottomRightThumb.DragCompleted += new DragCompletedEventHandler(ReportItemResizingCompleted);
                bottomRightThumb.DragStarted += Thumb_DragStarted;
              
                // topLeftThumb gets a second DragDelta handler here. Each of its deltas runs
                // HandleResize first and then HandleTopLeftDrag, and both write the same item
                // properties.
                topLeftThumb.DragDelta += new DragDeltaEventHandler(HandleTopLeftDrag);

           
                leftMiddleThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
                leftMiddleThumb.DragCompleted += new DragCompletedEventHandler(ReportItemResizingCompleted);
                leftMiddleThumb.DragStarted += Thumb_DragStarted;
           
                rightMiddleThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
                rightMiddleThumb.DragCompleted += new DragCompletedEventHandler(ReportItemResizingCompleted);
                rightMiddleThumb.DragStarted += Thumb_DragStarted;
              
                // Rotation uses its own start handler and creates no snapshot, so no DragCompleted
                // handler is attached.
                rotateThumb.DragDelta += HandleRotate;
                rotateThumb.DragStarted += RotateThumb_DragStarted;
            
                movingThumb.DragStarted += Thumb_DragStarted;
                // Default items move through HandlemovingThumb, which turns the delta by the
                // item's rotation before clamping it to the body canvas.
                movingThumb.DragDelta += HandlemovingThumb;
                movingThumb.DragCompleted += ReportItemResizingCompleted;
            }
        }
        // UpdateCirclrPixel
        private void UpdateCirclrPixel(double top, double left,
                                                  double width, double height)
        {
            // Converts the bounding box into the four edge midpoints. Example: top 10, left 20,
            // width 100 and height 60 give top (70, 10), bottom (70, 70), left (20, 40) and right
            // (120, 40).
            CircleTopPixel = new Point(left + width / 2, top);

            CircleBottomPixel = new Point(left + width / 2, top + height);

            CircleLeftPixel = new Point(left, top + height / 2);

            CircleRightPixel = new Point(left + width, top + height / 2);

            // The same four points are copied onto the DesignPanel on every call, keeping its
            // properties equal to this adorner's.
            designPanel.CircleTopPixel = CircleTopPixel;
            designPanel.CircleBottomPixel = CircleBottomPixel;
            designPanel.CircleLeftPixel = CircleLeftPixel;
            designPanel.CircleRightPixel = CircleRightPixel;
        }
        // Thumb_DragCompleted
        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {

            // Recomputes edge points from each circle snapshot's ReportItem, which by now holds
            // its moved position. It must run before ReportItemResizingCompleted, which clears
            // reportItemImages.
            foreach (var item in reportItemImages)
            {
                var adorner = item.Value;

                if (adorner.ReportItem.ItemType == DrawingReportItem.Circle)
                {
                    var currentReportItemControl = adorner.ReportItem;
                    UpdateCirclrPixel(currentReportItemControl.ItemTop,
                            currentReportItemControl.ItemLeft,
                            currentReportItemControl.ItemWidth,
                            currentReportItemControl.ItemHeight);
                }

            }


            // Raised once per completed move, even when no circle snapshot was found.
            if (CircleMoveFinish != null)
            {
                CircleMoveFinish(this, null);
            }

        }


        /// <summary>
        /// Forwards end-point drags to the control's own IDrawControl.Rendering, passing this
        /// adorner, the grip being dragged and the mouse position relative to the control; the
        /// control decides which point moves. Items that do not implement IDrawControl ignore the
        /// drag.
        /// </summary>
        private void EndPointThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = (Thumb)sender;
            var locationPos = Mouse.GetPosition(reportControl as IInputElement);

            if (reportControl is IDrawControl measureAngleControl)
            {
                measureAngleControl.Rendering(this, thumb, locationPos);
            }
        }

        private void MovingThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Absolute placement: the new left and top are the mouse position in bodyCanvas minus
            // the grab offset stored by MovingThumb_DragStarted. Example: grabbed at 5,5 inside
            // the control with the mouse now at 105,55 gives left 100 and top 50, so the grabbed
            // spot stays under the cursor.
            Point newMousePoistion = Mouse.GetPosition(this.bodyCanvas);

            double offsetX = newMousePoistion.X - startMousePoistion.X;
            double offsetY = newMousePoistion.Y - startMousePoistion.Y;


            // Only controls that are Canvas instances are moved; for any other control the delta
            // is ignored.
            var uiControl = reportControl as Canvas;
            if (uiControl != null)
            {
                Canvas.SetLeft(uiControl, offsetX);
                Canvas.SetTop(uiControl, offsetY);
            }
        }

        private void MovingThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Stores the grab offset inside the control, not a bodyCanvas position, because
            // MovingThumb_DragDelta subtracts it from a bodyCanvas position to get the new left
            // and top.
            startMousePoistion = Mouse.GetPosition(reportControl as IInputElement);

        }

        // Thumb_DragStarted
        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Move and resize grips are treated differently below. The move grip's snapshot goes
            // onto designCanvas, while a resize snapshot stays in the item's parent.
            var isMovingThumb = sender == movingThumb;

            // Each drag starts from empty maps, discarding any snapshots a previous drag left
            // behind.
            reportControl.IsFocusedItem = false;
            reportItemImages.Clear();
            selectedReportItemsParentInfo.Clear();
            // Relative to bodyCanvas. The corner handlers subtract this from later bodyCanvas
            // positions to get the total drag offset.
            startMousePoistion = Mouse.GetPosition(this.bodyCanvas);

            //根据当前拖动的控件类型，计算重排已选中控件
            #region 
            var otherSelctedItems = designPanel.SelectedDrawingShapeList
               .Where(reportItem => reportItem.Parent != reportControl.Parent)
               .ToList();

            // Selected items whose Parent differs from the dragged item's are deselected and
            // unfocused, leaving only its siblings in the selection. ToList copies them first, so
            // removing from SelectedDrawingShapeList does not change the sequence being
            // enumerated.
            foreach (var item in otherSelctedItems)
            {
                designPanel.SelectedDrawingShapeList.Remove(item);
                item.IsFocusedItem = false;
                item.IsItemSelected = false;
            }
            #endregion

            
            // Snapshots normally go onto the panel's body canvas; if that is null, the item's own
            // parent is used.
            designCanvas = designPanel.bodyCanvas;  
            if (designCanvas == null)
            {
                designCanvas = reportControl.Parent;
            }

 
            if (null != designCanvas)
            {


                var currentReportItemControl = reportControl;

                currentReportItemControl.IsFocusedItem = false;

                // The snapshot records the item's name and geometry at drag start. The handlers
                // compute new geometry as snapshot plus total mouse offset, so small per-event
                // errors do not accumulate.
                var currentAdorner = new ReportItemImageControl();
                currentAdorner.Stretch = System.Windows.Media.Stretch.Fill;
                currentAdorner.ReportItem = currentReportItemControl;
                currentAdorner.ReportItemName = currentReportItemControl.ItemName;
                currentAdorner.ItemHeight = currentReportItemControl.ItemHeight;
                currentAdorner.ItemWidth = currentReportItemControl.ItemWidth;
                currentAdorner.ItemLeft = currentReportItemControl.ItemLeft;
                currentAdorner.ItemTop = currentReportItemControl.ItemTop;

                // These local copies may be normalised below for lines, while the snapshot's Item*
                // values keep the raw, possibly negative, extents.
                double itemHeight = currentReportItemControl.ItemHeight;
                double itemWidth = currentReportItemControl.ItemWidth;
                double itemLeft = currentReportItemControl.ItemLeft;
                double itemTop = currentReportItemControl.ItemTop;

                /* 画线需移到被拖动线条的父级上。因为画线的时候，线的定位是相对绝对，而非相对定位（这点比较特别）,
                              */
                if (currentReportItemControl.ItemType == DrawingReportItem.Line ||
                    currentReportItemControl.ItemType == DrawingReportItem.Measure)
                {
                    // A perfectly horizontal or vertical line has a zero extent, so the stroke
                    // thickness is used instead and the snapshot image keeps a visible size.
                    if (currentReportItemControl.ItemType == DrawingReportItem.Line)
                    {
                        itemHeight = itemHeight == 0 ? (currentReportItemControl as LineControl).InnerLine.StrokeThickness : itemHeight;
                        itemWidth = itemWidth == 0 ? (currentReportItemControl as LineControl).InnerLine.StrokeThickness : itemWidth;
                    }
                    else
                    {
                        itemHeight = itemHeight == 0 ? (currentReportItemControl as MeasureControl).InnerLine.StrokeThickness : itemHeight;
                        itemWidth = itemWidth == 0 ? (currentReportItemControl as MeasureControl).InnerLine.StrokeThickness : itemWidth;
                    }

                    // Negative extents mean the line runs up or left from ItemTop and ItemLeft.
                    // Example: ItemTop 50 and ItemHeight -20 give itemTop 30 and itemHeight 20,
                    // the same span with a positive size.
                    if (itemHeight < 0)
                    {
                        itemTop = currentReportItemControl.ItemTop + currentReportItemControl.ItemHeight;
                        itemHeight = Math.Abs(itemTop - currentReportItemControl.ItemTop);
                    }

                    if (itemWidth < 0)
                    {
                        itemLeft = currentReportItemControl.ItemLeft + currentReportItemControl.ItemWidth;
                        itemWidth = Math.Abs(itemLeft - currentReportItemControl.ItemLeft);
                    }

                    // Sizes below 1, including a stroke thickness under 1, are raised to 1.
                    itemHeight = itemHeight < 1 ? 1 : itemHeight;
                    itemWidth = itemWidth < 1 ? 1 : itemWidth;
                }
                currentAdorner.Height = itemHeight;
                currentAdorner.Width = itemWidth;
                
                // A fresh ReportItemLocationInfo. Further down, its ItemTop and ItemLeft are added
                // to the snapshot position when the move grip is used.
                var S = new ReportItemLocationInfo();
               

                // When the item sits inside another report item and the move grip is used, the
                // snapshot is first added to reportControl.Parent. It is removed again below
                // before going onto designCanvas.
                if (currentReportItemControl.Parent is IReportItemControl || currentReportItemControl.Parent == null)
                {
                    if (isMovingThumb)
                    {
                        reportControl.Parent.Children.Add(currentAdorner);
                    }
                }
               
                // Keys are item names, and a name already present keeps its first entry. A null
                // name skips the location map.
                if (currentAdorner.ReportItemName != null && !selectedReportItemsParentInfo.ContainsKey(currentAdorner.ReportItemName))
                {
                    selectedReportItemsParentInfo.Add(currentAdorner.ReportItemName, S);
                }
                if (!reportItemImages.ContainsKey(currentAdorner.ReportItemName))
                {
                    reportItemImages.Add(currentAdorner.ReportItemName, currentAdorner);
                }
                // Resize: the item is raised to z-index 1 and the snapshot shares its parent, so
                // both use the same coordinates. ReportItemResizingCompleted resets the z-index to
                // 0.
                if (!isMovingThumb)
                {

                    //重新设置为当前激活层
                    Panel.SetZIndex(currentReportItemControl as UIElement, 1);

                    // 添加到代码层
                    reportControl.Parent.Children.Add(currentAdorner);
                }
                else
                {
                    // Move: the snapshot position is offset by S's ItemTop and ItemLeft and
                    // written back to the snapshot before it is placed on designCanvas.
                    itemTop += S.ItemTop;
                    itemLeft += S.ItemLeft;

                    currentAdorner.ItemLeft = itemLeft;
                    currentAdorner.ItemTop = itemTop;

                    if (currentReportItemControl.Parent is IReportItemControl)
                    {
                        reportControl.Parent.Children.Remove(currentAdorner);
                    }
                    designCanvas.Children.Add(currentAdorner);

                }
                // Positions the snapshot with the possibly normalised values, so a line with a
                // negative extent is placed at the true top-left of its span.
                Canvas.SetTop(currentAdorner, itemTop);
                Canvas.SetLeft(currentAdorner, itemLeft);
            }

            // Rotation state is captured for HandlemovingThumb, and angle is converted to radians;
            // for example, 90 degrees becomes π/2.
            UIElement _adornedElement = reportControl as UIElement;
            transformOrigin = _adornedElement.RenderTransformOrigin;
            rotateTransform = _adornedElement.RenderTransform as RotateTransform;
            if (rotateTransform != null)
            {
                angle = rotateTransform.Angle * Math.PI / 180.0;
            }
            else
            {
                angle = 0;
            }

        }
        private void HandlemovingThumb(object sender, DragDeltaEventArgs e)
        {
            // The delta is rotated by the item's RotateTransform before it is added. For example,
            // (10, 0) under a 90-degree rotation about (0, 0) becomes (0, 10).
            Point dragDelta = new Point(e.HorizontalChange, e.VerticalChange);

            if (rotateTransform != null)
            {
                dragDelta = rotateTransform.Transform(dragDelta);
            }
            // Clamping keeps the item inside bodyCanvas, with left held in [0, ActualWidth -
            // ItemWidth]. Example: a canvas 500 wide, an item 100 wide, ItemLeft 390 and a delta
            // of 30 give min(420, 400) = 400. If the item is wider than the canvas, the bound is
            // negative and Math.Max pins left to 0.
            double maxWidth = bodyCanvas.ActualWidth - reportControl.ItemWidth;
            double maxHeight = bodyCanvas.ActualHeight - reportControl.ItemHeight;
            reportControl.ItemLeft = Math.Max(Math.Min(reportControl.ItemLeft + dragDelta.X, maxWidth), 0);
            reportControl.ItemTop = Math.Max(Math.Min(reportControl.ItemTop + dragDelta.Y, maxHeight), 0);

        }
        private void movingThumb_Drag(object sender, DragDeltaEventArgs e)
        {
            // Used for lines, measures, polygons, circles and points. Each delta is added to the
            // current position, clamped to [0, bodyCanvas.Width - size] and written back; here the
            // bound is Width, not ActualWidth.
            var currentItemControl = reportControl;
            var currentImageAdorner = currentItemControl as ReportItemImageControl;
            double maxWidth = bodyCanvas.Width - currentItemControl.ItemWidth;
            double maxHeight = bodyCanvas.Height - currentItemControl.ItemHeight;
            var itemLeft = Math.Max(Math.Min(currentItemControl.ItemLeft + e.HorizontalChange, maxWidth), 0);
            var itemTop = Math.Max(Math.Min(currentItemControl.ItemTop + e.VerticalChange, maxHeight), 0);

            // Despite the names, itemHeight holds the new top and itemWidth the new left.
            var itemHeight = itemTop;
            var itemWidth = itemLeft;

            if (currentItemControl.ItemType == DrawingReportItem.Line ||
                currentItemControl.ItemType == DrawingReportItem.Measure)
            {

                currentItemControl.ItemTop = itemHeight;
                currentItemControl.ItemLeft = itemWidth;
                currentItemControl.ItemWidth = currentItemControl.ItemWidth;
                currentItemControl.ItemHeight = currentItemControl.ItemHeight;
            }
            else
            {
                currentItemControl.ItemWidth = currentItemControl.ItemWidth;
                currentItemControl.ItemHeight = currentItemControl.ItemHeight;
                currentItemControl.ItemTop = itemHeight;
                currentItemControl.ItemLeft = itemWidth;
            }
            // Re-running arrange keeps grips that ArrangeOverride places from item coordinates,
            // such as a line's end grips, in step with the move.
            ArrangeAdorner(currentItemControl);
            movingThumb.Cursor = Cursors.SizeAll;

        }
        private void movingThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Commits each snapshot: its Canvas position becomes the item's ItemTop and ItemLeft,
            // and its recorded Item* sizes become the item's sizes.
            foreach (var item in reportItemImages)
            {
                var adorner = item.Value;
                UIElement AdornedElement = adorner;
                double top = Canvas.GetTop(AdornedElement);
                double left = Canvas.GetLeft(AdornedElement);

                if (adorner.ReportItem.ItemType == DrawingReportItem.Line ||
                    adorner.ReportItem.ItemType == DrawingReportItem.Measure)
                {
                    // For a line with a negative extent, the snapshot sits at the line's far end,
                    // so adding the positive image size moves back to the start point. Example:
                    // snapshot top 30, image height 20 and ItemHeight -20 give ItemTop 50.
                    if (adorner.ItemHeight < 0)
                    {
                        top += adorner.Height;
                    }
                    if (adorner.ItemWidth < 0)
                    {                        
                        left += adorner.Width;
                    }

                    adorner.ReportItem.ItemTop = top;
                    adorner.ReportItem.ItemLeft = left;
                    {
                        adorner.ReportItem.ItemWidth = adorner.ItemWidth;
                        adorner.ReportItem.ItemHeight = adorner.ItemHeight;

                    }
                }

                else
                {
                    adorner.ReportItem.ItemWidth = adorner.ItemWidth;
                    adorner.ReportItem.ItemHeight = adorner.ItemHeight;
                    adorner.ReportItem.ItemTop = top;
                    adorner.ReportItem.ItemLeft = left;
                }

                // Rearranges the item's adorner so its grips land on the committed geometry.
                ArrangeAdorner(adorner.ReportItem);


            }
        }
        private void HandleResize(object sender, DragDeltaEventArgs e)
        {
            // Bounds come from the body canvas's explicit size, falling back to the panel's actual
            // size when that size is 0.
            double maxWidth = (designPanel.bodyCanvas.Width == 0 ? designPanel.ActualWidth : designPanel.bodyCanvas.Width);
            double maxHeight = designPanel.bodyCanvas.Height == 0 ? designPanel.ActualHeight : designPanel.bodyCanvas.Height;

            double maxAvalWidth = maxWidth;
            double maxAvalHeight = maxHeight;

            // A zero result means the dimension was not changed by this grip. Side grips leave the
            // other dimension at 0, so the writes below skip it.
            double minWidth = 0;
            double minHeight = 0;

            double itemheight = 0;
            double itemWidth = 0;

            double itemTop = 0;
            double itemLeft = 0;
            // Corners change both sizes by the delta and shift the position by half of it, keeping
            // the box centre fixed. Example: 100×80 at (20, 30) with a top-left delta of (10, 10)
            // gives 90×70 at (25, 35), and the centre stays at (70, 70).
            if (sender == topLeftThumb)
            {
                itemheight = reportControl.ItemHeight - e.VerticalChange;
                itemWidth = reportControl.ItemWidth - e.HorizontalChange;
                itemTop = reportControl.ItemTop + (e.VerticalChange ) / 2;
                itemLeft = reportControl.ItemLeft + (e.HorizontalChange ) / 2;
            }
            else if (sender == topMidddleThumb)
            {
                // A circle with the panel's IsRecCenter set changes width and height by the same
                // vertical delta and shifts both coordinates by half of it, so a circle with equal
                // sides stays round and centred.
                if (reportControl.ItemType == DrawingReportItem.Circle && designPanel.IsRecCenter)
                {
                    itemheight = reportControl.ItemHeight - e.VerticalChange;
                    itemWidth = reportControl.ItemWidth - e.VerticalChange;
                    itemTop = reportControl.ItemTop + (e.VerticalChange ) / 2;
                    itemLeft = reportControl.ItemLeft + (e.VerticalChange ) / 2;

                }
                else
                {
                    itemheight = reportControl.ItemHeight - e.VerticalChange;

                    // With DrawInConcurrency the top moves by half the delta, so the shape grows
                    // about its centre; without it the top follows the full delta and the bottom
                    // edge stays put. Example: top 50, height 100 and delta -10 give height 110
                    // and top 45 or 40 respectively.
                    itemTop = designPanel.DrawInConcurrency ? reportControl.ItemTop + (e.VerticalChange ) / 2 : (reportControl.ItemTop + e.VerticalChange) ;
                }
            }
            else if (sender == topRightThumb)
            {
                itemheight = reportControl.ItemHeight - e.VerticalChange;
                itemWidth = reportControl.ItemWidth + e.HorizontalChange;
                itemTop = reportControl.ItemTop + (e.VerticalChange ) / 2;
                itemLeft = reportControl.ItemLeft - (e.HorizontalChange ) / 2;
            }
            else if (sender == bottomLeftThumb)
            {
                itemheight = reportControl.ItemHeight + e.VerticalChange;
                itemWidth = reportControl.ItemWidth - e.HorizontalChange;
                itemTop = reportControl.ItemTop - (e.VerticalChange ) / 2;
                itemLeft = reportControl.ItemLeft + (e.HorizontalChange ) / 2;
            }
            else if (sender == bottomMiddleThumb)
            {
                if (reportControl.ItemType == DrawingReportItem.Circle && designPanel.IsRecCenter)
                {
                    itemheight = reportControl.ItemHeight + e.VerticalChange;
                    itemWidth = reportControl.ItemWidth + e.VerticalChange;
                    itemTop = reportControl.ItemTop - (e.VerticalChange ) / 2;
                    itemLeft = reportControl.ItemLeft - (e.VerticalChange ) / 2;
                }
                else
                {
                    itemheight = reportControl.ItemHeight + e.VerticalChange;
                    // Without DrawInConcurrency the top is kept, so only the bottom edge moves.
                    itemTop = designPanel.DrawInConcurrency ? reportControl.ItemTop - (e.VerticalChange ) / 2 : reportControl.ItemTop;
                }
            }
            else if (sender == bottomRightThumb)
            {
                itemheight = reportControl.ItemHeight + e.VerticalChange;
                itemWidth = reportControl.ItemWidth + e.HorizontalChange;
                itemTop = reportControl.ItemTop - (e.VerticalChange ) / 2;
                itemLeft = reportControl.ItemLeft - (e.HorizontalChange ) / 2;
            }
            else if (sender == leftMiddleThumb)
            {
                if (reportControl.ItemType == DrawingReportItem.Circle && designPanel.IsRecCenter)
                {
                    itemheight = reportControl.ItemHeight - e.HorizontalChange;
                    itemWidth = reportControl.ItemWidth - e.HorizontalChange;
                    itemTop = reportControl.ItemTop + (e.HorizontalChange ) / 2;
                    itemLeft = reportControl.ItemLeft + (e.HorizontalChange ) / 2;
                }
                else
                {
                    itemWidth = reportControl.ItemWidth - e.HorizontalChange;
                    // Same rule as the top grip on the horizontal axis: a half-delta shift for a
                    // centred change, and the full delta otherwise so the right edge stays put.
                    itemLeft = designPanel.DrawInConcurrency ? reportControl.ItemLeft + (e.HorizontalChange ) / 2 : (reportControl.ItemLeft + e.HorizontalChange);
                }
            }
            else if (sender == rightMiddleThumb)
            {
                if (reportControl.ItemType == DrawingReportItem.Circle && designPanel.IsRecCenter)
                {
                    itemheight = reportControl.ItemHeight + e.HorizontalChange;
                    itemWidth = reportControl.ItemWidth + e.HorizontalChange;
                    itemTop = reportControl.ItemTop - (e.HorizontalChange ) / 2;
                    itemLeft = reportControl.ItemLeft - (e.HorizontalChange ) / 2;
                }
                else
                {
                    itemWidth = reportControl.ItemWidth + e.HorizontalChange;
                    itemLeft = designPanel.DrawInConcurrency ? reportControl.ItemLeft - (e.HorizontalChange ) / 2 : reportControl.ItemLeft;
                }
            }

            // A result below the minimum sets height to 0 and moves top by half the delta. Above
            // the maximum, height is capped and top is set to (maxHeight - maxAvalHeight) / 2,
            // which is 0 because both bounds are equal here.
            if (itemheight != 0)
            {
                reportControl.ItemHeight = itemheight < minHeight ? minHeight : (itemheight > maxAvalHeight ? maxAvalHeight : itemheight);
                reportControl.ItemTop = itemheight < minHeight ? reportControl.ItemTop + e.VerticalChange / 2 : (itemheight > maxAvalHeight ? (maxHeight - maxAvalHeight) / 2 : itemTop);
            }


            // Width uses the same clamping as height, with the horizontal delta.
            if (itemWidth != 0)
            {
                reportControl.ItemWidth = itemWidth < minWidth ? minWidth : (itemWidth > maxAvalWidth ? maxAvalWidth : itemWidth);
                reportControl.ItemLeft = itemWidth < minWidth ? reportControl.ItemLeft + e.HorizontalChange / 2 : (itemWidth > maxAvalWidth ? (maxWidth - maxAvalWidth) / 2 : itemLeft);
            }

            // For circles, the edge points are refreshed on every delta, so anything reading them
            // follows the resize live.
            if (reportControl.ItemType == DrawingReportItem.Circle)
            {
                UpdateCirclrPixel(reportControl.ItemTop,
                      reportControl.ItemLeft, reportControl.ItemWidth, reportControl.ItemHeight);
            }
            // Marking the routed event handled stops it bubbling, so containing elements do not
            // also process this drag delta.
            e.Handled = true;

            // For the item with this literal name, the resulting size is also copied to the
            // panel's CenterRecWidth and CenterRecHeight.
            if (reportControl.ItemName == "b0")
            {
                designPanel.CenterRecWidth = reportControl.ItemWidth;
                designPanel.CenterRecHeight = reportControl.ItemHeight;
            }
        }
        private void RotateThumb_DragStarted(object sender, DragStartedEventArgs args)
        {
            UIElement _adornedElement = reportControl as UIElement;
            // The pivot is computed from item coordinates, so the mouse is read in the same
            // bodyCanvas space.
            centerPoint = new Point(reportControl.ItemLeft + reportControl.ItemWidth / 2, reportControl.ItemTop + reportControl.ItemHeight / 2);
            Point startPoint = Mouse.GetPosition(this.bodyCanvas);
            startVector = Point.Subtract(startPoint, centerPoint);

            rotateTransform = _adornedElement.RenderTransform as RotateTransform;
            // An item without a RotateTransform, including one with any other RenderTransform,
            // gets a fresh zero-angle RotateTransform. HandleRotate finds it by reading
            // RenderTransform again, and the rotateTransform field stays null in that case.
            if (rotateTransform == null)
            {
                _adornedElement.RenderTransform = new RotateTransform(0);
                initialAngle = 0;
            }
            else
            {
                initialAngle = rotateTransform.Angle;

            }
        }

        private void HandleRotate(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs args)
        {

            UIElement _adornedElement = reportControl as UIElement;
            Point newVPoistion = Mouse.GetPosition(this.bodyCanvas);

            Vector currentVector = Point.Subtract(newVPoistion, centerPoint);

            // AngleBetween gives signed degrees from startVector to currentVector. Example: a
            // start of (10, 0) and a current vector of (0, 10) give 90, so with initialAngle 30
            // the item ends at 120. The drag angle is rounded to whole degrees first.
            double angle = Vector.AngleBetween(startVector, currentVector);

            RotateTransform rotateTransform = _adornedElement.RenderTransform as RotateTransform;

            rotateTransform.Angle = initialAngle + Math.Round(angle, 0);
            // The angle is also stored on the item, so it is available apart from the render
            // transform.
            reportControl.Angle = rotateTransform.Angle;
            _adornedElement.InvalidateMeasure();



        }

        private void ReportItemResizingCompleted(object sender, DragCompletedEventArgs e)
        {

            // Snapshots are removed only when a drag start resolved a canvas. Each one is detached
            // from whichever Canvas it was added to, which differs for move and resize.
            if (null != designCanvas)
            {
                foreach (var item in reportItemImages)
                {
                    var dragAdonor = item.Value;
                    FrameworkElement dragAdonorElement = dragAdonor;
                    (dragAdonorElement.Parent as System.Windows.Controls.Canvas).Children.Remove(dragAdonorElement);
                }

                selectedReportItemsParentInfo.Clear();
                reportItemImages.Clear();
            }

            // Every selected item returns to z-index 0, undoing the raise made for resizing.
            foreach(var item in designPanel.SelectedDrawingShapeList)
            {
                //unfocus
                Panel.SetZIndex(item as UIElement, 0);
            }
        }

        #region Visual Tree的help methods

        /// <summary>
        /// The grips and the border live in visualChildren; these overrides expose them so WPF
        /// renders and hit-tests them as children of the adorner.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return visualChildren.Count;
            }
        }
        /// <summary>
        /// Valid indexes run from 0 to VisualChildrenCount - 1 and follow the order in which the
        /// grips were added.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return visualChildren[index];
        }
        private void HandleBottomRight(object sender, DragDeltaEventArgs args)
        {

            // Used for the second end point of a line or measure.
            Thumb thumb = sender as Thumb;
            if (thumb == null) return;


            Point newMousePoistion = Mouse.GetPosition(this.bodyCanvas);

            EnforceSize(this.AdornedElement as FrameworkElement);
            // Total offset since drag start, not the per-event change. It is added to the snapshot
            // size so the end point tracks the mouse exactly.
            double height = newMousePoistion.Y - startMousePoistion.Y;
            double width = newMousePoistion.X - startMousePoistion.X;

            IReportItemControl currentReportItemControl = this.reportControl;

            FrameworkElement adornedElement = currentReportItemControl as FrameworkElement;
            EnforceSize(adornedElement);
            var currentImageAdorner = reportItemImages[currentReportItemControl.ItemName];

            double itemWidth = 0, itemHeight = 0;
            if (currentReportItemControl is LineControl || currentReportItemControl is MeasureControl)
            {
                itemWidth = currentImageAdorner.ItemWidth + width;
                itemHeight = currentImageAdorner.ItemHeight + height;
                // When the mouse leaves bodyCanvas, the offset is cut at the canvas edge so the
                // end point cannot be dragged outside. Example: start x 400, canvas 450 wide and
                // mouse at 480 give width = snapshot width + 50.
                if (newMousePoistion.X > bodyCanvas.ActualWidth)
                    itemWidth = currentImageAdorner.ItemWidth + bodyCanvas.ActualWidth - startMousePoistion.X;
                if (newMousePoistion.Y > bodyCanvas.ActualHeight)
                    itemHeight = currentImageAdorner.ItemHeight + bodyCanvas.ActualHeight - startMousePoistion.Y;
                if (newMousePoistion.Y < 0)
                    itemHeight = currentImageAdorner.ItemHeight - startMousePoistion.Y;
                if (newMousePoistion.X < 0)
                    itemWidth = currentImageAdorner.ItemWidth - startMousePoistion.X;

                currentReportItemControl.ItemHeight = itemHeight;
                // A positive extent becomes the element's size; otherwise the element size falls
                // back to ItemTop or ItemLeft.
                adornedElement.Height = currentReportItemControl.ItemHeight > 0 ? currentReportItemControl.ItemHeight : currentReportItemControl.ItemTop;
                currentReportItemControl.ItemWidth = itemWidth;
                adornedElement.Width = currentReportItemControl.ItemWidth > 0 ? currentReportItemControl.ItemWidth : currentReportItemControl.ItemLeft;
                ArrangeAdorner(currentReportItemControl);
            }
            else
            {
                // Other items keep at least the grip's desired size, so they cannot be collapsed
                // below one grip.
                itemWidth = Math.Max(currentImageAdorner.ItemWidth + width, thumb.DesiredSize.Width);
                itemHeight = Math.Max(currentImageAdorner.ItemHeight + height, thumb.DesiredSize.Height);
                if (newMousePoistion.X > bodyCanvas.ActualWidth)
                    itemWidth = Math.Max(currentImageAdorner.ItemWidth + bodyCanvas.ActualWidth - startMousePoistion.X,thumb.DesiredSize.Width);
                if (newMousePoistion.Y > bodyCanvas.ActualHeight)
                    itemHeight = Math.Max(currentImageAdorner.ItemHeight + bodyCanvas.ActualHeight - startMousePoistion.Y,thumb.DesiredSize.Height);

                adornedElement.Width = itemWidth;
                adornedElement.Height = itemHeight;
            }
        }
        /// <summary>
        /// Left edge for each selected item. The circle branch keeps the shape square: moving the
        /// left edge by width moves top by the same amount and shrinks the side by twice it.
        /// Example: a snapshot of 100 at (50, 50) dragged 10 right gives 80 at (60, 60), with the
        /// centre fixed at (100, 100).
        /// </summary>
        private void HandleLeftMiddleDrag(object sender, DragDeltaEventArgs args)
        {
            Thumb thumb = sender as Thumb;
            if (thumb == null) return;

            EnforceSize(AdornedElement as FrameworkElement);

            var newMousePoistion = Mouse.GetPosition(this.bodyCanvas);

            double width = newMousePoistion.X - startMousePoistion.X;//变化的宽度


            // Applies the same offset to each selected item, looking up that item's snapshot by
            // name.
            foreach (var item in designPanel.SelectedDrawingShapeList)
            {
                UIElement selectedElement = item as UIElement;
                reportControl.IsFocusedItem = false;
                FrameworkElement element = selectedElement as FrameworkElement;
                EnforceSize(element);
                var currentImageAdorner = reportItemImages[item.ItemName];



                double itemLeft = currentImageAdorner.ItemLeft + width;
                double itemWidth = currentImageAdorner.ItemWidth - width;

                // Changes apply only while the new left is positive, differs from the current left
                // and the width stays wider than the grip.
                if (itemLeft != item.ItemLeft && itemLeft > 0 && itemWidth > thumb.DesiredSize.Width)
                {
                    if (item.ItemType != DrawingReportItem.Circle)
                    {
                        item.ItemLeft = itemLeft;
                        item.ItemWidth = itemWidth;

                        if (item.ItemType == DrawingReportItem.Line ||
                            item.ItemType == DrawingReportItem.Measure)
                        {
                            ArrangeAdorner(item);
                        }
                    }
                    else
                    {
                        // The square is resized only while it stays inside bodyCanvas and larger
                        // than 5 units.
                        if ((currentImageAdorner.ItemTop + width > 0)
                            && (currentImageAdorner.ItemHeight - 2 * width > 5) &&
                            (currentImageAdorner.ItemTop + width + currentImageAdorner.ItemHeight - 2 * width < bodyCanvas.ActualHeight)
                            && (itemLeft + currentImageAdorner.ItemHeight - 2 * width < bodyCanvas.ActualWidth))
                        {
                            item.ItemTop = currentImageAdorner.ItemTop + width;
                            item.ItemLeft = itemLeft;
                            item.ItemHeight = currentImageAdorner.ItemHeight - 2 * width;
                            item.ItemWidth = item.ItemHeight;
                        }
                    }
                }
            }
        }
        private void HandleRightMiddle(object sender, DragDeltaEventArgs args)
        {
            EnforceSize(this.AdornedElement as FrameworkElement);

            // Both are mouse x positions in bodyCanvas: the raw position for the edge test and the
            // offset since drag start for the size.
            var maxLeft = Mouse.GetPosition(this.bodyCanvas).X;
            var currentLeft = Mouse.GetPosition(this.bodyCanvas).X - startMousePoistion.X;

            foreach (var item in designPanel.SelectedDrawingShapeList)
            {
                UIElement selectedElement = item as UIElement;
                reportControl.IsFocusedItem = false;
                FrameworkElement element = selectedElement as FrameworkElement;
                Thumb thumb = sender as Thumb;
                var currentImageAdorner = reportItemImages[item.ItemName];

                // The new width is the snapshot width plus the offset, never below the grip's
                // desired width; beyond the canvas edge, the offset is cut at the edge.
                double foo = Math.Max(currentImageAdorner.ItemWidth + currentLeft, (thumb as Thumb).DesiredSize.Width);

                if (maxLeft > bodyCanvas.ActualWidth)
                {
                    foo = Math.Max(currentImageAdorner.ItemWidth
                        + bodyCanvas.ActualWidth - startMousePoistion.X, thumb.DesiredSize.Width);
                }

                if (item.ItemType != DrawingReportItem.Circle)
                {
                    element.Width = foo;

                    if (item.ItemType == DrawingReportItem.Line ||
                        item.ItemType == DrawingReportItem.Measure)
                    {
                        ArrangeAdorner(item);
                    }
                }
                else
                {
                    // For a circle, the offset grows the side by twice its value and moves top and
                    // left back by it, keeping the centre. The change applies only while the
                    // result stays inside the canvas and above 5 units.
                    if ((currentImageAdorner.ItemLeft - currentLeft > 0)
                        && (currentImageAdorner.ItemTop - currentLeft > 0)
                        && (currentImageAdorner.ItemHeight + 2 * currentLeft > 5) &&
                        (currentImageAdorner.ItemTop - currentLeft + currentImageAdorner.ItemHeight + 2 * currentLeft < bodyCanvas.ActualHeight)
                        && (currentImageAdorner.ItemLeft - currentLeft + currentImageAdorner.ItemHeight + 2 * currentLeft < bodyCanvas.ActualWidth))
                    {
                        item.ItemTop = currentImageAdorner.ItemTop - currentLeft;
                        item.ItemLeft = currentImageAdorner.ItemLeft - currentLeft;
                        item.ItemHeight = currentImageAdorner.ItemHeight + 2 * currentLeft;
                        item.ItemWidth = item.ItemHeight;
                    }
                }

            }
        }
        private void HandleTopRight(object sender, DragDeltaEventArgs args)
        {
            // Top-right corner for each selected item: top and height follow the vertical offset
            // with the bottom fixed, and width follows the horizontal offset with the left fixed.
            Thumb thumb = sender as Thumb;
            if (thumb == null) return;

            EnforceSize(this.AdornedElement as FrameworkElement);

            Point newMousePoistion = Mouse.GetPosition(this.bodyCanvas);

            //循环已选中的控件，计算下一步操作
            double height = newMousePoistion.Y - startMousePoistion.Y;
            double width = newMousePoistion.X - startMousePoistion.X;

            foreach (var item in designPanel.SelectedDrawingShapeList)
            {
                UIElement selectedElement = item as UIElement;
                reportControl.IsFocusedItem = false;
                FrameworkElement element = selectedElement as FrameworkElement;

                EnforceSize(element);
                var currentImageAdorner = reportItemImages[item.ItemName];

                double itemTop = currentImageAdorner.ItemTop + height;
                double itemWidth = currentImageAdorner.ItemWidth + width;
                double itemHeight = currentImageAdorner.ItemHeight - height;

                if(newMousePoistion.X > bodyCanvas.ActualWidth)
                {
                    itemWidth = currentImageAdorner.ItemWidth + bodyCanvas.ActualWidth - startMousePoistion.X;
                }

                // Width and the vertical change are checked separately, so one axis can update
                // while the other is held at its limit.
                if (itemWidth > thumb.DesiredSize.Width)
                {
                    item.ItemWidth = itemWidth;
                }
                if (itemTop != item.ItemTop && itemTop > 0 && itemHeight > thumb.DesiredSize.Height)
                {
                    item.ItemTop = itemTop;
                    item.ItemHeight = itemHeight;
                }

                if (item.ItemType == DrawingReportItem.Line ||
                    item.ItemType == DrawingReportItem.Measure)
                {
                    ArrangeAdorner(item);
                }
            }
        }

        /// <summary>
        /// Recursive check on rectangles. A rectangle without report-item children gives true, and
        /// a non-rectangle gives false. Only the first report-item child is examined: if it is a
        /// rectangle, the answer is that child's result, otherwise false.
        /// </summary>
        bool CanDrop(IReportItemControl reportItem)
        {
            if (reportItem.ItemType == DrawingReportItem.Rectangle)
            {
                var rect = reportItem as RectangleControl;
                var children = rect.Children.OfType<IReportItemControl>();
                foreach (var child in children)
                {
                    if (child.ItemType == DrawingReportItem.Rectangle)
                    {
                        return CanDrop(child);
                    }
                    else
                        return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Coordinates are relative to the adorned element's top-left, so for box shapes the
            // grips are centred on its corners and edge midpoints.
            double desiredWidth = AdornedElement.DesiredSize.Width;
            double desiredHeight = AdornedElement.DesiredSize.Height;

            var control = AdornedElement as IReportItemControl;
            if (control.ItemType == DrawingReportItem.Line)
            {
                // Line grips are 10×10 squares offset by (-8, -4) from the inner line's end
                // points, so they follow the line's geometry rather than its bounding box.
                topLeftThumb.Arrange(new Rect((control as LineControl).InnerLine.X1 - 8,
                            (control as LineControl).InnerLine.Y1 - 4, 10, 10));
                bottomRightThumb.Arrange(new Rect((control as LineControl).InnerLine.X2 - 8,
                        (control as LineControl).InnerLine.Y2 - 4, 10, 10));
                // The move grip for lines sits one fifteenth of the way into the item box.
                // Example: ItemLeft 40 and ItemWidth 150 place its left at 50.
                movingThumb.Arrange(new Rect(control.ItemLeft + (control.ItemWidth / 15),
                    control.ItemTop + (control.ItemHeight / 15),
                    20, 20));
            }
            else if (control.ItemType == DrawingReportItem.Measure)
            {
                topLeftThumb.Arrange(new Rect((control as MeasureControl).InnerLine.X1 - 8,
                            (control as MeasureControl).InnerLine.Y1 - 4, 10, 10));
                bottomRightThumb.Arrange(new Rect((control as MeasureControl).InnerLine.X2 - 8,
                        (control as MeasureControl).InnerLine.Y2 - 4, 10, 10));
                movingThumb.Arrange(new Rect(control.ItemLeft + (control.ItemWidth / 15),
                        control.ItemTop + (control.ItemHeight / 15),
                        20, 20));
            }
            else if (control.ItemType == DrawingReportItem.Circle)
            {
                // Circle grips are centred on the four edge midpoints of the desired size.
                leftMiddleThumb.Arrange(new Rect(-leftMiddleThumb.Width / 2,
                         (desiredHeight - leftMiddleThumb.Height) / 2, leftMiddleThumb.Width, leftMiddleThumb.Height));
                topMidddleThumb.Arrange(new Rect((desiredWidth - topMidddleThumb.Width) / 2, -topMidddleThumb.Height / 2,
                        topMidddleThumb.Width, topMidddleThumb.Height));
                bottomMiddleThumb.Arrange(new Rect((desiredWidth - bottomMiddleThumb.Width) / 2,
                               desiredHeight - bottomMiddleThumb.Height / 2, bottomMiddleThumb.Width, bottomMiddleThumb.Height));
                rightMiddleThumb.Arrange(new Rect(desiredWidth - rightMiddleThumb.Width / 2,
                        (desiredHeight - rightMiddleThumb.Height) / 2, rightMiddleThumb.Width, rightMiddleThumb.Height));

                // The move grip is centred on the left edge, with its bottom 4 units above the top
                // edge.
                movingThumb.Arrange(new Rect(-movingThumb.Width / 2, -movingThumb.Height - 4,
                        movingThumb.Width, movingThumb.Height));
            }
            else if (control.ItemType == DrawingReportItem.Point)
            {
                movingThumb.Arrange(new Rect(-movingThumb.Width / 2,
                        -movingThumb.Height - 4, movingThumb.Width, movingThumb.Height));
            }
            else if (control.ItemType == DrawingReportItem.Polygon)
            {
                movingThumb.Arrange(new Rect(-movingThumb.Width / 2, -movingThumb.Height - 4,
                    movingThumb.Width, movingThumb.Height));
            }
            else if (control.ItemType == DrawingReportItem.MeasureAngle)
            {
                var measureAngleControl = control as MeasureAngleControl;

                // Angle and H-shape measures place the move grip from item coordinates and centre
                // each end-point grip on its region point.
                SetMovingThumbsArrange(control.ItemLeft, control.ItemTop);
                SetThumbsArrange(measureAngleControl.Region.PointList);
            }
            else if (control.ItemType == DrawingReportItem.MeasureHShape)
            {
                var measureAngleControl = control as MeasureHShapeControl;

                SetMovingThumbsArrange(control.ItemLeft, control.ItemTop);
                SetThumbsArrange(measureAngleControl.Region.EndPoints);
            }
            else
            {

                // Default box: the border covers the element, and each corner and edge midpoint
                // gets a grip centred on it. Example: a desired size of 100×60 with 8-unit grips
                // puts bottomRightThumb at (96, 56).
                border.Arrange(new Rect(0, 0, desiredWidth, desiredHeight));
                topLeftThumb.Arrange(new Rect(-topLeftThumb.Width / 2, -topLeftThumb.Height / 2,
                        topLeftThumb.Width, topLeftThumb.Height));
                leftMiddleThumb.Arrange(new Rect(-leftMiddleThumb.Width / 2,
                         (desiredHeight - leftMiddleThumb.Height) / 2, leftMiddleThumb.Width, leftMiddleThumb.Height));
                bottomLeftThumb.Arrange(new Rect(-bottomLeftThumb.Width / 2,
                      desiredHeight - bottomLeftThumb.Height / 2, bottomLeftThumb.Width, bottomLeftThumb.Height));
                topMidddleThumb.Arrange(new Rect((desiredWidth - topMidddleThumb.Width) / 2, -topMidddleThumb.Height / 2,
                        topMidddleThumb.Width, topMidddleThumb.Height));
                topRightThumb.Arrange(new Rect(desiredWidth - topRightThumb.Width / 2,
                         -topRightThumb.Height / 2, topRightThumb.Width, topRightThumb.Height));
                rightMiddleThumb.Arrange(new Rect(desiredWidth - rightMiddleThumb.Width / 2,
                        (desiredHeight - rightMiddleThumb.Height) / 2, rightMiddleThumb.Width, rightMiddleThumb.Height));
                bottomRightThumb.Arrange(new Rect(desiredWidth - bottomRightThumb.Width / 2,
                           desiredHeight - bottomRightThumb.Height / 2, bottomRightThumb.Width, bottomRightThumb.Height));
                bottomMiddleThumb.Arrange(new Rect((desiredWidth - bottomMiddleThumb.Width) / 2,
                               desiredHeight - bottomMiddleThumb.Height / 2, bottomMiddleThumb.Width, bottomMiddleThumb.Height));
                // The rotate grip is centred above the top edge, 4 units clear of the top-middle thumb.
                rotateThumb.Arrange(new Rect((desiredWidth - rotateThumb.Width) / 2,
                        -topMidddleThumb.Height / 2 - 4 - rotateThumb.Height, rotateThumb.Width, rotateThumb.Height));

                movingThumb.Arrange(new Rect(-movingThumb.Width / 2, -movingThumb.Height - 4,
                        movingThumb.Width, movingThumb.Height));

            }

            // Returns finalSize unchanged; placing the grips does not alter the adorner's own
            // size.
            return finalSize;
        }

        public void SetMovingThumbsArrange(double itemLeft, double itemTop)
        {
            // Puts the grip's bottom-right corner 4 units up and to the left of (itemLeft,
            // itemTop). Example: an 18-unit grip at item (100, 50) gives the rect (78, 28, 18,
            // 18).
            int offset = 4;
            movingThumb.Arrange(new Rect(itemLeft - movingThumb.Width - offset,
                        itemTop - movingThumb.Height - offset, movingThumb.Width, movingThumb.Height));
        }

        public void SetThumbsArrange(List<System.Windows.Point> endPoints)
        {
            // All end-point grips share the first grip's size. Enumerable.First throws on an empty
            // Thumbs list, and endPoints needs at least Thumbs.Count entries.
            var width = Thumbs.First().Width;
            var height = Thumbs.First().Height;

            double halfWidth = width / 2;
            double halfHeight = height / 2;

            for (int i = 0; i < Thumbs.Count; i++)
            {
                Point point = endPoints[i];

                // Each grip is centred on its point.
                Thumbs[i].Arrange(new Rect(point.X - halfWidth, point.Y - halfHeight, width, height));
            }
        }

        // 处理 thumb1 拖动
        private void HandleTopLeftDrag(object sender, DragDeltaEventArgs args)
        {
            // First end point of a line or measure, or the top-left corner of a box item; for a
            // box item, HandleResize has already run for the same delta.
            Thumb thumb = sender as Thumb;
            if (thumb == null) return;

            EnforceSize(this.AdornedElement as FrameworkElement);

            Point newMousePoistion = Mouse.GetPosition(this.bodyCanvas);

            // Offset since drag start in bodyCanvas coordinates, added to the snapshot position
            // rather than the current one.
            double height = newMousePoistion.Y - startMousePoistion.Y;
            double width = newMousePoistion.X - startMousePoistion.X;

            var currentReportItemControl = this.reportControl;

            FrameworkElement adornedElement = currentReportItemControl as FrameworkElement;
            EnforceSize(adornedElement);
            var currentImageAdorner = reportItemImages[currentReportItemControl.ItemName];

            double itemLeft = currentImageAdorner.ItemLeft + width;
            double itemTop = currentImageAdorner.ItemTop + height;

            if (currentReportItemControl.ItemType == DrawingReportItem.Line ||
                currentReportItemControl.ItemType == DrawingReportItem.Measure)
            {
                // Outside the canvas, the offset is cut at the edge. The right or bottom edge uses
                // ActualWidth or ActualHeight, and the left or top edge uses 0, giving snapshot
                // minus start position.
                if (newMousePoistion.X > bodyCanvas.ActualWidth)
                    itemLeft = currentImageAdorner.ItemLeft + (bodyCanvas.ActualWidth - startMousePoistion.X);
                if (newMousePoistion.Y > bodyCanvas.ActualHeight)
                    itemTop = currentImageAdorner.ItemTop + (bodyCanvas.ActualHeight - startMousePoistion.Y);
                if (newMousePoistion.X < 0)
                    itemLeft = currentImageAdorner.ItemLeft - startMousePoistion.X;
                if (newMousePoistion.Y < 0)
                    itemTop = currentImageAdorner.ItemTop - startMousePoistion.Y;


                // Left is written only while the new top is non-negative, and top only while the
                // new left is non-negative.
                if (itemTop >= 0)
                {
                    currentReportItemControl.ItemLeft = itemLeft;
                }
                if (itemLeft >= 0)
                {
                    currentReportItemControl.ItemTop = itemTop;
                }

                // Size shrinks by the per-event change, so the far end of the line stays where it
                // is while the near end moves. Example: width 100 and a horizontal change of 5
                // give 95, with left moved by the same 5.
                currentReportItemControl.ItemHeight = currentReportItemControl.ItemHeight - args.VerticalChange;
                currentReportItemControl.ItemWidth = currentReportItemControl.ItemWidth - args.HorizontalChange;

                ArrangeAdorner(currentReportItemControl);

            }
            else
            {
                // Box items: size is the snapshot size minus the offset, so the bottom-right
                // corner stays fixed.
                double itemWidth = currentImageAdorner.ItemWidth - width;
                double itemHeight = currentImageAdorner.ItemHeight - height;

                if (newMousePoistion.X > bodyCanvas.ActualWidth)
                    itemWidth = currentImageAdorner.ItemWidth - (bodyCanvas.ActualWidth - startMousePoistion.X);
                if (newMousePoistion.Y > bodyCanvas.ActualHeight)
                    itemHeight = currentImageAdorner.ItemHeight - (bodyCanvas.ActualHeight - startMousePoistion.Y);

                // Position and size are committed only while left stays positive and the box stays
                // wider than the grip; otherwise the last accepted values remain.
                if (itemLeft != currentReportItemControl.ItemLeft && itemLeft > 0 && itemWidth > thumb.DesiredSize.Width)
                {
                    currentReportItemControl.ItemLeft = itemLeft;
                    currentReportItemControl.ItemWidth = Math.Max(itemWidth, _minWidth);
                }
                if (itemTop != currentReportItemControl.ItemTop && itemTop > 0 && itemHeight > thumb.DesiredSize.Height)
                {
                    currentReportItemControl.ItemTop = itemTop;
                    currentReportItemControl.ItemHeight = Math.Max(itemHeight, _minHeight);
                }
            }
        }

        /// <summary>
        /// Runs ArrangeOverride again for the item's first adorner, so its grips follow the new
        /// geometry. Without an adorner layer, nothing happens.
        /// </summary>
        private void ArrangeAdorner(IReportItemControl reportItem)
        {
            if (AdornerLayer.GetAdornerLayer(reportItem as UIElement) == null)
                return;
            Adorner[] adorners = AdornerLayer.GetAdornerLayer(reportItem as UIElement).GetAdorners(reportItem as UIElement);
            Adorner thumbAdorner = adorners.First();
            thumbAdorner.InvalidateArrange();
        }

        private void HandleBottomLeftDrag(object sender, DragDeltaEventArgs args)
        {
            // Bottom-left corner for each selected item: left and width follow the horizontal
            // offset with the right edge fixed, and height follows the vertical offset with the
            // top unchanged.
            Thumb thumb = sender as Thumb;
            if (thumb == null) return;

            EnforceSize(this.AdornedElement as FrameworkElement);

            Point newMousePoistion = Mouse.GetPosition(this.bodyCanvas);

            //循环已选中的控件，计算下一步操作
            double height = newMousePoistion.Y - startMousePoistion.Y;
            double width = newMousePoistion.X - startMousePoistion.X;

            foreach (var item in designPanel.SelectedDrawingShapeList)
            {
                UIElement selectedElement = item as UIElement;
                reportControl.IsFocusedItem = false;
                FrameworkElement element = selectedElement as FrameworkElement;

                EnforceSize(element);
                var currentImageAdorner = reportItemImages[item.ItemName];

                double itemLeft = currentImageAdorner.ItemLeft + width;
                double itemTop = currentImageAdorner.ItemTop + height;
                double itemWidth = currentImageAdorner.ItemWidth - width;
                double itemHeight = currentImageAdorner.ItemHeight + height;

                // Beyond the bottom of the canvas, the vertical offset is cut at the edge.
                if (newMousePoistion.Y > bodyCanvas.ActualHeight)
                {
                    itemHeight = currentImageAdorner.ItemHeight + bodyCanvas.ActualHeight - startMousePoistion.Y;
                }

                if (itemLeft != item.ItemLeft && itemLeft > 0 && itemWidth > thumb.DesiredSize.Width)
                {
                    item.ItemLeft = itemLeft;
                    item.ItemWidth = Math.Max(itemWidth, _minWidth);
                }

                if (itemHeight > thumb.DesiredSize.Height)
                {
                    item.ItemHeight = Math.Max(itemHeight, _minHeight);
                }

                if (item.ItemType == DrawingReportItem.Line ||
                     item.ItemType == DrawingReportItem.Measure)
                {
                    ArrangeAdorner(item);
                }
            }
        }
        private void HandleTopMiddleDrag(object sender, DragDeltaEventArgs args)
        {
            // Top edge for each selected item: top follows the vertical offset and height shrinks
            // by it, so the bottom stays fixed.
            EnforceSize(this.AdornedElement as FrameworkElement);

            var newHeight = Mouse.GetPosition(this.bodyCanvas).Y - startMousePoistion.Y;


            foreach (var item in designPanel.SelectedDrawingShapeList)
            {
                UIElement selectedElement = item as UIElement;
                reportControl.IsFocusedItem = false;
                FrameworkElement element = selectedElement as FrameworkElement;
                EnforceSize(element);

                var currentImageAdorner = reportItemImages[item.ItemName];
                double itemTop = currentImageAdorner.ItemTop + newHeight;

                FrameworkElement adornedElement = selectedElement as FrameworkElement;
                Thumb thumb = sender as Thumb;

                // If the item is not a FrameworkElement or the sender is not a Thumb, the handler
                // returns at once, leaving later selected items unchanged.
                if (adornedElement == null || thumb == null) return;

                double itemHeight = currentImageAdorner.ItemHeight - newHeight;

                if (itemTop != item.ItemTop && itemTop > 0 && itemHeight > thumb.DesiredSize.Height)
                {
                    if (item.ItemType != DrawingReportItem.Circle)
                    {
                        item.ItemTop = itemTop;
                        item.ItemHeight = Math.Max(itemHeight, _minHeight);

                        if (item.ItemType == DrawingReportItem.Line ||
                            item.ItemType == DrawingReportItem.Measure)
                        {
                            ArrangeAdorner(item);
                        }
                    }
                    else
                    {
                        // Circles stay square and centred: the offset moves top and left by its
                        // value and shrinks the side by twice it. This applies only while the
                        // result stays in the canvas and over 5 units.
                        if ((currentImageAdorner.ItemLeft + newHeight > 0)
                            && (currentImageAdorner.ItemHeight - 2 * newHeight > 5) &&
                            (itemTop + currentImageAdorner.ItemHeight - 2 * newHeight < bodyCanvas.ActualHeight)
                            && (currentImageAdorner.ItemLeft + newHeight + currentImageAdorner.ItemHeight - 2 * newHeight < bodyCanvas.ActualWidth))
                        {

                            item.ItemTop = itemTop;
                            item.ItemLeft = currentImageAdorner.ItemLeft + newHeight;
                            item.ItemHeight = Math.Max(currentImageAdorner.ItemHeight - 2 * newHeight, _minHeight);
                            item.ItemWidth = Math.Max(item.ItemHeight, _minWidth);
                        }
                    }
                }
            }
        }
        private void HandleBottomMiddleDrag(object sender, DragDeltaEventArgs args)
        {
            // Bottom edge for each selected item: height becomes the snapshot height plus the
            // offset, and is at least the grip height.
            EnforceSize(this.AdornedElement as FrameworkElement);

            var newMousePositon = Mouse.GetPosition(this.bodyCanvas);
            double height = newMousePositon.Y - startMousePoistion.Y;

            foreach (var item in designPanel.SelectedDrawingShapeList)
            {
                UIElement selectedElement = item as UIElement;
                reportControl.IsFocusedItem = false;
                FrameworkElement element = selectedElement as FrameworkElement;
                Thumb thumb = sender as Thumb;
                var currentImageAdorner = reportItemImages[item.ItemName];

                double foo = Math.Max(currentImageAdorner.ItemHeight + height, thumb.DesiredSize.Height);

                if (newMousePositon.Y > bodyCanvas.ActualHeight)
                {
                    foo = Math.Max(currentImageAdorner.ItemHeight + bodyCanvas.ActualHeight - startMousePoistion.Y, thumb.DesiredSize.Height);
                }

                if (item.ItemType != DrawingReportItem.Circle)
                {
                    element.Height = foo;

                    if (item.ItemType == DrawingReportItem.Line || item.ItemType == DrawingReportItem.Measure)
                    {
                        ArrangeAdorner(item);
                    }
                }
                else
                {
                    // A circle grows by twice the offset and moves up and left by it, kept inside
                    // the canvas and above 5 units.
                    if ((currentImageAdorner.ItemTop - height > 0)
                        && (currentImageAdorner.ItemLeft - height > 0)
                        && (currentImageAdorner.ItemHeight + 2 * height > 5) &&
                        (currentImageAdorner.ItemTop - height + currentImageAdorner.ItemHeight + 2 * height < bodyCanvas.ActualHeight)
                        && (currentImageAdorner.ItemLeft - height + currentImageAdorner.ItemHeight + 2 * height < bodyCanvas.ActualWidth))
                    {
                        item.ItemTop = currentImageAdorner.ItemTop - height;
                        item.ItemLeft = currentImageAdorner.ItemLeft - height;
                        item.ItemHeight = Math.Max(currentImageAdorner.ItemHeight + 2 * height, _minHeight);
                        item.ItemWidth = Math.Max(item.ItemHeight, _minWidth);
                    }
                }
            }
        }
        /// <summary>
        /// Gives the element an explicit size before the handlers change it: an unset (NaN) Width
        /// or Height is replaced with the desired size. Equals is used because NaN == NaN is false,
        /// while double.Equals treats two NaNs as equal.
        /// </summary>
        private void EnforceSize(FrameworkElement adornedElement)
        {
            if (adornedElement.Width.Equals(double.NaN))
                adornedElement.Width = adornedElement.DesiredSize.Width;
            if (adornedElement.Height.Equals(double.NaN))
                adornedElement.Height = adornedElement.DesiredSize.Height;
            FrameworkElement parent = adornedElement.Parent as FrameworkElement;

            // Clearing the maximums lets later width and height writes exceed any earlier MaxWidth
            // or MaxHeight limit.
            adornedElement.MaxHeight = double.PositiveInfinity;
            adornedElement.MaxWidth = double.PositiveInfinity;
        }
        private void BuildAdornerCorner(ref Thumb cornerThumb, Cursor customizedCursor)
        {
            // Does nothing if the grip already exists, so a repeated call for the same field adds
            // no second child.
            if (cornerThumb != null) return;

            cornerThumb = new Thumb();

            // 在XAML资源中自定义Thumb的样式
            object resource = designPanel.TryFindResource("ThumbStyle");
            if (resource != null)
            {
                cornerThumb.Style = (Style)resource;
            }
            cornerThumb.Cursor = customizedCursor;
            // Size and border shrink as scaleLevel grows: at scaleLevel 2 the grip is 4×4 units
            // with a 0.1 border.
            cornerThumb.Height = cornerThumb.Width = 8 / designPanel.scaleLevel;
            cornerThumb.BorderThickness = new Thickness(0.2 / designPanel.scaleLevel);
            // Adding the grip to visualChildren is what makes it render; ArrangeOverride positions
            // it later.
            visualChildren.Add(cornerThumb);
        }


        private Thumb CreateAdornerCorner(Cursor customizedCursor)
        {
            // Works like BuildAdornerCorner, but always creates a new grip and returns it, for
            // grip lists of variable length.
            var cornerThumb = new Thumb();

            // 在XAML资源中自定义Thumb的样式
            var resource = designPanel.TryFindResource("ThumbStyle");
            if (resource != null)
            {
                cornerThumb.Style = (Style)resource;
            }
            cornerThumb.Cursor = customizedCursor;
            cornerThumb.Height = cornerThumb.Width = 8 / designPanel.scaleLevel;
            cornerThumb.BorderThickness = new Thickness(0.2 / designPanel.scaleLevel);
            visualChildren.Add(cornerThumb);

            return cornerThumb;
        }

        private void CreateEndPointThumbs(List<System.Windows.Point> endPoints)
        {
            // Rebuilding starts from an empty list, so Thumbs[i] matches endPoints[i].
            Thumbs.Clear();

            for (int i = 0; i < endPoints.Count; i++)
            {
                Thumb thumb = CreateAdornerCorner(Cursors.SizeNWSE);

                // Removing before adding ensures the handler is attached only once.
                thumb.DragDelta -= EndPointThumb_DragDelta;
                thumb.DragDelta += EndPointThumb_DragDelta;
                Thumbs.Add(thumb);
            }
        }

        private void BuildRotateAdornerCorner(ref Thumb cornerThumb, Cursor customizedCursor)
        {
            if (cornerThumb != null) return;

            cornerThumb = new Thumb();

            // 在XAML资源中自定义Thumb的样式
            object resource = designPanel.TryFindResource("RotateThumbStyle");
            // Uses its own style key, separate from the other grips, and sets no border thickness.
            if (resource != null)
            {
                cornerThumb.Style = (Style)resource;
            }
            cornerThumb.Cursor = customizedCursor;
            cornerThumb.Height = cornerThumb.Width = 8 / designPanel.scaleLevel;
            visualChildren.Add(cornerThumb);
        }
        private void BuildMovingThumb(ref Thumb cornerThumb, Cursor customizedCursor)
        {
            if (cornerThumb != null) return;

            cornerThumb = new Thumb();
            cornerThumb.Cursor = customizedCursor;
            // The move grip is larger than the others: 18 units divided by scaleLevel.
            cornerThumb.Height = cornerThumb.Width = 18 / designPanel.scaleLevel;

            object resource = designPanel.TryFindResource("MovingThumbStyle");
            if (resource != null)
            {
                cornerThumb.Style = (Style)resource;
            }
            // Each move grip carries its own context menu, whose Delete entry calls delete_Click.
            cornerThumb.ContextMenu = new ContextMenu();
            MenuItem delete = new MenuItem() { Header = "Delete" };
            delete.Click += delete_Click;
            cornerThumb.ContextMenu.Items.Add(delete);
            visualChildren.Add(cornerThumb);
        }


        private void delete_Click(object sender, RoutedEventArgs e)
        {
            // Deletion is delegated to the panel, with the adorned element passed in.
            designPanel.DeleteSelectedReportItems(AdornedElement);
        }
        #endregion

    }
}
