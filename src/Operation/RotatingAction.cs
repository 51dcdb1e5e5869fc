/*
 * Rotates the selected shapes about a picked point by a picked angle, using a chain of two child
 * actions pushed onto the receiver. Initialize drops locked shapes and whatever
 * FilterAssociatedHatchAndPathText removes, builds preview copies and pushes a point-getting
 * action. When that child completes, its handler pushes an angle-getting action anchored at the
 * chosen point. While the angle is being picked, MouseMove turns the copies so Draw shows the
 * result live. When the angle child completes, the real shapes are rotated under one undo token
 * with one command per shape and ActionCompleted is raised. Escape or Terminate ends whichever
 * child is live and reports termination.
 */
using Gsi.Framework.Algorithms;
using Gsi.Framework.Shapes;
using Gsi.Framework.UndoRedo;
using Gsi.Framework.Util;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.GettingAction;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;

namespace ZalmeFen.Controls.ControlCanvas.Operation
{
    public class RotatingAction : IAction, IDisposable
    {
        public event EventHandler<ActionResultEventArgs> ActionCompleted;

        private enum RotatingActionStatus
        {
            None,
            ReferencePoint,
            Angle,
        }

        private IActionReceiver iActReceiver;

        /// <summary>
        /// Child actions for the two picking steps; status tells which one is live.
        /// </summary>
        private PointGettingAction referencePointGetting;
        private AngleGettingAction angleGetting;
        private GsiPoint referencePoint;
        /// <summary>
        /// Angle already applied to the preview copies, so each move rotates them only by the
        /// difference.
        /// </summary>
        private float rotationAnglePrevious;
        private float rotationAngleCurrent;

        private IList<GsiShape> selectedShapeList;
        /// <summary>
        /// Preview copies drawn during the angle step; the real shapes are not touched until the
        /// angle is confirmed.
        /// </summary>
        private List<GsiShape> selectedShapeListClone;
        /// <summary>
        /// Optional action from the receiver's editing factory for the selected shapes. It may be
        /// null, and when present it is drawn before the preview.
        /// </summary>
        private IAction editingAction;

        private RotatingActionStatus status;

        private void referencePointGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            // The child is removed on both success and termination. On termination this handler
            // does nothing more and status is left unchanged.
            iActReceiver.RemoveAction(referencePointGetting);

            if (!args.TerminationOccurred)
            {
                referencePoint = referencePointGetting.AcquiredPoint.Clone2D();

                angleGetting = iActReceiver.CreateAngleGettingAction();

                iActReceiver.PushAction(angleGetting);

                // The reference direction is a unit step along +X from the centre, so angles are
                // measured from the horizontal.
                var secondPointOnDirection = referencePoint.Clone2D();
                secondPointOnDirection.Move(1, 0);
                angleGetting.Initialize(iActReceiver, referencePoint, secondPointOnDirection);
                angleGetting.ActionCompleted += angleGetting_ActionCompleted;
                angleGetting.ShowEndPointDirection = true;
                angleGetting.AngleTooltip = iActReceiver.GetLocalizeString("RotatingAngleTooltip");
                angleGetting.ReferencePointTooltip = iActReceiver.GetLocalizeString("RotatingReferencePointTooltip");
                angleGetting.ReferenceDirectionTooltip = iActReceiver.GetLocalizeString("RotatingReferenceDirectionTooltip");

                status = RotatingActionStatus.Angle;

                // Both angles restart at zero because the fresh preview copies are still
                // unrotated.
                rotationAnglePrevious = 0f;
                rotationAngleCurrent = 0f;
            }
        }

        private void angleGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            iActReceiver.RemoveAction(angleGetting);

            if (!args.TerminationOccurred)
            {
                const string actionDescription = "Rotate Shapes";
                var token = iActReceiver.UndoRedoStack.IssueNewToken(iActReceiver.CanvasId, actionDescription);

                // The final angle is read from the child, not from the last MouseMove, so the
                // committed rotation matches what the child reports.
                rotationAngleCurrent = angleGetting.AcquiredAngle;

                // Built once per commit and used to find each shape's shape and layer index in the
                // document for its undo command.
                var compositeIndex = new Gsi.Framework.Shapes.ShapeCompositeIndexSearcher(iActReceiver.Document);

                for (int i = 0; i < selectedShapeList.Count; i++)
                {
                    var shape = selectedShapeList[i];

                    if (shape.ShapeType == GsiShapeType.Image)
                    {
                        var image = (GsiImage)shape;
                        // Image commands are created before the rotation and updated after it.
                        // Other shapes instead use a clone taken before rotating as the old state.
                        var command = CreateImagePropertyChangedCmd(image, compositeIndex);

                        shape.Rotate(rotationAngleCurrent, referencePoint);

                        UpdateCommandAfterImagePropertyChanged(image, command);

                        token.AddCommand(command);
                    }
                    else
                    {
                        var shapeBeforeChange = shape.Clone();

                        shape.Rotate(rotationAngleCurrent, referencePoint);

                        var command = CreateShapePropertyChangedCmd(shapeBeforeChange, shape, compositeIndex);

                        token.AddCommand(command);
                    }
                }

                iActReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);

