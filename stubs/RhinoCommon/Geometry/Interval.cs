// Stands in for RhinoCommon: Rhino.Geometry.Interval.
using System.Globalization;

namespace Rhino.Geometry
{
    /// <summary>A parameter range from T0 to T1; T0 may be larger than T1 (a decreasing interval).</summary>
    public struct Interval : IEquatable<Interval>
    {
        public Interval(double t0, double t1)
        {
            T0 = t0;
            T1 = t1;
        }

        public Interval(Interval other) : this(other.T0, other.T1) { }

        public double T0 { get; set; }
        public double T1 { get; set; }

        /// <summary>
        /// Unset and IsValid are internal here but public in RhinoCommon, as is Swap below.
        /// </summary>
        internal static Interval Unset => new Interval(RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        internal bool IsValid => RhinoMath.IsValidDouble(T0) && RhinoMath.IsValidDouble(T1);
        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Mid => 0.5 * (T0 + T1);
        public double Length => T1 - T0;
        public bool IsIncreasing => IsValid && T0 < T1;

        /// <summary>Maps 0..1 onto T0..T1.</summary>
        public double ParameterAt(double normalizedParameter) =>
            IsValid ? (1.0 - normalizedParameter) * T0 + normalizedParameter * T1 : RhinoMath.UnsetValue;

        /// <summary>Maps T0..T1 onto 0..1.</summary>
        public double NormalizedParameterAt(double intervalParameter)
        {
            if (!IsValid)
                return RhinoMath.UnsetValue;
            double d = T1 - T0;
            if (d == 0.0)
                return intervalParameter == T0 ? 0.0 : RhinoMath.UnsetValue;
            return (intervalParameter - T0) / d;
        }

        public bool IncludesParameter(double t) => IncludesParameter(t, false);

        public bool IncludesParameter(double t, bool strict)
        {
            if (!IsValid || !RhinoMath.IsValidDouble(t))
                return false;
            return strict ? Min < t && t < Max : Min <= t && t <= Max;
        }

        public void MakeIncreasing()
        {
            if (T0 > T1)
                Swap();
        }

        internal void Swap()
        {
            (T0, T1) = (T1, T0);
        }

        /// <summary>The overlap of two intervals, increasing; Unset when they do not overlap.</summary>
        public static Interval FromIntersection(Interval a, Interval b)
        {
            if (!a.IsValid || !b.IsValid)
                return Unset;
            double lo = Math.Max(a.Min, b.Min);
            double hi = Math.Min(a.Max, b.Max);
            return lo <= hi ? new Interval(lo, hi) : Unset;
        }

        public static bool operator ==(Interval a, Interval b) => a.T0 == b.T0 && a.T1 == b.T1;
        public static bool operator !=(Interval a, Interval b) => !(a == b);

        public bool Equals(Interval other) => this == other;
        public override bool Equals(object obj) => obj is Interval i && this == i;
        public override int GetHashCode() => HashCode.Combine(T0, T1);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", T0, T1);
    }
}
