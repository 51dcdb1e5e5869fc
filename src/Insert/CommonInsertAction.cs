/*
 * Lets one object stand in for whichever insert action the InsertingActionFactory builds,
 * forwarding every IAction call to that inner action and re-raising its ActionCompleted as its
 * own. The constructor stores the factory, and the two-argument Initialize then creates,
 * subscribes to and initializes the inner action. That call, or the ShapeInsertAction setter, must
 * come before Draw, AppendToContextMenu, the key and mouse handlers or Terminate, because each of
 * them dereferences the inner action. The one-argument Initialize creates nothing.
 */
using System;
using System.Collections.Generic;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.Factory;

namespace ZalmeFen.Controls.ControlCanvas.Insert
{
    public class CommonInsertAction : IAction
    {
        /// <summary>
        /// Initialize reads the factory through this property, so assigning a new factory after
        /// construction changes which factory builds the next inner action.
        /// </summary>
        public InsertingActionFactory InsertingActionFactory
        {
            get { return insertingActionFactory; }
            set { insertingActionFactory = value; }
        }

        /// <summary>
        /// Null until the two-argument Initialize or the setter assigns it; every forwarding member
        /// below dereferences it without a check.
        /// </summary>
        private IAction shapeInsertAction;
        public IAction ShapeInsertAction
        {
            get { return shapeInsertAction; }
            set { shapeInsertAction = value; }
        }

        private InsertingActionFactory insertingActionFactory;

        #region IAction 멤버
        public event EventHandler<ActionResultEventArgs> ActionCompleted;
        /// <summary>
        /// Passes the inner action's args on unchanged, so TerminationOccurred reaches this
        /// wrapper's subscribers as the inner action set it, with this wrapper as sender.
        /// </summary>
        private void shapeInsertAction_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            if(ActionCompleted != null)
            {
                ActionCompleted(this, args);
            }
        }
        public CommonInsertAction(InsertingActionFactory factory)
        {
            insertingActionFactory = factory;
        }
        public void Draw(IShapeDraw graphics)
        {
            shapeInsertAction.Draw(graphics);
        }

        public void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
        {
            if(menus == null)
            {
                throw new ArgumentNullException("menus");
            }

            shapeInsertAction.AppendToContextMenu(menus);
        }

        /// <summary>
        /// Does nothing, so an action started only through this overload has no inner action to
        /// forward to.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver)
        {
        }

        /// <summary>
        /// Picks the concrete action by insertActionType, and throws NotSupportedException when the
        /// factory returns null for that type.
        /// </summary>
        public void Initialize(IActionReceiver actReceiver, InsertingAction insertActionType)
        {
            if(actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }

            shapeInsertAction = InsertingActionFactory.CreateInsertingAction(insertActionType);

            if(shapeInsertAction == null)
            {
                throw new NotSupportedException("The InsertingActionFactory returned null for " +insertActionType.ToString() +
                         ". This may be due to inserting behavior requested is not yet implemented");
            }

            // The handler is attached before the inner Initialize runs, so a completion raised
            // during initialization is still relayed.
            shapeInsertAction.ActionCompleted += shapeInsertAction_ActionCompleted;
            shapeInsertAction.Initialize(actReceiver);
        }

        /// <summary>
        /// Key and mouse handlers share one pattern: reject a null argument, then forward
        /// unchanged, leaving any Handled flag to the inner action.
        /// </summary>
        public void KeyDown(CanvasKeyEventArgs keyEventArgs)
        {
            if(keyEventArgs == null)
            {
                throw new ArgumentNullException("keyEventArgs");
            }

            shapeInsertAction.KeyDown(keyEventArgs);
        }

        public void KeyUp(CanvasKeyEventArgs keyEventArgs)
        {
            if(keyEventArgs == null)
            {
                throw new ArgumentNullException("keyEventArgs");
            }

            shapeInsertAction.KeyUp(keyEventArgs);
        }

        public void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
            if(mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            shapeInsertAction.MouseDown(mouseEventArgs);
        }

        public void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if(mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            shapeInsertAction.MouseMove(mouseEventArgs);
        }

        public void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
            if(mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            shapeInsertAction.MouseUp(mouseEventArgs);
        }

        public void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
        {
            if(mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            shapeInsertAction.MouseWheel(mouseEventArgs);
        }

        /// <summary>
        /// The inner actions in these files raise ActionCompleted with the termination flag from
        /// their own Terminate, and that event reaches this wrapper's subscribers through the relay
        /// above.
        /// </summary>
        public void Terminate()
        {
            shapeInsertAction.Terminate();
        }
        #endregion
    }
}
