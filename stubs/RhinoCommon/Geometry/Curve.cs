// Stands in for RhinoCommon: Rhino.Geometry.Curve, LineCurve and PolylineCurve (straight segments only).
using Rhino.FileIO;

namespace Rhino.Geometry
{
    /// <summary>A curve made of straight segments. The domain is split evenly among the segments,
    /// so on each segment the parameter runs linearly.</summary>
    public class Curve : GeometryBase
    {
        internal Polyline points;
        Interval domain;

        internal Curve(IEnumerable<Point3d> vertices, Interval domain)
        {
            points = new Polyline(vertices);
            this.domain = domain;
        }

        public Interval Domain
        {
            get => domain;
            set
            {
                if (value.IsIncreasing)
                    domain = value;
            }
        }

        public int Degree => 1;
        public Point3d PointAtStart => points.Count > 0 ? points[0] : Point3d.Unset;
        public Point3d PointAtEnd => points.Count > 0 ? points[points.Count - 1] : Point3d.Unset;
        public bool IsClosed => points.IsClosed;

        double ToPolylineParameter(double t) =>
            domain.Length == 0.0 ? 0.0 : (t - domain.T0) / domain.Length * points.SegmentCount;

        double FromPolylineParameter(double s) =>
            points.SegmentCount == 0 ? domain.T0 : domain.T0 + s / points.SegmentCount * domain.Length;

        public Point3d PointAt(double t) => points.PointAt(ToPolylineParameter(t));

        public bool SetStartPoint(Point3d point)
        {
            if (points.Count < 2)
                return false;
            points[0] = point;
            return true;
        }

        public bool SetEndPoint(Point3d point)
        {
            if (points.Count < 2)
                return false;
            points[points.Count - 1] = point;
            return true;
        }

        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            if (points.Count == 0 || !testPoint.IsValid)
            {
                t = RhinoMath.UnsetValue;
                return false;
            }
            t = FromPolylineParameter(points.ClosestParameter(testPoint));
            return true;
        }

