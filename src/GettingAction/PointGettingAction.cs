using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Gsi.Framework.Shapes;

using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.ControlCanvas.Insert;
using ZalmeFen.Controls.ControlCanvas.Events;

namespace ZalmeFen.Controls.ControlCanvas.GettingAction
{
	/// <summary>
	/// Gets a point.
	/// Set forceDisableTextBoxes, TextBoxesEnabledFromMenu false to enable onscreen textboxes
	/// </summary>
	public class PointGettingAction : IAction, IDisposable
	{
		private GsiPoint acquiredPoint;
		private IActionReceiver iActReceiver;
		private ContextMenuItemInfo mnuEnterCoordinates;
		private float currentMouseX;
		private float currentMouseY;
		private bool pointValidationRequired = false; // true if pointValidationHandler exists
		private NumericTextBox xTextbox;
		private NumericTextBox yTextbox;
		private XGettingStatus xStatus = XGettingStatus.None;
		private YGettingStatus yStatus = YGettingStatus.None;
		private bool forceDisableTextBoxes = false;
		private bool textBoxesEnabledFromMenu = false;
		private CanvasTooltip tooltip;
		private bool isDisposed;
		private event EventHandler<PointValidationEventArgs> PointValidationHandler;
		/// <summary>
		/// The X and Y values use separate bits so they could be combined, but the code only
		/// compares each enum on its own.
		/// </summary>
		private enum XGettingStatus
		{
			None = 0,
			EnteringStarted = 1,
			ValueEntered = 2,
		}
		private enum YGettingStatus
		{
			None = 0,
			EnteringStarted = 4,
			ValueEntered = 8,
		}
		#region public properties
		/// <summary>
		/// Say yes if you want to check that textboxes enabled from context menu staus change (not to show menu item checked if not enabled)
		/// </summary>
		public bool TextBoxesEnabledFromMenu
		{
			get
			{
				return textBoxesEnabledFromMenu;
			}
			set
			{
				textBoxesEnabledFromMenu = value;
			}
		}
		public GsiPoint AcquiredPoint
		{
			get { return acquiredPoint; }
			set { acquiredPoint = value; }
		}
		/// <summary>
		/// Disables textboxes. You have to use this member before Initialize
		/// </summary>
		public bool ForceDisableTextBoxes
		{
			get { return forceDisableTextBoxes; }
			set { forceDisableTextBoxes = value; }
		}

#region IAction membres

		public string Tooltip
		{
			get
			{
				return tooltip.Tooltip;
			}
			set
			{
				tooltip.Tooltip = value;
			}
		}


		/// <summary>
		/// Event is raised when action has completed.
		/// </summary>
		public event EventHandler<ActionResultEventArgs> ActionCompleted;

		#endregion

		#endregion

