/*
 * Describes a grid of copies of source shapes whose row and column offsets are turned by an angle.
 * ExplodedArrayShapes expands the grid lazily into moved clones, and outlines, hit tests and
 * bounds all go through those clones. Move and Rotate change only the sources plus Angle, so the
 * offsets stay relative to them. Serialization writes the grid settings and then the nested source
 * shapes, and reading expects that same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gsi.Framework.Serialize;
using Gsi.Framework.Util;

namespace Gsi.Framework.Shapes
{
    /// <summary>
    /// Copies of <see cref="SourceShapes"/> in <see cref="Rows"/> × <see cref="Columns"/>, spaced along axes
    /// turned by <see cref="Angle"/> radians.
    /// </summary>
    public class GsiRectangularArray : GsiShape
    {
        public List<GsiShape> SourceShapes { get; set; } = new List<GsiShape>();

        public int Rows { get; set; } = 1;

        public int Columns { get; set; } = 1;

        public float RowSpacing { get; set; }

        public float ColumnSpacing { get; set; }

        public float Angle { get; set; }

        /// <summary>The expanded copies, row by row; each copy keeps its source's Id.</summary>
        public IEnumerable<GsiShape> ExplodedArrayShapes
        {
            get
            {
                // Computed once per enumeration; each grid step is c*ColumnSpacing along the row
                // axis and r*RowSpacing across it, then turned by Angle.
                float cos = (float)Math.Cos(Angle), sin = (float)Math.Sin(Angle);
                // Yields Rows × Columns × SourceShapes.Count clones, the first group unmoved at r
                // = c = 0; a Rows or Columns of 0 or less yields nothing, so the outline list is
                // empty.
                for (int r = 0; r < Rows; r++)
                {
                    for (int c = 0; c < Columns; c++)
                    {
                        float dx = c * ColumnSpacing, dy = r * RowSpacing;
                        foreach (var source in SourceShapes)
                        {
                            var copy = source.Clone();
                            // Standard 2D rotation of the offset (dx, dy). Example: Angle = π/2, c
                            // = 1, ColumnSpacing = 10, r = 0 gives dx = 10, dy = 0 and a move of
                            // about (0, 10).
                            copy.Move(dx * cos - dy * sin, dx * sin + dy * cos);
                            yield return copy;
                        }
                    }
                }
            }
        }

        public override GsiShapeType ShapeType
        {
            get { return GsiShapeType.RectangularArray; }
        }

        public override void Move(float dx, float dy)
        {
            SourceShapes.ForEach(s => s.Move(dx, dy));
        }

        public override void Rotate(float angle, GsiPoint center)
        {
            SourceShapes.ForEach(s => s.Rotate(angle, center));
            // Sources turn about center themselves, and adding to Angle turns the grid axes too,
            // so the whole array rotates together.
            Angle += angle;
        }

        internal override List<GsiPoint[]> GetOutlines()
        {
            // Outlines are rebuilt from fresh clones on every call, so the cost grows with the
            // number of copies.
            return ExplodedArrayShapes.SelectMany(s => s.GetOutlines()).ToList();
        }

        protected override void CopyOwnedData()
        {
            SourceShapes = ShapeUtil.CreateDeepClone(SourceShapes);
        }

        protected override void WriteData(BinaryWriter writer, float version)
        {
            writer.Write(Rows);
            writer.Write(Columns);
            writer.Write(RowSpacing);
            writer.Write(ColumnSpacing);
            writer.Write(Angle);
            SerializeHelper.WriteShapes(writer, SourceShapes, version);
        }

        protected override void ReadData(BinaryReader reader, float version)
        {
            Rows = reader.ReadInt32();
            Columns = reader.ReadInt32();
            RowSpacing = reader.ReadSingle();
            ColumnSpacing = reader.ReadSingle();
            Angle = reader.ReadSingle();
            // Fields are read back in exactly the order WriteData wrote them.
            SourceShapes = SerializeHelper.ReadShapes(reader, version);
        }
    }
}
