using Gsi.Framework;
using Gsi.Framework.Shapes;
using ZalmeFen.Controls.ControlCanvas.Interface;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    /// <summary>
    /// Tooltip for some canvas elements
    /// </summary>
    public class CanvasTooltip : IDisposable
    {
        #region member variables
        /// <summary>
        /// True if tooltip is invalidated
        /// </summary>
        private bool tooltipBitmapInvalidated;

        /// <summary>
        /// Visibility of the tooltip
        /// </summary>
        private bool visible;

        /// <summary>
        /// Tooltip to show
        /// </summary>
        private string tooltipText;

        /// <summary>
        /// Bitmap with tooltip
        /// </summary>
        private Bitmap tooltipBitmap;

        /// <summary>
        /// Object having changeable properties
        /// </summary>
        private IActionReceiver iActionReceiver;

        /// <summary>
        /// Object dispose status.<br/>
        /// True if object is disposed
        /// </summary>
        private bool isDisposed;
        #endregion


        #region properties
        #region Visible
        /// <summary>
        /// Visibility of the tooltip
        /// </summary>
        public bool Visible
        {
            // Visibility only gates Show; it does not invalidate the cached bitmap, so toggling it
            // never forces a redraw.
            get { return visible; }
            set { visible = value; }
        }
        #endregion


        public string Tooltip
        {
            get { return tooltipText; }

            set
            {
                // Setting the same text again keeps the cached bitmap, so callers can assign the
                // tooltip on every mouse move without re-rendering.
                if (tooltipText != value)
                {
                    tooltipText = value;
                    tooltipBitmapInvalidated = true;
                }
            }
        }
        #endregion


        #region constructor
        /// <summary>
        /// Creates instance of CanvasTooltip
        /// </summary>
        public CanvasTooltip()
        {
            // Starts invalidated so the first Show renders; with empty text that render just
            // leaves no bitmap.
            tooltipText = string.Empty;
            tooltipBitmapInvalidated = true;
            visible = true;
        }
        #endregion


        #region local methods
        /// <summary>
        /// Gets GraphicsPath of rounded rectangle
        /// </summary>
        /// <param name="rect">Rectangle</param>
        /// <param name="radius">Rounding corners radius</param>
        /// <returns>GraphicsPath of rounded rectangle</returns>
        private static GraphicsPath GetRoundedRectangle(RectangleF rect, float radius)
        {
            // Width is shortened by the radius, so the path ends radius pixels short of the right
            // edge and its right corners sit further in; with radius 2 on a 100-wide rect the
            // right side is drawn at x = 98.
            float x = rect.Location.X;
            float y = rect.Location.Y;
            float width = rect.Width - radius;
            float height = rect.Height;
            GraphicsPath path = new GraphicsPath();
            path.StartFigure();
            // Corners are traced clockwise from the top edge: top-right arc starts at 270 degrees,
            // bottom-right at 0, bottom-left at 90, top-left at 180, each sweeping 90.
            path.AddLine(x + radius, y, (x + width) - (radius * 2), y);
            path.AddArc((x + width) - (radius * 2), y, radius * 2, radius * 2, 270, 90);
            path.AddLine(x + width, y + radius, x + width, (y + height) - (radius * 2));
            path.AddArc((x + width) - (radius * 2), (y + height) - (radius * 2), radius * 2, radius * 2, 0, 90);
            path.AddLine((x + width) - (radius * 2), y + height, x + radius, y + height);
            path.AddArc(x, (y + height) - (radius * 2), radius * 2, radius * 2, 90, 90);
            path.AddLine(x, (y + height) - (radius * 2), x, y + radius);
            path.AddArc(x, y, radius * 2, radius * 2, 180, 90);
            path.CloseFigure();
            return path;
        }


        /// <summary>
        /// Updates and redraws the tooltip
        /// </summary>
        private void UpdateTooltipBitmap()
        {
            // Disabled tooltips skip rendering entirely and keep the invalidated flag set, so the
            // bitmap is rebuilt once they are enabled again.
            if (!iActionReceiver.Environment.CanvasTooltipInfo.TooltipsEnabled || !tooltipBitmapInvalidated)
            {
                return;
            }

            // Empty or null text means nothing to draw; the old bitmap is released and Show then
            // draws nothing.
            if (string.IsNullOrEmpty(tooltipText))
            {
                if (tooltipBitmap != null)
                {
                    tooltipBitmap.Dispose();
                }

                tooltipBitmap = null;
            }
            else
            {
                // Create temp graphics to measure text size
                Font font = iActionReceiver.Environment.CanvasTooltipInfo.TooltipFont;
                Color colorOuter = GsiColor.GetColor(iActionReceiver.Environment.CanvasTooltipInfo.BackgroundOuterColor);
                Color colorCenter = GsiColor.GetColor(iActionReceiver.Environment.CanvasTooltipInfo.BackgroundCenterColor);
                // A 1x1 bitmap exists only to get a Graphics for measuring; the real bitmap size
                // depends on the result.
                Bitmap tempbmp = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                Graphics tempgraph = Graphics.FromImage(tempbmp);
                var stringFormat = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                // Text wraps at 400 pixels, so long hints grow taller rather than wider than 400.
                SizeF textSize = tempgraph.MeasureString(tooltipText, font, 400, stringFormat);

                // Free temp stuff
                tempgraph.Dispose();
                tempbmp.Dispose();

                // Crate real bitmap to draw
                if (tooltipBitmap != null)
                {
                    tooltipBitmap.Dispose();
                }

                tooltipBitmap = new Bitmap((int)Math.Ceiling(textSize.Width), (int)Math.Ceiling(textSize.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                tempgraph = Graphics.FromImage(tooltipBitmap);
                tempgraph.Clear(Color.Transparent);
                tempgraph.SmoothingMode = SmoothingMode.AntiAlias;
                tempgraph.PixelOffsetMode = PixelOffsetMode.HighQuality;
                tempgraph.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

                // The gradient and rounded box cover the whole bitmap, so the box is exactly as
                // large as the measured text with no margin.
                var tooltipRect = new RectangleF(0, 0, tooltipBitmap.Width, tooltipBitmap.Height);
                // Six boundary points with the two side midpoints coloured like the centre make
                // the colour fade towards the middle band horizontally as well as vertically.
                PointF[] points = new PointF[]
                {
                    new PointF(tooltipRect.X, tooltipRect.Y),
                    new PointF(tooltipRect.X + tooltipRect.Width, tooltipRect.Y),
                    new PointF(tooltipRect.X + tooltipRect.Width, tooltipRect.Y + tooltipRect.Height/2),
                    new PointF(tooltipRect.X + tooltipRect.Width, tooltipRect.Y + tooltipRect.Height),
                    new PointF(tooltipRect.X, tooltipRect.Y + tooltipRect.Height),
                    new PointF(tooltipRect.X, tooltipRect.Y + tooltipRect.Height/2)
                };
                Color[] colors = new Color[]
                {
                    colorOuter,
                    colorOuter,
                    colorCenter,
                    colorOuter,
                    colorOuter,
                    colorCenter
                };

                PathGradientBrush gradientBrush = new PathGradientBrush(points);
                gradientBrush.SurroundColors = colors;
                gradientBrush.CenterColor = colorCenter;
                gradientBrush.CenterPoint = new PointF(tooltipRect.X + tooltipRect.Width / 2, tooltipRect.Y + tooltipRect.Height / 2);
                // Radius 2 keeps the corners small next to typical one-line text heights.
                tempgraph.FillPath(gradientBrush, GetRoundedRectangle(tooltipRect, 2));

                Brush textBrush = new SolidBrush(GsiColor.GetColor(iActionReceiver.Environment.CanvasTooltipInfo.TooltipTextColor));
                tempgraph.DrawString(tooltipText, font, textBrush, tooltipRect, stringFormat);

                // Free temp stuff
                textBrush.Dispose();
                gradientBrush.Dispose();
                tempgraph.Dispose();
            }

            // Cleared only after a successful render, so a failure while drawing leaves the flag
            // set and the next Show retries.
            tooltipBitmapInvalidated = false;
        }
        #endregion


        #region public methods
        /// <summary>
        /// Initializes CanvasTooltip
        /// </summary>
        /// <param name="actReceiver">Canvas where the tooltip is shown</param>
        public void Initialize(IActionReceiver actReceiver)
        {
            iActionReceiver = actReceiver;

            // Any environment change, including tooltip style changes, marks the bitmap stale; the
            // handler is never detached here, so the environment keeps this object reachable.
            actReceiver.Environment.EnvironmentChanged += Environment_EnvironmentChanged;
        }

        /// <summary>
        /// Initializes CanvasTooltip
        /// </summary>
        /// <param name="actReceiver">Canvas where the tooltip is shown</param>
        /// <param name="tooltip">Tooltip to show</param>
        public void Initialize(IActionReceiver actReceiver, string tooltip)
        {
            iActionReceiver = actReceiver;

            actReceiver.Environment.EnvironmentChanged += Environment_EnvironmentChanged;

            // Assigned directly rather than through Tooltip, relying on the flag already being set
            // by the constructor.
            tooltipText = tooltip;
        }


        /// <summary>
        /// Called when environment is changed
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void Environment_EnvironmentChanged(object sender, EventArgs e)
        {
            tooltipBitmapInvalidated = true;
        }

        /// <summary>
        /// Show the bitmap on the canvas
        /// </summary>
        /// <param name="graphics">Canvas</param>
        /// <param name="x">X-coordinate of the upper left corner of the bitmap</param>
        /// <param name="y">Y-coordinate of the upper left corner of the bitmap</param>
        public void Show(IShapeDraw graphics, float x, float y)
        {
            // Both the global switch and this instance's visibility must be on; the bitmap is only
            // rebuilt lazily here, on the paint path.
            if (!iActionReceiver.Environment.CanvasTooltipInfo.TooltipsEnabled || !visible)
            {
                return;
            }

            UpdateTooltipBitmap();

            if (tooltipBitmap == null)
            {
                return;
            }

            graphics.DrawImage(tooltipBitmap, x, y);
        }

        /// <summary>
        /// Show the bitmap on the canvas
        /// </summary>
        /// <param name="graphics">Canvas</param>
        /// <param name="tooltipLocation">Coordinate of the upper left corner of the bitmap</param>
        internal void Show(IShapeDraw graphics, GsiPoint tooltipLocation)
        {
            Show(graphics, tooltipLocation.X, tooltipLocation.Y);
        }
        #endregion


        #region IDisposable
        /// <summary>
        /// Frees all used resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees used resources
        /// </summary>
        /// <param name="disposing">True for disposing</param>
        private void Dispose(bool disposing)
        {
            // Only the managed bitmap is released and only when disposing; from the finalizer the
            // object is just marked disposed.
            if (!this.isDisposed && disposing)
            {
                if (tooltipBitmap != null)
                {
                    tooltipBitmap.Dispose();
                }
            }

            this.isDisposed = true;
        }

        /// <summary>
        /// Free unused memory
        /// </summary>
        ~CanvasTooltip()
        {
            this.Dispose(false);
        }
        #endregion
    }
}
