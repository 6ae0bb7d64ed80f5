/*
 * Records how one vertex on the boundary of a source mesh relates to a target mesh: its own
 * position, its matching point on a brep edge and the target mesh entity (edge or vertex) it lands
 * on. The constructor that takes a target EBrep stores the source data and then calls
 * PerformProjection. That method snaps the brep-edge point to the nearest naked boundary of the
 * target and classifies the closest target mesh point. The shorter constructor stores only source
 * data and sets no target. Read and Write persist all fields in one matching order.
 */
using Rhino;
using Rhino.Geometry;
using Rhino.FileIO;
using ZALVAREN.Extensions;

namespace ZALVAREN
{
    /// <summary>
    /// A helper struct to contain locations and entity IDs of interest (on/close to the gluing/coupling area)
    /// </summary>
    public class EVertex
    {
        /// <summary>
        /// Archive format version; Read throws unless the stored version equals it exactly.
        /// </summary>
        private static Version ClassVersion => new Version(1, 0);

        /// <summary>
        /// Unknown is also the value a vertex keeps when no projection has run.
        /// </summary>
        public enum ProjectionType{
            Unknown = 0,
            VertexToEdge = 1,
            VertexToVertex = 2
        }

        // Stores info if points were determined to have targets
        public Guid TargetBrepObjectId { get; private set; } = Guid.Empty;
        // Stores the point relations on both meshes
        public GlueLine.VertexEdgeRelation VertexEdgeRelation { get; private set; } = new GlueLine.VertexEdgeRelation();
        // Stores location on the target mesh
        public Point3d OnTargetMesh { get; private set; }
        // Stores location on the source mesh
        public Point3d OnParentMesh { get; private set; }
        // Stores the projection of the vertex onto the parent brep naked boundary edge
        public Point3d OnParentBrepEdge { get; private set; }
        // Stores what kind of projection was used
        public ProjectionType Type { get; private set; }
        /// <summary>
        /// Edge parameter at which OnParentBrepEdge was evaluated on the source brep edge.
        /// </summary>
        public double ParentBrepEdgeCoordinate { get; set; }

        /// <summary>
        /// Sets every field to a neutral value; Read uses this constructor before filling the
        /// fields from an archive.
        /// </summary>
        public EVertex()
        {
            TargetBrepObjectId = Guid.Empty;
            VertexEdgeRelation = new GlueLine.VertexEdgeRelation();
            OnTargetMesh = new Point3d(0d, 0d, 0d);
            OnParentMesh = new Point3d(0d, 0d, 0d);
            OnParentBrepEdge = new Point3d(0d, 0d, 0d);
            Type = ProjectionType.Unknown;
            ParentBrepEdgeCoordinate = 0.0d;
        }

        // Use when there is a target EBrep
        public EVertex(EMesh eMesh, int vertexId, BrepEdge edge, double eEdgeParam, EBrep targetEBrep)
        {
            // Stores the topology vertex index, which coincident mesh vertices share, rather than
            // the raw mesh vertex index.
            VertexEdgeRelation.VertexID = GetTopologyVertexId(eMesh.Mesh, vertexId);
            OnParentMesh = eMesh.Mesh.Vertices[vertexId];
            // This point must be set before PerformProjection runs, because the projection starts
            // from it.
            OnParentBrepEdge = edge.PointAt(eEdgeParam);
            ParentBrepEdgeCoordinate = eEdgeParam;
            // With a null target, the vertex keeps an empty target id and the Unknown type, just
            // as with the shorter constructor.
            if(targetEBrep != null)
            {
                TargetBrepObjectId = targetEBrep.BrepObjectId;
                // PerformProjection fills the target-side fields and may also move
                // OnParentBrepEdge onto the target's boundary.
                Type = PerformProjection(targetEBrep.EMesh);
            }
            Log.Trace($"Create EVertex on {eMesh}, vertexId={vertexId}, edge={edge}, edgeParam={eEdgeParam}");
        }

