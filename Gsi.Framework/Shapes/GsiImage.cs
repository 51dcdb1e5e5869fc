/*
 * Places a bitmap as a rotated rectangle with Location as both corner and pivot. Replacing
 * ImageData bumps a process-wide counter, so holders of ImageDataChangeSequenceId can detect a new
 * bitmap, and SyncRoot guards the bitmap while it is encoded for saving. The outline is four
 * corners built in the unrotated frame and turned by ImageAngle about Location. Serialization
 * stores the placement values and then the bitmap as a length-prefixed PNG, where a length of 0
 * means no image.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using Gsi.Framework.Serialize;

namespace Gsi.Framework.Shapes
{
    /// <summary>
    /// A bitmap placed with its corner at <see cref="Location"/>, <see cref="ImageWidth"/> along the
    /// rotated X axis and <see cref="ImageHeight"/> along the rotated Y axis, rotated by <see cref="ImageAngle"/> about Location.
    /// </summary>
    public class GsiImage : GsiShape
    {
        /// <summary>
        /// Shared by all instances. Interlocked.Increment keeps ids distinct when bitmaps are set
        /// from several threads.
        /// </summary>
        private static int lastSequenceId;
        private Bitmap imageData;

        public Bitmap ImageData
        {
            get
            {
                return imageData;
            }
            set
            {
                imageData = value;
                // Assigning the same bitmap again still produces a new id.
                ImageDataChangeSequenceId = Interlocked.Increment(ref lastSequenceId);
            }
        }

        /// <summary>Changes whenever ImageData is replaced.</summary>
        public int ImageDataChangeSequenceId { get; private set; }

        /// <summary>Lock held around ImageData access.</summary>
        public object SyncRoot { get; private set; } = new object();

        public GsiPoint Location { get; set; } = new GsiPoint();

        public float ImageWidth { get; set; }

        public float ImageHeight { get; set; }

        /// <summary>
        /// Only Rotate and ReadData change the angle.
        /// </summary>
        public float ImageAngle { get; private set; }

        public override GsiShapeType ShapeType
        {
            get { return GsiShapeType.Image; }
        }

        internal override bool IsClosed
        {
            get { return true; }
        }

        public override void Move(float dx, float dy)
        {
            Location.Move(dx, dy);
        }

        public override void Rotate(float angle, GsiPoint center)
        {
            Location.Rotate(angle, center);
            ImageAngle += angle;
        }

        internal override List<GsiPoint[]> GetOutlines()
        {
            var corners = new[]
            {
                Location.Clone2D(), new GsiPoint(Location.X + ImageWidth, Location.Y),
                new GsiPoint(Location.X + ImageWidth, Location.Y + ImageHeight), new GsiPoint(Location.X, Location.Y + ImageHeight),
            };
            foreach (var c in corners)
            {
                // Each corner turns about Location, so the first corner stays in place.
                c.Rotate(ImageAngle, Location);
            }
            return new List<GsiPoint[]> { Algorithms.Geometry.Closed(corners) };
        }

        /// <summary>The copy shares the bitmap (replaced, never edited in place) but gets its own lock.</summary>
        protected override void CopyOwnedData()
        {
            Location = Location.Clone();
            SyncRoot = new object();
        }

        protected override void WriteData(BinaryWriter writer, float version)
        {
            SerializeHelper.WritePoint(writer, Location);
            writer.Write(ImageWidth);
            writer.Write(ImageHeight);
            writer.Write(ImageAngle);
            // With no bitmap the empty array is written, giving a length of 0 that ReadData turns
            // back into null.
            byte[] png = new byte[0];
            // The lock covers only the PNG encode, so the bitmap is not saved while another holder
            // of SyncRoot is using it.
            lock (SyncRoot)
            {
                if (imageData != null)
                {
                    using (var stream = new MemoryStream())
                    {
                        imageData.Save(stream, ImageFormat.Png);
                        png = stream.ToArray();
                    }
                }
            }
            writer.Write(png.Length);
            writer.Write(png);
        }

        protected override void ReadData(BinaryReader reader, float version)
        {
            Location = SerializeHelper.ReadPoint(reader);
            ImageWidth = reader.ReadSingle();
            ImageHeight = reader.ReadSingle();
            ImageAngle = reader.ReadSingle();
            int length = reader.ReadInt32();
            // This goes through the ImageData setter, so the loaded bitmap gets a fresh change id.
            ImageData = length == 0 ? null : new Bitmap(new MemoryStream(reader.ReadBytes(length)));
        }
    }
}
