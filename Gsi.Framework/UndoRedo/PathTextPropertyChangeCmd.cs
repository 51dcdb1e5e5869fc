/*
 * Records a path text property change through ShapePropertyChangeCmd, passing the changed path
 * text and its earlier state, with no behaviour of its own.
 */
using Gsi.Framework.Shapes;

namespace Gsi.Framework.UndoRedo
{
    public class PathTextPropertyChangeCmd : ShapePropertyChangeCmd
    {
        public PathTextPropertyChangeCmd(int docId, GsiPathText changedPathText, GsiPathText pathTextBeforeChange, int shapeIndex, int layerIndex)
            : base(docId, changedPathText, pathTextBeforeChange, shapeIndex, layerIndex)
        {
        }
    }
}
