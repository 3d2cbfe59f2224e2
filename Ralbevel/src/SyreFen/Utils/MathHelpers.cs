using System;

namespace SyreFen.Utils
{
    public static class MathHelpers
    {
        /// <summary>
        /// value moved to the nearest tick (counted from minimum; no ticks when tickFrequency is not
        /// positive) and kept within minimum and maximum.
        /// </summary>
        public static double ValueInTickFrequencyAndRange(double value, double minimum, double maximum, double tickFrequency)
        {
            if (tickFrequency > 0)
            {
                value = minimum + Math.Round((value - minimum) / tickFrequency) * tickFrequency;
            }
            return Math.Max(minimum, Math.Min(maximum, value));
        }
    }
}
