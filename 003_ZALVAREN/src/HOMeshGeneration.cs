using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Runtime.InteropServices;

using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

using ZALVAREN;

namespace ZALVAREN
{
    /// <summary>
    /// Builds higher-order meshes from a linear mesh: unique edges get order-dependent nodes first,
    /// then each face reuses those edge nodes and adds its interior nodes, so neighbouring faces
    /// share edge nodes.
    /// </summary>
    public static class HOMeshGeneration
    {
        // HOMeshGenMain - main entry to generate HO mesh
        //MeshLin 			Input linear mesh. Triangle or Quad etc.
        //MeshOrder 		Order of the HO mesh.
        //BrepProj 			Brep to which the HO mesh will be projected into. If NULL, mesh will not be projected.
        public static HOMesh HOMeshGenMain(Mesh MeshLin, int MeshOrder, Brep BrepProj = null) {
            // HOMesh class
            HOMesh HOMeshObj = new HOMesh(MeshLin); 
            // Unique edges, edge->element/face, edgeflip(true=>started backwards)
            //	Edges = [List<Tuple<int,int>>, count
            //	EdgeToElementMat = [int, Elements][int, Count...]
            //	EdgeToElementFlipFlag = 
            (List<Tuple<int,int>> Edges, int[,] EdgeToElementMat, bool[,] EdgeToElementMatFlipFlag) = MeshUniqueEdges(HOMeshObj.MeshLin);

            // Perform edge order duplication on Edges.Count
            HOMeshGenEdges(HOMeshObj, MeshOrder, Edges, BrepProj);
            // Perform face order duplication on Element.Count
            HOMeshGenFaces(HOMeshObj, MeshOrder, EdgeToElementMat, EdgeToElementMatFlipFlag, BrepProj);

            // Return final HO mesh
            return HOMeshObj;
        }

