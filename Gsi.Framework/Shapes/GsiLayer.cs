using System.Collections.Generic;
using Gsi.Framework.Factory;

namespace Gsi.Framework.Shapes
{
    public class GsiLayer
    {
        public GsiLayer()
        {
            Id = IdFactory.GetUniqueId();
        }

        public int Id { get; internal set; }

        public GsiLayerFlag LayerFlag { get; set; }

        /// <summary>The live list of the layer's shapes, in drawing order.</summary>
        public PagedList<GsiShape> ShapeList { get; } = new PagedList<GsiShape>();

        /// <summary>Appends the shapes at the end of <see cref="ShapeList"/>.</summary>
        public void AddShapes(IEnumerable<GsiShape> shapes)
        {
            ShapeList.AddRange(shapes);
        }
    }
}