        // Use when only handling VEND edges
        public EVertex(EMesh eMesh, int vertexId, BrepEdge edge, double eEdgeParam)
        {
            // No projection happens here, so TargetBrepObjectId stays empty and HasTargetEBrep
            // returns false.
            VertexEdgeRelation.VertexID = GetTopologyVertexId(eMesh.Mesh, vertexId);
            OnParentMesh = eMesh.Mesh.Vertices[vertexId];
            ParentBrepEdgeCoordinate = eEdgeParam;
            OnParentBrepEdge = edge.PointAt(eEdgeParam);
            Log.Trace($"Create EVertex on {eMesh}, vertexId={vertexId}, edge={edge}, edgeParam={eEdgeParam}");
        }

        private int GetTopologyVertexId(Mesh mesh, int vertexId)
        {
            // Maps a mesh vertex index to the topology vertex that merges all vertices at the same
            // location.
            return mesh.TopologyVertices.TopologyVertexIndex(vertexId);
        }

        /// <summary>
        /// Looks the target up by id in the given document; returns null when no target id was
        /// recorded.
        /// </summary>
        public EBrep? GetTargetEBrep(RhinoDoc doc)
        {
            if (HasTargetEBrep())
            {
                return Utilities.GetEBrep(doc, TargetBrepObjectId);
            }
            return null;
        }

        public bool HasTargetEBrep()
        {
            // Guid.Empty marks "no target"; the default and shorter constructors leave it in
            // place.
            return TargetBrepObjectId != Guid.Empty;
        }

        // Projection onto the corresponding boundary edges of the target mesh, unless there exists a naked mesh edge (element as target)
        public ProjectionType PerformProjection(EMesh targetEMesh)
        {
            ProjectionType type = ProjectionType.Unknown;

            if (targetEMesh != null)
            {
                var targetMesh = targetEMesh.Mesh;
                var targetNakedBoundaries = targetEMesh.NakedBoundaries;
                
                // When the target has naked edges, the brep-edge point is first replaced by its
                // closest point over all of them, so the later search starts on the target's
                // boundary.
                if (targetNakedBoundaries != null && targetNakedBoundaries.Count > 0)
                {
                    OnParentBrepEdge = targetNakedBoundaries
                        .Select(b => (Point: b.ClosestPoint(OnParentBrepEdge), Distance: OnParentBrepEdge.DistanceTo(b.ClosestPoint(OnParentBrepEdge))))
                        .OrderBy(p => p.Distance)
                        .First().Point;
                }

                // A maximum distance of 0.0 places no limit on how far away the closest mesh point
                // may be.
                MeshPoint mPointOnOtherMesh = targetMesh.ClosestMeshPoint(OnParentBrepEdge, 0.0);
                OnTargetMesh = mPointOnOtherMesh.Point;
                switch (mPointOnOtherMesh.ComponentIndex.ComponentIndexType)
                {
                    case ComponentIndexType.MeshTopologyEdge:
                        type = ProjectionType.VertexToEdge;
                        IndexPair topologyVertices = targetMesh.TopologyEdges.GetTopologyVertices(mPointOnOtherMesh.ComponentIndex.Index);
                        VertexEdgeRelation.Edge[0] = topologyVertices.I;
                        VertexEdgeRelation.Edge[1] = topologyVertices.J;
                        VertexEdgeRelation.EdgeCoordinate = mPointOnOtherMesh.EdgeParameter;

                        if (mPointOnOtherMesh.EdgeParameter < 1e-07)
                        {
                            if(mPointOnOtherMesh.Point.DistanceTo(targetMesh.TopologyVertices[topologyVertices.I]) >
                                mPointOnOtherMesh.Point.DistanceTo(targetMesh.TopologyVertices[topologyVertices.J]))
                            {
                                throw new Exception("WARNING: A projectionOnTargetMesh Edge parameter does not match the expected topology index I!");
                            }
                            type = ProjectionType.VertexToVertex;
                            VertexEdgeRelation.Edge[0] = topologyVertices.I;
                            VertexEdgeRelation.Edge[1] = topologyVertices.I;
                            VertexEdgeRelation.EdgeCoordinate = 0;
                        }
                        else if (1 - mPointOnOtherMesh.EdgeParameter < 1e-07)
                        {
                            if (mPointOnOtherMesh.Point.DistanceTo(targetMesh.TopologyVertices[topologyVertices.I]) <
                                mPointOnOtherMesh.Point.DistanceTo(targetMesh.TopologyVertices[topologyVertices.J]))
                            {
                                throw new Exception("WARNING: A projectionOnTargetMesh Edge parameter does not match the expected topology index J!");
                            }
                            type = ProjectionType.VertexToVertex;
                            VertexEdgeRelation.Edge[0] = topologyVertices.J;
                            VertexEdgeRelation.Edge[1] = topologyVertices.J;
                            VertexEdgeRelation.EdgeCoordinate = 0;
                        }
                        break;

                    // A direct hit on a topology vertex stores that vertex twice with coordinate
                    // 0, the same shape as the collapsed edge cases.
                    case ComponentIndexType.MeshTopologyVertex:
                        type = ProjectionType.VertexToVertex;
                        int index = mPointOnOtherMesh.ComponentIndex.Index;
                        VertexEdgeRelation.Edge[0] = index;
                        VertexEdgeRelation.Edge[1] = index;
                        VertexEdgeRelation.EdgeCoordinate = 0;
                        break;

                    // Only edge and vertex hits are accepted; a point inside a face, or no
                    // component at all, aborts with an exception.
                    case ComponentIndexType.MeshFace:
                        throw new Exception("WARNING: A projectionOnTargetMesh resulted in a mesh face entity!");

                    default:
                        throw new Exception("WARNING: A projectionOnTargetMesh did not detect any mesh entity!");
                }
                // The trace labels any topology-edge hit as Edge, even one that was collapsed to a
                // vertex above.
                Log.Trace($"point on edge: {OnParentBrepEdge}, slave coord: {VertexEdgeRelation.EdgeCoordinate}, slave location: {OnTargetMesh}, entity type: {(mPointOnOtherMesh.ComponentIndex.ComponentIndexType == ComponentIndexType.MeshTopologyEdge ? "Edge" : "Vertex")}");

                }
                return type;
            }        

