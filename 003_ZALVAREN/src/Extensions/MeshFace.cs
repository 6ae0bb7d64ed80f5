/*
 * Helpers that treat a mesh face as a triangle or quad and color meshes through their per-vertex
 * color list. A face reports 4 vertices when it is a quad and 3 otherwise, listed as A, B, C and
 * then D. Coloring first sizes the vertex color list to the vertex count when the two differ, so
 * every vertex index is valid.
 */
using Rhino.Geometry;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ZALVAREN.Extensions
{
    public static class MeshFace
    {
        public static int NumEdges(this global::Rhino.Geometry.MeshFace face)
        {
            int ne = 3;
            if(face.IsQuad) ne = 4;
            return ne;
        }

        public static int NumVertices(this global::Rhino.Geometry.MeshFace face)
        {
            return face.NumEdges();
        }

        public static List<int> Vertices(this global::Rhino.Geometry.MeshFace face)
        {
            List<int> verts = new List<int>
            {
                face.A,
                face.B,
                face.C
            };

            if (face.IsQuad)
            {
                verts.Add(face.D);
            }
            return verts;
        }
        public static void SetColor(this global::Rhino.Geometry.MeshFace face, global::Rhino.Geometry.Mesh mesh, Color color)
        {
            if(mesh.Vertices.Count != mesh.VertexColors.Count)
            {
                mesh.VertexColors.Capacity = mesh.Vertices.Count;
                mesh.VertexColors.Count = mesh.Vertices.Count;
            }
            // Colors are stored per vertex, so any neighboring face that shares these vertices
            // takes on these colored vertices too.
            foreach(var i in face.Vertices()){ 
                mesh.VertexColors.SetColor(i, color);
            }
        }
        public static void SetColor(this global::Rhino.Geometry.Mesh mesh, Color color)
        {
            if(mesh.Vertices.Count != mesh.VertexColors.Count)
            {
                mesh.VertexColors.Capacity = mesh.Vertices.Count;
                mesh.VertexColors.Count = mesh.Vertices.Count;
            }
            for(int i = 0; i < mesh.Vertices.Count(); i++)
            {
                mesh.VertexColors.SetColor(i, color);
            }
        }
    }
}
