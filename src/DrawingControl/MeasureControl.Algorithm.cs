using SemiconductorVisionAlgorithm.SemiCalib;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    internal partial class MeasureControl
    {
        /// <summary>
        /// Reports a measured value of the given item kind to the vision algorithm.
        /// </summary>
        private void character_for_algorithm(DrawingReportItem item, string value)
        {
            CalibManager.Instance.character_for_algorithm(item.ToString(), value);
        }
    }
}
