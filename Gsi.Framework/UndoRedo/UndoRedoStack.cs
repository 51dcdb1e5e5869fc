using System;
using System.Collections.Generic;
using Gsi.Framework.Shapes;

namespace Gsi.Framework.UndoRedo
{
    /// <summary>
    /// Issues action tokens and keeps the returned non-empty ones as undo steps. Commands name their document
    /// by the id <see cref="RegisterTarget"/> gave it.
    /// </summary>
    public class UndoRedoStack
    {
        private readonly Dictionary<int, ShapeDocument> targets = new Dictionary<int, ShapeDocument>();
        private readonly Stack<ActionToken> undoSteps = new Stack<ActionToken>();
        private readonly Stack<ActionToken> redoSteps = new Stack<ActionToken>();
        private int lastTargetId;

        public event EventHandler<ActionTokenIssueEventArgs> ActionTokenIssued;
        public event EventHandler<ActionTokenIssueEventArgs> ActionTokenReturned;
        public event EventHandler<UndoRedoEventArgs> BeforeUndoAction;
        public event EventHandler<UndoRedoEventArgs> AfterUndoAction;
        public event EventHandler<UndoRedoEventArgs> BeforeRedoAction;
        public event EventHandler<UndoRedoEventArgs> AfterRedoAction;

        public bool CanUndo
        {
            get { return undoSteps.Count > 0; }
        }

        public bool CanRedo
        {
            get { return redoSteps.Count > 0; }
        }

        /// <summary>Registers a document and returns the target id its commands are created with.</summary>
        public int RegisterTarget(ShapeDocument document)
        {
            targets[++lastTargetId] = document;
            return lastTargetId;
        }

        public ActionToken IssueNewToken(int componentId, string actionDescription)
        {
            var token = new ActionToken(componentId);
            ActionTokenIssued?.Invoke(this, new ActionTokenIssueEventArgs(token));
            return token;
        }

        /// <summary>Closes the token; if it holds commands it becomes the newest undo step and the redo steps are dropped.</summary>
        public void ReturnToken(ActionToken token)
        {
            if (!token.IsEmpty())
            {
                undoSteps.Push(token);
                redoSteps.Clear();
            }
            ActionTokenReturned?.Invoke(this, new ActionTokenIssueEventArgs(token));
        }

        /// <summary>Discards the token: only returned tokens become undo steps, so nothing is recorded.</summary>
        public void DisposeToken(ActionToken token)
        {
        }

        public void Undo()
        {
            if (undoSteps.Count == 0)
            {
                return;
            }
            BeforeUndoAction?.Invoke(this, new UndoRedoEventArgs());
            ActionToken step = undoSteps.Pop();
            step.Undo(this);
            redoSteps.Push(step);
            AfterUndoAction?.Invoke(this, new UndoRedoEventArgs());
        }

        public void Redo()
        {
            if (redoSteps.Count == 0)
            {
                return;
            }
            BeforeRedoAction?.Invoke(this, new UndoRedoEventArgs());
            ActionToken step = redoSteps.Pop();
            step.Redo(this);
            undoSteps.Push(step);
            AfterRedoAction?.Invoke(this, new UndoRedoEventArgs());
        }

        internal ShapeDocument GetTarget(int targetId)
        {
            return targets[targetId];
        }
    }
}
