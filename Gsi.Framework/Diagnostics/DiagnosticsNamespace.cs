namespace Gsi.Framework.Diagnostics
{
    /// <summary>Placeholder: the namespace is imported but nothing in it is used.</summary>
    internal static class DiagnosticsNamespace
    {
    }
}
