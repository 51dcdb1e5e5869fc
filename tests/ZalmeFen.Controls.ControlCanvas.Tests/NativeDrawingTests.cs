/*
 * Creates an OpenGL context on a shown 100×100 WinForms window and draws through the native batch
 * helpers. It then reads the back buffer to check the pixels. A pixel format is set on the
 * window's device context, and the context is made current before any GL call. Reading must happen
 * before SwapBuffers, and the context is released at the end.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Gsi.Framework.Native;
using Xunit;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.ControlCanvas.Native;

namespace ZalmeFen.Controls.ControlCanvas.Tests
{
    public class NativeDrawingTests
    {
        /// <summary>
        /// A window's GL context made as OGLCanvas.InitOpenGL makes it draws a hatch line, a concave
        /// polygon and a hotspot that glReadPixels reads back.
        /// </summary>
        [Fact]
        public unsafe void BatchDrawingReachesTheWindowContext()
        {
            using (var form = new Form { ClientSize = new System.Drawing.Size(100, 100) })
            {
                form.Show();
                // Pumping messages lets the window finish showing before its device context is
                // taken.
                Application.DoEvents();
                // opengl32 stays loaded while the pixel format is set and the context created, and
                // is freed once the context is current.
                var module = Kernel32NativeMethods.LoadLibrary("opengl32.dll");
                var pfd = new PixelFormatDescriptor
                {
                    Size = (ushort)Marshal.SizeOf(new PixelFormatDescriptor()),
                    Version = 1,
                    PixelFormatOption = PixelFormatOptions.DrawToWindow | PixelFormatOptions.SupportOpenGL | PixelFormatOptions.DoubleBuffer,
                    PixelType = (byte)PixelTypeOptions.RgbaBased,
                    ColorBits = 32,
                    DepthBits = 16,
                    LayerType = (sbyte)LayerTypeOptions.MainPlane
                };
                var hdc = NativeMethods.GetHdc(form.Handle);
                var format = Gdi32NativeMethods.ChoosePixelFormat(hdc, ref pfd);
                Assert.True(Gdi32NativeMethods.SetPixelFormat(hdc, format, ref pfd));
                var hrc = OglNativeMethods.wglCreateContext(hdc);
                Assert.True(OglNativeMethods.wglMakeCurrent(hdc, hrc));
                Assert.True(Kernel32NativeMethods.FreeLibrary(module));

                // Viewport and projection both span 0 to 100, so one unit is one pixel with the
                // origin at the bottom left, the same row order glReadPixels uses.
                OglNativeMethods.glViewport(0, 0, 100, 100);
                OglNativeMethods.glMatrixMode(MatrixMode.GL_PROJECTION);
                OglNativeMethods.glLoadIdentity();
                OglNativeMethods.glOrtho(0, 100, 0, 100, -1, 1);
                OglNativeMethods.glMatrixMode(MatrixMode.GL_MODELVIEW);
                OglNativeMethods.glClearColor(0, 0, 0, 1);
                OglNativeMethods.glClear(GlNativeMethods.GL_COLOR_BUFFER_BIT);
                OglNativeMethods.glColor4ub(255, 0, 0, 255);
                OglNativeMethods.glLineWidth(3);
                // The four floats are one segment from (10,20) to (90,20), and width 3 covers
                // pixel row 20.
                OglNativeMethods.AddCbnFloatBuffer(new float[] { 10, 20, 90, 20 }, 4);
                OglNativeMethods.AddPointBuffer(null, 0);
                OglNativeMethods.glColor4ub(0, 255, 0, 255);
                // Each vertex is an x, y, z triple, so 18 doubles give the 6 corners of an L whose
                // notch spans x 30 to 60 and y 50 to 90.
                var lShape = new double[] { 10, 40, 0, 60, 40, 0, 60, 50, 0, 30, 50, 0, 30, 90, 0, 10, 90, 0 };
                fixed (double* p = lShape)
                    OglNativeMethods.FillPolygon(p, 6);
                OglNativeMethods.AddFilledHotSpots(new[] { new HotspotData { X = 80, Y = 70, HotspotRealSize = 10, Color = unchecked((int)0xFF0000FF) } }, 1);
                OglNativeMethods.glFinish();
                OpenGLException.Assert();

                var pixels = new byte[100 * 100 * 4];
                fixed (byte* p = pixels)
                {
                    // Drawing went to the back buffer of this double-buffered context, so it is
                    // read before SwapBuffers.
                    OglNativeMethods.glReadBuffer(0x0405); // GL_BACK
                    OglNativeMethods.glReadPixels(0, 0, 100, 100, GlNativeMethods.GL_BGRA, GlNativeMethods.GL_UNSIGNED_BYTE, p);
                }
                Assert.True(Gdi32NativeMethods.SwapBuffers(hdc));
                OglNativeMethods.wglMakeCurrent(IntPtr.Zero, IntPtr.Zero);

                // Bytes come in B, G, R, A order, and this packs them as 0xBBGGRR, so red
                // (0,0,255) gives 0x0000FF; (50,20) starts at byte (20*100+50)*4 = 8200.
                int Bgr(int x, int y) => pixels[(y * 100 + x) * 4] << 16 | pixels[(y * 100 + x) * 4 + 1] << 8 | pixels[(y * 100 + x) * 4 + 2];
                Assert.Equal(0x0000FF, Bgr(50, 20));  // hatch line, red
                Assert.Equal(0x00FF00, Bgr(20, 70));  // inside the L
                // A convex fill of the same corners would cover (45,70), so black here shows the
                // concave outline was followed.
                Assert.Equal(0x000000, Bgr(45, 70));  // in the L's notch: concave fill
                Assert.Equal(0xFF0000, Bgr(80, 70));  // square hotspot, blue
                Assert.Equal(0x000000, Bgr(80, 80));
            }
        }
    }
}
