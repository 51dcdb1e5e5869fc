/*
 * Keeps an axis-aligned box as two corner points, _p0 and _p1. X1, Y1, X2, Y2, Top and Left each
 * read or write one coordinate of a corner. Width and Height are worked out from the corners, and
 * setting either one keeps the center fixed. Setting CenterPoint moves the box and keeps its size.
 */
using ZalmeFen.Controls.ControlCanvas.DrawingControl;
using System.Collections.ObjectModel;
using System.Windows;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    public class PolygonRegion : RegionBase
    {
        /// <summary>
        /// These are fields rather than auto-properties because Point is a struct. X1 and the other
        /// coordinate setters change a coordinate of the field in place, which a property that
        /// returns a copy could not do.
        /// </summary>
        private Point _p0;
        private Point _p1;


        /// <summary>
        /// 左上角坐标。
        /// </summary>
        public Point P0
		{
			get { return _p0; }
			set { _p0 = value; }
		}

        /// <summary>
        /// 右下角坐标。
        /// </summary>
        public Point P1
		{
			get { return _p1; }
			set { _p1 = value; }
		}

        /// <summary>
        /// 左上角x。
        /// </summary>
        public double X1 { get { return _p0.X; } set { _p0.X = value; } }

        /// <summary>
        /// 左上角y。
        /// </summary>
        public double Y1 { get { return _p0.Y; } set { _p0.Y = value; } }

        /// <summary>
        /// 右下角x。
        /// </summary>
        public double X2 { get { return _p1.X; } set { _p1.X = value; } }

        /// <summary>
        /// 右下角y。
        /// </summary>
        public double Y2 { get { return _p1.Y; } set { _p1.Y = value; } }

        /// <summary>
        /// 高度。
        /// </summary>
        public double Height { get { return Y2 - Y1; } set { double centerY = CenterPoint.Y; Y1 = centerY - (value / 2); Y2 = centerY + (value / 2); } }

        /// <summary>
        /// 宽度。
        /// </summary>
        public double Width { get { return X2 - X1; } set { double centerX = CenterPoint.X; X1 = centerX - (value / 2); X2 = centerX + (value / 2); } }

        /// <summary>
        /// 顶点y。
        /// </summary>
        public double Top { get { return _p0.Y; } set { _p0.Y = value; } }

        /// <summary>
        /// 顶点x。
        /// </summary>
        public double Left { get { return _p0.X; } set { _p0.X = value; } }

        /// <summary> 中心点坐标 </summary>
        public Point CenterPoint
        { set
            {

                // The size must be read before any corner moves. Width is X2 - X1, so once _p0.X
                // has been changed it would give a new value. For example, a box 10 wide and 6
                // high moved to (20,20) becomes (15,17) to (25,23).
                double width = Width, height = Height;
                _p0.X = value.X - width / 2;
                _p1.X = value.X + width / 2;
                _p0.Y = value.Y - height / 2;
                _p1.Y = value.Y + height / 2;

            }
            get
            {
                // The center is the midpoint of the corners. The Width and Height setters read it
                // first: with X1=0 and X2=10, setting Width to 4 gives X1=3 and X2=7.
                return new Point((X1 + X2) / 2, (Y1 + Y2) / 2);
            }

        }

        /// <summary> 关联绘制的直线 </summary>
        public ObservableCollection<LineShapeModel> LineCollection { get; set; }


        /// <summary>
        /// 属性改变时的处理。
        /// </summary>
        /// <param name="name"></param>
        public  void OnPropertyChanged(string name)
        {
            if (LineCollection!=null&& LineCollection.Count>0)
            {
            }

            return;
        }




    }
}
