/*
 * Chooses whether nudge steps are measured in real units or pixels.
 */
namespace ZalmeFen.Controls.ControlCanvas.Model
{
    public enum NudgeMode
    {
        Real,
        Pixel
    }
}
