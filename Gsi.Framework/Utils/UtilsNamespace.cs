namespace Gsi.Framework.Utils
{
    /// <summary>Placeholder: the namespace is imported but nothing in it is used.</summary>
    internal static class UtilsNamespace
    {
    }
}
