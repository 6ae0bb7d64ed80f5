// Stands in for RhinoCommon: Rhino.Geometry.Mesh, MeshFace and MeshPoint.
using System.Drawing;
using Rhino.FileIO;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// <summary>A triangle (C == D) or quad face by vertex indices.</summary>
    public struct MeshFace : IEquatable<MeshFace>
    {
        /// <summary>
        /// Both constructors are internal here, while RhinoCommon's MeshFace constructors are
        /// public.
        /// </summary>
        internal MeshFace(int a, int b, int c) : this(a, b, c, c) { }

        internal MeshFace(int a, int b, int c, int d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        public int A { get; set; }
        public int B { get; set; }
        public int C { get; set; }
        public int D { get; set; }

        public bool IsQuad => C != D;
        public bool IsTriangle => C == D;

        /// <summary>The corner vertex indices, 3 or 4 of them.</summary>
        internal int[] Corners => IsQuad ? new[] { A, B, C, D } : new[] { A, B, C };

        public static bool operator ==(MeshFace a, MeshFace b) => a.A == b.A && a.B == b.B && a.C == b.C && a.D == b.D;
        public static bool operator !=(MeshFace a, MeshFace b) => !(a == b);

        public bool Equals(MeshFace other) => this == other;
        public override bool Equals(object obj) => obj is MeshFace f && this == f;
        public override int GetHashCode() => HashCode.Combine(A, B, C, D);
        public override string ToString() => IsQuad ? $"Q({A}, {B}, {C}, {D})" : $"T({A}, {B}, {C})";
    }

    /// <summary>A point on a mesh and the mesh component (topology vertex, topology edge or face) it lies on.</summary>
    public class MeshPoint
    {
        /// <summary>
        /// This MeshPoint carries only Point, ComponentIndex and EdgeParameter; RhinoCommon's
        /// MeshPoint also exposes the mesh, FaceIndex and the face parameters T.
        /// </summary>
        internal MeshPoint(Point3d point, ComponentIndex componentIndex, double edgeParameter)
        {
            Point = point;
            ComponentIndex = componentIndex;
            EdgeParameter = edgeParameter;
        }

        public Point3d Point { get; }
        public ComponentIndex ComponentIndex { get; }

        /// <summary>For a point on a topology edge I-J: 0 at I, 1 at J.</summary>
        public double EdgeParameter { get; }
    }

    /// <summary>Vertices, faces (triangles and quads), vertex colours and the topology derived from
    /// them: vertices at one location form one topology vertex.</summary>
    public class Mesh : GeometryBase
    {
        internal readonly List<Point3f> vertices = new List<Point3f>();
        internal readonly List<MeshFace> faces = new List<MeshFace>();
        internal readonly List<Color> colors = new List<Color>();
        internal int version;
        MeshTopology topology;

        public Mesh() { }

        public MeshVertexList Vertices => new MeshVertexList(this);
        public MeshFaceList Faces => new MeshFaceList(this);
        public MeshVertexColorList VertexColors => new MeshVertexColorList(this);
        public MeshTopologyVertexList TopologyVertices => new MeshTopologyVertexList(this);
        public MeshTopologyEdgeList TopologyEdges => new MeshTopologyEdgeList(this);

        internal void Changed() => version++;

        /// <summary>Drops the last items or adds fill items up to count; false for a negative count.</summary>
        internal static bool Resize<T>(List<T> items, int count, T fill)
        {
            if (count < 0)
                return false;
            if (count < items.Count)
                items.RemoveRange(count, items.Count - count);
            while (items.Count < count)
                items.Add(fill);
            return true;
        }

        internal MeshTopology Topology
        {
            get
            {
                if (topology == null || topology.Version != version)
                    topology = new MeshTopology(this);
                return topology;
            }
        }

        bool HasColors => colors.Count == vertices.Count && colors.Count > 0;

        public void Append(Mesh other)
        {
            if (other == null || ReferenceEquals(other, this))
                return;
            bool keepColors = (HasColors || vertices.Count == 0) && other.HasColors;
            if (!keepColors)
                colors.Clear();
            int offset = vertices.Count;
            vertices.AddRange(other.vertices);
            foreach (var f in other.faces)
                faces.Add(new MeshFace(f.A + offset, f.B + offset, f.C + offset, f.D + offset));
            if (keepColors)
                colors.AddRange(other.colors);
            Changed();
        }

        public void Append(IEnumerable<Mesh> meshes)
        {
            if (meshes == null)
                return;
            foreach (var m in meshes.ToList())
                Append(m);
        }

        public Mesh DuplicateMesh() => (Mesh)Duplicate();

        /// <summary>Drops faces with bad indices and vertices no face uses.</summary>
        public bool Compact()
        {
            int n = vertices.Count;
            faces.RemoveAll(f => f.A < 0 || f.B < 0 || f.C < 0 || f.D < 0 || f.A >= n || f.B >= n || f.C >= n || f.D >= n);
            CullUnusedVertices();
            Changed();
            return true;
        }

        internal int CullUnusedVertices()
        {
            var used = new bool[vertices.Count];
            foreach (var f in faces)
                foreach (var i in f.Corners)
                    if (i >= 0 && i < used.Length)
                        used[i] = true;
            var map = new int[vertices.Count];
            bool withColors = HasColors;
            var keptVertices = new List<Point3f>();
            var keptColors = new List<Color>();
            for (int i = 0; i < vertices.Count; i++)
            {
                map[i] = used[i] ? keptVertices.Count : -1;
                if (!used[i])
                    continue;
                keptVertices.Add(vertices[i]);
                if (withColors)
                    keptColors.Add(colors[i]);
            }
            int removed = vertices.Count - keptVertices.Count;
            if (removed == 0)
                return 0;
            vertices.Clear();
            vertices.AddRange(keptVertices);
            colors.Clear();
            colors.AddRange(keptColors);
            for (int k = 0; k < faces.Count; k++)
            {
                var f = faces[k];
                int Map(int i) => i >= 0 && i < map.Length ? map[i] : -1;
                faces[k] = new MeshFace(Map(f.A), Map(f.B), Map(f.C), Map(f.D));
            }
            Changed();
            return removed;
        }

        internal Vector3d FaceNormal(MeshFace f)
        {
            Point3d a = vertices[f.A], b = vertices[f.B], c = vertices[f.C], d = vertices[f.D];
            var n = f.IsQuad ? Vector3d.CrossProduct(c - a, d - b) : Vector3d.CrossProduct(b - a, c - a);
            n.Unitize();
            return n;
        }

        /// <summary>Gives faces their own copies of a shared vertex where their normals differ by
        /// angleToleranceRadians or more (0 separates every face). There are no stored normals to modify.</summary>
        public void Unweld(double angleToleranceRadians, bool modifyNormals)
        {
            var incident = new List<(int face, int corner)>[vertices.Count];
            for (int fi = 0; fi < faces.Count; fi++)
            {
                var corners = faces[fi].Corners;
                for (int k = 0; k < corners.Length; k++)
                    (incident[corners[k]] ??= new List<(int, int)>()).Add((fi, k));
            }
            bool withColors = HasColors;
            var newFaces = faces.Select(f => f.Corners).ToList();
            for (int v = 0; v < incident.Length; v++)
            {
                if (incident[v] == null)
                    continue;
                var clusters = new List<(Vector3d normal, int vertex)>();
                foreach (var (fi, k) in incident[v])
                {
                    var n = FaceNormal(faces[fi]);
                    int target = -1;
                    foreach (var c in clusters)
                    {
                        if (Vector3d.VectorAngle(n, c.normal) < angleToleranceRadians)
                        {
                            target = c.vertex;
                            break;
                        }
                    }
                    if (target < 0)
                    {
                        if (clusters.Count == 0)
                        {
                            target = v;
                        }
                        else
                        {
                            vertices.Add(vertices[v]);
                            if (withColors)
                                colors.Add(colors[v]);
                            target = vertices.Count - 1;
                        }
                        clusters.Add((n, target));
                    }
                    newFaces[fi][k] = target;
                }
            }
            for (int fi = 0; fi < faces.Count; fi++)
            {
                var c = newFaces[fi];
                faces[fi] = c.Length == 4 ? new MeshFace(c[0], c[1], c[2], c[3]) : new MeshFace(c[0], c[1], c[2]);
            }
            Changed();
        }

        /// <summary>Closed chains of the edges that border only one face; null when there are none.</summary>
        public Polyline[] GetNakedEdges()
        {
            var topo = Topology;
            var naked = Enumerable.Range(0, topo.Edges.Count).Where(e => topo.EdgeFaces[e].Count == 1).ToList();
            if (naked.Count == 0)
                return null;
            var atVertex = new Dictionary<int, List<int>>();
            foreach (var e in naked)
            {
                var p = topo.Edges[e];
                foreach (var tv in new[] { p.I, p.J })
                {
                    if (!atVertex.TryGetValue(tv, out var list))
                        atVertex[tv] = list = new List<int>();
                    list.Add(e);
                }
            }
            var used = new HashSet<int>();
            var result = new List<Polyline>();
            foreach (var start in naked)
            {
                if (!used.Add(start))
                    continue;
                var chain = new LinkedList<int>();
                chain.AddLast(topo.Edges[start].I);
                chain.AddLast(topo.Edges[start].J);
                for (int side = 0; side < 2; side++)
                {
                    while (true)
                    {
                        int end = side == 0 ? chain.Last.Value : chain.First.Value;
                        if (chain.Count > 2 && chain.First.Value == chain.Last.Value)
                            break;
                        int next = atVertex[end].FirstOrDefault(e => !used.Contains(e), -1);
                        if (next < 0)
                            break;
                        used.Add(next);
                        var p = topo.Edges[next];
                        int other = p.I == end ? p.J : p.I;
                        if (side == 0)
                            chain.AddLast(other);
                        else
                            chain.AddFirst(other);
                    }
                }
                result.Add(new Polyline(chain.Select(tv => (Point3d)topo.Positions(this, tv))));
            }
            return result.ToArray();
        }

        /// <summary>Per mesh vertex: true when it lies on an edge that borders only one face.</summary>
        public bool[] GetNakedEdgePointStatus()
        {
            var topo = Topology;
            var nakedTopo = new bool[topo.VertexGroups.Count];
            for (int e = 0; e < topo.Edges.Count; e++)
            {
                if (topo.EdgeFaces[e].Count != 1)
                    continue;
                nakedTopo[topo.Edges[e].I] = true;
                nakedTopo[topo.Edges[e].J] = true;
            }
            return Enumerable.Range(0, vertices.Count).Select(v => nakedTopo[topo.TopologyOf[v]]).ToArray();
        }

        /// <summary>Number of pieces whose faces are not joined through shared topology vertices.</summary>
        public int DisjointMeshCount
        {
            get
            {
                var topo = Topology;
                var parent = Enumerable.Range(0, topo.VertexGroups.Count).ToArray();
                int Find(int x)
                {
                    while (parent[x] != x)
                        x = parent[x] = parent[parent[x]];
                    return x;
                }
                var roots = new HashSet<int>();
                foreach (var f in faces)
                {
                    var c = f.Corners;
                    for (int k = 1; k < c.Length; k++)
                        parent[Find(topo.TopologyOf[c[k]])] = Find(topo.TopologyOf[c[0]]);
                }
                foreach (var f in faces)
                    roots.Add(Find(topo.TopologyOf[f.A]));
                return roots.Count;
            }
        }

        /// <summary>The closest point on the faces, and whether it is at a topology vertex, on a
        /// topology edge or inside a face; null when further than maximumDistance (0: no limit).</summary>
        public MeshPoint ClosestMeshPoint(Point3d testPoint, double maximumDistance)
        {
            if (faces.Count == 0 || !testPoint.IsValid)
                return null;
            double best = double.MaxValue;
            Point3d bestPoint = Point3d.Unset;
            int bestFace = -1;
            int[] bestIds = null;
            bool[] bestReal = null;
            double[] bestW = null;
            for (int fi = 0; fi < faces.Count; fi++)
            {
                var f = faces[fi];
                var tris = f.IsQuad
                    ? new[] { (new[] { f.A, f.B, f.C }, new[] { true, true, false }), (new[] { f.A, f.C, f.D }, new[] { false, true, true }) }
                    : new[] { (new[] { f.A, f.B, f.C }, new[] { true, true, true }) };
                foreach (var (ids, real) in tris)
                {
                    var p = GeometryTools.ClosestOnTriangle(testPoint, vertices[ids[0]], vertices[ids[1]], vertices[ids[2]], out double wa, out double wb, out double wc);
                    double d = p.DistanceTo(testPoint);
                    if (d < best)
                    {
                        best = d;
                        bestPoint = p;
                        bestFace = fi;
                        bestIds = ids;
                        bestReal = real;
                        bestW = new[] { wa, wb, wc };
                    }
                }
            }
            if (maximumDistance > 0.0 && best > maximumDistance)
                return null;

            // real[k] tells whether the triangle side from corner k to corner k+1 is a face edge.
            const double eps = 1e-9;
            var topo = Topology;
            for (int k = 0; k < 3; k++)
            {
                if (bestW[k] >= 1.0 - eps)
                    return new MeshPoint(bestPoint, new ComponentIndex(ComponentIndexType.MeshTopologyVertex, topo.TopologyOf[bestIds[k]]), 0.0);
            }
            for (int k = 0; k < 3; k++)
            {
                int opposite = (k + 2) % 3;
                if (bestW[opposite] > eps || !bestReal[k])
                    continue;
                int ta = topo.TopologyOf[bestIds[k]], tb = topo.TopologyOf[bestIds[(k + 1) % 3]];
                if (!topo.EdgeIndex.TryGetValue(MeshTopology.Key(ta, tb), out int edge))
                    continue;
                double fromA = bestW[(k + 1) % 3];
                double t = topo.Edges[edge].I == ta ? fromA : 1.0 - fromA;
                return new MeshPoint(bestPoint, new ComponentIndex(ComponentIndexType.MeshTopologyEdge, edge), t);
            }
            return new MeshPoint(bestPoint, new ComponentIndex(ComponentIndexType.MeshFace, bestFace), 0.0);
        }

        /// <summary>One mesh per face: a grid of quads, its counts set by the meshing parameters.</summary>
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
        {
            // Every face becomes a quad grid built from its four corners, and only the
            // SimplePlanes, grid count, aspect ratio, edge length and JaggedSeams settings are
            // read; RhinoCommon's mesher tessellates the real face surface, usually into triangles
            // and quads, under all of its density and tolerance settings.
            if (brep == null)
                return null;
            var mp = meshingParameters ?? new MeshingParameters();
            var counts = brep.faces.Select(f => GridCounts(f, mp)).ToArray();
            if (!mp.JaggedSeams)
                MatchSeams(brep, counts);
            var result = new List<Mesh>();
            for (int i = 0; i < brep.faces.Count; i++)
            {
                var mesh = new Mesh();
                mesh.AddGrid(brep.faces[i], counts[i].Item1, counts[i].Item2, 0.0);
                result.Add(mesh);
            }
            return result.ToArray();
        }

        /// <summary>Raises grid counts until faces that share an edge divide it alike, so their
        /// meshes meet vertex to vertex.</summary>
        static void MatchSeams(Brep brep, (int, int)[] counts)
        {
            bool changed = true;
            while (changed)
            {
                changed = false;
                var edgeCount = new int[brep.edges.Count];
                for (int i = 0; i < brep.faces.Count; i++)
                    for (int k = 0; k < 4; k++)
                    {
                        int e = brep.faces[i].sideEdges[k];
                        if (e >= 0)
                            edgeCount[e] = Math.Max(edgeCount[e], k % 2 == 0 ? counts[i].Item1 : counts[i].Item2);
                    }
                for (int i = 0; i < brep.faces.Count; i++)
                {
                    var side = brep.faces[i].sideEdges.Select(e => e >= 0 ? edgeCount[e] : 0).ToArray();
                    var next = (Math.Max(counts[i].Item1, Math.Max(side[0], side[2])), Math.Max(counts[i].Item2, Math.Max(side[1], side[3])));
                    if (next != counts[i])
                    {
                        counts[i] = next;
                        changed = true;
                    }
                }
            }
        }

        /// <summary>Grid point (i, j) of an nu by nv grid over the face. Points on the sides are
        /// interpolated from the lower to the higher vertex id, so faces sharing a side get the same points.</summary>
        static Point3d GridPoint(Surface face, int i, int j, int nu, int nv)
        {
            var c = face.corners;
            var ids = face is BrepFace bf ? bf.vertexIds : new[] { 0, 1, 2, 3 };
            Point3d Lerp(int a, int b, int k, int n)
            {
                if (ids[a] > ids[b])
                {
                    (a, b) = (b, a);
                    k = n - k;
                }
                if (k == 0)
                    return c[a];
                if (k == n)
                    return c[b];
                double s = (double)k / n;
                return new Point3d((1 - s) * c[a].X + s * c[b].X, (1 - s) * c[a].Y + s * c[b].Y, (1 - s) * c[a].Z + s * c[b].Z);
            }
            if (j == 0)
                return Lerp(0, 1, i, nu);
            if (j == nv)
                return Lerp(3, 2, i, nu);
            if (i == 0)
                return Lerp(0, 3, j, nv);
            if (i == nu)
                return Lerp(1, 2, j, nv);
            return face.PointAtNormalized((double)i / nu, (double)j / nv);
        }

        static (int, int) GridCounts(Surface face, MeshingParameters mp)
        {
            double lu = face.SideLength(0), lv = face.SideLength(1);
            // SimplePlanes gives a single quad for every face here, curved or not; in RhinoCommon
            // it only changes how planar faces are meshed.
            if (mp.SimplePlanes)
                return (1, 1);
            int nu = 1, nv = 1;
            while (mp.GridMinCount > 0 && nu * nv < mp.GridMinCount)
            {
                if (lu / nu >= lv / nv)
                    nu++;
                else
                    nv++;
            }
            if (mp.GridAspectRatio > 0.0)
            {
                for (int guard = 0; guard < 100000; guard++)
                {
                    double cu = lu / nu, cv = lv / nv;
                    if (cu / cv > mp.GridAspectRatio)
                        nu++;
                    else if (cv / cu > mp.GridAspectRatio)
                        nv++;
                    else
                        break;
                }
            }
            while (mp.GridMaxCount > 0 && nu * nv > mp.GridMaxCount && (nu > 1 || nv > 1))
            {
                if (nu > 1 && (lu / nu <= lv / nv || nv == 1))
                    nu--;
                else
                    nv--;
            }
            if (mp.MinimumEdgeLength > 0.0)
            {
                nu = Math.Max(1, Math.Min(nu, (int)Math.Floor(lu / mp.MinimumEdgeLength)));
                nv = Math.Max(1, Math.Min(nv, (int)Math.Floor(lv / mp.MinimumEdgeLength)));
            }
            if (mp.MaximumEdgeLength > 0.0)
            {
                nu = Math.Max(nu, (int)Math.Ceiling(lu / mp.MaximumEdgeLength - 1e-9));
                nv = Math.Max(nv, (int)Math.Ceiling(lv / mp.MaximumEdgeLength - 1e-9));
            }
            return (nu, nv);
        }

        /// <summary>Adds an nu by nv grid of quads over the face; with weldTolerance above 0 grid points
        /// already in the mesh within that distance are reused.</summary>
        void AddGrid(Surface face, int nu, int nv, double weldTolerance)
        {
            var ids = new int[nu + 1, nv + 1];
            for (int j = 0; j <= nv; j++)
            {
                for (int i = 0; i <= nu; i++)
                {
                    var p = (Point3f)GridPoint(face, i, j, nu, nv);
                    int id = -1;
                    if (weldTolerance > 0.0)
                    {
                        for (int k = 0; k < vertices.Count && id < 0; k++)
                            if (vertices[k].DistanceTo(p) <= weldTolerance)
                                id = k;
                    }
                    if (id < 0)
                    {
                        vertices.Add(p);
                        id = vertices.Count - 1;
                    }
                    ids[i, j] = id;
                }
            }
            for (int j = 0; j < nv; j++)
                for (int i = 0; i < nu; i++)
                    faces.Add(new MeshFace(ids[i, j], ids[i + 1, j], ids[i + 1, j + 1], ids[i, j + 1]));
            colors.Clear();
            Changed();
        }

        /// <summary>One welded quad mesh over all faces, each face a regular grid with quads of about
        /// TargetEdgeLength, or of the size that gives TargetQuadCount quads over the whole area.</summary>
        public static Mesh QuadRemeshBrep(Brep brep, QuadRemeshParameters parameters)
        {
            if (brep == null || brep.faces.Count == 0)
                return null;
            // Each face gets a regular grid whose counts round side length over the target size,
            // welded to earlier faces by distance; RhinoCommon runs its quad remesher instead, so
            // quad counts and layout differ from what it would produce.
            var qp = parameters ?? new QuadRemeshParameters();
            double area = brep.faces.Sum(f => f.Area);
            double h = qp.TargetEdgeLength > 0.0 ? qp.TargetEdgeLength
                : Math.Sqrt(area / Math.Max(1, qp.TargetQuadCount));
            if (!(h > 0.0))
                return null;
            double weld = 1e-9 * Math.Max(1.0, brep.GetBoundingBox(false).Diagonal.Length);
            var mesh = new Mesh();
            foreach (var face in brep.faces)
            {
                int nu = Math.Max(1, (int)Math.Round(face.SideLength(0) / h));
                int nv = Math.Max(1, (int)Math.Round(face.SideLength(1) / h));
                mesh.AddGrid(face, nu, nv, weld);
            }
            return mesh;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(vertices.Select(v => (Point3d)v));

        internal override bool ApplyTransform(Transform xform)
        {
            for (int i = 0; i < vertices.Count; i++)
                vertices[i] = (Point3f)(xform * (Point3d)vertices[i]);
            Changed();
            return true;
        }

        internal override GeometryBase DuplicateGeometry()
        {
            var copy = new Mesh();
            copy.vertices.AddRange(vertices);
            copy.faces.AddRange(faces);
            copy.colors.AddRange(colors);
            return copy;
        }

        internal override string ArchiveTag => "Mesh";

        internal override void WriteBody(BinaryArchiveWriter archive)
        {
            archive.WriteInt(vertices.Count);
            foreach (var v in vertices)
            {
                archive.WriteDouble(v.X);
                archive.WriteDouble(v.Y);
                archive.WriteDouble(v.Z);
            }
            archive.WriteInt(faces.Count);
            foreach (var f in faces)
                archive.WriteIntArray(new[] { f.A, f.B, f.C, f.D });
            archive.WriteIntArray(colors.Select(c => c.ToArgb()));
        }

        internal static Mesh ReadBody(BinaryArchiveReader archive)
        {
            var mesh = new Mesh();
            int nv = archive.ReadInt();
            for (int i = 0; i < nv; i++)
                mesh.vertices.Add(new Point3f((float)archive.ReadDouble(), (float)archive.ReadDouble(), (float)archive.ReadDouble()));
            int nf = archive.ReadInt();
            for (int i = 0; i < nf; i++)
            {
                var c = archive.ReadIntArray();
                mesh.faces.Add(new MeshFace(c[0], c[1], c[2], c[3]));
            }
            mesh.colors.AddRange(archive.ReadIntArray().Select(Color.FromArgb));
            return mesh;
        }

        public override string ToString() => $"Mesh ({vertices.Count} vertices, {faces.Count} faces)";
    }

    /// <summary>Topology of a mesh at one version: vertices grouped by location, and the edges between groups.</summary>
    sealed class MeshTopology
    {
        internal readonly int Version;
        internal readonly int[] TopologyOf;
        internal readonly List<int[]> VertexGroups = new List<int[]>();
        internal readonly List<IndexPair> Edges = new List<IndexPair>();
        internal readonly List<List<int>> EdgeFaces = new List<List<int>>();
        internal readonly Dictionary<long, int> EdgeIndex = new Dictionary<long, int>();

        internal static long Key(int a, int b) => a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;

        internal MeshTopology(Mesh mesh)
        {
            Version = mesh.version;
            TopologyOf = new int[mesh.vertices.Count];
            var byLocation = new Dictionary<Point3f, int>();
            var groups = new List<List<int>>();
            for (int v = 0; v < mesh.vertices.Count; v++)
            {
                if (!byLocation.TryGetValue(mesh.vertices[v], out int t))
                {
                    t = groups.Count;
                    byLocation[mesh.vertices[v]] = t;
                    groups.Add(new List<int>());
                }
                groups[t].Add(v);
                TopologyOf[v] = t;
            }
            VertexGroups.AddRange(groups.Select(g => g.ToArray()));
            for (int fi = 0; fi < mesh.faces.Count; fi++)
            {
                var c = mesh.faces[fi].Corners;
                for (int k = 0; k < c.Length; k++)
                {
                    int a = TopologyOf[c[k]], b = TopologyOf[c[(k + 1) % c.Length]];
                    if (a == b)
                        continue;
                    long key = Key(a, b);
                    if (!EdgeIndex.TryGetValue(key, out int e))
                    {
                        e = Edges.Count;
                        EdgeIndex[key] = e;
                        Edges.Add(new IndexPair(Math.Min(a, b), Math.Max(a, b)));
                        EdgeFaces.Add(new List<int>());
                    }
                    if (!EdgeFaces[e].Contains(fi))
                        EdgeFaces[e].Add(fi);
                }
            }
        }

        internal Point3f Positions(Mesh mesh, int topologyVertex) => mesh.vertices[VertexGroups[topologyVertex][0]];
    }
}