        // Generates HO edges and inserts in the HOMesh object
        // Edges 		Linear edge list
        // BrepProj		Brep to which the HO mesh will be projected into
        public static void HOMeshGenEdges(HOMesh MeshHO, int MeshOrder, List<Tuple<int,int>> Edges, Brep BrepProj) {
            // Loop counter for this loop
            int LoopCounter = 0;
            // nod1 is the number of order edge points
            (int n1d, _) = HOMeshUtilities.Info1dFromOrder(MeshOrder);
            // Generate nodes for 1d computation
            List<double> RefPts = HOMeshUtilities.CoordNodes1dRef(n1d);
            // Empty Point3d list
            List<Point3d> CoordEdge = new List<Point3d>() { new Point3d(), new Point3d() };
            // List to hold each edge id
            List<int> VertIDs;
            // Bool to read Mesh.NakedEdgePointStatus
            bool[] MeshNakedEdgePointStatus = MeshHO.MeshLin.GetNakedEdgePointStatus();
            // Loop the edge data of the HO mesh
            foreach(var Edge in Edges) {
                // a and b are the edge vertex ids. Getting Point3d from edge
                (int a, int b) = (Edge.Item1, Edge.Item2);
                // Rewrite points in Point list
                CoordEdge[0] = MeshHO.MeshLin.Vertices[a];
                CoordEdge[1] = MeshHO.MeshLin.Vertices[b];
                // Generate ref pts on real elements
                List<Point3d> RefPtsReal = HOMeshUtilities.Coord1dTo3dProjRefToReal(RefPts, CoordEdge);
                // Here, we project the points to a set mesh
                if(BrepProj != null) {
                    // See if edge is on boundary
                    if(MeshNakedEdgePointStatus[a] && MeshNakedEdgePointStatus[b]) {

                        // Only naked brep edges with curve degree above one are candidates, so
                        // straight free edges are never used for snapping and those mesh edges
                        // fall back to surface projection.
                        List<BrepEdge> FreeEdges = BrepProj.Edges.Where(e => e.Valence == EdgeAdjacency.Naked && e.Degree > 1).ToList();
                        // Projected mesh corner coordinates
                        Point3d buf = BrepProj.ClosestPoint(CoordEdge[0]);
                        buf = BrepProj.ClosestPoint(CoordEdge[1]);

                        // Absolute distance limit for deciding that both corner points of the mesh
                        // edge lie on one free brep edge; it does not scale with model size.
                        double tol = 0.001;

                        int m = 0;
                        // Searches for the first free brep edge that both corners lie on; after
                        // the loop, m equals FreeEdges.Count when no edge matched.
                        for(; m < FreeEdges.Count; m++) {
                            int j = 0;
                            bool cp = true;
                            // A corner for which the curve's ClosestPoint call fails does not
                            // reject the edge, so only a successful lookup farther than tol clears
                            // cp.
                            for(; cp && j < CoordEdge.Count; j++) {
                                if(FreeEdges[m].ClosestPoint(CoordEdge[j], out double t)) {
                                    buf = FreeEdges[m].PointAt(t);
                                    if(buf.DistanceTo(CoordEdge[j]) > tol) {
                                        cp = false;
                                    }
                                }
                            }
                            if(cp) {
                                break;
                            }
                        }
                        // Only interior points, index 1 to Count-2, are moved, so the two corner
                        // nodes keep their linear mesh positions and stay shared with neighbouring
                        // edges.
                        if(m < FreeEdges.Count) {
                            for(int i = 1; i < RefPtsReal.Count - 1; i++) {
                                if(FreeEdges[m].ClosestPoint(RefPtsReal[i], out double t)) {
                                    RefPtsReal[i] = FreeEdges[m].PointAt(t);
                                }
                            }
                        } else {
                            for(int i = 1; i < RefPtsReal.Count - 1; i++) {
                                RefPtsReal[i] = BrepProj.ClosestPoint(RefPtsReal[i]);
                            }
                        }
                    } else {
                        // An edge with a corner off the boundary projects every point, corners
                        // included, onto the brep.
                        for(int i = 0; i < RefPtsReal.Count; i++) {
                            RefPtsReal[i] = BrepProj.ClosestPoint(RefPtsReal[i]);
                        }
                    }
                }
                // Let's check if the nodes exist
                VertIDs = new List<int>();
                // let's first establish a length scale for the tolerance to be used in this edge
                // we are using the distance from CoordEdge[0], CoordEdge[1] with a tolerance
                double tolmul = 0.01;
                // The merge tolerance is 1% of the edge length, so a unit-length edge merges
                // points within 0.01 of each other; a zero-length edge gives a tolerance of zero.
                double lbasic = CoordEdge[0].DistanceTo(CoordEdge[1]);
                double vtol = tolmul*lbasic;
                // Each point is searched linearly across every HO vertex, so edge generation grows
                // quadratically with node count; a match reuses the existing id, which is how
                // edges share their corner nodes.
                foreach (Point3d Vertex in RefPtsReal) {
                    // Find if there is a match
                    int FoundPointInList = MeshHO.HOVertices.FindIndex(x => HOMesh.Point3dEqualityTol(x, Vertex, vtol));
                    // If statement
                    if(FoundPointInList == -1) {
                        // Add to HO mesh faces
                        VertIDs.Add(MeshHO.HOVertices.Count);
                        // Insert points into HO mesh points
                        MeshHO.HOVertices.Add(Vertex);
                    }else{
                        // Add an existing point to the list
                        VertIDs.Add(FoundPointInList);
                    }
                }
                // Add the edge vertices
                MeshHO.HOEdges.Add(LoopCounter, VertIDs);
                // Increment the counter
                LoopCounter++;
            }
        }

