using System.Collections.Generic;
using System.Linq;
using Gsi.Framework.UndoRedo;

namespace Gsi.Framework.Shapes.Associations
{
    /// <summary>The association handlers of a document, stored per shape they are registered for.</summary>
    public class ShapeAssociationCollection
    {
        private readonly Dictionary<GsiShape, List<IShapeAssociationHandler>> handlers = new Dictionary<GsiShape, List<IShapeAssociationHandler>>();

        public void Register(GsiShape dependentShape, IShapeAssociationHandler handler)
        {
            List<IShapeAssociationHandler> list;
            if (!handlers.TryGetValue(dependentShape, out list))
            {
                list = new List<IShapeAssociationHandler>();
                handlers.Add(dependentShape, list);
            }
            list.Add(handler);
        }

        /// <summary>The handlers registered for <paramref name="shape"/>.</summary>
        public IEnumerable<IShapeAssociationHandler> GetHandlers(GsiShape shape)
        {
            List<IShapeAssociationHandler> list;
            return handlers.TryGetValue(shape, out list) ? list : Enumerable.Empty<IShapeAssociationHandler>();
        }

        /// <summary>Unregisters every handler whose AssociatedShape is <paramref name="shape"/>; the commands undo that.</summary>
        public IList<ICommand> UnregisterAssociatedShape(GsiShape shape, int undoRedoTargetId)
        {
            var removed = handlers.SelectMany(pair => pair.Value.Where(h => h.AssociatedShape == shape).Select(h => new { pair.Key, Handler = h })).ToList();
            var commands = new List<ICommand>();
            foreach (var entry in removed)
            {
                Unregister(entry.Handler);
                commands.Add(new ShapeAssociationRemoveCmd(undoRedoTargetId, entry.Key, entry.Handler));
            }
            return commands;
        }

        /// <summary>Drops the handlers registered for the deleted shape; the commands undo that.</summary>
        public IList<ICommand> ShapeDeleted(GsiShape shape, int undoRedoTargetId)
        {
            var commands = new List<ICommand>();
            foreach (IShapeAssociationHandler handler in GetHandlers(shape).ToList())
            {
                Unregister(handler);
                commands.Add(new ShapeAssociationRemoveCmd(undoRedoTargetId, shape, handler));
            }
            return commands;
        }

        /// <summary>Handlers have no update of their own, so a property change changes no dependent shape.</summary>
        public IList<ICommand> ShapePropertyChanged(GsiShape shape, int undoRedoTargetId)
        {
            return new List<ICommand>();
        }

        public IList<ICommand> ShapePropertyChanged(IEnumerable<GsiShape> shapes, int undoRedoTargetId)
        {
            return new List<ICommand>();
        }

        /// <summary>Removes <paramref name="handler"/> and returns the shape it was registered for (null if none).</summary>
        internal GsiShape Unregister(IShapeAssociationHandler handler)
        {
            foreach (var pair in handlers)
            {
                if (pair.Value.Remove(handler))
                {
                    if (pair.Value.Count == 0)
                    {
                        handlers.Remove(pair.Key);
                    }
                    return pair.Key;
                }
            }
            return null;
        }

        /// <summary>Undo registers the removed handler again; redo removes it.</summary>
        private class ShapeAssociationRemoveCmd : ICommand
        {
            private readonly GsiShape shape;
            private readonly IShapeAssociationHandler handler;

            public ShapeAssociationRemoveCmd(int targetId, GsiShape shape, IShapeAssociationHandler handler)
            {
                TargetId = targetId;
                this.shape = shape;
                this.handler = handler;
            }

            public int TargetId { get; private set; }

            public void Undo(ShapeDocument document)
            {
                document.ShapeAssociations.Register(shape, handler);
            }

            public void Redo(ShapeDocument document)
            {
                document.ShapeAssociations.Unregister(handler);
            }
        }
    }
}
