using Gsi.Framework.Shapes;

namespace Gsi.Framework.UndoRedo
{
    /// <summary>
    /// Base of the commands acting on one position of a layer. The shape not in the document is held, so
    /// undo and redo exchange the held shape with the one at [layerIndex].ShapeList[shapeIndex].
    /// </summary>
    public abstract class ShapeDocumentCommand : ICommand
    {
        private readonly int shapeIndex;
        private readonly int layerIndex;
        private GsiShape heldShape;

        protected ShapeDocumentCommand(int docId, GsiShape heldShape, int shapeIndex, int layerIndex)
        {
            TargetId = docId;
            this.heldShape = heldShape;
            this.shapeIndex = shapeIndex;
            this.layerIndex = layerIndex;
        }

        public int TargetId { get; private set; }

        public abstract void Undo(ShapeDocument document);

        public abstract void Redo(ShapeDocument document);

        protected void InsertHeldShape(ShapeDocument document)
        {
            document.LayerList[layerIndex].ShapeList.Insert(shapeIndex, heldShape);
            heldShape.InvalidateShape();
            heldShape = null;
        }

        protected void RemoveShape(ShapeDocument document)
        {
            var shapes = document.LayerList[layerIndex].ShapeList;
            heldShape = shapes[shapeIndex];
            shapes.RemoveAt(shapeIndex);
        }

        protected void SwapHeldShape(ShapeDocument document)
        {
            var shapes = document.LayerList[layerIndex].ShapeList;
            GsiShape current = shapes[shapeIndex];
            shapes[shapeIndex] = heldShape;
            heldShape.InvalidateShape();
            heldShape = current;
        }
    }
}
