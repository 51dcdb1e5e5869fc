using Gsi.Framework.Shapes;

namespace Gsi.Framework.UndoRedo
{
    /// <summary>
    /// Records an image's placement (location, size, angle) before and after a change and restores it on the image
    /// in the document, which keeps its bitmap.
    /// </summary>
    public class ImageWithoutRasterPropertyChangeCmd : ICommand
    {
        private readonly int shapeIndex;
        private readonly int layerIndex;
        private readonly GsiImage before;
        private GsiImage after;

        /// <summary>Created before the change; call <see cref="UpdateCommandAfterImageChanged"/> after it.</summary>
        public ImageWithoutRasterPropertyChangeCmd(int docId, GsiImage imageBeforeChange, int shapeIndex, int layerIndex)
        {
            TargetId = docId;
            before = (GsiImage)imageBeforeChange.Clone();
            this.shapeIndex = shapeIndex;
            this.layerIndex = layerIndex;
        }

        public int TargetId { get; private set; }

        public void UpdateCommandAfterImageChanged(GsiImage imageAfterChange)
        {
            after = (GsiImage)imageAfterChange.Clone();
        }

        public void Undo(ShapeDocument document)
        {
            Place(document, before);
        }

        public void Redo(ShapeDocument document)
        {
            Place(document, after);
        }

        private void Place(ShapeDocument document, GsiImage state)
        {
            var image = (GsiImage)document.LayerList[layerIndex].ShapeList[shapeIndex];
            image.Rotate(state.ImageAngle - image.ImageAngle, image.Location);
            image.Location = state.Location.Clone();
            image.ImageWidth = state.ImageWidth;
            image.ImageHeight = state.ImageHeight;
            image.InvalidateShape();
        }
    }
}
