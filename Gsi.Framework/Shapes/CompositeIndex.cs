using System.Collections.Generic;

namespace Gsi.Framework.Shapes
{
    /// <summary>Where a shape sits: layer index in LayerList and shape index in that layer's ShapeList.</summary>
    public class CompositeIndex
    {
        public CompositeIndex(int layerIndex, int shapeIndex)
        {
            LayerIndex = layerIndex;
            ShapeIndex = shapeIndex;
        }

        public int LayerIndex { get; }

        public int ShapeIndex { get; }
    }

    /// <summary>Finds shapes' positions in a document; rescans it when a shape is missing or has moved since the last scan.</summary>
    public class ShapeCompositeIndexSearcher
    {
        private readonly Dictionary<GsiShape, CompositeIndex> indices = new Dictionary<GsiShape, CompositeIndex>();
        private readonly ShapeDocument document;

        public ShapeCompositeIndexSearcher(ShapeDocument document)
        {
            this.document = document;
            Scan();
        }

        private void Scan()
        {
            indices.Clear();
            for (int l = 0; l < document.LayerList.Count; l++)
            {
                var shapes = document.LayerList[l].ShapeList;
                for (int s = 0; s < shapes.Count; s++)
                {
                    indices[shapes[s]] = new CompositeIndex(l, s);
                }
            }
        }

        private bool IsAt(GsiShape shape, CompositeIndex index)
        {
            return index.LayerIndex < document.LayerList.Count && index.ShapeIndex < document.LayerList[index.LayerIndex].ShapeList.Count
                && document.LayerList[index.LayerIndex].ShapeList[index.ShapeIndex] == shape;
        }

        /// <summary>The shape's position, or null when it is not in the document.</summary>
        public CompositeIndex FindShapeIndex(GsiShape shape)
        {
            if (!indices.TryGetValue(shape, out var index) || !IsAt(shape, index))
            {
                Scan();
                indices.TryGetValue(shape, out index);
            }
            return index;
        }
    }
}
