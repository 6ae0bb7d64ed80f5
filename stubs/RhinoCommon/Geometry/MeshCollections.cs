// Stands in for RhinoCommon: Rhino.Geometry.Collections mesh lists (vertices, faces, colours, topology).
using System.Collections;
using System.Drawing;

namespace Rhino.Geometry.Collections
{
    public class MeshVertexList : IEnumerable<Point3f>
    {
        readonly Mesh mesh;

        internal MeshVertexList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        /// <summary>Setting a smaller count drops the last vertices; a larger one adds vertices at the origin.</summary>
        public int Count
        {
            get => mesh.vertices.Count;
            set
            {
                if (Mesh.Resize(mesh.vertices, value, new Point3f()))
                    mesh.Changed();
            }
        }

        public Point3f this[int index]
        {
            get => mesh.vertices[index];
            set
            {
                mesh.vertices[index] = value;
                mesh.Changed();
            }
        }

        public int Add(Point3d vertex)
        {
            mesh.vertices.Add((Point3f)vertex);
            mesh.Changed();
            return mesh.vertices.Count - 1;
        }

        /// <summary>
        /// Internal in this stub, whereas RhinoCommon makes Vertices.Add(x, y, z) public, so
        /// outside code must pass a Point3d.
        /// </summary>
        internal int Add(double x, double y, double z) => Add(new Point3d(x, y, z));

        /// <summary>Removes vertices no face uses; returns how many went.</summary>
        public int CullUnused() => mesh.CullUnusedVertices();

        public IEnumerator<Point3f> GetEnumerator() => mesh.vertices.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshFaceList : IEnumerable<MeshFace>
    {
        readonly Mesh mesh;

        internal MeshFaceList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        /// <summary>Setting a smaller count drops the last faces; a larger one adds faces on vertex 0.</summary>
        public int Count
        {
            get => mesh.faces.Count;
            set
            {
                if (Mesh.Resize(mesh.faces, value, new MeshFace()))
                    mesh.Changed();
            }
        }

        public int QuadCount => mesh.faces.Count(f => f.IsQuad);

        public int AddFace(int vertex1, int vertex2, int vertex3) => AddFace(new MeshFace(vertex1, vertex2, vertex3));

        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4) => AddFace(new MeshFace(vertex1, vertex2, vertex3, vertex4));

        /// <summary>
        /// Internal in this stub, whereas RhinoCommon makes AddFace(MeshFace) public, so outside
        /// code must pass corner indices.
        /// </summary>
        internal int AddFace(MeshFace face)
        {
            mesh.faces.Add(face);
            mesh.Changed();
            return mesh.faces.Count - 1;
        }

        /// <summary>The average of the face's corners.</summary>
        public Point3d GetFaceCenter(int faceIndex)
        {
            var c = mesh.faces[faceIndex].Corners;
            double x = 0, y = 0, z = 0;
            foreach (var i in c)
            {
                x += mesh.vertices[i].X;
                y += mesh.vertices[i].Y;
                z += mesh.vertices[i].Z;
            }
            return new Point3d(x / c.Length, y / c.Length, z / c.Length);
        }

        /// <summary>Splits each quad along its shorter diagonal; true when any was split.</summary>
        public bool ConvertQuadsToTriangles()
        {
            var result = new List<MeshFace>();
            bool any = false;
            foreach (var f in mesh.faces)
            {
                if (!f.IsQuad)
                {
                    result.Add(f);
                    continue;
                }
                any = true;
                double ac = ((Point3d)mesh.vertices[f.A]).DistanceTo(mesh.vertices[f.C]);
                double bd = ((Point3d)mesh.vertices[f.B]).DistanceTo(mesh.vertices[f.D]);
                if (ac <= bd)
                {
                    result.Add(new MeshFace(f.A, f.B, f.C));
                    result.Add(new MeshFace(f.A, f.C, f.D));
                }
                else
                {
                    result.Add(new MeshFace(f.A, f.B, f.D));
                    result.Add(new MeshFace(f.B, f.C, f.D));
                }
            }
            if (any)
            {
                mesh.faces.Clear();
                mesh.faces.AddRange(result);
                mesh.Changed();
            }
            return any;
        }