		private void mnuEnterCoordinates_Clicked(object sender, EventArgs args)
		{
			// This only sets the flag; the boxes appear on the next mouse move, through
			// SetTextBoxesVisibility.
			textBoxesEnabledFromMenu = true;

		}
		private void InitializeTextBoxes()
		{
			xTextbox = new NumericTextBox();
			xTextbox.Width = 43;
			xTextbox.TextFormat = "f4";
			// Both boxes accept the same symmetric range, from minus to plus the environment
			// maximum.
			xTextbox.MinimumAllowed = -iActReceiver.Environment.OnscreenValueBoxesMaxValue;
			xTextbox.MaximumAllowed = iActReceiver.Environment.OnscreenValueBoxesMaxValue;
			xTextbox.Visible = false;
			xTextbox.BorderStyle = BorderStyle.None;

			yTextbox = new NumericTextBox();
			yTextbox.Width = 43;
			yTextbox.TextFormat = "f4";
			yTextbox.MinimumAllowed = -iActReceiver.Environment.OnscreenValueBoxesMaxValue;
			yTextbox.MaximumAllowed = iActReceiver.Environment.OnscreenValueBoxesMaxValue;
			yTextbox.Visible = false;
			yTextbox.BorderStyle = BorderStyle.None;

			// control switch when Tab key presses on box
			xTextbox.ControlToFocusOnLeave = yTextbox;
			yTextbox.ControlToFocusOnLeave = xTextbox;
			// Custom tab order is needed to get correct textboxes focus switching after TAB key
			// that was not set correctly earlier
			xTextbox.UseDefaultTabOrder = false;
			yTextbox.UseDefaultTabOrder = false;
			
			xTextbox.ValueEnteringStarted +=
				new EventHandler(xTextbox_ValueEnteringStarted);
			xTextbox.ValueEnteringCanceled +=
				new EventHandler(xTextbox_ValueEnteringCanceled);
			xTextbox.ValueEnteringFinished +=
				new System.ComponentModel.CancelEventHandler(xTextbox_ValueEnteringFinished);

			yTextbox.ValueEnteringStarted +=
				new EventHandler(yTextbox_ValueEnteringStarted);
			yTextbox.ValueEnteringCanceled +=
				new EventHandler(yTextbox_ValueEnteringCanceled);
			yTextbox.ValueEnteringFinished +=
				new System.ComponentModel.CancelEventHandler(yTextbox_ValueEnteringFinished);

			// The boxes must be created before placement, and placement needs iActReceiver, so
			// Initialize must set the receiver first.
			PlaceTextBoxes();

			// onscreen value boxes
			iActReceiver.AddController(xTextbox);
			iActReceiver.AddController(yTextbox);
		}

		private void xTextbox_ValueEnteringCanceled(object sender, EventArgs e)
		{
			xStatus = XGettingStatus.None;
			// Call mouse move
			GsiPoint realMousePosition = new GsiPoint(currentMouseX, currentMouseY);
			CanvasMouseEventArgs canvasMouseEventArgs = new CanvasMouseEventArgs(MouseButtons.None, 0, 0, realMousePosition, Keys.None);
			ValidateAndUpdateTextBoxesAndAcquiredPointInMouseMoving(canvasMouseEventArgs);
		}
		private void yTextbox_ValueEnteringCanceled(object sender, EventArgs e)
		{
			yStatus = YGettingStatus.None;
			// Call mouse move
			GsiPoint realMousePosition = new GsiPoint(currentMouseX, currentMouseY);
			CanvasMouseEventArgs canvasMouseEventArgs = new CanvasMouseEventArgs(MouseButtons.None, 0, 0, realMousePosition, Keys.None);
			ValidateAndUpdateTextBoxesAndAcquiredPointInMouseMoving(canvasMouseEventArgs);
		}

		private void yTextbox_ValueEnteringFinished(object sender, System.ComponentModel.CancelEventArgs e)
		{
			float pointX = AcquiredPoint.X;
			float pointY = yTextbox.TextBoxValue;
			PointValidationEventArgs validationArgs = new PointValidationEventArgs(pointX, pointY);
			if (PointValidationHandler != null)
				PointValidationHandler(this, validationArgs);

			// The point is accepted when no validator was given or it says the point is valid; an
			// Initialize overload passed a null validatingFunction sets pointValidationRequired
			// but still accepts every point.
			if (!pointValidationRequired || PointValidationHandler == null || validationArgs.PointIsValid)
			{
				// entering is finished
				yStatus = YGettingStatus.ValueEntered;
				AcquiredPoint.Y = pointY;
				PlaceTextBoxes();

				// get the point if entering of X value was also finished
				if (xStatus == XGettingStatus.ValueEntered)
				{
					xTextbox.ValueEnteringStarted -=
						new EventHandler(xTextbox_ValueEnteringStarted);
					xTextbox.ValueEnteringFinished -=
						new System.ComponentModel.CancelEventHandler(xTextbox_ValueEnteringFinished);

					yTextbox.ValueEnteringStarted -=
						new EventHandler(yTextbox_ValueEnteringStarted);
					yTextbox.ValueEnteringFinished -=
						new System.ComponentModel.CancelEventHandler(yTextbox_ValueEnteringFinished);
        
					// remove onscreen boxes
					iActReceiver.RemoveController(yTextbox);
					yTextbox.Dispose();

					iActReceiver.RemoveController(xTextbox);
					xTextbox.Dispose();
    
					
					if(ActionCompleted != null)
						ActionCompleted(this, new ActionResultEventArgs());
				}
			}
			else
			{
				// Cancel keeps the edit open, so the status stays EnteringStarted and mouse moves
				// keep leaving the point and the boxes alone until a valid value or a cancel.
				e.Cancel = true;
				// show error in textbox
				if (!string.IsNullOrEmpty(validationArgs.ErrorString))
					yTextbox.ShowError(validationArgs.ErrorString);
			}
		}

