using Gsi.Framework.Shapes;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    /// <summary>
    /// Carries either a clicked point or a cross window, together with the selection method to use
    /// when no shape is near the click.
    /// </summary>
    public class SelectionMethodInfo
    {
        #region properties..

        /// <summary>
        /// Point Get 하는 경우
        /// </summary>
        private GsiPoint clickedPoint;

        /// <summary>
        /// Point Get 하는 경우
        /// </summary>
        public GsiPoint ClickedPoint
        {
            get { return clickedPoint; }
            set { clickedPoint = value; }
        }

        /// <summary>
        /// Rectangle Get 하는 경우
        /// </summary>
        private GsiRectangle crossWindow;

        /// <summary>
        /// Rectangle Get 하는 경우
        /// </summary>
        public GsiRectangle CrossWindow
        {
            get { return crossWindow; }
            set { crossWindow = value; }
        }

        /// <summary>
        /// Clicking 한 경우 마우스 포인트 근방에 형상이 없는 경우 selection method
        /// </summary>
        private SelectionMethods selectedMethod;

        /// <summary>
        /// Clicking 한 경우 마우스 포인트 근방에 형상이 없는 경우 selection method
        /// </summary>
        public SelectionMethods SelectedMethod
        {
            get { return selectedMethod; }
            set { selectedMethod = value; }
        }
                

        #endregion
    }
}
