/*
 * Shows an image with a drawing canvas on top, where users draw, select, move, measure and delete
 * shapes (points, lines, rectangles, circles, polygons and measurements) and zoom with the mouse
 * wheel. The Shapes collection of model PrimShape objects drives the canvas: its regions are in
 * image pixels, and Shapes_CollectionChanged turns each added or removed item into an
 * IReportItemControl child of bodyCanvas in displayed units, dividing by WidthRatio and
 * HeightRatio. Drawing runs press, move, release: SelectedReportItemType picks a ShapeModel into
 * DrawingShapeContent, the mouse handlers feed it points, and AddReportItem writes the finished
 * geometry into a new PrimShape and adds it to Shapes. OnApplyTemplate must run first, because
 * bodyGrid, imageControl, bodyCanvas and the popup are template parts that most handlers use
 * without checking. Zoom and pan are one shared scale-then-translate TransformGroup on both canvas
 * and image, so shapes stay over the same image pixels.
 */
using ZalmeFen.Controls.ControlCanvas.Model;
using Microsoft.Win32;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Linq;
using System.Windows.Documents;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using SemiconductorVisionAlgorithm;
using SemiCalib = SemiconductorVisionAlgorithm.SemiCalib;
using Point = System.Windows.Point;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    /// <summary>
    /// Templated control: the default style must supply the parts named BodyGrid, imageControl,
    /// BodyCanvas and pxGRYShow, which OnApplyTemplate looks up by name.
    /// </summary>
    public class DesignPanel : Control
    {
        /// <summary>
        /// Grid from the template part "BodyGrid"; DrawRuler adds and removes RulerCanvas as its
        /// child, and the wheel handler uses its centre as the zoom anchor.
        /// </summary>
        public Grid bodyGrid;
        /// <summary>
        /// One cached ShapeModel per drawing kind; ReportTypeChange copies the matching one into
        /// DrawingShapeContent, and the Line, Measure, Polygon and both angle/H menu handlers
        /// replace theirs with a fresh instance before each use.
        /// </summary>
        private ShapeModel _lineModel;
        private ShapeModel _rectModel;
        private ShapeModel _circleModel;
        private ShapeModel _pointModel;
        private ShapeModel _measureModel;
        private ShapeModel _polygonModel;
        private ShapeModel _measureAngleModel;
        private ShapeModel _measureHModel;
        /// <summary>
        /// Holds scale then translate, so a local point p lands at p * scale + translate; the wheel
        /// handler's pan arithmetic depends on that order.
        /// </summary>
        private TransformGroup transformGroup;
        /// <summary>
        /// Release point of the current drag, clamped to the canvas on mouse-up and handed to
        /// SetReportItem together with canvasStartingPoint.
        /// </summary>
        private Point itemEndPoint;
        /// <summary>
        /// Press position for a rubber-band selection; set on a left press that hits no shape
        /// control.
        /// </summary>
        private Point selectionStartPoint;
        /// <summary>
        /// Release position used to find the shape under the pointer when a selection ends.
        /// </summary>
        private Point selectionEndPoint;
        /// <summary>
        /// Press position of the current drawing drag in canvas coordinates; on release it is
        /// clamped and overwritten with the normalized first corner.
        /// </summary>
        private Point canvasStartingPoint;
        /// <summary>
        /// Latest pointer position on the canvas, refreshed on every mouse move and used as the
        /// live end of the drawing preview.
        /// </summary>
        private Point canvasEndPoint;
        /// <summary>
        /// Adorner layer found most recently; the deselect branch of
        /// drawingShapeControl_DrawingShapeSelected reads it to remove a shape's resize adorner.
        /// </summary>
        private AdornerLayer aLayer;
        public Canvas bodyCanvas;
        /// <summary>
        /// Popup from the template part "pxGRYShow"; it is open while Ctrl is held, and the
        /// mouse-move handler fills PixelCoordinates and GRY while it is open.
        /// </summary>
        public System.Windows.Controls.Primitives.Popup PxGRYShow;
        /// <summary>
        /// Image element from the template part "imageControl"; its actual size is the denominator
        /// of WidthRatio and HeightRatio.
        /// </summary>
        private Image imageControl;

        private static bool IsShiftOrCtrl
        {
            get
            {
                // OR-ing a flag into the current modifiers leaves them unchanged only when that
                // flag is already set, so each comparison tests one flag; with Shift+Alt held,
                // modifiers | Shift equals modifiers and the result is true.
                var modifiers = Keyboard.Modifiers;
                return (modifiers | ModifierKeys.Shift) == modifiers || (modifiers | ModifierKeys.Control) == modifiers;
            }
        }

        /// <summary>
        /// 标尺画布
        /// </summary>
        public Canvas RulerCanvas { get; set; }

        /// <summary>
        /// Chooses the wheel-zoom anchor: true keeps the centre of bodyGrid fixed, false keeps the
        /// point under the mouse fixed.
        /// </summary>
        public static readonly DependencyProperty IsCenterScalingProperty = DependencyProperty.Register(nameof(IsCenterScaling), typeof(bool), typeof(DesignPanel), new PropertyMetadata(false));
        public bool IsCenterScaling
        {
            get => (bool)GetValue(IsCenterScalingProperty);
            set => SetValue(IsCenterScalingProperty, value);
        }


        /// <summary>
        /// 中心辅助线显示属性
        /// </summary>
        public static readonly DependencyProperty IsCrossingLineVisibleProperty =
            DependencyProperty.Register(nameof(IsCrossingLineVisible), typeof(bool), typeof(DesignPanel),
            new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.Inherits,
                    OnIsCrossingLineVisibleChanged
                    ));
        public bool IsCrossingLineVisible
        {
            get => (bool)GetValue(IsCrossingLineVisibleProperty);
            set => SetValue(IsCrossingLineVisibleProperty, value);
        }

        /// <summary>
        /// Every change first removes all shapes through Clear; turning the property on then adds a
        /// fresh centre rectangle, but only once the template has supplied bodyCanvas.
        /// </summary>
        private static void OnIsCrossingLineVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var draw = d as DesignPanel;
            draw.Clear();
            if (draw.IsCrossingLineVisible && draw.bodyCanvas != null) { draw.AddLine_Click(draw, null); }
        }

        /// <summary>
        /// 中心矩形宽度
        /// </summary>
        public static readonly DependencyProperty CenterRecWidthProperty =
            DependencyProperty.Register(nameof(CenterRecWidth), typeof(double), typeof(DesignPanel),
            new FrameworkPropertyMetadata(160.0,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnCenterRecWidthChanged
                    ));
        public double CenterRecWidth
        {
            get => (double)GetValue(CenterRecWidthProperty);
            set => SetValue(CenterRecWidthProperty, value);
        }
        /// <summary>
        /// Acts only while DrawInConcurrency is true and a shape named "b0" (the centre rectangle
        /// added by AddLine_Click) exists; it resizes the first control in DrawingShapeList and
        /// keeps it centred horizontally on the canvas.
        /// </summary>
        private static void OnCenterRecWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var draw = d as DesignPanel;
            var rect = draw.Shapes.Where(i => i.Region.Name == "b0").FirstOrDefault();
            var control = draw.DrawingShapeList.FirstOrDefault();
            if (rect != null && draw != null && control != null && draw.DrawInConcurrency)
            {
                // Centre of the canvas in displayed units; no ratio is applied, so the control
                // moves in canvas coordinates.
                var toppoint = new Point(draw.bodyCanvas.Width / 2.0, draw.bodyCanvas.Height / 2.0);
                double w = (double)e.NewValue;
                // For an 800-wide canvas and a new width of 200, the left edge becomes 400 - 100 =
                // 300.
                control.ItemLeft = toppoint.X - w / 2;
                control.ItemWidth = w;
            }

        }

        public static readonly DependencyProperty ImageHorizontalAlignmentProperty =
            DependencyProperty.Register(nameof(ImageHorizontalAlignment), typeof(HorizontalAlignment), typeof(DesignPanel), new PropertyMetadata(HorizontalAlignment.Center));

        public HorizontalAlignment ImageHorizontalAlignment
        {
            get => (HorizontalAlignment)GetValue(ImageHorizontalAlignmentProperty);
            set => SetValue(ImageHorizontalAlignmentProperty, value);
        }
        public static readonly DependencyProperty ImageVerticalAlignmentProperty =
            DependencyProperty.Register(nameof(ImageVerticalAlignment), typeof(VerticalAlignment), typeof(DesignPanel), new PropertyMetadata(VerticalAlignment.Center));
        public VerticalAlignment ImageVerticalAlignment
        {
            get => (VerticalAlignment)GetValue(ImageVerticalAlignmentProperty);
            set => SetValue(ImageVerticalAlignmentProperty, value);
        }

        /// <summary>
        /// 中心矩形高度
        /// </summary>
        public static readonly DependencyProperty CenterRecHeightProperty =
            DependencyProperty.Register(nameof(CenterRecHeight), typeof(double), typeof(DesignPanel),
            new FrameworkPropertyMetadata(130.0,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnCenterRecHeightChanged
                    ));
        public double CenterRecHeight
        {
            get => (double)GetValue(CenterRecHeightProperty);
            set => SetValue(CenterRecHeightProperty, value);
        }

        /// <summary>
        /// Same rule as the width callback, vertically: it needs DrawInConcurrency and a "b0"
        /// shape, and it resizes the first control in DrawingShapeList around the canvas centre.
        /// </summary>
        private static void OnCenterRecHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var draw = d as DesignPanel;
            var rect = draw.Shapes.Where(i => i.Region.Name == "b0").FirstOrDefault();
            var control = draw.DrawingShapeList.FirstOrDefault();
            if (rect != null && draw != null && control != null && draw.DrawInConcurrency)
            {
                var toppoint = new Point(draw.bodyCanvas.Width / 2.0, draw.bodyCanvas.Height / 2.0);
                double h = (double)e.NewValue;
                // For a 600-high canvas and a new height of 130, the top becomes 300 - 65 = 235.
                control.ItemTop = toppoint.Y - h / 2;
                control.ItemHeight = h;
            }

        }

        /// <summary>
        /// 检测器是否启用
        /// </summary>
        public static readonly DependencyProperty DrawInConcurrencyProperty =
            DependencyProperty.Register(nameof(DrawInConcurrency), typeof(bool), typeof(DesignPanel),
            new PropertyMetadata(false, OnDrawInConcurrencyChanged));

        public bool DrawInConcurrency
        {
            get => (bool)GetValue(DrawInConcurrencyProperty);
            set => SetValue(DrawInConcurrencyProperty, value);
        }
        /// <summary>
        /// Mirrors the new value into the public IsRecCenter field, so that field follows
        /// DrawInConcurrency after each change.
        /// </summary>
        private static void OnDrawInConcurrencyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var draw = d as DesignPanel;
            draw.IsRecCenter = draw.DrawInConcurrency;
        }

        /// <summary>
        /// Camera key passed to the calibration manager; the empty default skips calibration, and
        /// the ruler and measure labels then use their built-in scale defaults.
        /// </summary>
        public static readonly DependencyProperty CameraIDProperty = DependencyProperty.Register(nameof(CameraID), typeof(string), typeof(DesignPanel), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public string CameraID
        {
            get => (string)GetValue(CameraIDProperty);
            set => SetValue(CameraIDProperty, value);
        }
        /// <summary>
        /// Unit appended to measured values; its default matches the calibrated scale in mm.
        /// </summary>
        public string ScaleUnit { get; set; } = "mm";

        public static readonly DependencyProperty MouseXProperty =
            DependencyProperty.Register(nameof(MouseX), typeof(double), typeof(DesignPanel), new PropertyMetadata(0.0));
        /// <summary>
        /// Mouse position in image pixels, written by BodyCanvas_MouseMove as the canvas position
        /// times WidthRatio and HeightRatio.
        /// </summary>
        public double MouseX
        {
            get => (double)GetValue(MouseXProperty);
            set => SetValue(MouseXProperty, value);
        }

        public static readonly DependencyProperty MouseYProperty =
            DependencyProperty.Register(nameof(MouseY), typeof(double), typeof(DesignPanel), new PropertyMetadata(0.0));
        public double MouseY
        {
            get => (double)GetValue(MouseYProperty);
            set => SetValue(MouseYProperty, value);
        }

        /// <summary>
        /// Motor coordinates are only stored here for bindings; nothing in this class reads them.
        /// </summary>
        public static readonly DependencyProperty MotorXProperty =
            DependencyProperty.Register(nameof(MotorX), typeof(double), typeof(DesignPanel), new PropertyMetadata(0.0));
        public double MotorX
        {
            get => (double)GetValue(MotorXProperty);
            set => SetValue(MotorXProperty, value);
        }

        public static readonly DependencyProperty MotorYProperty =
            DependencyProperty.Register(nameof(MotorY), typeof(double), typeof(DesignPanel), new PropertyMetadata(0.0));
        public double MotorY
        {
            get => (double)GetValue(MotorYProperty);
            set
            {
                SetValue(MotorYProperty, value);
            }

        }

        public static readonly DependencyProperty MotorZProperty =
            DependencyProperty.Register(nameof(MotorZ), typeof(double), typeof(DesignPanel), new PropertyMetadata(0.0));
        public double MotorZ
        {
            get => (double)GetValue(MotorZProperty);
            set
            {
                SetValue(MotorZProperty, value);
            }
        }

        /// <summary>
        /// 是否显示画布
        /// </summary>
        public static readonly DependencyProperty IsVirtualPixProperty =
            DependencyProperty.Register(nameof(IsVirtualPix), typeof(Visibility), typeof(DesignPanel), new PropertyMetadata(Visibility.Visible));
        public Visibility IsVirtualPix
        {
            get => (Visibility)GetValue(IsVirtualPixProperty);
            set => SetValue(IsVirtualPixProperty, value);
        }

        /// <summary>
        /// 水平标尺是否显示
        /// </summary>
        public static readonly DependencyProperty HorizontalVisibilityProperty =
            DependencyProperty.Register(nameof(HorizontalVisibility), typeof(Visibility), typeof(DesignPanel), new PropertyMetadata(Visibility.Visible));
        public Visibility HorizontalVisibility
        {
            get => (Visibility)GetValue(HorizontalVisibilityProperty);
            set => SetValue(HorizontalVisibilityProperty, value);
        }

        /// <summary>
        /// 垂直标尺是否显示
        /// </summary>
        public static readonly DependencyProperty VerticalVisibilityProperty =
            DependencyProperty.Register(nameof(VerticalVisibility), typeof(Visibility), typeof(DesignPanel), new PropertyMetadata(Visibility.Visible));
        public Visibility VerticalVisibility
        {
            get => (Visibility)GetValue(VerticalVisibilityProperty);
            set => SetValue(VerticalVisibilityProperty, value);
        }

        /// <summary>
        /// 画布高度
        ///  20230107 增加依赖属性 可绑定
        /// </summary>
        public static readonly DependencyProperty VirtualHeightProperty =
            DependencyProperty.Register(nameof(VirtualHeight), typeof(double), typeof(DesignPanel), new PropertyMetadata(0.0));

        public double VirtualHeight
        {
            get => (double)GetValue(VirtualHeightProperty);
            set => SetValue(VirtualHeightProperty, value);
        }




        /// <summary>
        /// 画布宽度
        /// 增加依赖属性 可绑定
        /// </summary>
        public static readonly DependencyProperty VirtualWidthProperty =
            DependencyProperty.Register(nameof(VirtualWidth), typeof(double), typeof(DesignPanel), new PropertyMetadata(0.0));
        public double VirtualWidth
        {
            get => (double)GetValue(VirtualWidthProperty);
            set => SetValue(VirtualWidthProperty, value);
        }
        /// <summary>
        /// 图片是否显示
        /// </summary>
        public static readonly DependencyProperty IsImagePixProperty =
            DependencyProperty.Register(nameof(IsImagePix), typeof(Visibility), typeof(DesignPanel), new PropertyMetadata(Visibility.Visible));

        public Visibility IsImagePix
        {
            get => (Visibility)GetValue(IsImagePixProperty);
            set => SetValue(IsImagePixProperty, value);
        }
        /// <summary>
        /// 垂直比
        /// </summary>
        public static readonly DependencyProperty HeightRatioProperty =
            DependencyProperty.Register(nameof(HeightRatio), typeof(double), typeof(DesignPanel), new PropertyMetadata(1.0, SizeRatioChange));

        /// <summary>
        /// Image pixels per displayed unit vertically; regions are divided by it to place controls
        /// and control positions are multiplied by it to get pixels.
        /// </summary>
        public double HeightRatio
        {
            get => (double)GetValue(HeightRatioProperty);
            set => SetValue(HeightRatioProperty, value);
        }

        /// <summary>
        /// 水平比
        /// </summary>
        public static readonly DependencyProperty WidthRatioProperty =
            DependencyProperty.Register(nameof(WidthRatio), typeof(double), typeof(DesignPanel), new PropertyMetadata(1.0, SizeRatioChange));

        /// <summary>
        /// Rebuilds the centre rectangle with AddLine_Click whenever either ratio changes, so it
        /// stays in the middle of the image after the pixel scale changes; it does nothing while
        /// the crossing line is hidden.
        /// </summary>
        private static void SizeRatioChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var draw = d as DesignPanel;
            if (!draw.IsCrossingLineVisible) { 
                return; }
            draw.AddLine_Click(null, null);

        }
        /// <summary>
        /// Image pixels per displayed unit horizontally, set from ImageWidth /
        /// imageControl.ActualWidth; a 2448-pixel image shown 1224 units wide gives 2.
        /// </summary>
        public double WidthRatio
        {
            get => (double)GetValue(WidthRatioProperty);
            set => SetValue(WidthRatioProperty, value);
        }

        /// <summary>
        /// 是否显示标尺
        /// </summary>
        public static readonly DependencyProperty IsShowRulerProperty =
            DependencyProperty.Register(nameof(IsShowRuler), typeof(bool), typeof(DesignPanel),
            new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.Inherits,
                    IsShowRulerChange));
        public bool IsShowRuler
        {
            get => (bool)GetValue(IsShowRulerProperty);
            set => SetValue(IsShowRulerProperty, value);
        }
        /// <summary>
        /// True rebuilds the ruler through DrawRuler; false removes RulerCanvas from bodyGrid if it
        /// is there.
        /// </summary>
        private static void IsShowRulerChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var draw = d as DesignPanel;
            bool newisShowRuler = (bool)e.NewValue;
            if (newisShowRuler)
            {
                draw.DrawRuler();
            }
            else
            {
                if (draw.bodyGrid.Children.Contains(draw.RulerCanvas))
                {
                    draw.bodyGrid.Children.Remove(draw.RulerCanvas);
                }
            }

        }

        /// <summary>
        /// 右键菜单是否显示
        /// </summary>
        public static readonly DependencyProperty IsShowContextProperty =
            DependencyProperty.Register(nameof(IsShowContext), typeof(bool), typeof(DesignPanel),
            new FrameworkPropertyMetadata(true,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    IsShowContextChange));
        public bool IsShowContext
        {
            get => (bool)GetValue(IsShowContextProperty);
            set => SetValue(IsShowContextProperty, value);
        }
        /// <summary>
        /// Hides or shows the context menu object itself; OnPreviewMouseRightButtonDown reapplies
        /// this value on each right click outside polygon mode.
        /// </summary>
        private static void IsShowContextChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var draw = d as DesignPanel;
            bool newisShowContext = (bool)e.NewValue;
            draw.ContextMenu.Visibility = newisShowContext ? Visibility.Visible : Visibility.Collapsed;

        }
        /// <summary>
        /// 清空导图和所有孔
        /// </summary>
        public static readonly DependencyProperty IsClearProperty =
            DependencyProperty.Register(nameof(IsClear), typeof(bool), typeof(DesignPanel),
            new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    IsClearChange));
        public bool IsClear
        {
            get => (bool)GetValue(IsClearProperty);
            set => SetValue(IsClearProperty, value);
        }
        /// <summary>
        /// IsClear works as a one-shot trigger: true runs Clear, and Clear sets it back to false so
        /// the next true is a change again; the false it sets re-enters this callback and does
        /// nothing.
        /// </summary>
        private static void IsClearChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var draw = d as DesignPanel;
            bool newisClear = (bool)e.NewValue;
            if (newisClear)
            {
                draw.Clear();
            }
        }

        /// <summary>
        /// 画图图形的比例
        /// </summary>
        public static readonly DependencyProperty scaleLevelProperty =
            DependencyProperty.Register(nameof(scaleLevel), typeof(double), typeof(DesignPanel), new PropertyMetadata(1.0));
        /// <summary>
        /// Current zoom factor, kept between 1 and 100 by the wheel handler; stroke widths are
        /// ShapeThickness / scaleLevel so lines keep their on-screen width, e.g. thickness 2 at
        /// zoom 4 gives 0.5, drawn four times larger.
        /// </summary>
        public double scaleLevel
        {
            get => (double)GetValue(scaleLevelProperty);
            set => SetValue(scaleLevelProperty, value);
        }

        /// <summary>
        /// 填充颜色
        /// </summary>
        public static readonly DependencyProperty FillColorProperty =
            DependencyProperty.Register(nameof(FillColor), typeof(Brush), typeof(DesignPanel), new PropertyMetadata(Brushes.Lime, FillColorChange));
        public Brush FillColor
        {
            get => (Brush)GetValue(FillColorProperty);
            set => SetValue(FillColorProperty, value);
        }
        /// <summary>
        /// Pushes the new brush into BrushBorder of every shape control already on the canvas;
        /// other children are skipped, and controls created later are not touched here.
        /// </summary>
        private static void FillColorChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var draw = d as DesignPanel;
            if (draw.bodyCanvas == null || draw.bodyCanvas.Children == null)
            {
                return;
            }
            foreach (var t in draw.bodyCanvas.Children)
            {
                if (!(t is IReportItemControl))
                {
                    continue;
                }
                var control = t as IReportItemControl;
                control.BrushBorder = (Brush)e.NewValue;
            }

        }
        /// <summary>
        /// When not null, used as the fill of rectangle, polygon and circle controls created after
        /// it is set.
        /// </summary>
        public Brush FillRangeColor { get; set; }

        /// <summary>
        /// Text of the pointer position shown in the gray-value popup, formatted with two decimals.
        /// </summary>
        public static readonly DependencyProperty PixelCoordinatesProperty =
            DependencyProperty.Register(nameof(PixelCoordinates), typeof(string), typeof(DesignPanel), new PropertyMetadata(null));
        public string PixelCoordinates
        {
            get => (string)GetValue(PixelCoordinatesProperty);
            set => SetValue(PixelCoordinatesProperty, value);
        }

        /// <summary>
        /// Gray value text of the pixel under the pointer, computed in BodyCanvas_MouseMove.
        /// </summary>
        public static readonly DependencyProperty GRYProperty =
            DependencyProperty.Register(nameof(GRY), typeof(string), typeof(DesignPanel), new PropertyMetadata(null));
        public string GRY
        {
            get => (string)GetValue(GRYProperty);
            set => SetValue(GRYProperty, value);
        }


        public static readonly DependencyProperty IsShowSolidLineProperty =
    DependencyProperty.Register(nameof(IsShowSolidLine), typeof(bool), typeof(DesignPanel), new PropertyMetadata(false));
        public bool IsShowSolidLine
        {
            get => (bool)GetValue(IsShowSolidLineProperty);
            set => SetValue(IsShowSolidLineProperty, value);
        }

        /// <summary>
        /// Base stroke width in displayed units before the zoom division.
        /// </summary>
        public static readonly DependencyProperty ShapeThicknessProperty =
            DependencyProperty.Register(nameof(ShapeThickness), typeof(double), typeof(DesignPanel), new PropertyMetadata(2.0));
        public double ShapeThickness
        {
            get => (double)GetValue(ShapeThicknessProperty);
            set => SetValue(ShapeThicknessProperty, value);
        }

        public static readonly DependencyProperty IsSingleSolidLineVisibleProperty =
            DependencyProperty.Register(nameof(IsSingleSolidLineVisible), typeof(bool?), typeof(DesignPanel), new PropertyMetadata(false));
        public bool? IsSingleSolidLineVisible
        {
            get => (bool?)GetValue(IsSingleSolidLineVisibleProperty);
            set => SetValue(IsSingleSolidLineVisibleProperty, value);
        }
        /// <summary>
        /// False draws rectangles, polygons and circles with a dash pattern of 5; true draws them
        /// solid.
        /// </summary>
        public static readonly DependencyProperty SolidShapeProperty =
            DependencyProperty.Register(nameof(SolidShape), typeof(bool), typeof(DesignPanel), new PropertyMetadata(true));
        public bool SolidShape
        {
            get => (bool)GetValue(SolidShapeProperty);
            set => SetValue(SolidShapeProperty, value);
        }

        /// <summary>
        /// Size of the current image in pixels, set in ImageSourceChange and used to derive both
        /// ratios.
        /// </summary>
        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }
        /// <summary>
        /// 图片路径
        /// </summary>
        public static readonly DependencyProperty ImportFileProperty =
            DependencyProperty.Register(nameof(ImportFile),
                    typeof(string), typeof(DesignPanel),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                ImportFileChange)
            );
        public string ImportFile
        {
            get => (string)GetValue(ImportFileProperty);
            set => SetValue(ImportFileProperty, value);
        }

        /// <summary>
        /// Loads the file through GDI+, copies its raw pixel rows into a byte array and hands them
        /// to UpdateWritableBitmap; any failure, such as a missing or unreadable file, is shown in
        /// a message box instead of thrown.
        /// </summary>
        private static void ImportFileChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // A null value is ignored, which lets ImportImage_Click reset the property to null
                // before setting the chosen path.
                if (e.NewValue == null) { return; }
                var draw = d as DesignPanel;
                var fileName = e.NewValue.ToString();
                var img = (Bitmap)System.Drawing.Image.FromFile(fileName);
                // 8-bit indexed and 24-bit RGB data are locked in their own format; every other
                // format is converted to 32-bit ARGB while locking, so only three layouts reach
                // the copy.
                var lockFormat = img.PixelFormat == PixelFormat.Format8bppIndexed || img.PixelFormat == PixelFormat.Format24bppRgb ? img.PixelFormat : PixelFormat.Format32bppArgb;
                var bitmapData = img.LockBits(new System.Drawing.Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadWrite, lockFormat);
                var stride = bitmapData.Stride;
                // The stride includes the row padding GDI+ adds to each line, so the array holds
                // stride * height bytes rather than width * height * bytes per pixel.
                var bytes = stride * bitmapData.Height;
                var imgData = new byte[bytes];
                Marshal.Copy(bitmapData.Scan0, imgData, 0, bytes);
                img.UnlockBits(bitmapData);
                var width = img.Width;
                var height = img.Height;
                // Bytes per pixel for the locked layout, in step with lockFormat: 1 for indexed, 3
                // for 24-bit, 4 for everything converted to ARGB.
                var bitCnt = img.PixelFormat == PixelFormat.Format8bppIndexed ? 1 : img.PixelFormat == PixelFormat.Format24bppRgb ? 3 : 4;
                // The bitmap is disposed once its bytes are copied, which releases the file that
                // Image.FromFile keeps open.
                img.Dispose();
                draw.UpdateWritableBitmap(imgData, width, height, bitCnt);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Copies raw rows into a new 96-DPI WriteableBitmap and assigns it to Source, which runs
        /// ImageSourceChange and updates the image control, the pixel size and both ratios.
        /// </summary>
        public void UpdateWritableBitmap(byte[] byt, int width, int height, int bitCnt)
        {
            // 1 byte per pixel becomes Gray8, so an indexed image's palette is dropped and each
            // index byte is shown as a gray level; 3 becomes Bgr24 and anything else Bgra32.
            System.Windows.Media.PixelFormat format = bitCnt == 1 ? PixelFormats.Gray8 : bitCnt == 3 ? PixelFormats.Bgr24 : PixelFormats.Bgra32;
            currentImage = new WriteableBitmap(width, height, 96.0, 96.0, format, null);
            currentImage.Lock();
            // Copies byt.Length bytes into the back buffer, so the array must not be larger than
            // the bitmap's buffer.
            Marshal.Copy(byt, 0, currentImage.BackBuffer, byt.Length);
            currentImage.AddDirtyRect(new Int32Rect(0, 0, width, height));
            currentImage.Unlock();
            Source = currentImage;
        }

        /// <summary>
        /// Bitmap that SaveImage_Click and GetBitmap read; set by UpdateWritableBitmap or by any
        /// Source that is a WriteableBitmap, while other source types leave the previous value.
        /// </summary>
        private WriteableBitmap currentImage;
        /// <summary>
        /// Raised after every non-null Source change, with null sender and null arguments.
        /// </summary>
        public event EventHandler OnSourceChange;

        public static readonly DependencyProperty SourceProperty =
               DependencyProperty.Register(nameof(Source), typeof(ImageSource), typeof(DesignPanel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ImageSourceChange));
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }
        /// <summary>
        /// A null source is ignored, so the previous image stays on screen; otherwise the image
        /// control, pixel size and ratios are updated and OnSourceChange is raised.
        /// </summary>
        private static void ImageSourceChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                return;
            }
            var draw = d as DesignPanel;
            var newsource = e.NewValue as System.Windows.Media.ImageSource;
            if (draw.imageControl != null)
            {
                draw.imageControl.Source = newsource;
                // Bitmap sources report their size in pixels; other sources fall back to their
                // size in DIPs.
                draw.ImageWidth = newsource is BitmapSource bsW ? bsW.PixelWidth : (int)Math.Floor(newsource.Width);
                draw.ImageHeight = newsource is BitmapSource bsH ? bsH.PixelHeight : (int)Math.Floor(newsource.Height);
                // The ratios use the image control's current layout size; BodyCanvas_SizeChanged
                // recomputes them from the same fields when the canvas is resized.
                draw.WidthRatio = draw.ImageWidth / draw.imageControl.ActualWidth;
                draw.HeightRatio = draw.ImageHeight / draw.imageControl.ActualHeight;
            }
            // Only a WriteableBitmap source replaces currentImage, so saving and GetBitmap keep
            // working on the last writable image.
            if (newsource is System.Windows.Media.Imaging.WriteableBitmap)
            {
                draw.currentImage = newsource as System.Windows.Media.Imaging.WriteableBitmap;
            }
            if (draw.OnSourceChange != null)
            {
                draw.OnSourceChange(null, null);
            }



        }

        /// <summary>
        /// Loose item collection; Clear empties it, and nothing else here reads it.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register(nameof(Items), typeof(ObservableCollection<object>), typeof(DesignPanel), new PropertyMetadata(null));

        public ObservableCollection<object> Items
        {
            get { return (ObservableCollection<object>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public static readonly DependencyProperty ShapesProperty =
            DependencyProperty.Register(nameof(Shapes), typeof(ObservableCollection<ZalmeFen.Controls.ControlCanvas.Model.PrimShape>), typeof(DesignPanel), new PropertyMetadata(null, ShapesChange));
        /// <summary>
        /// Model collection that drives the canvas: each Add creates a shape control, each Remove
        /// deletes one, and Reset removes them all.
        /// </summary>
        public ObservableCollection<ZalmeFen.Controls.ControlCanvas.Model.PrimShape> Shapes
        {
            get => (ObservableCollection<ZalmeFen.Controls.ControlCanvas.Model.PrimShape>)GetValue(ShapesProperty);
            set => SetValue(ShapesProperty, value);
        }
        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection to the new one;
        /// replacing the collection neither removes controls of the old one nor creates controls
        /// for items already in the new one.
        /// </summary>
        private static void ShapesChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var draw = d as DesignPanel;
            if (e.OldValue != null)
            {
                (e.OldValue as ObservableCollection<ZalmeFen.Controls.ControlCanvas.Model.PrimShape>).CollectionChanged -= draw.Shapes_CollectionChanged;
            }
            if (e.NewValue != null)
            {
                (e.NewValue as ObservableCollection<ZalmeFen.Controls.ControlCanvas.Model.PrimShape>).CollectionChanged += draw.Shapes_CollectionChanged;
            }
        }

        /// <summary>
        /// Ignored until the template has supplied bodyCanvas; Replace and Move actions fall
        /// through to default and change nothing.
        /// </summary>
        private void Shapes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (bodyCanvas == null) return;
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    {
                        // Only the first new item is handled, which matches the single-item events
                        // ObservableCollection raises for Add.
                        var newItem = e.NewItems[0] as ZalmeFen.Controls.ControlCanvas.Model.PrimShape;
                        AddDrawingShapeControls(newItem);
                        return;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    {
                        var reportItem = e.OldItems[0] as ZalmeFen.Controls.ControlCanvas.Model.PrimShape;
                        RemoveDrawingShapeControls(reportItem);
                        return;
                    }
                // Reset removes only the IReportItemControl children, so other canvas children
                // stay, and then empties DrawingShapeList and the selection.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    {
                        // Copied to a list first because removing children while enumerating
                        // bodyCanvas.Children would change the collection during the loop.
                        var dd = bodyCanvas.Children.OfType<IReportItemControl>().ToList();
                        foreach (var t in dd)
                        {
                            bodyCanvas.Children.Remove(t as UIElement);
                        }
                        DrawingShapeList.Clear();
                        ClearSelection();
                        return;
                    }
                default:
                    break;

            }
        }

        public static readonly DependencyProperty DrawingShapeContentProperty =
            DependencyProperty.Register(nameof(DrawingShapeContent), typeof(ShapeModel), typeof(DesignPanel), new PropertyMetadata(null));
        /// <summary>
        /// Model of the shape being drawn; null when no drawing is in progress, and most mouse
        /// handlers check it before forwarding points.
        /// </summary>
        public ShapeModel DrawingShapeContent
        {
            get => (ShapeModel)GetValue(DrawingShapeContentProperty);
            set => SetValue(DrawingShapeContentProperty, value);
        }
        /// <summary>
        /// Shape controls currently selected; Delete, Tab, Escape and Ctrl+A work on this list.
        /// </summary>
        public List<IReportItemControl> SelectedDrawingShapeList { get; set; }

        public static readonly DependencyProperty SelectedReportItemTypeProperty =
            DependencyProperty.Register("SelectedReportItemType", typeof(DrawingReportItem), typeof(DesignPanel), new FrameworkPropertyMetadata(DrawingReportItem.None, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedDrawingShapeTypeChange));
        public DrawingReportItem SelectedReportItemType
        {
            get => (DrawingReportItem)GetValue(SelectedReportItemTypeProperty);
            set => SetValue(SelectedReportItemTypeProperty, value);
        }

        /// <summary>
        /// Parsing the value's name back into the enum yields the same member; the model switch is
        /// done in ReportTypeChange.
        /// </summary>
        private static void SelectedDrawingShapeTypeChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null) { return; }
            var draw = d as DesignPanel;
            DrawingReportItem currentvalue = (DrawingReportItem)Enum.Parse(typeof(DrawingReportItem), e.NewValue.ToString());
            draw.ReportTypeChange(currentvalue);
        }

        /// <summary>
        /// Maps the chosen kind to its cached model; None and unknown values leave
        /// DrawingShapeContent as it was.
        /// </summary>
        private void ReportTypeChange(DrawingReportItem item)
        {
            switch (item)
            {
                case DrawingReportItem.None:
                    break;
                case DrawingReportItem.Point:
                    DrawingShapeContent = _pointModel;
                    break;
                case DrawingReportItem.Line:
                    DrawingShapeContent = _lineModel;
                    break;
                case DrawingReportItem.Rectangle:
                    DrawingShapeContent = _rectModel;
                    break;
                case DrawingReportItem.Circle:
                    DrawingShapeContent = _circleModel;
                    break;
                case DrawingReportItem.Measure:
                    DrawingShapeContent = _measureModel;
                    break;
                case DrawingReportItem.Polygon:
                    DrawingShapeContent = _polygonModel;
                    break;
                case DrawingReportItem.MeasureAngle:
                    DrawingShapeContent = _measureAngleModel;
                    break;
                case DrawingReportItem.MeasureHShape:
                    DrawingShapeContent = _measureHModel;
                    break;
                default:
                    break;
            }
        }

        public static readonly DependencyProperty CircleTopPixelProperty =
                    DependencyProperty.Register(nameof(CircleTopPixel), typeof(Point), typeof(DesignPanel), new PropertyMetadata());
        public Point CircleTopPixel
        {
            get => (Point)GetValue(CircleTopPixelProperty);
            // The setter stores displayed-unit points converted to image pixels, e.g. (100, 50)
            // with both ratios 2 is stored as (200, 100); the getter returns that pixel value.
            set => SetValue(CircleTopPixelProperty, new Point(value.X * WidthRatio, value.Y * HeightRatio));
        }

        public static readonly DependencyProperty CircleBottomPixelProperty =
                    DependencyProperty.Register(nameof(CircleBottomPixel), typeof(Point), typeof(DesignPanel), new PropertyMetadata());
        public Point CircleBottomPixel
        {
            get => (Point)GetValue(CircleBottomPixelProperty);
            set => SetValue(CircleBottomPixelProperty, new Point(value.X * WidthRatio, value.Y * HeightRatio));
        }


        public static readonly DependencyProperty CircleLeftPixelProperty =
                    DependencyProperty.Register(nameof(CircleLeftPixel), typeof(Point), typeof(DesignPanel), new PropertyMetadata());
        public Point CircleLeftPixel
        {
            get => (Point)GetValue(CircleLeftPixelProperty);
            set => SetValue(CircleLeftPixelProperty, new Point(value.X * WidthRatio, value.Y * HeightRatio));
        }

        public static readonly DependencyProperty CircleRightPixelProperty =
                    DependencyProperty.Register(nameof(CircleRightPixel), typeof(Point), typeof(DesignPanel), new PropertyMetadata());
        public Point CircleRightPixel
        {
            get => (Point)GetValue(CircleRightPixelProperty);
            set => SetValue(CircleRightPixelProperty, new Point(value.X * WidthRatio, value.Y * HeightRatio));
        }
        /// <summary>
        /// Raised after a circle handle of the resize adorner finishes moving; forwarded from the
        /// adorner by HandleCircleMoveFinish.
        /// </summary>
        public event EventHandler CircleMoveFinish;
        /// <summary>
        /// Raised when a circle control gets selected and its adorner is built, after the four
        /// handle positions have been copied into the Circle*Pixel properties.
        /// </summary>
        public event EventHandler CircleDrawFinish;




        public static readonly DependencyProperty IsCrossingLineSolidProperty =
            DependencyProperty.Register(nameof(IsCrossingLineSolid), typeof(bool), typeof(DesignPanel), new PropertyMetadata(false));
        public bool IsCrossingLineSolid
        {
            get => (bool)GetValue(IsCrossingLineSolidProperty);
            set => SetValue(IsCrossingLineSolidProperty, value);
        }
        public static readonly DependencyProperty CrossingLineColorProperty =
            DependencyProperty.Register(nameof(CrossingLineColor), typeof(Brush), typeof(DesignPanel), new PropertyMetadata(Brushes.Lime));
        public Brush CrossingLineColor
        {
            get => (Brush)GetValue(CrossingLineColorProperty);
            set => SetValue(CrossingLineColorProperty, value);
        }

        public static readonly DependencyProperty ParallelVirtualLineColorProperty =
            DependencyProperty.Register(nameof(ParallelVirtualLineColor), typeof(Brush), typeof(DesignPanel), new PropertyMetadata(Brushes.Lime));
        public Brush ParallelVirtualLineColor
        {
            get => (Brush)GetValue(ParallelVirtualLineColorProperty);
            set => SetValue(ParallelVirtualLineColorProperty, value);
        }
        public static readonly DependencyProperty ParallelVirtualLineUseRectProperty =
            DependencyProperty.Register(nameof(ParallelVirtualLineUseRect), typeof(bool), typeof(DesignPanel), new PropertyMetadata(true));
        public bool ParallelVirtualLineUseRect
        {
            get => (bool)GetValue(ParallelVirtualLineUseRectProperty);
            set => SetValue(ParallelVirtualLineUseRectProperty, value);
        }
        public static readonly DependencyProperty NonRectCrossingLineThicknessProperty =
            DependencyProperty.Register(nameof(NonRectCrossingLineThickness), typeof(double), typeof(DesignPanel), new PropertyMetadata(1.0));
        public double NonRectCrossingLineThickness
        {
            get => (double)GetValue(NonRectCrossingLineThicknessProperty);
            set => SetValue(NonRectCrossingLineThicknessProperty, value);
        }
        public static readonly DependencyProperty IsNonRectCrossingLineVisibleProperty =
            DependencyProperty.Register(nameof(IsNonRectCrossingLineVisible), typeof(bool), typeof(DesignPanel), new PropertyMetadata(true));
        public bool IsNonRectCrossingLineVisible
        {
            get => (bool)GetValue(IsNonRectCrossingLineVisibleProperty);
            set => SetValue(IsNonRectCrossingLineVisibleProperty, value);
        }
        /// <summary>
        /// Upper and lower clamps for scaleLevel in the wheel handler; at the 1.15 step the maximum
        /// is reached after 33 notches from 1.
        /// </summary>
        private readonly double IMAGE_MAX_SCALE = 100;
        private readonly double IMAGE_MIN_SCALE = 1;
        /// <summary>
        /// Zoom part of transformGroup; ScaleTransform scales about the local origin, so panning is
        /// done by translate.
        /// </summary>
        private ScaleTransform scale = new ScaleTransform();
        private TranslateTransform translate = new TranslateTransform();
        /// <summary>
        /// Marks a pending rubber-band selection; it is reset on press and read by the release
        /// handlers to decide whether to pick the shape under the pointer.
        /// </summary>
        bool isSelection = false;
        /// <summary>
        /// True while Ctrl or Shift is down (set by the key handlers); clicks then toggle
        /// selection, and line and measure drags snap to horizontal or vertical.
        /// </summary>
        public bool isSelectionkeypressed = false;
        /// <summary>
        /// Canvas that receives new shape controls; it starts as bodyCanvas and
        /// AddDrawingShapeControls falls back to bodyCanvas when it is null.
        /// </summary>
        public Canvas drawingCanvas = null;
        /// <summary>
        /// Line and polygon controls receive clicks on their inner Shape children;
        /// GetControlByEventSouce maps such a child back to the control, and the press handler
        /// skips starting a selection for these types.
        /// </summary>
        private Type[] specialArr = new Type[] { typeof(LineControl), typeof(PolygonControl) };
        /// <summary>
        /// Follows DrawInConcurrency through OnDrawInConcurrencyChanged.
        /// </summary>
        public bool IsRecCenter = true;
        /// <summary>
        /// Every shape control in creation order; Tab cycles through it, GetUniqueIdName checks its
        /// IDs, and the centre-rectangle callbacks resize its first entry.
        /// </summary>
        public List<IReportItemControl> DrawingShapeList = new List<IReportItemControl>();
        /// <summary>
        /// Builds the menu, the empty collections and one model per drawing kind, then the shared
        /// zoom transform; nearest-neighbour scaling keeps zoomed image pixels as sharp blocks.
        /// </summary>
        public DesignPanel()
        {
            DefaultStyleKey = typeof(DesignPanel);
            SelectedDrawingShapeList = new List<IReportItemControl>();
            Items = new ObservableCollection<object>();
            Shapes = new ObservableCollection<ZalmeFen.Controls.ControlCanvas.Model.PrimShape>();
            CreateContextMenu();
            // The models take ShapeThickness / scaleLevel at this moment, which is 2 with the
            // defaults.
            _lineModel = new LineShapeModel { ItemType = DrawingReportItem.Line, StrokeThinkness = ShapeThickness / scaleLevel, Panel = this };
            _rectModel = new RectShapeModel { ItemType = DrawingReportItem.Rectangle, Panel = this };
            _circleModel = new CircleShapeModel { ItemType = DrawingReportItem.Circle, Panel = this };
            _pointModel = new PointShapeModel { ItemType = DrawingReportItem.Point, Panel = this };
            _measureModel = new MeasureShapeModel { ItemType = DrawingReportItem.Measure, StrokeThinkness = ShapeThickness / scaleLevel, Panel = this };
            _polygonModel = new PolygonShapeModel(this) { ItemType = DrawingReportItem.Polygon, StrokeThinkness = ShapeThickness / scaleLevel, Panel = this };
            _measureAngleModel = new MeasureAngleShapeModel
            {
                ItemType = DrawingReportItem.MeasureAngle,
                StrokeThinkness = ComputeHelper.GetStokeThickness(this),
                Panel = this,
            };
            _measureHModel = new MeasureHShapeModel
            {
                ItemType = DrawingReportItem.MeasureHShape,
                StrokeThinkness = ComputeHelper.GetStokeThickness(this),
                Panel = this,
            };
            transformGroup = new TransformGroup();
            // Scale is added before translate so the group maps p to p * scale + translate, the
            // form the wheel handler's pan formula assumes.
            transformGroup.Children.Add(scale);
            transformGroup.Children.Add(translate);
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
        }
        /// <summary>
        /// 右键菜单
        /// </summary>
        private void CreateContextMenu()
        {
            // Builds the right-click menu; the CenterRec entry runs AddLine_Click, which replaces
            // all existing shapes with the centre rectangle.
            ContextMenu = new ContextMenu();
            var import = new MenuItem { Header = "Import image" };
            import.Click += ImportImage_Click;
            ContextMenu.Items.Add(import);
            var save = new MenuItem { Header = "Save image" };
            save.Click += SaveImage_Click;
            ContextMenu.Items.Add(save);
            var point = new MenuItem { Header = "Point" };
            point.Click += Point_Click;
            ContextMenu.Items.Add(point);
            var line = new MenuItem { Header = "Line" };
            line.Click += Line_Click;
            ContextMenu.Items.Add(line);
            var circle = new MenuItem { Header = "Circle" };
            circle.Click += Circle_Click;
            ContextMenu.Items.Add(circle);
            var rectangle = new MenuItem { Header = "Rectangle" };
            rectangle.Click += Rect_Click;
            ContextMenu.Items.Add(rectangle);
            var Recc = new MenuItem { Header = "CenterRec" };
            Recc.Click += AddLine_Click;
            ContextMenu.Items.Add(Recc);
            var Polygon = new MenuItem { Header = "Polygon" };
            Polygon.Click += Polygon_Click;
            ContextMenu.Items.Add(Polygon);
            var Measure = new MenuItem { Header = "Measure" };
            Measure.Click += Measure_Click;
            ContextMenu.Items.Add(Measure);
            var MeasureH = new MenuItem { Header = "MeasureH" };
            MeasureH.Click += MeasureHShape_Click;
            ContextMenu.Items.Add(MeasureH);
            var MeasureAngle = new MenuItem { Header = "MeasureAngle" };
            MeasureAngle.Click += MeasureAngle_Click;
            ContextMenu.Items.Add(MeasureAngle);

            var deleteAll = new MenuItem { Header = "Clear" };
            deleteAll.Click += Clear_Click;
            ContextMenu.Items.Add(deleteAll);
        }
        //导入图片
        private void ImportImage_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "Image File (*.bmp;*.png;*.jpg;*.jpeg;*.gif;*.tif)|*.bmp;*.png;*.jpg;*.jpeg;*.gif;*.tif"
            };
            // ShowDialog returns a nullable bool, and Value is true only when the user confirmed a
            // file.
            if (openFileDialog.ShowDialog().Value)
            {
                try
                {
                    // Resetting to null first makes a second pick of the same path still count as
                    // a property change, so the file is loaded again; IsClear then removes every
                    // shape.
                    ImportFile = null;
                    ImportFile = openFileDialog.FileName;
                    IsClear = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
        /// <summary>
        /// Guards against starting a second save while the background write of the first is still
        /// running; the background task resets it.
        /// </summary>
        private bool isInExport = false;
        /// <summary>
        /// Writes the current image as BMP on a worker thread through the calibration manager; with
        /// no image it returns silently, and a second click during a save shows a message instead.
        /// </summary>
        private async void SaveImage_Click(object sender, RoutedEventArgs e)
        {
            if (isInExport)
            {
                MessageBox.Show("上一张图片正在导出中,请勿重复操作");
                return;
            }
            if (currentImage == null)
            {
                return;
            }
            var savefile = new SaveFileDialog
            {
                Filter = "bmp|*.bmp"
            };
            if (savefile.ShowDialog().Value)
            {
                // Set before the task starts and cleared in the task's finally block, so it is
                // cleared whether the write succeeds or fails.
                isInExport = true;
                var width = currentImage.PixelWidth;
                var height = currentImage.PixelHeight;
                // The back buffer pointer is captured on the UI thread, and the save reads the
                // live buffer with no copy. The bitmap is held for the whole save so its buffer
                // stays valid.
                var image = currentImage;
                var buffer = currentImage.BackBuffer;
                await System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        // Wraps height, width and the raw buffer pointer for the calibration
                        // library's image writer.
                        var output = new SemiParams.Camera(height, width, "byte", buffer);
                        SemiCalib.CalibManager.Instance.WriteImage(output, savefile.FileName);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    finally
                    {
                        GC.KeepAlive(image);
                        isInExport = false;
                    }
                });
            }
        }
        /// <summary>
        /// Copies currentImage into a new GDI+ bitmap of matching depth; it requires an image to be
        /// loaded, since currentImage is read without a check.
        /// </summary>
        public Bitmap GetBitmap()
        {
            var width = currentImage.PixelWidth;
            var height = currentImage.PixelHeight;
            // Bytes per pixel from the row stride, e.g. a 100-pixel-wide Bgr24 image with stride
            // 300 gives 3 and a 24-bit bitmap; Gray8 gives 1 and anything else falls to the 32-bit
            // default.
            var depth = currentImage.BackBufferStride / width;
            Bitmap bitmap;
            switch (depth)
            {
                case 1:
                    bitmap = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
                    // A new 8-bit indexed bitmap does not come with a gray palette, so entry k is
                    // set to the gray (k, k, k) to show the bytes as gray levels.
                    var colorPalette = bitmap.Palette;
                    for (var k = 0; k < 256; k++)
                    {
                        colorPalette.Entries[k] = System.Drawing.Color.FromArgb(k, k, k);
                    }
                    bitmap.Palette = colorPalette;
                    break;
                case 3:
                    bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                    break;
                default:
                    bitmap = new Bitmap(width, height, PixelFormat.Format32bppRgb);
                    break;
            }
            // for later pointer manipulation, lock the bitmap bits
            var data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, bitmap.PixelFormat);

            var stride = data.Stride;
            // total bytes to copy
            var bytes = stride * height;
            // The copy length uses the GDI+ stride, so it assumes the WriteableBitmap rows have
            // that same stride.
            ImageProcess.CopyMemory(data.Scan0, currentImage.BackBuffer, bytes);
            bitmap.UnlockBits(data);
            return bitmap;
        }
        private void Point_Click(object sender, RoutedEventArgs e)
        {
            // Point, circle and rectangle reuse their cached models; setting the type runs
            // ReportTypeChange, which puts the model into DrawingShapeContent.
            SelectedReportItemType = DrawingReportItem.Point;
        }
        private void Line_Click(object sender, RoutedEventArgs e)
        {
            // A fresh model is built before the type is set, because setting the type is what
            // copies the cached model into DrawingShapeContent.
            _lineModel = new LineShapeModel { ItemType = DrawingReportItem.Line, StrokeThinkness = ShapeThickness / scaleLevel, Panel = this };
            SelectedReportItemType = DrawingReportItem.Line;
        }
        private void Circle_Click(object sender, RoutedEventArgs e)
        {
            SelectedReportItemType = DrawingReportItem.Circle;
        }
        private void Rect_Click(object sender, RoutedEventArgs e)
        {
            SelectedReportItemType = DrawingReportItem.Rectangle;
        }
        private void Measure_Click(object sender, RoutedEventArgs e)
        {
            _measureModel = new MeasureShapeModel { ItemType = DrawingReportItem.Measure, StrokeThinkness = ShapeThickness / scaleLevel, Panel = this };
            SelectedReportItemType = DrawingReportItem.Measure;
        }
        private void Polygon_Click(object sender, RoutedEventArgs e)
        {
            _polygonModel = new PolygonShapeModel(this) { ItemType = DrawingReportItem.Polygon, StrokeThinkness = ShapeThickness / scaleLevel, Panel = this };
            SelectedReportItemType = DrawingReportItem.Polygon;
        }
        private void MeasureAngle_Click(object sender, RoutedEventArgs e)
        {
            _measureAngleModel = new MeasureAngleShapeModel
            {
                ItemType = DrawingReportItem.MeasureAngle,
                StrokeThinkness = ComputeHelper.GetStokeThickness(this),
                Panel = this,
            };
            SelectedReportItemType = DrawingReportItem.MeasureAngle;
        }
        private void MeasureHShape_Click(object sender, RoutedEventArgs e)
        {
            _measureHModel = new MeasureHShapeModel
            {
                ItemType = DrawingReportItem.MeasureHShape,
                StrokeThinkness = ComputeHelper.GetStokeThickness(this),
                Panel = this,
            };
            SelectedReportItemType = DrawingReportItem.MeasureHShape;
        }
        /// <summary>
        /// Replaces every shape with one rectangle centred on the canvas at the default 160 by 130
        /// displayed units; it is called from the menu, from OnApplyTemplate and from the
        /// crossing-line and ratio callbacks.
        /// </summary>
        public void AddLine_Click(object sender, RoutedEventArgs e)
        {
            //添加中心矩形
            var item = new ZalmeFen.Controls.ControlCanvas.Model.PrimShape();
            item.Region = new ZalmeFen.Controls.ControlCanvas.Model.RectRegion();

            //调用即清除已有形状
            if (item != null && bodyCanvas != null)
            {
                // Clearing Shapes raises Reset, which removes the shape controls and the selection
                // before the new rectangle is added.
                Shapes.Clear();
                DrawingShapeList.Clear();
                var model = item.Region as ZalmeFen.Controls.ControlCanvas.Model.RectRegion;
                // Region geometry is in image pixels: for an 800 by 600 canvas with both ratios 2
                // the centre is (800, 600) and the size 320 by 260, which AddDrawingShapeControls
                // divides back to 160 by 130 centred at (400, 300).
                model.CenterPoint = new Point(bodyCanvas.Width / 2.0 * WidthRatio, bodyCanvas.Height / 2.0 * HeightRatio);
                // Setting these runs the width and height callbacks, but Shapes is empty at this
                // point so they find no "b0" shape and do nothing.
                CenterRecWidth = 160.0;
                CenterRecHeight = 130.0;
                model.Width = CenterRecWidth * WidthRatio;
                model.Height = CenterRecHeight * HeightRatio;

                // The name "b0" is what the CenterRecWidth and CenterRecHeight callbacks look for;
                // the Id is replaced with a fresh one when the Add event creates the control.
                item.Region.Name = "b0";
                item.Region.Id = 0;
                Shapes.Add(item);
            }
        }
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            Clear();
        }

        #region Override
        /// <summary>
        /// Looks up the template parts and attaches the handlers; each handler is removed before it
        /// is added so applying the template again does not attach it twice, and a missing
        /// imageControl or BodyCanvas part would throw at its first subscription.
        /// </summary>
        public override void OnApplyTemplate()
        {
            bodyGrid = GetTemplateChild("BodyGrid") as Grid;
            imageControl = GetTemplateChild("imageControl") as Image;
            imageControl.SizeChanged -= ImageControl_SizeChanged;
            imageControl.SizeChanged += ImageControl_SizeChanged;
            MouseLeftButtonDown -= DesignPanel_MouseLeftButtonDown;
            MouseLeftButtonDown += DesignPanel_MouseLeftButtonDown;
            PreviewKeyDown -= DesignPanel_PreviewKeyDown;
            PreviewKeyDown += DesignPanel_PreviewKeyDown;
            PreviewKeyUp -= DesignPanel_PreviewKeyUp;
            PreviewKeyUp += DesignPanel_PreviewKeyUp;
            bodyCanvas = GetTemplateChild("BodyCanvas") as Canvas;
            bodyCanvas.PreviewMouseLeftButtonDown -= BodyCanvas_PreviewMouseLeftButtonDown;
            bodyCanvas.PreviewMouseLeftButtonDown += BodyCanvas_PreviewMouseLeftButtonDown;
            bodyCanvas.MouseLeftButtonDown -= BodyCanvas_MouseLeftButtonDown;
            bodyCanvas.MouseLeftButtonDown += BodyCanvas_MouseLeftButtonDown;
            bodyCanvas.MouseLeftButtonUp -= BodyCanvas_MouseLeftButtonUp;
            bodyCanvas.MouseLeftButtonUp += BodyCanvas_MouseLeftButtonUp;
            bodyCanvas.MouseMove -= BodyCanvas_MouseMove;
            bodyCanvas.MouseMove += BodyCanvas_MouseMove;
            bodyCanvas.MouseWheel -= BodyCanvas_MouseWheel;
            bodyCanvas.MouseWheel += BodyCanvas_MouseWheel;
            bodyCanvas.DragOver -= BodyCanvas_DragOver;
            bodyCanvas.DragOver += BodyCanvas_DragOver;
            bodyCanvas.DragLeave -= BodyCanvas_DragLeave;
            bodyCanvas.DragLeave += BodyCanvas_DragLeave;
            PxGRYShow = GetTemplateChild("pxGRYShow") as System.Windows.Controls.Primitives.Popup;

            bodyCanvas.SizeChanged -= BodyCanvas_SizeChanged;
            bodyCanvas.SizeChanged += BodyCanvas_SizeChanged;
            // New shape controls go to the template canvas from here on.
            drawingCanvas = bodyCanvas;
            // The crossing-line callback may have run before the canvas existed, so the centre
            // rectangle is added here once bodyCanvas is known.
            if (IsCrossingLineVisible && bodyCanvas != null)
            {
                AddLine_Click(this, null);
            }

        }

        /// <summary>
        /// The ruler follows the image's displayed height, so it is redrawn whenever the image
        /// control changes size while the ruler is shown.
        /// </summary>
        private void ImageControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (IsShowRuler)
            {
                DrawRuler();
            }
        }
        /// <summary>
        /// Rebuilds the ruler on a new canvas over the grid, replacing the old one; tick spacing
        /// comes from the camera calibration and the current zoom.
        /// </summary>
        private void DrawRuler()
        {
            if (bodyGrid == null) { return; }
            if (bodyGrid.Children.Contains(RulerCanvas))
            {
                bodyGrid.Children.Remove(RulerCanvas);
            }
            RulerCanvas = new Canvas();
            var width = bodyGrid.ActualWidth;

            // Defaults used when no camera is set; with the vertical default the tick spacing is
            // 0.01 / 0.0001 = 100 units at zoom 1.
            var pixelDistence = 1.0;
            var pixelHightDistence = 0.0001;
            if (CameraID != "")
            {
                SemiCalib.CalibManager.Instance.get_pixel_scale(CameraID, 0, ref pixelDistence, ref pixelHightDistence);
            }

            // Spacing between ticks is 0.01 divided by the vertical pixel scale, times the zoom; a
            // vertical scale of 0.002 at zoom 2 gives 0.01 / 0.002 * 2 = 10 units between ticks.
            var ruleDistance = 0.01 / Math.Abs(pixelHightDistence) * scaleLevel;

            //获取缩放后imageControl.ActualHeight的中间点
            var ScaleCenter = scale.Transform(new Point(0, imageControl.ActualHeight * 0.5));

            //画左边标尺
            DrawRulerPart(imageControl.ActualHeight * scaleLevel, width, ruleDistance, ScaleCenter.Y + VisualTreeHelper.GetOffset(imageControl).Y, false, true);
            //画右边标尺
            DrawRulerPart(imageControl.ActualHeight * scaleLevel, width, ruleDistance, ScaleCenter.Y + VisualTreeHelper.GetOffset(imageControl).Y, false, false);

            // The new ruler canvas is added last, after both edges have been filled with tick
            // lines.
            bodyGrid.Children.Add(RulerCanvas);
        }
        /// <summary>
        /// Draws red tick lines at pixelDistence steps up and down from centerY along the left edge
        /// or, when left is false, the right edge; every tenth tick and the one at the centre are
        /// 30 long, every fifth 20, the rest 10.
        /// </summary>
        private void DrawRulerPart(double height, double width, double pixelDistence, double centerY, bool drawFull, bool left)
        {
            // On the right edge the tick lengths are measured inward from width, so both rulers
            // point into the image.
            var start = left ? 0 : width;
            var mark1 = left ? 10 : width - 10;
            var mark2 = left ? 20 : width - 20;
            var end = left ? 30 : width - 30;
            var cnt1 = 0; //上半的刻度数量,从0开始
            var cnt2 = 0; //下半的刻度数量
            var flag = false;//处理丢失半个标尺的情况
            //上半边的刻度
            var height1 = drawFull ? (centerY > 0 ? centerY : 0) : (height * 0.5);

            //下半边的刻度
            var height2 = drawFull ? (height - centerY > 0 ? (height - centerY) : 0) : (height * 0.5);
            // With pixelDistence 10 and height1 50 the ticks sit at offsets 0, 10, 20, 30 and 40,
            // five lines above the centre.
            for (var i = 0.0; i < height1; i += pixelDistence)
            {
                var line = new Line { Stroke = Brushes.Red, StrokeThickness = 1 };
                // The first upper tick is the long line at centerY; flag records that it was
                // drawn.
                if (cnt1 == 0)
                {
                    line.X1 = start;
                    line.Y1 = centerY;
                    line.X2 = end;
                    line.Y2 = centerY;
                    flag = true;
                }
                else if (cnt1 % 10 == 0)
                {
                    line.X1 = start;
                    line.Y1 = centerY - i;
                    line.X2 = end;
                    line.Y2 = centerY - i;
                }
                else if (cnt1 % 5 == 0)
                {
                    line.X1 = start;
                    line.Y1 = centerY - i;
                    line.X2 = mark2;
                    line.Y2 = centerY - i;
                }
                else
                {
                    line.X1 = start;
                    line.Y1 = centerY - i;
                    line.X2 = mark1;
                    line.Y2 = centerY - i;
                }
                RulerCanvas.Children.Add(line);

                cnt1++;
            }
            for (var i = 0.0; i < height2; i += pixelDistence)
            {
                var line = new Line { Stroke = Brushes.Red, StrokeThickness = 1 };
                // The lower loop draws its own centre line only when the upper loop drew nothing;
                // otherwise cnt2 0 falls through to the every-tenth branch at offset 0.
                if (cnt2 == 0 && !flag)
                {
                    line.X1 = start;
                    line.Y1 = centerY;
                    line.X2 = end;
                    line.Y2 = centerY;
                }
                else if (cnt2 % 10 == 0)
                {
                    line.X1 = start;
                    line.Y1 = centerY + i;
                    line.X2 = end;
                    line.Y2 = centerY + i;
                }
                else if (cnt2 % 5 == 0)
                {
                    line.X1 = start;
                    line.Y1 = centerY + i;
                    line.X2 = mark2;
                    line.Y2 = centerY + i;
                }
                else
                {
                    line.X1 = start;
                    line.Y1 = centerY + i;
                    line.X2 = mark1;
                    line.Y2 = centerY + i;
                }
                RulerCanvas.Children.Add(line);
                cnt2++;
            }
        }

        /// <summary>
        /// Recomputes both ratios from the image's new size and moves each shape control to its
        /// stored pixel position divided by the new ratios, so shapes stay on the same image
        /// pixels; e.g. PixLeft 400 with a new WidthRatio of 4 gives ItemLeft 100.
        /// </summary>
        private void BodyCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var canvas = sender as Canvas;
            WidthRatio = ImageWidth / imageControl.ActualWidth;
            HeightRatio = ImageHeight / imageControl.ActualHeight;
            foreach (var t in canvas.Children)
            {
                if (!(t is IReportItemControl))
                {
                    continue;
                }
                var control = t as IReportItemControl;

                //存储在current像素单位下的坐标
                control.ItemTop = control.PixTop / HeightRatio;
                control.ItemLeft = control.PixLeft / WidthRatio;
                control.ItemWidth = control.PixWidth / WidthRatio;
                control.ItemHeight = control.PixHeight / HeightRatio;
            }
        }
        /// <summary>
        /// 清空
        /// </summary>
        public void Clear()
        {
            // Clearing Shapes raises Reset, which removes the shape controls; IsClear is set back
            // to false so it can be used as a trigger again.
            Items.Clear();
            Shapes.Clear();
            IsClear = false;
        }
        /// <summary>
        /// Outside polygon mode a right click only applies IsShowContext to the menu; in polygon
        /// mode it hides the menu and finishes the polygon being drawn.
        /// </summary>
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            if (SelectedReportItemType != DrawingReportItem.Polygon)
            {
                ContextMenu.Visibility = IsShowContext ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                ContextMenu.Visibility = Visibility.Collapsed;
                // Lets the polygon model finish its point list before the visibility check decides
                // whether a region is created.
                DrawingShapeContent.MouseRightButtonDown();
                if (DrawingShapeContent != null && DrawingShapeContent.ShapeVisiable && SelectedReportItemType != DrawingReportItem.None)
                {
                    // The polygon is turned into a region and added to Shapes from the press and
                    // end points the model holds.
                    AddReportItem();
                    e.Handled = true;
                }
                else if (SelectedReportItemType == DrawingReportItem.None && !isSelectionkeypressed && isSelection)
                {
                    //Set selected report items
                    selectionEndPoint = e.GetPosition(bodyCanvas);
                    foreach (UIElement item in bodyCanvas.Children)
                    {
                        if (item is IReportItemControl)
                        {
                            if (IsInsideSelection(item, selectionEndPoint))
                            {
                                var n = item as IReportItemControl;
                                n.IsItemSelected = true;
                                SelectedDrawingShapeList.Add(n);
                                break;
                            }
                        }
                    }
                    if (bodyCanvas is RectangleControl && SelectedDrawingShapeList.Count > 1)
                    {
                        var rec = bodyCanvas as RectangleControl;
                        rec.IsItemSelected = false;
                        SelectedDrawingShapeList.Remove(rec);
                    }

                    isSelection = false;
                }
                // Leaves drawing mode the same way mouse-up does: release capture, hide the
                // preview, reset the type to None and drop the model.
                if (DrawingShapeContent != null)
                {
                    bodyCanvas.ReleaseMouseCapture();
                    DrawingShapeContent.ShapeVisiable = false;
                    SelectedReportItemType = DrawingReportItem.None;
                    DrawingShapeContent = null;
                }
            }
            base.OnPreviewMouseRightButtonDown(e);
        }
        private void DesignPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the panel gives it keyboard focus so Delete, Tab, Escape and the modifier
            // keys reach its key handlers.
            Focus(); // 窗体获得焦点时响应按键事件
        }
        /// <summary>
        /// Delete removes the selected shapes' models, Tab moves the selection, Escape clears it,
        /// Ctrl+A selects every shape control, and Ctrl or Shift sets isSelectionkeypressed; Ctrl
        /// also opens the gray-value popup.
        /// </summary>
        internal void DesignPanel_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // Removing the models from Shapes raises the Remove events that take the controls
                // off the canvas.
                DeleteSelectedShapes();
            }
            else if (e.Key == Key.Tab)
            {
                //选中元素后按下Tab键可循环切换元素
                if (SelectedDrawingShapeList.Count() > 0)
                {
                    var item = SelectedDrawingShapeList.FirstOrDefault();
                    var index = DrawingShapeList.IndexOf(item);
                    // Tab moves to the next shape, from the last back to the first; an index of -1
                    // (the selected shape is not in the list) leaves Tab without effect.
                    if (index >= 0)
                    {
                        SelectedDrawingShapeList.Clear();
                        DrawingShapeList[index].IsItemSelected = false;
                        // With three shapes, index 1 moves to 2 and index 2 wraps to 0.
                        var next = index == DrawingShapeList.Count() - 1 ? 0 : index + 1;
                        DrawingShapeList[next].IsItemSelected = true;
                        SelectedDrawingShapeList.Add(DrawingShapeList[next]);
                    }
                }
            }
            else if (e.Key == Key.Escape)
            {
                //清除选中的元素
                foreach (var shape in SelectedDrawingShapeList)
                {
                    if (shape != null)
                    {
                        shape.IsItemSelected = false;
                    }
                }
                SelectedDrawingShapeList.Clear();
            }
            // ctrl shift 
            if (e.Key == Key.LeftCtrl
                || e.Key == Key.LeftShift
                || e.Key == Key.RightCtrl
                || e.Key == Key.RightShift) { isSelectionkeypressed = true; }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.A)
            {
                foreach (var shape in SelectedDrawingShapeList)
                {       //清除选中的元素
                    if (shape != null)
                    {
                        shape.IsItemSelected = false;
                    }
                }
                SelectedDrawingShapeList.Clear();
                // Selects every shape control on the canvas, after first clearing any existing
                // selection so no control appears twice in the list.
                foreach (UIElement item in bodyCanvas.Children)
                {
                    var temp = item as IReportItemControl;
                    if (temp != null)
                    {
                        temp.IsItemSelected = true;
                        SelectedDrawingShapeList.Add(temp);
                    }
                }
            }
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                PxGRYShow.IsOpen = true;
            }

        }
        /// <summary>
        /// Releasing Ctrl or Shift ends toggle-selection mode, and releasing Ctrl closes the
        /// gray-value popup.
        /// </summary>
        private void DesignPanel_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl
                || e.Key == Key.LeftShift
                || e.Key == Key.RightCtrl
                || e.Key == Key.RightShift) { isSelectionkeypressed = false; }
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                PxGRYShow.IsOpen = false;
            }
        }
        /// <summary>
        /// Handles a left press: selects a clicked shape, toggles it when Ctrl or Shift is held,
        /// otherwise starts a selection, then starts the drawing model at the press point and
        /// captures the mouse when a new shape is being created.
        /// </summary>
        private void BodyCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // Hides the preview of any earlier drawing before this press decides what happens.
            if (DrawingShapeContent != null)
            {
                DrawingShapeContent.ShapeVisiable = false;
            }

            //有类型说明处于选中状态
            var createShape = SelectedReportItemType != DrawingReportItem.None;
            IReportItemControl temporaryControl = null;
            var sourceElement = GetControlByEventSouce(e);
            // A plain click on a shape control selects it and marks the event handled; a handled
            // preview event also stops the canvas's bubbling MouseLeftButtonDown, so
            // double-clicking a shape does not reset the zoom.
            if (sourceElement is IReportItemControl && sourceElement != temporaryControl && !isSelectionkeypressed)
            {
                var item = sourceElement as IReportItemControl;
                item.IsItemSelected = true;
                item.IsFocusedItem = false;
                SelectedDrawingShapeList.Add(item);
                temporaryControl = item;
                e.Handled = true;
            }
            //排除特殊元素
            else if (!specialArr.Contains(sourceElement.GetType()))
            {
                //全新的点击行为
                if (temporaryControl != null)
                {
                    temporaryControl.IsItemSelected = false;
                    temporaryControl.IsFocusedItem = false;
                    temporaryControl = null;
                }
                //元素可以选中
                isSelection = false;
                selectionStartPoint = Mouse.GetPosition(bodyCanvas);
            }
            //注意此处是针对之前命中的元素置为击中态
            if (sourceElement is IReportItemControl && sourceElement == temporaryControl && !isSelectionkeypressed)
            {
                temporaryControl.IsFocusedItem = true;
            }

            // The press point is recorded before the model's MouseDown so later moves and the
            // release measure from it.
            canvasStartingPoint = e.GetPosition(bodyCanvas);
            // With Ctrl or Shift held, a click on a shape flips its selection instead of adding
            // it.
            if (isSelectionkeypressed)
                if (sourceElement is IReportItemControl && bodyCanvas != null)
                {
                    var item = sourceElement as IReportItemControl;
                    if (item.IsItemSelected)
                    {
                        item.IsItemSelected = false;
                        item.IsFocusedItem = false;
                        SelectedDrawingShapeList.Remove(item);
                    }
                    else
                    {
                        item.IsItemSelected = true;
                        SelectedDrawingShapeList.Add(item);
                    }
                    temporaryControl = item;
                    e.Handled = true;
                }

            //创建元素实例态设置上属性
            if (DrawingShapeContent != null && bodyCanvas != null)
            {
                // Makes the preview visible and tells the model where the drag starts.
                DrawingShapeContent.ShapeVisiable = true;
                DrawingShapeContent.MouseDown(canvasStartingPoint);
            }
            //发起元素选中的事件触发
            if (temporaryControl == null && SelectedReportItemType == DrawingReportItem.None)
            {
                //钥屏蔽掉Gridsplitter控件
                if (!(sourceElement is GridSplitter))
                {
                    // A press on empty canvas while not drawing raises the selection event with
                    // empty arguments, which listeners receive as a click on nothing.
                    RaiseDrawingShapeSelectedEvent(this, new SelectedItemEventArgs { });
                }
            }
            if (DrawingShapeContent != null && !(sourceElement is GridSplitter) && createShape && temporaryControl == null)
            {
                // Capturing the mouse keeps mouse-up on this canvas even when released outside it;
                // the release handler clamps the points to the canvas and releases capture.
                bodyCanvas.CaptureMouse();
            }
        }

        public event ReportItemSelectedEvent ReportItemSelected;
        /// <summary>
        /// Invokes ReportItemSelected when there are subscribers; it is also used to forward each
        /// shape control's own selection event.
        /// </summary>
        public void RaiseDrawingShapeSelectedEvent(object sender, SelectedItemEventArgs arg)
        {
            if (ReportItemSelected != null)
            {
                ReportItemSelected(sender, arg);
            }
        }
        /// <summary>
        /// Clears the focused flag on every selected control, then returns the event source,
        /// replacing an inner Shape whose logical parent is a LineControl or PolygonControl with
        /// that parent.
        /// </summary>
        private UIElement GetControlByEventSouce(MouseButtonEventArgs e)
        {
            //发起选中前需要将之前的控件选中态重置

            foreach (IReportItemControl control in SelectedDrawingShapeList)
            {
                control.IsFocusedItem = false;
            }

            var sourceElement = e.Source as UIElement;
            // The source is assumed to be a FrameworkElement; its logical Parent is what
            // identifies the owning line or polygon control.
            var sourceElementParent = (e.Source as FrameworkElement).Parent;
            //如果元素是特殊类型的子元素,那就转换成该特殊类型
            if (sourceElement is Shape && sourceElementParent != null && specialArr.Contains(sourceElementParent.GetType()))
            {
                sourceElement = sourceElementParent as UIElement;
            }

            return sourceElement;
        }
        private void BodyCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click resets zoom and pan to identity and redraws the ruler at the new
            // scale.
            if (e.ClickCount == 2)
            {
                scale.ScaleX = 1;
                scale.ScaleY = 1;
                scaleLevel = 1;
                translate.X = 0;
                translate.Y = 0;
                bodyCanvas.RenderTransform = transformGroup;
                imageControl.RenderTransform = transformGroup;
                if (IsShowRuler)
                {
                    DrawRuler();
                }
            }
        }
        /// <summary>
        /// 添加形状元素
        /// </summary>
        /// <param name="shape"></param>
        public void AddDrawingShapeControls(ZalmeFen.Controls.ControlCanvas.Model.PrimShape shape)
        {
            // Called for each item added to Shapes; it converts the region's image-pixel geometry
            // into a control in displayed units by dividing by the ratios, then registers and
            // selects it.
            if (shape == null) { return; }
            IReportItemControl shapeControl = null;
            // The Id is always replaced with a fresh unique one, while the generated name is used
            // only when the region has none, so names like "b0" survive.
            GetUniqueIdName(out string name, out int id);
            shape.Region.Id = id;
            if (shape.Region.Name == null)
            {
                shape.Region.Name = name;
            }
            if (shape.Region is ZalmeFen.Controls.ControlCanvas.Model.RectRegion rect)
            {
                shapeControl = new RectangleControl(this);
                var temp = shapeControl as RectangleControl;
                shapeControl.ID = id;
                shapeControl.ItemName = shape.Region.Name;
                // Example: centre (400, 300), width 200, height 100 and both ratios 2 give top
                // (300 - 50) / 2 = 125, left (400 - 100) / 2 = 150 and a 100 by 50 control.
                shapeControl.ItemTop = (rect.CenterPoint.Y - rect.Height / 2) / HeightRatio;
                shapeControl.ItemLeft = (rect.CenterPoint.X - rect.Width / 2) / WidthRatio;
                shapeControl.ItemWidth = rect.Width / WidthRatio;
                shapeControl.ItemHeight = rect.Height / HeightRatio;
                // The dashed look comes from a VisualBrush built from the selection box with a
                // dash pattern of 5, used as the border brush.
                if (!SolidShape)
                {
                    temp.border.BorderThickness = new Thickness(ShapeThickness / scaleLevel);
                    temp.selectionbox.StrokeThickness = ShapeThickness / scaleLevel;
                    //画虚框
                    temp.selectionbox.StrokeDashArray = new DoubleCollection { 5 };
                    temp.selectionbox.StrokeThickness = ShapeThickness / scaleLevel;
                    var temVisualBrush = new VisualBrush();
                    temVisualBrush.Visual = temp.selectionbox;
                    temp.border.BorderBrush = temVisualBrush;
                }
                else
                {
                    temp.border.BorderThickness = new Thickness(ShapeThickness / scaleLevel);
                    temp.selectionbox.StrokeThickness = ShapeThickness / scaleLevel;
                }
                if (FillRangeColor != null)
                {
                    temp.border.Background = FillRangeColor;
                    temp.selectionbox.Fill = FillRangeColor;
                }
            }
            else if (shape.Region is ZalmeFen.Controls.ControlCanvas.Model.LineRegion l)
            {
                shapeControl = new LineControl(this);
                var temp = shapeControl as LineControl;
                shapeControl.ID = id;
                shapeControl.ItemName = shape.Region.Name;
                // Width and height are P1 minus P0, so they are negative when the line runs left
                // or up; the line branch of UpdateDrawingShapeSize handles those negative sizes.
                shapeControl.ItemTop = l.P0.Y / HeightRatio;
                shapeControl.ItemLeft = l.P0.X / WidthRatio;
                shapeControl.ItemWidth = (l.P1.X - l.P0.X) / WidthRatio;
                shapeControl.ItemHeight = (l.P1.Y - l.P0.Y) / HeightRatio;
                if (!SolidShape)
                {
                    temp.InnerLine.StrokeThickness = ShapeThickness / scaleLevel;
                }
                else
                {
                    temp.InnerLine.StrokeThickness = ShapeThickness / scaleLevel;
                }
            }
            else if (shape.Region is ZalmeFen.Controls.ControlCanvas.Model.MeasureRegion m)
            {
                shapeControl = new MeasureControl(this);
                var temp = shapeControl as MeasureControl;
                shapeControl.ID = id;
                shapeControl.ItemName = shape.Region.Name;
                shapeControl.ItemTop = m.P0.Y / HeightRatio;
                shapeControl.ItemLeft = m.P0.X / WidthRatio;
                shapeControl.ItemWidth = (m.P1.X - m.P0.X) / WidthRatio;
                shapeControl.ItemHeight = (m.P1.Y - m.P0.Y) / HeightRatio;

                // Without a camera the scale factors stay 1, so the figures are in image pixels.
                var xPixel = 1.0;
                var yPixel = 1.0;
                if (CameraID != "")
                {
                    SemiCalib.CalibManager.Instance.get_pixel_scale(CameraID, 0, ref xPixel, ref yPixel);
                }
                // ItemWidth * WidthRatio restores the pixel span; e.g. spans of 60 and 80 pixels
                // with a scale of 0.005 give 0.3 and 0.4, and a length of 0.5.
                var width = Math.Abs(shapeControl.ItemWidth * xPixel * WidthRatio);
                var height = Math.Abs(shapeControl.ItemHeight * yPixel * HeightRatio);
                var length = Math.Sqrt(width * width + height * height);

                temp.Text.Text = String.Format("  Length: {0:N2}mm\n  Width:   {1:N2}mm\n  Height:  {2:N2}mm", length, width, height);
                // The label sits at the midpoint of P0 and P1.
                temp.Text.X = (m.P0.X + m.P1.X) / 2;
                temp.Text.Y = (m.P0.Y + m.P1.Y) / 2;
            }
            else if (shape.Region is ZalmeFen.Controls.ControlCanvas.Model.PolygonRegion p)
            {
                shapeControl = new PolygonControl(this, p);
                var polygon = shapeControl as PolygonControl;
                shapeControl.ID = id;
                shapeControl.ItemName = shape.Region.Name;
                //点数不足时不画多边形
                if (polygon.InnerLine.Points.Count < 3) { return; }
                if (double.IsInfinity(p.P0.X) || double.IsInfinity(p.P0.Y) || double.IsInfinity(p.Width) || double.IsInfinity(p.Height)) { return; }

                shapeControl.ItemTop = p.P0.Y / HeightRatio;
                shapeControl.ItemLeft = p.P0.X / WidthRatio;
                shapeControl.ItemWidth = p.Width / WidthRatio;
                shapeControl.ItemHeight = p.Height / HeightRatio;
                if (!SolidShape)
                {
                    polygon.InnerLine.StrokeThickness = ShapeThickness / scaleLevel;
                    //虚线
                    polygon.InnerLine.StrokeDashArray = new DoubleCollection { 5 };
                }
                else
                {
                    polygon.InnerLine.StrokeThickness = ShapeThickness / scaleLevel;
                }
                if (FillRangeColor != null)
                {
                    polygon.InnerLine.Fill = FillRangeColor;
                }
            }
            else if (shape.Region is ZalmeFen.Controls.ControlCanvas.Model.CircleRegion c)
            {
                shapeControl = new CircleControl(this);
                var temp = shapeControl as CircleControl;
                shapeControl.ID = id;
                shapeControl.ItemName = shape.Region.Name;
                // The bounding square of the circle: centre (200, 200) with radius 50 and both
                // ratios 2 gives left and top 75 and a 50 by 50 control.
                shapeControl.ItemTop = (c.CenterPoint.Y - c.Radius) / HeightRatio;
                shapeControl.ItemLeft = (c.CenterPoint.X - c.Radius) / WidthRatio;
                shapeControl.ItemWidth = 2 * c.Radius / WidthRatio;
                shapeControl.ItemHeight = 2 * c.Radius / HeightRatio;
                if (!SolidShape)
                {
                    temp.InnerLine.StrokeThickness = ShapeThickness / scaleLevel;
                    //虚线
                    temp.InnerLine.StrokeDashArray = new DoubleCollection { 5 };
                }
                else
                {
                    temp.InnerLine.StrokeThickness = ShapeThickness / scaleLevel;
                }
                if (FillRangeColor != null)
                {
                    temp.InnerLine.Fill = FillRangeColor;
                }
            }
            else if (shape.Region is ZalmeFen.Controls.ControlCanvas.Model.PointRegion point)
            {
                shapeControl = new PointControl(this);
                shapeControl.ID = id;
                shapeControl.ItemName = shape.Region.Name;
                shapeControl.ItemTop = (point.CenterPoint.Y - point.Radius) / HeightRatio;
                shapeControl.ItemLeft = (point.CenterPoint.X - point.Radius) / WidthRatio;
                shapeControl.ItemWidth = 2 * point.Radius / WidthRatio;
                shapeControl.ItemHeight = 2 * point.Radius / HeightRatio;
            }
            else if (shape.Region is ZalmeFen.Controls.ControlCanvas.Model.MeasureAngleRegion measureAngle)
            {
                // Angle and H-shape controls take the region's bounds directly as control
                // coordinates, with no ratio division.
                shapeControl = new MeasureAngleControl(this, measureAngle);
                shapeControl.ID = id;
                shapeControl.ItemName = measureAngle.Name;
                shapeControl.ItemTop = measureAngle.MinY;
                shapeControl.ItemLeft = measureAngle.MinX;
                shapeControl.ItemWidth = measureAngle.MaxX - measureAngle.MinX;
                shapeControl.ItemHeight = measureAngle.MaxY - measureAngle.MinY;
                // Clearing the cached model makes the mouse-up guard's type pattern fail, so that
                // guard no longer holds back the next release; MeasureAngle_Click builds a new
                // model for the next drawing.
                _measureAngleModel = null;
            }
            else if (shape.Region is ZalmeFen.Controls.ControlCanvas.Model.MeasureHShapeRegion measureHshape)
            {
                shapeControl = new MeasureHShapeControl(this, measureHshape);
                shapeControl.ID = id;
                shapeControl.ItemName = measureHshape.Name;
                shapeControl.ItemTop = measureHshape.MinY;
                shapeControl.ItemLeft = measureHshape.MinX;
                shapeControl.ItemWidth = measureHshape.MaxX - measureHshape.MinX;
                shapeControl.ItemHeight = measureHshape.MaxY - measureHshape.MinY;
                _measureHModel = null;
            }
            // Registers the new control: it goes into DrawingShapeList and onto the canvas, and
            // layout runs at once so the control is measured before it gets selected.
            if (shapeControl != null)
            {
                if (drawingCanvas == null)
                {
                    drawingCanvas = bodyCanvas;
                }

                //形状控件加入到形状控件集合(后端供查询使用)
                DrawingShapeList.Add(shapeControl);
                //将形状控件加入大视图上(前端展示)
                var element = shapeControl as UIElement;
                drawingCanvas.Children.Add(element);
                element.InvalidateArrange();
                element.UpdateLayout();
                //重置cursor
                drawingCanvas.Cursor = Cursors.Arrow;
                // The control's Parent is set to the canvas; UpdateDrawingShapeSize walks that
                // canvas's children when a shape moves or resizes.
                shapeControl.Parent = drawingCanvas;

                shapeControl.Panel = this;
                shapeControl.Shape = shape;

                //关联事件
                shapeControl.ReportItemSizeChanged += drawingShapeControl_DrawingShapeSizeChanged;
                shapeControl.ReportItemSelected += drawingShapeControl_DrawingShapeSelected;
                // A new shape ends up selected and appended to the selection list; earlier
                // selections stay in the list.
                shapeControl.IsItemSelected = true;
                SelectedDrawingShapeList.Add(shapeControl);
            }
        }
        /// <summary>
        /// 唯一标识
        /// </summary>
        /// <param name="name"></param>
        /// <param name="id"></param>
        private void GetUniqueIdName(out string name, out int id)
        {
            // Finds the smallest x for which no shape is named "a" + x and no control has ID x;
            // with names a0 and a2 and IDs 0 and 2, it yields "a1" and 1.
            name = "";
            id = 0;
            // The item being added is already in Shapes when its Add event runs, so its own name
            // takes part in this check.
            var list = Shapes.ToList();
            var x = 0;
            while (true)
            {
                var tName = "a" + x;
                if (!list.Exists(w => w != null && w.Region.Name == tName) && !DrawingShapeList.Exists(c => c != null && c.ID == x))
                {
                    name = tName;
                    id = x;
                    break;
                }
                x++;
            }
        }
        /// <summary>
        /// 移除元素
        /// </summary>
        /// <param name="reportItem"></param>
        public void RemoveDrawingShapeControls(ZalmeFen.Controls.ControlCanvas.Model.PrimShape reportItem)
        {

            //getItems
            List<IReportItemControl> drawingShapeControls = bodyCanvas.Children.OfType<IReportItemControl>().ToList();

            //移除元素
            var removeTemp = drawingShapeControls.Find(w => w.Shape.Region.Id == reportItem.Region.Id);
            if (removeTemp == null) { return; }
            bodyCanvas.Children.Remove(removeTemp as UIElement);
            DrawingShapeList.Remove(removeTemp);
        }
        /// <summary>
        /// 测量用
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public ZalmeFen.Controls.ControlCanvas.Model.PrimShape GetReportItem(DrawingReportItem type)
        {
            // Always returns a new PrimShape; the region type follows the drawing kind, and None
            // or an unknown kind leaves Region unset.
            var item = new ZalmeFen.Controls.ControlCanvas.Model.PrimShape();
            switch (type)
            {
                case DrawingReportItem.None:
                    break;
                case DrawingReportItem.Line:
                    item.Region = new ZalmeFen.Controls.ControlCanvas.Model.LineRegion();
                    break;
                case DrawingReportItem.Measure:
                    item.Region = new ZalmeFen.Controls.ControlCanvas.Model.MeasureRegion();
                    break;
                case DrawingReportItem.Polygon:
                    item.Region = new ZalmeFen.Controls.ControlCanvas.Model.PolygonRegion();
                    break;
                case DrawingReportItem.Rectangle:
                    item.Region = new ZalmeFen.Controls.ControlCanvas.Model.RectRegion();
                    break;
                case DrawingReportItem.Circle:
                    item.Region = new ZalmeFen.Controls.ControlCanvas.Model.CircleRegion();
                    break;
                case DrawingReportItem.Point:
                    item.Region = new ZalmeFen.Controls.ControlCanvas.Model.PointRegion();
                    break;
                case DrawingReportItem.MeasureAngle:
                    item.Region = new ZalmeFen.Controls.ControlCanvas.Model.MeasureAngleRegion();
                    break;
                case DrawingReportItem.MeasureHShape:
                    item.Region = new ZalmeFen.Controls.ControlCanvas.Model.MeasureHShapeRegion();
                    break;
                default:
                    break;
            }

            return item;
        }
        /// <summary>
        /// Builds a region of the selected kind, lets the active model fill its geometry from the
        /// press and release points, then adds it to Shapes.
        /// </summary>
        public void AddReportItem()
        {
            var item = GetReportItem(SelectedReportItemType);
            if (item != null)
            {
                //将示例的属性传入item
                DrawingShapeContent.SetReportItem(this, item.Region, canvasStartingPoint, itemEndPoint);
                Shapes.Add(item);
            }
        }
        /// <summary>
        /// Runs whenever a shape control reports a size or position change.
        /// </summary>
        private void drawingShapeControl_DrawingShapeSizeChanged(object sender, EventArgs e)
        {
            var drawingShapeControl = sender as IReportItemControl;
            if (drawingShapeControl != null)
            {
                UpdateDrawingShapeSize(drawingShapeControl);
            }
        }
        /// <summary>
        /// 对形状元素移动后或者调整大小后的的统一处理
        /// 1.形状父元素的大小调整
        /// 2.形状相对负元素位置的处理
        /// 3.内部形状调整
        /// </summary>
        /// <param name="item"></param>
        private void UpdateDrawingShapeSize(IReportItemControl item)
        {

            //1.调整形状父元素的大小
            if (item.Parent is RectangleControl parent)
            {
                // For a shape nested in a RectangleControl, the parent grows to hold it plus a
                // margin of 2: a parent 100 high with a child at top 80 and height 40 (bottom 120)
                // becomes 122 high.
                var t = item.ItemTop;
                var b = t + item.ItemHeight;
                var parentA = parent.ItemHeight;

                var l = item.ItemLeft;
                var r = l + item.ItemWidth;
                var parentB = parent.ItemWidth;

                var parentAa = parent.ItemHeight;
                var parentBb = parent.ItemWidth;
                var flag = false;
                if (b > parentA)
                {
                    parentAa = b + 2;
                    flag = true;
                }
                if (r > parentB)
                {
                    parentBb = r + 2;
                    flag = true;
                }
                // Only a rectangle that itself sits on a canvas is resized, and it then raises its
                // own size event so the same check runs one level up.
                if (parent.Parent is Canvas && flag)
                {
                    parent.ItemHeight = parentAa;
                    parent.ItemWidth = parentBb;

                    parent.InvalidateMeasure();
                    parent.InvalidateArrange();
                    parent.UpdateLayout();
                    //激活事件
                    parent.RaiseReportItemSizeChangedEvent();
                }
            }
            else if (item.Parent != null)//2.形状元素离开上边界and左边界,后续会采用控制范围内移动
            {
                double offsetX = 0;
                var t = item.ItemTop;
                var b = t + item.ItemHeight;
                // A negative height means the shape extends upward from ItemTop, so top and bottom
                // are swapped to get the true top edge.
                if (item.ItemHeight < 0)
                {
                    t = item.ItemTop + item.ItemHeight;
                    b = item.ItemTop;
                }
                // When a shape reaches above the top edge, every shape on the same canvas is moved
                // down by -t so the highest one sits at 0; with t = -15 all move down by 15.
                if (t < 0)
                {
                    b = -t + offsetX;
                    foreach (UIElement control in item.Parent.Children)
                    {
                        //排除辅助元素
                        var shap = control as IReportItemControl;
                        // Lines, measures and polygons keep their height while moving, and the
                        // first adorner of each is re-arranged so its handles follow.
                        if (shap != null && shap.ItemType != DrawingReportItem.Line && shap.ItemType != DrawingReportItem.Measure && shap.ItemType != DrawingReportItem.Polygon)
                        {
                            var controlTop = shap.ItemTop;
                            shap.ItemTop = controlTop - t;
                        }
                        else if (shap != null)
                        {
                            var controlHeight = shap.ItemHeight;
                            shap.ItemTop += -t;
                            shap.ItemHeight = controlHeight;
                            var adornLayer = AdornerLayer.GetAdornerLayer(control as UIElement);
                            var adorners = adornLayer.GetAdorners(control as UIElement);
                            if (adorners != null)
                            {
                                var adorner = adorners.First();
                                adorner.InvalidateArrange();
                            }
                        }
                    }
                }
                var l = item.ItemLeft;
                var r = l + item.ItemWidth;
                double offsetY = 0;
                if (item.ItemWidth < 0)
                {
                    l = item.ItemLeft + item.ItemWidth;
                    r = item.ItemLeft;
                }
                // Same shift horizontally: a shape reaching left of 0 moves every shape on the
                // canvas right until its left edge is at 0.
                if (l < 0)
                {
                    r = -l + offsetY;
                    foreach (UIElement control in item.Parent.Children)
                    {
                        var shap = control as IReportItemControl;
                        //排除辅助元素
                        if (shap != null && shap.ItemType != DrawingReportItem.Line && shap.ItemType != DrawingReportItem.Measure && shap.ItemType != DrawingReportItem.Polygon)
                        {
                            var controlLeft = shap.ItemLeft;
                            shap.ItemLeft = controlLeft - l;
                        }
                        else if (shap != null)
                        {
                            var controlWidth = shap.ItemWidth;
                            //锁定不移动宽度
                            shap.ItemLeft += -l;
                            shap.ItemWidth = controlWidth;
                            var adornLayer = AdornerLayer.GetAdornerLayer(control as UIElement);
                            var adorners = adornLayer.GetAdorners(control as UIElement);
                            if (adorners != null)
                            {
                                var adorner = adorners.First();
                                adorner.InvalidateArrange();
                            }
                        }
                    }
                }

                // Walks all shape controls to find the rightmost and bottommost edges, normalizing
                // lines drawn with negative width or height first.
                double parentA = 0, parentB = 0;
                foreach (UIElement control in item.Parent.Children)
                {
                    if (control is IReportItemControl)
                    {
                        var shap = control as IReportItemControl;
                        var controlLeft = shap.ItemLeft;
                        var controlRight = controlLeft + shap.ItemWidth;
                        if (shap.ItemType == DrawingReportItem.Line && shap.ItemWidth < 0)
                        {
                            controlLeft = shap.ItemLeft + shap.ItemWidth;
                            controlRight = shap.ItemLeft;
                        }
                        var controlTop = shap.ItemTop;
                        var controlBottom = controlTop + shap.ItemHeight;
                        if (shap.ItemType == DrawingReportItem.Line && shap.ItemHeight < 0)
                        {
                            controlTop = shap.ItemTop + shap.ItemHeight;
                            controlBottom = shap.ItemTop;
                        }


                        parentB = parentB > controlRight ? parentB : controlRight;
                        parentA = parentA > controlBottom ? parentA : controlBottom;

                    }
                }
            }
        }

        /// <summary>
        /// On selection, attaches a ResizingAdorner to the control and publishes its circle handle
        /// positions; on deselection, removes the control's first adorner; in both cases the event
        /// is then forwarded through ReportItemSelected.
        /// </summary>
        private void drawingShapeControl_DrawingShapeSelected(object sender, SelectedItemEventArgs e)
        {
            if (sender is IReportItemControl)
            {
                if (e.IsSelected)
                {
                    aLayer = AdornerLayer.GetAdornerLayer(sender as UIElement);
                    // A control that has not been laid out may not have an adorner layer yet, so
                    // layout is forced once and the lookup repeated.
                    if (aLayer == null)
                    {
                        (sender as UIElement).UpdateLayout();
                    }
                    aLayer = AdornerLayer.GetAdornerLayer(sender as UIElement);
                    if (aLayer != null)
                    {
                        var ador = new ResizingAdorner(sender as UIElement, this, bodyCanvas);
                        // The adorner's handle positions are copied through the Circle*Pixel
                        // setters, which convert them into image pixels.
                        CircleTopPixel = ador.CircleTopPixel;
                        CircleBottomPixel = ador.CircleBottomPixel;
                        CircleLeftPixel = ador.CircleLeftPixel;
                        CircleRightPixel = ador.CircleRightPixel;
                        ador.CircleMoveFinish += HandleCircleMoveFinish;
                        if (sender is CircleControl)
                        {
                            CircleDrawFinish?.Invoke(this, null);
                        }
                        aLayer.Add(ador);
                    }
                }
                else
                {
                    // Failures while removing the adorner are swallowed so deselection always
                    // reaches the forwarding call below.
                    try
                    {
                        if (aLayer != null && aLayer.GetAdorners(sender as UIElement) != null)
                        {
                            if ((aLayer.GetAdorners(sender as UIElement)).Count() > 0)
                            {
                                aLayer.Remove((aLayer.GetAdorners(sender as UIElement)).First());
                            }
                        }
                    }
                    catch { }
                }
            }
            RaiseDrawingShapeSelectedEvent(sender, e);
        }
        private void HandleCircleMoveFinish(object sender, EventArgs e)
        {
            CircleMoveFinish?.Invoke(this, null);
        }

        /// <summary>
        /// Finishes a drag on release; polygons are skipped here because the right click finishes
        /// them.
        /// </summary>
        private void BodyCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (SelectedReportItemType == DrawingReportItem.Polygon)
            {

            }
            else
            {
                // Angle and H-shape drawing need two lines or two points before a release ends
                // them, so earlier releases return and leave drawing mode on.
                if (SelectedReportItemType == DrawingReportItem.MeasureAngle &&
                    _measureAngleModel is MeasureAngleShapeModel model &&
                    model.LineCollection.Count < 2)
                {
                    return;
                }
                if (SelectedReportItemType == DrawingReportItem.MeasureHShape &&
                    _measureHModel is MeasureHShapeModel shape &&
                    shape.PointList.Count < 2)
                {
                    return;
                }
                if (DrawingShapeContent != null && DrawingShapeContent.ShapeVisiable && bodyCanvas != null && SelectedReportItemType != DrawingReportItem.None)
                {
                    //记录终止点
                    itemEndPoint = e.GetPosition(bodyCanvas);
                    //处理超出画布终止点
                    if (itemEndPoint.X < 0)
                        itemEndPoint.X = 0;
                    if (itemEndPoint.Y < 0)
                        itemEndPoint.Y = 0;
                    if (itemEndPoint.X > bodyCanvas.ActualWidth)
                        itemEndPoint.X = bodyCanvas.ActualWidth;
                    if (itemEndPoint.Y > bodyCanvas.ActualHeight)
                        itemEndPoint.Y = bodyCanvas.ActualHeight;
                    //处理超出起始点
                    if (canvasStartingPoint.X < 0)
                        canvasStartingPoint.X = 0;
                    if (canvasStartingPoint.Y < 0)
                        canvasStartingPoint.Y = 0;
                    if (canvasStartingPoint.X > bodyCanvas.ActualWidth)
                        canvasStartingPoint.X = bodyCanvas.ActualWidth;
                    if (canvasStartingPoint.Y > bodyCanvas.ActualHeight)
                        canvasStartingPoint.Y = bodyCanvas.ActualHeight;

                    var ltflite = new Point();
                    var rbflite = new Point();
                    //优化形状开始和结束点取值(从左上角到右下角)
                    ltflite = canvasStartingPoint;
                    rbflite = itemEndPoint;
                    // Rectangles are stored from top-left to bottom-right: press (200, 50) and
                    // release (100, 150) become (100, 50) and (200, 150).
                    if (SelectedReportItemType == DrawingReportItem.Rectangle)
                    {
                        ltflite.X = canvasStartingPoint.X < itemEndPoint.X ? canvasStartingPoint.X : itemEndPoint.X;
                        ltflite.Y = canvasStartingPoint.Y < itemEndPoint.Y ? canvasStartingPoint.Y : itemEndPoint.Y;
                        rbflite.X = canvasStartingPoint.X > itemEndPoint.X ? canvasStartingPoint.X : itemEndPoint.X;
                        rbflite.Y = canvasStartingPoint.Y > itemEndPoint.Y ? canvasStartingPoint.Y : itemEndPoint.Y;
                    }

                    if (SelectedReportItemType == DrawingReportItem.Measure || SelectedReportItemType == DrawingReportItem.Line)
                    {
                        // With Ctrl or Shift held, a line or measure snaps to its larger axis:
                        // press (10, 10) and release (60, 25) have dx 50 > dy 15, so the end
                        // becomes (60, 10).
                        if (isSelectionkeypressed)
                        {
                            ltflite = canvasStartingPoint;
                            //选取横坐标,则不变化y
                            if (Math.Abs((itemEndPoint.X - canvasStartingPoint.X)) > Math.Abs((itemEndPoint.Y - canvasStartingPoint.Y)))
                            {
                                rbflite.Y = canvasStartingPoint.Y;
                            }
                            else
                            {
                                //选取纵坐标,则不变化X
                                rbflite.X = canvasStartingPoint.X;
                            }
                        }
                    }


                    canvasStartingPoint = ltflite;
                    itemEndPoint = rbflite;
                    AddReportItem();
                    e.Handled = true;
                }
                else if (SelectedReportItemType == DrawingReportItem.None && !isSelectionkeypressed && isSelection)
                {
                    //Set selected report items
                    selectionEndPoint = e.GetPosition(bodyCanvas);
                    foreach (UIElement item in bodyCanvas.Children)
                    {
                        if (item is IReportItemControl)
                        {
                            if (IsInsideSelection(item, selectionEndPoint))
                            {
                                var n = item as IReportItemControl;
                                n.IsItemSelected = true;
                                SelectedDrawingShapeList.Add(n);
                                break;
                            }
                        }
                    }
                    if (bodyCanvas is RectangleControl && SelectedDrawingShapeList.Count > 1)
                    {
                        var rec = bodyCanvas as RectangleControl;
                        rec.IsItemSelected = false;
                        SelectedDrawingShapeList.Remove(rec);
                    }

                    isSelection = false;

                }
                // Any active model ends drawing mode here, whether or not a shape was added:
                // capture is released, the preview hidden, and the type reset to None.
                if (DrawingShapeContent != null)
                {
                    bodyCanvas.ReleaseMouseCapture();
                    DrawingShapeContent.ShapeVisiable = false;
                    SelectedReportItemType = DrawingReportItem.None;
                    DrawingShapeContent = null;
                }
            }
        }
        /// <summary>
        /// Raised on every canvas mouse move after MouseX and MouseY are updated, with the original
        /// sender and arguments.
        /// </summary>
        public event EventHandler OnMouseMove;
        /// <summary>
        /// On each move: sets the cursor for the chosen drawing kind, updates the drawing preview,
        /// publishes the pointer in image pixels, and refreshes the gray-value popup while it is
        /// open.
        /// </summary>
        private void BodyCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            //记录点击坐标点
            canvasEndPoint = Mouse.GetPosition(bodyCanvas);
            //设置鼠标样式
            System.Windows.Resources.StreamResourceInfo stream = null;
            switch (SelectedReportItemType)
            {
                case DrawingReportItem.Line:
                    stream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/ZalmeFen.Controls.ControlCanvas;component/Resources/Images/Line.cur", UriKind.RelativeOrAbsolute));
                    break;
                case DrawingReportItem.Measure:
                    stream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/ZalmeFen.Controls.ControlCanvas;component/Resources/Images/Line.cur", UriKind.RelativeOrAbsolute));
                    break;
                case DrawingReportItem.Polygon:
                    stream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/ZalmeFen.Controls.ControlCanvas;component/Resources/Images/Line.cur", UriKind.RelativeOrAbsolute));
                    break;
                case DrawingReportItem.MeasureAngle:
                case DrawingReportItem.MeasureHShape:
                    stream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/ZalmeFen.Controls.ControlCanvas;component/Resources/Images/Line.cur", UriKind.RelativeOrAbsolute));
                    break;
                case DrawingReportItem.Rectangle:
                    stream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/ZalmeFen.Controls.ControlCanvas;component/Resources/Images/Rectangle.cur", UriKind.RelativeOrAbsolute));
                    break;
                // Without a drawing kind the cursor goes back to the arrow, but only when the
                // event source is a Canvas.
                case DrawingReportItem.None:
                    {
                        if ((e.Source as Canvas) is Canvas) (e.Source as Canvas).Cursor = Cursors.Arrow;
                        break;
                    }
                default:
                    break;
            }

            // The cursor file is read from the resource stream on each move and set on the source
            // canvas.
            if (SelectedReportItemType != DrawingReportItem.None && stream != null)
            {
                if ((e.Source as Canvas) is Canvas) (e.Source as Canvas).Cursor = new Cursor(stream.Stream);
            }

            if (DrawingShapeContent != null && DrawingShapeContent.ShapeVisiable)
            {

                // Calculate distance between Starting and End points
                var start = new Point();
                var destination = new Point();

                // The rectangle preview is always given its top-left and bottom-right corners,
                // whatever the drag direction.
                if (SelectedReportItemType == DrawingReportItem.Rectangle)
                {
                    start.X = Math.Min(canvasStartingPoint.X, canvasEndPoint.X);
                    start.Y = Math.Min(canvasStartingPoint.Y, canvasEndPoint.Y);
                    destination.X = Math.Max(canvasStartingPoint.X, canvasEndPoint.X);
                    destination.Y = Math.Max(canvasStartingPoint.Y, canvasEndPoint.Y);
                }
                else
                {
                    start = canvasStartingPoint;
                    destination = canvasEndPoint;
                }
                // Line-like kinds get the panel as an extra argument to MouseMove; rectangles,
                // circles and points use the shorter overload.
                if (SelectedReportItemType == DrawingReportItem.Line || SelectedReportItemType == DrawingReportItem.Polygon || SelectedReportItemType == DrawingReportItem.Measure
                    || SelectedReportItemType == DrawingReportItem.MeasureAngle || SelectedReportItemType == DrawingReportItem.MeasureHShape)
                {
                    DrawingShapeContent.MouseMove(destination, start, SelectedReportItemType, bodyCanvas, this);
                }
                else
                {
                    DrawingShapeContent.MouseMove(destination, start, SelectedReportItemType, bodyCanvas);
                }

            }
            // Canvas position converted to image pixels, e.g. 150 with WidthRatio 2 gives 300.
            MouseX = canvasEndPoint.X * WidthRatio;
            MouseY = canvasEndPoint.Y * HeightRatio;
            if (OnMouseMove != null)
            {
                OnMouseMove(sender, e);
            }
            //显示坐标的灰度值
            if (PxGRYShow.IsOpen)
            {

                //强制刷新，否则popup的位置不会变化
                PxGRYShow.IsOpen = false;
                PxGRYShow.IsOpen = true;
                // Position relative to the whole panel rather than the canvas, and GetPixelColor
                // renders the whole panel, so shape overlays affect the colour read.
                var t = Mouse.GetPosition(this);
                //显示坐标
                PixelCoordinates = $"{t.X:F2}" + ", " + $"{t.Y:F2}";
                Color _pixelColor = GetPixelColor(t, this);

                //显示颜色(灰度值)
                GRY = (_pixelColor.R * 0.299 + _pixelColor.G * 0.587 + _pixelColor.B * 0.114) + "";

            }
        }
        /// <summary>
        /// Renders the element into a 96-DPI Pbgra32 bitmap on every call and reads the four bytes
        /// at the point, in blue, green, red, alpha order; the colour channels come back
        /// premultiplied by alpha.
        /// </summary>
        public Color GetPixelColor(Point position, UIElement element)
        {


            // 创建一个渲染目标，表示我们可以在其中绘制的表面
            RenderTargetBitmap renderTarget = new RenderTargetBitmap(
                (int)element.RenderSize.Width,
                (int)element.RenderSize.Height,
                96,  // DPI X
                96,  // DPI Y
                PixelFormats.Pbgra32); // PixelFormat for transparency
                                       //此种获取颜色的方式是将目标作为一个整体进行渲染，然后拿到该对象的Bitmap，而后对该Bitmap进行采样即可。
            renderTarget.Render(element);

            // 获取像素数据的参数
            int stride = (renderTarget.PixelWidth * renderTarget.Format.BitsPerPixel + 7) / 8;

            // create a buffer to hold the byte data of the RenderTargetBitmap.
            byte[] pixels = new byte[stride * renderTarget.PixelHeight];


            // Copy the RenderTargetBitmap to the byte array
            renderTarget.CopyPixels(new Int32Rect(0, 0, renderTarget.PixelWidth, renderTarget.PixelHeight), pixels, stride, 0);



            //获取目标点坐标
            int x = (int)position.X;
            int y = (int)position.Y;
            // With stride 800 the point (10, 3) starts at 3 * 800 + 4 * 10 = 2440.
            int offset = y * stride + 4 * x;
            byte b = pixels[offset];
            byte green = pixels[offset + 1];
            byte red = pixels[offset + 2];
            byte alpha = pixels[offset + 3];

            // Finally, we can construct our target pixel's color data as a System.Windows.Media.Color object.
            return Color.FromArgb(alpha, red, green, b);
        }

        /// <summary>
        /// Zooms by 1.15 per notch up or 0.85 per notch down, clamped to 1..100, and shifts the
        /// translation so the anchor point stays still; then it rescales shape strokes, rebuilds
        /// adorners and redraws the ruler.
        /// </summary>
        private void BodyCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (bodyGrid == null || scale == null || translate == null)
            {
                return;
            }
            //得到鼠标当前的坐标
            var point = e.GetPosition(imageControl);
            var old = scale.ScaleX;
            var center = bodyGrid.TranslatePoint(new Point(bodyGrid.ActualWidth / 2, bodyGrid.ActualHeight / 2), imageControl);
            //设置缩放的比例
            if (e.Delta > 0)
            {
                scaleLevel *= 1.15;
                if (scaleLevel > IMAGE_MAX_SCALE) scaleLevel = IMAGE_MAX_SCALE;
            }
            else
            {
                scaleLevel *= 0.85;
                if (scaleLevel < IMAGE_MIN_SCALE) scaleLevel = IMAGE_MIN_SCALE;
            }
            var scaleRate = scaleLevel;
            scale.ScaleX = scaleRate;
            scale.ScaleY = scaleRate;
            if (IsCenterScaling)
            {
                // A point p shows at p * s + t, so changing s from old to new moves it by p * (new
                // - old); subtracting that from t keeps it in place, e.g. p = 100 zoomed from 1 to
                // 1.15 shifts t by -15.
                translate.X -= center.X * (scaleRate - old);
                translate.Y -= center.Y * (scaleRate - old);
            }
            else
            {
                //平移坐标
                translate.X -= point.X * (scaleRate - old);
                translate.Y -= point.Y * (scaleRate - old);
            }
            // At zoom 1 the pan is reset, so zooming fully out always returns the image to its
            // unshifted place.
            if (scaleRate == 1)
            {
                translate.X = 0;
                translate.Y = 0;
            }
            //平移
            bodyCanvas.RenderTransform = transformGroup;//奇了怪了，不用transformGroup的话，线的厚度会变呀
            imageControl.RenderTransform = transformGroup;

            // Strokes are divided by the zoom so they keep the same on-screen width; 2 at zoom 4
            // is 0.5 before scaling.
            var strokeThickness = ShapeThickness / scaleLevel;
            foreach (FrameworkElement item1 in bodyCanvas.Children)
            {
                if (item1 is IReportItemControl)
                {
                    var item = item1 as IReportItemControl;
                    item.BorderThickness = strokeThickness;
                    var drawControl = item as IDrawControl;
                    if (drawControl != null)
                    {
                        // Controls implementing IDrawControl also get the new zoom for their own
                        // internal elements.
                        drawControl.Scaling(scaleLevel);
                    }

                    //重绘线条辅助当前Adorner的方向
                    aLayer = AdornerLayer.GetAdornerLayer(item as UIElement);
                    if (aLayer != null && aLayer.GetAdorners(item as UIElement) != null)
                    {
                        if (aLayer.GetAdorners(item as UIElement).Count() > 0)
                        {
                            aLayer.Remove(aLayer.GetAdorners(item as UIElement).First());
                            ResizingAdorner insertVisual = new ResizingAdorner(item as UIElement, this, bodyCanvas);
                            aLayer.Add(insertVisual);
                        }
                    }
                }
                else if (item1 is CrossingImageControl)
                {
                    var temp = item1 as CrossingImageControl;
                    temp.Thickness = strokeThickness;
                    temp.InvalidateArrange();
                    temp.UpdateLayout();
                }
                else if (item1 is ParallelVirtualLineControl)
                {
                    var temp = item1 as ParallelVirtualLineControl;
                    temp.Thickness = strokeThickness;
                    temp.InvalidateArrange();
                    temp.UpdateLayout();
                }

            }
            if (IsShowRuler)
            {
                DrawRuler();
            }
        }

        private void BodyCanvas_DragOver(object sender, DragEventArgs e)
        {
            // Drag events set the bodyCanvas field to the canvas that raised them.
            bodyCanvas = sender as Canvas;
        }
        /// <summary>
        /// Same assignment as the drag-over handler, from the canvas that raised the event.
        /// </summary>
        private void BodyCanvas_DragLeave(object sender, DragEventArgs e)
        {
            bodyCanvas = sender as Canvas;
        }

        /// <summary>
        /// 测试被选中的ReportItem
        /// </summary>
        /// <param name="element"></param>
        /// <param name="pt"></param>
        /// <returns></returns>
        public bool IsInsideSelection(UIElement element, Point pt)
        {
            //矩形范围和形状范围均要校验范围
            return (element as IReportItemControl).Contain(pt);
        }

        /// <summary>
        /// 删除形状
        /// </summary>
        public void DeleteSelectedShapes()
        {
            // Removing each selected control's model from Shapes raises the Remove events that
            // take the controls off the canvas; the selection list itself is left as it is.
            if (SelectedDrawingShapeList == null || SelectedDrawingShapeList.Count == 0)
            {
                return;
            }
            foreach (var r in SelectedDrawingShapeList)
            {
                Shapes.Remove(r.Shape);
            }
        }

        /// <summary>
        /// 删除形状
        /// </summary>
        /// <param name="element"></param>
        public void DeleteSelectedReportItems(UIElement element)
        {
            // Wraps the one element in a list, removes its model, then raises the selection event
            // with empty arguments so listeners see that nothing is selected.
            List<IReportItemControl> reportItems = new List<IReportItemControl> { (element as IReportItemControl) };
            RemoveReportItems(reportItems);
            RaiseDrawingShapeSelectedEvent(this, new SelectedItemEventArgs { });
        }

        /// <summary>
        /// 删除形状
        /// </summary>
        /// <param name="reportItems"></param>
        public void RemoveReportItems(List<IReportItemControl> reportItems)
        {
            // Controls with no model attached are skipped; the rest are removed through Shapes and
            // its Remove events.
            foreach (var reportItem in reportItems)
            {
                if (reportItem.Shape != null)
                    Shapes.Remove(reportItem.Shape);
            }
        }

        /// <summary>
        /// 清除选中的元素
        /// </summary>
        private void ClearSelection()
        {
            // Clears both the focused and selected flags before emptying the list, so no control
            // stays highlighted.
            foreach (var shape in SelectedDrawingShapeList)
            {
                shape.IsFocusedItem = false;
                shape.IsItemSelected = false;
            }
            SelectedDrawingShapeList.Clear();
        }
        public static int SelectedControlRange = 10;
        #endregion

        /// <summary>
        /// 设置多边形的扩展和收缩(搜索选中形状后设置)
        /// </summary>
        /// <param name="scale"></param>
        public void SetScalePolyon(double scale)
        {
            // Applies the factor only to selected polygons that are also focused, i.e. the one
            // pressed most recently.
            foreach (var control in SelectedDrawingShapeList)
            {
                if (control.IsFocusedItem && control is PolygonControl temp)
                {
                    temp.Scale = scale;
                }
            }
        }
        /// <summary>
        /// 获取所有的多边形的点集
        /// </summary>
        ///<param name="baseOnImg"></param>
        /// <returns></returns>
        public List<PointCollection> GetPolygonPoints(bool baseOnImg = true)
        {
            // Matches the exact PolygonControl type, so subclasses are not included; with no
            // polygons the result is an empty list.
            var polygon = DrawingShapeList.FindAll(i => i.GetType() == typeof(PolygonControl));
            var result = new List<PointCollection>();
            if (polygon != null)
            {
                foreach (IReportItemControl control in polygon)
                {
                    var temp = (PolygonControl)control;
                    // Each polygon returns its points in image coordinates or in its own
                    // coordinates, as baseOnImg chooses.
                    var tempPoints = temp.GetPolygonPoints(baseOnImg);
                    result.Add(tempPoints);
                }
                return result;
            }
            else
            {
                return null;
            }
        }
    }
}