        // Generate HO faces and inserts in the HOMesh object
        public static void HOMeshGenFaces(HOMesh MeshHO, int MeshOrder, int[,] FaceToEdgeMat, bool[,] FaceToEdgeMatFlipFlag, Brep BrepProj) {
            // Number of edges (also equals element points on the face)
            int nEdges = 4;
            // Coodinates of the HO element
            List<Point3d> CoordElem;
            // Generate HO faces from quad elements
            for (int i = 0; i < MeshHO.MeshLin.Faces.QuadCount; i++) {
                // Compute required data
                HOMeshGenFaceEdgeData(MeshHO, FaceToEdgeMat, FaceToEdgeMatFlipFlag, i, nEdges, out Dictionary<int, Point3d> HOEdgeVertexIds, out List<List<Point3d>> CoordEdges);
                // Quad elem coordinates
                CoordElem = HOMeshUtilities.FRJ3dQuadElemFromEdges(CoordEdges[0],CoordEdges[1],CoordEdges[2],CoordEdges[3]);
                // Here, we project the points to a set list of breps / faces
                if(BrepProj != null) {
                    // Project here
                    for(int j= MeshOrder*nEdges; j < CoordElem.Count; j++) {
                        // The first MeshOrder*nEdges points are boundary nodes taken from the
                        // already projected edges; only the interior nodes after them are
                        // projected here.
                        CoordElem[j] = BrepProj.ClosestPoint(CoordElem[j]);
                    }
                }
                // Add computed data to HO mesh
                HOMeshGenFacesElementAdd(MeshHO, MeshOrder, nEdges, i, HOEdgeVertexIds, CoordElem);
            }
            // Generate HO faces from tri elements
            nEdges = 3;
            // Triangle faces are numbered after the quads, which matches the quads-first,
            // then-triangles face ordering used by MeshUniqueEdges.
            for (int i = MeshHO.MeshLin.Faces.QuadCount; i < MeshHO.MeshLin.Faces.Count; i++) {
                // Compute required data
                HOMeshGenFaceEdgeData(MeshHO, FaceToEdgeMat, FaceToEdgeMatFlipFlag, i, nEdges, out Dictionary<int,Point3d> HOEdgeVertexIds, out List<List<Point3d>> CoordEdges);
                // Tri elem coordinates
                CoordElem = HOMeshUtilities.FRJ3dTriElemFromEdges(CoordEdges[0], CoordEdges[1], CoordEdges[2]);
                // Here, we project the points to a set list of breps / faces
                if(BrepProj != null) {
                    // Project here
                    for(int j= MeshOrder*nEdges; j < CoordElem.Count; j++) {
                        CoordElem[j] = BrepProj.ClosestPoint(CoordElem[j]);
                    }
                }
                // Add computed data to HO mesh
                HOMeshGenFacesElementAdd(MeshHO, MeshOrder, nEdges, i, HOEdgeVertexIds, CoordElem);
            }
        }

        // Generate HO faces and inserts in the HOMesh object
        public static void HOMeshGenFacesElementAdd(HOMesh MeshHO, int MeshOrder, int nEdges, int iElem
        , Dictionary<int, Point3d> HOEdgeVertexIds, List<Point3d> CoordElem) {
            // Vertex IDs of each element
            int VertexID;
            // Node ids follow CoordElem's order: boundary nodes first, then new interior nodes.
            List<int> VertexIDs = new List<int>();
            // Get edge vertex ids first
            for (int i = 0; i < MeshOrder*nEdges; i++) {
                // Find the corresponding vertex ID
                VertexID = HOEdgeVertexIds.First(x => HOMesh.Point3dEqualityTol(x.Value, CoordElem[i], 1e-6)).Key;
                VertexIDs.Add(VertexID);
            }
            // Add the rest with new HO vertex
            for (int i = MeshOrder*nEdges; i < CoordElem.Count; i++) {
                // New id
                VertexID = MeshHO.HOVertices.Count;
                // Add vertex
                MeshHO.HOVertices.Add(CoordElem[i]);
                // add element vertex id
                VertexIDs.Add(VertexID);
            }

            // Add face ID to HO Mesh
            MeshHO.HOElements.Add(iElem, VertexIDs);
        }

