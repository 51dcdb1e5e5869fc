using System.Collections.Generic;
using System.IO;
using Gsi.Framework.Algorithms;
using Gsi.Framework.Factory;
using Gsi.Framework.Shapes.Manipulator;

namespace Gsi.Framework.Shapes
{
    /// <summary>Base of all shapes. Identity is by reference; <see cref="Id"/> is kept by Clone.</summary>
    public abstract class GsiShape
    {
        protected GsiShape()
        {
            Id = IdFactory.GetUniqueId();
        }

        public int Id { get; private set; }

        public abstract GsiShapeType ShapeType { get; }

        public GsiShapeFlag ShapeFlag { get; set; }

        /// <summary>Packed ARGB colour; white by default, to show on the canvas's default black background.</summary>
        public int Color { get; set; } = GsiColor.White;

        /// <summary>Line width in real units; 0 keeps the current width.</summary>
        public float Thickness { get; set; }

        public GsiManipulator Manipulator { get; set; }

        /// <summary>The rotation pivot: the centre of the bounding box (an arc's centre point).</summary>
        public ShapeBasePoint BasePoint
        {
            get { return new ShapeBasePoint(Pivot); }
        }

        public void RenewShapeId()
        {
            Id = IdFactory.GetUniqueId();
        }

        /// <summary>Deep copy keeping the same Id.</summary>
        public virtual GsiShape Clone()
        {
            var copy = (GsiShape)MemberwiseClone();
            copy.CopyOwnedData();
            return copy;
        }

        public abstract void Move(float dx, float dy);

        /// <summary>Rotates by <paramref name="angle"/> radians about <paramref name="center"/>.</summary>
        public abstract void Rotate(float angle, GsiPoint center);

        /// <summary>Drops cached render data.</summary>
        public virtual void InvalidateShape()
        {
        }

        /// <summary>Distance from <paramref name="point"/> to the outline; negative when the shape cannot be hit.</summary>
        public float ShortestDistanceFromPoint(GsiPoint point)
        {
            return Geometry.Distance(GetOutlines(), point.X, point.Y);
        }

        public bool CrossesOrInsideRectangle(GsiRectangle window)
        {
            return Geometry.Touches(GetOutlines(), window);
        }

        public bool InsideRectangle(GsiRectangle window)
        {
            return Geometry.Inside(GetOutlines(), window);
        }

        public PointLocation WhereThePointIs(GsiPoint point)
        {
            var outlines = GetOutlines();
            if (Geometry.Distance(outlines, point.X, point.Y) == 0f)
            {
                return PointLocation.OnBoundary;
            }
            return IsClosed && Geometry.ContainsPoint(outlines, point.X, point.Y) ? PointLocation.Inside : PointLocation.Outside;
        }

        /// <summary>Writes the shape body (no type tag).</summary>
        public void Serialize(BinaryWriter writer, float version)
        {
            writer.Write(Id);
            writer.Write((int)ShapeFlag);
            writer.Write(Color);
            writer.Write(Thickness);
            WriteData(writer, version);
        }

        public void Deserialize(BinaryReader reader, float version)
        {
            Id = reader.ReadInt32();
            IdFactory.Reserve(Id);
            ShapeFlag = (GsiShapeFlag)reader.ReadInt32();
            Color = reader.ReadInt32();
            Thickness = reader.ReadSingle();
            ReadData(reader, version);
            InvalidateShape();
        }

        /// <summary>True when the outline encloses an area.</summary>
        internal virtual bool IsClosed
        {
            get { return false; }
        }

        /// <summary>The outline as polylines (a closed one repeats its first point).</summary>
        internal abstract List<GsiPoint[]> GetOutlines();

        internal virtual GsiPoint Pivot
        {
            get
            {
                var box = GetBoundingBox();
                return box == null ? new GsiPoint() : box.Center;
            }
        }

        internal GsiRectangle GetBoundingBox()
        {
            return Geometry.Bounds(GetOutlines());
        }

        /// <summary>Replaces references copied by MemberwiseClone with copies.</summary>
        protected abstract void CopyOwnedData();

        protected abstract void WriteData(BinaryWriter writer, float version);

        protected abstract void ReadData(BinaryReader reader, float version);
    }

    /// <summary>A shape's rotation pivot.</summary>
    public sealed class ShapeBasePoint
    {
        private readonly GsiPoint point;

        internal ShapeBasePoint(GsiPoint point)
        {
            this.point = point;
        }

        public GsiPoint ToGsiPoint()
        {
            return point.Clone();
        }
    }
}
