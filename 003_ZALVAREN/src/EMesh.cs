/*
 * Wraps a Rhino mesh together with the user's meshing parameters, the EVertex records tied to it
 * and optional higher-order data: edge and element index maps plus extra vertex positions. SetMesh
 * installs the linear mesh first. SetHOMesh then attaches higher-order data only when that data's
 * linear mesh matches the current mesh, and IsHigherOrder reports whether such data is usable.
 * Write and Read move every part through a Rhino binary archive in one fixed order, so the two
 * methods must be changed together.
 */
using Eto.Forms;
using Rhino;
using Rhino.FileIO;
using Rhino.Geometry;
using ZALVAREN.Extensions;

namespace ZALVAREN
{
    public class EMesh
    {
        /// <summary>
        /// Archive format version; Read accepts only an exact match with this value and throws on
        /// anything else.
        /// </summary>
        private static Version ClassVersion => new Version(1, 0);

        // Stores meshing parameters as modified by user
        public EMeshParameters MeshingParameters { get; set; } = new EMeshParameters();
        // Stores the rhino mesh instance (also holds basic meshing parameters)
        public Mesh? Mesh { get; set; }

        /// <summary>
        /// Naked (boundary) edges of the mesh as polylines, rebuilt on every access. The result is
        /// never null: it is empty when there is no mesh or when GetNakedEdges returns null.
        /// </summary>
        public List<Polyline> NakedBoundaries
        {
            get
            {
                var boundaries = new List<Polyline>();
                if (Mesh is not null)
                {
                    boundaries = Mesh.GetNakedEdges()?.ToList() ?? boundaries;
                }
                return boundaries;
            }
        }
        // Stores EVertices associated with the mesh
        public List<EVertex> EVertices { get; set; } = new List<EVertex>();
        // Stores higher order edge entities
        public Dictionary<int, List<int>> HOEdges { get; set; } = new Dictionary<int, List<int>>();
        // Stores higher order element entities
        public Dictionary<int, List<int>> HOElements { get; set; } = new Dictionary<int, List<int>>();
        // Stores higher order vertex locations
        public List<Point3d> HOVertices { get; set; } = new List<Point3d>();
      
        public EMesh()
        {
        }

        /// <summary>
        /// NakedBoundaries never returns null, so the result is true exactly when a non-null mesh
        /// was passed.
        /// </summary>
        public bool SetMesh(Mesh mesh)
        {
            Mesh = mesh;
            return Mesh is not null && NakedBoundaries is not null;
        }

        public bool SetHOMesh(EMeshParameters.MeshOrder meshOrder, HOMesh HOMesh)
        {
            // Linear and Unknown orders are refused at once because they carry no higher-order
            // data.
            if (meshOrder == EMeshParameters.MeshOrder.Linear || meshOrder == EMeshParameters.MeshOrder.Unknown)
            {
                Log.Error($"Mesh order is {meshOrder}, cannot set higher order mesh!");
                return false;
            }
            // The higher-order data is taken over only when its linear mesh equals the current
            // Mesh; on a mismatch nothing changes and false is returned.
            if (Mesh.Equals(HOMesh.MeshLin))
            {
                HOEdges = HOMesh.HOEdges;
                HOElements = HOMesh.HOElements;
                HOVertices = HOMesh.HOVertices;
                // Recording the order here is what lets IsHigherOrder report true afterwards.
                MeshingParameters.MeshingOrder = meshOrder;
            }
            else
            {
                Log.Error("HOMesh and linear Rhino mesh do not match!");
                return false;
            }

            return HOEdges is not null && HOElements is not null && HOVertices is not null;
        }

        /// <summary>
        /// True only when the stored order is above linear and all three higher-order collections
        /// exist. A higher order with a missing collection is logged as an error and still yields
        /// false.
        /// </summary>
        public bool IsHigherOrder()
        {
            bool isHigherOrder = false;
            if (MeshingParameters.MeshingOrder != EMeshParameters.MeshOrder.Unknown && MeshingParameters.MeshingOrder != EMeshParameters.MeshOrder.Linear)
            {
                if (HOEdges is not null && HOElements is not null && HOVertices is not null)
                {
                    isHigherOrder = true;
                }
                else
                {
                    Log.Error("Higher order entities are not defined!");
                }
            }
            return isHigherOrder;
        }

        /// <summary>
        /// Returns the index list of the higher-order element for a face index, and throws
        /// KeyNotFoundException when the face has no entry instead of returning null.
        /// </summary>
        public List<int> HOElementGet(int FaceInd)
        {
            if (HOElements.TryGetValue(FaceInd, out var element))
            {
                return element;
            }
            throw new KeyNotFoundException($"The higher-order element at index {FaceInd} does not exist!\n");
        }

