using System;

using Gsi.Framework.Factory;
using Gsi.Framework.Shapes;
using Gsi.Framework.Shapes.Manipulator;
using Gsi.Framework.UndoRedo;
using Gsi.Framework.Util;

using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.GettingAction;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;

namespace ZalmeFen.Controls.ControlCanvas.Insert
{
    /// <summary>
    /// Diameter 2Pt Circle 도형 생성을 담당하는 액션 클래스이다.
    /// 사용자로부터 Diameter로 지정될 포인트를 Skeleton showing과 함께 입력을 받는다.
    /// </summary>
    public class Circle2PtInsertingAction : IAction
    {
        #region enumerations...

        /// <summary>
        /// 2pt Circle 을 생성하기 위해 필요한 2개의 포인트들에 대한 enum
        /// </summary>
        private enum Circle2PtInsertingState
        {
            /// <summary>
            /// None means there is no active point step, so Terminate and Escape have nothing to
            /// end.
            /// </summary>
            None,
            StartPoint = 1,
            EndPoint   = 2
        }

        #endregion
        
        #region fields..

        private PointGettingAction startPointGetting;
        private PointGettingAction endPointGetting;
        private IActionReceiver iActionReceiver;

        private Circle2PtInsertingState currentState;

        #endregion

        #region events..

        public event EventHandler<ActionResultEventArgs> ActionCompleted;

        #endregion

        #region functions..

        /// <summary>
        /// Circle 지름의 첫번째 점을 입력받는 PointGetting 의 액션이 완료됐을때 실행될 함수이다.
        /// </summary>
        private void startPointGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            // The finished step is removed even when it was cancelled, so no stale action stays on
            // the receiver.
            iActionReceiver.RemoveAction(startPointGetting);
            if (args.TerminationOccurred)
            {
                return;
            }

            endPointGetting = iActionReceiver.CreatePointGettingAction();
            endPointGetting.Tooltip = iActionReceiver.GetLocalizeString("CircleDiameterSecondPointTooltip");
            iActionReceiver.PushAction(endPointGetting);

            endPointGetting.Initialize(iActionReceiver);
            // The second point starts at the first point, so the preview starts as a zero-size
            // circle.
            endPointGetting.AcquiredPoint = startPointGetting.AcquiredPoint.Clone2D();
            endPointGetting.ActionCompleted +=
                new EventHandler<ActionResultEventArgs>(endPointGetting_ActionCompleted);

            currentState = Circle2PtInsertingState.EndPoint;                   
            
        }

        /// <summary>
        /// Circle 지름의 두번째 점을 입력받는 PointGetting 의
        /// 액션이 완료됐을때 실행될 함수이다.
        /// </summary>
        private void endPointGetting_ActionCompleted(object sender, ActionResultEventArgs args)
        {
            iActionReceiver.RemoveAction(endPointGetting);
            if (args.TerminationOccurred)
            {
                return;
            }
            
            // endPoint를 clone시 endPointGetting의 MousePoint와 startPointGetting의 MousePoint가
            // 동일한 값을 가지고 Insertig Action이 종료된다.
            // 이로 인해 Radius = 0의 값으로 Circle Shape이 생성되는 경우가 발생한다.
            // 이와 같은 경우 PointGetting을 다시 수행하도록 한다.

            if (!startPointGetting.AcquiredPoint.EqualXY(endPointGetting.AcquiredPoint))
            {
                #region Insert Circle Shape..
                GsiPoint center = startPointGetting.AcquiredPoint;
                GsiPoint mouseIn = endPointGetting.AcquiredPoint;

                GsiEllipticalArc circle = (GsiEllipticalArc)ShapeFactory.CreateShape(GsiShapeType.Arc);

                // The two points are the ends of a diameter. For example, (0,0) and (4,0) give
                // centre (2,0) and radius 2.
                circle.CenterPoint = PointUtil.MidPoint(center, mouseIn);
                circle.MajorLength = PointUtil.Distance(center.X, center.Y, mouseIn.X, mouseIn.Y) / 2;
                circle.RatioMinorMajor = 1.0f;
                // A sweep of exactly 2π makes a full circle, which stays inside the range that
                // IsNotSupportedShape accepts.
                circle.SweepAngle = (float)Math.PI * 2;
                circle.AxisAngle = 0;
                circle.StartAngle = 0;

                circle.Color = iActionReceiver.Environment.InsertingShapeColor;

                circle.Manipulator = ShapeFactory.GetManipulator(GsiManipulatorType.EllipticalArc);

                #endregion

                #region Commit inserted shape..
                // 도형 추가를 하나의 undo/redo 토큰 안에서 수행한다.

                ActionToken token = iActionReceiver.UndoRedoStack.IssueNewToken(iActionReceiver.CanvasId, "Circle Insert");

                iActionReceiver.AddNewShapes(circle);

                iActionReceiver.UndoRedoStack.ReturnToken(token);

                #endregion Commit inserted shape..

                currentState = Circle2PtInsertingState.None;

                iActionReceiver.InvalidateView(InvalidateViewLevels.ShapeLayers);

                // The new circle becomes the only selected shape.
                iActionReceiver.ClearSelectedShapes();
                iActionReceiver.AddToSelectedShapes(circle);
                if (ActionCompleted != null)
                {
                    ActionCompleted(this, new ActionResultEventArgs());
                }
            }
            else
            {
                // This repeats the second-point setup from startPointGetting_ActionCompleted, and
                // the two copies must be kept alike.
                endPointGetting = iActionReceiver.CreatePointGettingAction();
                endPointGetting.Tooltip = iActionReceiver.GetLocalizeString("CircleDiameterSecondPointTooltip");
                iActionReceiver.PushAction(endPointGetting);

                endPointGetting.Initialize(iActionReceiver);
                endPointGetting.AcquiredPoint = startPointGetting.AcquiredPoint.Clone2D();
                endPointGetting.ActionCompleted +=
                    new EventHandler<ActionResultEventArgs>(endPointGetting_ActionCompleted);

                currentState = Circle2PtInsertingState.EndPoint;                   
            }
            
        }

