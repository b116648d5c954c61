// ReSharper disable once CheckNamespace
namespace LandeRel.Common.Extensions
{
    /// <summary>
    /// A lower numeric value means a larger cached size: High is 0 and Low is 2.
    /// </summary>
    public enum QualityLevel
    {
        /// <summary>
        /// The higher the quality level, the higher the Megabyte (MB) count when storing this object in cache.
        /// However, Higher quality level doesnt mean higher quality over all.
        /// Example:
        /// High quality level is used to store pdf images in cache, with 1450width 1800height, a png format, with mega pixel size &lt;=4, resulting in approx 13MB per page
        /// Lower quality levels are used to store Toolbox images at approx 1KB.
        /// </summary>
        High = 0,

        Medium = 1,

        Low = 2
    }
}
