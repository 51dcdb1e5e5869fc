using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Gsi.Framework.Shapes;

namespace Gsi.Framework.UndoRedo
{
    /// <summary>
    /// A hatch detached from its boundary: undo makes it associative with the old boundary again, redo detaches it
    /// with the new one. The hatch is looked up by Id, since undo of a later change may have put a snapshot in its place.
    /// </summary>
    public class HatchAssociationRemoveCmd : ICommand
    {
        private readonly int hatchId;
        private readonly List<GsiShape> oldBoundary;
        private readonly List<GsiShape> newBoundary;

        public HatchAssociationRemoveCmd(int docId, ShapeDocument document, GsiHatch hatch, ReadOnlyCollection<GsiShape> oldBoundary, ReadOnlyCollection<GsiShape> newBoundary)
        {
            TargetId = docId;
            hatchId = hatch.Id;
            this.oldBoundary = new List<GsiShape>(oldBoundary);
            this.newBoundary = new List<GsiShape>(newBoundary);
        }

        public int TargetId { get; private set; }

        public void Undo(ShapeDocument document)
        {
            SetBoundary(document, true, oldBoundary);
        }

        public void Redo(ShapeDocument document)
        {
            SetBoundary(document, false, newBoundary);
        }

        private void SetBoundary(ShapeDocument document, bool associativity, List<GsiShape> boundary)
        {
            var hatch = (GsiHatch)document.First(shape => shape.Id == hatchId);
            hatch.Associativity = associativity;
            hatch.ClearBoundaryShapes();
            hatch.AddBoundaryShapes(boundary);
            hatch.InvalidateShape();
        }
    }
}