        /// <summary>Joins pairs of triangles that share an edge into quads when their normals differ by
        /// less than the angle and the shorter diagonal is at least the ratio of the longer; true when
        /// any pair was joined.</summary>
        public bool ConvertTrianglesToQuads(double angleToleranceRadians, double minimumDiagonalLengthRatio)
        {
            var tris = Enumerable.Range(0, mesh.faces.Count).Where(i => mesh.faces[i].IsTriangle).ToList();
            var byEdge = new Dictionary<(int, int), List<int>>();
            foreach (var t in tris)
            {
                var c = mesh.faces[t].Corners;
                for (int k = 0; k < 3; k++)
                {
                    var key = (Math.Min(c[k], c[(k + 1) % 3]), Math.Max(c[k], c[(k + 1) % 3]));
                    if (!byEdge.TryGetValue(key, out var list))
                        byEdge[key] = list = new List<int>();
                    list.Add(t);
                }
            }
            var candidates = new List<(double ratio, int t1, int t2, MeshFace quad)>();
            foreach (var kv in byEdge)
            {
                if (kv.Value.Count != 2)
                    continue;
                int t1 = kv.Value[0], t2 = kv.Value[1];
                var f1 = mesh.faces[t1].Corners;
                var f2 = mesh.faces[t2].Corners;
                int k1 = Array.FindIndex(f1, v => v != kv.Key.Item1 && v != kv.Key.Item2);
                int k2 = Array.FindIndex(f2, v => v != kv.Key.Item1 && v != kv.Key.Item2);
                if (k1 < 0 || k2 < 0)
                    continue;
                int u = f1[(k1 + 1) % 3], v = f1[(k1 + 2) % 3], w1 = f1[k1], w2 = f2[k2];
                // The second triangle must run the shared edge the other way (same orientation).
                if (f2[(k2 + 1) % 3] != v || f2[(k2 + 2) % 3] != u)
                    continue;
                if (Vector3d.VectorAngle(mesh.FaceNormal(mesh.faces[t1]), mesh.FaceNormal(mesh.faces[t2])) >= angleToleranceRadians)
                    continue;
                double d1 = ((Point3d)mesh.vertices[u]).DistanceTo(mesh.vertices[v]);
                double d2 = ((Point3d)mesh.vertices[w1]).DistanceTo(mesh.vertices[w2]);
                double ratio = Math.Min(d1, d2) / Math.Max(d1, d2);
                if (!(ratio >= minimumDiagonalLengthRatio))
                    continue;
                candidates.Add((ratio, t1, t2, new MeshFace(w1, u, w2, v)));
            }
            var used = new HashSet<int>();
            var quads = new Dictionary<int, MeshFace>();
            foreach (var c in candidates.OrderByDescending(c => c.ratio))
            {
                if (used.Contains(c.t1) || used.Contains(c.t2))
                    continue;
                used.Add(c.t1);
                used.Add(c.t2);
                quads[c.t1] = c.quad;
            }
            if (quads.Count == 0)
                return false;
            var result = new List<MeshFace>();
            for (int i = 0; i < mesh.faces.Count; i++)
            {
                if (quads.TryGetValue(i, out var q))
                    result.Add(q);
                else if (!used.Contains(i))
                    result.Add(mesh.faces[i]);
            }
            mesh.faces.Clear();
            mesh.faces.AddRange(result);
            mesh.Changed();
            return true;
        }

