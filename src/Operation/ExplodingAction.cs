/*
 * Explodes the selected, unlocked shapes in one step as soon as the action is initialized. It
 * opens an undo token, hands the shapes to ShapeExploder, swaps the originals for the result
 * shapes on the receiver, clears the selection and returns the token. Completion is reported
 * through ActionCompleted whether or not anything was exploded. The input handlers do no work
 * beyond marking mouse moves handled.
 */
using Gsi.Framework.Algorithms;
using Gsi.Framework.Shapes;
using Gsi.Framework.UndoRedo;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;
using System;
using System.Collections.Generic;

namespace ZalmeFen.Controls.ControlCanvas.Operation
{
    public class ExplodingAction : IAction
    {
        public event EventHandler<ActionResultEventArgs> ActionCompleted;

        private IActionReceiver iActReceiver;

        #region IAction Members

        public void Draw(IShapeDraw graphics)
        {
        }

        public void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
        {
        }

        public void Initialize(IActionReceiver actReceiver)
        {
            iActReceiver = actReceiver;
            var selectedShapes = CanvasUtil.FilterLockedShapes(iActReceiver.SelectedShapes, iActReceiver);
            // Locked shapes are already removed, so a selection made only of locked shapes takes
            // the else branch and opens no undo token.
            if (selectedShapes.Count > 0)
            {
                const string actionDescription = "Explode";
                var token = iActReceiver.UndoRedoStack.IssueNewToken(iActReceiver.CanvasId, actionDescription);
                GsiRectangle documentBbox = iActReceiver.Document.DocumentBoundingBox;
                if (documentBbox != null)
                {
                    // The flattening tolerance scales with the document at 0.1% of the bounding
                    // box diagonal. For a 300 by 400 box the diagonal is 500 and the tolerance
                    // 0.5. A box of zero width and height yields 0, which is replaced by 0.001.
                    float bboxDiagonalLength = (float)Math.Sqrt((documentBbox.Width * documentBbox.Width) + (documentBbox.Height * documentBbox.Height));
                    float flattenTolerance = bboxDiagonalLength * 0.001f;
                    flattenTolerance = flattenTolerance == 0 ? 0.001f : flattenTolerance;
                    ShapeExplodeResult result = ShapeExploder.ExplodeShapes(selectedShapes, ExplodeOption.None, false, flattenTolerance);
                    // Originals are deleted before the results are added, both while the undo
                    // token is open.
                    iActReceiver.DeleteShapes(result.ExplodedShapes);
                    iActReceiver.AddNewShapes(result.ResultShapes);
                    iActReceiver.ClearSelectedShapes();
                }
                if (ActionCompleted != null)
                {
                    ActionCompleted(this, new ActionResultEventArgs());
                }
                iActReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                // The token is returned even when the bounding box was null and no shape changed.
                iActReceiver.UndoRedoStack.ReturnToken(token);
            }
            else
            {
                if (ActionCompleted != null)
                {
                    ActionCompleted(this, new ActionResultEventArgs());
                }
                iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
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
            if (mouseEventArgs == null)
                throw new ArgumentNullException("mouseEventArgs");

            mouseEventArgs.Handled = true;

            iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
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
