/*
 * Holds one hotspot's position, direction, shape, real size and color, matching IShapeDraw's
 * hotspot parameters; both types here are assembly-internal.
 */
using Gsi.Framework.Shapes;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    struct HotspotData
    {
        internal float X, Y, Direction;
        internal HotspotShape Shape;
        internal float HotspotRealSize;
        internal int Color;
    }

    enum HotspotShape
    {
        Square,
        Triangle,
        Round
    }
}
