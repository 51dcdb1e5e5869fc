using System.Collections.Generic;
using System.Linq;
using Gsi.Framework.Algorithms;
using Gsi.Framework.Shapes;

namespace Gsi.Framework.Util
{
    public static class ShapeUtil
    {
        /// <summary>Sets <paramref name="boundary"/> to the shapes' union bounding box; false when there is none.</summary>
        public static bool Boundary(IEnumerable<GsiShape> shapes, GsiRectangle boundary)
        {
            var box = Geometry.Bounds(shapes.SelectMany(s => s.GetOutlines()));
            if (box == null)
            {
                return false;
            }
            boundary.Set(box.LowerLeftPoint.X, box.UpperRightPoint.X, box.LowerLeftPoint.Y, box.UpperRightPoint.Y);
            return true;
        }

        public static List<GsiShape> CreateDeepClone(IEnumerable<GsiShape> shapes)
        {
            return shapes.Select(s => s.Clone()).ToList();
        }
    }
}
