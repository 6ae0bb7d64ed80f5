// Stands in for RhinoCommon: Rhino.Geometry.Brep, BrepEdge, BrepFace, BrepLoop and Surface (four-cornered faces with straight edges).
using Rhino.FileIO;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// <summary>A bilinear patch through four corners (planar when the corners are coplanar);
    /// u runs from corner 0 to corner 1, v from corner 0 to corner 3.</summary>
    public class Surface : GeometryBase
    {
        internal Point3d[] corners;
        internal Interval domainU, domainV;

        internal Surface(Point3d[] corners)
        {
            this.corners = (Point3d[])corners.Clone();
            domainU = new Interval(0.0, SideLength(0));
            domainV = new Interval(0.0, SideLength(1));
        }

        /// <summary>The longer of the two sides running in a direction (at least the zero tolerance).</summary>
        internal double SideLength(int direction)
        {
            double l = direction == 0
                ? Math.Max(corners[0].DistanceTo(corners[1]), corners[3].DistanceTo(corners[2]))
                : Math.Max(corners[0].DistanceTo(corners[3]), corners[1].DistanceTo(corners[2]));
            return Math.Max(l, RhinoMath.ZeroTolerance);
        }

        public Interval Domain(int direction) => direction == 0 ? domainU : domainV;

        /// <summary>The point at normalised parameters s and t (each 0..1).</summary>
        internal Point3d PointAtNormalized(double s, double t)
        {
            Point3d a = corners[0], b = corners[1], c = corners[2], d = corners[3];
            return new Point3d(
                (1 - s) * (1 - t) * a.X + s * (1 - t) * b.X + s * t * c.X + (1 - s) * t * d.X,
                (1 - s) * (1 - t) * a.Y + s * (1 - t) * b.Y + s * t * c.Y + (1 - s) * t * d.Y,
                (1 - s) * (1 - t) * a.Z + s * (1 - t) * b.Z + s * t * c.Z + (1 - s) * t * d.Z);
        }

        public Point3d PointAt(double u, double v) =>
            PointAtNormalized(domainU.NormalizedParameterAt(u), domainV.NormalizedParameterAt(v));

        /// <summary>The unit normal, the cross product of the u and v derivatives.</summary>
        public Vector3d NormalAt(double u, double v)
        {
            double s = domainU.NormalizedParameterAt(u), t = domainV.NormalizedParameterAt(v);
            Point3d a = corners[0], b = corners[1], c = corners[2], d = corners[3];
            Vector3d du = (b - a) * (1 - t) + (c - d) * t;
            Vector3d dv = (d - a) * (1 - s) + (c - b) * s;
            Vector3d n = Vector3d.CrossProduct(du, dv);
            if (!n.Unitize())
            {
                n = Vector3d.CrossProduct(c - a, d - b);
                n.Unitize();
            }
            return n;
        }

        /// <summary>Closed in u when the u = min and u = max sides coincide (v likewise).</summary>
        public bool IsClosed(int direction)
        {
            double tol = 1.0e-10 * Math.Max(1.0, GetBoundingBox(false).Diagonal.Length);
            return direction == 0
                ? corners[0].DistanceTo(corners[1]) <= tol && corners[3].DistanceTo(corners[2]) <= tol
                : corners[0].DistanceTo(corners[3]) <= tol && corners[1].DistanceTo(corners[2]) <= tol;
        }

        /// <summary>Closest point on the patch, taken on its two triangles (exact for planar faces).</summary>
        internal Point3d ClosestPoint(Point3d testPoint)
        {
            var p1 = GeometryTools.ClosestOnTriangle(testPoint, corners[0], corners[1], corners[2], out _, out _, out _);
            var p2 = GeometryTools.ClosestOnTriangle(testPoint, corners[0], corners[2], corners[3], out _, out _, out _);
            return p1.DistanceTo(testPoint) <= p2.DistanceTo(testPoint) ? p1 : p2;
        }

        internal double Area =>
            0.5 * Vector3d.CrossProduct(corners[1] - corners[0], corners[2] - corners[0]).Length +
            0.5 * Vector3d.CrossProduct(corners[2] - corners[0], corners[3] - corners[0]).Length;

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(corners);

        internal override bool ApplyTransform(Transform xform)
        {
            for (int i = 0; i < 4; i++)
                corners[i] = xform * corners[i];
            return true;
        }

        internal override GeometryBase DuplicateGeometry() => new Surface(corners) { domainU = domainU, domainV = domainV };

        internal override string ArchiveTag => "Surface";

        internal override void WriteBody(BinaryArchiveWriter archive)
        {
            foreach (var p in corners)
                archive.WritePoint3d(p);
            archive.WriteInterval(domainU);
            archive.WriteInterval(domainV);
        }

        internal static Surface ReadBody(BinaryArchiveReader archive)
        {
            var c = new Point3d[4];
            for (int i = 0; i < 4; i++)
                c[i] = archive.ReadPoint3d();
            return new Surface(c) { domainU = archive.ReadInterval(), domainV = archive.ReadInterval() };
        }
    }

    /// <summary>Faces of four corners joined by straight edges; faces that share two vertices share an edge.</summary>
    public class Brep : GeometryBase
    {
        internal readonly List<Point3d> vertices = new List<Point3d>();
        internal readonly List<BrepEdge> edges = new List<BrepEdge>();
        internal readonly List<BrepFace> faces = new List<BrepFace>();

        public Brep() { }

        public BrepEdgeList Edges => new BrepEdgeList(this);
        public BrepFaceList Faces => new BrepFaceList(this);

        /// <summary>One face, not trimmed.</summary>
        public bool IsSurface => faces.Count == 1 && faces[0].IsSurface;

        /// <summary>Closed: every edge joins exactly two faces.</summary>
        public bool IsSolid => edges.Count > 0 && edges.All(e => e.Valence == EdgeAdjacency.Interior);

        /// <summary>A brep of one face through four corners given in order around it.</summary>
        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4, double tolerance)
        {
            var brep = new Brep();
            var ids = new[] { corner1, corner2, corner3, corner4 }.Select(p => brep.AddVertex(p, tolerance)).ToArray();
            if (ids.Distinct().Count() < 3)
                return null;
            brep.AddFace(ids);
            return brep;
        }

        int AddVertex(Point3d p, double tolerance)
        {
            for (int i = 0; i < vertices.Count; i++)
                if (vertices[i].DistanceTo(p) <= tolerance)
                    return i;
            vertices.Add(p);
            return vertices.Count - 1;
        }

        internal void AddFace(int[] vertexIds)
        {
            var face = new BrepFace(this, faces.Count, vertexIds);
            faces.Add(face);
            for (int k = 0; k < 4; k++)
            {
                int a = vertexIds[k], b = vertexIds[(k + 1) % 4];
                face.sideEdges[k] = -1;
                if (a == b)
                    continue;
                var edge = edges.FirstOrDefault(e => (e.v0 == a && e.v1 == b) || (e.v0 == b && e.v1 == a));
                if (edge == null)
                {
                    edge = new BrepEdge(this, edges.Count, a, b);
                    edges.Add(edge);
                }
                edge.faceIndices.Add(face.index);
                face.edgeIndices.Add(edge.index);
                face.sideEdges[k] = edge.index;
            }
        }

        /// <summary>The closest point on any face.</summary>
        public Point3d ClosestPoint(Point3d testPoint)
        {
            Point3d best = Point3d.Unset;
            double bestD = double.MaxValue;
            foreach (var f in faces)
            {
                // On a face that is not planar, this point comes from the face's two triangles. It
                // can therefore differ from RhinoCommon's closest point, which is taken on the
                // surface itself.
                var p = f.ClosestPoint(testPoint);
                double d = p.DistanceTo(testPoint);
                if (d < bestD)
                {
                    bestD = d;
                    best = p;
                }
            }
            return best;
        }

        /// <summary>Copies of the edge curves, of the naked edges only when nakedOnly.</summary>
        public Curve[] DuplicateEdgeCurves(bool nakedOnly) =>
            edges.Where(e => !nakedOnly || e.Valence == EdgeAdjacency.Naked).Select(e => (Curve)e.EdgeCurve.Duplicate()).ToArray();

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(vertices);

        internal override bool ApplyTransform(Transform xform)
        {
            for (int i = 0; i < vertices.Count; i++)
                vertices[i] = xform * vertices[i];
            foreach (var f in faces)
                f.Refresh();
            foreach (var e in edges)
                e.Refresh();
            return true;
        }

        internal override GeometryBase DuplicateGeometry() => DuplicateBrep();

        internal Brep DuplicateBrep()
        {
            var copy = new Brep();
            copy.vertices.AddRange(vertices);
            foreach (var f in faces)
            {
                copy.AddFace(f.vertexIds);
                copy.faces[f.index].domainU = f.domainU;
                copy.faces[f.index].domainV = f.domainV;
            }
            foreach (var e in edges)
                copy.edges[e.index].SetDomain(e.Domain);
            return copy;
        }

        internal override string ArchiveTag => "Brep";

        internal override void WriteBody(BinaryArchiveWriter archive)
        {
            archive.WriteInt(vertices.Count);
            foreach (var v in vertices)
                archive.WritePoint3d(v);
            archive.WriteInt(faces.Count);
            foreach (var f in faces)
            {
                archive.WriteIntArray(f.vertexIds);
                archive.WriteInterval(f.domainU);
                archive.WriteInterval(f.domainV);
            }
            foreach (var e in edges)
                archive.WriteInterval(e.Domain);
        }

        internal static Brep ReadBody(BinaryArchiveReader archive)
        {
            var brep = new Brep();
            int nv = archive.ReadInt();
            for (int i = 0; i < nv; i++)
                brep.vertices.Add(archive.ReadPoint3d());
            int nf = archive.ReadInt();
            for (int i = 0; i < nf; i++)
            {
                brep.AddFace(archive.ReadIntArray());
                brep.faces[i].domainU = archive.ReadInterval();
                brep.faces[i].domainV = archive.ReadInterval();
            }
            foreach (var e in brep.edges)
                e.SetDomain(archive.ReadInterval());
            return brep;
        }

        public override string ToString() => $"Brep ({faces.Count} faces, {edges.Count} edges)";
    }

    /// <summary>A straight brep edge between two brep vertices; its domain runs from 0 to its length.</summary>
    public class BrepEdge : Curve
    {
        internal readonly Brep brep;
        internal readonly int index;
        internal readonly int v0, v1;
        internal readonly List<int> faceIndices = new List<int>();
        LineCurve curve3d;

        internal BrepEdge(Brep brep, int index, int v0, int v1)
            : base(new[] { brep.vertices[v0], brep.vertices[v1] }, new Interval(0.0, Math.Max(brep.vertices[v0].DistanceTo(brep.vertices[v1]), RhinoMath.ZeroTolerance)))
        {
            this.brep = brep;
            this.index = index;
            this.v0 = v0;
            this.v1 = v1;
            curve3d = new LineCurve(brep.vertices[v0], brep.vertices[v1]);
        }

        internal void Refresh()
        {
            points[0] = brep.vertices[v0];
            points[1] = brep.vertices[v1];
            curve3d = new LineCurve(brep.vertices[v0], brep.vertices[v1]) { Domain = Domain };
        }

        internal void SetDomain(Interval domain)
        {
            Domain = domain;
            curve3d.Domain = domain;
        }

        /// <summary>The 3-D curve of the edge; each edge has its own, at the edge's index.</summary>
        public Curve EdgeCurve => curve3d;
        public int EdgeCurveIndex => index;

        public EdgeAdjacency Valence => faceIndices.Count switch
        {
            0 => EdgeAdjacency.None,
            1 => EdgeAdjacency.Naked,
            2 => EdgeAdjacency.Interior,
            _ => EdgeAdjacency.NonManifold,
        };

        public override ComponentIndex ComponentIndex() => new ComponentIndex(ComponentIndexType.BrepEdge, index);

        /// <summary>Edges move with their brep only.</summary>
        internal override bool ApplyTransform(Transform xform) => false;

        internal override GeometryBase DuplicateGeometry() => new LineCurve(PointAtStart, PointAtEnd) { Domain = Domain };
    }

    /// <summary>A face of a brep: a four-cornered patch on brep vertices, never trimmed.</summary>
    public class BrepFace : Surface
    {
        internal readonly Brep brep;
        internal readonly int index;
        internal readonly int[] vertexIds;
        internal readonly List<int> edgeIndices = new List<int>();

        /// <summary>The edge along each side (corner k to corner k+1), -1 for a collapsed side.</summary>
        internal readonly int[] sideEdges = new int[4];

        internal BrepFace(Brep brep, int index, int[] vertexIds) : base(vertexIds.Select(i => brep.vertices[i]).ToArray())
        {
            this.brep = brep;
            this.index = index;
            this.vertexIds = (int[])vertexIds.Clone();
        }

        internal void Refresh()
        {
            for (int i = 0; i < 4; i++)
                corners[i] = brep.vertices[vertexIds[i]];
        }

        /// <summary>The boundary of the face's parameter rectangle.</summary>
        public BrepLoop OuterLoop => new BrepLoop(this);

        /// <summary>True: faces here are untrimmed.</summary>
        public bool IsSurface => true;

        /// <summary>The parts of the iso-curve at constantParameter that lie on the face: direction 0
        /// keeps v constant (intervals in u), direction 1 keeps u constant (intervals in v).</summary>
        public Interval[] TrimAwareIsoIntervals(int direction, double constantParameter)
        {
            Interval across = direction == 0 ? domainV : domainU;
            Interval along = direction == 0 ? domainU : domainV;
            return across.IncludesParameter(constantParameter) ? new[] { along } : Array.Empty<Interval>();
        }

        public override ComponentIndex ComponentIndex() => new ComponentIndex(ComponentIndexType.BrepFace, index);

        internal override bool ApplyTransform(Transform xform) => false;

        internal override GeometryBase DuplicateGeometry() => new Surface(corners) { domainU = domainU, domainV = domainV };
    }

    /// <summary>The outer loop of a face; its bounding box is taken in the face's parameter space.</summary>
    public class BrepLoop : GeometryBase
    {
        readonly BrepFace face;

        internal BrepLoop(BrepFace face)
        {
            this.face = face;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var u = face.Domain(0);
            var v = face.Domain(1);
            return new BoundingBox(new Point3d(u.Min, v.Min, 0.0), new Point3d(u.Max, v.Max, 0.0));
        }

        public override ComponentIndex ComponentIndex() => new ComponentIndex(ComponentIndexType.BrepLoop, face.index);

        internal override bool ApplyTransform(Transform xform) => false;

        internal override GeometryBase DuplicateGeometry() => new PolylineCurve(Enumerable.Range(0, 5).Select(i => face.corners[i % 4]));

        internal override string ArchiveTag => "Curve";

        internal override void WriteBody(BinaryArchiveWriter archive) => ((Curve)DuplicateGeometry()).WriteBody(archive);
    }
}

namespace Rhino.Geometry.Collections
{
    /// <summary>
    /// Unlike RhinoCommon's BrepEdgeList, this one has no Count and no indexer, so edges can only
    /// be enumerated.
    /// </summary>
    public class BrepEdgeList : IEnumerable<BrepEdge>
    {
        readonly Brep brep;

        internal BrepEdgeList(Brep brep)
        {
            this.brep = brep;
        }

        public IEnumerator<BrepEdge> GetEnumerator() => brep.edges.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BrepFaceList : IEnumerable<BrepFace>
    {
        readonly Brep brep;

        internal BrepFaceList(Brep brep)
        {
            this.brep = brep;
        }

        public int Count => brep.faces.Count;
        public BrepFace this[int index] => brep.faces[index];

        public IEnumerator<BrepFace> GetEnumerator() => brep.faces.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
