#region File Description

/// <summary>
///   This is where most of the drawing in the native part happens
/// </summary>

#endregion File Description

#region Using Statements

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Gsi.Framework;
using Gsi.Framework.Algorithms;
using Gsi.Framework.Diagnostics;
using Gsi.Framework.Factory;
using Gsi.Framework.Native;
using Gsi.Framework.Shapes;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.ControlCanvas.Native;
using Path = System.IO.Path;

#endregion Using Statements

namespace ZalmeFen.Controls.ControlCanvas
{
    /// <summary>
    /// Hosts an OpenGL rendering context in a WinForms control and implements IShapeDraw on it.
    /// Real coordinates map to client pixels through a view origin, a zoom pair and per-axis unit
    /// factors set by UpdateUnitRatio, and UpdateViewport feeds the same mapping to glOrtho, so
    /// ToPixel and ToReal agree with what GL draws. Most line work goes into a float list of
    /// segment endpoints that is handed to native code in blocks. Images become power-of-two
    /// textures, cached per image id or video source, and the overlay shapes in _shapes are painted
    /// into those textures with GDI+.
    /// </summary>
    public class OGLCanvas : UserControl, IShapeDraw
    {
        /// <summary>
        /// Both zoom factors start at 1 because every coordinate conversion divides by their
        /// product, and a float division by 0 would give infinities. viewportChanged starts true,
        /// so the first UpdateViewport after load raises ViewportChanged once.
        /// </summary>
        public OGLCanvas()
        {
            useHardwareAcceleration = true;
            iShapeDraw = this;
            hotSpotsToBeDrawn = new PagedGrowOnlyCollection<HotspotData>();
            zoomFactor = 1;
            fixedZoomFactor = 1;

            CreateParams.ClassStyle |= 0x0020 | 0x0002 | 0x0001; // CS_OWNDC CS_HREDRAW CS_VREDRAW

            // Opaque together with AllPaintingInWmPaint stops WinForms from erasing the background
            // before painting, so it does not paint over the GL frame. ResizeRedraw repaints the
            // control after each resize.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.Opaque, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.UserPaint, true);
            textureList = new List<Texture>();
            videoTextureList = new List<Texture>();
            // Snapshots are read from GL and written back to it in this BGRA order, and
            // Save2Picture reads with it too.
            readingPixelFormat = GlNativeMethods.GL_BGRA;

            InitializeComponent();
            dpi = 96f;
            viewportChanged = true;
            currentDrawingMode = CanvasDrawingMode.None;
        }

        /// <summary>
        /// Stores the receiver that UpdateViewport reports GL_MAX_TEXTURE_SIZE to and that
        /// SetLineThickness asks for its default thickness. Call this before the first viewport
        /// update; otherwise that update throws inside its own try block, the exception is only
        /// logged, and the projection is not finished.
        /// </summary>
        public void Initialize(IActionReceiver actionReceiver)
        {
            iActReceiver = actionReceiver;
        }

        /// <summary>
        /// The clipping edges are the real coordinates of the client corners, as ToReal gives
        /// them: the view origin is the top-left corner and real Y grows downward, so Top is the
        /// largest Y, at the bottom row.
        /// </summary>
        public float ClippingRectangleTop => ToReal(0, ClientRectangle.Height).Y;
        public float ClippingRectangleBottom => ToReal(0, 0).Y;
        public float ClippingRectangleLeft => ToReal(0, 0).X;
        public float ClippingRectangleRight => ToReal(ClientRectangle.Width, 0).X;

        /// <summary>
        ///  真实坐标系与屏幕坐标系单位转换，激活要绘图的控件时自动更新
        /// </summary>
        public float UnitScaleXFactor
        {
            // Real units per screen pixel at an effective zoom of 1. UpdateUnitRatio sets it to
            // the image width divided by the fitted width rw, and ToPixel, ToReal and both
            // distance conversions divide or multiply by it.
            get => _unitXFactor;
            set { _unitXFactor = value; }
        }

        /// <summary>
        ///  真实坐标系与屏幕坐标系单位转换，激活要绘图的控件时自动更新
        /// </summary>
        public float UnitScaleYFactor
        {
            // The Y counterpart of the X factor, set to the image height divided by the fitted
            // height rh. DistanceToPixel and DistanceToReal use only the X factor, so distances
            // are converted as if both factors were equal.
            get => _unitYFactor;
            set { _unitYFactor = value; }
        }

        /// <summary>
        ///  计算窗体缩放真实图像后的客户端矩形坐标及真实图像的宽高比
        /// </summary>
        public void UpdateUnitRatio(int width, int height)
        {
            // Fits a width by height image into the client area and keeps its aspect ratio. One
            // client side gets the full image extent and the other axis is centred by an offset.
            // Example: a client of 800x400 and an image of 400x300 give ratio 1.333, rh 400, rw
            // floor(533.3) = 533, wOffset 400 - 266 = 134, hOffset 0, UnitScaleX 400/533 ≈ 0.7505
            // and UnitScaleY 0.75.
            var ratio = (float) width / height;
            var w = ClientRectangle.Width;
            var h = ClientRectangle.Height;
            // Only the client shape chooses the branch, not the image. With a client of 800x600
            // and a 1000x500 image, this branch gives rw 1200 and wOffset 400 - 600 = -200, so the
            // fitted width can exceed the client width.
            if (w > h)
            {
                rh = h;
                rw = (int) Math.Floor(h * ratio);
                wOffset = w / 2 - rw / 2;
                hOffset = 0;
            }
            else
            {
                rw = w;
                rh = (int) Math.Floor(w / ratio);
                wOffset = 0;
                hOffset = h / 2 - rh / 2;
            }

            UnitScaleXFactor = (float) width / rw;
            UnitScaleYFactor = (float) height / rh;
            // Rebuilds the GL projection at once, so the next drawing uses the new offsets and
            // factors. No repaint is requested here.
            UpdateViewport(false);
        }

        #region Public Class Properties

        [Browsable(false)]
        public float FixedZoomFactor
        {
            // Multiplied with ZoomFactor to give EffectiveZoomFactor. Setting it does not set
            // viewportChanged, so this change alone raises no ViewportChanged event on the next
            // UpdateViewport.
            get => fixedZoomFactor;
            set => fixedZoomFactor = value;
        }

        /// <summary>
        /// Every pixel/real conversion and the projection use this product. Example: zoom 2 and a
        /// fixed factor of 1.5, with a unit factor of 1, make one real unit span 3 pixels.
        /// </summary>
        private float EffectiveZoomFactor => zoomFactor * fixedZoomFactor;

        [Browsable(false)]
        public float ZoomFactor
        {
            get => zoomFactor;
            set
            {
                // Compares exactly, so only a different value marks the viewport as changed. The
                // new zoom reaches GL on the next UpdateViewport, not here.
                if (!zoomFactor.Equals(value))
                {
                    zoomFactor = value;
                    viewportChanged = true;
                }
            }
        }

        [Browsable(true)]
        [DefaultValue(false)]
        public bool AntialiasEnabled
        {
            // Read by SetAntialiasParameters at each frame start, after the selection rectangles
            // and after the snapshot is drawn back. A change has no effect on GL until one of
            // those runs.
            get => antialiasEnabled;
            set => antialiasEnabled = value;
        }

        [Browsable(false)]
        public float ViewOriginX
        {
            // The real coordinate shown at pixel (wOffset, hOffset): ToPixel of the origin gives
            // exactly those offsets. A change takes effect in GL on the next UpdateViewport.
            get => viewOriginX;
            set
            {
                if (!viewOriginX.Equals(value))
                {
                    viewOriginX = value;
                    viewportChanged = true;
                }
            }
        }

        [Browsable(false)]
        public float ViewOriginY
        {
            get => viewOriginY;
            set
            {
                if (!viewOriginY.Equals(value))
                {
                    viewOriginY = value;
                    viewportChanged = true;
                }
            }
        }

        [Browsable(false)]
        [DefaultValue(true)]
        public bool UseHardwareAcceleration
        {
            get => useHardwareAcceleration;
            set
            {
                // The flag is read only in InitOpenGL during Load, where it chooses between the
                // system's ChoosePixelFormat and the scored ChoosePixelFormatEx. A window's pixel
                // format can be set only once, so changing the flag after the handle exists would
                // have no effect, and the setter refuses.
                if (IsHandleCreated)
                    throw new InvalidOperationException("Hardware acceleration cannot be changed after the control is created. Change it before Cavas loads.");
                useHardwareAcceleration = value;
            }
        }

