// Stand-in for SemiconductorVisionAlgorithm, the calibration library of an outside camera system that
// can't be had here. It holds only the members the canvas calls: every camera reports as uncalibrated
// (one unit per pixel), and WriteImage saves the camera buffer as an 8-bit grey bitmap.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace SemiconductorVisionAlgorithm
{
    public class SemiParams
    {
        /// <summary>
        /// A camera image: Height rows of Width bytes (Type "byte") starting at Buffer.
        /// </summary>
        public class Camera
        {
            public Camera(int height, int width, string type, IntPtr buffer)
            {
                Height = height;
                Width = width;
                Buffer = buffer;
            }

            public int Height { get; }
            public int Width { get; }
            public IntPtr Buffer { get; }
        }
    }
}

namespace SemiconductorVisionAlgorithm.SemiCalib
{
    public class CalibManager
    {
        public static CalibManager Instance { get; } = new CalibManager();

        /// <summary>
        /// Size of one image pixel for the camera; with no calibration data it is one unit.
        /// </summary>
        public void get_pixel_scale(string cameraId, int index, ref double scaleX, ref double scaleY)
        {
            scaleX = 1.0;
            scaleY = 1.0;
        }

        /// <summary>
        /// Takes a measured value for the vision algorithm; the stand-in has no algorithm to feed.
        /// </summary>
        public void character_for_algorithm(string item, string value)
        {
        }

        /// <summary>
        /// Writes the 8-bit grey camera buffer to fileName as a bitmap (.bmp).
        /// </summary>
        public void WriteImage(SemiParams.Camera image, string fileName)
        {
            using (var bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format8bppIndexed))
            {
                var palette = bitmap.Palette;
                for (var k = 0; k < 256; k++)
                {
                    palette.Entries[k] = Color.FromArgb(k, k, k);
                }
                bitmap.Palette = palette;
                var data = bitmap.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                var row = new byte[image.Width];
                for (var y = 0; y < image.Height; y++)
                {
                    Marshal.Copy(image.Buffer + y * image.Width, row, 0, image.Width);
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, image.Width);
                }
                bitmap.UnlockBits(data);
                bitmap.Save(fileName, ImageFormat.Bmp);
            }
        }
    }
}