        // Data for HO face generation
        public static void HOMeshGenFaceEdgeData(HOMesh MeshHO, int[,] FaceToEdgeMat, bool[,] FaceToEdgeMatFlipFlag, int iElem, int nEdges, out Dictionary<int,Point3d> HOEdgeVertexIds, out List<List<Point3d>> CoordEdges) {
            // Get HO Edege Vertex Ids and their positions
            HOEdgeVertexIds = new Dictionary<int, Point3d>();
            // Temporary
            List<int> VertexIds;
            // Make a copy of all HO edges
            Dictionary<int,List<int>> Edges = new Dictionary<int, List<int>>(MeshHO.HOEdges);
            // Number of HO edge points
            CoordEdges = new List<List<Point3d>>(4){new List<Point3d>(),new List<Point3d>(),new List<Point3d>(),new List<Point3d>()};
            // Iter counter
            int IterCounter;

            // A triangle uses only columns 0 to 2; column 3 holds -1 and is never read here.
            for(int EdgeLoop = 0; EdgeLoop < nEdges; EdgeLoop++) {

                // Flip based on edge data of element
                if (FaceToEdgeMatFlipFlag[iElem, EdgeLoop])
                {
                    // Get a copy of that particular edge
                    VertexIds = new List<int>(Edges[FaceToEdgeMat[iElem, EdgeLoop]]);
                    // Flip the list
                    VertexIds.Reverse();
                }
                else
                {
                    // Get a copy of that particular edge
                    VertexIds = Edges[FaceToEdgeMat[iElem, EdgeLoop]];
                }
                // Assign coordinate of the edges
                CoordEdges[EdgeLoop] = MeshHO.HOVertexGet(VertexIds);

                // reset counter
                IterCounter = 0;
                // Create a list to hold the point atg counter location
                for(int m = 0; m < VertexIds.Count; m++) {
                    // Maps each edge node id to its coordinate; a corner shared by two edges of
                    // the face is written twice with the same value.
                    HOEdgeVertexIds[VertexIds[m]] = CoordEdges[EdgeLoop].ElementAt(IterCounter);
                    IterCounter++;
                }
            }
        }

