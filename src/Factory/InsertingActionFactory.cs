using ZalmeFen.Controls.ControlCanvas.Insert;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;

namespace ZalmeFen.Controls.ControlCanvas.Factory
{
    /// <summary>
    /// Creates the inserting actions; override to supply other ones.
    /// </summary>
    public class InsertingActionFactory
    {
        /// <summary>
        /// The wrapper action that asks this factory for the concrete action in its Initialize.
        /// </summary>
        public virtual IAction CreateCommonInsertingAction()
        {
            return new CommonInsertAction(this);
        }

        /// <summary>
        /// The action that inserts a shape of the given kind, or null when there is none.
        /// </summary>
        public virtual IAction CreateInsertingAction(InsertingAction type)
        {
            switch (type)
            {
                case InsertingAction.Dot:
                    return new DotInsertingAction();
                case InsertingAction.Line2Pt:
                    return new Line2PtInsertingAction { ContinuousMode = false };
                case InsertingAction.LineContinues2Pt:
                    return new Line2PtInsertingAction { ContinuousMode = true };
                case InsertingAction.Circle2Pt:
                    return new Circle2PtInsertingAction();
                case InsertingAction.Rectangle2Pt:
                    return new Rectangle2PtInsertingAction();
                case InsertingAction.PolylinePoints:
                    return new PolylineInsertingAction();
                case InsertingAction.Delay:
                    return new DelayInsertingAction();
                default:
                    return null;
            }
        }
    }
}