		private void yTextbox_ValueEnteringStarted(object sender, EventArgs e)
		{
			yStatus = YGettingStatus.EnteringStarted;
		}

		private void xTextbox_ValueEnteringFinished(object sender, System.ComponentModel.CancelEventArgs e)
		{
			float pointX = xTextbox.TextBoxValue;
			float pointY = AcquiredPoint.Y;
			PointValidationEventArgs validationArgs = new PointValidationEventArgs(pointX, pointY);
			if (PointValidationHandler != null)
				PointValidationHandler(this, validationArgs);

			if(!pointValidationRequired || PointValidationHandler == null || validationArgs.PointIsValid)
			{
				// entering is finished 
				xStatus = XGettingStatus.ValueEntered;
				AcquiredPoint.X = (float)xTextbox.TextBoxValue;
				PlaceTextBoxes();

				// get the point if entering of Y value was also finished
				if (yStatus == YGettingStatus.ValueEntered)
				{
					xTextbox.ValueEnteringStarted -=
						new EventHandler(xTextbox_ValueEnteringStarted);
					xTextbox.ValueEnteringFinished -=
						new System.ComponentModel.CancelEventHandler(xTextbox_ValueEnteringFinished);

					yTextbox.ValueEnteringStarted -=
						new EventHandler(yTextbox_ValueEnteringStarted);
					yTextbox.ValueEnteringFinished -=
						new System.ComponentModel.CancelEventHandler(yTextbox_ValueEnteringFinished);
        
					// remove onscreen boxes
					iActReceiver.RemoveController(yTextbox);
					yTextbox.Dispose();

					iActReceiver.RemoveController(xTextbox);
					xTextbox.Dispose();
    
					
					if(ActionCompleted != null)
						ActionCompleted(this, new ActionResultEventArgs());
				}
			}
			else
			{
				// Errors for either coordinate are shown on the Y box, the same single place the
				// mouse-move path uses.
				e.Cancel = true;
				// show error in textbox
				if (!string.IsNullOrEmpty(validationArgs.ErrorString))
					yTextbox.ShowError(validationArgs.ErrorString);
			}
		}

		private void xTextbox_ValueEnteringStarted(object sender, EventArgs e)
		{
			xStatus = XGettingStatus.EnteringStarted;
		}

		private void PlaceTextBoxes()
		{
			int dist = 15; int interval = 2;
			// Boxes sit 15 pixels right of and below the point on screen, with Y 2 pixels after X;
			// e.g. a point at pixel (100, 200) puts X at (115, 215) and Y at (160, 215), since the
			// width is 43.
			Point location = iActReceiver.ToPixel(acquiredPoint).ToPoint();
			location.X += dist; location.Y += dist;
			xTextbox.Location = location;

			location.X += xTextbox.Width + interval;
			yTextbox.Location = location;
		}

		private void SetTextBoxesVisibility()
		{
			// ForceDisableTextBoxes overrides both the environment setting and the menu choice,
			// and is read on each mouse move.
			if (!forceDisableTextBoxes &&
				(iActReceiver.Environment.ShowOnscreenValueBoxes || textBoxesEnabledFromMenu))
			{
				// Focus moves to X only when the boxes are first shown, so calls on every mouse
				// move do not keep pulling focus back while the user is in Y.
				if(xTextbox.Visible == false)
				{
					xTextbox.Visible = true;
					xTextbox.Focus();
				}

				if(yTextbox.Visible == false)
					yTextbox.Visible = true;
			}
			else
			{
				if (xTextbox.Visible == true)
					xTextbox.Visible = false;
				if (yTextbox.Visible == true)
					yTextbox.Visible = false;
			}
		}
		#region IAction members

