/*
 * Maps shape and manipulator type values to fresh default objects. CreateShape is where a
 * GsiShapeType becomes a concrete class, so code holding only a stored type tag can build an empty
 * shape and then fill it; a shape type without a case here cannot be created.
 */
using System;
using Gsi.Framework.Shapes;
using Gsi.Framework.Shapes.Manipulator;

namespace Gsi.Framework.Factory
{
    public static class ShapeFactory
    {
        /// <summary>A default shape of the given type; Arc gives an elliptical arc.</summary>
        public static GsiShape CreateShape(GsiShapeType shapeType)
        {
            switch (shapeType)
            {
                case GsiShapeType.Line:
                    return new GsiLine();
                case GsiShapeType.Polyline:
                    return new GsiPolyline();
                case GsiShapeType.EllipticalArc:
                // Arc has no class of its own and shares the elliptical-arc class.
                case GsiShapeType.Arc:
                    return new GsiEllipticalArc();
                case GsiShapeType.Dot:
                    return new GsiDot();
                case GsiShapeType.Delay:
                    return new GsiDelay();
                case GsiShapeType.Hatch:
                    return new GsiHatch();
                case GsiShapeType.Image:
                    return new GsiImage();
                case GsiShapeType.Path:
                    return new GsiPath();
                case GsiShapeType.PathText:
                    return new GsiPathText();
                case GsiShapeType.SimpleText:
                    return new GsiSimpleText();
                case GsiShapeType.Text:
                    return new GsiText();
                case GsiShapeType.RectangularArray:
                    return new GsiRectangularArray();
                case GsiShapeType.Bezier:
                    return new GsiBezierPath();
                default:
                    // Any other value, such as a tag read from a damaged stream, ends here.
                    throw new NotSupportedException("No shape class for " + shapeType + ".");
            }
        }

        /// <summary>The manipulator for the type, or null for None.</summary>
        public static GsiManipulator GetManipulator(GsiManipulatorType type)
        {
            // None gets no manipulator; every other type gets the one GsiManipulator class.
            return type == GsiManipulatorType.None ? null : new GsiManipulator(type);
        }
    }
}
