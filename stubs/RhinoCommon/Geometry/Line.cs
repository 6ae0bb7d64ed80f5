// Stands in for RhinoCommon: Rhino.Geometry.Line, Polyline, ComponentIndex, ComponentIndexType and EdgeAdjacency.
namespace Rhino.Geometry
{
    public struct Line : IEquatable<Line>
    {
        /// <summary>
        /// RhinoCommon makes this constructor, From, To and PointAt public; they are internal here.
        /// </summary>
        internal Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        internal Point3d From { get; set; }
        internal Point3d To { get; set; }
        public BoundingBox BoundingBox => new BoundingBox(new[] { From, To });

        internal Point3d PointAt(double t) => From + (To - From) * t;

        /// <summary>Parameter 0..1 of the point on the segment closest to testPoint.</summary>
        internal double ClosestParameter(Point3d testPoint)
        {
            // The result is clamped to 0..1 here, so a point past an end gives that end;
            // RhinoCommon's Line.ClosestParameter returns the parameter on the infinite line.
            Vector3d d = To - From;
            double l2 = d * d;
            if (l2 <= 0.0)
                return 0.0;
            double t = (testPoint - From) * d / l2;
            return Math.Max(0.0, Math.Min(1.0, t));
        }

        public static bool operator ==(Line a, Line b) => a.From == b.From && a.To == b.To;
        public static bool operator !=(Line a, Line b) => !(a == b);

        public bool Equals(Line other) => this == other;
        public override bool Equals(object obj) => obj is Line l && this == l;
        public override int GetHashCode() => HashCode.Combine(From, To);
        public override string ToString() => $"{From},{To}";
    }

    /// <summary>An ordered list of points joined by straight segments.</summary>
    public class Polyline : List<Point3d>
    {
        /// <summary>
        /// RhinoCommon makes this constructor and the members below, except ClosestPoint, public;
        /// here they are internal.
        /// </summary>
        internal Polyline(IEnumerable<Point3d> collection) : base(collection) { }

        internal bool IsClosed => Count > 2 && this[0] == this[Count - 1];
        internal int SegmentCount => Math.Max(0, Count - 1);

        internal double Length
        {
            get
            {
                double l = 0.0;
                for (int i = 1; i < Count; i++)
                    l += this[i - 1].DistanceTo(this[i]);
                return l;
            }
        }

        /// <summary>Parameter i + s lies on segment i at fraction s.</summary>
        internal double ClosestParameter(Point3d testPoint)
        {
            if (Count == 0)
                return RhinoMath.UnsetValue;
            if (Count == 1)
                return 0.0;
            double best = double.MaxValue, bestT = 0.0;
            for (int i = 0; i + 1 < Count; i++)
            {
                var seg = new Line(this[i], this[i + 1]);
                double s = seg.ClosestParameter(testPoint);
                double d = seg.PointAt(s).DistanceTo(testPoint);
                if (d < best)
                {
                    best = d;
                    bestT = i + s;
                }
            }
            return bestT;
        }

        internal Point3d PointAt(double t)
        {
            if (Count == 0)
                return Point3d.Unset;
            if (Count == 1)
                return this[0];
            int i = (int)Math.Floor(t);
            i = Math.Max(0, Math.Min(Count - 2, i));
            return new Line(this[i], this[i + 1]).PointAt(t - i);
        }

        public Point3d ClosestPoint(Point3d testPoint) => Count == 0 ? Point3d.Unset : PointAt(ClosestParameter(testPoint));
    }

    public enum ComponentIndexType
    {
        InvalidType = 0,
        BrepVertex = 1,
        BrepEdge = 2,
        BrepFace = 3,
        BrepTrim = 4,
        BrepLoop = 5,
        MeshVertex = 11,
        MeshTopologyVertex = 12,
        MeshTopologyEdge = 13,
        MeshFace = 14,
    }

    public struct ComponentIndex
    {
        internal ComponentIndex(ComponentIndexType type, int index)
        {
            ComponentIndexType = type;
            Index = index;
        }

        public ComponentIndexType ComponentIndexType { get; }
        public int Index { get; }

        internal static ComponentIndex Unset => new ComponentIndex(ComponentIndexType.InvalidType, -1);

        public override string ToString() => $"{ComponentIndexType}[{Index}]";
    }

    /// <summary>How many faces meet at a brep edge.</summary>
    public enum EdgeAdjacency
    {
        None = 0,
        Naked = 1,
        Interior = 2,
        NonManifold = 3,
    }
}
