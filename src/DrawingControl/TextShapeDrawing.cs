/*
 * Adds a text string and a font size, which defaults to 10, to the ShapeDrawing position,
 * tolerance, line width and brush.
 */
namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    /// <summary>
    /// Shape of ScaleText
    /// </summary>
    public class TextShapeDrawing : ShapeDrawing
    {
        private double _fontSize = 10;
        /// <summary>
        /// 字体大小
        /// </summary>
        public double FontSize
        {
            get { return _fontSize; }
            set { _fontSize = value; }
        }

        public string Text { get; set; }
    }
}
