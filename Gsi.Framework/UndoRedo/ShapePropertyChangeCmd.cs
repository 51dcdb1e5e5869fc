using Gsi.Framework.Shapes;

namespace Gsi.Framework.UndoRedo
{
    /// <summary>
    /// Undo puts the snapshot taken before the change back at the shape's position and holds the changed shape;
    /// redo exchanges them again.
    /// </summary>
    public class ShapePropertyChangeCmd : ShapeDocumentCommand
    {
        public ShapePropertyChangeCmd(int docId, GsiShape changedShape, GsiShape shapeBeforeChange, int shapeIndex, int layerIndex)
            : base(docId, shapeBeforeChange, shapeIndex, layerIndex)
        {
        }

        public override void Undo(ShapeDocument document)
        {
            SwapHeldShape(document);
        }

        public override void Redo(ShapeDocument document)
        {
            SwapHeldShape(document);
        }
    }
}
