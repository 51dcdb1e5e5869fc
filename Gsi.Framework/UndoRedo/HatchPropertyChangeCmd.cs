/*
 * Records a hatch property change through ShapePropertyChangeCmd, passing the changed hatch and
 * its earlier state, with no behaviour of its own.
 */
using Gsi.Framework.Shapes;

namespace Gsi.Framework.UndoRedo
{
    public class HatchPropertyChangeCmd : ShapePropertyChangeCmd
    {
        public HatchPropertyChangeCmd(int docId, GsiHatch changedHatch, GsiHatch hatchBeforeChange, int shapeIndex, int layerIndex)
            : base(docId, changedHatch, hatchBeforeChange, shapeIndex, layerIndex)
        {
        }
    }
}
