using System.Windows.Controls;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    /// <summary>
    /// Drag preview of a report item; it keeps the item's box as it was when the drag started.
    /// </summary>
    public class ReportItemImageControl : Image
    {
        public IReportItemControl ReportItem { get; set; }
        public string ReportItemName { get; set; }
        public double ItemLeft { get; set; }
        public double ItemTop { get; set; }
        public double ItemWidth { get; set; }
        public double ItemHeight { get; set; }
    }

    /// <summary>
    /// Offset of a dragged item's parent, added to the preview position.
    /// </summary>
    public class ReportItemLocationInfo
    {
        public double ItemLeft { get; set; }
        public double ItemTop { get; set; }
    }
}
