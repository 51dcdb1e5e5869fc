/*
 * Holds a document's layers, units and shape associations, enumerates all shapes layer by layer,
 * and reads and writes the binary file. The file holds a magic number, the version, the units,
 * then per layer its Id, flag and shapes. Deserialize reads the same order and passes the stored
 * version to every reader. Only after all layers are loaded does it relink hatches and path texts
 * to shapes found by Id.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gsi.Framework.Algorithms;
using Gsi.Framework.Serialize;
using Gsi.Framework.Shapes.Associations;

namespace Gsi.Framework.Shapes
{
    /// <summary>Layers of shapes plus document units and shape associations.</summary>
    public class ShapeDocument : IEnumerable<GsiShape>
    {
        private const int FileMagic = 0x44495347;

        /// <summary>A new document holds one layer.</summary>
        public ShapeDocument()
        {
            // A new document starts with one layer; Deserialize clears the list and leaves it
            // empty when the file has no layers.
            LayerList.Add(new GsiLayer());
        }

        public List<GsiLayer> LayerList { get; } = new List<GsiLayer>();

        public Unit Units { get; } = new Unit();

        public ShapeAssociationCollection ShapeAssociations { get; } = new ShapeAssociationCollection();

        /// <summary>Bounding box of all shapes, or null when there is none.</summary>
        public GsiRectangle DocumentBoundingBox
        {
            get { return Geometry.Bounds(this.SelectMany(s => s.GetOutlines())); }
        }

        /// <summary>All shapes of all layers, layer by layer.</summary>
        public IEnumerator<GsiShape> GetEnumerator()
        {
            return LayerList.SelectMany(l => l.ShapeList).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Serialize(BinaryWriter writer)
        {
            // Serialize always writes LatestVersion; other versions are only met in Deserialize.
            float version = GsiVersion.LatestVersion;
            writer.Write(FileMagic);
            writer.Write(version);
            Units.Serialize(writer, version);
            writer.Write(LayerList.Count);
            foreach (var layer in LayerList)
            {
                writer.Write(layer.Id);
                writer.Write((int)layer.LayerFlag);
                SerializeHelper.WriteShapes(writer, layer.ShapeList, version);
            }
        }

        /// <summary>Replaces the layers with those read; associative hatches and path texts are re-linked to the loaded shapes.</summary>
        public void Deserialize(BinaryReader reader)
        {
            if (reader.ReadInt32() != FileMagic)
            {
                // Checked before anything is changed, so a stream with another header leaves the
                // document as it was.
                throw new InvalidDataException("Not a shape document.");
            }
            float version = reader.ReadSingle();
            Units.Deserialize(reader, version);
            int layerCount = reader.ReadInt32();
            LayerList.Clear();
            for (int i = 0; i < layerCount; i++)
            {
                var layer = new GsiLayer { Id = reader.ReadInt32(), LayerFlag = (GsiLayerFlag)reader.ReadInt32() };
                // Layer Ids go to IdFactory.Reserve, as shape Ids do in GsiShape.Deserialize.
                Factory.IdFactory.Reserve(layer.Id);
                layer.AddShapes(SerializeHelper.ReadShapes(reader, version));
                LayerList.Add(layer);
            }
            // Built over all layers, so a boundary or path on another layer is found; with
            // duplicate Ids the last shape enumerated wins.
            var byId = new Dictionary<int, GsiShape>();
            foreach (var shape in this)
            {
                byId[shape.Id] = shape;
            }
            foreach (var shape in this)
            {
                (shape as GsiHatch)?.RelinkBoundaries(byId);
                (shape as GsiPathText)?.RelinkPath(byId);
            }
        }
    }
}
