using System.IO;
using Gsi.Framework.Serialize;

namespace Gsi.Framework
{
    /// <summary>The document's length unit.</summary>
    public class Unit : IBinarySerializable
    {
        /// <summary>Unit name, e.g. "mm".</summary>
        public string Name { get; set; } = "mm";

        public void Serialize(BinaryWriter writer, float version)
        {
            SerializeHelper.SerializeStringAsBytes(writer, Name);
        }

        public void Deserialize(BinaryReader reader, float version)
        {
            Name = SerializeHelper.DeserializeStringAsBytes(reader);
        }
    }
}
