/*
 * Builds a one-line summary of a mesh's vertex, topology vertex, face, disjoint piece and topology
 * edge counts.
 */
using Rhino.Geometry;

namespace ZALVAREN.Extensions
{
    public static class MeshExtensions
    {
        public static string Info(this global::Rhino.Geometry.Mesh mesh)
        {
            return $"nodes: {mesh.Vertices.Count} topol. nodes: {mesh.TopologyVertices.Count} elements: {mesh.Faces.Count} disjoint: {mesh.DisjointMeshCount} edges: {mesh.TopologyEdges.Count}";
        }
    }
}
