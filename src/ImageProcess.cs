using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace ZalmeFen.Controls.ControlCanvas
{
    /// <summary>
    /// Picture helpers shared by the WPF canvas wrapper and the design panel.
    /// </summary>
    public static class ImageProcess
    {
        /// <summary>
        /// Loads the picture at path as a 32-bit ARGB bitmap, scaled down (keeping its aspect) so
        /// neither side exceeds maxSize; a smaller picture keeps its size.
        /// </summary>
        public static Bitmap GetBitmap(string path, int maxSize)
        {
            using (var source = Image.FromFile(path))
            {
                var scale = Math.Min(1.0, (double)maxSize / Math.Max(source.Width, source.Height));
                var bitmap = new Bitmap((int)Math.Round(source.Width * scale), (int)Math.Round(source.Height * scale), PixelFormat.Format32bppArgb);
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(source, 0, 0, bitmap.Width, bitmap.Height);
                }
                return bitmap;
            }
        }

        /// <summary>
        /// Copies length bytes from src to dest (the order of the Win32 CopyMemory).
        /// </summary>
        public static unsafe void CopyMemory(IntPtr dest, IntPtr src, int length)
        {
            Buffer.MemoryCopy(src.ToPointer(), dest.ToPointer(), length, length);
        }
    }
}
