/*
 * Finds the element of a collection nearest to a value. On a tie the earlier element wins, and an
 * empty collection yields int.MaxValue or double.MaxValue.
 */
using System;
using System.Collections.Generic;

namespace ZALVAREN.Extensions
{
    public static class Comparer
    {
        public static int ClosestTo(IEnumerable<int> collection, int val)
        {
            int closest = int.MaxValue;
            long minDiff = long.MaxValue;
            foreach (int el in collection)
            {
                // Widening to long keeps the difference exact; int.MinValue against 5 would
                // overflow in int.
                long diff = Math.Abs((long)el - val);
                if (minDiff > diff)
                {
                    minDiff = diff;
                    closest = el;
                }
            }
            return closest;
        }
        public static double ClosestTo(IEnumerable<double> collection, double val)
        {
            double closest = double.MaxValue;
            double minDiff = double.MaxValue;
            foreach (double el in collection)
            {
                // A NaN difference never beats minDiff, so NaN elements are never chosen.
                double diff = Math.Abs(el - val);
                if (minDiff > diff)
                {
                    minDiff = diff;
                    closest = el;
                }
            }
            return closest;
        }
    }
}
