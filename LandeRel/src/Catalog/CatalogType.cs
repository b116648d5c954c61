using System.Diagnostics.CodeAnalysis;

namespace LandeRel.Catalog
{
    /// <summary>
    /// Kinds of catalog entries the app tells apart.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public enum CatalogType
    {
        Root,
        System,
        Tools,
        Series,
        Web
    }
}
