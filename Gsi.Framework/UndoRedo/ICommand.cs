using Gsi.Framework.Shapes;

namespace Gsi.Framework.UndoRedo
{
    /// <summary>One reversible change of a document registered on an <see cref="UndoRedoStack"/>.</summary>
    public interface ICommand
    {
        /// <summary>Id of the target document, as returned by <see cref="UndoRedoStack.RegisterTarget"/>.</summary>
        int TargetId { get; }

        void Undo(ShapeDocument document);

        void Redo(ShapeDocument document);
    }
}