        // MeshUniqueEdges - Get unique edges and their corresponding faces
        //MeshLin			Linear mesh
        // Returns		Lis<Tuple<int,int> : Edge nodes IDs of linear mesh. mat[EdgeID1, EdgeID2]
        // Returns		int[,] : Edge IDs. Edge1 = mat[ID of earch face, nEdge]
        // Returns		bool[,] : Edge Flow flag. true = positive, false = reverse
        public static (List<Tuple<int,int>>, int[,], bool[,]) MeshUniqueEdges(Mesh MeshLin) {
            // List of unique edges
            List<Tuple<int,int>> Edges = new List<Tuple<int,int>>();
            // Face to edge vertex matrix. iFace: iEdge1,Edge2,Edge3,Edge3. So, iEdge1 = ElementToEdgeMat[iFace,0]
            int[,] FaceToEdgeMat = new int[MeshLin.Faces.Count,4];
            // Flip data
            bool[,] FaceToEdgeMatFlipFlag = new bool[MeshLin.Faces.Count,4];
            // Loop faces
            int FaceIDCurr = 0;
            // Get all quad faces
            foreach(MeshFace QuadFace in MeshLin.Faces.Where(x => x.IsQuad)) {
                // Get edges of face
                Tuple<int,int> X = QuadFace.A < QuadFace.B ? Tuple.Create(QuadFace.A, QuadFace.B) : Tuple.Create(QuadFace.B, QuadFace.A);
                // Each edge is stored with its smaller vertex id first, so both faces that share
                // an edge produce the same tuple and it is listed once.
                Tuple<int,int> Y = QuadFace.B < QuadFace.C ? Tuple.Create(QuadFace.B, QuadFace.C) : Tuple.Create(QuadFace.C, QuadFace.B);
                Tuple<int,int> Z = QuadFace.C < QuadFace.D ? Tuple.Create(QuadFace.C, QuadFace.D) : Tuple.Create(QuadFace.D, QuadFace.C);
                Tuple<int,int> W = QuadFace.D < QuadFace.A ? Tuple.Create(QuadFace.D, QuadFace.A) : Tuple.Create(QuadFace.A, QuadFace.D);
                // Check for uniqueness of edge and add to list
                if(!Edges.Contains(X)) {
                    // add X edge
                    Edges.Add(X);
                }
                if(!Edges.Contains(Y)) {
                    // add Y edge
                    Edges.Add(Y);
                }
                if(!Edges.Contains(Z)) {
                    // add Z edge
                    Edges.Add(Z);
                }
                if(!Edges.Contains(W)) {
                    // add W edge
                    Edges.Add(W);
                }
                // Add edge to face index
                for(int i = 0; i < Edges.Count; i++) {
                    // Temporary loop
                    Tuple<int, int> CurrEdge = Edges[i];
                    // For edge X
                    if(CurrEdge.Item1 == X.Item1 && CurrEdge.Item2 == X.Item2) {
                        // The row index is the face's position in the quads-first, then-triangles
                        // iteration order, not necessarily its index in MeshLin.Faces.
                        FaceToEdgeMat[FaceIDCurr,0] = i;
                    }
                    // For edge Y
                    if(CurrEdge.Item1 == Y.Item1 && CurrEdge.Item2 == Y.Item2) {
                        FaceToEdgeMat[FaceIDCurr,1] = i;
                    }
                    // for Z
                    if(CurrEdge.Item1 == Z.Item1 && CurrEdge.Item2 == Z.Item2) {
                        FaceToEdgeMat[FaceIDCurr,2] = i;
                    }
                    // for W
                    if(CurrEdge.Item1 == W.Item1 && CurrEdge.Item2 == W.Item2) {
                        FaceToEdgeMat[FaceIDCurr,3] = i;
                    }
                }

                // Flip Flag data for element FaceIDCurr
                FaceToEdgeMatFlipFlag[FaceIDCurr,0] = QuadFace.A < QuadFace.B ? false : true;
                FaceToEdgeMatFlipFlag[FaceIDCurr,1] = QuadFace.B < QuadFace.C ? false : true;
                FaceToEdgeMatFlipFlag[FaceIDCurr,2] = QuadFace.C < QuadFace.D ? false : true;
                FaceToEdgeMatFlipFlag[FaceIDCurr,3] = QuadFace.D < QuadFace.A ? false : true;

                // Increment face index
                FaceIDCurr++;
            }

            // Get all tri faces
            foreach(MeshFace TriFace in MeshLin.Faces.Where(x => x.IsTriangle)) {
                // Get edges of face
                Tuple<int,int> X = TriFace.A < TriFace.B ? Tuple.Create(TriFace.A, TriFace.B) : Tuple.Create(TriFace.B, TriFace.A);
                Tuple<int,int> Y = TriFace.B < TriFace.C ? Tuple.Create(TriFace.B, TriFace.C) : Tuple.Create(TriFace.C, TriFace.B);
                Tuple<int,int> Z = TriFace.C < TriFace.A ? Tuple.Create(TriFace.C, TriFace.A) : Tuple.Create(TriFace.A, TriFace.C);
                // Check for uniqueness of edge and add to list
                if(!Edges.Contains(X)) {
                    // add X edge
                    Edges.Add(X);
                }
                if(!Edges.Contains(Y)) {
                    // add Y edge
                    Edges.Add(Y);
                }
                if(!Edges.Contains(Z)) {
                    // add Z edge
                    Edges.Add(Z);
                }
                // Add edge to face index
                for(int i = 0; i < Edges.Count; i++) {
                    // Temporary loop
                    Tuple<int, int> CurrEdge = Edges[i];
                    // For edge X
                    if(CurrEdge.Item1 == X.Item1 && CurrEdge.Item2 == X.Item2) {
                        FaceToEdgeMat[FaceIDCurr,0] = i;
                    }
                    // For edge Y
                    if(CurrEdge.Item1 == Y.Item1 && CurrEdge.Item2 == Y.Item2) {
                        FaceToEdgeMat[FaceIDCurr,1] = i;
                    }
                    // for Z
                    if(CurrEdge.Item1 == Z.Item1 && CurrEdge.Item2 == Z.Item2) {
                        FaceToEdgeMat[FaceIDCurr,2] = i;
                    }
                    // A -1 indicates a boundary.
                    FaceToEdgeMat[FaceIDCurr,3] = -1;
                }

                // Flip Flag data for element FaceIDCurr
                FaceToEdgeMatFlipFlag[FaceIDCurr,0] = TriFace.A < TriFace.B ? false : true;
                FaceToEdgeMatFlipFlag[FaceIDCurr,1] = TriFace.B < TriFace.C ? false : true;
                FaceToEdgeMatFlipFlag[FaceIDCurr,2] = TriFace.C < TriFace.A ? false : true;

                // Increment face index
                FaceIDCurr++;
            }

            // Edges.Contains and the full rescan for each face make this quadratic in the number
            // of edges.
            return (Edges, FaceToEdgeMat, FaceToEdgeMatFlipFlag);
        }

