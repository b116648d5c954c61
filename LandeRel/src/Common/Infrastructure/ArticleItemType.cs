using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace LandeRel.Common.Infrastructure
{
    /// <summary>
    /// Type of Item: spare part or article (single)
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public enum ArticleItemType
    {
        Unknown = 0,

        /// <summary>
        /// The EnumMember values are the serialized names. Unknown has no serialized name.
        /// </summary>
        [EnumMember (Value = "spt")]
        SparePart = 1,

        [EnumMember (Value = "art")]
        Article = 2
    }
}
