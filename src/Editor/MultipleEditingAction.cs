/*
 * Edits several selected canvas shapes at once by wrapping one ShapeEditingAction per shape and
 * dispatching mouse, key and draw calls to them according to a single status value. Initialize
 * must run after shapes are added to EditingShapeList and before any input arrives. It builds the
 * per-shape actions and derives a shared rotation handle from the boundary of the rotatable
 * shapes. A left press starts one of three gestures: rotating from the handle, dragging selected
 * hotspots through a pushed point-getting action, or moving whole shapes. Each gesture that
 * completes writes its commands into an undo token and raises ActionCompleted; arrow keys nudge
 * the shapes and Escape ends the action.
 */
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

namespace ZalmeFen.Controls.ControlCanvas.Editor
{
	public class MultipleEditingAction : IAction
	{
		/// <summary>
		/// Values are only ever compared with == and !=, so the gap at 3 and the numbers themselves
		/// carry no meaning here.
		/// </summary>
		private enum MultipleEditingStatus
		{
			None = 0,
			MultimodeEditingInProgress = 1,
			/// <summary>
			/// At least one hotspot has been selected with Shift-click, but nothing is being
			/// dragged.
			/// </summary>
			MultimodeEditingSelected = 2,
			MultiModeMoving = 4,
			/// <summary>
			/// Set after a hotspot drag or a rotation completes. MouseDown acts only from None,
			/// Selected or InProgress, so later presses are swallowed without starting a new
			/// gesture.
			/// </summary>
			JustFinished = 5,
			Rotating = 6
		}

		/// <summary>
		/// Drives every handler: Draw, MouseDown, MouseMove and MouseUp each branch on it.
		/// </summary>
		private MultipleEditingAction.MultipleEditingStatus editingStatus;

		private IActionReceiver iActReceiver;

		/// <summary>
		/// Filled by callers through EditingShapeList before Initialize. Initialize removes shapes
		/// that get no editing action, so afterwards it lines up one-to-one, in order, with
		/// actionList.
		/// </summary>
		private List<GsiShape> editingShapeList;

		/// <summary>
		/// Typed as IAction, but Initialize only ever adds ShapeEditingAction, and every cast in
		/// this class relies on that.
		/// </summary>
		private List<IAction> actionList;

		/// <summary>
		/// Created anew each time a hotspot drag starts; it is null until the first such drag.
		/// </summary>
		private PointGettingAction pointGettingAction;

		/// <summary>
		/// Press position of the current hotspot drag or shape move; every preview and final offset
		/// is measured from it.
		/// </summary>
		private GsiPoint editingStartedPoint;

		/// <summary>
		/// Tracks the mouse only while moving shapes, for the preview; MouseUp uses the release
		/// position instead.
		/// </summary>
		private GsiPoint mouseCurrentPoint;

		private RotationEditingAction rotationAction;

		/// <summary>
		/// Pivot for rotation. Initialize sets it and rotationPoint to the lower-left corner of the
		/// rotatable shapes' boundary.
		/// </summary>
		private GsiPoint rotationRefPoint;

		/// <summary>
		/// Anchor of the rotation handle; the grab point lies two hotspot sizes to its right.
		/// </summary>
		private GsiPoint rotationPoint;

		/// <summary>
		/// Reused buffer that ShapeUtil.Boundary fills in Initialize.
		/// </summary>
		private GsiRectangle boundaryRectangle;

		/// <summary>
		/// True only when at least one child is rotatable and their boundary has nonzero width or
		/// height; it gates every rotation path.
		/// </summary>
		private bool rotatableShapeExist;

		/// <summary>
		/// Returns the live list, so adding to it before Initialize decides which shapes are
		/// edited.
		/// </summary>
		public List<GsiShape> EditingShapeList
		{
			get
			{
				return this.editingShapeList;
			}
		}

		public MultipleEditingAction()
		{
			this.editingShapeList = new List<GsiShape>();
			this.actionList = new List<IAction>();
			this.mouseCurrentPoint = new GsiPoint();
			this.editingStatus = MultipleEditingAction.MultipleEditingStatus.None;
			this.rotationRefPoint = new GsiPoint();
			this.rotationPoint = new GsiPoint();
			this.boundaryRectangle = new GsiRectangle();
		}

		public event EventHandler<ActionResultEventArgs> ActionCompleted;