        [DefaultValue(null)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ShapeDocument Document
        {
            set => shapeDocument = value;
        }

        #endregion Public Class Properties

        #region Public Methods

        public void SetCursorPosition(float cursorRealX, float cursorRealY)
        {
            try
            {
                // Converts real coordinates to client pixels and rounds to whole pixels.
                // PointToScreen then maps the client point to screen coordinates, because
                // Cursor.Position is in screen coordinates.
                var tempPixel = ToPixel(cursorRealX, cursorRealY);
                var point = new Point((int) Math.Round(tempPixel.X), (int) Math.Round(tempPixel.Y));
                Cursor.Position = PointToScreen(point);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void ChangeDotSize(float dotSizeInPixels)
        {
            try
            {
                // Sets the GL point size for later GL_POINTS. The DrawDot methods set it back to 1
                // before they draw their centre point.
                OglNativeMethods.glPointSize(dotSizeInPixels);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// Uses only the X unit factor. Example: effective zoom 2 and a unit factor of 0.5 turn 10
        /// real units into 40 pixels. DistanceToReal is its exact inverse.
        /// </summary>
        public float DistanceToPixel(float realDistance) => realDistance * EffectiveZoomFactor / UnitScaleXFactor;

        public float DistanceToReal(float pixelDistance) => pixelDistance / EffectiveZoomFactor * UnitScaleXFactor;

        public GsiPoint ToPixel(float realX, float realY)
        {
            // The inverse of ToReal: subtract the view origin, scale to pixels, then add the
            // letterbox offset. Example: origin (10, 20), effective zoom 2, UnitScaleX 0.75 and
            // wOffset 134 map real X 40 to 30 × 2 / 0.75 + 134 = 214.
            return new GsiPoint((realX - viewOriginX) * EffectiveZoomFactor / UnitScaleXFactor + wOffset,
                (realY - viewOriginY) * EffectiveZoomFactor / UnitScaleYFactor + hOffset);
        }

        public GsiPoint ToPixel(GsiPoint realPoint)
        {
            var newX = (realPoint.X - viewOriginX) * EffectiveZoomFactor / UnitScaleXFactor + wOffset;
            var newY = (realPoint.Y - viewOriginY) * EffectiveZoomFactor / UnitScaleYFactor + hOffset;
            return new GsiPoint(newX, newY);
        }

        public GsiPoint ToReal(float pixelX, float pixelY)
        {
            // Removes the letterbox offset, scales back to real units and adds the origin.
            // Continuing the ToPixel example, pixel X 214 gives 10 + 80 / 2 × 0.75 = 40.
            var newX = viewOriginX + (-wOffset + pixelX) / EffectiveZoomFactor * UnitScaleXFactor;
            var newY = viewOriginY + (-hOffset + pixelY) / EffectiveZoomFactor * UnitScaleYFactor;
            return new GsiPoint(newX, newY);
        }

        public GsiPoint ToRealWheel(float pixelX, float pixelY)
        {
            // Gives the same result as ToReal(float, float) for the same pixel.
            var newX = viewOriginX + (-wOffset + pixelX) / EffectiveZoomFactor * UnitScaleXFactor;
            var newY = viewOriginY + (-hOffset + pixelY) / EffectiveZoomFactor * UnitScaleYFactor;
            return new GsiPoint(newX, newY);
        }

        public GsiPoint ToReal(GsiPoint pixelPoint)
        {
            var newX = viewOriginX + (-wOffset + pixelPoint.X) / EffectiveZoomFactor * UnitScaleXFactor;
            var newY = viewOriginY + (-hOffset + pixelPoint.Y) / EffectiveZoomFactor * UnitScaleYFactor;
            return new GsiPoint(newX, newY);
        }

        public void UpdateViewport(bool callInvalidate)
        {
            try
            {
                // Until Load has created the GL context there is nothing to set up, so the call
                // returns without touching GL or raising the event; in the designer this is always
                // the case.
                if (!oglLoaded)
                    return;
                // Makes this canvas's context current, since the matrix, viewport and ortho calls
                // below act on whichever context is current on the thread.
                BeginGLCommands();

                // Set to PROJECTION mode so we can setup the ortho-projection.
                OglNativeMethods.glMatrixMode(MatrixMode.GL_PROJECTION);
                OglNativeMethods.glLoadIdentity();

                // Find minimum texture size.
                int[] texSize = new int[1];
                // The limit is read again on every viewport update and passed to the action
                // receiver, which must have been set by Initialize.
                OglNativeMethods.glGetIntegerv(GlNativeMethods.GL_MAX_TEXTURE_SIZE, texSize);
                iActReceiver.MaxSize = texSize[0];

                // Set the viewport to occupy the entire client rect.
                var width = ClientRectangle.Width;
                var height = ClientRectangle.Height;
                // The GL viewport covers the whole client area, letterbox bands included; the
                // projection below places the fitted image inside it.
                OglNativeMethods.glViewport(0, 0, width, height);

                // deltaX and deltaY are the client size in real units, while dx and dy are the
                // fitted size rw by rh in real units. Half their difference is the width of one
                // letterbox band in real units.
                var deltaX = width / EffectiveZoomFactor * UnitScaleXFactor;
                var deltaY = height / EffectiveZoomFactor * UnitScaleYFactor;

                float maxX = 0;
                float minY = 0;
                float minX = 0;
                float maxY = 0;
                var dx = rw / EffectiveZoomFactor * UnitScaleXFactor;
                var dy = rh / EffectiveZoomFactor * UnitScaleYFactor;
                // The wider axis is shifted by half a band, so real X at pixel 0 is viewOriginX
                // minus about wOffset in real units, matching ToReal(0, 0); the span stays deltaX,
                // so the scale does not change. Example: width 800, rw 533, zoom 1 and unit factor
                // 0.75 give deltaX 600, dx 399.75 and minX = origin - 100.125.
                if (width > height)
                {
                    maxX = viewOriginX + (deltaX - (deltaX - dx) / 2);
                    minY = viewOriginY;
                    minX = viewOriginX - (deltaX - dx) / 2;
                    maxY = viewOriginY + deltaY;
                }
                else
                {
                    maxX = viewOriginX + deltaX;
                    minY = viewOriginY - (deltaY - dy) / 2;
                    minX = viewOriginX;
                    maxY = viewOriginY + (deltaY - (deltaY - dy) / 2);
                }

                // Bottom and top are passed as maxY and minY, so real Y grows downward like screen
                // pixels. Near and far are 1 and -1, which keeps z = 0 inside the clip volume.
                OglNativeMethods.glOrtho(minX, maxX, maxY, minY, 1.0, -1.0);

                // Switch back to MODELVIEW mode.
                OglNativeMethods.glMatrixMode(MatrixMode.GL_MODELVIEW);

                // Invalidate(false) repaints only this control and not its child controls.
                if (callInvalidate)
                    Invalidate(false);

                // Raised once per batch of origin or zoom changes. The event carries the plain
                // ZoomFactor, not the effective product.
                if (viewportChanged)
                {
                    // This is where the ViewportChanged event handlers are called
                    ViewportChanged?.Invoke(this,
                        new ViewportChangeEventArgs(zoomFactor, viewOriginX, viewOriginY));
                    viewportChanged = false;
                }

                EndGLCommands();
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        #endregion Public Methods

        #region Public Events

        // ReSharper disable once EventNeverSubscribedTo.Global
        public event EventHandler<ViewportChangeEventArgs> ViewportChanged;

        #endregion Public Events

        #region Protected Methods

        // The arrow keys nudge the selection, so the canvas takes them (with any modifier) instead
        // of letting them move the focus.
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                // With GL running, the frame comes from the drawing calls and SwapBuffers, so only
                // the base handler runs. Otherwise, as in the designer, GDI+ paints a placeholder
                // text near the centre.
                if (oglLoaded)
                {
                    base.OnPaint(e);
                    return;
                }

                base.OnPaint(e);
                e.Graphics.DrawString(@"Design mode", new Font("Arial", 12), new Pen(Color.Black).Brush, new PointF(Width / 2 - 40, Height / 2));
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        #endregion Protected Methods

        #region Internal Methods (OGL related)

        // bitmap based functions
        [DllImport("gdi32.dll", EntryPoint = "BitBlt")]
        private static extern bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight,
            IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);

        public const int SRCCOPY = 0x00CC0020; /* dest = source */

        [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC", ExactSpelling = true, SetLastError = true)]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdcPtr);

        [DllImport("gdi32.dll", EntryPoint = "SelectObject", ExactSpelling = true)]
        public static extern IntPtr SelectObject(IntPtr hdcPtr, IntPtr hObject);

        [DllImport("gdi32.dll", EntryPoint = "DeleteDC", ExactSpelling = true)]
        public static extern bool DeleteDC(IntPtr hdcPtr);

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        public static extern bool DeleteObject(IntPtr hObject);

        // memory block copy function
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        static extern void CopyMemory(IntPtr Destination, IntPtr Source, [MarshalAs(UnmanagedType.U4)] int Length);

        private static void EndGLCommands()
        {
        }

        /// <summary>
        /// Every GL batch starts here. On a disposed canvas the exception is raised and caught in
        /// this same method, so it is only written to the log and the caller continues.
        /// </summary>
        private void BeginGLCommands()
        {
            try
            {
                if (IsDisposed)
                    throw new ObjectDisposedException("oglCanvas",
                        "Canvas is already disposed. Please check the call stack for which method is calling after this is disposed.");
                OglNativeMethods.wglMakeCurrent(hDC, hRC);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        #endregion Internal Methods (OGL related)

        #region Declarations

        /// <summary>
        /// Real units per client pixel at zoom 1, one per axis. They start at 1 so that conversions
        /// work before UpdateUnitRatio runs.
        /// </summary>
        private float _unitXFactor = 1f;
        private float _unitYFactor = 1f;
        /// <summary>
        /// Client-pixel offset of the fitted image's top-left corner. After UpdateUnitRatio only
        /// one of the two is non-zero.
        /// </summary>
        private int wOffset;
        private int hOffset;
        /// <summary>
        /// Fitted image size in client pixels, set by UpdateUnitRatio. UpdateViewport turns it into
        /// real spans to centre the projection.
        /// </summary>
        int rw = 0;
        int rh = 0;
        private float dpi = 96.0f;

        private IActionReceiver iActReceiver;

        private IShapeDraw iShapeDraw;

        private CanvasDrawingMode currentDrawingMode;
        // viewpoint variables
        private float viewOriginX;
        private float viewOriginY;
        /// <summary>
        /// Set by the origin and zoom setters and cleared by UpdateViewport after it raises
        /// ViewportChanged.
        /// </summary>
        private bool viewportChanged;

        // modes
        private bool antialiasEnabled;

        // opengl variables
        private nint hDC;
        /// <summary>
        /// True only after Load has run outside the designer. It guards UpdateViewport and makes
        /// OnPaint skip its placeholder.
        /// </summary>
        private bool oglLoaded;
        /// <summary>
        /// GL rendering context that InitOpenGL creates from hDC and BeginGLCommands makes current.
        /// hDC is also used for SwapBuffers, the bitmap-font lists and the native font calls.
        /// </summary>
        private nint hRC;

        private float zoomFactor;

        private ShapeDocument shapeDocument;

        private float fixedZoomFactor;
        private bool useHardwareAcceleration;
        /// <summary>
        /// Image textures cached by GsiImage id. Each entry keeps the image size and change
        /// sequence that decide between re-uploading and recreating the texture;
        /// DeleteCachedTextures empties the list.
        /// </summary>
        private List<Texture> textureList;
        /// <summary>
        /// Video textures keyed by video source id and replaced when the frame size changes.
        /// DeleteCachedTextures does not touch them.
        /// </summary>
        private List<Texture> videoTextureList = new List<Texture>();
        /// <summary>
        /// Base name of max_char consecutive display lists, one per character code, built by
        /// wglUseFontBitmaps in DrawStr.
        /// </summary>
        private uint lists;
        /// <summary>
        /// Each canvas builds its own font display lists, once, in its own rendering context,
        /// since the contexts do not share lists.
        /// </summary>
        int isFirstCall = 1;
        private int max_char = 128;

        /// <summary>
        /// Last colour sent to glColor4ub by SetColor; an equal colour skips the GL call. Load sets
        /// it to -1 first so that its SetColor(0) is really sent.
        /// </summary>
        private int currentOGLDrawColor;
        /// <summary>
        /// Overlay shapes in image pixel coordinates. DrawOtherShapes paints them into image
        /// textures with GDI+, and DrawShapes() also sends them through GL.
        /// </summary>
        private List<GsiShape> _shapes = new List<GsiShape>();

        /// <summary>
        /// Green cross set by DrawCenterLine. DrawShapes() draws the two lines only when both are
        /// set.
        /// </summary>
        private GsiShape leftRightLine;
        private GsiShape topBottomLine;
        /// <summary>
        /// The hotspot methods queue hotspots here, and FlushHotspotsDrawn sends them to native
        /// code page by page. InitializeClearAndDrawBackground empties the queue at the start of
        /// each frame.
        /// </summary>
        private PagedGrowOnlyCollection<HotspotData> hotSpotsToBeDrawn;

        // Used in conjunction with a custom Stabilizer control
        private byte[] snapShotBuffer;
        /// <summary>
        /// Pixel size of the front-buffer copy in snapShotBuffer. It is set only once glReadPixels
        /// has been issued and is used to draw the copy back.
        /// </summary>
        private int snapShotWidth;
        private int snapShotHeight;

        /// <summary>
        /// GL pixel format for reading the snapshot and drawing it back; the constructor sets it to
        /// BGRA.
        /// </summary>
        private uint readingPixelFormat;

        /// <summary>
        /// With a backslash directory separator the log goes to a fixed absolute path; otherwise it
        /// goes to OGLCanvas.txt in the temp folder.
        /// </summary>
        static readonly string file = Path.DirectorySeparatorChar == '\\' ? "D:\\jdoe\\OGLCanvas.txt" : Path.Combine(Path.GetTempPath(), "OGLCanvas.txt");

        private IContainer components = null;

        #endregion Declarations

        /// <summary>
        /// Optional drawer asked about each shape through CustomDrawSupported. When it accepts a
        /// shape, the point buffer is pushed first and the shape is handed over with this canvas as
        /// the IShapeDraw target.
        /// </summary>
        internal IShapeDrawCustom shapeDrawCustom;
        /// <summary>
        /// Thickness in real units last applied by SetLineThickness. It starts at 0, so the first
        /// positive thickness is always applied.
        /// </summary>
        private float currentOGLDrawThickness;

        // For video
        public void DrawVideoFrame(int videoSourceId, VideoFrameData frameData, GsiPoint lowerLeftCorner,
            GsiPoint upperRightCorner)
        {
            try
            {
                // Keeps one texture per video source, sized to the next power of two above the
                // frame, uploads each frame into its top-left corner and draws it between the two
                // corners. When a texture is created or replaced, the while loop runs twice: the
                // first pass creates it and continues, and the second finds it in the list,
                // uploads the frame and draws it.
                if (frameData == null)
                    return;

                if (frameData.Width <= 0 || frameData.Height <= 0)
                    return;

                Texture videoTexture = null;
                while (true)
                {
                    for (var i = 0; i < videoTextureList.Count; i++)
                    {
                        if (videoTextureList[i].AssociatedImageId != videoSourceId)
                            continue;
                        videoTexture = videoTextureList[i];

                        var texId = new[] { videoTexture.TextureId };

                        // A frame of a different size gets a new texture. The old one is deleted
                        // in GL and removed from the list, and the code below creates the
                        // replacement.
                        if (videoTexture.ImageHeight != frameData.Height || videoTexture.ImageWidth != frameData.Width)
                        {
                            OglNativeMethods.glDeleteTextures(1, texId);
                            videoTextureList.Remove(videoTexture);
                            videoTexture = null;
                            break;
                        }
                        else
                        {
                            var texSize = new int[1];
                            OglNativeMethods.glGetIntegerv(GlNativeMethods.GL_MAX_TEXTURE_SIZE, texSize);

                            OglNativeMethods.glEnable(GlNativeMethods.GL_TEXTURE_2D);
                            OglNativeMethods.glBindTexture(GlNativeMethods.GL_TEXTURE_2D, texId[0]);
                            OglNativeMethods.glTexParameterf(GlNativeMethods.GL_TEXTURE_2D, GlNativeMethods.GL_TEXTURE_WRAP_S, GlNativeMethods.GL_REPEAT);
                            OglNativeMethods.glTexParameterf(GlNativeMethods.GL_TEXTURE_2D, GlNativeMethods.GL_TEXTURE_WRAP_T, GlNativeMethods.GL_REPEAT);
                            OglNativeMethods.glTexParameterf(GlNativeMethods.GL_TEXTURE_2D, GlNativeMethods.GL_TEXTURE_MAG_FILTER, GlNativeMethods.GL_LINEAR);
                            OglNativeMethods.glTexParameterf(GlNativeMethods.GL_TEXTURE_2D, GlNativeMethods.GL_TEXTURE_MIN_FILTER, GlNativeMethods.GL_LINEAR);
                            OglNativeMethods.glTexEnvf(GlNativeMethods.GL_TEXTURE_ENV, GlNativeMethods.GL_TEXTURE_ENV_MODE, GlNativeMethods.GL_REPLACE);

                            // Code that locks the same frame object waits while glTexSubImage2D
                            // copies its pixels. 24-bit frames upload as BGR, 8-bit frames as
                            // luminance, and any other depth as BGRA.
                            lock (frameData)
                            {
                                var oglImageFormat = GlNativeMethods.GL_BGRA;
                                if (frameData.BitCount == 24)
                                    oglImageFormat = GlNativeMethods.GL_BGR;
                                else if (frameData.BitCount == 8)
                                    oglImageFormat = GlNativeMethods.GL_LUMINANCE;

                                OglNativeMethods.glTexSubImage2D(GlNativeMethods.GL_TEXTURE_2D, 0, 0, 0, frameData.Width, frameData.Height, oglImageFormat, GlNativeMethods.GL_UNSIGNED_BYTE, frameData.FrameData);
                            }

                            break;
                        }
                    }

                    lock (frameData)
                    {
                        if (videoTexture == null)
                        {
                            var texSize = new int[1];
                            OglNativeMethods.glEnable(GlNativeMethods.GL_TEXTURE_2D);
                            OglNativeMethods.glGetIntegerv(GlNativeMethods.GL_MAX_TEXTURE_SIZE, texSize);

                            // Counts the bits of the width, raises 2 to that count and caps the
                            // result at GL_MAX_TEXTURE_SIZE. For example 640 has 10 bits and gives
                            // 1024, 480 gives 512, and 512 itself also gives 1024.
                            var minWidth = frameData.Width;
                            var tempX = 0;
                            while (minWidth > 0)
                            {
                                tempX++;
                                minWidth >>= 1;
                            }

                            minWidth = (int) Math.Pow(2, tempX);
                            minWidth = Math.Min(minWidth, texSize[0]);

                            var minHeight = frameData.Height;
                            tempX = 0;
                            while (minHeight > 0)
                            {
                                tempX++;
                                minHeight >>= 1;
                            }

                            minHeight = (int) Math.Pow(2, tempX);
                            minHeight = Math.Min(minHeight, texSize[0]);

                            var format = PixelFormat.Format32bppRgb;
                            if (frameData.BitCount == 24)
                                format = PixelFormat.Format24bppRgb;
                            else if (frameData.BitCount == 8)
                                format = PixelFormat.Format8bppIndexed;

                            // The texture storage is made from a new bitmap of the padded size in
                            // the frame's bit depth. Only its size and format matter here, since
                            // the frame's pixels arrive through glTexSubImage2D on the next pass.
                            var frameBmp = new Bitmap(minWidth, minHeight, format);
                            var bmpData1 = frameBmp.LockBits(new Rectangle(0, 0, frameBmp.Width, frameBmp.Height),
                                ImageLockMode.ReadOnly, format);
                            var texId = LoadImageAsTexture(minWidth, minHeight, frameData.BitCount, bmpData1.Scan0);
                            frameBmp.UnlockBits(bmpData1);
                            frameBmp.Dispose();

                            // Stores the frame size rather than the padded size, so the size check
                            // on the next frame compares like with like and DrawTexture can scale
                            // the texture coordinates.
                            videoTexture = new Texture(texId, videoSourceId, videoSourceId, frameData.Width,
                                frameData.Height);
                            videoTextureList.Add(videoTexture);
                            // Goes round the loop again, so the new texture is found and filled
                            // with this frame in the same call.
                            continue;
                        }
                        else
                        {
                            var rect = new Rectangle(0, 0, frameData.Width, frameData.Height);
                            // The quad starts at the lower-left X and the upper-right Y, its width
                            // runs along X and its height is lowerLeft.Y - upperRight.Y. rect is
                            // the frame size, so only the filled part of the texture is shown.
                            DrawTexture(videoTexture.TextureId,
                                new GsiPoint(lowerLeftCorner.X, upperRightCorner.Y),
                                upperRightCorner.X - lowerLeftCorner.X, lowerLeftCorner.Y - upperRightCorner.Y,
                                0, rect);
                            break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        private void DrawTexture(uint textureId, GsiPoint location, float width, float height, float angle,
            Rectangle rect)
        {
            try
            {
                // turn on textures
                var texSize = new int[1];
                OglNativeMethods.glEnable(GlNativeMethods.GL_TEXTURE_2D);
                OglNativeMethods.glGetIntegerv(GlNativeMethods.GL_MAX_TEXTURE_SIZE, texSize);

                // Find and set texture points
                // w first
                var minWidth = rect.Width;
                var tempX = 0;
                // Rebuilds the padded texture size from rect the same way it was allocated, to
                // turn the used area into texture coordinates. A 640x480 frame in a 1024x512
                // texture gives scaleX 0.625 and scaleY 0.9375.
                while (minWidth > 0)
                {
                    tempX++;
                    minWidth >>= 1;
                }

                minWidth = (int)Math.Pow(2, tempX);
                minWidth = Math.Min(minWidth, texSize[0]);

                // then h
                var minHeight = rect.Height;
                tempX = 0;
                while (minHeight > 0)
                {
                    tempX++;
                    minHeight >>= 1;
                }

                minHeight = (int)Math.Pow(2, tempX);
                minHeight = Math.Min(minHeight, texSize[0]);

                // scale factor needed to get texture coords between 0.0 & 1.0
                var scaleX = 1f * rect.Width / minWidth;
                // When GL_MAX_TEXTURE_SIZE capped the padded size, rect can be larger than the
                // texture and the ratio can exceed 1. The clamp keeps the coordinates within one
                // copy of the texture; for example 3000 / 2048 becomes 1.
                if (scaleX < 0)
                    scaleX = 0;
                else if (scaleX > 1.0f)
                    scaleX = 1.0f;

                var scaleY = 1f * rect.Height / minHeight;
                if (scaleY < 0)
                    scaleY = 0;
                else if (scaleY > 1.0f)
                    scaleY = 1.0f;

                var oldColor = currentOGLDrawColor;
                // set the color to white to make sure nothing stands in the way of the image color
                SetColor(GsiColor.White);

                // bind the texture handle and draw the corners
                OglNativeMethods.glEnable(GlNativeMethods.GL_TEXTURE_2D);
                OglNativeMethods.glBindTexture(GlNativeMethods.GL_TEXTURE_2D, textureId);
                // Corners go location, +width, +width+height, +height, each rotated by angle
                // around location. The first uploaded row (t = 0) lands on the edge at location.Y
                // + height, and the row at scaleY lands on location.Y.
                OglNativeMethods.glBegin(DrawPrimitive.GL_QUADS);
                OglNativeMethods.glNormal3f(0, 0, -1);
                OglNativeMethods.glTexCoord2f(0, scaleY);
                OglNativeMethods.glVertex2f(location.X, location.Y);
                var tempPoint = new GsiPoint(location.X + width, location.Y);
                tempPoint.Rotate(angle, location);
                OglNativeMethods.glTexCoord2f(scaleX, scaleY);
                OglNativeMethods.glVertex2f(tempPoint.X, tempPoint.Y);
                tempPoint.Copy(location.X + width, location.Y + height);
                tempPoint.Rotate(angle, location);
                OglNativeMethods.glTexCoord2f(scaleX, 0);
                OglNativeMethods.glVertex2f(tempPoint.X, tempPoint.Y);
                tempPoint.Copy(location.X, location.Y + height);
                tempPoint.Rotate(angle, location);
                OglNativeMethods.glTexCoord2f(0, 0);
                OglNativeMethods.glVertex2f(tempPoint.X, tempPoint.Y);
                OglNativeMethods.glEnd();
                // Texturing is switched off again, so later lines and fills are drawn without the
                // texture.
                OglNativeMethods.glDisable(GlNativeMethods.GL_TEXTURE_2D);
                // restore the color
                SetColor(oldColor);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// Creates a new GL texture of exactly width by height from pixels and returns its name, or
        /// 0 if an exception occurs. The caller's context must be current. Nearest filtering keeps
        /// image pixels sharp when zoomed, and GL_REPLACE makes the texture ignore the current
        /// colour.
        /// </summary>
        private static uint LoadImageAsTexture(int width, int height, int bitCount, IntPtr pixels)
        {
            try
            {
                // turn on textures
                OglNativeMethods.glEnable(GlNativeMethods.GL_TEXTURE_2D);
                // get new handle - do not reuse previous handle; previous handle now belongs to a new mip map level
                var texId = new uint[1];
                OglNativeMethods.glGenTextures(1, texId);

                OglNativeMethods.glBindTexture(GlNativeMethods.GL_TEXTURE_2D, texId[0]);
                OglNativeMethods.glTexParameterf(GlNativeMethods.GL_TEXTURE_2D, GlNativeMethods.GL_TEXTURE_WRAP_S, GlNativeMethods.GL_REPEAT);
                OglNativeMethods.glTexParameterf(GlNativeMethods.GL_TEXTURE_2D, GlNativeMethods.GL_TEXTURE_WRAP_T, GlNativeMethods.GL_REPEAT);
                OglNativeMethods.glTexParameterf(GlNativeMethods.GL_TEXTURE_2D, GlNativeMethods.GL_TEXTURE_MAG_FILTER, GlNativeMethods.GL_NEAREST);
                OglNativeMethods.glTexParameterf(GlNativeMethods.GL_TEXTURE_2D, GlNativeMethods.GL_TEXTURE_MIN_FILTER, GlNativeMethods.GL_NEAREST);
                OglNativeMethods.glTexEnvf(GlNativeMethods.GL_TEXTURE_ENV, GlNativeMethods.GL_TEXTURE_ENV_MODE, GlNativeMethods.GL_REPLACE);

                // Maps the bit depth to the GL internal component count and the source format: 24
                // gives 3 and BGR, 8 gives 1 and luminance, and every other depth gives 4 and
                // BGRA.
                var imageFormat = 4;
                var oglImageFormat = GlNativeMethods.GL_BGRA;
                switch (bitCount)
                {
                    case 24:
                        oglImageFormat = GlNativeMethods.GL_BGR;
                        imageFormat = 3;
                        break;
                    case 8:
                        oglImageFormat = GlNativeMethods.GL_LUMINANCE;
                        imageFormat = 1;
                        break;
                }

                OglNativeMethods.glTexImage2D(GlNativeMethods.GL_TEXTURE_2D, 0, imageFormat, width, height, 0,
                    oglImageFormat, GlNativeMethods.GL_UNSIGNED_BYTE, pixels);
                OglNativeMethods.glDisable(GlNativeMethods.GL_TEXTURE_2D);
                return texId[0];
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
                return 0;
            }
        }

        /// <summary>
        /// Draws the image into the top-left of a power-of-two bitmap, scaled down only if the
        /// padded size was capped, paints the overlay shapes over it at the same scale and uploads
        /// the result as a new texture. Example: a 3000x1000 image with a 2048 limit gets a
        /// 2048x1024 bitmap; the image fills 2048x1000 and the overlays are scaled by 2048/3000 in
        /// X and by 1 in Y.
        /// </summary>
        private uint LoadImageAsTexture(Image imageToLoad)
        {
            try
            {
                // turn on textures
                var texSize = new int[1];
                OglNativeMethods.glEnable(GlNativeMethods.GL_TEXTURE_2D);
                OglNativeMethods.glGetIntegerv(GlNativeMethods.GL_MAX_TEXTURE_SIZE, texSize);

                // the following coee finds the closest power of 2 for the image width and height.
                var minWidth = imageToLoad.Width;
                var tempX = 0;
                while (minWidth > 0)
                {
                    tempX++;
                    minWidth >>= 1;
                }

                minWidth = (int)Math.Pow(2, tempX);
                minWidth = Math.Min(minWidth, texSize[0]);

                var minHeight = imageToLoad.Height;
                tempX = 0;
                while (minHeight > 0)
                {
                    tempX++;
                    minHeight >>= 1;
                }

                minHeight = (int)Math.Pow(2, tempX);
                minHeight = Math.Min(minHeight, texSize[0]);

                var frameBmp = new Bitmap(minWidth, minHeight);
                var g1 = Graphics.FromImage(frameBmp);
                var xratio = Math.Min(frameBmp.Width, imageToLoad.Width);
                var yratio = Math.Min(frameBmp.Height, imageToLoad.Height);
                var frameRect = new RectangleF(0, 0, xratio, yratio);
                var sourceRect = new RectangleF(0, 0, imageToLoad.Width, imageToLoad.Height);
                g1.DrawImage(imageToLoad, frameRect, sourceRect, GraphicsUnit.Pixel);

                DrawOtherShapes(g1, (float)xratio / imageToLoad.Width, (float)yratio / imageToLoad.Height);

                g1.Dispose();

                var rect = new Rectangle(0, 0, frameBmp.Width, frameBmp.Height);
                // Premultiplied 32-bit ARGB is stored as B, G, R, A bytes per pixel, which matches
                // the BGRA upload requested with bit count 32.
                var bmpData1 = frameBmp.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppPArgb);
                var texId = LoadImageAsTexture(frameBmp.Width, frameBmp.Height, 32, bmpData1.Scan0);
                frameBmp.UnlockBits(bmpData1);
                frameBmp.Dispose();
                return texId;
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
                return 0;
            }
        }

        /// <summary>
        /// Drops all overlay shapes and cached image textures, so the next DrawImage of each image
        /// rebuilds its texture without overlays.
        /// </summary>
        public void ClearOther()
        {
            _shapes.Clear();
            DeleteCachedTextures();
        }

        /// <summary>
        /// Deletes the cached image textures in this canvas's context before dropping them, so a
        /// rebuild does not leave the old ones behind in GL.
        /// </summary>
        private void DeleteCachedTextures()
        {
            // Texture names belong to this canvas's context, so that context is made current
            // before they are deleted. Video textures are left alone.
            BeginGLCommands();
            foreach (var texture in textureList)
                OglNativeMethods.glDeleteTextures(1, new[] { texture.TextureId });
            textureList.Clear();
            EndGLCommands();
        }

        /// <summary>
        /// Paints the overlay shapes onto an image bitmap with GDI+, multiplying their image-pixel
        /// coordinates by the given scales. Text and lines are painted in red whatever their own
        /// colour is.
        /// </summary>
        private void DrawOtherShapes(Graphics e, float xratio, float yratio)
        {
            try
            {
                if (_shapes == null||_shapes.Count==0) return;
                foreach (var shape in _shapes)
                {
                    switch (shape.ShapeType)
                    {
                        case GsiShapeType.SimpleText:
                            var text = (GsiSimpleText)shape;
                            e.DrawString(text.TextString, new Font(text.FontFaceName, text.TextHeight), Brushes.Red, new PointF(text.Location.X * xratio, text.Location.Y * yratio));
                            break;
                        case GsiShapeType.Line:
                            var line = (GsiLine)shape;
                            e.DrawLine(new Pen(Brushes.Red, line.Thickness), line.StartPoint.X * xratio, line.StartPoint.Y * yratio, line.EndPoint.X * xratio, line.EndPoint.Y * yratio);
                            break;
                        case GsiShapeType.Polyline:
                            var polyLine = (GsiPolyline)shape;
                            Matrix matrix = new Matrix();
                            e.DrawRectangle(new Pen(Brushes.Red), new Rectangle());
                            break;

                    }
                }
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// 用于测试，在图片上添加十字线
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="thinkness"></param>
        public void DrawMark(float x,float y,float width=10, float thinkness=2)
        {
            try
            {
                // Adds a red plus centred on (x, y) in image pixels, with arms reaching width in
                // each direction. For example x 100, y 50 and width 10 give a line from 90 to 110
                // at y 50 and one from 40 to 60 at x 100. Clearing the cache makes the next
                // DrawImage paint the mark into the texture.
                var xMin = x - width;
                var xMax = x + width;
                var yMin = y - width;
                var yMax = y + width;
                _shapes.Add(new GsiLine { StartPoint = new GsiPoint(xMin, y), EndPoint = new GsiPoint(xMax, y), Thickness= thinkness,Color=GsiColor.Red });
                _shapes.Add(new GsiLine { StartPoint = new GsiPoint(x, yMin), EndPoint = new GsiPoint(x, yMax), Thickness= thinkness, Color=GsiColor.Red });
                // 清缓存
                DeleteCachedTextures();
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// 画绿线十字(根据元素坐标对齐度)
        /// </summary>
        /// <param name="leftmid"></param>
        /// <param name="rigMid"></param>
        /// <param name="topmid"></param>
        /// <param name="bottommid"></param>
        /// <param name="thinkness"></param>
        public void DrawCenterLine(GsiPoint leftmid, GsiPoint rigMid, GsiPoint topmid, GsiPoint bottommid, float thinkness = 2)
        {
            // Replaces any earlier cross. Only DrawShapes() draws these lines, through GL, so they
            // are not painted into textures and the texture cache stays as it is.
            leftRightLine = new GsiLine { StartPoint = leftmid, EndPoint = rigMid, Thickness = thinkness, Color = GsiColor.Green };
            topBottomLine = new GsiLine { StartPoint = topmid, EndPoint = bottommid, Thickness = thinkness, Color = GsiColor.Green };
        }

        public void DrawString(float x, float y, string text, string fontName = "Arial", FontStyle fontStyle = FontStyle.Regular, int size = 12)
        {
            // Queued as an overlay. Clearing the cache makes the next DrawImage paint it into the
            // texture in red through DrawOtherShapes, with TextHeight as the font size.
            var gsiText = new GsiSimpleText
            {
                TextString = text,
                TextHeight = size,
                ItalicAngle = 0,
                TextAngle = 0,
                FontFaceName = fontName,
                FontStyle = fontStyle,
                Color = GsiColor.Red,
            };
            gsiText.SetLocation(new GsiPoint(x, y));
            _shapes.Add(gsiText);
            DeleteCachedTextures();
        }

        public void DrawRotateRect(float centerX, float centerY, int width, int height, float angle)
        {
            var pl = (GsiPolyline)ShapeFactory.CreateShape(GsiShapeType.Polyline);
            // The half sizes use integer division, so an odd size loses half a unit. Centre (10,
            // 10) with width 5 and height 4 gives corners from (8, 8) to (12, 12) before rotation
            // by angle around the centre.
            var vertices = new[] {
                 new GsiPoint(centerX-width/2,centerY-height/2),
                 new GsiPoint(centerX+width/2,centerY-height/2),
                 new GsiPoint(centerX+width/2,centerY+height/2),
                 new GsiPoint(centerX-width/2,centerY+height/2),
            };
            pl.Closed = true;
            pl.Color = GsiColor.Red;
            pl.Vertices = vertices.ToList();
            pl.Rotate(angle, new GsiPoint(centerX, centerY));
            // Unlike DrawMark and DrawString this leaves the texture cache as it is; DrawShapes()
            // draws the rectangle through GL as a closed polyline.
            _shapes.Add(pl);
        }

        public void InitializeClearAndDrawBackground(int backgroundColor)
        {
            try
            {
                // Starts a frame: clear colour and depth, reset the model-view matrix, drop last
                // frame's hotspots, set antialiasing and alpha blending, rebuild the projection
                // and prepare the native fonts. FlushDrawBuffers ends the frame and turns blending
                // off again.
                GsiColor.DecomposeColor(backgroundColor, out float red, out float green, out float blue);
                BeginGLCommands();
                // Each component is divided by 256 to bring it into the 0 to 1 range that
                // glClearColor takes.
                OglNativeMethods.glClearColor(red / 256f, green / 256f, blue / 256f, 1f);
                OglNativeMethods.glClear(GlNativeMethods.GL_COLOR_BUFFER_BIT | GlNativeMethods.GL_DEPTH_BUFFER_BIT);
                OglNativeMethods.glLoadIdentity();
                hotSpotsToBeDrawn.Clear();
                SetAntialiasParameters();
                OglNativeMethods.glEnable(GlNativeMethods.GL_BLEND);
                OglNativeMethods.glBlendFunc(GlNativeMethods.GL_SRC_ALPHA, GlNativeMethods.GL_ONE_MINUS_SRC_ALPHA);
                UpdateViewport(false);
                OglNativeMethods.InitializeOglFontList(hDC);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        private void OGLCanvas_Load(object sender, EventArgs e)
        {
            try
            {
                // GL starts only at run time. In the designer oglLoaded stays false and OnPaint
                // shows the placeholder.
                if (Site == null || !Site.DesignMode)
                    oglLoaded = true;

                if (!oglLoaded)
                    return;
                InitOpenGL();
                // Setting the cached colour to -1 first makes it differ from 0, so SetColor(0)
                // really sends red, green, blue and alpha of 0 to GL instead of skipping the call.
                currentOGLDrawColor = -1;
                SetColor(0);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        private void InitOpenGL()
        {
            try
            {
                // The module handle from LoadLibrary is freed at the end of this method if one was
                // obtained.
                var module = Kernel32NativeMethods.LoadLibrary("opengl32.dll");

                // Create a window device pixel format descriptor.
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

                // Get the window device context.
                hDC = NativeMethods.GetHdc(Handle);

                var msgBoxOpt = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ?
                    MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;

                // See if we got one.
                const int zero = 0;
                // Each failed step shows a message box and the method then carries on with the
                // next step; nothing here sets oglLoaded back to false.
                if (hDC == IntPtr.Zero)
                    MessageBox.Show("Cannot Create a Device Context", "Error", MessageBoxButtons.OK,
                        MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, msgBoxOpt);

                // Get what Windows thinks is the most suitable device context pixel format
                // that most closley matches what we are specifying.
                var pixelFormat = !useHardwareAcceleration
                    ? ChoosePixelFormatEx(hDC, pfd.ColorBits, pfd.DepthBits, true, false)
                    : Gdi32NativeMethods.ChoosePixelFormat(hDC, ref pfd);

                // See if it worked.
                if (pixelFormat == zero)
                    MessageBox.Show("Cannot Choose a Correct Pixel Format", "Error", MessageBoxButtons.OK,
                        MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, msgBoxOpt);

                // Try to set the pixel format.
                if (!Gdi32NativeMethods.SetPixelFormat(hDC, pixelFormat, ref pfd))
                    MessageBox.Show("Cannot Set the Pixel Format", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error,
                        MessageBoxDefaultButton.Button1, msgBoxOpt);

                // The context is created for hDC after its pixel format has been set. A zero
                // handle leads to a message that includes the Win32 error text.
                hRC = OglNativeMethods.wglCreateContext(hDC);

                if (hRC == IntPtr.Zero)
                {
                    // Get the error message.
                    var ex = new Win32Exception(Marshal.GetLastWin32Error());
                    MessageBox.Show("Cannot Create a GL Rendering Context\n" + ex.Message, "OpenGL Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, msgBoxOpt);
                }

                var makeCurrentResult = false;  // causes error if override set and no nvidia card or so
                try
                {
                    makeCurrentResult = OglNativeMethods.wglMakeCurrent(hDC, hRC);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Cannot Activate the GL Rendering Context\n" + ex.Message,
                        "OpenGL Error Exception Occured",
                        MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, msgBoxOpt);
                }

                // A false result, whether or not the exception above occurred, shows the last
                // Win32 error.
                if (!makeCurrentResult)
                    FindLastErrorOnOpenGLAndShowErrorMessage();

                if (module != IntPtr.Zero)
                    Kernel32NativeMethods.FreeLibrary(module);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// Returns an empty descriptor with only its size and version filled in, ready for
        /// DescribePixelFormat to fill.
        /// </summary>
        private static PixelFormatDescriptor InitializePixelFormatDescriptor()
        {
            try
            {
                return new PixelFormatDescriptor
                {
                    Size = (ushort)Marshal.SizeOf(new PixelFormatDescriptor()),
                    Version = 1
                };
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
                return new PixelFormatDescriptor();
            }
        }

        /// <summary>
        /// Scores every pixel format of the device and returns the best index, or 0 if the device
        /// reports none. Each criterion adds a distinct power of two, and every weight exceeds all
        /// lower ones together, so formats are ranked one criterion at a time: GL-on-window first,
        /// then depth buffer, double-buffer match, the acceleration rule, exact colour bits, exact
        /// depth bits and so on. On a tie the lower index wins, because only a higher score
        /// replaces the best.
        /// </summary>
        private static int ChoosePixelFormatEx(IntPtr hdc, int colorBits, int depthBits, bool doubleBuffer,
            bool acceleration)
        {
            try
            {
                var pfd = InitializePixelFormatDescriptor();
                // Asking about format 1 returns the highest format index of the device, which
                // bounds the loop.
                var maxPF = Gdi32NativeMethods.DescribePixelFormat(hdc, 1, Marshal.SizeOf(pfd), ref pfd);

                if (maxPF == 0)
                    return 0;

                var best = 0;
                var bestPixelFormat = 0;

                // Loop over all pixelformats.
                for (var i = 1; i <= maxPF; i++)
                {
                    pfd = InitializePixelFormatDescriptor();
                    Gdi32NativeMethods.DescribePixelFormat(hdc, i, Marshal.SizeOf(pfd), ref pfd);

                    // Take this pixelformat as current best match if it matches the flags
                    // we're looking for (color, depth, etc).
                    var c = pfd.ColorBits;
                    var d = pfd.DepthBits;
                    var colorIndex = pfd.PixelType == (byte)PixelTypeOptions.ColorIndexBased;
                    // The three flag combinations of Generic and GenericAcceleration: both set is
                    // fullAcceleration, only Generic is mcd, and neither is software.
                    var fullAcceleration = ((int)pfd.PixelFormatOption &
                                     (int)PixelFormatOptions.Generic) > 0 &&
                                    ((int)pfd.PixelFormatOption &
                                     (int)PixelFormatOptions.GenericAcceleration) > 0;
                    var mcd = ((int)pfd.PixelFormatOption &
                               (int)PixelFormatOptions.Generic) > 0 &&
                              ((int)pfd.PixelFormatOption &
                               (int)PixelFormatOptions.GenericAcceleration) == 0;
                    var software = ((int)pfd.PixelFormatOption &
                                    (int)PixelFormatOptions.Generic) == 0 &&
                                   ((int)pfd.PixelFormatOption &
                                    (int)PixelFormatOptions.GenericAcceleration) == 0;
                    var drawableBitmap = ((int)pfd.PixelFormatOption &
                              (int)PixelFormatOptions.DrawToBitmap) > 0;
                    var wantOpenGL = ((int)pfd.PixelFormatOption &
                            (int)PixelFormatOptions.SupportOpenGL) > 0;
                    var drawableWindow = ((int)pfd.PixelFormatOption &
                             (int)PixelFormatOptions.DrawToWindow) > 0;
                    var doubleBufferOption = ((int)pfd.PixelFormatOption &
                                (int)PixelFormatOptions.DoubleBuffer) > 0;

                    // Check flags
                    var score = 0;
                    score += wantOpenGL & drawableWindow ? 0x8000 : 0;
                    score += d > 0 && depthBits > 0 ? 0x4000 : 0;
                    // Double buffering scores when it matches the request, that is when both are
                    // off or both are on.
                    score += !(doubleBuffer || doubleBufferOption) || doubleBuffer && doubleBufferOption
                        ? 0x2000
                        : 0;
                    // With acceleration false, as InitOpenGL requests, this bit goes to formats
                    // with Generic set and GenericAcceleration clear. With acceleration true it
                    // goes to the other two combinations.
                    score += !acceleration && mcd || acceleration && (fullAcceleration || software) ? 0x1000 : 0;
                    score += fullAcceleration || software ? 0x0040 : 0;
                    score += software ? 0x0002 : 0;
                    // Example with colorBits 32 and depthBits 16: a non-colour-index format with
                    // 32 colour bits and 16 depth bits gains 0x0800, 0x0400, 0x0080, 0x0020,
                    // 0x0010 and 0x0004 on top of its flag bits. A 24-bit format loses the 0x0800
                    // and ranks below it whenever their higher bits are equal.
                    score += colorBits == c ? 0x0800 : 0;
                    score += c >= 16 ? 0x0020 : 0;
                    score += c == 16 ? 0x0008 : 0;
                    score += depthBits == d ? 0x0400 : 0;
                    score += d >= 16 ? 0x0010 : 0;
                    score += d == 16 ? 0x0004 : 0;
                    score += !colorIndex ? 0x0080 : 0;
                    score += drawableBitmap ? 0x0001 : 0;

                    if (score <= best)
                        continue;
                    best = score;
                    bestPixelFormat = i;
                }

                return bestPixelFormat;
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
                return 0;
            }
        }

        /// <summary>
        /// Shows the last Win32 error in a message box; InitOpenGL calls it when wglMakeCurrent
        /// reports failure.
        /// </summary>
        private static void FindLastErrorOnOpenGLAndShowErrorMessage()
        {
            try
            {
                var ex = new Win32Exception(Marshal.GetLastWin32Error());
                var msgBoxOpt = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ?
                    MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
                MessageBox.Show("Cannot Activate the GL Rendering Context\n" + ex.Message, "OpenGL Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, msgBoxOpt);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void DisableDashMode()
        {
            // Turns off the line stipple that EnableDashMode turns on; until then it applies to
            // every line drawn.
            OglNativeMethods.glDisable(GlNativeMethods.GL_LINE_STIPPLE);
        }

        public void DrawBorder(Control control, int color)
        {
            try
            {
                ((IShapeDraw)this).SetDrawingColor(GsiColor.GetGsiColor(control.BackColor));
                var tempPoint = iActReceiver.ToReal(((float)control.Location.X), (float)control.Location.Y);
                var tempWidth = iActReceiver.DistanceToReal((float)control.Width);
                var tempHeight = iActReceiver.DistanceToReal((float)control.Height);
                var tempLineThickness = iActReceiver.DistanceToReal(0);

                ((IShapeDraw)this).SetDrawingColor(color);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// This routine draws a circle with the specifed center and radius using OpenGL
        /// This circle is drawn using multiple segments and as such it should not be modified
        /// after this is complete. If you have to modify a circle just erase it then redraw it.
        /// </summary>
        /// <param name="centerX"></param>
        /// <param name="centerY"></param>
        /// <param name="radius"></param>
        public void DrawCircle(float centerX, float centerY, float radius)
        {
            try
            {
                var linePointList = new List<float>();
                // A full circle is an elliptical arc with ratio 1, no axis rotation and a 2π
                // sweep. Its segments go straight to native code.
                DrawEllipticalArc(centerX, centerY, radius, 1, 0, 0, (float)(2 * Math.PI), linePointList);
                AddPointBuffer(linePointList.ToArray());
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void DrawDashedRectangle(float minX, float minY, float maxX, float maxY,
            int borderColor, int backgroundColor)
        {
            try
            {
                OglNativeMethods.AddSelectionWindowRectangle(true, minX, minY, maxX, maxY, borderColor,
                    backgroundColor);
                // The native call draws the selection rectangle. The border colour is then
                // recorded as current without a GL call, so a following SetColor(borderColor) is
                // skipped, and the antialias setting is applied again.
                currentOGLDrawColor = borderColor;
                SetAntialiasParameters();
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// this routine draws a small cross centered at the point x, y
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void DrawDot(float x, float y)
        {
            try
            {
                // Draws a one-pixel point at (x, y), then a cross whose four arms run from 3 to 10
                // screen pixels out, leaving a 3-pixel gap around the point. At zoom 1 and unit
                // factor 1 the left arm runs from x - 10 to x - 3. The final x, y, x, y entry is a
                // zero-length segment.
                OglNativeMethods.glPointSize(1);
                OglNativeMethods.glBegin(DrawPrimitive.GL_POINTS);
                OglNativeMethods.glVertex2f(x, y);
                OglNativeMethods.glEnd();

                var tempSize = DistanceToReal(10);
                var tempSegment = DistanceToReal(3);
                AddPointBuffer(new[]{ x-tempSize, y, x-tempSegment, y,
                           x+tempSize, y, x+tempSegment, y, x, y-tempSize,
                           x, y-tempSegment, x, y+tempSize, x, y+tempSegment,
                           x, y, x, y});
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void DrawDot(GsiDot dot)
        {
            DrawDot(dot.X, dot.Y);
        }

        public void DrawDotWithoutStyle(float x, float y)
        {
            try
            {
                // Uses whatever point size is current, unlike DrawDot, which sets it to 1.
                OglNativeMethods.glBegin(DrawPrimitive.GL_POINTS);
                OglNativeMethods.glVertex2f(x, y);
                OglNativeMethods.glEnd();
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void DrawEditableHotspot(float x, float y, float hotspotRealSize, int color)
        {
            try
            {
                // Only queued; the hotspot appears when FlushHotspotsDrawn runs. This overload
                // leaves Shape at its default, while the GsiPoint overload sets Square.
                hotSpotsToBeDrawn.Add(new HotspotData { X = x, Y = y, HotspotRealSize = hotspotRealSize, Color = color });
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void DrawEditableHotspot(GsiPoint point, float hotspotRealSize, int color)
        {
            try
            {
                hotSpotsToBeDrawn.Add(new HotspotData { Shape = HotspotShape.Square, X = point.X, Y = point.Y, HotspotRealSize = hotspotRealSize, Color = color });
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void DrawEllipticalArc(float centerX, float centerY, float majorLength, float ratioMinorMajor,
            float axisAngle, float startAngle, float sweepAngle)
        {
            try
            {
                // Builds the arc's segments in a new list and sends them to native code as one
                // block.
                var linePointList = new List<float>();
                DrawEllipticalArc(centerX, centerY, majorLength, ratioMinorMajor, axisAngle, startAngle, sweepAngle,
                    linePointList);
                AddPointBuffer(linePointList.ToArray());
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void DrawEllipticalArc(GsiEllipticalArc ellipticalArc)
        {
            try
            {
                var linePointList = new List<float>();
                DrawEllipticalArc(ellipticalArc.CenterPoint.X, ellipticalArc.CenterPoint.Y,
                    ellipticalArc.MajorLength, ellipticalArc.RatioMinorMajor, ellipticalArc.AxisAngle,
                    ellipticalArc.StartAngle,
                    ellipticalArc.SweepAngle, linePointList);
                AddPointBuffer(linePointList.ToArray());
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        private void DrawEllipticalArc(float centerX, float centerY, float majorLength, float ratioMinorMajor,
            float axisAngle, float startAngle, float sweepAngle, List<float> pointBuffer)
        {
            try
            {
                // A zero radius or zero sweep draws nothing, and a sweep beyond a full turn is
                // clamped to ±2π.
                if (majorLength.Equals(0) || sweepAngle.Equals(0))
                    return;

                var tempSweepAngle = GetUpdatedSweepAngle(sweepAngle);

                // The step angle depends on how many pixels L the larger semi-axis spans. Above
                // 400 px each step is 1/200 rad, about 1257 steps per circle. From 100 to 400 px
                // each step is about 25 px of arc (L 200 gives 0.125 rad, 51 steps), from 25 to
                // 100 px about 5 px (L 50 gives 0.1 rad, 63 steps), and below that about 2 px (L
                // 10 gives 0.2 rad, 32 steps).
                var tempScreenLength = DistanceToPixel(
                    Math.Max(majorLength, majorLength * ratioMinorMajor));

                // every 1 pixel in screen
                var tempDeltaAngle = (tempScreenLength > 400)
                    ? DistanceToReal(tempScreenLength / 200) /
                      Math.Max(majorLength, majorLength * ratioMinorMajor)
                    : (tempScreenLength > 100)
                        ? DistanceToReal(25) /
                          Math.Max(majorLength, majorLength * ratioMinorMajor)
                        : (tempScreenLength > 25)
                            ? DistanceToReal(5) /
                              Math.Max(majorLength, majorLength * ratioMinorMajor)
                            : DistanceToReal(2) /
                              Math.Max(majorLength, majorLength * ratioMinorMajor);
                // We have only 2 points for a line to be 0 and length
                // so divide by that minus 1
                var tempV = (int)Math.Ceiling(Math.Abs(tempSweepAngle) / tempDeltaAngle);

                // The sweep is split into tempV equal steps, the smallest whole number that makes
                // each step no longer than the step angle. The added 1e-5 makes each step a little
                // longer, so after tempV - 1 steps the angle is past the shortened end below, even
                // when float rounding would otherwise leave it just short and add a sliver
                // segment.
                var angleDelta = (float)(Math.Abs(tempSweepAngle) / tempV + 1e-5);

                double tempAngle, tempEndAngle;
                double tempCenterX = centerX;
                double tempCenterY = centerY;

                tempAngle = startAngle;
                tempEndAngle = startAngle + tempSweepAngle;

                // tempMinorLength = added in case in future we want to draw eliptcial arcs with a different minor axis length
                var tempMinorLength = majorLength * ratioMinorMajor;

                if (axisAngle.Equals(0))
                {
                    // for axisAngle==0 avoid trigonometry functions calculation
                    // increasing going counterclockwise..
                    if (tempSweepAngle > 0)
                    {
                        // The loop stops one step before the end, and the last segment is aimed at
                        // the exact end angle, tempEndAngle + angleDelta. Example: a sweep of π/2
                        // in 4 steps gives segments ending near 0.393, 0.785 and 1.178, then one
                        // from about 1.178 to exactly 1.571.
                        tempEndAngle -= angleDelta;

                        while (tempAngle < tempEndAngle)
                        {
                            pointBuffer.Add((float)(tempCenterX + majorLength * Math.Cos(tempAngle)));
                            pointBuffer.Add((float)(tempCenterY + tempMinorLength * Math.Sin(tempAngle)));
                            tempAngle += angleDelta;
                            pointBuffer.Add((float)(tempCenterX + majorLength * Math.Cos(tempAngle)));
                            pointBuffer.Add((float)(tempCenterY + tempMinorLength * Math.Sin(tempAngle)));
                        }

                        pointBuffer.Add((float)(tempCenterX + majorLength * Math.Cos(tempAngle)));
                        pointBuffer.Add((float)(tempCenterY + tempMinorLength * Math.Sin(tempAngle)));

                        pointBuffer.Add((float)(tempCenterX + majorLength * Math.Cos(tempEndAngle + angleDelta)));

                        pointBuffer.Add((float)(tempCenterY + tempMinorLength * Math.Sin(tempEndAngle + angleDelta)));
                    }
                    else
                    {
                        // Negative sweeps mirror the case above and step the angle downward to the
                        // same kind of exact end.
                        tempEndAngle += angleDelta;

                        while (tempAngle > tempEndAngle)
                        {
                            pointBuffer.Add((float)(tempCenterX + majorLength * Math.Cos(tempAngle)));
                            pointBuffer.Add((float)(tempCenterY + tempMinorLength * Math.Sin(tempAngle)));
                            tempAngle -= angleDelta;
                            pointBuffer.Add((float)(tempCenterX + majorLength * Math.Cos(tempAngle)));
                            pointBuffer.Add((float)(tempCenterY + tempMinorLength * Math.Sin(tempAngle)));
                        }
                        pointBuffer.Add((float)(tempCenterX + majorLength * Math.Cos(tempAngle)));
                        pointBuffer.Add((float)(tempCenterY + tempMinorLength * Math.Sin(tempAngle)));

                        pointBuffer.Add((float)(tempCenterX + majorLength * Math.Cos(tempEndAngle - angleDelta)));
                        pointBuffer.Add((float)(tempCenterY + tempMinorLength * Math.Sin(tempEndAngle - angleDelta)));
                    }

                }
                else
                {
                    // Each point (a cos θ, b sin θ) of the unrotated ellipse is rotated by
                    // axisAngle about the centre: x' = x cos - y sin and y' = x sin + y cos. The
                    // axisAngle 0 branch above skips this trigonometry.
                    var tempCosAxisRotation = Math.Cos(axisAngle);
                    var tempSenAxisRotation = Math.Sin(axisAngle);

                    // increasing going counterclockwise ..
                    if (tempSweepAngle > 0)
                    {
                        tempEndAngle -= angleDelta;

                        double tempX, tempY;
                        while (tempAngle < tempEndAngle)
                        {
                            tempX = majorLength * Math.Cos(tempAngle);
                            tempY = tempMinorLength * Math.Sin(tempAngle);

                            pointBuffer.Add((float)(tempCenterX + (tempX * tempCosAxisRotation - tempY * tempSenAxisRotation)));
                            pointBuffer.Add((float)(tempCenterY + (tempX * tempSenAxisRotation + tempY * tempCosAxisRotation)));

                            tempAngle += angleDelta;
                            tempX = majorLength * Math.Cos(tempAngle);
                            tempY = tempMinorLength * Math.Sin(tempAngle);

                            pointBuffer.Add((float)(tempCenterX + (tempX * tempCosAxisRotation - tempY * tempSenAxisRotation)));
                            pointBuffer.Add((float)(tempCenterY + (tempX * tempSenAxisRotation + tempY * tempCosAxisRotation)));
                        }
                        tempX = majorLength * Math.Cos(tempAngle);
                        tempY = tempMinorLength * Math.Sin(tempAngle);

                        pointBuffer.Add((float)(tempCenterX + (tempX * tempCosAxisRotation - tempY * tempSenAxisRotation)));
                        pointBuffer.Add((float)(tempCenterY + (tempX * tempSenAxisRotation + tempY * tempCosAxisRotation)));

                        tempX = majorLength * Math.Cos(tempEndAngle + angleDelta);
                        tempY = tempMinorLength * Math.Sin(tempEndAngle + angleDelta);

                        pointBuffer.Add((float)(tempCenterX + (tempX * tempCosAxisRotation - tempY * tempSenAxisRotation)));
                        pointBuffer.Add((float)(tempCenterY + (tempX * tempSenAxisRotation + tempY * tempCosAxisRotation)));
                    }
                    else
                    {
                        tempEndAngle += angleDelta;

                        double tempX, tempY;
                        while (tempAngle > tempEndAngle)
                        {
                            tempX = majorLength * Math.Cos(tempAngle);
                            tempY = tempMinorLength * Math.Sin(tempAngle);

                            pointBuffer.Add((float)(tempCenterX + (tempX * tempCosAxisRotation - tempY * tempSenAxisRotation)));
                            pointBuffer.Add((float)(tempCenterY + (tempX * tempSenAxisRotation + tempY * tempCosAxisRotation)));

                            tempAngle -= angleDelta;
                            tempX = majorLength * Math.Cos(tempAngle);
                            tempY = tempMinorLength * Math.Sin(tempAngle);

                            pointBuffer.Add((float)(tempCenterX + (tempX * tempCosAxisRotation - tempY * tempSenAxisRotation)));
                            pointBuffer.Add((float)(tempCenterY + (tempX * tempSenAxisRotation + tempY * tempCosAxisRotation)));
                        }
                        tempX = majorLength * Math.Cos(tempAngle);
                        tempY = tempMinorLength * Math.Sin(tempAngle);

                        pointBuffer.Add((float)(tempCenterX + (tempX * tempCosAxisRotation - tempY * tempSenAxisRotation)));
                        pointBuffer.Add((float)(tempCenterY + (tempX * tempSenAxisRotation + tempY * tempCosAxisRotation)));

                        tempX = majorLength * Math.Cos(tempEndAngle - angleDelta);
                        tempY = tempMinorLength * Math.Sin(tempEndAngle - angleDelta);

                        pointBuffer.Add((float)(tempCenterX + (tempX * tempCosAxisRotation - tempY * tempSenAxisRotation)));
                        pointBuffer.Add((float)(tempCenterY + (tempX * tempSenAxisRotation + tempY * tempCosAxisRotation)));
                    }
                }
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// Example: a sweep of 7 rad becomes 2π and -10 rad becomes -2π; smaller sweeps pass
        /// through unchanged.
        /// </summary>
        private static float GetUpdatedSweepAngle(float sweepAngle)
        {
            var tempSweepAngle = sweepAngle;
            var maxSweepAngle = (float)(2 * Math.PI);
            if (sweepAngle > maxSweepAngle)
            {
                tempSweepAngle = maxSweepAngle;
            }
            else if (sweepAngle < -maxSweepAngle)
            {
                tempSweepAngle = -maxSweepAngle;
            }
            return tempSweepAngle;
        }

        public void DrawHotspotArrow(GsiPoint point, float direction, float hotspotRealSize, int color)
        {
            try
            {
                // Queued as a triangle pointing along direction and drawn, like the other
                // hotspots, when FlushHotspotsDrawn runs.
                hotSpotsToBeDrawn.Add(new HotspotData
                {
                    Shape = HotspotShape.Triangle,
                    X = point.X,
                    Y = point.Y,
                    HotspotRealSize = hotspotRealSize,
                    Direction = direction,
                    Color = color
                });
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void DrawHotspotArrow(float x, float y, float direction, float hotspotRealSize, int color)
        {
            try
            {
                hotSpotsToBeDrawn.Add(new HotspotData
                {
                    Shape = HotspotShape.Triangle,
                    X = x,
                    Y = y,
                    HotspotRealSize = hotspotRealSize,
                    Direction = direction,
                    Color = color
                });
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void DrawImage(GsiImage image)
        {
            try
            {
                // Looks up the cached texture by image id. If the image's change sequence differs,
                // a changed size recreates the texture below and an equal size re-uploads into the
                // existing texture. The image is then drawn as a quad of ImageWidth by ImageHeight
                // at Location, rotated by ImageAngle.
                Texture imageTexture = null;
                for (var i = 0; i < textureList.Count; i++)
                {
                    if (textureList[i].AssociatedImageId != image.Id)
                        continue;
                    imageTexture = textureList[i];
                    if (imageTexture.ImageDataChangeSequenceId != image.ImageDataChangeSequenceId)
                    {
                        uint[] texId = { imageTexture.TextureId };
                        bool imgSizeChanged;
                        lock (image.SyncRoot)
                        {
                            // The bitmap size is read under the image's SyncRoot lock, as is the
                            // building of a new texture below.
                            imgSizeChanged = image.ImageData.Width != imageTexture.ImageWidth ||
                                             image.ImageData.Height != imageTexture.ImageHeight;
                        }

                        if (imgSizeChanged)
                        {
                            OglNativeMethods.glDeleteTextures(1, texId);
                            textureList.Remove(imageTexture);
                            imageTexture = null;
                        }
                        else
                        {
                            // We just need to update the existing texture
                            LoadImageAsSubImage(image, imageTexture);
                        }
                    }

                    break;
                }

                // Reached for an image without a texture yet, or for one whose size changed and
                // whose old texture was just deleted.
                if (imageTexture == null)
                {
                    uint texId;
                    lock (image.SyncRoot)
                    {
                        texId = LoadImageAsTexture(image.ImageData);
                    }

                    // The texture records the image size, not the padded size, so the next call
                    // can detect a size change.
                    imageTexture = new Texture(texId, image.Id, image.ImageDataChangeSequenceId,
                        image.ImageData.Width,
                        image.ImageData.Height);
                    textureList.Add(imageTexture);
                }

                // rect is the image size, so DrawTexture shows only the part of the padded texture
                // that the image occupies.
                var rect = new Rectangle(0, 0, image.ImageData.Width, image.ImageData.Height);
                DrawTexture(imageTexture.TextureId, image.Location, image.ImageWidth, image.ImageHeight,
                    image.ImageAngle,
                    rect);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// Draws the image and the current overlay shapes into a new padded bitmap and overwrites
        /// the texture's contents with glTexSubImage2D, keeping the texture name. The padded size
        /// is worked out as in LoadImageAsTexture(Image), so it matches the existing texture as
        /// long as the image size is the same, which DrawImage checks before calling this.
        /// </summary>
        private void LoadImageAsSubImage(GsiImage image, Texture texture)
        {
            try
            {
                var texId = new[] { texture.TextureId };
                // get the horizontal and vertical texture bounds for this image.
                var texBounds = new int[1];
                OglNativeMethods.glGetIntegerv(GlNativeMethods.GL_MAX_TEXTURE_SIZE, texBounds);

                // the following code finds the closest power of 2 for
                // the image width and height.
                var tempWidth = image.ImageData.Width;
                var tempX = 0;
                while (tempWidth > 0)
                {
                    tempX++;
                    tempWidth >>= 1;
                }

                tempWidth = (int)Math.Pow(2, tempX);
                tempWidth = Math.Min(tempWidth, texBounds[0]);

                var tempHeight = image.ImageData.Height;
                tempX = 0;
                while (tempHeight > 0)
                {
                    tempX++;
                    tempHeight >>= 1;
                }

                tempHeight = (int)Math.Pow(2, tempX);
                tempHeight = Math.Min(tempHeight, texBounds[0]);

                OglNativeMethods.glEnable(GlNativeMethods.GL_TEXTURE_2D);
                OglNativeMethods.glBindTexture(GlNativeMethods.GL_TEXTURE_2D, texId[0]);
                OglNativeMethods.glTexParameterf(GlNativeMethods.GL_TEXTURE_2D, GlNativeMethods.GL_TEXTURE_WRAP_S, GlNativeMethods.GL_REPEAT);
                OglNativeMethods.glTexParameterf(GlNativeMethods.GL_TEXTURE_2D, GlNativeMethods.GL_TEXTURE_WRAP_T, GlNativeMethods.GL_REPEAT);
                OglNativeMethods.glTexParameterf(GlNativeMethods.GL_TEXTURE_2D, GlNativeMethods.GL_TEXTURE_MAG_FILTER, GlNativeMethods.GL_NEAREST);
                OglNativeMethods.glTexParameterf(GlNativeMethods.GL_TEXTURE_2D, GlNativeMethods.GL_TEXTURE_MIN_FILTER, GlNativeMethods.GL_NEAREST);
                OglNativeMethods.glTexEnvf(GlNativeMethods.GL_TEXTURE_ENV, GlNativeMethods.GL_TEXTURE_ENV_MODE, GlNativeMethods.GL_REPLACE);

                var frameBmp = new Bitmap(tempWidth, tempHeight);
                var g1 = Graphics.FromImage(frameBmp);
                var xratio = Math.Min(frameBmp.Width, image.ImageData.Width);
                var yratio = Math.Min(frameBmp.Height, image.ImageData.Height);
                var frameRect = new RectangleF(0, 0, xratio, yratio);
                var sourceRect = new RectangleF(0, 0, image.ImageData.Width, image.ImageData.Height);
                g1.DrawImage(image.ImageData, frameRect, sourceRect, GraphicsUnit.Pixel);

                DrawOtherShapes(g1,(float)xratio / image.ImageData.Width, (float)yratio / image.ImageData.Height);
                g1.Dispose();

                lock (image.SyncRoot)
                {
                    var rectangle = new Rectangle(0, 0, frameBmp.Width, frameBmp.Height);
                    // Format32bppArgb stores B, G, R, A bytes per pixel, which matches the GL_BGRA
                    // upload.
                    var bmpData1 = frameBmp.LockBits(rectangle, ImageLockMode.ReadOnly,
                        PixelFormat.Format32bppArgb);

                    OglNativeMethods.glTexSubImage2D(GlNativeMethods.GL_TEXTURE_2D, 0, 0, 0, frameBmp.Width,
                        frameBmp.Height, GlNativeMethods.GL_BGRA, GlNativeMethods.GL_UNSIGNED_BYTE,
                        bmpData1.Scan0);
                    frameBmp.UnlockBits(bmpData1);
                }

                frameBmp.Dispose();

                OglNativeMethods.glDisable(GlNativeMethods.GL_TEXTURE_2D);
                return;
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// Returns 2 raised to the bit length of size, capped at GL_MAX_TEXTURE_SIZE: 100 gives
        /// 128, 128 gives 256 and 0 gives 1. If the GL query throws, it returns 0.
        /// </summary>
        public int GetMinSize(int size)
        {
            try
            {
                var texSize = new int[1];
                OglNativeMethods.glGetIntegerv(GlNativeMethods.GL_MAX_TEXTURE_SIZE, texSize);

                var temp = size;
                var tempX = 0;
                while (temp > 0)
                {
                    tempX++;
                    temp >>= 1;
                }

                temp = (int)Math.Pow(2, tempX);
                temp = Math.Min(temp, texSize[0]);
                return temp;
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
                return 0;
            }
        }

        public int GetMaxSize()
        {
            var texSize = new int[1];
            OglNativeMethods.glGetIntegerv(GlNativeMethods.GL_MAX_TEXTURE_SIZE, texSize);
            return texSize[0];
        }

        /// <summary>
        /// Copies the bitmap's pixels straight into the framebuffer, with its first row at the
        /// raster position (x, y). The pixel zoom of (1, -1) makes rows advance downward on screen,
        /// so the top row comes first and the image appears upright; popping the pushed attributes
        /// restores the zoom afterwards.
        /// </summary>
        public unsafe void DrawImage(Bitmap bitmap, float x, float y)
        {
            try
            {
                OglNativeMethods.glPushAttrib(0x20); // GL_PIXEL_MODE_BIT
                OglNativeMethods.glRasterPos2f(x, y);
                var bmpData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly,
                    bitmap.PixelFormat);
                OglNativeMethods.glPixelZoom(1.0f, -1.0f);

                // The locked data is sent as 8-bit BGRA, four bytes per pixel.
                OglNativeMethods.glDrawPixels(bmpData.Width, bmpData.Height, GlNativeMethods.GL_BGRA,
                    GlNativeMethods.GL_UNSIGNED_BYTE, (byte*)bmpData.Scan0.ToPointer());
                bitmap.UnlockBits(bmpData);
                OglNativeMethods.glPopAttrib();
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// A segment is four floats, x1, y1, x2, y2, the layout that every point buffer in this
        /// class uses.
        /// </summary>
        public void DrawLine(float x1, float y1, float x2, float y2)
        {
            AddPointBuffer(new float[] { x1, y1, x2, y2 });
        }

        public void DrawLine(GsiPoint startPoint, GsiPoint endPoint)
        {
            AddPointBuffer(new[] { startPoint.X, startPoint.Y, endPoint.X, endPoint.Y });
        }

        public void DrawLine(GsiLine ln)
        {
            AddPointBuffer(new[] { ln.StartPoint.X, ln.StartPoint.Y, ln.EndPoint.X, ln.EndPoint.Y });
        }

        public void DrawNonDashedRectangle(float minX, float minY, float maxX, float maxY,
            int borderColor, int backgroundColor)
        {
            try
            {
                // Works like DrawDashedRectangle with the native flag false, and records the
                // border colour as current in the same way.
                OglNativeMethods.AddSelectionWindowRectangle(false, minX, minY, maxX, maxY, borderColor,
                    backgroundColor);
                currentOGLDrawColor = borderColor;
                SetAntialiasParameters();
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// this routine draws a line linking x and y points using OpenGL
        /// x and y are float percentages and should be translated to
        /// pixel CAD units in the calling routine
        /// If closed is false don't draw the last to first segment
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="closed"></param>
        public void DrawPolyline(float[] x, float[] y, bool closed)
        {
            try
            {
                // Writes four floats per segment: n - 1 segments for an open line and n for a
                // closed one. Three closed points, for example, give 12 floats for 0→1, 1→2 and
                // 2→0. If y is shorter than x, the index error is caught and logged and nothing is
                // drawn.
                var tempCoordinates = !closed ? new float[4 * (x.Length - 1)] : new float[4 * x.Length];
                int i;
                for (i = 0; i < x.Length - 1; i++)
                {
                    tempCoordinates[i * 4] = x[i];
                    tempCoordinates[i * 4 + 1] = y[i];
                    tempCoordinates[i * 4 + 2] = x[i + 1];
                    tempCoordinates[i * 4 + 3] = y[i + 1];
                }

                // After the loop i is the last index, so the closing segment runs from the last
                // point back to the first.
                if (closed)
                {
                    tempCoordinates[i * 4] = x[i];
                    tempCoordinates[i * 4 + 1] = y[i];
                    tempCoordinates[i * 4 + 2] = x[0];
                    tempCoordinates[i * 4 + 3] = y[0];
                }

                AddPointBuffer(tempCoordinates);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void DrawPolyline(GsiPolyline polyline)
        {
            try
            {
                // Fewer than two vertices draw nothing, which also keeps the size 4 × (n - 1) from
                // going negative.
                if (polyline.Vertices.Count <= 1)
                    return;

                var tempCoordinates = !polyline.Closed ? new float[4 * (polyline.Vertices.Count - 1)] : new float[4 * polyline.Vertices.Count];

                int i = 0, j = 1, k = 0;
                for (; j < polyline.Vertices.Count; j++)
                {
                    tempCoordinates[k++] = polyline.Vertices[i].X;
                    tempCoordinates[k++] = polyline.Vertices[i].Y;
                    tempCoordinates[k++] = polyline.Vertices[j].X;
                    tempCoordinates[k++] = polyline.Vertices[j].Y;
                    i++;
                }

                // j ends at the vertex count, so j - 1 is the last vertex.
                if (polyline.Closed)
                {
                    tempCoordinates[k++] = polyline.Vertices[j - 1].X;
                    tempCoordinates[k++] = polyline.Vertices[j - 1].Y;
                    tempCoordinates[k++] = polyline.Vertices[0].X;
                    tempCoordinates[k++] = polyline.Vertices[0].Y;
                }

                AddPointBuffer(tempCoordinates);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void DrawPolyline(GsiPoint[] vertices, bool closed)
        {
            try
            {
                if (vertices.Length < 2)
                    return;

                var tempCoordinates = !closed ? new float[4 * (vertices.Length - 1)] : new float[4 * vertices.Length];

                int i = 0, j = 1, k = 0;
                for (; j < vertices.Length; j++)
                {
                    tempCoordinates[k++] = vertices[i].X;
                    tempCoordinates[k++] = vertices[i].Y;
                    tempCoordinates[k++] = vertices[j].X;
                    tempCoordinates[k++] = vertices[j].Y;
                    i++;
                }

                if (closed)
                {
                    tempCoordinates[k++] = vertices[j - 1].X;
                    tempCoordinates[k++] = vertices[j - 1].Y;
                    tempCoordinates[k++] = vertices[0].X;
                    tempCoordinates[k++] = vertices[0].Y;
                }

                AddPointBuffer(tempCoordinates);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void DrawPolyline(bool closed, params GsiPoint[] vertices)
        {
            try
            {
                if (vertices.Length < 2)
                    return;

                var tempCoordinates = !closed ? new float[4 * (vertices.Length - 1)] : new float[4 * vertices.Length];

                int i = 0, j = 1, k = 0;
                for (; j < vertices.Length; j++)
                {
                    tempCoordinates[k++] = vertices[i].X;
                    tempCoordinates[k++] = vertices[i].Y;
                    tempCoordinates[k++] = vertices[j].X;
                    tempCoordinates[k++] = vertices[j].Y;
                    i++;
                }

                if (closed && vertices.Length != 0)
                {
                    tempCoordinates[k++] = vertices[j - 1].X;
                    tempCoordinates[k++] = vertices[j - 1].Y;
                    tempCoordinates[k++] = vertices[0].X;
                    tempCoordinates[k++] = vertices[0].Y;
                }

                AddPointBuffer(tempCoordinates);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// Assumes page vertex data
        /// </summary>
        /// <param name="closed"></param>
        /// <param name="vertices"></param>
        public void DrawPolyline(bool closed, params float[] vertices)
        {
            try
            {
                // vertices holds interleaved x, y pairs, and fewer than two points draw nothing.
                // The buffer holds four floats per point, exactly the closed case: three points (6
                // floats) give 12 floats for 0→1, 1→2 and 2→0.
                if (vertices.Length < 4)
                    return;

                float[] tempCoordinates;
                if (closed)
                {
                    tempCoordinates = new float[vertices.Length * 2];
                    // Size * 4 line segments + last line segment + 1st point at index 0.
                    var j = 0;
                    var k = 0;
                    for (var i = 2; i < vertices.Length; i += 2)
                    {
                        tempCoordinates[k++] = vertices[j];
                        tempCoordinates[k++] = vertices[j + 1];
                        tempCoordinates[k++] = vertices[i];
                        tempCoordinates[k++] = vertices[i + 1];
                        j += 2;
                    }

                    // The closing segment runs from the last pair back to the first.
                    tempCoordinates[k++] = vertices[vertices.Length - 2];
                    tempCoordinates[k++] = vertices[vertices.Length - 1];
                    tempCoordinates[k++] = vertices[0];
                    tempCoordinates[k++] = vertices[1];
                }
                else
                {
                    tempCoordinates = new float[vertices.Length * 2];
                    // Size * 4 line segments + last line segment + 1st point at index 0.
                    var j = 0;
                    for (int i = 2, k = 0; i < vertices.Length; i += 2)
                    {
                        tempCoordinates[k++] = vertices[j];
                        tempCoordinates[k++] = vertices[j + 1];
                        tempCoordinates[k++] = vertices[i];
                        tempCoordinates[k++] = vertices[i + 1];
                        j += 2;
                    }
                }

                AddPointBuffer(tempCoordinates);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void DrawRectangle(GsiRectangle rect)
        {
            try
            {
                // The four edges as segments: the bottom from left to right, up the right side,
                // the top from right to left and down the left side, 16 floats in all.
                var tempCoordinates = new float[16]
                {
                    rect.LowerLeftPoint.X, rect.LowerLeftPoint.Y, rect.UpperRightPoint.X, rect.LowerLeftPoint.Y,
                    rect.UpperRightPoint.X, rect.LowerLeftPoint.Y,
                    rect.UpperRightPoint.X, rect.UpperRightPoint.Y,
                    rect.UpperRightPoint.X, rect.UpperRightPoint.Y,
                    rect.LowerLeftPoint.X, rect.UpperRightPoint.Y,
                    rect.LowerLeftPoint.X, rect.UpperRightPoint.Y,
                    rect.LowerLeftPoint.X, rect.LowerLeftPoint.Y
                };

                AddPointBuffer(tempCoordinates);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// this routine stops writing, uses an unsafe block to get managed data to native float *
        /// </summary>
        /// <param name="pointBufferArray"></param>
        private static unsafe void AddPointBuffer(float[] pointBufferArray)
        {
            try
            {
                // Pins the array so the garbage collector cannot move it while native code reads
                // its length in floats, that is length / 4 segments.
                fixed (float* ptr = pointBufferArray)
                    OglNativeMethods.AddPointBuffer(ptr, pointBufferArray.Length);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public unsafe void Save2Picture(int x, int y, int width, int height,
            string filename) //Stabilizsation uses this function only
        {
            try
            {
                // Flush and finish complete all GL work before the front buffer is read.
                // glReadPixels returns rows bottom-up, so the bitmap is flipped before saving;
                // Rotate180FlipX amounts to a flip about the horizontal axis.
                OglNativeMethods.glFlush();
                OglNativeMethods.glFinish();
                // Call OpenGL commands.
                OglNativeMethods.glReadBuffer(GlNativeMethods.GL_FRONT);
                var pixelFormat = PixelFormat.Format32bppArgb;
                var bitmapLockFlag = ImageLockMode.WriteOnly;
                var image = new Bitmap(width, height, pixelFormat);
                var rect = new Rectangle(0, 0, image.Width, image.Height);
                var bitmapData = image.LockBits(rect, bitmapLockFlag, pixelFormat);
                OglNativeMethods.glReadPixels(x, y, width, height, readingPixelFormat,
                    GlNativeMethods.GL_UNSIGNED_BYTE, (byte*)bitmapData.Scan0.ToPointer());
                image.UnlockBits(bitmapData);
                image.RotateFlip(RotateFlipType.Rotate180FlipX);
                image.Save(filename);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void DrawRectangle(GsiPoint lowerLeftPoint, GsiPoint upperRightPoint)
        {
            try
            {
                var tempCoordinates = new float[16]
                {
                    lowerLeftPoint.X, lowerLeftPoint.Y, upperRightPoint.X, lowerLeftPoint.Y,
                    upperRightPoint.X, lowerLeftPoint.Y,
                    upperRightPoint.X, upperRightPoint.Y,
                    upperRightPoint.X, upperRightPoint.Y,
                    lowerLeftPoint.X, upperRightPoint.Y,
                    lowerLeftPoint.X, upperRightPoint.Y,
                    lowerLeftPoint.X, lowerLeftPoint.Y
                };

                AddPointBuffer(tempCoordinates);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void DrawRectangle(float minX, float minY, float maxX, float maxY)
        {
            try
            {
                var tempCoordinates = new float[16]
                {
                    minX, minY, maxX, minY,
                    maxX, minY, maxX, maxY,
                    maxX, maxY, minX, maxY,
                    minX, maxY, minX, minY
                };

                AddPointBuffer(tempCoordinates);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// Draws each shape in its own colour and thickness through one shared point buffer. The
        /// buffer is sent whenever it holds more than 50,000 floats, and once more at the end.
        /// </summary>
        public void DrawShapes(IEnumerable<GsiShape> shapeList)
        {
            try
            {
                var pointBuffer = new List<float>();

                foreach (var shape in shapeList)
                {
                    DrawShapesWithShapeColors(shape, pointBuffer);
                    PushPointBufferIfTooLarge(pointBuffer);
                }

                PushAndClearPointBuffer(pointBuffer);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// This routine draws all the shapes attached to the objects that are currently being displayed in the image.
        /// It also draws a few leftover items from the GsiTextDlg.cs. I don't think we should do that if we can avoid
        /// it because it makes the architecture too confusing.
        /// </summary>
        public void DrawShapes(GsiShape shape)
        {
            // Uses the current colour and thickness rather than the shape's own.
            try
            {
                var pointBuffer = new List<float>();

                DrawShapes(shape, pointBuffer);

                PushAndClearPointBuffer(pointBuffer);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void DrawShapes()
        {
            try
            {
                // Combines the overlay shapes with the centre cross and draws them in their own
                // colours. It then sets the line width back to 3 screen pixels, because
                // SetLineThickness turns DistanceToReal(3) back into 3.
                var combinedShapes = new List<GsiShape>();
                if (_shapes.Count > 0)
                    combinedShapes.AddRange(_shapes);
                if (leftRightLine != null && topBottomLine != null)
                {
                    combinedShapes.Add(leftRightLine);
                    combinedShapes.Add(topBottomLine);
                }

                var pointBuffer = new List<float>();
                foreach (var shape in combinedShapes)
                {
                    DrawShapesWithShapeColors(shape, pointBuffer);
                    PushPointBufferIfTooLarge(pointBuffer);
                }

                PushAndClearPointBuffer(pointBuffer);
                SetLineThickness(DistanceToReal(3));
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        private void DrawShapesCustom(GsiShape shape)
        {
            try
            {
                if (shape == null)
                    return;

                GsiLine ln;
                switch (shape.ShapeType)
                {
                    case GsiShapeType.Line:
                        ln = shape as GsiLine;
                        // color
                        SetColor(shape.Color);

                        // Mask
                        OglNativeMethods.glBegin(DrawPrimitive.GL_LINES);
                        OglNativeMethods.glVertex2f(ln.StartPoint.X, ln.StartPoint.Y);
                        OglNativeMethods.glVertex2f(ln.EndPoint.X, ln.EndPoint.Y);
                        OglNativeMethods.glEnd();

                        OglNativeMethods.glFlush();
                        break;

                    case GsiShapeType.SimpleText:
                        break;
                }
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// Adds one shape to pointBuffer in the current colour. Shapes drawn outside the buffer
        /// (custom shapes, images, hatches, text) first push what is buffered, so earlier segments
        /// are drawn before them. On this path set/clear-data markers, elliptical arcs, rectangular
        /// arrays, paths, Béziers and dashed lines add nothing.
        /// </summary>
        private void DrawShapes(GsiShape shape, List<float> pointBuffer)
        {
            try
            {
                var drawCustom = false;

                if (shapeDrawCustom != null && shapeDrawCustom.CustomDrawSupported(shape))
                {
                    drawCustom = true;
                }

                if (drawCustom)
                {
                    PushAndClearPointBuffer(pointBuffer);

                    // The custom drawer receives this canvas as IShapeDraw, together with the
                    // current drawing mode.
                    SetLineThickness(shape.Thickness);
                    shapeDrawCustom.DrawShape(shape, currentDrawingMode, iShapeDraw);
                    return;
                }

                switch (shape.ShapeType)
                {
                    case GsiShapeType.SetShapeData:
                    case GsiShapeType.ClearShapeData:
                        break;

                    case GsiShapeType.Dot:
                        DrawDot((GsiDot)shape, pointBuffer);
                        break;

                    case GsiShapeType.Line:
                        DrawLine((GsiLine)shape, pointBuffer);
                        break;

                    case GsiShapeType.Image:
                        PushAndClearPointBuffer(pointBuffer);
                        DrawImage((GsiImage)shape);
                        break;

                    case GsiShapeType.Polyline:
                        DrawPolyline((GsiPolyline)shape, pointBuffer);
                        break;

                    case GsiShapeType.Hatch:
                        PushAndClearPointBuffer(pointBuffer);
                        var hatchData = ((GsiHatch)shape).GetLoadedData();
                        OglNativeMethods.AddCbnFloatBuffer(hatchData, hatchData.Length);
                        break;

                    case GsiShapeType.SimpleText:
                        PushAndClearPointBuffer(pointBuffer);
                        var simpleText = (GsiSimpleText)shape;
                        DrawText(simpleText);
                        break;

                    case GsiShapeType.Text:
                        PushAndClearPointBuffer(pointBuffer);
                        var text = (GsiText)shape;
                        DrawText(text);
                        break;
                    case GsiShapeType.EllipticalArc:
                        break;
                    case GsiShapeType.RectangularArray:
                        break;
                    case GsiShapeType.Path:
                        break;
                    case GsiShapeType.Bezier:
                        break;
                    case GsiShapeType.DashedLine:
                        break;
                }
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// 50,000 floats are 12,500 segments. Above that the buffer is sent and cleared, which
        /// keeps each native block near that size.
        /// </summary>
        private static void PushPointBufferIfTooLarge(List<float> pointBuffer)
        {
            if (pointBuffer.Count > 50000)
            {
                AddPointBuffer(pointBuffer.ToArray());
                pointBuffer.Clear();
                PushAndClearPointBuffer(pointBuffer);
            }
        }

        private static void PushAndClearPointBuffer(List<float> pointBuffer)
        {
            AddPointBuffer(pointBuffer.ToArray());
            pointBuffer.Clear();
        }

        public void DrawShapesWithShapeColors(IEnumerable<GsiShape> shapeList)
        {
            // Separate drawing in to small blocks to avoid problems
            var pointBuffer = new List<float>();
            // Works like DrawShapes(IEnumerable) but without its own try block; the per-shape
            // method still catches errors for each shape.
            foreach (var shape in shapeList)
            {
                DrawShapesWithShapeColors(shape, pointBuffer);
                PushPointBufferIfTooLarge(pointBuffer);
            }

            PushAndClearPointBuffer(pointBuffer);
        }

        /// <summary>
        /// As soon as we would like to draw the line segment in its own color
        /// rather than the selection or focus colors, we use this routine.
        /// </summary>
        public void DrawShapesWithShapeColors(GsiShape shape)
        {
            try
            {
                // We cannot include the pointBuffer as a member variable of GsiDrawnShapes because the
                // objects may not get flushed properly. This functionality depends on the stack.
                var pointBuffer = new List<float>();
                DrawShapesWithShapeColors(shape, pointBuffer);
                PushAndClearPointBuffer(pointBuffer);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        private void DrawText(GsiSimpleText text)
        {
            try
            {
                // Builds the transform from the text's integer glyph units to real coordinates.
                // With MatrixOrder.Append the steps apply in this order: scale, shear by
                // tan(ItalicAngle), rotate by TextAngle in degrees (π/2 becomes 90), and translate
                // to Location. The six matrix elements go to native code with the glyph data.
                var textMatrix = new Matrix();
                textMatrix.Scale(text.ScaleX / TextNativeMethods.IntegerScale,
                    text.ScaleY / TextNativeMethods.IntegerScale,
                    MatrixOrder.Append);
                textMatrix.Shear((float)Math.Tan(text.ItalicAngle), 0, MatrixOrder.Append);
                textMatrix.Rotate(text.TextAngle * 180 / (float)Math.PI, MatrixOrder.Append);
                textMatrix.Translate(text.Location.X, text.Location.Y, MatrixOrder.Append);
                var loadedData = text.GetLoadedData();
                OglNativeMethods.AddCbnIntBufferWithTransformMatrix(textMatrix.Elements, loadedData,
                    loadedData.Length);
                textMatrix.Dispose();
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        private void DrawText(GsiText text)
        {
            try
            {
                var textMatrix = new Matrix();
                textMatrix.Scale(text.ScaleX / TextNativeMethods.IntegerScale,
                    text.ScaleY / TextNativeMethods.IntegerScale,
                    MatrixOrder.Append);
                textMatrix.Shear((float)Math.Tan(text.ItalicAngle), 0, MatrixOrder.Append);
                textMatrix.Rotate(text.TextAngle * 180 / (float)Math.PI, MatrixOrder.Append);
                textMatrix.Translate(text.Location.X, text.Location.Y, MatrixOrder.Append);
                var loadedData = text.GetLoadedData();
                OglNativeMethods.AddCbnIntBufferWithTransformMatrix(textMatrix.Elements, loadedData,
                    loadedData.Length);
                textMatrix.Dispose();
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void DrawText(string fontFaceName, FontStyle fontStyle, float x, float y, float height,
            float angle, string text, int color)
        {
            try
            {
                // Only x, y, text and color are used: the text is drawn with the canvas's
                // bitmap-font lists at the raster position (x, y).
                OglNativeMethods.glRasterPos2f(x, y);
                DrawStr(text, color);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// Draws str at the current raster position using this canvas's bitmap-font display lists.
        /// </summary>
        private void DrawStr(string str, int color)
        {
            try
            {
                if (isFirstCall == 1)
                {
                    isFirstCall = 0;
                    // The lists are built from this canvas's hDC the first time it draws text.
                    lists = OglNativeMethods.glGenLists(max_char);
                    OglNativeMethods.wglUseFontBitmaps(hDC, 0, max_char, (int)lists);
                }

                SetColor(color);
                // The display-list state is saved and restored around the calls. Each character
                // calls the list at lists plus its char code, and each glyph bitmap moves the
                // raster position on, so the characters follow one another.
                OglNativeMethods.glPushAttrib(0x20000); // GL_LIST_BIT

                for (int i = 0; i < str.Length; i++)
                    OglNativeMethods.glCallList(lists + str[i]);

                OglNativeMethods.glPopAttrib();
                OglNativeMethods.glFlush();
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void EnableDashMode()
        {
            EnableDashMode1();
        }

        private static void EnableDashMode1()
        {
            try
            {
                // Stippled lines stay on until DisableDashMode, with a repeat factor of 1.
                OglNativeMethods.glEnable(GlNativeMethods.GL_LINE_STIPPLE);
                ushort stippleRatio = 0x5555;
                OglNativeMethods.glLineStipple(1, stippleRatio);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void FillPolygon(float[] x, float[] y)
        {
            // The native fill takes x, y, z triples of doubles, and z stays 0 from the array's
            // default. Example: x {0, 10} and y {0, 5} become {0, 0, 0, 10, 5, 0}.
            var pointArray = new double[x.Length * 3];
            for (var i = 0; i < x.Length; i++)
            {
                pointArray[i * 3] = x[i];
                pointArray[i * 3 + 1] = y[i];
            }

            FillPolygon(pointArray, x.Length);
        }

        public void FillPolygon(GsiPolyline polyline)
        {
            try
            {
                var pointArray = new double[polyline.Vertices.Count * 3];
                for (var i = 0; i < polyline.Vertices.Count; i++)
                {
                    pointArray[i * 3] = polyline.Vertices[i].X;
                    pointArray[i * 3 + 1] = polyline.Vertices[i].Y;
                }

                FillPolygon(pointArray, polyline.Vertices.Count);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void FillPolygon(params GsiPoint[] vertices)
        {
            var pointArray = new double[vertices.Length * 3];
            for (var i = 0; i < vertices.Length; i++)
            {
                pointArray[i * 3] = vertices[i].X;
                pointArray[i * 3 + 1] = vertices[i].Y;
            }

            FillPolygon(pointArray, vertices.Length);
        }

        public void FillRectangle(float minX, float minY, float maxX, float maxY)
        {
            // Corners in the order (minX, minY), (maxX, minY), (maxX, maxY), (minX, maxY).
            var pointArray = new double[]{minX, minY, 0, maxX, minY, 0, maxX, maxY, 0,
                    minX, maxY, 0};
            FillPolygon(pointArray, 4);
        }

        private static unsafe void FillPolygon(double[] pointData, int pointCount)
        {
            try
            {
                // Pins the array while native code reads pointCount triples from it.
                fixed (double* ptr = pointData)
                    OglNativeMethods.FillPolygon(ptr, pointCount);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// Fills all contours together as one region; a contour inside another cuts a hole (odd
        /// winding).
        /// </summary>
        public void FillRegion(IEnumerable<GsiPoint[]> contourCollection)
        {
            // Each contour's array is pinned so its address stays valid during the native call.
            // The finally block frees every handle made, even when packing a later contour fails.
            var handles = new List<GCHandle>();
            try
            {
                var counts = new List<int>();
                foreach (var contour in contourCollection)
                {
                    var pointArray = new double[contour.Length * 3];
                    for (var i = 0; i < contour.Length; i++)
                    {
                        pointArray[i * 3] = contour[i].X;
                        pointArray[i * 3 + 1] = contour[i].Y;
                    }

                    handles.Add(GCHandle.Alloc(pointArray, GCHandleType.Pinned));
                    counts.Add(contour.Length);
                }

                OglNativeMethods.FillContours(handles.Select(h => h.AddrOfPinnedObject()).ToArray(), counts.ToArray());
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
            finally
            {
                foreach (var handle in handles)
                    handle.Free();
            }
        }

        public void DrawHatch(GsiHatch hatch)
        {
            try
            {
                // Sends the hatch's loaded float data straight to native code, outside any point
                // buffer.
                var hatchData = hatch.GetLoadedData();
                OglNativeMethods.AddCbnFloatBuffer(hatchData, hatchData.Length);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// Queued like the editable hotspots, but drawn round so it reads as not draggable.
        /// </summary>
        public void DrawNonEditableHotspot(float x, float y, float hotspotRealSize, int color)
        {
            try
            {
                hotSpotsToBeDrawn.Add(new HotspotData { Shape = HotspotShape.Round, X = x, Y = y, HotspotRealSize = hotspotRealSize, Color = color });
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// Draws the points as single GL points after transforming them by matrix.
        /// </summary>
        public void DrawPoints(IEnumerable<GsiPoint> pointCollection, Matrix matrix)
        {
            try
            {
                // The points are copied to PointF because Matrix.TransformPoints works on those.
                // An empty collection returns before the matrix is used.
                var points = pointCollection.Select(p => new PointF(p.X, p.Y)).ToArray();
                if (points.Length == 0)
                    return;
                matrix.TransformPoints(points);
                OglNativeMethods.glBegin(DrawPrimitive.GL_POINTS);
                foreach (var point in points)
                    OglNativeMethods.glVertex2f(point.X, point.Y);
                OglNativeMethods.glEnd();
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// Draws the path's segments (lines, polylines, arcs, Bezier curves) in the current style.
        /// </summary>
        public void DrawPath(GsiPath path)
        {
            try
            {
                // Line, polyline, arc and Bézier segments share one buffer that is sent once at
                // the end; other segment types are skipped. The current colour and thickness
                // apply.
                var pointBuffer = new List<float>();
                foreach (var segment in path.Segments)
                {
                    switch (segment.ShapeType)
                    {
                        case GsiShapeType.Line:
                            DrawLine((GsiLine)segment, pointBuffer);
                            break;
                        case GsiShapeType.Polyline:
                            DrawPolyline((GsiPolyline)segment, pointBuffer);
                            break;
                        case GsiShapeType.EllipticalArc:
                            DrawEllipticalArc((GsiEllipticalArc)segment, pointBuffer);
                            break;
                        case GsiShapeType.Bezier:
                            DrawBezier(((GsiBezierPath)segment).ControlPoints.ToArray(), pointBuffer);
                            break;
                    }
                }

                PushAndClearPointBuffer(pointBuffer);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void DrawBezierPath(GsiBezierPath bezierPath)
        {
            DrawBezier(bezierPath.ControlPoints.ToArray());
        }

        public void DrawBezier(GsiPoint controlPoint1, GsiPoint controlPoint2, GsiPoint controlPoint3, GsiPoint controlPoint4)
        {
            DrawBezier(new[] { controlPoint1, controlPoint2, controlPoint3, controlPoint4 });
        }

        /// <summary>
        /// Draws a chain of cubic curves: points 0-3 form the first, and each further three points
        /// continue from the last end point.
        /// </summary>
        public void DrawBezier(GsiPoint[] controlPointArray)
        {
            try
            {
                var pointBuffer = new List<float>();
                DrawBezier(controlPointArray, pointBuffer);
                PushAndClearPointBuffer(pointBuffer);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// Appends the curves as line segments, about one per 5 screen pixels of control polygon
        /// length.
        /// </summary>
        private void DrawBezier(GsiPoint[] points, List<float> pointBuffer)
        {
            // Six points give one curve, since a second would need points 3 to 6 plus three more;
            // seven points give two. A control polygon 100 pixels long gives 20 steps, and the
            // step count stays between 1 and 1000.
            for (var i = 0; i + 3 < points.Length; i += 3)
            {
                GsiPoint p0 = points[i], p1 = points[i + 1], p2 = points[i + 2], p3 = points[i + 3];
                var length = DistanceToPixel(p0.DistanceTo(p1) + p1.DistanceTo(p2) + p2.DistanceTo(p3));
                var steps = Math.Min(1000, Math.Max(1, (int)Math.Ceiling(length / 5)));
                float lastX = p0.X, lastY = p0.Y;
                for (var k = 1; k <= steps; k++)
                {
                    var t = (float)k / steps;
                    var u = 1 - t;
                    // Cubic Bernstein form with u = 1 - t. Each step adds a segment from the
                    // previous point, starting at p0 and ending exactly at p3 when t reaches 1.
                    var x = u * u * u * p0.X + 3 * u * u * t * p1.X + 3 * u * t * t * p2.X + t * t * t * p3.X;
                    var y = u * u * u * p0.Y + 3 * u * u * t * p1.Y + 3 * u * t * t * p2.Y + t * t * t * p3.Y;
                    pointBuffer.Add(lastX);
                    pointBuffer.Add(lastY);
                    pointBuffer.Add(x);
                    pointBuffer.Add(y);
                    lastX = x;
                    lastY = y;
                }
            }
        }

        /// <summary>
        /// The explicit IShapeDraw size is the whole control, letterbox bands included.
        /// </summary>
        int IShapeDraw.Width => Width;

        int IShapeDraw.Height => Height;

        public void SetDrawingColor(int drawingColor)
        {
            SetColor(drawingColor);
        }

        public void SetLineThickness(float thickness)
        {
            try
            {
                // Thickness is in real units and cached; a repeated or non-positive value does
                // nothing. If the pixel width is 0 or more than 10, the environment's default is
                // used instead. Example: thickness 2 at effective zoom 4 and unit factor 1 gives 8
                // px, while thickness 5 gives 20 px and falls back to the default.
                if (currentOGLDrawThickness != thickness && thickness > 0)
                {
                    var glThickness = DistanceToPixel(thickness);
                    if (glThickness.Equals(0) || glThickness > 10)
                    {
                        glThickness = iActReceiver.Environment.DefaultLineThicknessInPixels;
                    }

                    OglNativeMethods.glLineWidth(glThickness);
                    currentOGLDrawThickness = thickness;
                }
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        private void SetAntialiasParameters()
        {
            if (AntialiasEnabled)
            {
                OglNativeMethods.EnableAntialias();
            }
            else
            {
                OglNativeMethods.DisableAntialias();
            }
        }

        internal void SetDrawingMode(CanvasDrawingMode mode)
        {
            currentDrawingMode = mode;
        }

        private void SetColor(int color)
        {
            try
            {
                if (currentOGLDrawColor == color)
                    return;

                // Bytes are read from the low end and passed to glColor4ub, whose first argument
                // is red, as (b, g, r, alpha). So 0x80FF0000 gives GL red 0xFF, green 0, blue 0
                // and alpha 0x80.
                var r = (byte)(color & 0xFF);
                var g = (byte)((color & 0xFF00) >> 8);
                var b = (byte)((color & 0xFF0000) >> 16);

                var alpha = (byte)((color & 0xFF000000L) >> 24);
                OglNativeMethods.glColor4ub(b, g, r, alpha);
                currentOGLDrawColor = color;
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void DrawShapesWithShapeColorsHidingMaskedShapes(IList<GsiShape> shapeList,
            SortedList<int, int> maskedShapeIndices)
        {
            try
            {
                GsiShape shape = null;
                var pointBuffer =
                    new List<float>();

                // Mask keys must be in ascending order, which SortedList guarantees. The walk
                // keeps the next masked index and skips the shape when i reaches it; for example
                // keys {2, 5} over seven shapes draw 0, 1, 3, 4 and 6.
                var nextMaskedShapeIndex = maskedShapeIndices.Count > 0 ? maskedShapeIndices.Keys[0] : -1;
                var maskIndex = 1;
                for (var i = 0; i < shapeList.Count; i++)
                {
                    if (i == nextMaskedShapeIndex)
                    {
                        nextMaskedShapeIndex = maskIndex < maskedShapeIndices.Count
                            ? maskedShapeIndices.Keys[maskIndex]
                            : -1;
                        maskIndex++;
                    }
                    else
                    {
                        shape = shapeList[i];
                        DrawShapesWithShapeColors(shape, pointBuffer);
                    }

                    PushPointBufferIfTooLarge(pointBuffer);
                }

                PushAndClearPointBuffer(pointBuffer);
                // Leaves the line width at 3 screen pixels, as DrawShapes() does.
                SetLineThickness(DistanceToReal(3));
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }


        /// <summary>
        /// Copies the current front buffer into snapShotBuffer, so DrawStoredShapeLayersImage can
        /// put it back later without drawing the shapes again.
        /// </summary>
        public void StoreShapeLayersImage()
        {
            UpdateSnapshotBitmap();
        }

        public unsafe void DrawStoredShapeLayersImage()
        {
            try
            {
                // Nothing is drawn until a snapshot exists. Antialiasing is off for the copy and
                // is set again from AntialiasEnabled afterwards.
                if (snapShotBuffer != null)
                {
                    // The raster position is nudged 1/20 pixel inside the bottom-left corner, where
                    // glDrawPixels starts its rows as glReadPixels did; real Y grows downward, so
                    // that corner is at ClippingRectangleTop. A raster position exactly on the clip
                    // edge can be rejected, and then glDrawPixels draws nothing.
                    var positionOffset = DistanceToReal(1) / 20;
                    OglNativeMethods.DisableAntialias();
                    OglNativeMethods.glRasterPos2f(iShapeDraw.ClippingRectangleLeft + positionOffset,
                        iShapeDraw.ClippingRectangleTop - positionOffset);
                    fixed (byte* ptr = snapShotBuffer)
                        OglNativeMethods.glDrawPixels(snapShotWidth, snapShotHeight,
                            readingPixelFormat, GlNativeMethods.GL_UNSIGNED_BYTE, ptr);
                    SetAntialiasParameters();
                }
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        private unsafe void UpdateSnapshotBitmap()
        {
            try
            {
                // Finishing all GL work and then reading the front buffer copies what is on
                // screen. An error already pending stops the read and keeps the previous snapshot;
                // glGetError also clears the error flag it returns.
                OglNativeMethods.glFlush();
                OglNativeMethods.glFinish();
                OglNativeMethods.glReadBuffer(GlNativeMethods.GL_FRONT);

                // 检查 OpenGL 状态是否有效
                uint errCode = OglNativeMethods.glGetError();
                if (errCode != GlNativeMethods.GL_NO_ERROR)
                {
                    WriteLog($"OpenGL 错误代码(之前): {errCode}");
                    return;
                }

                // 获取控件大小
                var width = ClientRectangle.Width;
                var height = ClientRectangle.Height;

                // 验证窗口大小是否有效
                if (width <= 0 || height <= 0)
                {
                    WriteLog("无效的窗口尺寸，无法读取像素");
                    return;
                }

                // 按 4 字节对齐，避免 glDrawPixels 错位
                var alignedWidth = (width + 3) & ~3;
                // Rounding the width up to a multiple of 4 means the buffer is never smaller than
                // width × height × 4 bytes. For example 801 × 600 gives 804 × 600 × 4 = 1,929,600
                // bytes, and a buffer of the same size is reused between snapshots.
                var totalPixels = (long)alignedWidth * height;
                var bufferSizeBytes = totalPixels * 4;

                // 创建或复用缓冲区
                if (snapShotBuffer == null || snapShotBuffer.Length != bufferSizeBytes)
                {
                    snapShotBuffer = new byte[bufferSizeBytes];
                }

                uint type = GlNativeMethods.GL_UNSIGNED_BYTE;

                if (readingPixelFormat == 0 || type == 0)
                {
                    WriteLog("无效的像素格式或类型，无法读取像素");
                    return;
                }

                fixed (byte* ptr = snapShotBuffer)
                {
                    OglNativeMethods.glReadPixels(0, 0, width, height, readingPixelFormat, type, ptr);
                    // These are the sizes DrawStoredShapeLayersImage uses when it draws the buffer
                    // back.
                    snapShotWidth = width;
                    snapShotHeight = height;

                    errCode = OglNativeMethods.glGetError();
                    if (errCode != GlNativeMethods.GL_NO_ERROR)
                        WriteLog($"OpenGL 错误代码(之后): {errCode}");
                }
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }
        

        public void FlushHotspotsDrawn()
        {
            try
            {
                // With fewer than 40,000 queued hotspots they are sent page by page, the queue is
                // emptied and the cached colour is set to 0. With more, nothing is sent and the
                // queue stays until the next frame start clears it.
                if (hotSpotsToBeDrawn.Count < 40000)
                {
                    foreach (var page in hotSpotsToBeDrawn.Pages)
                    {
                        OglNativeMethods.AddFilledHotSpots(page, page.Length);
                    }

                    hotSpotsToBeDrawn.Clear();
                    SetColor(0);
                }
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        public void FlushDrawBuffers()
        {
            try
            {
                // Ends a frame: flush, swap the back and front buffers so the frame becomes
                // visible, turn blending off (InitializeClearAndDrawBackground turns it on again)
                // and let native code drop fonts it no longer uses.
                OglNativeMethods.glFlush();

                // Swap Frame buffers
                Gdi32NativeMethods.SwapBuffers(hDC);
                OglNativeMethods.glDisable(GlNativeMethods.GL_BLEND);
                OglNativeMethods.DeleteUnusedOglFonts(hDC);

                EndGLCommands();
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        private void DrawShapesWithShapeColors(GsiShape shape, List<float> pointBuffer)
        {
            try
            {
                // Do not draw an invisible shape
                if ((shape.ShapeFlag & GsiShapeFlag.Invisible) != 0)
                    return;

                // Always draw a custom shape
                var drawCustom = false;

                if (shapeDrawCustom != null && shapeDrawCustom.CustomDrawSupported(shape))
                {
                    drawCustom = true;
                }

                if (drawCustom)
                {
                    PushAndClearPointBuffer(pointBuffer);

                    // A custom shape gets its own colour and thickness before it is handed over.
                    SetColor(shape.Color);
                    SetLineThickness(shape.Thickness);
                    shapeDrawCustom.DrawShapeWithShapeColors(shape, currentDrawingMode, iShapeDraw);
                    return;
                }

                // Buffered segments take whatever colour and width are current when they are sent,
                // so the buffer is pushed before any colour or thickness change. A run of lines
                // with the same colour and width therefore reaches native code as one block.
                if ((shape.Color != currentOGLDrawColor) || drawCustom)
                {
                    PushAndClearPointBuffer(pointBuffer);
                    SetColor(shape.Color);
                }

                if ((shape.Thickness != currentOGLDrawThickness) || drawCustom)
                {
                    PushAndClearPointBuffer(pointBuffer);
                    SetLineThickness(shape.Thickness);
                }

                switch (shape.ShapeType)
                {
                    case GsiShapeType.SetShapeData:
                    case GsiShapeType.ClearShapeData:
                        break;

                    case GsiShapeType.Dot:
                        DrawDot((GsiDot)shape, pointBuffer);
                        break;

                    case GsiShapeType.Line:
                        DrawLine((GsiLine)shape, pointBuffer);
                        break;

                    case GsiShapeType.Image:
                        PushAndClearPointBuffer(pointBuffer);
                        DrawImage((GsiImage)shape);
                        break;

                    case GsiShapeType.Polyline:
                        DrawPolyline((GsiPolyline)shape, pointBuffer);
                        break;

                    case GsiShapeType.EllipticalArc:
                        DrawEllipticalArc((GsiEllipticalArc)shape, pointBuffer);
                        break;

                    case GsiShapeType.RectangularArray:
                        // An array is expanded into its shapes, which are drawn each in its own
                        // colour through a separate buffer.
                        PushAndClearPointBuffer(pointBuffer);
                        DrawRectangularArrayWithIndividualShapeColors((GsiRectangularArray)shape);
                        break;

                    case GsiShapeType.Hatch:
                        var hatchData = ((GsiHatch)shape).GetLoadedData();
                        OglNativeMethods.AddCbnFloatBuffer(hatchData, hatchData.Length);
                        break;

                    case GsiShapeType.SimpleText:
                        var simpleText = (GsiSimpleText)shape;
                        // On this path simple text uses the bitmap-font lists at Location in the
                        // shape's colour, while the private DrawShapes draws it as transformed
                        // glyph data.
                        DrawText(simpleText.FontFaceName, FontStyle.Regular, simpleText.Location.X,
                            simpleText.Location.Y,
                            simpleText.TextHeight, 0, simpleText.TextString, shape.Color);
                        break;

                    case GsiShapeType.Text:
                        var text = (GsiText)shape;
                        DrawText(text);
                        break;
                }
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        private void DrawEllipticalArc(GsiEllipticalArc ellipticalArc, List<float> pointBuffer)
        {
            DrawEllipticalArc(ellipticalArc.CenterPoint.X, ellipticalArc.CenterPoint.Y, ellipticalArc.MajorLength, ellipticalArc.RatioMinorMajor,
                    ellipticalArc.AxisAngle, ellipticalArc.StartAngle,
                    ellipticalArc.SweepAngle, pointBuffer);
        }

        private void DrawRectangularArrayWithIndividualShapeColors(GsiRectangularArray rectangularArray)
        {
            ((IShapeDraw)this).DrawShapesWithShapeColors(rectangularArray.ExplodedArrayShapes);
        }


        /// <summary>
        /// Appends one segment; the method is static because it needs no canvas state.
        /// </summary>
        private static void DrawLine(GsiLine ln, List<float> pointBuffer)
        {
            try
            {
                pointBuffer.Add(ln.StartPoint.X);
                pointBuffer.Add(ln.StartPoint.Y);
                pointBuffer.Add(ln.EndPoint.X);
                pointBuffer.Add(ln.EndPoint.Y);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        private static void DrawPolyline(GsiPolyline poly, List<float> pointBuffer)
        {
            try
            {
                var i = 0;
                for (var j = 1; j < poly.Vertices.Count; j++)
                {
                    pointBuffer.Add(poly.Vertices[i].X);
                    pointBuffer.Add(poly.Vertices[i].Y);
                    pointBuffer.Add(poly.Vertices[j].X);
                    pointBuffer.Add(poly.Vertices[j].Y);
                    i++;
                }

                // A closed polyline adds a last segment back to the first vertex. With a single
                // vertex the loop adds nothing, and only a zero-length closing segment is added.
                if (poly.Closed && poly.Vertices.Count > 0)
                {
                    pointBuffer.Add(poly.Vertices[poly.Vertices.Count - 1].X);
                    pointBuffer.Add(poly.Vertices[poly.Vertices.Count - 1].Y);

                    pointBuffer.Add(poly.Vertices[0].X);
                    pointBuffer.Add(poly.Vertices[0].Y);
                }
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        private void DrawDot(GsiDot dot, List<float> pointBuffer)
        {
            DrawDot(dot.X, dot.Y, pointBuffer);
        }

        /// <summary>
        /// Builds the same cross as the public DrawDot, but only the point is drawn at once. The
        /// arms wait in pointBuffer and are drawn when it is next pushed, after the point.
        /// </summary>
        private void DrawDot(float x, float y, List<float> pointBuffer)
        {
            try
            {
                // Draw the point and cross
                OglNativeMethods.glPointSize(1);
                OglNativeMethods.glBegin(DrawPrimitive.GL_POINTS);
                OglNativeMethods.glVertex2f(x, y);

                OglNativeMethods.glEnd();

                // point size
                var pointSize = DistanceToReal(10);
                var segment = DistanceToReal(3);
                pointBuffer.Add(x - pointSize);
                pointBuffer.Add(y);
                pointBuffer.Add(x - segment);
                pointBuffer.Add(y);
                pointBuffer.Add(x + pointSize);
                pointBuffer.Add(y);
                pointBuffer.Add(x + segment);
                pointBuffer.Add(y);
                pointBuffer.Add(x);
                pointBuffer.Add(y - pointSize);
                pointBuffer.Add(x);
                pointBuffer.Add(y - segment);
                pointBuffer.Add(x);
                pointBuffer.Add(y + pointSize);
                pointBuffer.Add(x);
                pointBuffer.Add(y + segment);
            }
            catch (Exception exc)
            {
                WriteLog(exc.StackTrace);
            }
        }

        /// <summary>
        /// Creates the log folder and file if needed. Every call opens the file for writing from
        /// the start. A log that cannot be written is skipped, so the callers' catch handlers
        /// still swallow their errors.
        /// </summary>
        private static void WriteLog(string message)
        {
            try
            {
                var directory = Path.GetDirectoryName(file);
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);
                if (!File.Exists(file))
                {
                    using (File.Create(file))
                    {
                    }
                }

                using (var sw = new StreamWriter(file))
                {
                    sw.WriteLine(message);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Disposes the designer components when disposing, then the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Hooks OGLCanvas_Load, which creates the GL context when the control loads at run time.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleMode = AutoScaleMode.Font;
            Name = "OGLCanvas";
            Load += OGLCanvas_Load;
            ResumeLayout(false);
        }
    }
}
