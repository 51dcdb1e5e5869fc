/*
 * Groups the commands of one action so they are undone and redone as a unit, each command
 * resolving its document through the stack by its TargetId.
 */
using System.Collections.Generic;

namespace Gsi.Framework.UndoRedo
{
    /// <summary>Collects the commands of one action; a returned token holding commands is one undo step.</summary>
    public class ActionToken
    {
        private readonly List<ICommand> commands = new List<ICommand>();

        internal ActionToken(int componentId)
        {
            ComponentId = componentId;
        }

        public int ComponentId { get; private set; }

        public void AddCommand(ICommand command)
        {
            commands.Add(command);
        }

        public void AddCommand(IEnumerable<ICommand> commandList)
        {
            commands.AddRange(commandList);
        }

        public bool IsEmpty()
        {
            return commands.Count == 0;
        }

        /// <summary>Undoes the commands in reverse order.</summary>
        internal void Undo(UndoRedoStack stack)
        {
            // Reverse order lets each command undo from the state its successors left, since later
            // commands may act on the results of earlier ones.
            for (int i = commands.Count - 1; i >= 0; i--)
            {
                commands[i].Undo(stack.GetTarget(commands[i].TargetId));
            }
        }

        internal void Redo(UndoRedoStack stack)
        {
            foreach (ICommand command in commands)
            {
                // Redo replays the commands in the order they were added.
                command.Redo(stack.GetTarget(command.TargetId));
            }
        }
    }
}
