/*
 * Tracks a rubber-band selection rectangle between a fixed first corner and a second corner that
 * follows the pointer while the left button is held. The drag direction chooses the mode: left to
 * right selects only shapes fully inside, and right to left also takes shapes that cross the
 * window. Draw renders the two modes with solid or dashed borders in their own environment
 * colours. On left release the final corner is stored and ActionCompleted is raised. The action
 * itself selects nothing and leaves WindowPoint1, WindowPoint2 and SelectOnlyInsideShapes for
 * whoever handles completion.
 */
using Gsi.Framework.Shapes;
using Gsi.Framework.Util;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZalmeFen.Controls.ControlCanvas.Operation
{
    public class SelectionWindowAction : IAction
    {
        public event EventHandler<ActionResultEventArgs> ActionCompleted;

        public GsiPoint WindowPoint2
        {
            get
            {
                return point2;
            }
            set
            {
                point2 = value;
            }
        }

        /// <summary>
        /// Both corners start as a new GsiPoint; point1 changes only through WindowPoint1, while
        /// point2 follows the pointer.
        /// </summary>
        private GsiPoint point1, point2;
        private IActionReceiver iActReceiver;

        private bool selectOnlyInsideShapes;

        public GsiPoint WindowPoint1
        {
            get
            {
                return point1;
            }
            set
            {
                point1 = value;
            }
        }

        public bool SelectOnlyInsideShapes
        {
            get { return selectOnlyInsideShapes; }
        }

        public SelectionWindowAction()
        {
            point1 = new GsiPoint();
            point2 = new GsiPoint();
        }

        private bool IsOnlySelectInsideShapes()
        {
            bool selectInsideOnly = false;
            // The mode comes from the direction from the first to the second corner, normalized to
            // minus pi to pi. It is inside-only when the angle lies strictly between minus and
            // plus pi/2, that is when the second corner lies to the right. From (0,0) to (10,5)
            // the angle is about 0.46, giving inside-only. To (-10,5) it is about 2.68, giving
            // crossing.
            float angle = MathUtil.GetAngleInMinusPIToPlusPI(PointUtil.DirectionAngleTo(point1.X, point1.Y, point2.X, point2.Y));

            if (angle > -Math.PI / 2 && angle < Math.PI / 2)
            {
                selectInsideOnly = true;
            }

            return selectInsideOnly;
        }

        #region IAction Members

        public void Draw(IShapeDraw graphics)
        {
            float rectX1, rectX2;
            // Corners are ordered so the rectangle is passed minimum first, whichever way the
            // window was dragged.
            if (point1.X < point2.X)
            {
                rectX1 = point1.X;
                rectX2 = point2.X;
            }
            else
            {
                rectX1 = point2.X;
                rectX2 = point1.X;
            }

            float rectY1, rectY2;
            if (point1.Y < point2.Y)
            {
                rectY1 = point1.Y;
                rectY2 = point2.Y;
            }
            else
            {
                rectY1 = point2.Y;
                rectY2 = point1.Y;
            }

            if (selectOnlyInsideShapes)
            {
                graphics.DrawNonDashedRectangle(rectX1, rectY1, rectX2, rectY2, iActReceiver.Environment.SelectionWindowBorderColorInsideShapes, iActReceiver.Environment.SelectionWindowBackgroundColorInsideShapes);
            }
            else
            {
                graphics.DrawDashedRectangle(rectX1, rectY1, rectX2, rectY2, iActReceiver.Environment.SelectionWindowBorderColorCrossesOrInsideShapes, iActReceiver.Environment.SelectionWindowBackgroundColorCrossesOrInsideShapes);
            }
        }

        public void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
        {
        }

        public void Initialize(IActionReceiver actReceiver)
        {
            if (actReceiver == null)
                throw new ArgumentNullException("actReceiver");

            iActReceiver = actReceiver;
        }

        public void KeyDown(CanvasKeyEventArgs keyEventArgs)
        {
        }

        public void KeyUp(CanvasKeyEventArgs keyEventArgs)
        {
        }

        public void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
                throw new ArgumentNullException("mouseEventArgs");

            if(mouseEventArgs.Button == MouseButtons.Left)
            {
                mouseEventArgs.Handled = true;
            }
        }

        public void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
                throw new ArgumentNullException("mouseEventArgs");

            if (mouseEventArgs.Button == MouseButtons.Left)
            {
                // The mode is decided before the new pointer position is copied in, so it reflects
                // the second corner from the previous move.
                selectOnlyInsideShapes = IsOnlySelectInsideShapes();

                point2.Copy(mouseEventArgs.X, mouseEventArgs.Y);

                iActReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
            }
        }

        public void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
                throw new ArgumentNullException("mouseEventArgs");

            if (mouseEventArgs.Button == MouseButtons.Left)
            {
                // The release position is stored before ActionCompleted so handlers read the final
                // corner.
                point2.Copy(mouseEventArgs.X, mouseEventArgs.Y);

                if (ActionCompleted != null)
                {
                    ActionCompleted(this, new ActionResultEventArgs());
                }
            }
        }

        public void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
        {
        }

        public void Terminate()
        {
            // Terminate only reports termination; the corners keep their last values.
            if (ActionCompleted != null)
            {
                ActionCompleted(this, new ActionResultEventArgs(terminated:true));
            }
        }

        #endregion IAction Members
    }
}
