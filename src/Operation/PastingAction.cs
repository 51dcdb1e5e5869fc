/*
 * Runs a paste as a one-shot action. Initialize reads the clipboard shapes, adds them to the
 * receiver under a single undo token, makes them the whole selection, redraws the shape layers and
 * raises ActionCompleted, all before it returns. Every input and drawing handler is empty, because
 * the action has already finished inside Initialize.
 */
using Gsi.Framework.Shapes;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;
using System;
using System.Collections.Generic;

namespace ZalmeFen.Controls.ControlCanvas.Operation
{
    /// <summary>
    /// Adds the shapes on the clipboard to the current layer in one undoable step and selects
    /// them, all done inside Initialize with no mouse interaction.
    /// </summary>
    public class PastingAction : IAction
    {
        public event EventHandler<ActionResultEventArgs> ActionCompleted;

        #region IAction Members

        public void Draw(IShapeDraw graphics)
        {
        }

        public void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
        {
        }

        public void Initialize(IActionReceiver actReceiver)
        {
            var shapes = new List<GsiShape>();
            // This fills shapes from the clipboard. An empty list means there is nothing to paste,
            // and the receiver is then left untouched.
            CopyDataManager.FillShapesFromClipboardAndGetCopiedShapeUnit(shapes);
            bool pasted = shapes.Count > 0;
            if (pasted)
            {
                // The token is issued before the shapes are added and returned after the selection
                // changes, so moving a call outside this pair would split the paste across undo
                // steps.
                var token = actReceiver.UndoRedoStack.IssueNewToken(actReceiver.CanvasId, "Paste Shapes");
                actReceiver.AddNewShapes(shapes);
                actReceiver.ClearSelectedShapes();
                actReceiver.AddToSelectedShapes(shapes);
                actReceiver.UndoRedoStack.ReturnToken(token);
                actReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
            }
            // The event is raised even when nothing was pasted, with the second flag false.
            // Handlers must therefore be attached before Initialize runs, since the action
            // completes inside it.
            if (ActionCompleted != null)
            {
                // Keeping the selection starts editing of the pasted shapes.
                ActionCompleted(this, new ActionResultEventArgs(false, pasted));
            }
        }

        public void KeyDown(CanvasKeyEventArgs keyEventArgs)
        {
        }

        public void KeyUp(CanvasKeyEventArgs keyEventArgs)
        {
        }

        public void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        public void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        public void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        public void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        public void Terminate()
        {
        }

        #endregion IAction Members
    }
}
