namespace Gsi.Framework.Shapes.Associations
{
    /// <summary>Links a dependent shape (e.g. an associative hatch) to the shape it is registered for.</summary>
    public interface IShapeAssociationHandler
    {
        GsiShape AssociatedShape { get; }
    }
}
