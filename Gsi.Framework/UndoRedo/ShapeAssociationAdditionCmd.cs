using Gsi.Framework.Shapes;
using Gsi.Framework.Shapes.Associations;

namespace Gsi.Framework.UndoRedo
{
    /// <summary>Created after a handler was registered; undo unregisters it, redo registers it again for the same shape.</summary>
    public class ShapeAssociationAdditionCmd : ICommand
    {
        private readonly IShapeAssociationHandler handler;
        private GsiShape dependentShape;

        public ShapeAssociationAdditionCmd(int docId, IShapeAssociationHandler handler)
        {
            TargetId = docId;
            this.handler = handler;
        }

        public int TargetId { get; private set; }

        public void Undo(ShapeDocument document)
        {
            dependentShape = document.ShapeAssociations.Unregister(handler);
        }

        public void Redo(ShapeDocument document)
        {
            document.ShapeAssociations.Register(dependentShape, handler);
        }
    }
}
