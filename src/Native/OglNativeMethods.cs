/*
 * Wraps the OpenGL, GLU and WGL exports for the canvas and builds its batch-drawing helpers on top
 * of them. Most batch methods put their vertices in a caller pointer, a stack buffer or a pinned
 * array and pass them to DrawArray, which draws them with client-side vertex arrays in one
 * glDrawArrays call. Filled polygons go through a GLU tessellator instead, and its callbacks feed
 * glBegin, glVertex3dv and glEnd directly. Colour comes from SetColor or from the GL colour
 * already current. Every method needs a current GL context, and the caller must set up the
 * projection first.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gsi.Framework.Native;
using ZalmeFen.Controls.ControlCanvas.Model;

namespace ZalmeFen.Controls.ControlCanvas.Native
{
    /// <summary>
    /// OpenGL, GLU and WGL entry points (opengl32.dll, glu32.dll) plus the canvas's batch drawing
    /// written over them. Batch coordinates are real units; the projection is already set.
    /// </summary>
    public static unsafe class OglNativeMethods
    {
        /// <summary>
        /// These are the DLL names the imports below bind to: glu32 holds the tessellator, and
        /// opengl32 holds the GL core and the WGL context calls.
        /// </summary>
        private const string Gl = "opengl32.dll";
        private const string Glu = "glu32.dll";

        /// <summary>
        /// glGetError returns this value when no error is queued.
        /// </summary>
        public const uint GL_NO_ERROR = 0;

        /// <summary>
        /// These are standard OpenGL enum values, passed as plain uints to the private imports,
        /// which take uint rather than the canvas's enum types.
        /// </summary>
        private const uint GL_LINES = 1;
        private const uint GL_TRIANGLES = 4;
        private const uint GL_TRIANGLE_FAN = 6;
        private const uint GL_QUADS = 7;
        private const uint GL_LINE_LOOP = 2;
        private const uint GL_FLOAT = 0x1406;
        private const uint GL_VERTEX_ARRAY = 0x8074;
        private const uint GL_POINT_SMOOTH = 0x0B10;
        private const uint GL_LINE_SMOOTH = 0x0B20;
        private const uint GL_ENABLE_BIT = 0x2000;
        private const uint GL_LINE_BIT = 0x0004;
        /// <summary>
        /// These are the GLU tessellator callback and property selectors, used only by
        /// FillContours.
        /// </summary>
        private const uint GLU_TESS_BEGIN = 100100;
        private const uint GLU_TESS_VERTEX = 100101;
        private const uint GLU_TESS_END = 100102;
        private const uint GLU_TESS_COMBINE = 100105;
        private const uint GLU_TESS_WINDING_RULE = 100140;
        /// <summary>
        /// It is typed double to match the data parameter of gluTessProperty.
        /// </summary>
        private const double GLU_TESS_WINDING_ODD = 100130;

        #region opengl32 / glu32
        [DllImport(Gl)] public static extern void glPointSize(float size);
        [DllImport(Gl)] public static extern void glMatrixMode(MatrixMode mode);
        [DllImport(Gl)] public static extern void glLoadIdentity();
        [DllImport(Gl)] public static extern void glGetIntegerv(uint pname, int[] data);
        [DllImport(Gl)] public static extern void glViewport(int x, int y, int width, int height);
        [DllImport(Gl)] public static extern void glOrtho(double left, double right, double bottom, double top, double zNear, double zFar);
        [DllImport(Gl)] public static extern void glEnable(uint cap);
        [DllImport(Gl)] public static extern void glDisable(uint cap);
        [DllImport(Gl)] public static extern void glBindTexture(uint target, uint texture);
        [DllImport(Gl)] public static extern void glGenTextures(int n, uint[] textures);
        [DllImport(Gl)] public static extern void glDeleteTextures(int n, uint[] textures);
        [DllImport(Gl)] public static extern void glTexParameterf(uint target, uint pname, float param);
        [DllImport(Gl)] public static extern void glTexEnvf(uint target, uint pname, float param);
        [DllImport(Gl)] public static extern void glTexImage2D(uint target, int level, int internalFormat, int width, int height, int border, uint format, uint type, IntPtr pixels);
        [DllImport(Gl)] public static extern void glTexSubImage2D(uint target, int level, int xoffset, int yoffset, int width, int height, uint format, uint type, IntPtr pixels);
        [DllImport(Gl)] public static extern void glBegin(DrawPrimitive mode);
        [DllImport(Gl)] public static extern void glEnd();
        [DllImport(Gl)] public static extern void glVertex2f(float x, float y);
        [DllImport(Gl)] public static extern void glTexCoord2f(float s, float t);
        [DllImport(Gl)] public static extern void glNormal3f(float nx, float ny, float nz);
        [DllImport(Gl)] public static extern void glClearColor(float red, float green, float blue, float alpha);
        [DllImport(Gl)] public static extern void glClear(uint mask);
        [DllImport(Gl)] public static extern void glBlendFunc(uint sfactor, uint dfactor);
        [DllImport(Gl)] public static extern void glColor4ub(byte red, byte green, byte blue, byte alpha);
        [DllImport(Gl)] public static extern void glLineWidth(float width);
        [DllImport(Gl)] public static extern void glLineStipple(int factor, ushort pattern);
        [DllImport(Gl)] public static extern void glPushAttrib(uint mask);
        [DllImport(Gl)] public static extern void glPopAttrib();
        [DllImport(Gl)] public static extern void glRasterPos2f(float x, float y);
        [DllImport(Gl)] public static extern void glPixelZoom(float xfactor, float yfactor);
        /// <summary>
        /// These take raw byte pointers, so callers must pin or stackalloc the pixel buffer for the
        /// length of the call.
        /// </summary>
        [DllImport(Gl)] public static extern void glDrawPixels(int width, int height, uint format, uint type, byte* pixels);
        [DllImport(Gl)] public static extern void glReadPixels(int x, int y, int width, int height, uint format, uint type, byte* pixels);
        [DllImport(Gl)] public static extern void glReadBuffer(uint mode);
        [DllImport(Gl)] public static extern void glFlush();
        [DllImport(Gl)] public static extern void glFinish();
        [DllImport(Gl)] public static extern uint glGetError();
        [DllImport(Gl)] public static extern uint glGenLists(int range);
        [DllImport(Gl)] public static extern void glCallList(uint list);
        /// <summary>
        /// SetLastError lets callers read Marshal.GetLastWin32Error after a zero context or a false
        /// return.
        /// </summary>
        [DllImport(Gl, SetLastError = true)] public static extern IntPtr wglCreateContext(IntPtr hdc);
        [DllImport(Gl, SetLastError = true)] public static extern bool wglMakeCurrent(IntPtr hdc, IntPtr hglrc);
        [DllImport(Gl)] public static extern IntPtr wglGetCurrentContext();
        /// <summary>
        /// This is bound to the ANSI export. It builds count display lists, starting at listBase,
        /// for glyphs first onward; glCallList then replays them.
        /// </summary>
        [DllImport(Gl, EntryPoint = "wglUseFontBitmapsA")] public static extern bool wglUseFontBitmaps(IntPtr hdc, int first, int count, int listBase);
        [DllImport(Glu)] public static extern byte* gluErrorString(uint errCode);

        /// <summary>
        /// The client-array and tessellator imports are private and are reached only through
        /// DrawArray and FillContours.
        /// </summary>
        [DllImport(Gl)] private static extern void glEnableClientState(uint array);
        [DllImport(Gl)] private static extern void glDisableClientState(uint array);
        [DllImport(Gl)] private static extern void glVertexPointer(int size, uint type, int stride, void* pointer);
        [DllImport(Gl)] private static extern void glDrawArrays(uint mode, int first, int count);
        /// <summary>
        /// This second glBegin binding takes a plain uint so it fits the TessBegin delegate; GLU
        /// passes in the primitive type it chose.
        /// </summary>
        [DllImport(Gl)] private static extern void glBegin(uint mode);
        [DllImport(Gl)] private static extern void glVertex3dv(double* v);
        [DllImport(Glu)] private static extern IntPtr gluNewTess();
        [DllImport(Glu)] private static extern void gluDeleteTess(IntPtr tess);
        [DllImport(Glu)] private static extern void gluTessProperty(IntPtr tess, uint which, double data);
        [DllImport(Glu)] private static extern void gluTessCallback(IntPtr tess, uint which, Delegate callback);
        [DllImport(Glu)] private static extern void gluTessBeginPolygon(IntPtr tess, IntPtr data);
        [DllImport(Glu)] private static extern void gluTessBeginContour(IntPtr tess);
        [DllImport(Glu)] private static extern void gluTessVertex(IntPtr tess, double* location, double* data);
        [DllImport(Glu)] private static extern void gluTessEndContour(IntPtr tess);
        [DllImport(Glu)] private static extern void gluTessEndPolygon(IntPtr tess);
        #endregion

        #region Batch drawing
        /// <summary>
        /// Draws independent line segments, four floats (x1, y1, x2, y2) each; (null, 0) draws nothing.
        /// </summary>
        public static void AddPointBuffer(float* xy, int floatCount)
        {
            // floatCount is rounded down to whole segments of four floats: 10 floats draw 8, which
            // is two segments. Fewer than four floats draw nothing.
            if (xy != null && floatCount >= 4)
                DrawArray(GL_LINES, xy, floatCount - floatCount % 4);
        }

        /// <summary>
        /// Draws hatch line segments (x1, y1, x2, y2 per segment) in the current colour.
        /// </summary>
        public static void AddCbnFloatBuffer(float[] data, int count)
        {
            // fixed yields a null pointer for a null or empty array, and the count is clipped to
            // the array length. Both cases therefore fall through AddPointBuffer's check and draw
            // nothing.
            fixed (float* ptr = data)
                AddPointBuffer(ptr, Math.Min(count, data?.Length ?? 0));
        }

        /// <summary>
        /// Draws glyph line segments stored as ints (x1, y1, x2, y2), mapped through the matrix
        /// elements m11, m12, m21, m22, dx, dy.
        /// </summary>
        public static void AddCbnIntBufferWithTransformMatrix(float[] matrix, int[] data, int count)
        {
            // The count is clipped to the array length, and then the two low bits are cleared to
            // keep whole segments: 7 becomes 4, which is one segment.
            count = Math.Min(count, data?.Length ?? 0) & ~3;
            var xy = new float[count];
            // The loop steps two ints per point: x' = m11·x + m21·y + dx and y' = m12·x + m22·y +
            // dy. With matrix {2,0,0,2,10,0}, the point (3,4) maps to (16,8).
            for (var i = 0; i < count; i += 2)
            {
                xy[i] = matrix[0] * data[i] + matrix[2] * data[i + 1] + matrix[4];
                xy[i + 1] = matrix[1] * data[i] + matrix[3] * data[i + 1] + matrix[5];
            }
            // An empty xy array pins as null, so a zero count draws nothing.
            fixed (float* ptr = xy)
                AddPointBuffer(ptr, count);
        }

        /// <summary>
        /// Fills edit handles centred on their points: squares, round dots and triangles pointing
        /// along Direction, HotspotRealSize across, each in its own colour.
        /// </summary>
        internal static void AddFilledHotSpots(HotspotData[] page, int count)
        {
            // One stack buffer is reused for every handle and sized for the largest shape, the 18
            // round-dot vertices at two floats each; triangles use 6 floats and squares 8.
            var xy = stackalloc float[2 * 18];
            for (var i = 0; i < count; i++)
            {
                var h = page[i];
                // r is half the handle width, so each shape spans HotspotRealSize centred on (X,
                // Y).
                var r = h.HotspotRealSize / 2;
                SetColor(h.Color);
                switch (h.Shape)
                {
                    case HotspotShape.Triangle:
                        // (c, s) is r along Direction. The tip sits r ahead of the centre and the
                        // base centre r behind it, with the base ends r to either side along (−s,
                        // c). For Direction 0, r 5 and centre (10,10), the tip is (15,10) and the
                        // base corners are (5,15) and (5,5).
                        float c = (float)Math.Cos(h.Direction) * r, s = (float)Math.Sin(h.Direction) * r;
                        xy[0] = h.X + c; xy[1] = h.Y + s;
                        xy[2] = h.X - c - s; xy[3] = h.Y - s + c;
                        xy[4] = h.X - c + s; xy[5] = h.Y - s - c;
                        DrawArray(GL_TRIANGLES, xy, 6);
                        break;
                    case HotspotShape.Round:
                        // Eighteen rim points at steps of k·π/9 go once round the circle. The fan
                        // pivots on the first rim point, which still covers the whole convex
                        // 18-gon.
                        for (var k = 0; k < 18; k++)
                        {
                            xy[2 * k] = h.X + r * (float)Math.Cos(k * Math.PI / 9);
                            xy[2 * k + 1] = h.Y + r * (float)Math.Sin(k * Math.PI / 9);
                        }
                        DrawArray(GL_TRIANGLE_FAN, xy, 36);
                        break;
                    default:
                        // Any other shape value falls back to a square of side 2r.
                        Rectangle(xy, h.X - r, h.Y - r, h.X + r, h.Y + r);
                        DrawArray(GL_QUADS, xy, 8);
                        break;
                }
            }
        }

        /// <summary>
        /// Draws the selection window: a fill in backgroundColor and a border in borderColor,
        /// dashed for the crossing window. The GL colour is left at borderColor; antialiasing is off.
        /// </summary>
        public static void AddSelectionWindowRectangle(bool dashed, float minX, float minY, float maxX, float maxY,
            int borderColor, int backgroundColor)
        {
            var xy = stackalloc float[8];
            // The same four corners serve for both the fill quad and the border loop.
            Rectangle(xy, minX, minY, maxX, maxY);
            // Smoothing is switched off before both draws and is not restored, so later drawing
            // stays unsmoothed until EnableAntialias runs.
            DisableAntialias();
            SetColor(backgroundColor);
            DrawArray(GL_QUADS, xy, 8);
            SetColor(borderColor);
            // This saves the enable flags and line state so glPopAttrib undoes the stipple switch
            // and pattern below. The current colour is not among these bits, which is why it stays
            // at borderColor.
            glPushAttrib(GL_ENABLE_BIT | GL_LINE_BIT);
            if (dashed)
            {
                glEnable(GlNativeMethods.GL_LINE_STIPPLE);
                glLineStipple(1, 0x0F0F);
            }
            else
            {
                glDisable(GlNativeMethods.GL_LINE_STIPPLE);
            }
            DrawArray(GL_LINE_LOOP, xy, 8);
            glPopAttrib();
        }

        /// <summary>
        /// Fills one polygon of x, y, z triples, concave or self-crossing (odd winding), in the
        /// current colour.
        /// </summary>
        public static void FillPolygon(double* xyz, int pointCount)
        {
            // The single contour is wrapped as a one-element list. The pointer must stay pinned,
            // because FillContours reads it throughout the tessellation.
            FillContours(new[] { (IntPtr)xyz }, new[] { pointCount });
        }

        /// <summary>
        /// Fills several contours of x, y, z triples as one region with the odd winding rule, so
        /// inner contours cut holes. The pointers must stay pinned during the call.
        /// </summary>
        internal static void FillContours(IntPtr[] contours, int[] pointCounts)
        {
            // If the tessellator cannot be allocated, nothing is drawn.
            var tess = gluNewTess();
            if (tess == IntPtr.Zero)
                return;
            // GLU creates new vertices where edges cross. They live in unmanaged memory recorded
            // in this list and are freed only in the finally block, after the tessellation has
            // emitted them.
            var combined = new List<IntPtr>();
            // combine is a local delegate so it can capture combined, and GC.KeepAlive in the
            // finally block keeps it alive while GLU holds its pointer.
            TessCombine combine = (coords, vertexData, weight, outData) =>
            {
                // Only the three coordinates of the new vertex are copied, because the vertex data
                // each point passes is just its own xyz.
                var p = Marshal.AllocHGlobal(3 * sizeof(double));
                combined.Add(p);
                for (var k = 0; k < 3; k++)
                    ((double*)p)[k] = coords[k];
                *outData = p;
            };
            try
            {
                // The begin, vertex and end callbacks are the GL calls themselves, so the
                // tessellated primitives go straight into the GL stream in the current colour.
                gluTessCallback(tess, GLU_TESS_BEGIN, tessBegin);
                gluTessCallback(tess, GLU_TESS_VERTEX, tessVertex);
                gluTessCallback(tess, GLU_TESS_END, tessEnd);
                gluTessCallback(tess, GLU_TESS_COMBINE, combine);
                // Under the odd winding rule, a point is filled when it lies inside an odd number
                // of contours. For an outer square with an inner square inside it, the inner area
                // counts two and becomes a hole.
                gluTessProperty(tess, GLU_TESS_WINDING_RULE, GLU_TESS_WINDING_ODD);
                gluTessBeginPolygon(tess, IntPtr.Zero);
                for (var c = 0; c < contours.Length; c++)
                {
                    var p = (double*)contours[c];
                    gluTessBeginContour(tess);
                    // Each point passes its own xyz as both location and vertex data, so the
                    // vertex callback, glVertex3dv, receives the coordinates. Points are three
                    // doubles apart.
                    for (var i = 0; i < pointCounts[c]; i++)
                        gluTessVertex(tess, p + 3 * i, p + 3 * i);
                    gluTessEndContour(tess);
                }
                // The callbacks can fire up to and during this call, which is why every contour
                // pointer must stay valid until it returns.
                gluTessEndPolygon(tess);
            }
            finally
            {
                // The tessellator is deleted before the combined vertices are freed and before
                // combine becomes collectable, so GLU never touches either after release.
                gluDeleteTess(tess);
                foreach (var p in combined)
                    Marshal.FreeHGlobal(p);
                GC.KeepAlive(combine);
            }
        }

        /// <summary>
        /// Turns line and point smoothing on.
        /// </summary>
        public static void EnableAntialias()
        {
            glEnable(GL_LINE_SMOOTH);
            glEnable(GL_POINT_SMOOTH);
        }

        /// <summary>
        /// Turns line and point smoothing off.
        /// </summary>
        public static void DisableAntialias()
        {
            glDisable(GL_LINE_SMOOTH);
            glDisable(GL_POINT_SMOOTH);
        }

        /// <summary>
        /// No-op: the canvas builds its bitmap-font lists itself (glGenLists, wglUseFontBitmaps).
        /// </summary>
        public static void InitializeOglFontList(IntPtr hdc)
        {
        }

        /// <summary>
        /// No-op counterpart of InitializeOglFontList; no per-DC fonts are cached.
        /// </summary>
        public static void DeleteUnusedOglFonts(IntPtr hdc)
        {
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Stdcall matches the calling convention glu32 uses for its callbacks.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void TessBegin(uint mode);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void TessVertex(double* data);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void TessEnd();
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void TessCombine(double* coords, IntPtr* vertexData, float* weight, IntPtr* outData);

        // Held in static fields so the collector never frees a callback GLU still points at.
        private static readonly TessBegin tessBegin = glBegin;
        private static readonly TessVertex tessVertex = glVertex3dv;
        private static readonly TessEnd tessEnd = glEnd;

        private static void DrawArray(uint mode, float* xy, int floatCount)
        {
            // Vertex arrays are enabled only for this draw and then disabled again, so later
            // immediate-mode calls see the state they expect. A stride of 0 means packed two-float
            // vertices, and floatCount / 2 is the vertex count.
            glEnableClientState(GL_VERTEX_ARRAY);
            glVertexPointer(2, GL_FLOAT, 0, xy);
            glDrawArrays(mode, 0, floatCount / 2);
            glDisableClientState(GL_VERTEX_ARRAY);
        }

        private static void Rectangle(float* xy, float minX, float minY, float maxX, float maxY)
        {
            // The corners run (min,min), (max,min), (max,max), (min,max), so neighbouring points
            // share an edge for both GL_QUADS and GL_LINE_LOOP.
            xy[0] = minX; xy[1] = minY; xy[2] = maxX; xy[3] = minY;
            xy[4] = maxX; xy[5] = maxY; xy[6] = minX; xy[7] = maxY;
        }

        /// <summary>
        /// Sets the GL colour from a 0xAARRGGBB int, as the canvas does.
        /// </summary>
        private static void SetColor(int color)
        {
            // Alpha comes from the top byte. The byte casts keep only the low 8 bits, so sign
            // extension of a negative int does no harm: 0x80FF0000 gives red 255, green 0, blue 0
            // and alpha 128.
            glColor4ub((byte)(color >> 16), (byte)(color >> 8), (byte)color, (byte)(color >> 24));
        }
        #endregion
    }
}
