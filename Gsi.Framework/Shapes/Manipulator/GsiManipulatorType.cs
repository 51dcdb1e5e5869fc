/*
 * Lists the manipulator kinds, with ELLIPTICALARC as an alias holding EllipticalArc's value, and a
 * GsiManipulator whose kind is fixed at construction.
 */
namespace Gsi.Framework.Shapes.Manipulator
{
    public enum GsiManipulatorType
    {
        None = 0,
        EllipticalArc = 1,
        ELLIPTICALARC = EllipticalArc,
        LINE = 2,
        POLYGON = 3,
        PolylineCimScalable = 4,
    }

    /// <summary>The editing manipulator attached to a shape.</summary>
    public sealed class GsiManipulator
    {
        internal GsiManipulator(GsiManipulatorType type)
        {
            ManipulatorType = type;
        }

        public GsiManipulatorType ManipulatorType { get; }
    }
}
