namespace Gsi.Framework.DataStructures
{
    /// <summary>An element placed by its X and Y.</summary>
    public interface ITwoDTreeElement
    {
        float X { get; }

        float Y { get; }
    }
}