                status = RotatingActionStatus.None;

                if (ActionCompleted != null)
                {
                    ActionCompleted(this, new ActionResultEventArgs());
                }
                // Listeners of ActionCompleted run before ShapePropertyChanged is called and
                // before the token is returned.
                iActReceiver.ShapePropertyChanged(selectedShapeList);
                iActReceiver.UndoRedoStack.ReturnToken(token);
            }
        }

        private Gsi.Framework.UndoRedo.ICommand CreateShapePropertyChangedCmd(GsiShape snapShotOfShapeBeforeChange, GsiShape changedShape, Gsi.Framework.Shapes.ShapeCompositeIndexSearcher shapeCompositeIndex)
        {
            var indexSet = shapeCompositeIndex.FindShapeIndex(changedShape);

            // A shape the searcher cannot locate in the document aborts the commit with an
            // ArgumentException.
            if (indexSet == null)
            {
                throw new ArgumentException("The changedShape does not exist in the document. It should be a shape from the document.", nameof(changedShape));
            }

            return new ShapePropertyChangeCmd(iActReceiver.UndoRedoTargetDocumentId, changedShape, snapShotOfShapeBeforeChange, indexSet.ShapeIndex, indexSet.LayerIndex);
        }

        private Gsi.Framework.UndoRedo.ICommand CreateImagePropertyChangedCmd(GsiImage imageBeforeChange, Gsi.Framework.Shapes.ShapeCompositeIndexSearcher shapeCompositeIndex)
        {
            var indexSet = shapeCompositeIndex.FindShapeIndex(imageBeforeChange);

            if (indexSet == null)
            {
                throw new ArgumentException("The imageBeforeChange does not exist in the document. It should be a shape from the document.", nameof(imageBeforeChange));
            }

            return new ImageWithoutRasterPropertyChangeCmd(iActReceiver.UndoRedoTargetDocumentId, imageBeforeChange, indexSet.ShapeIndex, indexSet.LayerIndex);
        }

        /// <summary>
        /// Only an ImageWithoutRasterPropertyChangeCmd is updated; any other command type is left
        /// as it is.
        /// </summary>
        private static void UpdateCommandAfterImagePropertyChanged(GsiImage imageAfterChanged, ICommand command)
        {
            (command as ImageWithoutRasterPropertyChangeCmd)?.UpdateCommandAfterImageChanged(imageAfterChanged);
        }

        public void Draw(IShapeDraw graphics)
        {
            if (editingAction != null)
            {
                editingAction.Draw(graphics);
            }

            // The preview copies are drawn only in the angle step, in the environment's editing
            // colour.
            if (status == RotatingActionStatus.Angle)
            {
                graphics.SetDrawingColor(iActReceiver.Environment.EditingShapeColor);
                graphics.DrawShapes(selectedShapeListClone);
            }
        }

        public void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
        {
        }

        public void Initialize(IActionReceiver actReceiver)
        {
            iActReceiver = actReceiver;
            var lockRemovedShapes = CanvasUtil.FilterLockedShapes(iActReceiver.SelectedShapes, iActReceiver);
            selectedShapeList = CanvasUtil.FilterAssociatedHatchAndPathText(lockRemovedShapes);

            // With nothing rotatable selected, the action ends at once as terminated and no child
            // action is pushed.
            if (selectedShapeList.Count == 0)
            {
                if(ActionCompleted != null)
                {
                    ActionCompleted(this, new ActionResultEventArgs(terminated: true));
                }
            }
            else
            {
                selectedShapeListClone = new List<GsiShape>();
                for (var i = 0; i < selectedShapeList.Count; i++)
                {
                    // Preview copies differ by type. A non-associative hatch contributes deep
                    // clones of its boundary shapes, and a non-associative path text contributes
                    // the shapes it explodes into. An associative hatch or path text contributes
                    // nothing, and any other shape is cloned as is.
                    if (selectedShapeList[i].ShapeType == GsiShapeType.Hatch)
                    {
                        if (!((GsiHatch)selectedShapeList[i]).Associativity)
                        {
                            selectedShapeListClone.AddRange(ShapeUtil.CreateDeepClone(((GsiHatch)selectedShapeList[i]).BoundaryShapeList));
                        }
                    }
                    else if (selectedShapeList[i].ShapeType == GsiShapeType.PathText)
                    {
                        if (!((GsiPathText)selectedShapeList[i]).Associativity)
                        {
                            // Exploded with a fixed tolerance of 1.0, not one derived from the
                            // document size.
                            var shapeClone = ShapeExploder.ExplodeShapes(selectedShapeList[i], ExplodeOption.None, true, 1.0f);
                            selectedShapeListClone.AddRange(shapeClone.ResultShapes);
                        }
                    }
                    else
                    {
                        selectedShapeListClone.Add(selectedShapeList[i].Clone());
                    }
                }

                referencePointGetting = iActReceiver.CreatePointGettingAction();
                referencePointGetting.Tooltip = iActReceiver.GetLocalizeString("RotatingReferencePointTooltip");
                // The child takes over point picking; this action learns the result only through
                // the subscribed handler.
                iActReceiver.PushAction(referencePointGetting);
                referencePointGetting.Initialize(iActReceiver);
                referencePointGetting.ActionCompleted += referencePointGetting_ActionCompleted;

                editingAction = iActReceiver.EditingActionFactory.CreateEditingAction(selectedShapeList);
                editingAction?.Initialize(iActReceiver);

                status = RotatingActionStatus.ReferencePoint;
            }
        }

        public void KeyDown(CanvasKeyEventArgs keyEventArgs)
        {
            // Escape ends the live child first, then reports this action as terminated. Delete is
            // only marked handled.
            if (keyEventArgs.KeyCode == Keys.Escape)
            {
                if (status == RotatingActionStatus.ReferencePoint)
                {
                    referencePointGetting.Terminate();
                }
                if (status == RotatingActionStatus.Angle)
                {
                    angleGetting.Terminate();
                }
                if (ActionCompleted != null)
                {
                    ActionCompleted(this, new ActionResultEventArgs(terminated: true));
                }
                iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);

                keyEventArgs.Handled = true;
            }
            else if (keyEventArgs.KeyCode == Keys.Delete)
            {
                keyEventArgs.Handled = true;
            }
        }

        public void KeyUp(CanvasKeyEventArgs keyEventArgs)
        {
        }

        public void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs.Button == MouseButtons.Left)
            {
                mouseEventArgs.Handled = true;
            }
        }

        public void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if (status == RotatingActionStatus.Angle)
            {
                rotationAngleCurrent = angleGetting.AcquiredAngle;

                // Rotation is incremental: if the previous angle was 0.2 and the child now reports
                // 0.5, each copy turns by 0.3, leaving it at 0.5 in total.
                for (int i = 0; i < selectedShapeListClone.Count; i++)
                {
                    selectedShapeListClone[i].Rotate(rotationAngleCurrent - rotationAnglePrevious, referencePoint);
                }

                rotationAnglePrevious = rotationAngleCurrent;

                iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
            }
            else if (status == RotatingActionStatus.ReferencePoint)
            {
                iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
            }
            
            // Moves are marked handled in every status, including None after a commit.
            mouseEventArgs.Handled = true;
        }

        public void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
            mouseEventArgs.Handled = true;
        }

        public void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        public void Terminate()
        {
            // Only the child matching the current status is terminated; after a commit status is
            // None and no child is touched.
            if (status == RotatingActionStatus.ReferencePoint)
            {
                referencePointGetting.Terminate();
            }
            if (status == RotatingActionStatus.Angle)
            {
                angleGetting.Terminate();
            }

            if (ActionCompleted != null)
            {
                ActionCompleted(this, new ActionResultEventArgs(true, false));
            }
            iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clones that implement IDisposable are disposed and the list is dropped, so a second call
        /// finds nothing to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (selectedShapeListClone != null)
                {
                    foreach (var shape in selectedShapeListClone)
                    {
                        (shape as IDisposable)?.Dispose();
                    }
                    selectedShapeListClone = null;
                }
            }
        }
        #endregion
    }
}