        #endregion

        /// <summary>
        /// Circle2PtInsertingAction 클래스 생성자
        /// </summary>
        public Circle2PtInsertingAction()
        {
            currentState = Circle2PtInsertingState.None;
        }

        /// <summary>
        /// Skeleton showing을 위한 Xor 드로잉을 담당하는 함수이다.
        /// </summary>
        /// <param name="graphics">Skeleton showing을 위한 IShapeDraw 인스턴스</param>
        public void Draw(IShapeDraw graphics)
        {
            // The preview is drawn only once the second step exists, so it never appears while the
            // first point is being taken.
            if (startPointGetting != null && endPointGetting != null)
            {
                GsiPoint center = startPointGetting.AcquiredPoint;
                GsiPoint mouseIn = endPointGetting.AcquiredPoint;

                graphics.SetDrawingColor(iActionReceiver.Environment.InsertingShapeColor);

                graphics.DrawEllipticalArc((center.X + mouseIn.X) * 0.5f, (center.Y + mouseIn.Y) * 0.5f, PointUtil.Distance(center.X, center.Y, mouseIn.X, mouseIn.Y) * 0.5f, 1.0f, 0, 0, (float)Math.PI * 2f);
                graphics.DrawLine(center, mouseIn);
            }
        }

        /// <summary>
        /// UI에 컨텍스트 메뉴를 추가하기 위한 함수이다.
        /// 현재 버전에서는 Context Menu Interface의 Append 메소드로의 구현이 필요하지 않아 비워두었다.
        /// </summary>
        /// <param name="menus">추가될 메뉴 목록</param>
        public void AppendToContextMenu(System.Collections.Generic.IList<Model.ContextMenuItemInfo> menus) { }

        
        /// <summary>
        /// Circle2PtInsertingAction 초기화 함수
        /// </summary>
        /// <param name="actReceiver">IActionReceiver 인터페이스</param>
        /// <exception cref="System.ArgumentNullException">actReceiver 인자의 값이 null 일때</exception>
        public void Initialize(IActionReceiver actReceiver)
        {
            if (actReceiver == null)
            {
                throw new ArgumentNullException("actReceiver");
            }

            iActionReceiver = actReceiver;

            startPointGetting = iActionReceiver.CreatePointGettingAction();
            startPointGetting.Tooltip = iActionReceiver.GetLocalizeString("CircleDiameterFirstPointTooltip");
            // The step is pushed before Initialize and before the handler is attached, and the
            // same order is used for the second point.
            iActionReceiver.PushAction(startPointGetting);

            startPointGetting.Initialize(iActionReceiver);
            startPointGetting.ActionCompleted +=
                new EventHandler<ActionResultEventArgs>(startPointGetting_ActionCompleted);

            currentState = Circle2PtInsertingState.StartPoint;
        }

