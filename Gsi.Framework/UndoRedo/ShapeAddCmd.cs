using Gsi.Framework.Shapes;

namespace Gsi.Framework.UndoRedo
{
    /// <summary>Undo removes the added shape from its position; redo puts it back.</summary>
    public class ShapeAddCmd : ShapeDocumentCommand
    {
        public ShapeAddCmd(int docId, GsiShape shape, GsiLayer layer, int shapeIndex, int layerIndex)
            : base(docId, null, shapeIndex, layerIndex)
        {
        }

        public override void Undo(ShapeDocument document)
        {
            RemoveShape(document);
        }

        public override void Redo(ShapeDocument document)
        {
            InsertHeldShape(document);
        }
    }
}
