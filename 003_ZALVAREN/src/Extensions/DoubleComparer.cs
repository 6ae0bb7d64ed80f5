/*
 * Compares doubles as equal when they lie within a set number of representable steps of each
 * other, for use where exact equality is too strict.
 */
using System;
using System.Collections.Generic;

namespace ZALVAREN.Extensions
{
    class DoubleComparer : IEqualityComparer<double>
    {
        readonly int digits_;

        public DoubleComparer(int digits = 10)
        {
            digits_ = digits;
        }

        public bool Equals(double x, double y)
        {
            return Equals(x, y, digits_);
        }

        /// <summary>
        /// One hash for all values, because values a few steps apart compare equal across any
        /// bucket boundary.
        /// </summary>
        public int GetHashCode(double obj)
        {
            return 0;
        }

        public static bool Equals(double lhs, double rhs, int digits = 10)
        {
            var lBits = BitConverter.DoubleToInt64Bits(lhs);
            var rBits = BitConverter.DoubleToInt64Bits(rhs);
            // A differing bit 63 means opposite signs; then only +0 and -0 match, through ==.
            if ((lBits >> 63) != (rBits >> 63))
            {
                if (lhs == rhs) return true;

                return false;
            }
            // Same-sign doubles order like their bit patterns, so the bit difference counts steps:
            // 1.0 and the next double differ by 1, within the default 10.
            if (Math.Abs(lBits - rBits) <= digits)
                return true;
            return false;
        }
    }
}
