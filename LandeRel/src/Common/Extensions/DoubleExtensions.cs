using System;

namespace LandeRel.Common.Extensions
{
    /// <summary>
    /// Floating-point comparison.
    /// </summary>
    public static class DoubleExtensions
    {
        /// <summary>
        /// True when the two values differ by less than epsilon.
        /// </summary>
        public static bool IsEqual(this double value, double other, double epsilon)
        {
            return Math.Abs(value - other) < epsilon;
        }
    }
}