		/// <summary>
		/// Returns true when a hotspot drag, shape move or rotation was under way, which lets
		/// Escape tell cancelling a gesture apart from leaving the action. Moving has no child to
		/// stop, so it only reports true; the status itself is not reset here.
		/// </summary>
		private bool TerminateActionsInProgress()
		{
			bool result = false;
			if (this.editingStatus == MultipleEditingAction.MultipleEditingStatus.MultimodeEditingInProgress)
			{
				this.pointGettingAction.Terminate();
				result = true;
			}
			else
			{
				if (this.editingStatus == MultipleEditingAction.MultipleEditingStatus.MultiModeMoving)
				{
					result = true;
				}
				else
				{
					if (this.editingStatus == MultipleEditingAction.MultipleEditingStatus.Rotating)
					{
						this.rotationAction.Terminate();
						result = true;
					}
				}
			}
			// Every child is terminated, in reverse order of creation, whatever the status.
			for (int i = this.actionList.Count - 1; i >= 0; i--)
			{
				this.actionList[i].Terminate();
			}
			return result;
		}

		/// <summary>
		/// The status follows the total count of selected hotspots across all shapes. For example,
		/// Shift-clicking the only selected hotspot off gives a count of 0, and the status goes
		/// back to None.
		/// </summary>
		private bool ToggleHotspotsAndSetEditingMode(CanvasMouseEventArgs e)
		{
			bool result = false;
			int selectedHotspotCount = 0;
			for (int i = 0; i < this.actionList.Count; i++)
			{
				ShapeEditingAction shapeEditingAction = (ShapeEditingAction)this.actionList[i];
				// The call comes before ||, so every child is toggled even after an earlier one
				// reported a change.
				result = (shapeEditingAction.ToggleHotspotsSelections(e.X, e.Y) || result);
				selectedHotspotCount += shapeEditingAction.SelectedHotspotCount;
			}
			if (selectedHotspotCount > 0)
			{
				this.editingStatus = MultipleEditingAction.MultipleEditingStatus.MultimodeEditingSelected;
			}
			else
			{
				this.editingStatus = MultipleEditingAction.MultipleEditingStatus.None;
			}
			return result;
		}

		/// <summary>
		/// Stops at the first child whose shape lies under the point.
		/// </summary>
		private bool IsPointOnShape(CanvasMouseEventArgs e)
		{
			bool result = false;
			for (int i = 0; i < this.actionList.Count; i++)
			{
				if (((ShapeEditingAction)this.actionList[i]).OnShape((float)e.X, (float)e.Y))
				{
					result = true;
					break;
				}
			}
			return result;
		}

