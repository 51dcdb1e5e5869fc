/*
 * Names the cursor shapes the canvas can show during interaction.
 */
namespace ZalmeFen.Controls.ControlCanvas.Model
{
    public enum CanvasCursorType
    {
        Inserting,
        Selecting,
        Panning,
        Moving,
        SizeNS,
        SizeEW,
        OpenHand,
        ClosedHand
    }
}
