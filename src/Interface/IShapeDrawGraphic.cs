/*
 * Declares a few fixed drawing commands, text and a mark at a point, plus clearing.
 */
namespace ZalmeFen.Controls.ControlCanvas.Interface
{
    public interface IShapeDrawGraphic
    {
        void ShowCircel();
        void ShowLine();
        void Clear();
        void ShowRectangle1();
        void ShowString(float x, float y, string text);
        void ShowMark(float x, float y);
    }
}