        /// <summary>Removes faces with bad or repeated corners, no area, or the same corners as an
        /// earlier face; a quad with one repeated corner becomes a triangle. Returns how many went.</summary>
        public int CullDegenerateFaces()
        {
            var result = new List<MeshFace>();
            var seen = new HashSet<string>();
            int n = mesh.vertices.Count;
            foreach (var f in mesh.faces)
            {
                var corners = f.Corners;
                if (corners.Any(i => i < 0 || i >= n))
                    continue;
                var distinct = new List<int>();
                for (int k = 0; k < corners.Length; k++)
                    if (corners[k] != corners[(k + 1) % corners.Length] && !distinct.Contains(corners[k]))
                        distinct.Add(corners[k]);
                if (distinct.Count < 3)
                    continue;
                var face = distinct.Count == 4 ? new MeshFace(distinct[0], distinct[1], distinct[2], distinct[3]) : new MeshFace(distinct[0], distinct[1], distinct[2]);
                Point3d a = mesh.vertices[face.A], b = mesh.vertices[face.B], c = mesh.vertices[face.C], d = mesh.vertices[face.D];
                double area = Vector3d.CrossProduct(b - a, c - a).Length + (face.IsQuad ? Vector3d.CrossProduct(c - a, d - a).Length : 0.0);
                if (area <= 0.0)
                    continue;
                if (!seen.Add(string.Join(",", distinct.OrderBy(i => i))))
                    continue;
                result.Add(face);
            }
            int culled = mesh.faces.Count - result.Count;
            mesh.faces.Clear();
            mesh.faces.AddRange(result);
            mesh.Changed();
            return culled;
        }

        public IEnumerator<MeshFace> GetEnumerator() => mesh.faces.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>One colour per vertex when its count equals the vertex count.</summary>
    public class MeshVertexColorList : IEnumerable<Color>
    {
        readonly Mesh mesh;

        internal MeshVertexColorList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        /// <summary>Setting a larger count adds black entries.</summary>
        public int Count
        {
            get => mesh.colors.Count;
            set => Mesh.Resize(mesh.colors, value, Color.Black);
        }

        public int Capacity
        {
            get => mesh.colors.Capacity;
            set
            {
                if (value >= mesh.colors.Count)
                    mesh.colors.Capacity = value;
            }
        }

        public Color this[int index]
        {
            get => mesh.colors[index];
            set => mesh.colors[index] = value;
        }

        public bool SetColor(int index, Color color)
        {
            if (index < 0 || index >= mesh.colors.Count)
                return false;
            mesh.colors[index] = color;
            return true;
        }

        /// <summary>Sets all colours at once; false unless there is one per vertex.</summary>
        public bool SetColors(Color[] colors)
        {
            if (colors == null || colors.Length != mesh.vertices.Count)
                return false;
            mesh.colors.Clear();
            mesh.colors.AddRange(colors);
            return true;
        }

        public IEnumerator<Color> GetEnumerator() => mesh.colors.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Mesh vertices merged by location.</summary>
    public class MeshTopologyVertexList : IEnumerable<Point3f>
    {
        readonly Mesh mesh;

        internal MeshTopologyVertexList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        public int Count => mesh.Topology.VertexGroups.Count;

        /// <summary>Setting moves every mesh vertex of the topology vertex.</summary>
        public Point3f this[int index]
        {
            get => mesh.Topology.Positions(mesh, index);
            set
            {
                var topo = mesh.Topology;
                foreach (var v in topo.VertexGroups[index])
                    mesh.vertices[v] = value;
            }
        }

        public int TopologyVertexIndex(int vertexIndex) => mesh.Topology.TopologyOf[vertexIndex];

        public int[] MeshVertexIndices(int topologyVertexIndex) => (int[])mesh.Topology.VertexGroups[topologyVertexIndex].Clone();

        public IEnumerator<Point3f> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Edges between topology vertices; each pair is stored with I &lt; J.</summary>
    public class MeshTopologyEdgeList
    {
        readonly Mesh mesh;

        internal MeshTopologyEdgeList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        public int Count => mesh.Topology.Edges.Count;

        public IndexPair GetTopologyVertices(int topologyEdgeIndex) => mesh.Topology.Edges[topologyEdgeIndex];
    }
}
