using Gsi.Framework.Shapes;

namespace Gsi.Framework.UndoRedo
{
    /// <summary>Created before the shape is removed; undo reinserts it at its old position, redo removes it again.</summary>
    public class ShapeDeleteCmd : ShapeDocumentCommand
    {
        public ShapeDeleteCmd(int docId, GsiShape shape, GsiLayer layer, int shapeIndex, int layerIndex)
            : base(docId, shape, shapeIndex, layerIndex)
        {
        }

        public override void Undo(ShapeDocument document)
        {
            InsertHeldShape(document);
        }

        public override void Redo(ShapeDocument document)
        {
            RemoveShape(document);
        }
    }
}