		/// <summary>
		/// Constructs new instance of PointGettingAction.
		/// </summary>
		public PointGettingAction()
		{
			this.acquiredPoint = new GsiPoint();
			// Visible = false is necessary (otherwise a weird tooltip displays at the top+left corner!)
			tooltip = new CanvasTooltip();
			tooltip.Visible = false;
		}
		/// <summary>
		/// Member that draws a temporary graphics primitives in the action.
		/// </summary>
		/// <param name="graphics">Graphic interface.</param>
		public void Draw(Interface.IShapeDraw graphics)
		{
			// This test omits forceDisableTextBoxes, so with boxes forced off the first branch can
			// still run; boxes that are hidden then fall through to the cursor placement.
			if (iActReceiver.Environment.ShowOnscreenValueBoxes || textBoxesEnabledFromMenu)
			{
				if (xTextbox.Visible && yTextbox.Visible)
				{
					// With both boxes shown the tooltip is anchored just right of the Y box,
					// converted back to canvas units so it moves with the boxes.
					GsiPoint leftDown = iActReceiver.ToReal(
						yTextbox.Location.X + yTextbox.Width + 2, yTextbox.Location.Y);

					tooltip.Show(graphics, leftDown);
				}
				else
				{
					// Point not acquired yet => show tooltip near the cursor
					float distance = iActReceiver.DistanceToReal(10);

					// tooltip is always displayed at right bottom corner of cursor
					tooltip.Show(graphics,
						acquiredPoint.X + distance, acquiredPoint.Y - distance);
				}
			}
			else
			{
				// No value boxes displayed => show tooltip near the cursor
				float distance = iActReceiver.DistanceToReal(10);

				// tooltip is always displayed at right bottom corner of cursor
				tooltip.Show(graphics,
					acquiredPoint.X + distance, acquiredPoint.Y - distance);
			}
		}
		/// <summary>
		/// Member that appends new menu items from the action to the context menu.
		/// </summary>
		/// <param name="menus">Context menu list.</param>
		public void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
		{
			if (menus == null)
				throw new ArgumentNullException("menus");

			// The menu entry is offered only while the boxes would otherwise stay hidden; once
			// clicked, textBoxesEnabledFromMenu removes it on the next menu build.
			if (!forceDisableTextBoxes && 
				!iActReceiver.Environment.ShowOnscreenValueBoxes && !textBoxesEnabledFromMenu)
			{
				// Do not create context menu if its already created
				if (mnuEnterCoordinates == null)
				{
					// The item is built once and reused so repeated menu builds add the same
					// instance.
					mnuEnterCoordinates = new ContextMenuItemInfo("PointGettingAction_EnterCoordinates",
						"Enter coordinates", 
						new EventHandler(mnuEnterCoordinates_Clicked));
				}
				menus.Add(mnuEnterCoordinates);

			}
		}

		/// <summary>
		/// Member that is a constructor for action.
		/// </summary>
		/// <param name="actReceiver">Action receiver interface.</param>
		public void Initialize(IActionReceiver actReceiver)
		{
			if (actReceiver == null)
				throw new ArgumentNullException("actReceiver");

			this.iActReceiver = actReceiver;
			// Initialize overloads that skip this line keep the point made in the constructor.
			acquiredPoint = new GsiPoint();
			tooltip.Initialize(actReceiver);
			InitializeTextBoxes();
		}

