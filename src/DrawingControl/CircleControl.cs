/*
 * Hosts a WPF Ellipse on a Canvas as a circle item of a DesignPanel and keeps two coordinate sets
 * in step: item units (canvas position and size) and pixel units, which are the item values times
 * the panel's WidthRatio and HeightRatio. Each position or size setter updates both sets. When a
 * PrimShape is attached, each setter also recomputes its CircleRegion's center and radius from the
 * pixel values. Selection changes raise ReportItemSelected and then PropertyChanged, and Contain
 * hit-tests the outline in item units.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ZalmeFen.Controls.ControlCanvas.Model;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public class CircleControl : Canvas, IReportItemControl, INotifyPropertyChanged
    {
        private bool isFocusedItem;
        private bool isItemSelected;

        public string ItemName
        {
            get { return Name; }
            set { Name = value; }
        }

        public double ItemHeight
        {
            get {
                return InnerLine.Height;
            }

            // PixHeight is set before the region update because that update reads it. The radius
            // comes from PixHeight alone, so the circle is taken to be as wide as it is high.
            // Example: value 50 with HeightRatio 2 gives PixHeight 100 and radius 50, centered at
            // (PixLeft + PixWidth/2, PixTop + 50). Shape.Region must be a CircleRegion or the cast
            // throws.
            set
            {
                InnerLine.Height = value;
                Height = value;
                PixHeight = value * Panel.HeightRatio;

                if (Shape != null)
                {
                    CircleRegion cregion = (CircleRegion)Shape.Region;

                    cregion.CenterPoint = new Point(PixLeft + PixWidth / 2, PixTop + PixHeight / 2);
                    cregion.Radius = PixHeight / 2;
                }
            }
        }
        
        public double ItemWidth
        {
            get { return InnerLine.Width; }
            // Width moves the center's x but not the radius, which follows height only.
            set {

                InnerLine.Width = value;
                Width = value;
                PixWidth = value * Panel.WidthRatio;

                if (Shape != null)
                {
                    CircleRegion cregion = (CircleRegion)Shape.Region;

                    cregion.CenterPoint = new Point(PixLeft + PixWidth / 2, PixTop + PixHeight / 2);
                    cregion.Radius = PixHeight / 2;
                }
            }
        }

        public double ItemTop
        {
            get { return GetTop(this); }
            // Moves the control through the Canvas.Top attached property and shifts the region
            // center by the scaled amount; the radius is recomputed but stays the same.
            set
            {
                SetTop(this, value);
                PixTop = value * Panel.HeightRatio;

                if (Shape != null)
                {
                    CircleRegion cregion = (CircleRegion)Shape.Region;

                    cregion.CenterPoint = new Point(PixLeft + PixWidth / 2, PixTop + PixHeight / 2);
                    cregion.Radius = PixHeight / 2;
                }
            }
        }

        public double ItemLeft
        {
            get { return GetLeft(this); }
            set {
                SetLeft(this, value);
                PixLeft = value * Panel.WidthRatio;

                if (Shape != null)
                {
                    CircleRegion cregion = (CircleRegion)Shape.Region;

                    cregion.CenterPoint = new Point(PixLeft + PixWidth / 2, PixTop + PixHeight / 2);
                    cregion.Radius = PixHeight / 2;
                }
            }
        }

        public PrimShape Shape { get; set; }
        
        public bool IsItemSelected
        {
            get { return isItemSelected; }
            // Only a real change notifies: the selection event goes out first, then
            // PropertyChanged. Setting the same value again raises nothing.
            set
            {
                if (isItemSelected != value)
                {
                    isItemSelected = value;
                    RaiseReportItemSelectedEvent(new SelectedItemEventArgs { IsSelected = value });
                    OnPropertyChanged("IsItemSelected");
                }
            }
        }

        public bool IsFocusedItem
        {
            get { return isFocusedItem; }
            // Stored without any notification.
            set
            {
                if (isFocusedItem != value)
                    isFocusedItem = value;
            }
        }
        
        public DrawingReportItem ItemType
        {
            get { return DrawingReportItem.Circle; }
        }
        
        public DesignPanel Panel { get; set; }

        Canvas IReportItemControl.Parent { get; set; }
        
        public double PixTop { get; set; }
        
        public double PixLeft { get; set; }
        
        public double PixHeight { get; set; }
        
        public double PixWidth { get; set; }
        
        public double Angle { get; set; }

        public Brush BrushBorder
        {
            get { return InnerLine.Stroke; }
            set { InnerLine.Stroke = value; }
        }

        public event ReportItemSelectedEvent ReportItemSelected;

        public event ReportItemControlSizeHandler ReportItemSizeChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public Ellipse InnerLine { get; set; }

        public int ID { get; set; }

        public double BorderThickness
        {
            get { return InnerLine.StrokeThickness; }
            set { InnerLine.StrokeThickness = value; }
        }

        /// <summary>
        /// panel must be non-null. It supplies the stroke and thickness here, and the ratios that
        /// every later position and size setter multiplies by. The control starts at (0,0) with the
        /// ellipse as its only child.
        /// </summary>
        public CircleControl(DesignPanel panel)
        {
            Panel = panel;
            SetTop(this, 0);
            SetLeft(this, 0);
            InnerLine = new Ellipse
            {
                Stroke = panel.FillColor,
                StrokeThickness = panel.ShapeThickness
            };
            Children.Add(InnerLine);
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
        }

       /// <summary>
       /// The position and size setters above do not raise this event themselves.
       /// </summary>
       public void RaiseReportItemSizeChangedEvent()
       {
           if (ReportItemSizeChanged != null)
           {
               ReportItemSizeChanged(this, new EventArgs());
           }
       }
        
       public  void RaiseReportItemSelectedEvent(SelectedItemEventArgs selectedObjectArg)
       {
           if (ReportItemSelected != null)
           {
               ReportItemSelected(this, selectedObjectArg);
           }
       }

       protected void OnPropertyChanged(string name)
       {
           // Copying the delegate before the null check means an unsubscribe between the check and
           // the call cannot leave a null to invoke.
           PropertyChangedEventHandler handler = PropertyChanged;
           if (handler != null)
           {
               handler(this, new PropertyChangedEventArgs(name));
           }
       }

       /// <summary>
       /// Returns true only near the outline, not inside the disc: the point's distance from the
       /// center must be within DesignPanel.SelectedControlRange of the radius. It works in item
       /// units, with ItemHeight as the diameter. Example: left 10, top 10 and size 40 give center
       /// (30,30) and radius 20. Point (50,30) is 20 away, so the gap is 0 and it hits. The center
       /// itself is 20 off and hits only if the range exceeds 20.
       /// </summary>
       public bool Contain(Point pt)
       {
           double centerX = ItemLeft + ItemWidth / 2;
           double centerY = ItemTop + ItemHeight / 2;
           double radius = ItemHeight / 2;
           double distance = Math.Sqrt(Math.Pow(pt.X - centerX, 2) + Math.Pow(pt.Y - centerY, 2));
           return Math.Abs(radius - distance) < DesignPanel.SelectedControlRange;
       }
    }
}
