/*
 * Curve and point helpers built on RhinoCommon that work in arc length rather than raw curve
 * parameters. A position becomes either the length from the start of the curve's domain, or that
 * length divided by the whole length, which gives a value from 0 to 1. The ClosestCurve methods
 * pick, from a list of curves, the one whose closest point lies nearest to a point. They report
 * that curve's list index and parameter.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVAREN.Extensions
{
    public static class Rhino
    {
        public static double NormalizedLengthParameterAtPoint(this Curve curve, Point3d point)
        {
            double t;
            if (curve.ClosestPoint(point, out t))
            {
                return curve.NormalizedLengthParameterAt(t);
            }
            // Unlike ClosestPoint below, failure here throws instead of returning an unchecked
            // parameter.
            throw new ArgumentException($"The ClosestPoint command failed for point {point} and curve {curve}");
        }

        public static double LengthAtParameter(this Curve curve, double t)
        {
            
            Interval local = new Interval(curve.Domain.Min, t);
            return curve.GetLength(local);
        }
        public static double NormalizedLengthParameterAt(this Curve curve, double t)
        {
            Interval local = new Interval(curve.Domain.Min, t);
            // Example: on a curve of length 10, a t whose length from the domain start is 2.5
            // gives 0.25.
            double localLength = curve.GetLength(local);
            double length = curve.GetLength();
            return localLength / length;
        }
        /// <summary>
        /// normalized parameter between 0 and 1
        /// </summary>
        public static double NormalizedLengthParameter(this Curve curve, double s)
        {
            double t;
            // The success flag of the RhinoCommon call is not checked, so t is returned as that
            // call leaves it.
            curve.NormalizedLengthParameter(s, out t);
            return t;
        }
        public static bool IncludesParameterExtended(this Interval interval, Curve curve, double t, double tol)
        {
            // The interval's ends are turned into arc lengths, moved outward by tol, clamped to 0
            // and the full length, then turned back into parameters, so tol widens the interval by
            // a distance along the curve. Example: ends at lengths 3 and 5 with tol 0.5 test t
            // against the parameters at lengths 2.5 and 5.5.
            Interval local = new Interval(curve.Domain.Min, interval.Max);
            double localLength = curve.GetLength(local);
            double t1;
            curve.LengthParameter(Math.Min(localLength + tol, curve.GetLength()), out t1);
            local = new Interval(curve.Domain.Min, interval.Min);
            localLength = curve.GetLength(local);
            double t2;
            curve.LengthParameter(Math.Max(localLength - tol, 0), out t2);
            Interval vec = new Interval(t2, t1);
            return vec.IncludesParameter(t);
        }
        public static double ClosestPoint(this Curve curve, Point3d point)
        {
            double t;
            curve.ClosestPoint(point, out t);
            return t;
        }
        public static bool ClosestCurve(this Point3f point, List<Curve> curves, out (int, double) it)
        {
            List<(int, double, double)> matches = new List<(int, double, double)>();
            for (int i = 0; i < curves.Count; i++)
            {
                if (curves[i].ClosestPoint(point, out double ct))
                {
                    matches.Add((i, ct, curves[i].PointAt(ct).DistanceTo(point)));
                }
            }
            if (matches.Count != 0)
            {
                // Min compares (distance, index) pairs, so among equal distances the earliest
                // match wins. argmin indexes matches, and Item1 maps it back to the curve list.
                int argmin = matches.Select((x, i) => (x.Item3, i)).Min().i;
                int curve = matches[argmin].Item1;
                double parameter = matches[argmin].Item2;
                it = (curve, parameter);
            }
            else
            {
                // (-1, -1) and false mean no curve gave a closest point, for example when the list
                // is empty.
                it = (-1, -1);
                return false;
            }
            return true;
        }
        public static bool ClosestCurve(this Point3f point, List<Curve> curves, out (int, double) it, double tolerance)
        {
            List<(int, double, double)> matches = new List<(int, double, double)>();
            for (int i = 0; i < curves.Count; i++)
            {
                // With a tolerance, curves farther than it from the point are left out of the
                // matches.
                if (curves[i].ClosestPoint(point, out double ct, tolerance))
                {
                    matches.Add((i, ct, curves[i].PointAt(ct).DistanceTo(point)));
                }
            }
            if (matches.Count != 0)
            {
                // OrderBy is stable, so equal distances here also keep the earliest match.
                var res = matches.Select(x => (x, x.Item3)).OrderBy(x => x.Item2).First().Item1;
                int curve = res.Item1;
                double parameter = res.Item2;
                it = (curve, parameter);
            }
            else
            {
                it = (-1, -1);
                return false;
            }
            return true;
        }
    }
}