		/// <summary>
		/// Member that is a constructor for action.
		/// </summary>
		/// <param name="actReceiver">Action receiver interface.</param>
		/// <param name="snapDirectionPoints">Points from which direction snap start.</param>
		public void Initialize(IActionReceiver actReceiver, IList<GsiPoint> snapDirectionPoints)
		{
			if (actReceiver == null)
				throw new ArgumentNullException("actReceiver");

			this.iActReceiver = actReceiver;

			tooltip.Initialize(actReceiver);
			InitializeTextBoxes();
		}

		/// <summary>
		/// Member that is a constructor for action.
		/// </summary>
		/// <param name="actReceiver">Action receiver interface.</param>
		/// <param name="snapDirectionPoints">Points from which direction snap start.</param>
		/// <param name="validatingFunction">Event handler method that is called when point is entered and validating is needed.
		/// If function sets IsValid false then input fails and function is called again.</param>
		public void Initialize(IActionReceiver actReceiver, IList<GsiPoint> snapDirectionPoints, EventHandler<PointValidationEventArgs> validatingFunction)
		{
			if (actReceiver == null)
				throw new ArgumentNullException("actReceiver");

			this.iActReceiver = actReceiver;
			acquiredPoint = new GsiPoint();

			// Supplying a validator here is what turns on pointValidationRequired; the other
			// overloads leave it as it was.
			this.PointValidationHandler = validatingFunction;
			pointValidationRequired = true;

			tooltip.Initialize(actReceiver);
			InitializeTextBoxes();
		}

		/// <summary>
		/// Member that is a constructor for action.
		/// </summary>
		/// <param name="actReceiver">Action receiver interface.</param>
		/// <param name="snapDirectionPoints">Points from which direction snap start.</param>
		/// <param name="objectSnapPoints">Points which will be snapped (e.g. polyline joints).</param>
		public void Initialize(IActionReceiver actReceiver, IList<GsiPoint> snapDirectionPoints, IList<ObjectSnapPoint> objectSnapPoints)
		{
			if (actReceiver == null)
				throw new ArgumentNullException("actReceiver");

			this.iActReceiver = actReceiver;

			tooltip.Initialize(actReceiver);
			InitializeTextBoxes();
		}

		/// <summary>
		/// Member that is a constructor for action.
		/// </summary>
		/// <param name="actReceiver">Action receiver interface.</param>
		/// <param name="validatingFunction">Event handler method that is called when point is entered and validating is needed.
		/// If function sets IsValid false then input fails and function is called again.</param>
		public void Initialize(IActionReceiver actReceiver, EventHandler<PointValidationEventArgs> validatingFunction)
		{
			if (actReceiver == null)
				throw new ArgumentNullException("actReceiver");

			this.iActReceiver = actReceiver;
			acquiredPoint = new GsiPoint();

			this.PointValidationHandler = validatingFunction;
			pointValidationRequired = true;

			tooltip.Initialize(actReceiver);
			InitializeTextBoxes();
		}

		/// <summary>
		/// Member that is a constructor for action.
		/// </summary>
		/// <param name="actReceiver">Action receiver interface.</param>
		/// <param name="snapDirectionPoint">Point from which direction snap start.</param>
		public void Initialize(IActionReceiver actReceiver, GsiPoint snapDirectionPoint)
		{
			if (actReceiver == null)
				throw new ArgumentNullException("actReceiver");

			this.iActReceiver = actReceiver;
			// This list is built but not kept; the snap points given to these overloads are not
			// stored by this class.
			IList<GsiPoint> snapPoints = new List<GsiPoint>();
			snapPoints.Add(snapDirectionPoint);

			tooltip.Initialize(actReceiver);
			InitializeTextBoxes();
		}

		/// <summary>
		/// Member that is called when a keyboard key is pressed in the editor.
		/// </summary>
		/// <param name="keyEventArgs">Key arguments that contain information about the key.</param>
		public void KeyDown(CanvasKeyEventArgs keyEventArgs)
		{
			if (keyEventArgs == null)
				throw new ArgumentNullException("keyEventArgs");

			// Enter only counts while a box is being edited; marking it handled keeps the canvas
			// from treating it as anything else.
			if (keyEventArgs.KeyCode == Keys.Enter &&
				(xStatus == XGettingStatus.EnteringStarted ||
				yStatus == YGettingStatus.EnteringStarted))
			{
				// this event is actually only valid when point values are being entered via textbox
				iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
				keyEventArgs.Handled = true;
			}
		}

