using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.ControlCanvas.Operation;

namespace ZalmeFen.Controls.ControlCanvas.Factory
{
    /// <summary>
    /// Creates the canvas operation actions; null for an operation that has none.
    /// </summary>
    public class CanvasOperationActionFactory
    {
        public virtual IAction CreateOperationAction(CanvasOperation op)
        {
            switch (op)
            {
                case CanvasOperation.Pan:
                    return new PanningAction();
                case CanvasOperation.Rotate:
                    return new RotatingAction();
                case CanvasOperation.Explode:
                    return new ExplodingAction();
                default:
                    return null;
            }
        }
    }
}