        /// <summary>
        /// Builds one string from the vertex count, the face count and the meshing parameter info,
        /// each prefixed with pre and joined by sep. For example, sep ", " and pre "-" give
        /// "-Vertices: 4, -Elements: 2, -…". With no mesh the result is an empty string.
        /// </summary>
        public string Info(string sep = ", ", string pre = "", PluginData? pd = null)
        {
            var lines = new List<string>();
            if (Mesh is not null)
            {
                lines.Add($"Vertices: {Mesh.Vertices.Count}");
                lines.Add($"Elements: {Mesh.Faces.Count}");
                lines.Add(MeshingParameters.Info(sep, pre) ?? "");
            }

            return string.Join(sep, lines.Select(line => pre + line));
        }

        /// <summary>
        /// Writes, in order: the version, the meshing parameters, a mesh-present flag and the mesh,
        /// the EVertex count and records, then each higher-order collection as a count followed by
        /// its entries. Read consumes exactly this sequence.
        /// </summary>
        public bool Write(BinaryArchiveWriter archive)
        {
            // 1.0
            archive.WriteVersion(ClassVersion);
            // mesh
            MeshingParameters.Write(archive);

            // 1.0+ mesh
            archive.WriteBool(Mesh != null);
            // The flag written just above lets Read tell a missing mesh apart from a stored one.
            if (Mesh != null)
            {
                archive.WriteGeometry(Mesh);
            }

            // 1.0+
            archive.WriteInt(EVertices.Count);
            foreach (var vertex in EVertices)
            {
                vertex.Write(archive);
            }

            // higher order entities
            archive.WriteInt(HOEdges.Count);
            // Each dictionary entry is stored as its key followed by its index array, so Read can
            // rebuild the map pair by pair.
            foreach (var edge in HOEdges)
            {
                archive.WriteInt(edge.Key);
                archive.WriteIntArray(edge.Value);
            }
            archive.WriteInt(HOElements.Count);
            foreach (var element in HOElements)
            {
                archive.WriteInt(element.Key);
                archive.WriteIntArray(element.Value);
            }
            archive.WriteInt(HOVertices.Count);
            foreach (var point in HOVertices)
            {
                archive.WritePoint3d(point);
            }
            // Reports success only if the archive recorded no write error during any step.
            return !archive.WriteErrorOccured;
        }

        /// <summary>
        /// Mirrors Write step by step and replaces every collection with a newly built one, so
        /// earlier contents are discarded.
        /// </summary>
        public bool Read(BinaryArchiveReader archive)
        {
            // 1.0
            var version = archive.ReadVersion();
            // Any version other than exactly 1.0 aborts the read with an exception rather than
            // returning false.
            if (version != ClassVersion) throw new BinaryArchiveException($"ZALVAREN {GetType().Name} archive format v{version} not compatible with v{ClassVersion}");
            // mesh
            MeshingParameters.Read(archive);

            // 1.0+ mesh
            bool hasMesh = archive.ReadBool();
            if (hasMesh)
            {
                // Stored geometry that is not a Mesh is treated as corrupt and throws.
                Mesh = archive.ReadGeometry() as Mesh;
                if (Mesh == null)
                    throw new BinaryArchiveException("Failed to read EMesh from archive: Mesh is null!");
            }
            else
            {
                // Clears any previous mesh so the object matches the archive.
                Mesh = null;
            }

            // 1.0+
            int count = archive.ReadInt();
            EVertices = new List<EVertex>(count);
            for (int i = 0; i < count; i++)
            {
                // Each EVertex starts from its default constructor and is then filled from the
                // archive.
                EVertex vertex = new EVertex();
                vertex.Read(archive);
                EVertices.Add(vertex);
            }

            // higher order entities
            int edgeCount = archive.ReadInt();
            HOEdges = new Dictionary<int, List<int>>(edgeCount);
            for (int i = 0; i < edgeCount; i++)
            {
                int key = archive.ReadInt();
                int[] values = archive.ReadIntArray();
                // Assigning by key means a repeated key in the archive keeps the last list instead
                // of throwing.
                HOEdges[key] = values.ToList();
            }
            int elementCount = archive.ReadInt();
            HOElements = new Dictionary<int, List<int>>(elementCount);
            for (int i = 0; i < elementCount; i++)
            {
                int key = archive.ReadInt();
                int[] values = archive.ReadIntArray();
                HOElements[key] = values.ToList();
            }
            int vertexCount = archive.ReadInt();
            HOVertices = new List<Point3d>(vertexCount);
            for (int i = 0; i < vertexCount; i++)
            {
                HOVertices.Add(archive.ReadPoint3d());
            }
            return !archive.ReadErrorOccured;
        }
    }
}
