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

    /// <summary>Finds shapes' positions in a document as it was when the searcher was created.</summary>
    public class ShapeCompositeIndexSearcher
    {
        private readonly Dictionary<GsiShape, CompositeIndex> indices = new Dictionary<GsiShape, CompositeIndex>();

        public ShapeCompositeIndexSearcher(ShapeDocument document)
        {
            for (int l = 0; l < document.LayerList.Count; l++)
            {
                var shapes = document.LayerList[l].ShapeList;
                for (int s = 0; s < shapes.Count; s++)
                {
                    indices[shapes[s]] = new CompositeIndex(l, s);
                }
            }
        }

        /// <summary>The shape's position, or null when it is not in the document.</summary>
        public CompositeIndex FindShapeIndex(GsiShape shape)
        {
            return indices.TryGetValue(shape, out var index) ? index : null;
        }
    }
}
