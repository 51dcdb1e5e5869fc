using System;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    /// <summary>
    /// Specifies options that determine what to draw for a logo shape when the logo shape is so small that it's going to be ignored normally.
    /// </summary>
    [Flags]
    public enum LogoViewOptions
    {
        /// <summary>
        /// Flags may be combined, for example ShowBoundary | ShowCross is 0x3.
        /// </summary>
        None = 0x0,
        ShowBoundary = 0x1,
        ShowCross = 0x2,
        ShowSizeTooLargeMessage = 0x4,
        ShowAllWhenLogoIsSmall = 0x8,
    }
}