        /// <summary>As ClosestPoint, but fails when the closest point is further than maximumDistance
        /// (a maximumDistance of 0 or less sets no limit).</summary>
        public bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance)
        {
            if (!ClosestPoint(testPoint, out t))
                return false;
            if (maximumDistance > 0.0 && PointAt(t).DistanceTo(testPoint) > maximumDistance)
            {
                t = RhinoMath.UnsetValue;
                return false;
            }
            return true;
        }

        public double GetLength() => points.Length;

        /// <summary>Length of the part of the curve between the subdomain's ends (clamped to the domain).</summary>
        public double GetLength(Interval subdomain)
        {
            if (!subdomain.IsValid)
                return 0.0;
            double a = ToPolylineParameter(Math.Max(subdomain.Min, domain.Min));
            double b = ToPolylineParameter(Math.Min(subdomain.Max, domain.Max));
            return b <= a ? 0.0 : LengthTo(b) - LengthTo(a);
        }

        double LengthTo(double s)
        {
            double l = 0.0;
            for (int i = 0; i + 1 < points.Count && i < s; i++)
            {
                double seg = points[i].DistanceTo(points[i + 1]);
                l += s >= i + 1 ? seg : seg * (s - i);
            }
            return l;
        }

        /// <summary>The parameter at arc length segmentLength from the start; false beyond the ends.</summary>
        public bool LengthParameter(double segmentLength, out double t)
        {
            double total = GetLength();
            double tol = 1.0e-8 * Math.Max(total, 1.0);
            if (points.Count < 2 || segmentLength < -tol || segmentLength > total + tol)
            {
                t = RhinoMath.UnsetValue;
                return false;
            }
            double remaining = Math.Max(0.0, Math.Min(total, segmentLength));
            for (int i = 0; i + 1 < points.Count; i++)
            {
                double seg = points[i].DistanceTo(points[i + 1]);
                if (remaining <= seg || i + 2 == points.Count)
                {
                    double f = seg > 0.0 ? Math.Min(1.0, remaining / seg) : 0.0;
                    t = FromPolylineParameter(i + f);
                    return true;
                }
                remaining -= seg;
            }
            t = domain.T1;
            return true;
        }

        /// <summary>The parameter at the fraction s (0..1) of the length.</summary>
        public bool NormalizedLengthParameter(double s, out double t) => LengthParameter(s * GetLength(), out t);

        /// <summary>The closest pair of points between this curve and any of the geometry, within
        /// maximumDistance (0 or less: no limit). Curves, brep edges, mesh edges and text dots take part.</summary>
        public bool ClosestPoints(IEnumerable<GeometryBase> geometry, out Point3d pointOnCurve, out Point3d pointOnObject, out int whichGeometry, double maximumDistance)
        {
            pointOnCurve = Point3d.Unset;
            pointOnObject = Point3d.Unset;
            whichGeometry = -1;
            double best = double.MaxValue;
            int index = 0;
            foreach (var g in geometry)
            {
                // Only straight segments are compared, so the inside of a brep face or mesh face
                // is never measured. RhinoCommon measures to breps and surfaces themselves and can
                // find a nearer point inside a face.
                foreach (var other in GeometryTools.Segments(g))
                {
                    for (int i = 0; i + 1 < points.Count; i++)
                    {
                        GeometryTools.SegmentSegment(new Line(points[i], points[i + 1]), other, out var p, out var q);
                        double d = p.DistanceTo(q);
                        if (d < best)
                        {
                            best = d;
                            pointOnCurve = p;
                            pointOnObject = q;
                            whichGeometry = index;
                        }
                    }
                }
                index++;
            }
            if (whichGeometry < 0 || (maximumDistance > 0.0 && best > maximumDistance))
            {
                pointOnCurve = Point3d.Unset;
                pointOnObject = Point3d.Unset;
                whichGeometry = -1;
                return false;
            }
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(points);

        internal override bool ApplyTransform(Transform xform)
        {
            for (int i = 0; i < points.Count; i++)
                points[i] = xform * points[i];
            return true;
        }

        internal override GeometryBase DuplicateGeometry() => new PolylineCurve(points) { Domain = domain };

        internal override string ArchiveTag => "Curve";

        internal override void WriteBody(BinaryArchiveWriter archive)
        {
            archive.WriteInterval(domain);
            archive.WriteInt(points.Count);
            foreach (var p in points)
                archive.WritePoint3d(p);
        }

        internal static Curve ReadBody(BinaryArchiveReader archive)
        {
            var d = archive.ReadInterval();
            int n = archive.ReadInt();
            var pts = new List<Point3d>(n);
            for (int i = 0; i < n; i++)
                pts.Add(archive.ReadPoint3d());
            return pts.Count == 2 ? new LineCurve(pts[0], pts[1]) { Domain = d } : new PolylineCurve(pts) { Domain = d };
        }

        public override string ToString() => $"{GetType().Name} ({points.Count} points, domain {domain})";
    }

    /// <summary>A straight segment; its domain runs from 0 to its length.</summary>
    internal class LineCurve : Curve
    {
        internal LineCurve(Point3d from, Point3d to) : base(new[] { from, to }, new Interval(0.0, Math.Max(from.DistanceTo(to), RhinoMath.ZeroTolerance))) { }

        internal override GeometryBase DuplicateGeometry() => new LineCurve(PointAtStart, PointAtEnd) { Domain = Domain };
    }

    /// <summary>A chain of segments; its domain runs from 0 to the segment count.</summary>
    internal class PolylineCurve : Curve
    {
        internal PolylineCurve(IEnumerable<Point3d> points) : base(points, Interval.Unset)
        {
            Domain = new Interval(0.0, Math.Max(1, this.points.SegmentCount));
        }
    }
}