		private bool IsPointOnHotspot(CanvasMouseEventArgs e)
		{
			bool result = false;
			for (int i = 0; i < this.actionList.Count; i++)
			{
				if (((ShapeEditingAction)this.actionList[i]).OnHotspots((float)e.X, (float)e.Y))
				{
					result = true;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Every child is asked, without short-circuiting, so one press can select hotspots on
		/// several overlapping shapes.
		/// </summary>
		private bool AddHotspots(CanvasMouseEventArgs e)
		{
			bool result = false;
			for (int i = 0; i < this.actionList.Count; i++)
			{
				result = (((ShapeEditingAction)this.actionList[i]).AddHotspotsSelections(e) || result);
			}
			return result;
		}

		/// <summary>
		/// The point getter is removed first in every case. Moves are applied only on normal
		/// completion while still InProgress. For example, a start of (10,20) and an acquired point
		/// of (15,18) move the selected hotspots by (5,-2).
		/// </summary>
		private void pointGettingAction_ActionCompleted(object sender, ActionResultEventArgs args)
		{
			this.iActReceiver.RemoveAction(this.pointGettingAction);
			if (!args.TerminationOccurred && this.editingStatus == MultipleEditingAction.MultipleEditingStatus.MultimodeEditingInProgress)
			{
				float offsetX = this.pointGettingAction.AcquiredPoint.X - this.editingStartedPoint.X;
				float offsetY = this.pointGettingAction.AcquiredPoint.Y - this.editingStartedPoint.Y;
				// The token is issued before the moves so that the commands the children add to
				// the list belong to one undo step.
				ActionToken actionToken = this.iActReceiver.UndoRedoStack.IssueNewToken(this.iActReceiver.CanvasId, "Shapes Property Changed");
				List<ICommand> list = new List<ICommand>();
				for (int i = 0; i < this.actionList.Count; i++)
				{
					((ShapeEditingAction)this.actionList[i]).MoveSelectedHotspots(offsetX, offsetY, list);
				}
				this.editingStatus = MultipleEditingAction.MultipleEditingStatus.JustFinished;
				this.MultipleEditingActionCompleted();
				this.PerformActionCompleted();
				this.iActReceiver.ShapePropertyChanged(this.editingShapeList);
				actionToken.AddCommand(list);
				// If no hotspot moved, no command was produced, and the token is disposed rather
				// than leaving an empty undo step.
				if (actionToken.IsEmpty())
				{
					this.iActReceiver.UndoRedoStack.DisposeToken(actionToken);
				}
				else
				{
					this.iActReceiver.UndoRedoStack.ReturnToken(actionToken);
				}
			}
		}

		private void ClearSelectedMultiHotSpots()
		{
			for (int i = 0; i < this.actionList.Count; i++)
			{
				((ShapeEditingAction)this.actionList[i]).ClearHotspotsSelections();
			}
		}

		/// <summary>
		/// Raises ActionCompleted with default arguments, which the move, hotspot-drag and rotation
		/// paths use.
		/// </summary>
		private void PerformActionCompleted()
		{
			if (this.ActionCompleted != null)
			{
				this.ActionCompleted(this, new ActionResultEventArgs());
			}
		}

		private void PerformActionCompleted(ActionResultEventArgs args)
		{
			if (this.ActionCompleted != null)
			{
				this.ActionCompleted(this, args);
			}
		}

		/// <summary>
		/// Ctrl takes precedence over Shift. For a base of 4 pixels, Ctrl gives 32 and Shift gives
		/// 1, and the result is then converted to document units by the receiver.
		/// </summary>
		private float GetNudgeDistance()
		{
			float nudgePixels = this.iActReceiver.Environment.NudgeDistanceInPixels;
			if ((Control.ModifierKeys & Keys.Control) != Keys.None)
			{
				nudgePixels *= 8f;
			}
			else
			{
				if ((Control.ModifierKeys & Keys.Shift) != Keys.None)
				{
					nudgePixels /= 4f;
				}
			}
			return this.iActReceiver.DistanceToReal(nudgePixels);
		}

		/// <summary>
		/// Issues one undo token per arrow press, shared by all shapes. Keys other than the four
		/// arrows issue no token and return false.
		/// </summary>
		private bool Nudge(CanvasKeyEventArgs e)
		{
			bool nudged = false;
			ActionToken actionToken = null;
			if (this.iActReceiver.Environment.AllowEditing)
			{
				if (e.KeyCode == Keys.Left)
				{
					// Left and Up use a negative step and Down uses a positive one: the canvas draws
					// the real y-axis downward.
					float dx = -this.GetNudgeDistance();
					actionToken = this.iActReceiver.UndoRedoStack.IssueNewToken(this.iActReceiver.CanvasId, "Nudge");
					// Built once per press and shared, so lock checks and command indices for all
					// shapes use the same document lookup.
					ShapeCompositeIndexSearcher shapeCompositeIndexSearcher = new ShapeCompositeIndexSearcher(this.iActReceiver.Document);
					foreach (GsiShape current in this.editingShapeList)
					{
						this.NudgeShape(current, dx, 0f, shapeCompositeIndexSearcher, actionToken);
					}
					nudged = true;
				}
				else if (e.KeyCode == Keys.Right)
				{
					float dx = this.GetNudgeDistance();
					actionToken = this.iActReceiver.UndoRedoStack.IssueNewToken(this.iActReceiver.CanvasId, "Nudge");
					ShapeCompositeIndexSearcher shapeCompositeIndexSearcher = new ShapeCompositeIndexSearcher(this.iActReceiver.Document);
					foreach (GsiShape current in this.editingShapeList)
					{
						this.NudgeShape(current, dx, 0f, shapeCompositeIndexSearcher, actionToken);
					}
					nudged = true;
				}
				else if (e.KeyCode == Keys.Up)
				{
					float dy = -this.GetNudgeDistance();
					actionToken = this.iActReceiver.UndoRedoStack.IssueNewToken(this.iActReceiver.CanvasId, "Nudge");
					ShapeCompositeIndexSearcher shapeCompositeIndexSearcher = new ShapeCompositeIndexSearcher(this.iActReceiver.Document);
					foreach (GsiShape current in this.editingShapeList)
					{
						this.NudgeShape(current, 0f, dy, shapeCompositeIndexSearcher, actionToken);
					}
					nudged = true;
				}
				else if (e.KeyCode == Keys.Down)
				{
					float dy = this.GetNudgeDistance();
					actionToken = this.iActReceiver.UndoRedoStack.IssueNewToken(this.iActReceiver.CanvasId, "Nudge");
					ShapeCompositeIndexSearcher shapeCompositeIndexSearcher = new ShapeCompositeIndexSearcher(this.iActReceiver.Document);
					foreach (GsiShape current in this.editingShapeList)
					{
						this.NudgeShape(current, 0f, dy, shapeCompositeIndexSearcher, actionToken);
					}
					nudged = true;
				}
				// After any nudge the children are disabled and completion is raised, as with the
				// other finishing paths.
				if (nudged)
				{
					this.MultipleEditingActionCompleted();
					this.PerformActionCompleted(new ActionResultEventArgs(false, true));
					this.iActReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
					this.iActReceiver.ShapePropertyChanged(this.editingShapeList);
					this.iActReceiver.UndoRedoStack.ReturnToken(actionToken);
				}
			}
			return nudged;
		}

		/// <summary>
		/// Locked shapes, shapes in locked layers and associative ones are left unchanged. The
		/// clone taken before Move gives the command the state to restore on undo.
		/// </summary>
		private void NudgeShape(GsiShape shape, float dx, float dy, ShapeCompositeIndexSearcher indexFinder, ActionToken token)
		{
			if (!CanvasUtil.IsShapeIsLockedOrInLockedLayer(shape, this.iActReceiver.Document, indexFinder) && MultipleEditingAction.CanNudge(shape))
			{
				GsiShape snapShotOfShapeBeforeChange = shape.Clone();
				shape.Move(dx, dy);
				ICommand cmd = this.CreateShapePropertyChangedCmd(snapShotOfShapeBeforeChange, shape, indexFinder);
				token.AddCommand(cmd);
			}
		}

		/// <summary>
		/// An associative hatch or path text is refused; every other shape type can be nudged.
		/// </summary>
		private static bool CanNudge(GsiShape shape)
		{
			bool result = true;
			if (shape.ShapeType == GsiShapeType.Hatch && ((GsiHatch)shape).Associativity)
			{
				result = false;
			}
			else
			{
				if (shape.ShapeType == GsiShapeType.PathText && ((GsiPathText)shape).Associativity)
				{
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Throws when the shape cannot be found in the document. Otherwise it picks the hatch,
		/// path-text or general command type so the command carries the matching typed snapshot and
		/// its shape and layer indices.
		/// </summary>
		private ICommand CreateShapePropertyChangedCmd(GsiShape snapShotOfShapeBeforeChange, GsiShape changedShape, ShapeCompositeIndexSearcher shapeCompositeIndex)
		{
			CompositeIndex compositeIndex = shapeCompositeIndex.FindShapeIndex(changedShape);
			if (compositeIndex == null)
			{
				throw new ArgumentException("The changedShape does not exist in the document. It should be a shape from the document.", "changedShape");
			}
			ICommand result = null;
			if (changedShape.ShapeType == GsiShapeType.Hatch)
			{
				result = new HatchPropertyChangeCmd(this.iActReceiver.UndoRedoTargetDocumentId, (GsiHatch)changedShape, (GsiHatch)snapShotOfShapeBeforeChange, compositeIndex.ShapeIndex, compositeIndex.LayerIndex);
			}
			else
			{
				if (changedShape.ShapeType == GsiShapeType.PathText)
				{
					result = new PathTextPropertyChangeCmd(this.iActReceiver.UndoRedoTargetDocumentId, (GsiPathText)changedShape, (GsiPathText)snapShotOfShapeBeforeChange, compositeIndex.ShapeIndex, compositeIndex.LayerIndex);
				}
				else
				{
					result = new ShapePropertyChangeCmd(this.iActReceiver.UndoRedoTargetDocumentId, changedShape, snapShotOfShapeBeforeChange, compositeIndex.ShapeIndex, compositeIndex.LayerIndex);
				}
			}
			return result;
		}

		/// <summary>
		/// Clears MultipleEditingEnabled on every child. Move, hotspot drag, rotation, nudge,
		/// Escape and Terminate all call it.
		/// </summary>
		private void MultipleEditingActionCompleted()
		{
			for (int i = this.actionList.Count - 1; i >= 0; i--)
			{
				((ShapeEditingAction)this.actionList[i]).MultipleEditingEnabled = false;
			}
		}

		/// <summary>
		/// Hit-tests the handle tip, which sits two hotspot sizes to the right of rotationPoint,
		/// within the selection distance. For example, with a 6-pixel hotspot the tip is 12 pixels
		/// right of the corner, converted to document units. On a hit, rotationAction is created,
		/// subscribed, pushed and initialized, in that order.
		/// </summary>
		private bool CanRotate(CanvasMouseEventArgs mouseEventArgs)
		{
			bool result = false;
			if (this.rotatableShapeExist)
			{
				float distance = this.iActReceiver.DistanceToReal(this.iActReceiver.Environment.HotspotPixelSize);
				float handleOffset = 2f * distance;
				float x = this.rotationPoint.X + handleOffset;
				float y = this.rotationPoint.Y;
				float distance2 = this.iActReceiver.DistanceToReal(this.iActReceiver.Environment.SelectionPixelDistance);
				if (new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y).InsideThresholdBox(x, y, distance2))
				{
					// Clones are passed so the rotation action cannot change this class's pivot
					// and handle points.
					this.rotationAction = new RotationEditingAction(this.rotationRefPoint.Clone(), this.rotationPoint.Clone());
					this.rotationAction.PreviewRequested += new EventHandler<EventArgs>(this.rotationAction_PreviewRequested);
					this.rotationAction.ActionCompleted += new EventHandler<ActionResultEventArgs>(this.rotationAction_ActionCompleted);
					this.iActReceiver.PushAction(this.rotationAction);
					this.rotationAction.Initialize(this.iActReceiver);
					result = true;
				}
			}
			return result;
		}

		private void rotationAction_PreviewRequested(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Draws the handle as a hotspot at rotationPoint, an arc of radius two hotspot sizes
		/// spanning ±3π/8, and an arrow at the arc's right end pointing at π/2. While rotating it
		/// also marks the pivot and previews the shapes at the current angle.
		/// </summary>
		private void DrawRotationSupportedHotspots(IShapeDraw graphics, bool rotationInProgress)
		{
			if (this.rotatableShapeExist)
			{
				int editableHotspotColor = this.iActReceiver.Environment.EditableHotspotColor;
				int editingSelectedHotspotColor = this.iActReceiver.Environment.EditingSelectedHotspotColor;
				float distance = this.iActReceiver.DistanceToReal(this.iActReceiver.Environment.HotspotPixelSize);
				int editingShapeColor = this.iActReceiver.Environment.EditingShapeColor;
				int color = rotationInProgress ? editingSelectedHotspotColor : editableHotspotColor;
				float pi = (float)Math.PI;
				float handleOffset = 2f * distance;
				graphics.SetDrawingColor(editingShapeColor);
				graphics.DrawEditableHotspot(this.rotationPoint.X, this.rotationPoint.Y, distance / 2f, color);
				graphics.DrawEllipticalArc(this.rotationPoint.X, this.rotationPoint.Y, handleOffset, 1f, 0f, -3f * pi / 8f, 3f * pi / 8f);
				float rotationAngle = pi / 2f;
				float x = this.rotationPoint.X + handleOffset;
				float y = this.rotationPoint.Y;
				graphics.DrawHotspotArrow(x, y, rotationAngle, 3f * distance / 4f, color);
				if (rotationInProgress && this.rotationAction != null)
				{
					float distance2 = distance / 2f;
					graphics.DrawEditableHotspot(this.rotationRefPoint.X, this.rotationRefPoint.Y, distance2 / 5f, editingSelectedHotspotColor);
					graphics.DrawCircle(this.rotationRefPoint.X, this.rotationRefPoint.Y, distance2);
					this.DrawAllShapeRotation(graphics, this.rotationAction.RotationAngle);
				}
			}
		}

		/// <summary>
		/// The rotation action is removed in every case, but the rotation is applied only when it
		/// completed without termination.
		/// </summary>
		private void rotationAction_ActionCompleted(object sender, ActionResultEventArgs args)
		{
			this.iActReceiver.RemoveAction(this.rotationAction);
			if (!args.TerminationOccurred)
			{
				this.RotationCompletedOfAllShapes(this.rotationAction.RotationAngle);
			}
		}

		/// <summary>
		/// The drawing color is set even when there is nothing to rotate and the method returns
		/// early.
		/// </summary>
		private void DrawAllShapeRotation(IShapeDraw graphics, float rotationAngle)
		{
			int editingShapeColor = this.iActReceiver.Environment.EditingShapeColor;
			graphics.SetDrawingColor(editingShapeColor);
			if (!this.rotatableShapeExist)
			{
				return;
			}
			for (int i = 0; i < this.actionList.Count; i++)
			{
				ShapeEditingAction shapeEditingAction = (ShapeEditingAction)this.actionList[i];
				if (shapeEditingAction.ShapeRotatableInMultipleEditing)
				{
					shapeEditingAction.DrawRotation(graphics, rotationAngle, this.rotationRefPoint);
				}
			}
		}

		/// <summary>
		/// Status becomes JustFinished before the early return, so even without rotatable shapes
		/// the action stops starting new gestures. Only children marked rotatable are turned, all
		/// about the same pivot.
		/// </summary>
		private void RotationCompletedOfAllShapes(float rotationAngle)
		{
			this.editingStatus = MultipleEditingAction.MultipleEditingStatus.JustFinished;
			if (!this.rotatableShapeExist)
			{
				return;
			}
			ActionToken actionToken = this.iActReceiver.UndoRedoStack.IssueNewToken(this.iActReceiver.CanvasId, "Shape Rotation");
			List<ICommand> list = new List<ICommand>();
			for (int i = 0; i < this.actionList.Count; i++)
			{
				ShapeEditingAction shapeEditingAction = (ShapeEditingAction)this.actionList[i];
				if (shapeEditingAction.ShapeRotatableInMultipleEditing)
				{
					shapeEditingAction.RotateShape(rotationAngle, this.rotationRefPoint, list);
				}
			}
			actionToken.AddCommand(list);
			this.iActReceiver.ShapePropertyChanged(this.editingShapeList);
			this.iActReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
			this.MultipleEditingActionCompleted();
			this.PerformActionCompleted();
			// A token with no commands is disposed rather than pushed as an empty undo step.
			if (actionToken.IsEmpty())
			{
				this.iActReceiver.UndoRedoStack.DisposeToken(actionToken);
			}
			else
			{
				this.iActReceiver.UndoRedoStack.ReturnToken(actionToken);
			}
		}

		/// <summary>
		/// Completion is reported as a termination even when no gesture was under way.
		/// </summary>
		public void Terminate()
		{
			this.TerminateActionsInProgress();
			this.MultipleEditingActionCompleted();
			this.PerformActionCompleted(new ActionResultEventArgs(true, false));
		}

		/// <summary>
		/// The preview depends on the status. InProgress offsets by the point getter's acquired
		/// point, Moving offsets by mouseCurrentPoint, and Rotating draws only the handle and
		/// rotated preview. Any other status lets each child draw normally and adds the handle.
		/// </summary>
		public void Draw(IShapeDraw graphics)
		{
			if (this.editingStatus == MultipleEditingAction.MultipleEditingStatus.MultimodeEditingInProgress)
			{
				float offsetX = this.pointGettingAction.AcquiredPoint.X - this.editingStartedPoint.X;
				float offsetY = this.pointGettingAction.AcquiredPoint.Y - this.editingStartedPoint.Y;
				for (int i = 0; i < this.actionList.Count; i++)
				{
					ShapeEditingAction shapeEditingAction = (ShapeEditingAction)this.actionList[i];
					shapeEditingAction.DrawMultipleEditing(graphics, offsetX, offsetY);
					shapeEditingAction.DrawMultipleSelectedHotspots(graphics);
				}
			}
			else
			{
				if (this.editingStatus == MultipleEditingAction.MultipleEditingStatus.MultiModeMoving)
				{
					float offsetX2 = this.mouseCurrentPoint.X - this.editingStartedPoint.X;
					float offsetY2 = this.mouseCurrentPoint.Y - this.editingStartedPoint.Y;
					for (int j = 0; j < this.actionList.Count; j++)
					{
						((ShapeEditingAction)this.actionList[j]).DrawMovingShapes(graphics, offsetX2, offsetY2);
					}
				}
				else
				{
					if (this.editingStatus == MultipleEditingAction.MultipleEditingStatus.Rotating)
					{
						this.DrawRotationSupportedHotspots(graphics, true);
					}
					else
					{
						for (int k = 0; k < this.actionList.Count; k++)
						{
							((ShapeEditingAction)this.actionList[k]).Draw(graphics);
						}
						this.DrawRotationSupportedHotspots(graphics, false);
					}
				}
			}
			// Selected also went through the last branch above, so its selected hotspots are drawn
			// over the normal shapes.
			if (this.editingStatus == MultipleEditingAction.MultipleEditingStatus.MultimodeEditingSelected)
			{
				for (int l = 0; l < this.actionList.Count; l++)
				{
					((ShapeEditingAction)this.actionList[l]).DrawMultipleSelectedHotspots(graphics);
				}
			}
		}

		public void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
		{
		}

		/// <summary>
		/// For each shape the factory is asked for an editing action. Shapes it returns null for
		/// are removed, and i is stepped back to stay on the next shape. For example, with [A,B,C]
		/// and no action for B, B is removed at index 1 and the loop continues with C at index 1.
		/// </summary>
		public void Initialize(IActionReceiver actReceiver)
		{
			if (actReceiver == null)
			{
				throw new ArgumentNullException("actReceiver");
			}
			this.iActReceiver = actReceiver;
			List<GsiShape> list = new List<GsiShape>();
			for (int i = 0; i < this.editingShapeList.Count; i++)
			{
				GsiShape gsiShape = this.editingShapeList[i];
				ShapeEditingAction shapeEditingAction = this.iActReceiver.EditingActionFactory.CreateEditingAction(gsiShape);
				if (shapeEditingAction != null)
				{
					shapeEditingAction.Initialize(actReceiver);
					shapeEditingAction.MultipleEditingEnabled = true;
					this.actionList.Add(shapeEditingAction);
					if (shapeEditingAction.ShapeRotatableInMultipleEditing)
					{
						list.Add(gsiShape);
					}
				}
				else
				{
					this.editingShapeList.RemoveAt(i);
					i--;
				}
			}
			// A boundary of zero width and zero height, such as that of a single point, gives no
			// rotation handle.
			if (list.Count > 0 && ShapeUtil.Boundary(list, this.boundaryRectangle) && (this.boundaryRectangle.Width > 0f || this.boundaryRectangle.Height > 0f))
			{
				this.rotatableShapeExist = true;
				this.rotationRefPoint.Copy(this.boundaryRectangle.LowerLeftPoint);
				this.rotationPoint.Copy(this.boundaryRectangle.LowerLeftPoint);
			}
		}

		/// <summary>
		/// Escape disables the children first. If a gesture was running, completion is reported
		/// with (true,true) and the selection is kept; otherwise (true,false) is reported and the
		/// receiver's selection is cleared.
		/// </summary>
		public void KeyDown(CanvasKeyEventArgs keyEventArgs)
		{
			if (keyEventArgs == null)
			{
				throw new ArgumentNullException("keyEventArgs");
			}
			if (keyEventArgs.KeyCode == Keys.Escape)
			{
				this.MultipleEditingActionCompleted();
				if (this.TerminateActionsInProgress())
				{
					this.PerformActionCompleted(new ActionResultEventArgs(true, true));
				}
				else
				{
					this.PerformActionCompleted(new ActionResultEventArgs(true, false));
					this.iActReceiver.ClearSelectedShapes();
				}
				keyEventArgs.Handled = true;
				this.iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
				this.iActReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);
				return;
			}
			// All other keys go to Nudge; its result is ignored and Handled is left unset.
			this.Nudge(keyEventArgs);
		}

		public void KeyUp(CanvasKeyEventArgs keyEventArgs)
		{
		}

		/// <summary>
		/// Nothing happens when editing is disallowed or any edited shape is locked. Rotation is
		/// tried only from None, and CanRotate pushes the rotation action as a side effect. Once
		/// Rotating is set, the later branches skip, because each needs another status.
		/// </summary>
		public void MouseDown(CanvasMouseEventArgs mouseEventArgs)
		{
			if (mouseEventArgs == null)
			{
				throw new ArgumentNullException("mouseEventArgs");
			}
			if (!this.IsEditable())
			{
				return;
			}
			if (mouseEventArgs.Button == MouseButtons.Left && this.editingStatus == MultipleEditingAction.MultipleEditingStatus.None && this.CanRotate(mouseEventArgs))
			{
				if (this.rotatableShapeExist)
				{
					this.editingStatus = MultipleEditingAction.MultipleEditingStatus.Rotating;
				}
			}
			// A left press arriving while a hotspot drag is InProgress abandons the hotspot
			// selection and returns to None.
			if (mouseEventArgs.Button == MouseButtons.Left && this.editingStatus == MultipleEditingAction.MultipleEditingStatus.MultimodeEditingInProgress)
			{
				this.editingStatus = MultipleEditingAction.MultipleEditingStatus.None;
				mouseEventArgs.Handled = true;
				this.ClearSelectedMultiHotSpots();
				this.iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
			}
			else
			{
				if (mouseEventArgs.Button == MouseButtons.Left && (this.editingStatus == MultipleEditingAction.MultipleEditingStatus.None || this.editingStatus == MultipleEditingAction.MultipleEditingStatus.MultimodeEditingSelected))
				{
					// The check requires Shift alone, so Shift together with Ctrl or Alt falls
					// through to the plain-press path.
					if (Control.ModifierKeys == Keys.Shift)
					{
						if (this.ToggleHotspotsAndSetEditingMode(mouseEventArgs))
						{
							this.iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
							mouseEventArgs.Handled = true;
						}
					}
					else
					{
						// A press on a hotspot starts a drag. The start point is copied into
						// AcquiredPoint, so the first Draw sees a zero offset.
						if (this.AddHotspots(mouseEventArgs))
						{
							this.editingStatus = MultipleEditingAction.MultipleEditingStatus.MultimodeEditingInProgress;
							this.pointGettingAction = this.iActReceiver.CreatePointGettingAction();
							this.iActReceiver.PushAction(this.pointGettingAction);
							this.pointGettingAction.Initialize(this.iActReceiver);
							this.pointGettingAction.ActionCompleted += new EventHandler<ActionResultEventArgs>(this.pointGettingAction_ActionCompleted);
							mouseEventArgs.Handled = true;
							this.editingStartedPoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
							this.pointGettingAction.AcquiredPoint.Copy(this.editingStartedPoint);
							this.iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
						}
						else
						{
							// Otherwise a press on a shape body starts moving whole shapes,
							// clearing any hotspot selection so only MoveShape applies.
							if (this.IsPointOnShape(mouseEventArgs))
							{
								this.editingStatus = MultipleEditingAction.MultipleEditingStatus.MultiModeMoving;
								this.ClearSelectedMultiHotSpots();
								mouseEventArgs.Handled = true;
								this.editingStartedPoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
								this.mouseCurrentPoint.Copy(this.editingStartedPoint);
							}
						}
					}
				}
			}
			// Any active status claims the press, including JustFinished, which swallows it.
			if (this.editingStatus != MultipleEditingAction.MultipleEditingStatus.None)
			{
				mouseEventArgs.Handled = true;
			}
		}

		public void MouseMove(CanvasMouseEventArgs mouseEventArgs)
		{
			if (mouseEventArgs == null)
			{
				throw new ArgumentNullException("mouseEventArgs");
			}
			// During a move or hotspot drag every mouse move repaints the action layer so the
			// preview follows the pointer.
			if (this.editingStatus == MultipleEditingAction.MultipleEditingStatus.MultiModeMoving || this.editingStatus == MultipleEditingAction.MultipleEditingStatus.MultimodeEditingInProgress)
			{
				this.iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
				if (this.editingStatus == MultipleEditingAction.MultipleEditingStatus.MultiModeMoving)
				{
					this.mouseCurrentPoint.X = (float)mouseEventArgs.X;
					this.mouseCurrentPoint.Y = (float)mouseEventArgs.Y;
				}
			}
			// The move cursor shows when hovering a shape body but not a hotspot while idle, and
			// throughout a move.
			if ((this.iActReceiver.Environment.AllowEditing && this.IsPointOnShape(mouseEventArgs) && !this.IsPointOnHotspot(mouseEventArgs) && this.editingStatus == MultipleEditingAction.MultipleEditingStatus.None) || this.editingStatus == MultipleEditingAction.MultipleEditingStatus.MultiModeMoving)
			{
				this.iActReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Moving);
			}
			else
			{
				this.iActReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);
			}
			mouseEventArgs.Handled = true;
		}

		/// <summary>
		/// Only a shape move finishes here; hotspot drags finish through the point getter and
		/// rotations through the rotation action.
		/// </summary>
		public void MouseUp(CanvasMouseEventArgs mouseEventArgs)
		{
			if (mouseEventArgs == null)
			{
				throw new ArgumentNullException("mouseEventArgs");
			}
			if (this.editingStatus == MultipleEditingAction.MultipleEditingStatus.MultiModeMoving)
			{
				// The final offset uses the release position, not mouseCurrentPoint. For example,
				// a press at (10,10) and a release at (13,7) move every shape by (3,-3).
				float offsetX = (float)mouseEventArgs.X - this.editingStartedPoint.X;
				float offsetY = (float)mouseEventArgs.Y - this.editingStartedPoint.Y;
				ActionToken actionToken = this.iActReceiver.UndoRedoStack.IssueNewToken(this.iActReceiver.CanvasId, "Shapes Moved");
				List<ICommand> list = new List<ICommand>();
				for (int i = 0; i < this.actionList.Count; i++)
				{
					((ShapeEditingAction)this.actionList[i]).MoveShape(offsetX, offsetY, list);
				}
				this.iActReceiver.ShapePropertyChanged(this.editingShapeList);
				this.iActReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
				// Unlike hotspot drags and rotations, a move returns to None, so a new press can
				// start another gesture.
				this.editingStatus = MultipleEditingAction.MultipleEditingStatus.None;
				this.MultipleEditingActionCompleted();
				this.PerformActionCompleted();
				actionToken.AddCommand(list);
				if (actionToken.IsEmpty())
				{
					this.iActReceiver.UndoRedoStack.DisposeToken(actionToken);
				}
				else
				{
					this.iActReceiver.UndoRedoStack.ReturnToken(actionToken);
				}
			}
		}

		public void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
		{
		}

		/// <summary>
		/// Returns false when editing is disallowed, or when any edited shape is locked or belongs
		/// to a locked layer. Every layer is scanned for each shape, and an empty shape list gives
		/// true.
		/// </summary>
		private bool IsEditable()
		{
			foreach (GsiShape shape in this.editingShapeList)
			{
				if (!this.iActReceiver.Environment.AllowEditing || (shape.ShapeFlag & GsiShapeFlag.Locked) > GsiShapeFlag.None)
				{
					return false;
				}
				foreach (GsiLayer layer in this.iActReceiver.Document.LayerList)
				{
					if ((layer.LayerFlag & GsiLayerFlag.Locked) > GsiLayerFlag.None && layer.ShapeList.Contains(shape))
					{
						return false;
					}
				}
			}
			return true;
		}
	}
}
