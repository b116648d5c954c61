using System;

namespace LandeRel.Common.Extensions
{
    /// <summary>
    /// JPEG quality for a second compression pass.
    /// </summary>
    public static class QualityLevelExtensions
    {
        private const int MediumMaxBytes = 2 * 1024 * 1024;
        private const int LowMaxBytes = 256 * 1024;
        private const int MinQuality = 10;

        /// <summary>
        /// The JPEG quality (10-100) for re-encoding an image whose encoding at quality 100 is
        /// <paramref name="data"/>. High keeps 100 (the large end of QualityLevel); Medium aims
        /// at 2 MB and Low at 256 KB. Quality 100 when the data is within the aim, otherwise
        /// scaled down in proportion to aim / size; JPEG size drops faster than the quality
        /// value, so the result lands at or below the aim.
        /// </summary>
        public static int GetQuality(this byte[] data, QualityLevel level)
        {
            var maxBytes = level == QualityLevel.Medium ? MediumMaxBytes : level == QualityLevel.Low ? LowMaxBytes : int.MaxValue;

            if (data.Length <= maxBytes) return 100;

            return Math.Max(MinQuality, (int)(100L * maxBytes / data.Length));
        }
    }
}
