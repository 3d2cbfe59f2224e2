/*
 * Matches drivers by the identity fields that Driver.Equals compares, with the same hash code
 * Driver defines.
 */
using System.Collections.Generic;

namespace DriverUpdater.Models
{
    /// <summary>Compares drivers by their value equality (Driver.Equals).</summary>
    public class DriverEqualityComparer : IEqualityComparer<Driver>
    {
        public static readonly DriverEqualityComparer Instance = new DriverEqualityComparer();

        /// <summary>
        /// object.Equals makes two nulls equal and a null and a driver unequal, and otherwise calls
        /// x.Equals(y).
        /// </summary>
        public bool Equals(Driver x, Driver y) => object.Equals(x, y);

        public int GetHashCode(Driver obj) => obj.GetHashCode();
    }
}
