/*
 * Meshes Breps according to each EBrep's stored meshing option and algorithm and stores the result
 * on its EMesh, optionally adding a higher-order mesh. It then links each naked mesh vertex to the
 * Brep edges it lies on, and draws debug markers for those links. MeshBreps calls
 * CreateMeshFromBrep for each EBrep. GenerateEnhancedVertices reads the meshes MeshBreps stored,
 * so it must run afterwards. VisualizeEVertices can then mark the edge intervals and linked
 * vertices in the document. The EBrep objects passed in are the shared state: they are changed in
 * place rather than returned.
 */
using Eto.Drawing;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVAREN.Conduits;
using ZALVAREN.Extensions;
using ZALVAREN.Label;
using ZALVARENPlugin;
using Color = System.Drawing.Color;
using Mesh = Rhino.Geometry.Mesh;
using MeshingParameters = Rhino.Geometry.MeshingParameters;

namespace ZALVAREN
{
    /// <summary>
    /// Holds no state of its own; results go into the EBreps passed in or into the document.
    /// </summary>
    class Meshing
    {
        /// <summary>
        /// Generate a mesh for the input Brep with custom meshing parameters.
        /// </summary>
        public static bool CreateMeshFromBrep(RhinoDoc doc, EBrep eBrep, out Mesh mesh)
        {
            // Without a Brep the out mesh is null and false is returned, so callers must check the
            // return value before using the mesh.
            if (eBrep == null || !eBrep.HasBrep())
            {
                mesh = null;
                return false;
            }
            
            // Starts empty so the Append branches have a target; the QuadRemesh branch replaces it
            // outright.
            mesh = new Mesh();
            Mesh[] meshes = null;

            // Mesh parameters from document, updated below.
            var meshingParameters = doc.GetCurrentMeshingParameters().DeepCopy();
            
            // Mesh parameters can come from
            switch (eBrep.EMesh.MeshingParameters.MeshingOption)
            {
                // The option picks the base parameter set; an option not matched here keeps the
                // document parameters copied above. DeepCopy keeps the closed-object changes below
                // from altering the document or the EBrep's stored settings.
                case EMeshParameters.Option.AnalyisMesh:
                    meshingParameters = doc.GetAnalysisMeshingParameters().DeepCopy();
                    break;
                case EMeshParameters.Option.Document:
                    meshingParameters = doc.GetCurrentMeshingParameters().DeepCopy();
                    break;
                case EMeshParameters.Option.Custom:
                    meshingParameters = eBrep.EMesh.MeshingParameters.Meshing.DeepCopy();
                    break;
            }
            
            // For closed Breps set to one large piece by default. Optimal for physical simulations.
            var brep = eBrep.GetBrep(doc);
            // A solid counts as closed, and so does a first face closed in either surface direction.
            if (brep.IsSolid || brep.Faces[0].IsClosed(0) || brep.Faces[0].IsClosed(1))
            {
                // These settings override whichever parameter set was chosen above, including
                // Custom ones.
                meshingParameters.ClosedObjectPostProcess = true;
                meshingParameters.JaggedSeams = false;
            }
            
            // Mesh according to...
            switch (eBrep.EMesh.MeshingParameters.MeshingAlgorithm)
            {
                // This path uses the stored QuadRemesh parameters, so neither the chosen meshing
                // parameters nor the closed-object flags apply; a null result is caught below.
                case EMeshParameters.Algorithm.QuadRemesh:
                    mesh = Mesh.QuadRemeshBrep(brep, eBrep.EMesh.MeshingParameters.QuadRemesh);
                    break;
                // Triangle pairs are merged into quads when the angle between them is within
                // RhinoMath.DefaultAngleTolerance (radians); the second argument is the minimum
                // diagonal length ratio.
                case EMeshParameters.Algorithm.CombinedQuads:
                    // Create triangular mesh pieces
                    meshes = Mesh.CreateFromBrep(brep, meshingParameters);
                    // Returning here leaves the out mesh as the empty Mesh rather than null.
                    if (meshes == null || meshes.Length == 0)
                        return false;
                    
                    // Combine pieces
                    mesh.Append(meshes);
                    
                    // Find coplanar triangles to reduce mesh density
                    mesh.Faces.ConvertTrianglesToQuads(RhinoMath.DefaultAngleTolerance, 0.5);
                    break;
                
                // Any quad from CreateFromBrep is split, so this path yields only triangles.
                case EMeshParameters.Algorithm.Triangles:
                    // Create triangular mesh pieces
                    meshes = Mesh.CreateFromBrep(brep, meshingParameters);
                    if (meshes == null || meshes.Length == 0)
                        return false;
                    
                    // Combine pieces
                    mesh.Append(meshes);
                    mesh.Faces.ConvertQuadsToTriangles();
                    break;
                // Keeps whatever mix of triangles and quads CreateFromBrep produced.
                case EMeshParameters.Algorithm.Automatic:
                    // Create triangular mesh pieces
                    meshes = Mesh.CreateFromBrep(brep, meshingParameters);
                    if (meshes == null || meshes.Length == 0)
                        return false;
                    
                    // Combine pieces
                    mesh.Append(meshes);
                    break;
            }

            // Only the QuadRemesh path can leave the mesh null; an unmatched algorithm leaves it
            // empty, which the face count check catches.
            if (mesh is null)
            {
                return false;
            }
            
            if (mesh.Faces.Count == 0)
            {
                return false;
            }
            
            // Remove degenerated object from mesh to avoid errors down the line.
            // E.g: no duplicate faces, or double sided faces
            var culled = mesh.Faces.CullDegenerateFaces();
            if (culled > 0)
            {
                Log.Debug($"Mesh on Brep {eBrep.BrepObjectId} contained degenerated obects. Removed {culled} nodes.");
            }
            
            // Compact drops vertices that are no longer used after culling, so vertex indices can
            // shift.
            mesh.Compact();
            return true;
        }
        
