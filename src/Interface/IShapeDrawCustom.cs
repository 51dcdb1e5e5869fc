/*
 * Lets a plug-in draw shapes itself. It answers with a bool whether it supports a given shape and
 * offers two draw methods that receive the CanvasDrawingMode and the IShapeDraw surface to render
 * through.
 */
using Gsi.Framework.Shapes;
using ZalmeFen.Controls.ControlCanvas.Model;

namespace ZalmeFen.Controls.ControlCanvas.Interface
{
    public interface IShapeDrawCustom
    {
        bool CustomDrawSupported(GsiShape shape);
        void DrawShapeWithShapeColors(GsiShape shape, CanvasDrawingMode drawingMode, IShapeDraw graphics);
        void DrawShape(GsiShape shape, CanvasDrawingMode drawingMode, IShapeDraw graphics);
    }
}
