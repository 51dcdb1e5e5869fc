using System.Linq;
using Gsi.Framework.Shapes;

namespace Gsi.Framework.Algorithms
{
    public static class AreaCalculator
    {
        /// <summary>Enclosed area of a closed shape (sum over its outlines); 0 for open shapes.</summary>
        public static float AreaOfShape(GsiShape shape)
        {
            return shape.IsClosed ? shape.GetOutlines().Sum(o => Geometry.Area(o)) : 0f;
        }
    }
}