        public override string ToString()
        {
            return $"EVertex {VertexEdgeRelation.VertexID}, source: loc={OnParentMesh}, edge coord.={ParentBrepEdgeCoordinate}, target: loc={OnTargetMesh}, edge coord.={VertexEdgeRelation.EdgeCoordinate}, TMIds: {VertexEdgeRelation.Edge}";
        }

        /// <summary>
        /// Reads fields in exactly the order Write stores them; the projection type is restored
        /// from its stored integer.
        /// </summary>
        public bool Read(BinaryArchiveReader archive)
        {
            // 1.0
            var version = archive.ReadVersion();
            // Any stored version other than exactly 1.0 throws instead of returning false.
            if (version != ClassVersion) throw new BinaryArchiveException($"ZALVAREN {GetType().Name} archive format v{version} not compatible with v{ClassVersion}");
            // 1.0
            TargetBrepObjectId = archive.ReadGuid();
            VertexEdgeRelation.Read(archive);
            OnTargetMesh = archive.ReadPoint3d();
            OnParentMesh = archive.ReadPoint3d();
            OnParentBrepEdge = archive.ReadPoint3d();
            Type = (ProjectionType)archive.ReadInt();
            ParentBrepEdgeCoordinate = archive.ReadDouble();
            return !archive.ReadErrorOccured;
        }

        /// <summary>
        /// Field order here must stay identical to Read, because the archive carries no field
        /// names.
        /// </summary>
        public bool Write(BinaryArchiveWriter archive)
        {
            // 1.0
            archive.WriteVersion(ClassVersion);
            archive.WriteGuid(TargetBrepObjectId);
            VertexEdgeRelation.Write(archive);
            archive.WritePoint3d(OnTargetMesh);
            archive.WritePoint3d(OnParentMesh);
            archive.WritePoint3d(OnParentBrepEdge);
            archive.WriteInt((int)Type);
            archive.WriteDouble(ParentBrepEdgeCoordinate);

            return !archive.WriteErrorOccured;
        }
    }
}