		/// <summary>
		/// Member that is called when a keyboard key is released in the editor.
		/// </summary>
		/// <param name="keyEventArgs">Key arguments that contain information about the key.</param>
		public void KeyUp(CanvasKeyEventArgs keyEventArgs)
		{

		}

		/// <summary>
		/// Member that is called when mouse button is pressed in the editor.
		/// </summary>
		/// <param name="mouseEventArgs">Mouse arguments that contain information about the mouse state.</param>
		public void MouseDown(CanvasMouseEventArgs mouseEventArgs)
		{
			if (mouseEventArgs == null)
				throw new ArgumentNullException("mouseEventArgs");

			if(mouseEventArgs.Button == MouseButtons.Left)
			{
				bool validPointEntered = true;
				float pointX = mouseEventArgs.X;
				float pointY = mouseEventArgs.Y;
				// A click takes typed values over cursor values for any confirmed coordinate, so a
				// click after entering only X keeps that X.
				if (xStatus == XGettingStatus.ValueEntered)
					pointX = (float)xTextbox.TextBoxValue;
				if (yStatus == YGettingStatus.ValueEntered)
					pointY = (float)yTextbox.TextBoxValue;

				if (pointValidationRequired && PointValidationHandler != null)
				{
					PointValidationEventArgs validationArgs = new PointValidationEventArgs(pointX, pointY);
					PointValidationHandler(this, validationArgs);
					validPointEntered = validationArgs.PointIsValid;
				}

				// An invalid click is ignored, so the action keeps waiting for a valid point.
				if(!validPointEntered)
					return;
				// Get the point
				AcquiredPoint = new GsiPoint(pointX, pointY);

				// remove onscreen boxes
				iActReceiver.RemoveController(xTextbox);
				xTextbox.Dispose();
				iActReceiver.RemoveController(yTextbox);
				yTextbox.Dispose();

				
				
				// Raise action completed event.
				if (ActionCompleted != null)
					ActionCompleted(this, new ActionResultEventArgs());
			}
		}

		/// <summary>
		/// Member that is called when mouse is moved in the editor.
		/// </summary>
		/// <param name="mouseEventArgs">Mouse arguments that contain information about the mouse state.</param>
		public void MouseMove(CanvasMouseEventArgs mouseEventArgs)
		{
			if (mouseEventArgs == null)
				throw new ArgumentNullException("mouseEventArgs");

			currentMouseX = mouseEventArgs.X;
			currentMouseY = mouseEventArgs.Y;

			ValidateAndUpdateTextBoxesAndAcquiredPointInMouseMoving(mouseEventArgs);
			tooltip.Visible = true;
		}

