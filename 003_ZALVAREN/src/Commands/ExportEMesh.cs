/*
 * Converts the meshes of all enhanced BReps in the analysis data into the flat grid and glue-line
 * tables held in the plugin data. Run collects the BReps, stops when there are none or when any
 * lacks a generated mesh, builds one NodeIdGenerator over the analysis data and the BReps, and
 * passes it to WriteZALVARENMeshToIndes. That method walks the BReps in list order, appending node
 * ids, coordinates in meters and element connectivity to a new GridData. It then groups each
 * BRep's projected vertices by their target BRep into glue lines, and both new tables replace the
 * previous ones.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using ZALVARENPlugin;

namespace ZALVAREN.Commands
{
    /// <summary>
    /// Represents the <see cref="ExportEMesh"/> command.
    /// </summary>
    public class ExportEMesh : Command
    {
        /// <inheritdoc/>
        public override string EnglishName => Name;

        /// <summary>
        /// Gets the name of the command, which is "<see cref="ExportEMesh"/>".
        /// </summary>
        public static string Name => "ZALVARENExportEMesh";

        /// <inheritdoc/>
        protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

        /// <inheritdoc/>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
               => Run(doc, mode);

        /// <summary>
        /// Perform the <see cref="ExportEMesh"/> command.
        /// </summary>
        /// <param name="doc">Rhino document to set up.</param>
        /// <param name="mode">The <see cref="RunMode"/>.</param>
        public static Result Run(RhinoDoc doc, RunMode mode)
        {
            var plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;
            var result = ZALVAREN.Utilities.GetAnalysisDataZALVARENGroups(doc, plugin.Data.AnalysisData, out var collected, out var enhancedBreps);
            // The collection call fills enhancedBreps; a non-Success result or a null list ends
            // the command with a hint naming the commands that define materials, dielectrics,
            // electrodes and floating conductors.
            if (result != Result.Success || enhancedBreps == null)
            {
                Log.Info(
                    $"There are no enhanced BReps defined in the analysis data (see" +
                    $" '{ListMaterial.Name}'" +
                    $", '{AddDielectric.Name}'" +
                    $", '{AddElectrode.Name}'" +
                    $", '{AddFloating.Name}')");
                return Log.Result(result);
            }
            // Every BRep is checked before anything is written, so a missing mesh aborts the
            // export and leaves the existing grid and glue-line data untouched.
            foreach (var ebrep in enhancedBreps)
            {
                if (ebrep.EMesh == null)
                {
                    Log.Error("The group does not contain Enhanced Meshes: call GenerateEMesh first!");
                    return Log.Result(Result.Failure);
                }
                if (ebrep.EMesh.Mesh == null)
                {
                    Log.Error("The Enhanced Meshes does not contain a mesh: call GenerateEMesh first!");
                    return Log.Result(Result.Failure);
                }
            }
            // One generator serves the whole export, so node and region ids in the grid and in the
            // glue lines come from the same (BRep index, local vertex index) keys.
            var nig = new NodeIdGenerator(plugin.Data.AnalysisData, enhancedBreps);

            WriteZALVARENMeshToIndes(doc, nig, enhancedBreps);

            Log.Info("Mesh and glue-lines exported for analysis");
            return Log.Result(Result.Success);
        }

        /// <summary>
        /// Generates the GridData and GlueLineData for ZALVAREN from given EnhancedBreps. Then add these to ZALVARENPlugin.Instance.Data.
        /// </summary>
        /// <param name="enhancedBreps"> List of EnhancedBreps <see cref="EBrep"/>.</param>
        public static void WriteZALVARENMeshToIndes(RhinoDoc doc, NodeIdGenerator nig, List<EBrep> enhancedBreps)
        {
            // Currently we convert the mm scaling so, that [m] are used as default in ZalvaRen GUI too!!!

            var conversionFactor = RhinoMath.UnitScale(doc.ModelUnitSystem, UnitSystem.Meters);

            // nodes run from 0 to numNodes-1
            // initially add 0 to the address list for computational purpose
            var newGridData = new GridData();
            // addresses is an offset list in which element k uses entities from addresses[k] up to
            // addresses[k+1], so it starts at 0 and gains one entry per element; two linear quads
            // followed by one linear triangle give 0, 4, 8, 11.
            newGridData.addresses.Add(0);

            int nodeAddress;

            // run all over the region (EnhancedBrep) set and get address of the list for each interation
            for (int entityIndex = 0; entityIndex < enhancedBreps.Count(); entityIndex++)
            {
                var mesh = enhancedBreps.ElementAt(entityIndex).EMesh;
                var meshOrder = mesh.MeshingParameters.MeshingOrder;
                var vertices = mesh.Mesh.TopologyVertices;

                // fill the vertices with coordinates
                for (int verticesIndex = 0; verticesIndex < vertices.Count(); verticesIndex++)
                {
                    // Node ids are keyed by the BRep's list position and its topology vertex
                    // index, so mesh vertices sharing a topology vertex become one node;
                    // coordinates are stored flat as x, y, z per node.
                    newGridData.nodes.Add(nig.GetUniqueNodeId(entityIndex, verticesIndex));

                    // With a model in millimeters conversionFactor is 0.001, so an X of 250 is
                    // stored as 0.25.
                    newGridData.coords.Add(vertices.ElementAt(verticesIndex).X * conversionFactor);
                    newGridData.coords.Add(vertices.ElementAt(verticesIndex).Y * conversionFactor);
                    newGridData.coords.Add(vertices.ElementAt(verticesIndex).Z * conversionFactor);
                }

                var isHigherOrder = mesh.IsHigherOrder();

                if (isHigherOrder)
                {
                    // Higher-order indices continue after the topology vertices, so HOVertices
                    // entries below vertices.Count are skipped and the extra nodes get local
                    // indices from vertices.Count upward.
                    for (int verticesIndex = (vertices.Count()); verticesIndex < mesh.HOVertices.Count(); verticesIndex++)
                    {
                        newGridData.nodes.Add(nig.GetUniqueNodeId(entityIndex, verticesIndex));

                        newGridData.coords.Add(mesh.HOVertices.ElementAt(verticesIndex).X * conversionFactor);
                        newGridData.coords.Add(mesh.HOVertices.ElementAt(verticesIndex).Y * conversionFactor);
                        newGridData.coords.Add(mesh.HOVertices.ElementAt(verticesIndex).Z * conversionFactor);
                    }
                }

                // fill the entities list with connectivity information
                int numVerticesConstSum = 4;
                int numVerticesWithHO = numVerticesConstSum;
                int quadrilateralCode = 7;

                // Element code for triquadratic quadrilateral:
                if (isHigherOrder)
                {
                    // Only quadratic order switches quads to nine nodes and code 9; any other
                    // higher order logs an error and keeps four nodes and code 7.
                    if (meshOrder == EMeshParameters.MeshOrder.Quadratic)
                    {
                        numVerticesWithHO = 9;
                        quadrilateralCode = 9;
                    }
                    else
                    {
                        Log.Error("Higher order nodes do not match any type!");
                    }
                }

                // quadFaceIndex counts elements in the order they are written, quads first and
                // then triangles, is passed to HOElementGet, and restarts at 0 for each BRep.
                int quadFaceIndex = 0;

                foreach (var meshFace in mesh.Mesh.Faces.Where(x => x.IsQuad))
                {
                    nodeAddress = newGridData.addresses.Last();
                    newGridData.geomEntity.Add(nig.GetUniqueRegionId(entityIndex));

                    // TopologyVertexIndex turns each face corner's mesh vertex index into the
                    // topology vertex index from which the node ids were created.
                    newGridData.entities.Add(nig.GetUniqueNodeId(entityIndex, vertices.TopologyVertexIndex(meshFace.A)));
                    newGridData.entities.Add(nig.GetUniqueNodeId(entityIndex, vertices.TopologyVertexIndex(meshFace.B)));
                    newGridData.entities.Add(nig.GetUniqueNodeId(entityIndex, vertices.TopologyVertexIndex(meshFace.C)));
                    newGridData.entities.Add(nig.GetUniqueNodeId(entityIndex, vertices.TopologyVertexIndex(meshFace.D)));

                    if (isHigherOrder)
                    {
                        var face = mesh.HOElementGet(quadFaceIndex);

                        // After the corners taken from the face, only the higher-order entries
                        // from position numVerticesConstSum onward are appended.
                        for (int faceIndex = numVerticesConstSum; faceIndex < face.Count(); faceIndex++)
                        {
                            newGridData.entities.Add(nig.GetUniqueNodeId(entityIndex, face.ElementAt(faceIndex)));
                        }
                    }

                    newGridData.etypes.Add(quadrilateralCode);
                    // The next offset is the previous one plus the fixed node count of the element
                    // type: quadratic quads give offsets 0, 9, 18.
                    newGridData.addresses.Add(nodeAddress + numVerticesWithHO);
                    quadFaceIndex++;
                }

                // Triangles follow the same pattern, with three nodes and code 4, or six nodes and
                // code 5 for quadratic order; other higher orders log an error and keep three
                // nodes.
                numVerticesConstSum = 3;
                numVerticesWithHO = numVerticesConstSum;
                var triangularCode = 4;

                // Key for higher order triangular mesh
                if (isHigherOrder)
                {
                    if (meshOrder == EMeshParameters.MeshOrder.Quadratic)
                    {
                        numVerticesWithHO = 6;
                        triangularCode = 5;
                    }
                    else
                    {
                        Log.Error("Higher order nodes do not match any type!");
                    }
                }

                foreach (var meshFace in mesh.Mesh.Faces.Where(x => x.IsTriangle))
                {
                    nodeAddress = newGridData.addresses.Last();
                    newGridData.geomEntity.Add(nig.GetUniqueRegionId(entityIndex));

                    newGridData.entities.Add(nig.GetUniqueNodeId(entityIndex, vertices.TopologyVertexIndex(meshFace.A)));
                    newGridData.entities.Add(nig.GetUniqueNodeId(entityIndex, vertices.TopologyVertexIndex(meshFace.B)));
                    newGridData.entities.Add(nig.GetUniqueNodeId(entityIndex, vertices.TopologyVertexIndex(meshFace.C)));

                    if (isHigherOrder)
                    {
                        // quadFaceIndex is not reset after the quads, so in a BRep with five quads
                        // the first triangle reads higher-order element 5.
                        var face = mesh.HOElementGet(quadFaceIndex);

                        for (int faceIndex = numVerticesConstSum; faceIndex < face.Count(); faceIndex++)
                        {
                            newGridData.entities.Add(nig.GetUniqueNodeId(entityIndex, face.ElementAt(faceIndex)));
                        }
                    }

                    newGridData.etypes.Add(triangularCode);
                    newGridData.addresses.Add(nodeAddress + numVerticesWithHO);
                    quadFaceIndex++;
                }
            }

            newGridData.dimWorld = 3;

            // numNodes and numEntities are taken from the filled lists: one entry in nodes per
            // node and one code in etypes per element.
            newGridData.numNodes = newGridData.nodes.Count;
            newGridData.numEntities = newGridData.etypes.Count;

            var plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;
            // The new grid replaces whatever GridData the plugin held before.
            plugin.Data.GridData = newGridData;

            var newGlueLineData = new GlueLineData();

            Log.Trace($"Create glue-lines for {enhancedBreps.Count} breps", 0);
            for (int ig = 0; ig < enhancedBreps.Count; ig++)
            {
                Log.Trace($"Enhanced brep {ig}", 0);
                var enhancedVertices = enhancedBreps.ElementAt(ig).EMesh.EVertices;
                // Only vertices with a target BRep and a known projection type take part; they are
                // grouped by the BRep they project onto, which is looked up through the document.
                var verticesByTarget = enhancedVertices.Where(v => v.HasTargetEBrep()).Where(v => (v.Type != EVertex.ProjectionType.Unknown)).GroupBy(v => v.GetTargetEBrep(doc));
                Log.Trace("Enhanced vertices: \n" + string.Join("\n      ", enhancedVertices), 0);
                foreach (var group in verticesByTarget)
                {
                    // The target's position in enhancedBreps, found by comparing each entry with
                    // the group key using ==, becomes its BRep index for the generator.
                    var otherEBrepKey = enhancedBreps.FindIndex(b => b == group.Key);
                    var glueLine = new GlueLine
                    {
                        PatchFrom = nig.GetUniqueRegionId(ig),
                        PatchTo = nig.GetUniqueRegionId(otherEBrepKey)
                    };

                    foreach (var vertex in group)
                    {
                        // Each relation ties a vertex of this BRep, numbered through ig, to an
                        // edge of the target BRep whose two end nodes are numbered through
                        // otherEBrepKey; EdgeCoordinate is copied unchanged.
                        var relation = new GlueLine.VertexEdgeRelation
                        {
                            VertexID = nig.GetUniqueNodeId(ig, vertex.VertexEdgeRelation.VertexID),
                            EdgeCoordinate = vertex.VertexEdgeRelation.EdgeCoordinate
                        };
                        relation.Edge[0] = nig.GetUniqueNodeId(otherEBrepKey, vertex.VertexEdgeRelation.Edge[0]);
                        relation.Edge[1] = nig.GetUniqueNodeId(otherEBrepKey, vertex.VertexEdgeRelation.Edge[1]);

                        glueLine.Data.Add(relation);
                        Log.Trace($"VE-relation: {relation}", 1);
                    }

                    Log.Trace($"Glue line: {glueLine}", 1);

                    // One glue line is stored for each source BRep and target group, so a first
                    // BRep projecting onto two others adds two glue lines.
                    newGlueLineData.Data.Add(glueLine);
                }
            }
            newGlueLineData.ToString();
            Log.Trace($"Complete glue-line data: {newGlueLineData.Data.Count}\n{newGlueLineData}", 0);
            // Like the grid, the glue-line table replaces the previous one in the plugin data.
            plugin.Data.GlueLineData = newGlueLineData;
        }
    }
}