        // Generates a test mesh of four quad elements
        public static Mesh TestCreateQuadMesh() {
            // Empty mesh
            Mesh NewMesh = new Mesh();
            // Faces of the quad mesh
            Point3d VertA = new Point3d(-1,-1,0);
            Point3d VertB = new Point3d(0,-1,0);
            Point3d VertC = new Point3d(1,-1,0);
            Point3d VertD = new Point3d(-1,0,0);
            Point3d VertE = new Point3d(0,0,0);
            Point3d VertF = new Point3d(1,0,0);
            Point3d VertG = new Point3d(-1,1,0);
            Point3d VertH = new Point3d(0,1,0);
            Point3d VertI = new Point3d(1,1,0);
            // Add vertices to the new mesh
            NewMesh.Vertices.Add(VertA);
            NewMesh.Vertices.Add(VertB);
            NewMesh.Vertices.Add(VertC);
            NewMesh.Vertices.Add(VertD);
            NewMesh.Vertices.Add(VertE);
            NewMesh.Vertices.Add(VertF);
            NewMesh.Vertices.Add(VertG);
            NewMesh.Vertices.Add(VertH);
            NewMesh.Vertices.Add(VertI);
            // Add faces to the new mesh
            NewMesh.Faces.AddFace(0,1,4,3);
            NewMesh.Faces.AddFace(1,2,5,4);
            NewMesh.Faces.AddFace(4,5,8,7);
            NewMesh.Faces.AddFace(3,4,7,6);
            // Return the mesh
            return NewMesh;
        }

        // Generates a test mesh of four quad and two tri elements
        public static Mesh TestCreateMixedQuadTriMesh() {
            // Empty mesh
            Mesh NewMesh = new Mesh();
            // Faces of the quad mesh
            Point3d VertA = new Point3d(-1,-1,0);
            Point3d VertB = new Point3d(0,-1,0);
            Point3d VertC = new Point3d(1,-1,0);
            Point3d VertD = new Point3d(-1,0,0);
            Point3d VertE = new Point3d(0,0,0);
            Point3d VertF = new Point3d(1,0,0);
            Point3d VertG = new Point3d(-1,1,0);
            Point3d VertH = new Point3d(0,1,0);
            Point3d VertI = new Point3d(1,1,0);
            Point3d VertJ = new Point3d(0,2,0);
            // Add vertices to the new mesh
            NewMesh.Vertices.Add(VertA);
            NewMesh.Vertices.Add(VertB);
            NewMesh.Vertices.Add(VertC);
            NewMesh.Vertices.Add(VertD);
            NewMesh.Vertices.Add(VertE);
            NewMesh.Vertices.Add(VertF);
            NewMesh.Vertices.Add(VertG);
            NewMesh.Vertices.Add(VertH);
            NewMesh.Vertices.Add(VertI);
            NewMesh.Vertices.Add(VertJ);
            // Add faces to the new mesh
            NewMesh.Faces.AddFace(0,1,4,3);
            NewMesh.Faces.AddFace(1,2,5,4);
            NewMesh.Faces.AddFace(4,5,8,7);
            NewMesh.Faces.AddFace(3,4,7,6);
            NewMesh.Faces.AddFace(7,8,9);
            NewMesh.Faces.AddFace(7,6,9);
            // Return the mesh
            return NewMesh;
        }

        // Test facility for meshgeneration
        public static void TestHOMEshGeneration() {
            // Order 3 on the mixed mesh covers both the quad and triangle paths, including edges
            // that quads and triangles share.
            HOMesh MeshHO = HOMeshGenMain(TestCreateMixedQuadTriMesh(), 3);
            MeshHO.HOMeshPlotNodes(null, true);

            RhinoApp.WriteLine("TestHOMEshGeneration complete!.\n");
        }
    }
}
