using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    /// <summary>
    /// 绘图接口
    /// </summary>
    public interface IDrawControl
    {
        /// <summary>
        /// 绘图 图形
        /// </summary>
        void DrawControl();

        /// <summary>
        /// 缩放 旋转图形
        /// </summary>
        /// <param name="adorner"></param>
        /// <param name="thumb"></param>
        /// <param name="pos"></param>
        void Rendering(ResizingAdorner adorner, Thumb thumb, Point pos);

        /// <summary>
        /// 缩放图形
        /// </summary>
        /// <param name="factor"></param>
        void Scaling(double factor);
    }


}
