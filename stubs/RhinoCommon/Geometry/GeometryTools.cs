// Stands in for RhinoCommon: shared closest-point helpers of the Rhino.Geometry stand-in (internal).
namespace Rhino.Geometry
{
    static class GeometryTools
    {
        /// <summary>The straight pieces of a geometry used for curve-to-object distances.</summary>
        internal static IEnumerable<Line> Segments(GeometryBase g)
        {
            switch (g)
            {
                case Curve c:
                    if (c.points.Count == 1)
                        yield return new Line(c.points[0], c.points[0]);
                    for (int i = 0; i + 1 < c.points.Count; i++)
                        yield return new Line(c.points[i], c.points[i + 1]);
                    break;
                case TextDot dot:
                    yield return new Line(dot.Point, dot.Point);
                    break;
                case Brep brep:
                    foreach (var e in brep.Edges)
                        foreach (var s in Segments(e))
                            yield return s;
                    break;
                case Mesh mesh:
                    var tv = mesh.TopologyVertices;
                    var te = mesh.TopologyEdges;
                    for (int i = 0; i < te.Count; i++)
                    {
                        var pair = te.GetTopologyVertices(i);
                        yield return new Line(tv[pair.I], tv[pair.J]);
                    }
                    break;
            }
        }

        /// <summary>Closest points p on segment a and q on segment b.</summary>
        internal static void SegmentSegment(Line a, Line b, out Point3d p, out Point3d q)
        {
            Vector3d d1 = a.To - a.From, d2 = b.To - b.From, r = a.From - b.From;
            double aa = d1 * d1, ee = d2 * d2, f = d2 * r;
            double s, t;
            const double eps = 1e-20;
            if (aa <= eps && ee <= eps)
            {
                p = a.From;
                q = b.From;
                return;
            }
            if (aa <= eps)
            {
                s = 0.0;
                t = Clamp01(f / ee);
            }
            else
            {
                double c = d1 * r;
                if (ee <= eps)
                {
                    t = 0.0;
                    s = Clamp01(-c / aa);
                }
                else
                {
                    double bb = d1 * d2;
                    double denom = aa * ee - bb * bb;
                    s = denom > eps ? Clamp01((bb * f - c * ee) / denom) : 0.0;
                    t = (bb * s + f) / ee;
                    if (t < 0.0)
                    {
                        t = 0.0;
                        s = Clamp01(-c / aa);
                    }
                    else if (t > 1.0)
                    {
                        t = 1.0;
                        s = Clamp01((bb - c) / aa);
                    }
                }
            }
            p = a.PointAt(s);
            q = b.PointAt(t);
        }

        static double Clamp01(double x) => x < 0.0 ? 0.0 : x > 1.0 ? 1.0 : x;

        /// <summary>Closest point on triangle (a, b, c) to p, with its barycentric weights.</summary>
        internal static Point3d ClosestOnTriangle(Point3d p, Point3d a, Point3d b, Point3d c, out double wa, out double wb, out double wc)
        {
            Vector3d ab = b - a, ac = c - a, ap = p - a;
            double d1 = ab * ap, d2 = ac * ap;
            if (d1 <= 0 && d2 <= 0) { wa = 1; wb = 0; wc = 0; return a; }
            Vector3d bp = p - b;
            double d3 = ab * bp, d4 = ac * bp;
            if (d3 >= 0 && d4 <= d3) { wa = 0; wb = 1; wc = 0; return b; }
            double vc = d1 * d4 - d3 * d2;
            if (vc <= 0 && d1 >= 0 && d3 <= 0)
            {
                double v = d1 / (d1 - d3);
                wa = 1 - v; wb = v; wc = 0;
                return a + ab * v;
            }
            Vector3d cp = p - c;
            double d5 = ab * cp, d6 = ac * cp;
            if (d6 >= 0 && d5 <= d6) { wa = 0; wb = 0; wc = 1; return c; }
            double vb = d5 * d2 - d1 * d6;
            if (vb <= 0 && d2 >= 0 && d6 <= 0)
            {
                double w = d2 / (d2 - d6);
                wa = 1 - w; wb = 0; wc = w;
                return a + ac * w;
            }
            double va = d3 * d6 - d5 * d4;
            if (va <= 0 && (d4 - d3) >= 0 && (d5 - d6) >= 0)
            {
                double w = (d4 - d3) / ((d4 - d3) + (d5 - d6));
                wa = 0; wb = 1 - w; wc = w;
                return b + (c - b) * w;
            }
            double denom = va + vb + vc;
            if (Math.Abs(denom) < 1e-300)
            {
                wa = 1; wb = 0; wc = 0;
                return a;
            }
            double vv = vb / denom, ww = vc / denom;
            wa = 1 - vv - ww; wb = vv; wc = ww;
            return a + ab * vv + ac * ww;
        }

        internal static Vector3d TriangleNormal(Point3d a, Point3d b, Point3d c) => Vector3d.CrossProduct(b - a, c - a);
    }
}
