/*
 * Defines shape-type tags and flag sets for shapes and layers, plus static classes that re-export
 * some flag values under other names. The Flags enums combine bitwise: Locked | NonSelectable on a
 * shape is 4 | 16 = 20, and layer flags use their own bit values, so the two enums are not
 * interchangeable.
 */
using System;

namespace Gsi.Framework.Shapes
{
    /// <summary>Shape kinds; the numeric values are the serialized type tags.</summary>
    public enum GsiShapeType
    {
        Line = 0,
        /// <summary>
        /// The upper-case aliases have the same value as their pair, so they serialize and compare
        /// the same, and Enum.ToString may report either name for that value.
        /// </summary>
        LINE = Line,
        Polyline = 1,
        POLYLINE = Polyline,
        EllipticalArc = 2,
        ELLIPTICALARC = EllipticalArc,
        /// <summary>
        /// Arc has a tag of its own, separate from EllipticalArc, which is the tag GsiEllipticalArc
        /// reports.
        /// </summary>
        Arc = 3,
        Dot = 4,
        Delay = 5,
        Hatch = 6,
        Image = 7,
        Path = 8,
        PathText = 9,
        SimpleText = 10,
        Text = 11,
        RectangularArray = 12,
        Bezier = 13,
        DashedLine = 14,
        SetShapeData = 15,
        ClearShapeData = 16,
    }

    [Flags]
    public enum GsiShapeFlag
    {
        None = 0,
        Hidden = 1,
        Invisible = 2,
        Locked = 4,
        ModifyLock = 8,
        NonSelectable = 16,
        ShowAlphaOnSamePlace = 32,
    }

    [Flags]
    public enum GsiLayerFlag
    {
        None = 0,
        Hidden = 1,
        Locked = 2,
        ModifyLock = 4,
        NonSelectable = 8,
        ShowOnlyLayerAlpha = 16,
    }

    /// <summary>
    /// These constants equal GsiShapeFlag members, so they can be mixed with the enum in bitwise
    /// tests.
    /// </summary>
    public static class ShapeFlags
    {
        public const GsiShapeFlag Locked = GsiShapeFlag.Locked;
        public const GsiShapeFlag NonSelectable = GsiShapeFlag.NonSelectable;
        public const GsiShapeFlag Hidden = GsiShapeFlag.Hidden;
    }

    public static class ShapeState
    {
        public const GsiShapeFlag Hidden = GsiShapeFlag.Hidden;
        public const GsiShapeFlag ShowAlphaOnSamePlace = GsiShapeFlag.ShowAlphaOnSamePlace;
    }

    public static class LayerFlags
    {
        public const GsiLayerFlag Locked = GsiLayerFlag.Locked;
        public const GsiLayerFlag NonSelectable = GsiLayerFlag.NonSelectable;
        public const GsiLayerFlag Hidden = GsiLayerFlag.Hidden;
    }

    public static class LayerState
    {
        public const GsiLayerFlag Hidden = GsiLayerFlag.Hidden;
        public const GsiLayerFlag ShowOnlyLayerAlpha = GsiLayerFlag.ShowOnlyLayerAlpha;
    }
}
