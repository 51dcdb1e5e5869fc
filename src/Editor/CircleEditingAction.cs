/*
 * Lets the user edit a circular elliptical arc on the canvas in four ways: by dragging its five
 * hotspots (the center and the four axis-aligned points at center ± MajorLength), by dragging its
 * edge, by rotating it, or by moving it as part of a multi-shape selection. MouseDown picks a mode
 * and stores it in editingStatus. For a hotspot it pushes a point-getting action, and that
 * action's completion handler applies the new center or radius. MouseMove and MouseUp carry out an
 * edge drag directly. Draw shows a preview that depends on editingStatus, so that field links the
 * input handlers and the drawing. A change is recorded by cloning the shape beforehand and adding
 * a property-changed command, either under a token issued from the undo/redo stack or to a list
 * the caller supplies; the MoveSelectedHotspots overload without a list records nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.GettingAction;
using ZalmeFen.Controls.ControlCanvas.Model;
using Gsi.Framework.Shapes;
using Gsi.Framework.UndoRedo;
using ZalmeFen.Controls.ControlCanvas.Interface;
using Gsi.Framework;
using ICommand = Gsi.Framework.UndoRedo.ICommand;

namespace ZalmeFen.Controls.ControlCanvas.Editor
{
	/// <summary>
	/// Class for editing an EllipticalArc.
	/// </summary>
	public class CircleEditingAction : ShapeEditingAction
	{
		#region Fields.
		/// <summary>
		/// The shape being edited. It starts null, and the members below dereference it without a
		/// null check, so EditingCircle must be set before this action receives input or is drawn.
		/// </summary>
		private GsiEllipticalArc editingCircle = null;

		/// <summary>
		/// Editing modes. Center through Right use the same values as the hotspot ids passed to
		/// ToggleHotspot and AddHotspot and read back in MoveHotsSpots. That shared numbering is
		/// what lets DrawMultipleEditing cast selected ids to this enum and OR them together.
		/// </summary>
		private enum CircleEditingStatus
		{
			None     = 0, Center   = 1,
			Top      = 2, Bottom   = 4,
			Left     = 8, Right    = 16,
			Moving   = 32,
			Finished = 64,
			Rotating = 65
		}
		/// <summary>
		/// Current mode. None is idle. The five hotspot values mean a point-getting action is
		/// running for that handle. Moving is an edge drag in progress. Rotating is set when
		/// CanRotate accepts a mouse-down. Finished follows a committed edit, and the next left
		/// mouse-down only resets it to None.
		/// </summary>
		private CircleEditingStatus editingStatus = CircleEditingStatus.None;

		/// <summary>
		/// Point-getting action pushed onto the receiver while a hotspot is dragged. Its
		/// AcquiredPoint feeds the Draw preview and, on completion, becomes the new center or sets
		/// the radius. It is null before the first hotspot drag and after Escape.
		/// </summary>
		private PointGettingAction pointGetting = null;
		/// <summary>
		/// Mouse position where an edge drag began; MouseUp measures the total move from this
		/// point.
		/// </summary>
		private GsiPoint movingStartedPoint = null;
		/// <summary>
		/// Latest mouse position during an edge drag. MouseMove updates it and only the Draw
		/// preview reads it.
		/// </summary>
		private GsiPoint movingCurrentPoint = null;
		#endregion //Fields.


		#region Properties.
		/// <summary>
		/// Gets or sets the editing circle.
		/// </summary>
		public GsiEllipticalArc EditingCircle
		{
			get { return editingCircle; }
			set { editingCircle = value; }
		}

		protected override GsiPoint RotationRefPoint
		{
			// Both rotation points are taken from the arc's BasePoint; RotationCompleted rotates
			// the shape about this one.
			get { return editingCircle.BasePoint.ToGsiPoint().Clone(); }
		}
		/// <summary>
		/// Gets hte rotation reference point.
		/// </summary>
		public override GsiPoint RotationPoint
		{
			get { return editingCircle.BasePoint.ToGsiPoint().Clone(); }
		}
		/// <summary>
		/// Gets if the shape is rotatable.
		/// </summary>
		public override bool ShapeRotatable
		{
			// Always true, so the ShapeRotatable check in RotateShape never blocks a rotation of
			// this shape.
			get { return true; }
		}
		#endregion //Properties.

		#region EventHandler.
		/// <summary>
		/// Runs when the point-getting action started by MouseDown finishes. A cancellation leaves
		/// the shape as it is. Otherwise the acquired point either becomes the new center or sets
		/// the radius, and the change is committed as one undoable step.
		/// </summary>
		private void pointGetting_ActionCompleted(object sender, ActionResultEventArgs args)
		{
			// The finished action is removed from the receiver first, whether it was cancelled or
			// produced a point.
			IActionReceiver.RemoveAction(pointGetting);

			// Snapshot taken before any change, so the undo command can restore the previous
			// geometry.
			GsiShape oldShape = editingCircle.Clone();

			// On cancellation editingStatus is left unchanged; KeyDown and Terminate are the paths
			// that reset it.
			if (args.TerminationOccurred)
			{
				//Do nothing.
			}
			else
			{
				bool modified = false;
				ActionToken token = null;

				if (editingStatus == CircleEditingStatus.Center)
				{
					// A token is issued only once a change is certain, so a rejected point leaves
					// nothing on the undo/redo stack.
					token = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Circle Property Change");
					// Move takes a delta, so the shift is the acquired point minus the current
					// center; for example, center (5,5) and point (8,1) give Move(3,-4).
					editingCircle.Move(pointGetting.AcquiredPoint.X - editingCircle.CenterPoint.X, pointGetting.AcquiredPoint.Y - editingCircle.CenterPoint.Y);
					modified = true;
				}
				else
				{
					// The new radius is the distance from the unchanged center to the acquired
					// point, whichever of the four handles was dragged; for example, center (0,0)
					// and point (3,4) give 5.
					float majorLength = editingCircle.CenterPoint.DistanceTo(pointGetting.AcquiredPoint);

					// A point exactly on the center would give a zero radius. It is rejected, and
					// the else branch below requests another point for the same handle.
					if (majorLength != 0)
					{
						token = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Circle Property Change");

						editingCircle.MajorLength = majorLength;
						modified = true;
					}
				}


				// Commit order: raise completion, notify the receiver of the property change,
				// record old and new shape as one command under the token, then return the token
				// to the stack.
				if (modified && (token != null))
				{
					PerformActionCompleted();

					IActionReceiver.ShapePropertyChanged(editingCircle);

					ICommand cmd = CreateShapePropertyChangedCmd(oldShape, editingCircle);
					token.AddCommand(cmd);
					IActionReceiver.UndoRedoStack.ReturnToken(token);

					// Finished keeps Draw on the resting view, and it makes the next left
					// mouse-down reset the mode instead of starting a new drag.
					editingStatus = CircleEditingStatus.Finished;

					IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);

				}
				else
				{
					// The point was rejected. A fresh point-getting action is created and wired
					// exactly as in MouseDown, and editingStatus stays on the current handle.
					pointGetting = IActionReceiver.CreatePointGettingAction();
					pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);
					IActionReceiver.PushAction(pointGetting);
					pointGetting.Initialize(IActionReceiver);
				}
			}
		}
		#endregion //EventHandler.


		#region Constructor.
		/// <summary>
		/// Constructor.
		/// </summary>
		public CircleEditingAction()
		{
			// Starts idle; the shape itself must be assigned through EditingCircle.
			editingStatus = CircleEditingStatus.None;
		}
		#endregion //Constructor.


		#region Methods.
		#region Private(Internal) methods.
		/// <summary>
		/// Draws a two-stroke arrowhead just past the arc's start, pointing in the direction of the
		/// sweep, which marks where the arc starts and which way it runs.
		/// </summary>
		private void DrawStartPointArrowHead(IShapeDraw graphics)
		{
			int color = IActionReceiver.Environment.EditableHotspotColor;

			// Hotspot size converted from pixels to drawing units. It sets both how far along the
			// arc the tip sits and how long the arrow is.
			float size = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize);
			float majorLength = editingCircle.MajorLength;

			float sweepAngle = (float)editingCircle.SweepAngle;
			float startAngle = (float)editingCircle.StartAngle;
			float axisAngle = (float)editingCircle.AxisAngle;

			// theta is an angle in radians whose arc length at radius MajorLength equals 1.8
			// hotspot sizes; for example, size 2 and MajorLength 10 give 3.6 / 10 = 0.36.
			float theta = ((float)(size / editingCircle.MajorLength)) * 1.8f;

			// The tip sits at StartAngle plus AxisAngle, stepped by theta in the sweep's
			// direction, so a negative sweep places it on the other side of the start.
			float angls = sweepAngle < 0 ? startAngle + axisAngle - (float)theta : startAngle + axisAngle + (float)theta;

			//Cross center of arrow.
			float x0 = (float)((majorLength) * Math.Cos(angls) + editingCircle.CenterPoint.X);
			// The tip lies on a circle of radius MajorLength around the center; RatioMinorMajor is
			// not applied here.
			float y0 = (float)((majorLength) * Math.Sin(angls) + editingCircle.CenterPoint.Y);

			// A quarter turn in the sweep's direction gives the tangent at the tip, which is the
			// direction the arrow points.
			angls = sweepAngle < 0 ? angls - (float)(Math.PI / 2.0) : angls + (float)(Math.PI / 2.0);

			float length = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize);
			// p1 and p2 are first laid out for an arrow pointing along +X: one length behind the
			// tip and half a length to either side. Both are then rotated about the tip by the
			// tangent angle.
			GsiPoint p1 = new GsiPoint(x0 - length, y0 + (length / 2.0f));
			GsiPoint p0 = new GsiPoint(x0, y0);
			p1.Rotate(angls, p0);

			GsiPoint p2 = new GsiPoint(x0 - length, y0 - (length / 2.0f));
			p2.Rotate(angls, p0);

			graphics.SetDrawingColor(color);
			float lineThickness = IActionReceiver.DistanceToReal(1f);
			// The strokes use twice the one-pixel thickness, and the thickness is set back to one
			// pixel afterwards for later drawing.
			graphics.SetLineThickness(2 * lineThickness);
			graphics.DrawLine(p1, p0);
			graphics.DrawLine(p2, p0);
			graphics.SetLineThickness(lineThickness);
		}
		/// <summary>
		/// Applies a drag of [dx, dy] to the selected hotspots and returns whether the shape
		/// changed. A selected center moves the circle and overrides any selected handles.
		/// Otherwise each selected handle sets the radius to the distance from the center to where
		/// that handle lands, and later handles use the radius left by earlier ones.
		/// </summary>
		private bool MoveHotsSpots(float dx, float dy)
		{
			bool moved = false;
			if (IsShapeEditable(editingCircle))
			{
				bool bCenter = false;
				bool bTop = false;
				bool bBottom = false;
				bool bLeft = false;
				bool bRight = false;

				// Flags record which hotspots are selected, so a duplicate id has the same effect
				// as a single one.
				for (int i = 0; i < SelectedHotspots.Count; i++)
				{
					switch (SelectedHotspots[i].HotspotId)
					{
						case 1:
							bCenter = true;
							break;
						case 2:
							bTop = true;
							break;
						case 4:
							bBottom = true;
							break;
						case 8:
							bLeft = true;
							break;
						case 16:
							bRight = true;
							break;
						case 3:
							break;
					}
				}

				GsiPoint newHotPoint = new GsiPoint();
				// The center wins: handles selected together with it are ignored.
				if (bCenter)
				{
					moved = true;
					editingCircle.CenterPoint.Move(dx, dy);
				}
				else
				{
					if (bTop)
					{
						// The top handle lands at (cx+dx, cy+r+dy); for example, center (0,0), r
						// 10 and a drag of (3,-6) put it at (3,4), so the radius becomes 5.
						newHotPoint.Copy(editingCircle.CenterPoint.X + dx, editingCircle.CenterPoint.Y + editingCircle.MajorLength + dy);
						editingCircle.MajorLength = editingCircle.CenterPoint.DistanceTo(newHotPoint);
						moved = true;
					}
					if (bBottom)
					{
						newHotPoint.Copy(editingCircle.CenterPoint.X + dx, editingCircle.CenterPoint.Y - editingCircle.MajorLength + dy);
						editingCircle.MajorLength = editingCircle.CenterPoint.DistanceTo(newHotPoint);
						moved = true;
					}
					if (bLeft)
					{
						newHotPoint.Copy(editingCircle.CenterPoint.X - editingCircle.MajorLength + dx, editingCircle.CenterPoint.Y + dy);
						editingCircle.MajorLength = editingCircle.CenterPoint.DistanceTo(newHotPoint);
						moved = true;
					}
					if (bRight)
					{
						// The right handle lands at (cx+r+dx, cy+dy); for example, center (0,0), r
						// 10 and a drag of (2,0) put it at (12,0), so the radius becomes 12.
						newHotPoint.Copy(editingCircle.CenterPoint.X + editingCircle.MajorLength + dx, editingCircle.CenterPoint.Y + dy);
						editingCircle.MajorLength = editingCircle.CenterPoint.DistanceTo(newHotPoint);
						moved = true;
					}
				}
			}

			return moved;
		}
		#endregion //Private(Internal) methods.


		#region Inherited methods.
		/// <summary>
		/// Moves selected component's points by [dx, dy].
		/// </summary>
		/// <param name="dx">X difference.</param>
		/// <param name="dy">Y difference.</param>
		/// <param name="undoCommands">The List of a info to which can be each Undo command.</param>
		public override void MoveSelectedHotspots(float dx, float dy, System.Collections.Generic.IList<Gsi.Framework.UndoRedo.ICommand> undoCommands)
		{
			// Snapshot before the move. An undo command is added only when MoveHotsSpots reports a
			// change, so a non-editable shape or an empty selection adds nothing to the list.
			GsiShape oldShape = editingCircle.Clone();

			if (MoveHotsSpots(dx, dy))
			{
				ICommand cmd = CreateShapePropertyChangedCmd(oldShape, editingCircle);
				undoCommands.Add(cmd);
			}
		}
		public override void MoveSelectedHotspots(float dx, float dy)
		{
			// Same movement as the list-taking overload, but no undo command is recorded.
			MoveHotsSpots(dx, dy);
		}
		/// <summary>
		/// Toggle selection of reference hotspot of editing shape.
		/// </summary>
		/// <param name="x">Position in the x-coordinate at which this Canvas rotary button was placed.</param>
		/// <param name="y">Position in the y-coordinate at which this Canvas rotary button was placed.</param>
		/// <returns>True if the reference hotspot of editing shape is hitted, false if not.</returns>
		public override bool ToggleHotspotsSelections(float x, float y)
		{
			if (IsShapeEditable(editingCircle))
			{
				bool selected = false;

				// Each hotspot under (x, y) is toggled and there is no early return, so where
				// hotspots overlap on a small circle one click can toggle several of them.
				if (OnHotspot(x, y, new GsiPoint(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y)))
				{//Center.
					ToggleHotspot(1);
					selected = true;
				}
				if (OnHotspot(x, y, new GsiPoint(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y + editingCircle.MajorLength)))
				{//Top.
					ToggleHotspot(2);
					selected = true;
				}
				if (OnHotspot(x, y, new GsiPoint(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y - editingCircle.MajorLength)))
				{//Bottom.
					ToggleHotspot(4);
					selected = true;
				}
				if (OnHotspot(x, y, new GsiPoint(editingCircle.CenterPoint.X - editingCircle.MajorLength, editingCircle.CenterPoint.Y)))
				{//Left.
					ToggleHotspot(8);
					selected = true;
				}
				if (OnHotspot(x, y, new GsiPoint(editingCircle.CenterPoint.X + editingCircle.MajorLength, editingCircle.CenterPoint.Y)))
				{//Right.
					ToggleHotspot(16);
					selected = true;
				}

				// The selection is then trimmed from the end while SelectedHotspotCount exceeds
				// one, which keeps the earliest entry.
				while (SelectedHotspotCount > 1)
				{
					SelectedHotspots.RemoveAt(SelectedHotspots.Count - 1);
				}

				return selected;
			}
			return false;
		}
		/// <summary>
		/// Adds selection of reference hotspot of editing shape.
		/// </summary>
		/// <param name="mouseEventArgs">The CanvasMouseEventArgs.</param>
		/// <returns>True if the reference hotspot of editing shape is hitted, false if not.</returns>
		public override bool AddHotspotsSelections(CanvasMouseEventArgs mouseEventArgs)
		{
			if (mouseEventArgs == null)
			{
				throw new ArgumentNullException("mouseEventArgs");
			}

			if (IsShapeEditable(editingCircle))
			{
				// With nothing selected, the first hotspot hit in the order center, top, bottom,
				// left, right is added and the method returns at once.
				if (SelectedHotspots.Count == 0)
				{
					if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, editingCircle.CenterPoint))
					{//Center.
						AddHotspot(1);
						return true;
					}
					if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, new GsiPoint(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y + editingCircle.MajorLength)))
					{//Top.
						AddHotspot(2);
						return true;
					}
					if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, new GsiPoint(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y - editingCircle.MajorLength)))
					{//Bottom.
						AddHotspot(4);
						return true;
					}
					if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, new GsiPoint(editingCircle.CenterPoint.X - editingCircle.MajorLength, editingCircle.CenterPoint.Y)))
					{//Left.
						AddHotspot(8);
						return true;
					}
					if (OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, new GsiPoint(editingCircle.CenterPoint.X + editingCircle.MajorLength, editingCircle.CenterPoint.Y)))
					{//Right.
						AddHotspot(16);
						return true;
					}

					while (SelectedHotspotCount > 1)
					{
						SelectedHotspots.RemoveAt(SelectedHotspots.Count - 1);
					}
				}
				else if (SelectedHotspots.Count == 1)
				{
					// With one hotspot selected, true is returned only if the click lands on that
					// same hotspot. A hit on a different hotspot leaves the selection unchanged
					// and returns false.
					if ((OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, new GsiPoint(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y))) && (SelectedHotspots[0].HotspotId == 1))
					{//Center.
						return true;
					}
					if ((OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, new GsiPoint(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y + editingCircle.MajorLength))) && (SelectedHotspots[0].HotspotId == 2))
					{//Top.
						return true;
					}
					if ((OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, new GsiPoint(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y - editingCircle.MajorLength))) && (SelectedHotspots[0].HotspotId == 4))
					{//Bottom.
						return true;
					}
					if ((OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, new GsiPoint(editingCircle.CenterPoint.X - editingCircle.MajorLength, editingCircle.CenterPoint.Y))) && (SelectedHotspots[0].HotspotId == 8))
					{//Left.
						return true;
					}
					if ((OnHotspot(mouseEventArgs.X, mouseEventArgs.Y, new GsiPoint(editingCircle.CenterPoint.X + editingCircle.MajorLength, editingCircle.CenterPoint.Y))) && (SelectedHotspots[0].HotspotId == 16))
					{//Right.
						return true;
					}
				}
			}
			// Also reached when the shape is not editable or when more than one hotspot is
			// selected.
			return false;
		}
		/// <summary>
		/// Draws editing shape, used when there are multiple selected hotspots on canvas.
		/// </summary>
		/// <param name="graphics">An IShapeDraw object to draw the specified ICanvasShape.</param>
		public override void DrawMultipleEditing(IShapeDraw graphics, float dx, float dy)
		{
			int hotspotColor = IActionReceiver.Environment.EditableHotspotColor;
			float size = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize);
			float cx = editingCircle.CenterPoint.X;
			float cy = editingCircle.CenterPoint.Y;
			float r = editingCircle.MajorLength;

			CircleEditingStatus hotspot = CircleEditingStatus.None;

			// Selected ids are ORed into one value, so only a selection of a single kind of
			// hotspot matches the cases below. A mix such as center plus top matches none of them,
			// and the circle is drawn unchanged.
			for (int i = 0; i < SelectedHotspots.Count; i++)
			{
				hotspot |= ((CircleEditingStatus)SelectedHotspots[i].HotspotId);
			}

			if (hotspot == CircleEditingStatus.None)
			{
				graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
				graphics.DrawCircle(cx, cy, r);
				graphics.DrawEditableHotspot(cx, cy,     size, hotspotColor);
				graphics.DrawEditableHotspot(cx, cy + r, size, hotspotColor);
				graphics.DrawEditableHotspot(cx, cy - r, size, hotspotColor);
				graphics.DrawEditableHotspot(cx - r, cy, size, hotspotColor);
				graphics.DrawEditableHotspot(cx + r, cy, size, hotspotColor);
			}
			else
			{
				GsiPoint newHotPoint = new GsiPoint();
				// Center selected alone: the preview is the circle shifted by [dx, dy] with the
				// same radius.
				if (hotspot == CircleEditingStatus.Center)
				{
					cx += dx;
					cy += dy;
				}
				else
				{
					bool expandOrShrink = false;
					switch (hotspot)
					{
						case CircleEditingStatus.Top:
							newHotPoint.Copy(editingCircle.CenterPoint.X + dx, editingCircle.CenterPoint.Y + editingCircle.MajorLength + dy);
							expandOrShrink = true;
							break;
						case CircleEditingStatus.Bottom:
							newHotPoint.Copy(editingCircle.CenterPoint.X + dx, editingCircle.CenterPoint.Y - editingCircle.MajorLength + dy);
							expandOrShrink = true;
							break;
						case CircleEditingStatus.Left:
							newHotPoint.Copy(editingCircle.CenterPoint.X - editingCircle.MajorLength + dx, editingCircle.CenterPoint.Y + dy);
							expandOrShrink = true;
							break;
						case CircleEditingStatus.Right:
							newHotPoint.Copy(editingCircle.CenterPoint.X + editingCircle.MajorLength + dx, editingCircle.CenterPoint.Y + dy);
							expandOrShrink = true;
							break;
					}

					if (expandOrShrink)
					{
						// The preview radius follows the same rule as MoveHotsSpots; for example,
						// center (0,0), r 10 and the top handle dragged by (6,-2) land it at
						// (6,8), so r stays 10.
						r = editingCircle.CenterPoint.DistanceTo(newHotPoint);
					}
				}

				graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
				graphics.DrawCircle(cx, cy, r);
				// The hotspots stay at the circle's current positions; only the outline shows the
				// pending change.
				graphics.DrawEditableHotspot(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y,     size, hotspotColor);
				graphics.DrawEditableHotspot(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y + editingCircle.MajorLength, size, hotspotColor);
				graphics.DrawEditableHotspot(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y - editingCircle.MajorLength, size, hotspotColor);
				graphics.DrawEditableHotspot(editingCircle.CenterPoint.X - editingCircle.MajorLength, editingCircle.CenterPoint.Y, size, hotspotColor);
				graphics.DrawEditableHotspot(editingCircle.CenterPoint.X + editingCircle.MajorLength, editingCircle.CenterPoint.Y, size, hotspotColor);
			}
		}
		/// <summary>
		/// Draws Hotspots of currently selected, used when there are multiple selected hotspots on canvas.
		/// </summary>
		/// <param name="graphics">An IShapeDraw object to draw the specified ICanvasShape.</param>
		public override void DrawMultipleSelectedHotspots(IShapeDraw graphics)
		{
			int selectedHotspotColor = IActionReceiver.Environment.EditingSelectedHotspotColor;

			float size = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize);

			CircleEditingStatus hotspot = CircleEditingStatus.None;
			for (int i = 0; i < SelectedHotspots.Count; i++)
			{
				hotspot |= ((CircleEditingStatus)SelectedHotspots[i].HotspotId);
			}

			// Each selected hotspot is redrawn in the selected colour at its current position,
			// with one bit tested per hotspot.
			if ((hotspot & CircleEditingStatus.Center) > 0)
			{
				graphics.DrawEditableHotspot(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y, size, selectedHotspotColor);
			}
			if ((hotspot & CircleEditingStatus.Top) > 0)
			{
				graphics.DrawEditableHotspot(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y + editingCircle.MajorLength, size, selectedHotspotColor);
			}
			if ((hotspot & CircleEditingStatus.Bottom) > 0)
			{
				graphics.DrawEditableHotspot(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y - editingCircle.MajorLength, size, selectedHotspotColor);
			}
			if ((hotspot & CircleEditingStatus.Left) > 0)
			{
				graphics.DrawEditableHotspot(editingCircle.CenterPoint.X - editingCircle.MajorLength, editingCircle.CenterPoint.Y, size, selectedHotspotColor);
			}
			if ((hotspot & CircleEditingStatus.Right) > 0)
			{
				graphics.DrawEditableHotspot(editingCircle.CenterPoint.X + editingCircle.MajorLength, editingCircle.CenterPoint.Y, size, selectedHotspotColor);
			}
		}
		/// <summary>
		/// Judges whether the shape is hitted.
		/// </summary>
		/// <param name="x">Position in the x-coordinate at which this Canvas rotary button was placed.</param>
		/// <param name="y">Position in the y-coordinate at which this Canvas rotary button was placed.</param>
		/// <returns>True if the shape is hitted, false if not.</returns>
		public override bool OnShape(float x, float y)
		{
			float distance = editingCircle.ShortestDistanceFromPoint(new GsiPoint(x, y));

			// The hit tolerance is half the selection distance, converted from pixels; for
			// example, a selection distance of 8 pixels accepts points within 4 pixels of the arc.
			if (distance <= IActionReceiver.DistanceToReal(IActionReceiver.Environment.SelectionPixelDistance / 2f))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Judges whether a hotspot of the shape is hitted.
		/// </summary>
		/// <param name="x">Position in the x-coordinate at which this Canvas rotary button was placed.</param>
		/// <param name="y">Position in the y-coordinate at which this Canvas rotary button was placed.</param>
		/// <returns>True if a hotspot of the shape is hitted, false if not.</returns>
		public override bool OnHotspots(float x, float y)
		{
			// Same five positions as the other hit tests, checked in the order center, top,
			// bottom, left, right and stopping at the first hit.
			if (OnHotspot(x, y, editingCircle.CenterPoint))
			{
				return true;
			}
			else if (OnHotspot(x, y, new GsiPoint(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y + editingCircle.MajorLength)))
			{
				return true;
			}
			else if (OnHotspot(x, y, new GsiPoint(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y - editingCircle.MajorLength)))
			{
				return true;
			}
			else if (OnHotspot(x, y, new GsiPoint(editingCircle.CenterPoint.X - editingCircle.MajorLength, editingCircle.CenterPoint.Y)))
			{
				return true;
			}
			else if (OnHotspot(x, y, new GsiPoint(editingCircle.CenterPoint.X + editingCircle.MajorLength, editingCircle.CenterPoint.Y)))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Moves the shape by [dx, dy].
		/// </summary>
		/// <param name="dx">X difference.</param>
		/// <param name="dy">Y difference.</param>
		/// <param name="undoCommands">The List of a info to which can be each Undo command.</param>
		public override void MoveShape(float dx, float dy, System.Collections.Generic.IList<Gsi.Framework.UndoRedo.ICommand> undoCommands)
		{
			// A non-editable shape is skipped and adds no undo command.
			if (IsShapeEditable(editingCircle))
			{
				GsiShape oldShape = editingCircle.Clone();

				editingCircle.Move(dx, dy);

				ICommand cmd = CreateShapePropertyChangedCmd(oldShape, editingCircle);
				undoCommands.Add(cmd);
			}
		}
		/// <summary>
		/// Draws moving shape.
		/// </summary>
		/// <param name="graphics">An IShapeDraw object to draw the specified ICanvasShape.</param>
		/// <param name="dx">X difference.</param>
		/// <param name="dy">Y difference.</param>
		public override void DrawMovingShapes(IShapeDraw graphics, float dx, float dy)
		{
			if (IsShapeEditable(editingCircle))
			{
				graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
				// The preview outline is a full circle at the offset center, drawn with DrawCircle
				// rather than as the arc.
				graphics.DrawCircle(editingCircle.CenterPoint.X + dx, editingCircle.CenterPoint.Y + dy, editingCircle.MajorLength);
			}
		}

		/// <summary>
		/// Commits a finished interactive rotation about RotationRefPoint as one undoable step. It
		/// sets Finished, so the next left mouse-down only resets the mode.
		/// </summary>
		protected override void RotationCompleted(float rotationAngle)
		{
			editingStatus = CircleEditingStatus.Finished;

			// Unlike the hotspot commit, this token is issued unconditionally, so even a zero
			// angle is recorded.
			ActionToken token = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Shape Rotation");

			GsiShape oldShape = editingCircle.Clone();
			editingCircle.Rotate(rotationAngle, RotationRefPoint);

			IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);

			PerformActionCompleted();

			IActionReceiver.ShapePropertyChanged(editingCircle);

			ICommand cmd = CreateShapePropertyChangedCmd(oldShape, editingCircle);
			token.AddCommand(cmd);

			IActionReceiver.UndoRedoStack.ReturnToken(token);
		}
		/// <summary>
		/// Draws while editing component's rotation.
		/// </summary>
		/// <param name="graphics">An IShapeDraw object to draw the specified ICanvasShape.</param>
		/// <param name="rotationAngle">Left rotation angle.</param>
		/// <param name="rotationRefPoint">The rotation reference point set last time.</param>
		public override void DrawRotation(IShapeDraw graphics, float rotationAngle, GsiPoint rotationRefPoint)
		{
			int shapeColor = IActionReceiver.Environment.EditingShapeColor;

			float cos = (float)Math.Cos(rotationAngle);
			float sin = (float)Math.Sin(rotationAngle);
			float cx = editingCircle.CenterPoint.X;
			float cy = editingCircle.CenterPoint.Y;
			// Rotates the center about the reference point: x1 = rx + (cx-rx)cos − (cy-ry)sin and
			// y1 = ry + (cy-ry)cos + (cx-rx)sin. For example, center (10,0), reference (0,0) and
			// angle π/2 give (0,10).
			float x1 = cx * cos - cy * sin + rotationRefPoint.X * (1 - cos) + rotationRefPoint.Y * sin;
			float y1 = cy * cos + cx * sin + rotationRefPoint.Y * (1 - cos) - rotationRefPoint.X * sin;

			graphics.SetDrawingColor(shapeColor);
			// Rotation leaves the radius unchanged, so only the center needs transforming.
			graphics.DrawCircle(x1, y1, editingCircle.MajorLength);
		}
		/// <summary>
		/// Rotate editing shape.
		/// </summary>
		/// <param name="rotationAngle">Left rotation angle.</param>
		/// <param name="rotationRefPoint">The rotation reference point.</param>
		/// <param name="undoCommands">The List of a info to which can be each Undo command.</param>
		public override void RotateShape(float rotationAngle, GsiPoint rotationRefPoint, System.Collections.Generic.IList<Gsi.Framework.UndoRedo.ICommand> undoCommands)
		{
			if (IsShapeEditable(editingCircle))
			{
				if (ShapeRotatable)
				{
					// Snapshot, rotate about the caller's reference point, and append the undo
					// command for the caller to commit.
					GsiShape oldShape = editingCircle.Clone();
					editingCircle.Rotate(rotationAngle, rotationRefPoint);

					ICommand cmd = CreateShapePropertyChangedCmd(oldShape, editingCircle);
					undoCommands.Add(cmd);
				}
			}
		}

		/// <summary>
		/// Draws editing shape.
		/// </summary>
		/// <param name="graphics">An IShapeDraw object to draw the specified ICanvasShape.</param>
		public override void Draw(IShapeDraw graphics)
		{
			int hotspotColor = IActionReceiver.Environment.EditableHotspotColor;
			int selectedHotspotColor = IActionReceiver.Environment.EditingSelectedHotspotColor;

			float size = IActionReceiver.DistanceToReal(IActionReceiver.Environment.HotspotPixelSize);

			float cx = 0, cy = 0, r = 0;
			// Idle or just finished: draw the full arc, the five hotspots in the normal colour,
			// the rotation hotspots and the start arrow.
			if ((editingStatus == CircleEditingStatus.None) || (editingStatus == CircleEditingStatus.Finished))
			{
				graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
				graphics.DrawEllipticalArc(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y, editingCircle.MajorLength, editingCircle.RatioMinorMajor, editingCircle.AxisAngle, editingCircle.StartAngle, editingCircle.SweepAngle);
				graphics.DrawEditableHotspot(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y,     size, hotspotColor);
				graphics.DrawEditableHotspot(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y + editingCircle.MajorLength, size, hotspotColor);
				graphics.DrawEditableHotspot(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y - editingCircle.MajorLength, size, hotspotColor);
				graphics.DrawEditableHotspot(editingCircle.CenterPoint.X - editingCircle.MajorLength, editingCircle.CenterPoint.Y, size, hotspotColor);
				graphics.DrawEditableHotspot(editingCircle.CenterPoint.X + editingCircle.MajorLength, editingCircle.CenterPoint.Y, size, hotspotColor);

				DrawRotationSupportedHotspots(graphics, false);

				DrawStartPointArrowHead(graphics);

				return;
			}
			else if (editingStatus == CircleEditingStatus.Rotating)
			{
				// While rotating, only the rotation hotspots are drawn here.
				DrawRotationSupportedHotspots(graphics, true);

				return;
			}
			else
			{
				// Active mode: the dragged handle is drawn in the selected colour. For Moving no
				// handle matches, so all five use the normal colour.
				int color1 = (editingStatus == CircleEditingStatus.Center) ? selectedHotspotColor : hotspotColor;
				graphics.DrawEditableHotspot(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y, size, color1);

				color1 = (editingStatus == CircleEditingStatus.Top) ? selectedHotspotColor : hotspotColor;
				graphics.DrawEditableHotspot(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y + editingCircle.MajorLength, size, color1);

				color1 = (editingStatus == CircleEditingStatus.Bottom) ? selectedHotspotColor : hotspotColor;
				graphics.DrawEditableHotspot(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y - editingCircle.MajorLength, size, color1);

				color1 = (editingStatus == CircleEditingStatus.Left) ? selectedHotspotColor : hotspotColor;
				graphics.DrawEditableHotspot(editingCircle.CenterPoint.X - editingCircle.MajorLength, editingCircle.CenterPoint.Y, size, color1);

				color1 = (editingStatus == CircleEditingStatus.Right) ? selectedHotspotColor : hotspotColor;
				graphics.DrawEditableHotspot(editingCircle.CenterPoint.X + editingCircle.MajorLength, editingCircle.CenterPoint.Y, size, color1);

				// Preview geometry depends on the mode. Center places the arc at the acquired
				// point. Moving offsets it by the mouse travel since the drag began. A radius
				// handle keeps the center and uses the distance to the acquired point as the
				// radius.
				if (editingStatus == CircleEditingStatus.Center)
				{
					cx = pointGetting.AcquiredPoint.X;
					cy = pointGetting.AcquiredPoint.Y;
					r = editingCircle.MajorLength;
				}
				else if (editingStatus == CircleEditingStatus.Moving)
				{
					// For example, a drag that started at (2,2) and is now at (5,6) shifts the
					// center by (3,4).
					cx = editingCircle.CenterPoint.X + movingCurrentPoint.X - movingStartedPoint.X;
					cy = editingCircle.CenterPoint.Y + movingCurrentPoint.Y - movingStartedPoint.Y;
					r = editingCircle.MajorLength;
				}
				else
				{
					cx = editingCircle.CenterPoint.X;
					cy = editingCircle.CenterPoint.Y;
					r = editingCircle.CenterPoint.DistanceTo(pointGetting.AcquiredPoint);
				}
				graphics.SetDrawingColor(IActionReceiver.Environment.EditingShapeColor);
				graphics.DrawEllipticalArc(cx, cy, r, editingCircle.RatioMinorMajor, editingCircle.AxisAngle, editingCircle.StartAngle, editingCircle.SweepAngle);
			}
		}
		/// <summary>
		/// Append context menu on CanvasContextMenuStripMV.
		/// </summary>
		/// <param name="menus">The List of ContextMenuItemInfo.</param>
		public override void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
		{
			//Do nothing.
		}
		/// <summary>
		/// Occurs when a key is pressed while the control has focus.
		/// </summary>
		/// <param name="keyEventArgs">The KeyEventArgs that contains the event data.</param>
		public override void KeyDown(CanvasKeyEventArgs keyEventArgs)
		{
			if (keyEventArgs == null)
			{
				throw new ArgumentNullException("keyEventArgs");
			}

			// Escape cancels an active hotspot drag or edge drag and always returns to idle with
			// the selecting cursor; any other key is passed to Nudge.
			if (keyEventArgs.KeyCode == Keys.Escape)
			{
				// A hotspot drag owns a point-getting action, which is terminated before the
				// cancellation is reported.
				if ((editingStatus == CircleEditingStatus.Center) || (editingStatus == CircleEditingStatus.Left) || (editingStatus == CircleEditingStatus.Right) || (editingStatus == CircleEditingStatus.Top) || (editingStatus == CircleEditingStatus.Bottom))
				{
					pointGetting.Terminate();
					PerformActionCompleted(new ActionResultEventArgs(true));
					keyEventArgs.Handled = true;
				}
				else if (editingStatus == CircleEditingStatus.Moving)
				{
					// An edge drag has not changed the shape yet, so reporting the cancellation is
					// enough.
					PerformActionCompleted(new ActionResultEventArgs(true));
					keyEventArgs.Handled = true;
				}

				// This reset runs even when nothing was active; in that case Handled is left
				// false.
				editingStatus = CircleEditingStatus.None;
				pointGetting = null;
				IActionReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
				IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);
			}
			else
			{
				Nudge(keyEventArgs, editingCircle);
			}
		}
		/// <summary>
		/// Occurs when a key is released while the control has focus.
		/// </summary>
		/// <param name="keyEventArgs">The KeyEventArgs that contains the event data.</param>
		public override void KeyUp(CanvasKeyEventArgs keyEventArgs)
		{
			//Do nothing.
		}
		/// <summary>
		/// Occurs when a mouse button is pressed while the mouse pointer is over the control.
		/// </summary>
		/// <param name="mouseEventArgs">The CanvasMouseEventArgs that contains the event data.</param>
		public override void MouseDown(CanvasMouseEventArgs mouseEventArgs)
		{
			if (mouseEventArgs == null)
			{
				throw new ArgumentNullException("mouseEventArgs");
			}

			// Only a left press on an editable shape outside the Finished state gets past this
			// check. A new mode is chosen only from None; a press while another mode is active
			// just marks the event handled.
			if (editingStatus != CircleEditingStatus.Finished && IsShapeEditable(editingCircle) && mouseEventArgs.Button == MouseButtons.Left)
			{
				if (editingStatus == CircleEditingStatus.None)
				{
					// Hit order: rotation handle first, then top, bottom, left, right, center and
					// finally the edge. The first match wins, which decides the mode when hotspots
					// overlap on a small circle.
					if (CanRotate(mouseEventArgs))
					{
						editingStatus = CircleEditingStatus.Rotating;
					}
					else if (OnHotspot(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y + editingCircle.MajorLength, mouseEventArgs.X, mouseEventArgs.Y))
					{//Top
						editingStatus = CircleEditingStatus.Top;
						// The cursor is placed exactly on the handle before the point-getting
						// action starts.
						IActionReceiver.SetCursorPosition(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y + editingCircle.MajorLength);

						// The completion handler is attached before the action is pushed and
						// initialized, so its result reaches pointGetting_ActionCompleted.
						pointGetting = IActionReceiver.CreatePointGettingAction();
						pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);
						IActionReceiver.PushAction(pointGetting);
						pointGetting.Initialize(IActionReceiver);
					}
					else if (OnHotspot(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y - editingCircle.MajorLength, mouseEventArgs.X, mouseEventArgs.Y))
					{//Bottom
						editingStatus = CircleEditingStatus.Bottom;
						IActionReceiver.SetCursorPosition(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y - editingCircle.MajorLength);

						pointGetting = IActionReceiver.CreatePointGettingAction();
						pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);
						IActionReceiver.PushAction(pointGetting);
						pointGetting.Initialize(IActionReceiver);
					}
					else if (OnHotspot(editingCircle.CenterPoint.X - editingCircle.MajorLength, editingCircle.CenterPoint.Y, mouseEventArgs.X, mouseEventArgs.Y))
					{//Left
						editingStatus = CircleEditingStatus.Left;
						IActionReceiver.SetCursorPosition(editingCircle.CenterPoint.X - editingCircle.MajorLength, editingCircle.CenterPoint.Y);

						pointGetting = IActionReceiver.CreatePointGettingAction();
						pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);
						IActionReceiver.PushAction(pointGetting);
						pointGetting.Initialize(IActionReceiver);
					}
					else if (OnHotspot(editingCircle.CenterPoint.X + editingCircle.MajorLength, editingCircle.CenterPoint.Y, mouseEventArgs.X, mouseEventArgs.Y))
					{//Right
						editingStatus = CircleEditingStatus.Right;
						IActionReceiver.SetCursorPosition(editingCircle.CenterPoint.X + editingCircle.MajorLength, editingCircle.CenterPoint.Y);

						pointGetting = IActionReceiver.CreatePointGettingAction();
						pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);
						IActionReceiver.PushAction(pointGetting);
						pointGetting.Initialize(IActionReceiver);
					}
					else if (OnHotspot(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y, mouseEventArgs.X, mouseEventArgs.Y))
					{//Center.
						editingStatus = CircleEditingStatus.Center;
						IActionReceiver.SetCursorPosition(editingCircle.CenterPoint.X, editingCircle.CenterPoint.Y);

						pointGetting = IActionReceiver.CreatePointGettingAction();
						pointGetting.ActionCompleted += new EventHandler<ActionResultEventArgs>(pointGetting_ActionCompleted);
						IActionReceiver.PushAction(pointGetting);
						// For the center, the action is also initialized with a clone of the
						// current center.
						pointGetting.Initialize(IActionReceiver, editingCircle.CenterPoint.Clone());
					}
					else if (OnShape(mouseEventArgs.X, mouseEventArgs.Y))
					{//On the circle edge.
						editingStatus = CircleEditingStatus.Moving;
						// Edge drag: both points start at the press position, so the preview
						// offset starts at zero and MouseMove updates only the current point.
						movingStartedPoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
						movingCurrentPoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
					}
					else
					{//Hits nothing.
						editingStatus = CircleEditingStatus.None;
					}
				}

				// The event is marked handled only when a mode is now active, so a miss leaves it
				// to other handlers.
				mouseEventArgs.Handled = editingStatus != CircleEditingStatus.None;
			}
			else if (editingStatus == CircleEditingStatus.Finished)
			{
				// A press after a finished edit only clears Finished, and the event is marked
				// handled.
				editingStatus = CircleEditingStatus.None;
				mouseEventArgs.Handled = true;
			}
		}
		/// <summary>
		/// Occurs when the mouse pointer is moved over the control.
		/// </summary>
		/// <param name="mouseEventArgs">The CanvasMouseEventArgs that contains the event data.</param>
		public override void MouseMove(CanvasMouseEventArgs mouseEventArgs)
		{
			if (mouseEventArgs == null)
			{
				throw new ArgumentNullException("mouseEventArgs");
			}

			if (editingStatus == CircleEditingStatus.Moving)
			{
				// Only the preview tracks the drag; the shape itself moves in MouseUp.
				movingCurrentPoint.Copy(mouseEventArgs.X, mouseEventArgs.Y);
			}

			// && binds tighter than ||, so this reads as (AllowEditing and on the edge and not on
			// a hotspot) or an edge drag in progress. During a drag the moving cursor stays even
			// when the mouse leaves the edge.
			if (IActionReceiver.Environment.AllowEditing && OnShape(mouseEventArgs.X, mouseEventArgs.Y) && (!OnHotspots(mouseEventArgs.X, mouseEventArgs.Y)) || (editingStatus == CircleEditingStatus.Moving))
			{//Mouse cursor is on the edge but not hitting any hotspots.
				IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Moving);
			}
			else
			{
				IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);
			}

			mouseEventArgs.Handled = true;

			// The action layers are invalidated on every move, so the Draw preview follows the
			// mouse.
			IActionReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
		}
		/// <summary>
		/// Occurs when the mouse button is released over the control.
		/// </summary>
		/// <param name="mouseEventArgs">The CanvasMouseEventArgs that contains the event data.</param>
		public override void MouseUp(CanvasMouseEventArgs mouseEventArgs)
		{
			if (mouseEventArgs == null)
			{
				throw new ArgumentNullException("mouseEventArgs");
			}

			if (editingStatus == CircleEditingStatus.Moving)
			{
				// The mode returns to None rather than Finished, so the next press can start a new
				// edit straight away.
				editingStatus = CircleEditingStatus.None;

				// The delta is measured from the press to the release point; for example, press
				// (2,2) and release (5,6) move the circle by (3,4). A release at the press point
				// still records a zero move.
				float dx = mouseEventArgs.X - movingStartedPoint.X;
				float dy = mouseEventArgs.Y - movingStartedPoint.Y;

				GsiShape oldShape = editingCircle.Clone();
				ActionToken token = IActionReceiver.UndoRedoStack.IssueNewToken(IActionReceiver.CanvasId, "Circle Move");

				editingCircle.Move(dx, dy);

				IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);

				PerformActionCompleted();

				IActionReceiver.ShapePropertyChanged(editingCircle);

				ICommand cmd = CreateShapePropertyChangedCmd(oldShape, editingCircle);
				token.AddCommand(cmd);
				IActionReceiver.UndoRedoStack.ReturnToken(token);
			}
		}
		/// <summary>
		/// Occurs when the mouse wheel moves while the control has focus.
		/// </summary>
		/// <param name="mouseEventArgs">The CanvasMouseEventArgs that contains the event data.</param>
		public override void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
		{
			//Do nothing.
		}

		/// <summary>
		/// Method to do this action when this action is terminated.
		/// </summary>
		public override void Terminate()
		{
			// Only the hotspot modes own a running point-getting action that needs terminating.
			if ((editingStatus == CircleEditingStatus.Center) || (editingStatus == CircleEditingStatus.Left) || (editingStatus == CircleEditingStatus.Right) || (editingStatus == CircleEditingStatus.Top) || (editingStatus == CircleEditingStatus.Bottom))
			{
				pointGetting.Terminate();
			}
			editingStatus = CircleEditingStatus.None;
			IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);

			PerformActionCompleted(new ActionResultEventArgs(true, false));

			// The selecting cursor is set again after the completion event has been raised, and
			// then the shape layers are invalidated.
			IActionReceiver.CanvasCursor = CanvasCursors.GetCursor(CanvasCursorType.Selecting);

			IActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
		}
		#endregion //Inherited methods.
		#endregion //Methods.
	}
}
