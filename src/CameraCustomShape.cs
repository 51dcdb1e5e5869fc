using System.Drawing;
using Gsi.Framework.Shapes;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;

namespace ZalmeFen.Controls.ControlCanvas
{
    /// <summary>
    /// Shows the camera picture under the document shapes, one real unit per picture pixel from
    /// the origin. It is not selectable and has no editing action.
    /// </summary>
    public class CameraCustomShape : ICustomShape
    {
        private readonly GsiImage image = new GsiImage { Location = new GsiPoint(0, 0) };
        private IActionReceiver receiver;

        /// <summary>
        /// Largest picture side the canvas can show (the GL texture limit, known once GL is up).
        /// </summary>
        public int MaxSize => receiver.MaxSize;

        /// <summary>
        /// The picture shown; setting it redraws the canvas.
        /// </summary>
        public Bitmap Image
        {
            get => image.ImageData;
            set
            {
                image.ImageData = value;
                image.ImageWidth = value.Width;
                image.ImageHeight = value.Height;
                receiver.InvalidateView(InvalidateViewLevels.All, true);
            }
        }

        public void Initialize(IActionReceiver actReceiver)
        {
            receiver = actReceiver;
        }

        public void DrawOnBottom(IShapeDraw graphics)
        {
            if (image.ImageData != null)
            {
                graphics.DrawImage(image);
            }
        }

        public void DrawOnTopOfSnapping(IShapeDraw graphics)
        {
        }

        public void DrawOnTopOfActions(IShapeDraw graphics)
        {
        }

        public void DrawOnTopOfShapes(IShapeDraw graphics)
        {
        }

        public void DrawOnTopOfAxis(IShapeDraw graphics)
        {
        }

        public void DrawOnTopOfGrid(IShapeDraw graphics)
        {
        }

        public IAction GetEditingAction()
        {
            return null;
        }

        public bool SelectShape(GsiPoint point)
        {
            return false;
        }
    }
}
