/*
 * Contract for writing and reading an object's fields against a format version.
 */
using System.IO;

namespace Gsi.Framework.Serialize
{
    public interface IBinarySerializable
    {
        void Serialize(BinaryWriter writer, float version);

        void Deserialize(BinaryReader reader, float version);
    }
}