		private void ValidateAndUpdateTextBoxesAndAcquiredPointInMouseMoving(CanvasMouseEventArgs mouseEventArgs)
		{
			if(iActReceiver.Environment.ShowOnscreenValueBoxes || textBoxesEnabledFromMenu)
			{
				// While a value is being typed, mouse moves must not overwrite the box text or
				// move the point, so the update stops here.
				if (xStatus == XGettingStatus.EnteringStarted || 
					yStatus == YGettingStatus.EnteringStarted)
					return;

				// Default point values
				float pointX = mouseEventArgs.X, 
					  pointY = mouseEventArgs.Y;

				// A confirmed coordinate stays fixed and only the other one follows the mouse,
				// e.g. X entered as 5 with the cursor at (2, 3) gives the point (5, 3).
				if (xStatus == XGettingStatus.ValueEntered)
					pointX = (float)xTextbox.TextBoxValue;
				if (yStatus == YGettingStatus.ValueEntered)
					pointY =(float)yTextbox.TextBoxValue;

				PointValidationEventArgs validationArgs = new PointValidationEventArgs(pointX, pointY);
				if (PointValidationHandler != null)
					PointValidationHandler(this, validationArgs);

				if (!pointValidationRequired || PointValidationHandler == null || validationArgs.PointIsValid)
				{
					AcquiredPoint.X = pointX;
					AcquiredPoint.Y = pointY;
					xTextbox.TextBoxValue = AcquiredPoint.X;
					yTextbox.TextBoxValue = AcquiredPoint.Y;
				}
				else
				{
					// show error in textbox
					if (!string.IsNullOrEmpty(validationArgs.ErrorString))
						yTextbox.ShowError(validationArgs.ErrorString);
				}
				PlaceTextBoxes();
			}
			else
			{
				bool validPointEntered = true;
				if (pointValidationRequired && PointValidationHandler != null)
				{
					PointValidationEventArgs validationArgs = new PointValidationEventArgs(mouseEventArgs.X, mouseEventArgs.Y);
					PointValidationHandler(this, validationArgs);
					validPointEntered = validationArgs.PointIsValid;
				}

				if(validPointEntered)
					AcquiredPoint = new GsiPoint(mouseEventArgs.X, mouseEventArgs.Y);
			}
			SetTextBoxesVisibility();
		}

		/// <summary>
		/// Member that is called when mouse button is released in the editor.
		/// </summary>
		/// <param name="mouseEventArgs">Mouse arguments that contain information about the mouse state.</param>
		public void MouseUp(CanvasMouseEventArgs mouseEventArgs)
		{
			if (mouseEventArgs == null)
				throw new ArgumentNullException("mouseEventArgs");

			// make sure point is copied correctly
			AcquiredPoint.Copy(mouseEventArgs.X, mouseEventArgs.Y);
		}

		/// <summary>
		/// Member that is called when mouse wheel action is triggered.
		/// </summary>
		/// <param name="mouseEventArgs">The <see cref="CanvasMouseEventArgs"/> instance containing the event data.</param>
		public void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
		{
			if (mouseEventArgs == null)
				throw new ArgumentNullException("mouseEventArgs");

			if(xStatus == XGettingStatus.EnteringStarted ||
				yStatus == YGettingStatus.EnteringStarted)
				// don't want to zoom canvas view when inputting point values
				mouseEventArgs.Handled = true;
		}

		/// <summary>
		/// Member that is called when action is stopped forcibly.
		/// </summary>
		public void Terminate()
		{
			// This happens either with ESC key or by de-selecting the tool and selecting another tool
			// remove event handlers
			#region remove event handlers
			xTextbox.ValueEnteringStarted   -=
				 new EventHandler(xTextbox_ValueEnteringStarted);
			xTextbox.ValueEnteringFinished  -=
				new System.ComponentModel.CancelEventHandler(xTextbox_ValueEnteringFinished);

			yTextbox.ValueEnteringStarted   -=
				 new EventHandler(yTextbox_ValueEnteringStarted);
			yTextbox.ValueEnteringFinished  -=
				new System.ComponentModel.CancelEventHandler(yTextbox_ValueEnteringFinished);
        
			// remove onscreen boxes
			iActReceiver.RemoveController(yTextbox);
			yTextbox.Dispose();

			iActReceiver.RemoveController(xTextbox);
			xTextbox.Dispose();

			#endregion

			if(ActionCompleted != null)
				ActionCompleted(this, new ActionResultEventArgs(true));
		}
		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		private void Dispose(bool disposing)
		{
			// The finalizer path releases nothing, since the boxes and tooltip are managed
			// objects; isDisposed is set either way so a later Dispose does nothing.
			if (!this.isDisposed && disposing)
			{
				// 관리되는 리소스 해제
				if (this.xTextbox != null) this.xTextbox.Dispose();
				if (this.yTextbox != null) this.yTextbox.Dispose();
				if (this.tooltip != null) tooltip.Dispose();
			}
			this.isDisposed = true;
		}
		~PointGettingAction()
		{
			Dispose(false);
		}
		#endregion
		#endregion
	}
}
