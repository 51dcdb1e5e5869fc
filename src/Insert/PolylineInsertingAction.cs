/*
 * Builds a polyline from vertices picked one at a time, each through a fresh PointGettingAction.
 * When a point action completes, it is removed and its point is appended unless it matches the
 * last vertex in X and Y. A new point action is then anchored on the last vertex, given every
 * vertex as an end-point snap, initialized and pushed. Draw previews the fixed segments plus a
 * rubber-band segment to the current acquired point. Enter or Escape, or the End Polyline menu
 * item, finish an open polyline, while Close finishes a closed one. Each finish adds the shape
 * between undo-token calls, selects it and raises ActionCompleted; Terminate raises it with the
 * termination flag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Gsi.Framework.Factory;
using Gsi.Framework.Shapes;
using Gsi.Framework.UndoRedo;

using ZalmeFen.Controls.ControlCanvas.GettingAction;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;

namespace ZalmeFen.Controls.ControlCanvas.Insert
{
    public class PolylineInsertingAction : IAction
    {
        /// <summary>
        /// None is the starting state and is set again by a key finish; NextPoint lasts while
        /// vertices are collected, and a menu finish sets Finished.
        /// </summary>
        private enum PolylineInsertingState
        {
            None,
            NextPoint,
            LastPoint,
            Finished,
        };

        /// <summary>
        /// Terminate and the End menu handler cancel the point action only while this is NextPoint.
        /// </summary>
        private PolylineInsertingState  currentState;
        /// <summary>
        /// Replaced after every accepted vertex; at most one point action from this class is on the
        /// receiver at a time.
        /// </summary>
        private PointGettingAction      nextPointGetting;
        private IActionReceiver         iActionReceiver;
        /// <summary>
        /// Vertices accepted so far, with no two consecutive ones equal in X and Y; this list is
        /// handed to the finished polyline as its Vertices.
        /// </summary>
        private List<GsiPoint>          points;

        /// <summary>
        /// Created once by AppendToContextMenu and reused on later menu requests.
        /// </summary>
        private ContextMenuItemInfo     mnuPolylineEnd;
        private ContextMenuItemInfo     mnuPolylineClose;

        public event EventHandler<ActionResultEventArgs> ActionCompleted;

        public PolylineInsertingAction()
        {
            currentState    = PolylineInsertingState.None;
            points          = new List<GsiPoint>();
        }

        #region ContextMenu Event Handlers

        /// <summary>
        /// Needs more than two vertices (three points give a triangle); with fewer, nothing
        /// happens. Unlike End, it does not check currentState before cancelling the point action.
        /// </summary>
        void mnuPolylineClose_Click(object sender, EventArgs e)
        {
            if(points.Count > 2)
            {
                nextPointGetting.Terminate();

                GsiPolyline newPolyline = ShapeFactory.CreateShape(GsiShapeType.Polyline) as GsiPolyline;
                newPolyline.Color = iActionReceiver.Environment.InsertingShapeColor;
                newPolyline.Vertices = points;
                // Marks the polyline as closed, joining the last vertex back to the first.
                newPolyline.Closed = true;

                ActionToken token = iActionReceiver.UndoRedoStack.IssueNewToken(iActionReceiver.CanvasId, "Polyline Insert");
                iActionReceiver.AddNewShapes(newPolyline);
                iActionReceiver.UndoRedoStack.ReturnToken(token);

                iActionReceiver.ClearSelectedShapes();
                iActionReceiver.AddToSelectedShapes(newPolyline);
                iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);


                if(ActionCompleted != null)
                {
                    ActionCompleted(this, new ActionResultEventArgs());
                }
                currentState = PolylineInsertingState.Finished;
            }
        }

        /// <summary>
        /// Runs only in NextPoint; with more than one vertex a shape is added. With zero or one
        /// vertex, the point action is still cancelled, ActionCompleted is still raised and the
        /// state still becomes Finished, but no shape is created.
        /// </summary>
        void mnuPolylineEnd_Click(object sender, EventArgs e)
        {
            if(currentState == PolylineInsertingState.NextPoint)
            {
                nextPointGetting.Terminate();

                if(points.Count > 1)
                {
                    GsiPolyline newPolyline = ShapeFactory.CreateShape(GsiShapeType.Polyline) as GsiPolyline;
                    newPolyline.Color = iActionReceiver.Environment.InsertingShapeColor;
                    newPolyline.Vertices = points;

                    ActionToken token = iActionReceiver.UndoRedoStack.IssueNewToken(iActionReceiver.CanvasId, "Polyline Insert");
                    iActionReceiver.AddNewShapes(newPolyline);
                    iActionReceiver.UndoRedoStack.ReturnToken(token);

                    iActionReceiver.ClearSelectedShapes();
                    iActionReceiver.AddToSelectedShapes(newPolyline);
                    iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);
                }

                if(ActionCompleted != null)
                {
                    ActionCompleted(this, new ActionResultEventArgs());
                }
                currentState = PolylineInsertingState.Finished;
            }
        }

        #endregion

        #region Methods related to IAction Implementation

        /// <summary>
        /// Removes the finished point action before anything else; a cancelled one ends the chain
        /// here without a replacement.
        /// </summary>
        void nextPointGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            iActionReceiver.RemoveAction(nextPointGetting);
            if(args.TerminationOccurred)
            {
                return;
            }

            //if the new point is not the same as previous point
            if(points.Count > 0)
            {
                // Suppresses duplicates: with vertices (0,0),(5,0), a second pick at (5,0) adds
                // nothing, yet a new point action is still started below.
                if(!points[points.Count-1].EqualXY(nextPointGetting.AcquiredPoint))
                {
                    points.Add(nextPointGetting.AcquiredPoint.Clone2D());
                }
            }
            else
            {
                points.Add(nextPointGetting.AcquiredPoint.Clone2D());
            }

            //generate a new pointgetting action to get the next point as the polyline node
            nextPointGetting = iActionReceiver.CreatePointGettingAction();
            nextPointGetting.Tooltip = iActionReceiver.GetLocalizeString("PolylineNextNodeTooltip");
            nextPointGetting.ActionCompleted +=nextPointGetting_ActionCompleted;


            // The single anchor is the last vertex, which the next pick is measured from.
            List<GsiPoint> anchorList = new List<GsiPoint>();
            anchorList.Add(points[points.Count-1].Clone());

            List<ObjectSnapPoint> objSnapPointList = new List<ObjectSnapPoint>();

            // A temporary polyline over cloned vertices serves as the owner of the snap points,
            // and every vertex becomes an EndPoint snap, so three vertices give three snap
            // targets.
            GsiPolyline tmpPolyLine = ShapeFactory.CreateShape(GsiShapeType.Polyline) as GsiPolyline;
            tmpPolyLine.Vertices.AddRange(Gsi.Framework.Util.PointUtil.CreateClone(points));
            for(int i=0; i<points.Count; i++)
            {
                objSnapPointList.Add(new ObjectSnapPoint(points[i].Clone(), tmpPolyLine,ObjectSnappingTypes.EndPoint));
            }
            nextPointGetting.Initialize(iActionReceiver, anchorList, objSnapPointList);

            //잡고 있는 마지막 점으로 초기 위치 초기화
            nextPointGetting.AcquiredPoint.Copy(points[points.Count-1]);
            // The new action is pushed only after its Initialize and start position are set.
            iActionReceiver.PushAction(nextPointGetting);
        }
        #endregion

        #region  IAction 구현
        /// <summary>
        /// Dynamic Drawing method
        /// </summary>
        public void Draw(IShapeDraw graphics)
        {
            // Draws nothing before the first vertex; with n vertices it draws n-1 fixed segments
            // plus one to the acquired point, so three vertices give three lines.
            if(nextPointGetting != null && points.Count > 0)
            {
                graphics.SetDrawingColor(iActionReceiver.Environment.InsertingShapeColor);
                for(int i=0; i<(points.Count-1); i++)
                {
                    graphics.DrawLine(points[i].X, points[i].Y, points[i+1].X, points[i+1].Y);
                }

                graphics.DrawLine(points[points.Count-1].X, points[points.Count-1].Y, nextPointGetting.AcquiredPoint.X, nextPointGetting.AcquiredPoint.Y);
            }
        }
        /// <summary>
        /// Close is offered above two vertices and End above one, so with exactly two only End
        /// appears.
        /// </summary>
        public void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
        {
            if(menus == null)
            {
                throw new ArgumentNullException("menus");
            }

            if(mnuPolylineEnd == null)
            {
                mnuPolylineEnd = new ContextMenuItemInfo("PolylineInserting_EndPolyline",
                    "End Polyline", mnuPolylineEnd_Click);
            }
            if(mnuPolylineClose == null)
            {
                mnuPolylineClose = new ContextMenuItemInfo("PolylineInserting_Close",
                     "Close", mnuPolylineClose_Click);
            }

            if(points.Count > 2)
            {
                menus.Add(mnuPolylineClose);
            }
            if(points.Count > 1)
            {
                menus.Add(mnuPolylineEnd);
            }
        }
        /// <summary>
        /// The first point action gets the start-point tooltip and no anchors or snaps; it is
        /// initialized and pushed before the handler is attached, and the state then moves to
        /// NextPoint.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver)
        {
            if(actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }

            iActionReceiver = actReceiver;

            nextPointGetting = iActionReceiver.CreatePointGettingAction();
            nextPointGetting.Tooltip = iActionReceiver.GetLocalizeString("PolylineStartPointTooltip");
            nextPointGetting.Initialize(actReceiver);
            iActionReceiver.PushAction(nextPointGetting);

            nextPointGetting.ActionCompleted += nextPointGetting_ActionCompleted;
            currentState = PolylineInsertingState.NextPoint;
        }
        /// <summary>
        /// Only Escape and Return act. With at least two vertices they finish an open polyline;
        /// with fewer they cancel through Terminate. Either way the key is marked handled.
        /// </summary>
        public void KeyDown(CanvasKeyEventArgs keyEventArgs)
        {
            if(keyEventArgs == null)
            {
                throw new ArgumentNullException("keyEventArgs");
            }

            if (keyEventArgs.KeyCode != Keys.Escape && keyEventArgs.KeyCode != Keys.Return)
                return;

            if (points.Count > 1)
            {                
                if (currentState == PolylineInsertingState.NextPoint)
                {
                    nextPointGetting.Terminate();
                }

                // Setting None keeps a later Terminate from cancelling the point action a second
                // time.
                currentState = PolylineInsertingState.None;

                GsiPolyline newPolyline = ShapeFactory.CreateShape(GsiShapeType.Polyline) as GsiPolyline;
                // Unlike the menu paths, no Color is assigned to the polyline here.
                newPolyline.Vertices = points;

                ActionToken token = iActionReceiver.UndoRedoStack.IssueNewToken(iActionReceiver.CanvasId, "Polyline Insert");
                iActionReceiver.AddNewShapes(newPolyline);
                iActionReceiver.UndoRedoStack.ReturnToken(token);

                iActionReceiver.ClearSelectedShapes();
                iActionReceiver.AddToSelectedShapes(newPolyline);
                iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);


                if(ActionCompleted != null)
                {
                    ActionCompleted(this, new ActionResultEventArgs());
                }
                keyEventArgs.Handled = true;
            }
            else
            {
                Terminate();
                keyEventArgs.Handled = true;
            }
        }

        /// <summary>
        /// Every key release is marked handled, whichever key it is.
        /// </summary>
        public void KeyUp(CanvasKeyEventArgs keyEventArgs)
        {
            if(keyEventArgs == null)
            {
                throw new ArgumentNullException("keyEventArgs");
            }

            keyEventArgs.Handled = true;
        }
        public void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
            if(mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            // Only left-button presses are claimed; vertices themselves arrive through the point
            // actions.
            if(mouseEventArgs.Button != MouseButtons.Left)
            {
                return;
            }

            mouseEventArgs.Handled = true;
        }

        public void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if(mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            // Each move repaints the action layers so the rubber-band segment follows the acquired
            // point.
            iActionReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
            mouseEventArgs.Handled = true;
        }
        public void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
            if(mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            // Releases of any button are marked handled.
            mouseEventArgs.Handled = true;
        }

        public void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
        {

        }

        /// <summary>
        /// After a key or menu finish the state is no longer NextPoint, so Terminate then only
        /// reports the termination flag and repaints the action layers.
        /// </summary>
        public void Terminate()
        {
           if(currentState == PolylineInsertingState.NextPoint)
           {
               nextPointGetting.Terminate();
           }

            if(ActionCompleted != null)
            {
                ActionCompleted(this,new ActionResultEventArgs(true));
            }
            iActionReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
        }
        #endregion
    }
}