        /// <summary>
        /// Mesh all Breps using default mesh parameters from the document.
        /// </summary>
        public static bool MeshBreps(
            RhinoDoc doc, 
            List<EBrep> enhancedBreps,
            EMeshParameters.MeshOrder meshOrder,
            bool forceRemesh)
        {
            // Each EBrep falls into one of three cases: it has a mesh and the user decides, it has
            // a mesh and forceRemesh drops it, or it has no mesh. Setting the mesh to null is what
            // sends an EBrep into the meshing block further down.
            foreach (var eBrep in enhancedBreps)
            {
                if (eBrep.EMesh.Mesh != null && !forceRemesh)
                {
                    // Visualize current mesh
                    var meshConduit = new Conduits.Mesh();
                    // The existing mesh is shown in dark red only while the prompt is open.
                    meshConduit.SetMesh(eBrep.EMesh.Mesh);
                    meshConduit.Color = Color.DarkRed;
                    meshConduit.Enabled = true;
                    doc.Views.Redraw();
                    
                    // Ask if retry meshing on this particular Brep
                    bool newMesh = true;
                    // The default answer is Yes; the reply overwrites newMesh.
                    UI.CommandLine.DialogYesNo("Brep already contains a mesh. Replace?", "Yes", "No", true, out newMesh);

                    // Disable and redraw fast
                    meshConduit.Enabled = false;
                    doc.Views.Redraw();
                    
                    // Old mesh will get replaced with new on in below loop, if this is just set to null.
                    if (newMesh)
                    {
                        // Answering No keeps the old mesh, so the meshing block below is skipped
                        // for this EBrep.
                        eBrep.EMesh.Mesh = null;
                    }
                }
                else if (eBrep.EMesh.Mesh != null)
                {
                    eBrep.EMesh.Mesh = null;
                }
                
                if (eBrep.EMesh.Mesh == null) 
                {
                    // === Meshing

                    bool success = CreateMeshFromBrep(
                        doc, 
                        eBrep, 
                        out Mesh mesh
                    );

                    // The first failure ends the whole loop. EBreps already processed keep their
                    // new meshes, and later ones are left as they were.
                    if (!success)
                    {
                        Log.Error($"Error during meshing.");
                        return success;
                    }
                    
                    // === Reassign PhysicalProperties to Breps
                    success = eBrep.EMesh.SetMesh(mesh); // this also re-maps the vertices

                    if (!success)
                    {
                        Log.Error($"Error assigning the mesh.");
                        return success;
                    }
                    // The enum values are compared in order, and the value is cast to int and
                    // passed as the order. The higher-order mesh is built from the linear mesh
                    // just stored, together with the Brep.
                    if (meshOrder > EMeshParameters.MeshOrder.Linear)
                    {
                        HOMesh ho = HOMeshGeneration.HOMeshGenMain(eBrep.EMesh.Mesh, (int) meshOrder, eBrep.GetBrep(doc));
                        success = eBrep.EMesh.SetHOMesh(meshOrder, ho);
                        if (!success)
                        {
                            Log.Error($"Error assigning higher order mesh.");
                            return success;
                        }
                    }
                }
            }

            // === Check if all solids were meshed successfully

            if (enhancedBreps.Any(e => e.EMesh.Mesh == null))
            {
                // Returns false if any EBrep still has no mesh, even though every step above
                // reported success.
                Log.Error("Warning: not all Breps were meshed successfully!");
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// Find the maximum distance between the Breps edge curves' midpoint and the given vertices.
        /// </summary>
        public static double GetVertexEdgeTolerance(IEnumerable<Point3f> nakedVertices, Brep brep)
        {
            // Returns the largest distance from any vertex to its closest point on the Brep; with
            // no vertices, DefaultIfEmpty yields 0. For example, distances 0.001 and 0.003 give
            // 0.003.
            return nakedVertices.Select(v => brep.ClosestPoint(v).DistanceTo(v)).DefaultIfEmpty(0.0).Max();
        }
        
        /// <summary>
        /// Reads EMesh.Mesh of every EBrep, so MeshBreps must have succeeded first. Each naked
        /// vertex becomes an EVertex on every edge it lies near, at the edge parameter of its
        /// closest point. Always returns true.
        /// </summary>
        public static bool GenerateEnhancedVertices(RhinoDoc doc, List<EBrep> enhancedBreps)
        {
            Log.Trace("GenerateEnhancedVertices");
            
            var plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;

            // Default edge conformance is set only when no parameters exist yet; the same interval
            // tolerance is then stamped on every EBrep.
            if (!plugin.Data.EdgeConformance.ParametersSet())
                plugin.Data.EdgeConformance.SetDefaultEdgeConformance(doc);
            
            double vertexIntervalTolerance = plugin.Data.EdgeConformance.VertexIntervalTolerance;
            
            // Find all naked vertices in EMesh and check to which edge they belong
            foreach (EBrep eBrep in enhancedBreps)
            {
                eBrep.Tolerance.VertexInterval = vertexIntervalTolerance;

                Log.Trace("Brep " + eBrep.ToString(), 1);
                Log.Trace("with mesh: " + eBrep.EMesh.Info(", "), 1);
                
                // The mask is indexed by mesh vertex index and is true for vertices on a naked
                // edge.
                bool[] nakedVerticesMasks = eBrep.EMesh.Mesh.GetNakedEdgePointStatus();
                // This query is lazy and runs twice, once for the tolerance and once in the loop.
                // Each vertex keeps its original index in the pair.
                var nakedVertices =
                        eBrep.EMesh.Mesh.Vertices
                        .Select((v, idx) => (v, idx))
                        .Where(v => nakedVerticesMasks[v.idx]);
                
                // Find maximal distance between vertices and edges
                double tolerance = GetVertexEdgeTolerance(
                    nakedVertices.Select(p => p.v), 
                    eBrep.GetBrep(doc));
                // The floor keeps the strict comparison below able to match. If every naked vertex
                // lies exactly on the Brep, the tolerance is 0, yet a distance of 0 is still below
                // 1e-7.
                tolerance = Math.Max(tolerance, 1e-7);
                Log.Trace($"Vertex-Edge tolerance: {tolerance}", 1);
                
                // Holds mesh vertex indices that share a position with a vertex already handled,
                // so only one vertex per position is docked.
                var addedVertexIndices = new HashSet<int>();

                foreach (var nakedVertex in nakedVertices)
                {
                    Log.Trace($"Naked vertex {nakedVertex.Item2} ({nakedVertex.Item1})", 2);

                    // Skip naked vertex if there already exist one at same position
                    if (addedVertexIndices.Contains(nakedVertex.Item2))
                        continue;
                    
                    // Docking to topological vertex 
                    int nakedVertexIndex = eBrep.EMesh.Mesh.TopologyVertices.TopologyVertexIndex(nakedVertex.Item2);
                    foreach (var i in eBrep.EMesh.Mesh.TopologyVertices.MeshVertexIndices(nakedVertexIndex).
                                 Where(v => v != nakedVertex.Item2))
                    {
                        addedVertexIndices.Add(i);
                    }
                    
                    List<int> matchingEdgeIndices = new List<int>();
                    // Both arrays run parallel to EEdges: the closest parameter and the distance
                    // for each edge.
                    double[] distances = new double[eBrep.EEdges.Count];
                    double[] parameters = new double[eBrep.EEdges.Count];
                    for (int j = 0; j < eBrep.EEdges.Count; j++)
                    {
                        var edge = eBrep.EEdges[j].Edge(doc);
                        edge.ClosestPoint(nakedVertex.Item1, out double param);
                        parameters[j] = param;
                        distances[j] = edge.PointAt(param).DistanceTo(nakedVertex.Item1);

                        // A vertex can match several edges, for instance at a corner where two
                        // edges meet. It is then added once per matching edge.
                        if (distances[j] < tolerance)
                        {
                            matchingEdgeIndices.Add(j);
                        }
                    }

                    // If not point order issues, the closest edge should be at index 0
                    if (matchingEdgeIndices.Count == 0)
                    {
                        // With no edge within tolerance, the closest edge is taken; on a tie,
                        // Array.IndexOf picks the first one.
                        int closestEdgeIndex = Array.IndexOf(distances, distances.Min());
                        
                        // Triangular Brep special case: only one edge exists, where both ends 
                        // are on this Brep. Otherwise there would be a naked edge. Accept it
                        // to the matching legde.
                        {
                            var edge = eBrep.EEdges[closestEdgeIndex].Edge(doc);
                            double edgeDist = edge.PointAtStart.DistanceTo(edge.PointAtEnd);
                            // The fallback match is accepted if the distance is below the
                            // straight-line length between the edge's ends. For an edge from
                            // (0,0,0) to (2,0,0), a distance of 0.5 passes. For a closed edge that
                            // length is 0, so nothing passes.
                            if (distances[closestEdgeIndex] < edgeDist)
                            {
                                matchingEdgeIndices.Add(closestEdgeIndex);
                            }
                        }
                    }
                    
                    foreach (var index in matchingEdgeIndices)
                    {
                        double xi = parameters[index];
                        
                        // Add vertex naked vertex as real vertex
                        var eEdge = eBrep.EEdges[index];
                        Log.Trace($"Adding vertex to Brep with edge " + 
                                  $"{eEdge}, xi={xi}", 2);
                        
                        // The vertex is registered with the edge parameter xi found by
                        // ClosestPoint above.
                        eBrep.AddEVertexToEMesh(doc, nakedVertex.Item2, eEdge, xi);
                    }
                }
            }

            return true;
        }
        
        /// <summary>
        /// Adds named markers to the debug layer for each interval end and each linked vertex, then
        /// logs counts and redraws.
        /// </summary>
        public static void VisualizeEVertices(
            List<EBrep> enhancedBreps, RhinoDoc doc, 
            bool bLabelEEdges = true)
        {
            int layerIndex = Utilities.GetOutputLayerAttributes(doc, "ZALVARENDebug").LayerIndex;

            int iBrep = 0;
            foreach (var eBrep in enhancedBreps)
            {
                if (bLabelEEdges)
                {
                    int iEdge = 0;
                    foreach (var eEdge in eBrep.EEdges)
                    {
                        int iInterval = 0;

                        var curve = eEdge.Edge(doc).EdgeCurve;
                        foreach (var eInterval in eEdge.EIntervals)
                        {
                            // Interval bounds are evaluated on the edge curve. Names encode the
                            // Brep, edge and interval counters so that every marker can be told
                            // apart.
                            Marker.Add(doc, curve.PointAt(eInterval.I.T0),
                                Color.OrangeRed, $"B{iBrep}Edge{iEdge}Iv{iInterval}Start",
                                "Mesh edge start point \n" +
                                $"{eBrep} \n\n" +
                                $"{eEdge} \n\n" +
                                $"Interval start: \n{eInterval} ", layerIndex);
                            
                            Marker.Add(doc, curve.PointAt(eInterval.I.T1),
                                Color.PaleVioletRed, $"B{iBrep}Edge{iEdge}Iv{iInterval}End",
                                "Mesh edge end point   \n" +
                                $"{eBrep} \n\n" +
                                $"{eEdge} \n\n" +
                                $"Interval end:   \n{eInterval}", layerIndex);
                            iInterval++;
                        }
                        iEdge++;
                    }
                }
                
                // Mark EVertices
                foreach (var eVertex in eBrep.EMesh.EVertices.Where(v => v.HasTargetEBrep()))
                {
                    // Only vertices with a target EBrep are marked. Each gets one marker on the
                    // parent mesh and one on the target mesh, keyed by VertexID.
                    Marker.Add(doc, eVertex.OnParentMesh,
                        Color.DarkRed, $"B{iBrep}V{eVertex.VertexEdgeRelation.VertexID}Src",
                        $"Brep: {eBrep} \n\n{eBrep.EMesh} \n\n{eVertex}", layerIndex);
                    Marker.Add(doc, eVertex.OnTargetMesh,
                        Color.Red, $"B{iBrep}V{eVertex.VertexEdgeRelation.VertexID}Tgt",
                        $"Brep: {eBrep} \n\n{eBrep.EMesh} \n\n{eVertex}", layerIndex);
                }

                iBrep++;
            }
            
            // Both counts are summed over all EBreps.
            Log.Debug($"Number of naked EEdges (without joining intervals): " +
                      $"{enhancedBreps.Sum(b => b.NakedEIntervalNum())}");
            Log.Debug($"Number of mesh vertices affected by naked EEdges: " +
                      $"{enhancedBreps.Sum(b => b.InvalidEEdgeEVertices)}");

            doc.Views.Redraw();
        }
    }
}