        /// <summary>
        /// 키보드가 눌릴 수 있을 때 메시지에 응답하는 메소드이다.
        /// </summary>
        /// <param name="keyEventArgs">키보드 입력값에 대한 인자</param>
        /// <exception cref="System.ArgumentNullException">keyEventArgs 인자의 값이 null 일때</exception>
        public void KeyDown(CanvasKeyEventArgs keyEventArgs)
        {
            if (keyEventArgs == null)
            {
                throw new ArgumentNullException("keyEventArgs");
            }

            if (keyEventArgs.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                if (currentState == Circle2PtInsertingState.StartPoint)
                {
                    startPointGetting.Terminate();
                }
                else if (currentState == Circle2PtInsertingState.EndPoint)
                {
                     endPointGetting.Terminate();
                }
                // Unlike Terminate, this raises the event without a null check, so it throws when
                // no handler is attached.
                ActionCompleted(this, new ActionResultEventArgs(true));

                iActionReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);

                keyEventArgs.Handled = true;
            }            
        }

        /// <summary>
        /// 키보드가 눌린 상태에서 놓을 때 메시지에 응답하는 메소드이다.
        /// </summary>
        /// <param name="keyEventArgs">키보드 입력값에 대한 인자</param>
        /// <exception cref="System.ArgumentNullException">keyEventArgs 인자의 값이 null 일때</exception>
        public void KeyUp(CanvasKeyEventArgs keyEventArgs)
        {
            if (keyEventArgs == null)
            {
                throw new ArgumentNullException("keyEventArgs");
            }

            keyEventArgs.Handled = true;                  
        }

        /// <summary>
        /// 사용자가 마우스 버튼을 눌렀을 때 메시지에 응답하는 메소드이다. 
        /// </summary>
        /// <param name="mouseEventArgs">마우스 입력값에 대한 인자</param>
        /// <exception cref="System.ArgumentNullException">mouseEventArgs 인자의 값이 null 일때</exception>
        public void MouseDown(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            if (mouseEventArgs.Button == System.Windows.Forms.MouseButtons.Left)
            {
                mouseEventArgs.Handled = true;
            }                        
        }

        /// <summary>
        /// 사용자가 마우스를 움직일 때 메시지에 응답하는 메소드이다.
        /// </summary>
        /// <param name="mouseEventArgs">마우스 입력값에 대한 인자</param>
        /// <exception cref="System.ArgumentNullException">mouseEventArgs 인자의 값이 null 일때</exception>
        public void MouseMove(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            iActionReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);

            mouseEventArgs.Handled = true;
        }

        /// <summary>
        /// 사용자가 마우스 버튼을 놓았을 때 메시지에 응답하는 메소드이다.
        /// </summary>
        /// <param name="mouseEventArgs">마우스 입력값에 대한 인자</param>
        /// <exception cref="System.ArgumentNullException">mouseEventArgs 인자의 값이 null 일때</exception>
        public void MouseUp(CanvasMouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs == null)
            {
                throw new ArgumentNullException("mouseEventArgs");
            }

            mouseEventArgs.Handled = true;
        }

        /// <summary>
        /// 마우스 휠을 움직일 때 응답하는 메소드이다.
        /// </summary>
        /// <param name="mouseEventArgs">마우스 휠 입력값</param>
        public void MouseWheel(CanvasMouseEventArgs mouseEventArgs) { }

        /// <summary>
        /// Circle2PtInsertingAction를 실행 종료시킨다.
        /// </summary>
        public void Terminate()
        {
            // Only the step that is currently active is terminated; in the None state nothing is
            // terminated, but completion is still reported.
            if (currentState == Circle2PtInsertingState.StartPoint)
            {
                startPointGetting.Terminate();
            }
            else if (currentState == Circle2PtInsertingState.EndPoint)
            {
                endPointGetting.Terminate();
            }
            if (ActionCompleted != null)
            {
                ActionCompleted(this, new ActionResultEventArgs(true));    
            }
            iActionReceiver.InvalidateView(InvalidateViewLevels.ActionLayers);
        }
    }
}
