/*
 * Treats two drivers as the same when they belong to the same device instance, so an old and a new
 * driver of one device match.
 */
using System.Collections.Generic;

namespace DriverUpdater.Models
{
    /// <summary>Compares drivers by their device instance (DevInst) only.</summary>
    public class DriverDevInstEqualityComparer : IEqualityComparer<Driver>
    {
        public static readonly DriverDevInstEqualityComparer Instance = new DriverDevInstEqualityComparer();

        /// <summary>
        /// Two nulls are equal, and so are a null driver and a driver whose DevInst is null,
        /// because both sides give null.
        /// </summary>
        public bool Equals(Driver x, Driver y) => x?.DevInst == y?.DevInst;

        /// <summary>
        /// A null DevInst hashes to 0.
        /// </summary>
        public int GetHashCode(Driver obj) => obj.DevInst?.GetHashCode() ?? 0;
    }
}
