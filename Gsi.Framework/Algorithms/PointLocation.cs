/*
 * Three-way result of locating a point against a shape's outline.
 */
namespace Gsi.Framework.Algorithms
{
    public enum PointLocation
    {
        Inside,
        Outside,
        OnBoundary,
    }
}
