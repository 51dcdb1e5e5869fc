/*
 * Checks the image-loading and geometry helpers of the drawing control. Pictures are written as
 * one-colour PNGs to the temp folder, loaded through ImageProcess.GetBitmap, and checked for their
 * fitted size, pixel format and colour; one of them is also shown through a camera shape on a
 * hosted canvas. PolygonRegion and ComputeHelper are checked against small hand-worked points, and
 * each picture test deletes its temporary file once its assertions have run.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;
using ZalmeFen.Controls.ControlCanvas.DrawingControl;
using ZalmeFen.Controls.ControlCanvas.Model;
using WPoint = System.Windows.Point;

namespace ZalmeFen.Controls.ControlCanvas.Tests
{
    public class DesignPanelTests
    {
        /// <summary>
        /// Fills a width×height bitmap with one colour, saves it as PNG under a random temp name
        /// and returns the path; the caller must delete the file.
        /// </summary>
        private static string SavePicture(Color color, int width, int height)
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
            using (var source = new Bitmap(width, height))
            {
                using (var graphics = Graphics.FromImage(source))
                {
                    graphics.Clear(color);
                }
                source.Save(path, ImageFormat.Png);
            }
            return path;
        }

        /// <summary>
        /// The source is 200×100, so the longer side sets the scale: maxSize 50 gives 50/200 = 0.25
        /// and 50×25, while 400 leaves 200×100 unchanged.
        /// </summary>
        [Theory]
        [InlineData(50, 50, 25)]    // larger than maxSize: scaled down, aspect kept
        [InlineData(400, 200, 100)] // already fits: size kept
        public void GetBitmapFitsPictureIntoMaxSize(int maxSize, int width, int height)
        {
            var path = SavePicture(Color.Red, 200, 100);
            using (var bitmap = ImageProcess.GetBitmap(path, maxSize))
            {
                Assert.Equal(new Size(width, height), bitmap.Size);
                Assert.Equal(PixelFormat.Format32bppArgb, bitmap.PixelFormat);
                // The centre pixel of the fitted size is read, so both cases check a pixel that
                // lies inside the picture.
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(width / 2, height / 2).ToArgb());
            }
            File.Delete(path);
        }

        [Fact]
        public void CameraShapeShowsTheOpenedPicture()
        {
            // The OpenImage path of the WPF wrapper, on a hosted canvas: load, fit, hand to the shape.
            var path = SavePicture(Color.Red, 100, 80);
            using (var host = new CanvasHost())
            {
                var camera = new CameraCustomShape();
                host.Canvas.AddCustomShape(camera);
                Point inside = host.ToPixel(50, 40);
                // The pixel is read before the picture is set, so the red found afterwards at the
                // same spot comes from the image and not from the canvas.
                Color before = host.Snapshot().GetPixel(inside.X, inside.Y);
                camera.Image = ImageProcess.GetBitmap(path, camera.MaxSize);
                Assert.NotEqual(before.ToArgb(), Color.Red.ToArgb());
                Assert.Equal(Color.Red.ToArgb(), host.Snapshot().GetPixel(inside.X, inside.Y).ToArgb());
            }
            File.Delete(path);
        }

        [Fact]
        public void PolygonRegionResizesAboutItsCentre()
        {
            // The region spans (0,0)–(10,4), so its centre is (5,2); width 20 gives x from -5 to
            // 15, and height 2 gives y from 1 to 3.
            var region = new PolygonRegion { P0 = new WPoint(0, 0), P1 = new WPoint(10, 4) };
            region.Width = 20;
            region.Height = 2;
            Assert.Equal(new WPoint(-5, 1), region.P0);
            Assert.Equal(new WPoint(15, 3), region.P1);
        }

        [Fact]
        public void ShapeRangeIsTheBoundingBox()
        {
            // The tuple is (min x, min y, max x, max y): x values 3, -2, 0 give -2..3, and y
            // values -1, 5, 2 give -1..5.
            var range = ComputeHelper.GetShapeRange(new List<WPoint> { new WPoint(3, -1), new WPoint(-2, 5), new WPoint(0, 2) });
            Assert.Equal(System.Tuple.Create(-2.0, -1.0, 3.0, 5.0), range);
        }

        [Fact]
        public void PointAtDistanceAndMirrorFollowTheLine()
        {
            // Walking 3 units from (1,2) toward (1,10) gives (1,5); mirroring (0,0) about (2,1)
            // gives 2·(2,1) − (0,0) = (4,2).
            Assert.Equal(new WPoint(1, 5), ComputeHelper.GetPointAtDistance(new WPoint(1, 2), new WPoint(1, 10), 3));
            Assert.Equal(new WPoint(4, 2), ComputeHelper.GetMirroredPoint(new WPoint(0, 0), new WPoint(2, 1)));
        }

        [Fact]
        public void ProjectionPlacesBcAlongAbAtB()
        {
            // AB runs along x; BC = (3, 5) projects to (3, 0), placed at B.
            Assert.Equal(new WPoint(5, 0), ComputeHelper.GetProjectionPoint(new WPoint(0, 0), new WPoint(2, 0), new WPoint(5, 5)));
        }
    }
}
