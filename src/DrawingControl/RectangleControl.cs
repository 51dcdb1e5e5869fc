/*
 * Hosts a selectable, rotatable rectangle item on a Canvas. Setting its position or size stores
 * the layout value, multiplies it by the panel's ratios into the Pix* properties and, when Shape
 * is set, mirrors the result into Shape.Region, which must be a RectRegion. Rotation goes both to
 * that region and to a RenderTransform about the control's centre. Contain hit-tests only a band
 * around the rotated edges, and selection changes raise both PropertyChanged and
 * ReportItemSelected.
 */
using ZalmeFen.Controls.ControlCanvas.Model;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public class RectangleControl : Canvas, IReportItemControl, INotifyPropertyChanged
    {
        #region fields
        private bool isFocusedItem;
        private bool isItemSelected;

        #endregion
        #region IReportItem interface

        public string ItemName
        {
            get => Name; set => Name = value;
        }
        public int ID { get; set; }
        /// <summary>
        /// The getter returns ActualHeight, which WPF updates after layout, so reading it right
        /// after setting can still give the old height. The setter needs Panel, which the
        /// constructor sets: a height of 100 with HeightRatio 2 gives a PixHeight and region Height
        /// of 200.
        /// </summary>
        public double ItemHeight
        {
            get => ActualHeight; set
            {
                Height = value;
                //更新区域属性
                PixHeight = value * Panel.HeightRatio;
                if (Shape != null)
                {
                    var shape = Shape.Region as RectRegion;
                    shape.Height = PixHeight;
                }
            }
        }

        /// <summary>
        /// Neither size setter moves the region centre. Set the sizes before ItemLeft and ItemTop,
        /// so that the centre those setters compute uses the new PixWidth and PixHeight.
        /// </summary>
        public double ItemWidth
        {
            get => ActualWidth; set
            {
                Width = value;
                //更新区域属性
                PixWidth = value * Panel.WidthRatio;
                if (Shape != null)
                {
                    var shape = Shape.Region as RectRegion;
                    shape.Width = PixWidth;
                }
            }
        }

        public double ItemTop
        {
            get => GetTop(this); set
            {
                SetTop(this, value);
                //更新区域属性
                PixTop = value * Panel.HeightRatio;
                if (Shape != null)
                {
                    var shape = Shape.Region as RectRegion;
                    // The centre comes from the stored pixel values: PixLeft 20, PixWidth 100,
                    // PixTop 40 and PixHeight 60 give (70,70).
                    shape.CenterPoint = new Point(PixLeft + PixWidth / 2, PixTop + PixHeight / 2);
                }


            }
        }

        public double ItemLeft
        {
            get => GetLeft(this); set
            {
                SetLeft(this, value);
                //更新区域属性
                PixLeft = value * Panel.WidthRatio;
                if (Shape != null)
                {
                    var shape = Shape.Region as RectRegion;
                    shape.CenterPoint = new Point(PixLeft + PixWidth / 2, PixTop + PixHeight / 2);
                }

            }
        }

        public bool IsFocusedItem
        {
            get { return isFocusedItem; }
            set
            {
                // The value is only stored; no change event is raised.
                if (isFocusedItem != value)
                {
                    isFocusedItem = value;
                }
            }
        }

        public event ReportItemSelectedEvent ReportItemSelected;
        public bool IsItemSelected
        {
            get { return isItemSelected; }
            set
            {
                // Both notifications fire only on an actual change, so setting the same value
                // twice raises nothing.
                if (isItemSelected != value)
                {
                    isItemSelected = value;
                    OnPropertyChanged("IsItemSelected");
                    RaiseReportItemSelectedEvent(new SelectedItemEventArgs() { IsSelected = value });
                }
            }
        }

        public PrimShape Shape { get; set; }

        public DrawingReportItem ItemType
        {
            get { return DrawingReportItem.Rectangle; }
        }

        public DesignPanel Panel { get; set; }

        Canvas IReportItemControl.Parent { get; set; }
        public double PixTop { get; set; }
        public double PixLeft { get; set; }
        public double PixHeight { get; set; }
        public double PixWidth { get; set; }

        public double Angle
        {
            get
            {

                // The angle lives in the region. Without a Shape it reads 0, and a set is ignored,
                // which leaves the RenderTransform untouched.
                if (Shape != null)
                {
                    var shape = Shape.Region as RectRegion;
                    return shape.Angle;

                }
                else return 0;
            }
            set
            {
                if (Shape != null) {
                    var shape = Shape.Region as RectRegion;
                    shape.Angle = value;
                    rotateTransform.Angle = value;
                    Console.WriteLine("abc:"+value.ToString());
                }
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        #region 提供属性
        public Brush BrushBorder
        {
            get { return border.BorderBrush; }
            set { border.BorderBrush = value; }
        }
        public double BorderThickness
        {
            // The setter applies one value to all four sides, so the left side stands for all of
            // them; it also sets the selection box stroke.
            get { return border.BorderThickness.Left; }
            set { border.BorderThickness = new Thickness(value);
                selectionbox.StrokeThickness = value;
            }
        }


        public double SelectionboxThickness
        {
            get { return selectionbox.StrokeThickness; }
            set { this.selectionbox.StrokeThickness = value; }
        }
        private RotateTransform rotateTransform = new RotateTransform();
        #endregion

        #region UI
        public Border border = new Border();
        public Rectangle selectionbox { get; set; } = new Rectangle();
        #endregion

        public RectangleControl(DesignPanel panel)
        {
            Panel = panel;
            // The border follows the control's laid-out size through bindings to ActualWidth and
            // ActualHeight, and the selection box gets the same size bindings.
            Binding bindingOther = new Binding();
            bindingOther.Source = this;
            bindingOther.Path = new PropertyPath("ActualWidth");
            border.SetBinding(Border.WidthProperty, bindingOther);
            bindingOther = new Binding();
            bindingOther.Source = this;
            bindingOther.Path = new PropertyPath("ActualHeight");
            border.SetBinding(Border.HeightProperty, bindingOther);
            border.BorderBrush = panel.FillColor;
            selectionbox.SetBinding(Border.WidthProperty, new Binding("ActualWidth") { Source = this });
            selectionbox.SetBinding(Border.HeightProperty, bindingOther);
            selectionbox.Stroke = panel.FillColor;
            selectionbox.StrokeThickness = panel.ShapeThickness;
            Children.Add(border);
            this.rotateTransform.Angle = Angle;//DataContext is not performed in this renderTransformation, so deflection is not displayed at the beginning.
            // Rotating about the centre matches Contain, which turns the corners around the same
            // centre.
            this.RenderTransformOrigin = new Point(0.5, 0.5);
            this.RenderTransform = rotateTransform;
        }

        public event ReportItemControlSizeHandler ReportItemSizeChanged;
        public void RaiseReportItemSizeChangedEvent()
        {
            // Sends a plain EventArgs; nothing is raised when no handler is attached.
            if (ReportItemSizeChanged != null)
            {
                ReportItemSizeChanged(this, new EventArgs());
            }
        }

        public void RaiseReportItemSelectedEvent(SelectedItemEventArgs selectedObjectArg)
        {
            if (ReportItemSelected != null)
            {
                ReportItemSelected(this, selectedObjectArg);
            }
        }

        /// <summary>
        /// The corners are rotated by Angle about the rectangle's centre. Each edge is then tested
        /// with DesignPanel.SelectedControlRange as the tolerance, so a point deep inside returns
        /// false. Example: unrotated at (0,0), sized 100 by 50, with range 5, the point (50,3) is
        /// near the top edge and returns true, while (50,25) returns false.
        /// </summary>
        public bool Contain(Point pt)
        {
            Point[] arrRect = new Point[4] {
                new Point(ItemLeft,ItemTop),
                new Point(ItemLeft+ItemWidth,ItemTop),
                new Point(ItemLeft + ItemWidth, ItemTop + ItemHeight),
                new Point(ItemLeft,ItemTop+ItemHeight)
            };
            Matrix matrix = new Matrix();
            matrix.RotateAt(Angle, ItemLeft + ItemWidth / 2, ItemTop + ItemHeight / 2);
            Point p0 = matrix.Transform(arrRect[0]);
            Point p1 = matrix.Transform(arrRect[1]);
            Point p2 = matrix.Transform(arrRect[2]);
            Point p3 = matrix.Transform(arrRect[3]);
            bool isLineContain = GetPointIsInLine(pt, p0, p1, DesignPanel.SelectedControlRange)
                || GetPointIsInLine(pt, p1, p2, DesignPanel.SelectedControlRange)
                || GetPointIsInLine(pt, p2, p3, DesignPanel.SelectedControlRange)
                || GetPointIsInLine(pt, p3, p0, DesignPanel.SelectedControlRange);
            if (isLineContain)
                return true;
            else return false;
        }

        /// <summary>
        /// Projects pf onto the segment p1-p2. product is the dot product of the segment with
        /// p1-&gt;pf. At or below 0 the foot lies at or before p1; at or above the squared length
        /// it lies at or past p2. Both cases return false, and so does a zero-length segment.
        /// </summary>
        private bool GetPointIsInLine(Point pf, Point p1, Point p2, double range)
        {
            double product = ((p2.X - p1.X) * (pf.X - p1.X) + (p2.Y - p1.Y) * (pf.Y - p1.Y));
            if (product <= 0) return false;

            else
            {
                //求线段长度的平方
                double dist = (p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y);

                if (product >= dist) return false;

                else
                {
                    //求比值
                    double ratio = product / dist;

                    //pf落在pt1、pt2线段上的点
                    double px = (double)p1.X + ((double)(p2.X - p1.X)) * ratio;
                    double py = (double)p1.Y + ((double)(p2.Y - p1.Y)) * ratio;

                    //计算距离
                    double distPoint = Math.Sqrt((pf.X - px) * (pf.X - px) + (py - pf.Y) * (py - pf.Y));

                    if (range >= distPoint) return true;

                    else return false;

                }
            }
        }

        protected void OnPropertyChanged(String name)
        {
            // Copies the handler before the null check, so a handler removed in between cannot
            // cause a call on null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
