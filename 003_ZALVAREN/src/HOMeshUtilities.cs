/*
 * Builds the node coordinates of curved higher-order quadrilateral and triangular elements in 3D
 * from point lists sampled along their boundary edges, together with the small array and matrix
 * helpers that computation uses. The entry points FRJ3dQuadElemFromEdges and FRJ3dTriElemFromEdges
 * work in five steps. They read the corners off the edge ends and check that consecutive edges
 * meet. They lay out an equispaced reference grid and pair every grid node with the edge points
 * that belong to it. They blend corners and edge points with a transfinite map into coordinates
 * for every node, then permute the row-by-row result into a corners, edges, interior numbering
 * returned as Point3d lists. Edges must run head to tail counterclockwise, all edges must hold the
 * same number of points, and the reordering step accepts only 2 to 4 points per edge, that is
 * element orders 1 to 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ZALVAREN
{
    public static class HOMeshUtilities
    {

        /// <summary>
        /// Returns the order unchanged together with the node count of a 1D element of that order,
        /// one more than the order; for example order 3 gives (3, 4).
        /// </summary>
        public static (int, int) Info1dFromOrder(int Order)
        {
            int NodeNum1d = Order + 1;
            return (Order, NodeNum1d);
        }

        /// <summary>
        /// Returns ElemType + 1 equally spaced reference coordinates from -1 to 1, so ElemType 2
        /// gives [-1, 0, 1] and ElemType 3 gives [-1, -1/3, 1/3, 1]. These are the same node
        /// positions the shape functions in ShapeFcts1dRefNoDrv interpolate.
        /// </summary>
        public static List<double> CoordNodes1dRef(int ElemType)
        {
            List<double> xx = new List<double>();
            int vv = ElemType + 1;
            double ax = -1.0;
            double bx = 1.0;
            // With ElemType 0 the divisor is zero, dx becomes infinite and the single entry comes
            // out as NaN, so ElemType must be at least 1 for finite values.
            double dx = (bx - ax) / (vv - 1);
            for (int ix = 0; ix < vv; ix++)
            {
                xx.Add(ax + ix * dx);
            }
            return xx;
        }

        /// <summary>
        /// Maps reference coordinates in [-1, 1] onto the 1D Lagrange curve through CoordTarget3d,
        /// giving one 3D point per entry of Coord1d. The target points are treated as sitting at
        /// equally spaced reference positions, and their count (2, 3 or 4) picks the polynomial
        /// degree; any other count throws in ShapeFcts1dRefNoDrv. For three targets and Coord1d =
        /// [0] the shape values are [0, 1, 0], so the result is the middle target point.
        /// </summary>
        public static List<Point3d> Coord1dTo3dProjRefToReal(List<double> Coord1d, List<Point3d> CoordTarget3d)
        {
            List<Point3d> Res3d = new List<Point3d>();
            // The shape function matrix comes back as nodes by evaluation points; transposing it
            // makes each row one evaluation point, so multiplying by a vector of target
            // coordinates yields one interpolated value per Coord1d entry.
            double[,] ShapeFs = MatrixTranspose(ShapeFcts1dRefNoDrv(Coord1d, CoordTarget3d.Count));
            double[] xxT = Point3dListExtractCoord(CoordTarget3d, "x");
            double[] yyT = Point3dListExtractCoord(CoordTarget3d, "y");
            double[] zzT = Point3dListExtractCoord(CoordTarget3d, "z");
            // Each coordinate axis is interpolated separately with the same shape matrix, and the
            // three results are zipped back into points below.
            double[] xxR = MatrixVectorMult(ShapeFs, xxT);
            double[] yyR = MatrixVectorMult(ShapeFs, yyT);
            double[] zzR = MatrixVectorMult(ShapeFs, zzT);
            // Coord1d.Count sets how many points are produced, one per reference coordinate,
            // independent of how many target points there are.
            for (int ix = 0; ix < Coord1d.Count; ix++)
            {
                Point3d p1 = new Point3d(xxR[ix], yyR[ix], zzR[ix]);
                Res3d.Add(p1);
            }
            return Res3d;
        }

        /// <summary>
        /// Builds every node of a curved quadrilateral from its four boundary edges and returns
        /// them in the corners, edges, interior order of GMSHNodeReorderQuad. Each edge must hold
        /// the same number of points n and run from its own start corner to the next corner
        /// counterclockwise. n must be 2, 3 or 4, and the result has n * n points.
        /// </summary>
        public static List<Point3d> FRJ3dQuadElemFromEdges(List<Point3d> CoordEdge1, List<Point3d> CoordEdge2, List<Point3d> CoordEdge3, List<Point3d> CoordEdge4)
        {
            int NodeNum1d = CoordEdge1.Count;
            // Points per edge minus one is the polynomial order, so four points per edge mean a
            // cubic element with 16 nodes.
            int ElemOrder = NodeNum1d - 1;
            string ElemClass = "Quad";
            // The same count is passed for both grid directions because FRJ3dQuadMainNoInterp
            // handles only square node grids.
            var (xx, yy, zz) = FRJ3dQuadMainNoInterp(CoordEdge1, CoordEdge2, CoordEdge3, CoordEdge4, NodeNum1d, NodeNum1d);
            var (x1, y1, z1) = GMSHNodeReorder(xx, yy, zz, ElemClass, ElemOrder);
            return ConvertXYZToPoint3dList(x1, y1, z1);
        }

        /// <summary>
        /// Triangle counterpart: three edges of n points each, traversed head to tail, give
        /// n(n+1)/2 nodes, for example 10 for n = 4, returned in GMSHNodeReorderTri order.
        /// </summary>
        public static List<Point3d> FRJ3dTriElemFromEdges(List<Point3d> CoordEdge1, List<Point3d> CoordEdge2, List<Point3d> CoordEdge3)
        {
            int NodeNum1d = CoordEdge1.Count;
            int ElemOrder = NodeNum1d - 1;
            string ElemClass = "Tri";
            var (xx, yy, zz) = FRJ3dTriMainNoInterp(CoordEdge1, CoordEdge2, CoordEdge3, NodeNum1d);
            var (x1, y1, z1) = GMSHNodeReorder(xx, yy, zz, ElemClass, ElemOrder);
            return ConvertXYZToPoint3dList(x1, y1, z1);
        }

        /// <summary>
        /// Order 1 triangles return the input arrays themselves rather than copies. Other elements
        /// return new arrays. Any class other than "Quad" or "Tri" throws, with case counting.
        /// </summary>
        public static (double[], double[], double[]) GMSHNodeReorder(double[] xx, double[] yy, double[] zz, string ElemClass, int ElemOrder)
        {
            // The order 1 triangle grid, nodes (0,0), (1,0), (0,1) in that order, is already in
            // corner order, so no permutation is needed.
            if (ElemOrder == 1 && ElemClass == "Tri")
            {
                return (xx, yy, zz);
            }
            int[] Permutation;
            if (ElemClass == "Quad")
            {
                Permutation = GMSHNodeReorderQuad(ElemOrder);
            }
            else if (ElemClass == "Tri")
            {
                Permutation = GMSHNodeReorderTri(ElemOrder);
            }
            else
            {
                throw new Exception("Invalid element class");
            }
            // Output entry k takes input entry Permutation[k]; the lambda still reads the incoming
            // xx because ToArray finishes before the variable is reassigned.
            xx = Permutation.Select(index => xx[index]).ToArray();
            yy = Permutation.Select(index => yy[index]).ToArray();
            zz = Permutation.Select(index => zz[index]).ToArray();
            return (xx, yy, zz);
        }

        /// <summary>
        /// Returns, for each output position, the index of a node in the row-by-row reference grid,
        /// where r runs fastest and index = i + (order + 1) * j. The list starts with the four
        /// corners counterclockwise from (-1,-1), continues with the nodes of each edge in that
        /// same direction, and ends with the interior nodes. For order 2 the 3 by 3 grid gives
        /// corners 0, 2, 8, 6, edge midpoints 1, 5, 7, 3 and centre 4.
        /// </summary>
        public static int[] GMSHNodeReorderQuad(int ElemOrder)
        {
            int NumPointsInElement = (ElemOrder + 1) * (ElemOrder + 1);
            if (ElemOrder == 1)
            {
                // On the 2 by 2 grid the nodes are (-1,-1), (1,-1), (-1,1), (1,1), so swapping the
                // last two gives the counterclockwise corner order.
                return new int[] { 0, 1, 3, 2 };
            }
            else if (ElemOrder == 2)
            {
                return new int[] { 0, 2, 8, 6, 1, 5, 7, 3, 4 };
            }
            else if (ElemOrder == 3)
            {
                // On the 4 by 4 grid: corners 0, 3, 15, 12; bottom edge 1, 2; right edge 7, 11;
                // top edge 14, 13; left edge 8, 4; interior 5, 6, 10, 9 counterclockwise.
                return new int[]
                {
                    0, 3, 15, 12, 1, 2, 7, 11, 14, 13, 8, 4, 5, 6, 10, 9
                };
            }
            else
            {
                // Orders below 1 and above 3 both land here.
                throw new Exception("Element order too high!");
            }
        }

        /// <summary>
        /// Same numbering scheme for triangles on the grid of BLM2dTriNodes, where each row of
        /// constant s holds one node fewer than the row below. For order 2 the six nodes are (0,0),
        /// (0.5,0), (1,0), (0,0.5), (0.5,0.5), (0,1), and the permutation lists corners 0, 2, 5,
        /// then the midpoints of the bottom edge, the slanted edge and the left edge.
        /// </summary>
        public static int[] GMSHNodeReorderTri(int ElemOrder)
        {
            int NumPointsInElement = (ElemOrder + 1) * (ElemOrder + 2) / 2;
            if (ElemOrder == 1)
            {
                // Identity permutation over the three corner nodes.
                return Enumerable.Range(0, NumPointsInElement).ToArray();
            }
            else if (ElemOrder == 2)
            {
                return new int[] { 0, 2, 5, 1, 4, 3 };
            }
            else if (ElemOrder == 3)
            {
                // On the 10-node grid with rows of 4, 3, 2 and 1 nodes: corners 0, 3, 9; bottom
                // edge 1, 2; slanted edge 6, 8; left edge 7, 4; centre node 5.
                return new int[] { 0, 3, 9, 1, 2, 6, 8, 7, 4, 5 };
            }
            else
            {
                throw new Exception("Element order too high!");
            }
        }


        /// <summary>
        /// Applies the same reorderings as the GMSH methods but from 1-based permutation tables,
        /// which is why each entry is reduced by one when used. Only order 1 quads and order 2 or 3
        /// triangles are permuted; any other order returns the very same arrays. The coordinate
        /// arrays must be exactly as long as the chosen table, since the copy loop runs over
        /// xx.Length and reads Permutation[i] for every i.
        /// </summary>
        public static (double[], double[], double[]) BLMNodeOrderChangeXYZ(double[] xx, double[] yy, double[] zz, int Order, string ElemClass)
        {
            int ExpNodeNum = xx.Length;
            int[] Permutation;
            // string.Equals compares ordinally, so only the exact spellings "Quad" and "Tri" are
            // recognised.
            if (string.Equals(ElemClass, "Quad"))
            {
                if (Order == 1)
                {
                    // Subtracting one gives 0, 1, 3, 2, the same corner order as
                    // GMSHNodeReorderQuad for order 1.
                    Permutation = new int[] { 1, 2, 4, 3 };
                }
                else
                {
                    return (xx, yy, zz);
                }
            }
            else if (string.Equals(ElemClass, "Tri"))
            {
                if (Order == 2)
                {
                    // Subtracting one gives 0, 2, 5, 1, 4, 3, the same as GMSHNodeReorderTri for
                    // order 2; the order 3 table likewise matches its order 3 list.
                    Permutation = new int[] { 1, 3, 6, 2, 5, 4 };
                }
                else if (Order == 3)
                {
                    Permutation = new int[]
                    {
                        1, 4, 10, 2, 3, 7, 9, 8, 5, 6
                    };
                }
                else
                {
                    return (xx, yy, zz);
                }
            }
            else
            {
                throw new Exception("Invalid element type! Only triangles (Tri) or quads (Quad) allowed.");
            }
            double[] xx2 = new double[ExpNodeNum];
            double[] yy2 = new double[ExpNodeNum];
            double[] zz2 = new double[ExpNodeNum];
            for (int i = 0; i < ExpNodeNum; i++)
            {
                // Entry i takes the node that Permutation[i] counts from one, so a table value of
                // 3 reads xx[2].
                xx2[i] = xx[Permutation[i] - 1];
                yy2[i] = yy[Permutation[i] - 1];
                zz2[i] = zz[Permutation[i] - 1];
            }
            return (xx2, yy2, zz2);
        }

        /// <summary>
        /// Computes every node of a quad element by transfinite interpolation from the point data
        /// of its four edges. The edges already carry a point for every node row and column, so no
        /// extra interpolation along the edges is done. The corner coordinates are spread into
        /// per-node arrays so that the blending step in USM3dQuadMainXYZ can work node by node.
        /// </summary>
        public static (double[], double[], double[]) FRJ3dQuadMainNoInterp(List<Point3d> CoordEdge1, List<Point3d> CoordEdge2, List<Point3d> CoordEdge3, List<Point3d> CoordEdge4, int nr, int ns)
        {
            if (nr != ns)
            {
                throw new Exception("Different nr and ns are not yet supported; but are not needed for HO meshing!");
            }
            // The tuple carries the corners, then for each edge its parameter array and the x, y,
            // z of its matched point at every node, and finally the reference grid rr, ss.
            var (xxCorners, yyCorners, zzCorners, cc1, xxEdge1, yyEdge1, zzEdge1, cc2, xxEdge2, yyEdge2, zzEdge2, cc3, xxEdge3, yyEdge3, zzEdge3, cc4, xxEdge4, yyEdge4, zzEdge4, rr, ss) = FRJ3dQuadDataNoInterp(CoordEdge1, CoordEdge2, CoordEdge3, CoordEdge4, nr, ns);
            // Scaling a zero array by 0 and adding 1 yields a vector of ones with one entry per
            // node; multiplying it by a corner coordinate repeats that coordinate for every node.
            double[] N1pre = ScalarVectorMult(0.0, 1.0, new double[BLM2dQuadGetNodeNum(nr, ns)]);
            double[] xxCorner1 = ScalarVectorMult(xxCorners[0], N1pre);
            double[] xxCorner2 = ScalarVectorMult(xxCorners[1], N1pre);
            double[] xxCorner3 = ScalarVectorMult(xxCorners[2], N1pre);
            double[] xxCorner4 = ScalarVectorMult(xxCorners[3], N1pre);
            double[] yyCorner1 = ScalarVectorMult(yyCorners[0], N1pre);
            double[] yyCorner2 = ScalarVectorMult(yyCorners[1], N1pre);
            double[] yyCorner3 = ScalarVectorMult(yyCorners[2], N1pre);
            double[] yyCorner4 = ScalarVectorMult(yyCorners[3], N1pre);
            double[] zzCorner1 = ScalarVectorMult(zzCorners[0], N1pre);
            double[] zzCorner2 = ScalarVectorMult(zzCorners[1], N1pre);
            double[] zzCorner3 = ScalarVectorMult(zzCorners[2], N1pre);
            double[] zzCorner4 = ScalarVectorMult(zzCorners[3], N1pre);
            return USM3dQuadMainXYZ(xxCorner1, yyCorner1, zzCorner1, xxCorner2, yyCorner2, zzCorner2, xxCorner3, yyCorner3, zzCorner3, xxCorner4, yyCorner4, zzCorner4, cc1, xxEdge1, yyEdge1, zzEdge1, cc2, xxEdge2, yyEdge2, zzEdge2, cc3, xxEdge3, yyEdge3, zzEdge3, cc4, xxEdge4, yyEdge4, zzEdge4, rr, ss);
        }

        /// <summary>
        /// Triangle counterpart: gathers the corner and projected edge data from
        /// FRJ3dTriDataNoInterp, repeats each corner coordinate over all nn(nn+1)/2 nodes, and
        /// blends them in FRI3dTriMainXYZ.
        /// </summary>
        public static (double[], double[], double[]) FRJ3dTriMainNoInterp(List<Point3d> CoordEdge1, List<Point3d> CoordEdge2, List<Point3d> CoordEdge3, int nn)
        {
            var (xxCorners, yyCorners, zzCorners, cc1A, xxEdge1A, yyEdge1A, zzEdge1A, cc1E, xxEdge1E, yyEdge1E, zzEdge1E, cc2D, xxEdge2D, yyEdge2D, zzEdge2D, cc2B, xxEdge2B, yyEdge2B, zzEdge2B, cc3F, xxEdge3F, yyEdge3F, zzEdge3F, cc3C, xxEdge3C, yyEdge3C, zzEdge3C, rr, ss) = FRJ3dTriDataNoInterp(CoordEdge1, CoordEdge2, CoordEdge3, nn);
            // A zero array with one entry per triangle node, turned into ones by the next call.
            double[] N1 = new double[BLM2dTriGetNodeNum(nn)];
            N1 = ScalarVectorMult(0.0, 1.0, N1);
            double[] xxCorner1 = ScalarVectorMult(xxCorners[0], N1);
            double[] xxCorner2 = ScalarVectorMult(xxCorners[1], N1);
            double[] xxCorner3 = ScalarVectorMult(xxCorners[2], N1);
            double[] yyCorner1 = ScalarVectorMult(yyCorners[0], N1);
            double[] yyCorner2 = ScalarVectorMult(yyCorners[1], N1);
            double[] yyCorner3 = ScalarVectorMult(yyCorners[2], N1);
            double[] zzCorner1 = ScalarVectorMult(zzCorners[0], N1);
            double[] zzCorner2 = ScalarVectorMult(zzCorners[1], N1);
            double[] zzCorner3 = ScalarVectorMult(zzCorners[2], N1);
            return FRI3dTriMainXYZ(xxCorner1, yyCorner1, zzCorner1, xxCorner2, yyCorner2, zzCorner2, xxCorner3, yyCorner3, zzCorner3, cc1A, xxEdge1A, yyEdge1A, zzEdge1A, cc1E, xxEdge1E, yyEdge1E, zzEdge1E, cc2D, xxEdge2D, yyEdge2D, zzEdge2D, cc2B, xxEdge2B, yyEdge2B, zzEdge2B, cc3F, xxEdge3F, yyEdge3F, zzEdge3F, cc3C, xxEdge3C, yyEdge3C, zzEdge3C, rr, ss);
        }

        /// <summary>
        /// Collects, for a square grid of nr by ns reference nodes, the data the quad transfinite
        /// map needs. This is the four corners taken from the edge starts, the reference
        /// coordinates rr and ss, and for each edge the edge point matched to each node plus that
        /// point's edge parameter. Edge 1 is read along r, edge 2 along s, and edges 3 and 4
        /// backwards, because each edge runs from its own start corner to the next corner
        /// counterclockwise.
        /// </summary>
        public static (double[], double[], double[], double[], double[], double[], double[],
               double[], double[], double[], double[], double[], double[], double[],
               double[], double[], double[], double[], double[], double[], double[])
        FRJ3dQuadDataNoInterp(List<Point3d> CoordEdge1, List<Point3d> CoordEdge2, List<Point3d> CoordEdge3, List<Point3d> CoordEdge4, int nr, int ns)
        {
            // Validates that every edge has the expected length and that the edges close into a
            // loop before any node data is built.
            var (xx, yy, zz) = BLM3dQuadEdgesToCorners(CoordEdge1, CoordEdge2, CoordEdge3, CoordEdge4, nr, ns, true);
            // rr and ss come in the same r-fastest order in which the loop below fills the edge
            // arrays, so entry k of every array refers to the same node.
            var (rr, ss) = BLM2dQuadNodes(nr, ns);
            var cc1 = new double[rr.Length];
            var cc2 = new double[ss.Length];
            var cc3 = new double[rr.Length];
            var cc4 = new double[ss.Length];
            Array.Copy(rr, cc1, rr.Length);
            Array.Copy(ss, cc2, ss.Length);
            // Edges 3 and 4 are walked against the r and s directions, so their parameters are the
            // negated grid coordinates; at r = -1 the edge 3 parameter is 1, its end point next to
            // corner 4.
            Array.Copy(ScalarVectorMult(-1, rr), cc3, rr.Length);
            Array.Copy(ScalarVectorMult(-1, ss), cc4, ss.Length);
            int TotNodeNum = BLM2dQuadGetNodeNum(nr, ns);
            var xxEdge1 = new double[TotNodeNum];
            var yyEdge1 = new double[TotNodeNum];
            var zzEdge1 = new double[TotNodeNum];
            var xxEdge2 = new double[TotNodeNum];
            var yyEdge2 = new double[TotNodeNum];
            var zzEdge2 = new double[TotNodeNum];
            var xxEdge3 = new double[TotNodeNum];
            var yyEdge3 = new double[TotNodeNum];
            var zzEdge3 = new double[TotNodeNum];
            var xxEdge4 = new double[TotNodeNum];
            var yyEdge4 = new double[TotNodeNum];
            var zzEdge4 = new double[TotNodeNum];
            int CurrNode = 0;
            // Nodes are visited with r fastest, matching BLM2dQuadNodes, so CurrNode indexes the
            // same node in every array.
            for (int jj = 1; jj <= ns; jj++)
            {
                for (int ii = 1; ii <= nr; ii++)
                {
                    int i1 = ii - 1;
                    int j1 = jj - 1;
                    // The reversed index lines edge 3 and edge 4 up with the grid: for nr = 3 and
                    // ii = 1, where r = -1, it picks point 2, the end of edge 3 at corner 4.
                    int i3 = nr - ii;
                    int j3 = ns - jj;
                    Point3d p1 = CoordEdge1[i1];
                    Point3d p2 = CoordEdge2[j1];
                    Point3d p3 = CoordEdge3[i3];
                    Point3d p4 = CoordEdge4[j3];
                    xxEdge1[CurrNode] = p1.X;
                    yyEdge1[CurrNode] = p1.Y;
                    zzEdge1[CurrNode] = p1.Z;
                    xxEdge2[CurrNode] = p2.X;
                    yyEdge2[CurrNode] = p2.Y;
                    zzEdge2[CurrNode] = p2.Z;
                    xxEdge3[CurrNode] = p3.X;
                    yyEdge3[CurrNode] = p3.Y;
                    zzEdge3[CurrNode] = p3.Z;
                    xxEdge4[CurrNode] = p4.X;
                    yyEdge4[CurrNode] = p4.Y;
                    zzEdge4[CurrNode] = p4.Z;
                    CurrNode++;
                }
            }
            if (CurrNode != TotNodeNum)
            {
                throw new Exception("Indexing error!");
            }
            return (xx, yy, zz, cc1, xxEdge1, yyEdge1, zzEdge1, cc2, xxEdge2, yyEdge2, zzEdge2, cc3, xxEdge3, yyEdge3, zzEdge3, cc4, xxEdge4, yyEdge4, zzEdge4, rr, ss);
        }

        /// <summary>
        /// Collects the triangle data for nn points per edge. Each node (r, s) of the reference
        /// triangle is paired with two points on each edge. On edge 1 these are A, straight down at
        /// the same r, and E, along a line of constant r + s. On edge 2 they are D at the same s
        /// and B at the point (r, 1 - r). On edge 3 they are C at the point (0, s) and F at the
        /// point (0, r + s).
        /// </summary>
        public static (double[], double[], double[], double[], double[], double[], double[],
               double[], double[], double[], double[], double[], double[], double[],
               double[], double[], double[], double[], double[], double[], double[],
               double[], double[], double[], double[], double[], double[], double[],
               double[])
        FRJ3dTriDataNoInterp(List<Point3d> CoordEdge1, List<Point3d> CoordEdge2, List<Point3d> CoordEdge3, int nn)
        {
            var (xx, yy, zz) = BLM3dTriEdgesToCorners(CoordEdge1, CoordEdge2, CoordEdge3, nn, true);
            // For triangles rr and ss lie in [0, 1], unlike the [-1, 1] quad grid.
            var (rr, ss) = BLM2dTriNodes(nn);
            var cc1A = new double[rr.Length];
            var cc1E = new double[rr.Length];
            var cc2D = new double[rr.Length];
            var cc2B = new double[rr.Length];
            var cc3F = new double[rr.Length];
            var cc3C = new double[rr.Length];
            // Edge parameters place each chosen point in [-1, 1] along its own edge: 2r - 1 for A,
            // 2(r + s) - 1 for E, 2s - 1 for D, 1 - 2r for B, 1 - 2(r + s) for F and 1 - 2s for C.
            // Edge 3 runs from (0,1) down to (0,0), which flips the sign for C and F.
            Array.Copy((ScalarVectorMult(2, -1, rr)), cc1A, rr.Length);
            Array.Copy((ScalarVectorLinComb(2, rr, 2, ss, -1)), cc1E, rr.Length);
            Array.Copy((ScalarVectorMult(2, -1, ss)), cc2D, rr.Length);
            Array.Copy((ScalarVectorMult(-2, 1, rr)), cc2B, rr.Length);
            Array.Copy((ScalarVectorLinComb(-2, rr, -2, ss, 1)), cc3F, rr.Length);
            Array.Copy((ScalarVectorMult(-2, 1, ss)), cc3C, rr.Length);
            int TotNodeNum = BLM2dTriGetNodeNum(nn);
            var xxEdge1A = new double[TotNodeNum];
            var yyEdge1A = new double[TotNodeNum];
            var zzEdge1A = new double[TotNodeNum];
            var xxEdge1E = new double[TotNodeNum];
            var yyEdge1E = new double[TotNodeNum];
            var zzEdge1E = new double[TotNodeNum];
            var xxEdge2D = new double[TotNodeNum];
            var yyEdge2D = new double[TotNodeNum];
            var zzEdge2D = new double[TotNodeNum];
            var xxEdge2B = new double[TotNodeNum];
            var yyEdge2B = new double[TotNodeNum];
            var zzEdge2B = new double[TotNodeNum];
            var xxEdge3F = new double[TotNodeNum];
            var yyEdge3F = new double[TotNodeNum];
            var zzEdge3F = new double[TotNodeNum];
            var xxEdge3C = new double[TotNodeNum];
            var yyEdge3C = new double[TotNodeNum];
            var zzEdge3C = new double[TotNodeNum];
            int CurrNode = 0;
            // Row jj of the triangle holds nn - jj + 1 nodes, in the same order as BLM2dTriNodes,
            // so the total is nn(nn+1)/2.
            for (int jj = 1; jj <= nn; jj++)
            {
                for (int ii = 1; ii <= nn - jj + 1; ii++)
                {
                    int i1A = ii - 1;
                    // For node i = ii - 1, j = jj - 1 the indices are A at i, E at i + j, D at j,
                    // B at nn - 1 - i, F at nn - 1 - i - j and C at nn - 1 - j. With nn = 3 and
                    // the node i = 1, j = 1 at r = s = 0.5, E is edge 1 point 2, D and B are both
                    // edge 2 point 1, F is edge 3 point 0 and C is edge 3 point 1.
                    int i1E = ii + jj - 1 - 1;
                    int i2D = jj - 1;
                    int i2B = nn - ii + 1 - 1;
                    int i3F = nn + 2 - ii - jj - 1;
                    int i3C = nn - jj + 1 - 1;
                    Point3d pA = CoordEdge1[i1A];
                    Point3d pE = CoordEdge1[i1E];
                    Point3d pD = CoordEdge2[i2D];
                    Point3d pB = CoordEdge2[i2B];
                    Point3d pF = CoordEdge3[i3F];
                    Point3d pC = CoordEdge3[i3C];
                    xxEdge1A[CurrNode] = pA.X;
                    yyEdge1A[CurrNode] = pA.Y;
                    zzEdge1A[CurrNode] = pA.Z;
                    xxEdge1E[CurrNode] = pE.X;
                    yyEdge1E[CurrNode] = pE.Y;
                    zzEdge1E[CurrNode] = pE.Z;
                    xxEdge2D[CurrNode] = pD.X;
                    yyEdge2D[CurrNode] = pD.Y;
                    zzEdge2D[CurrNode] = pD.Z;
                    xxEdge2B[CurrNode] = pB.X;
                    yyEdge2B[CurrNode] = pB.Y;
                    zzEdge2B[CurrNode] = pB.Z;
                    xxEdge3F[CurrNode] = pF.X;
                    yyEdge3F[CurrNode] = pF.Y;
                    zzEdge3F[CurrNode] = pF.Z;
                    xxEdge3C[CurrNode] = pC.X;
                    yyEdge3C[CurrNode] = pC.Y;
                    zzEdge3C[CurrNode] = pC.Z;
                    CurrNode++;
                }
            }
            if (CurrNode != TotNodeNum)
            {
                Rhino.RhinoApp.WriteLine($"Curr node is {CurrNode} and nQ is {TotNodeNum}.");
                throw new Exception("Indexing error!");
            }
            return (xx, yy, zz, cc1A, xxEdge1A, yyEdge1A, zzEdge1A, cc1E, xxEdge1E, yyEdge1E, zzEdge1E, cc2D, xxEdge2D, yyEdge2D, zzEdge2D, cc2B, xxEdge2B, yyEdge2B, zzEdge2B, cc3F, xxEdge3F, yyEdge3F, zzEdge3F, cc3C, xxEdge3C, yyEdge3C, zzEdge3C, rr, ss);
        }

        /// <summary>
        /// Returns the nr by ns equispaced grid on [-1, 1] squared, flattened with r running
        /// fastest, so node i + nr * j takes r from index i and s from index j. For nr = ns = 2
        /// this gives (-1,-1), (1,-1), (-1,1), (1,1). A single node in a direction gives NaN
        /// coordinates because Linspace then divides by zero.
        /// </summary>
        public static (double[], double[]) BLM2dQuadNodes(int nr, int ns)
        {
            double[] xOneD = Linspace(-1.0, 1.0, nr);
            // Meshgrid is called with the s values first, so its second output varies with r down
            // the rows; flattening column by column then makes r change fastest.
            var (xGrid, yGrid) = Meshgrid(Linspace(-1.0, 1.0, ns), xOneD);
            double[] xx = VectorizeMatrix(yGrid);
            double[] yy1 = VectorizeMatrix(xGrid);
            return (xx, yy1);
        }

        /// <summary>
        /// Returns the nodes of the reference triangle with corners (0,0), (1,0), (0,1) and spacing
        /// 1 / (nn - 1), row by row in s with r running fastest, where row j holds nn - j nodes.
        /// For nn = 3 the order is (0,0), (0.5,0), (1,0), (0,0.5), (0.5,0.5), (0,1). With nn = 1
        /// the spacing is infinite and the single node comes out as NaN.
        /// </summary>
        public static (double[], double[]) BLM2dTriNodes(int nn)
        {
            int nq = BLM2dTriGetNodeNum(nn);
            double dx = 1.0 / (nn - 1);
            double[] xx = new double[nq];
            double[] yy = new double[nq];
            int cn = 0;
            for (int j = 0; j < nn; j++)
            {
                for (int i = 0; i < nn - j; i++)
                {
                    xx[cn] = i * dx;
                    yy[cn] = j * dx;
                    cn++;
                }
            }
            if (cn != nq)
            {
                throw new Exception("BLM2dTriNodes failed.");
            }
            return (xx, yy);
        }

        public static int BLM2dQuadGetNodeNum(int nr, int ns)
        {
            return nr * ns;
        }

        /// <summary>
        /// Triangular number of nodes for nn points per edge, with negative nn giving zero; nn = 4
        /// gives 10.
        /// </summary>
        public static int BLM2dTriGetNodeNum(int nn)
        {
            int nq;
            if (nn < 0)
            {
                nq = 0;
            }
            else
            {
                nq = nn * (nn + 1) / 2;
            }
            return nq;
        }

        /// <summary>
        /// Checks that edges 1 and 3 hold nr points and edges 2 and 4 hold ns points before
        /// extracting the corners, since the corner lookup uses edge 1's length for all four edges.
        /// </summary>
        public static (double[], double[], double[]) BLM3dQuadEdgesToCorners(List<Point3d> CoordEdge1, List<Point3d> CoordEdge2, List<Point3d> CoordEdge3, List<Point3d> CoordEdge4, int nr, int ns, bool MakeCheck)
        {
            if (nr != CoordEdge1.Count || ns != CoordEdge2.Count || nr != CoordEdge3.Count || ns != CoordEdge4.Count)
            {
                throw new ArgumentException("Input data is not valid.");
            }
            var (xx, yy, zz) = USM3dQuadEdgesToCorners(CoordEdge1, CoordEdge2, CoordEdge3, CoordEdge4, MakeCheck);
            return (xx, yy, zz);
        }

        /// <summary>
        /// Triangle version: all three edges must hold nn points.
        /// </summary>
        public static (double[], double[], double[]) BLM3dTriEdgesToCorners(List<Point3d> CoordEdge1, List<Point3d> CoordEdge2, List<Point3d> CoordEdge3, int nn, bool MakeCheck)
        {
            if (nn != CoordEdge1.Count || nn != CoordEdge2.Count || nn != CoordEdge3.Count)
            {
                throw new ArgumentException("Input data is not valid.");
            }
            var (xx, yy, zz) = USM3dTriEdgesToCorners(CoordEdge1, CoordEdge2, CoordEdge3, MakeCheck);
            return (xx, yy, zz);
        }

        /// <summary>
        /// Extracts the four boundary edges of a flattened nr by ns grid (r fastest) as
        /// counterclockwise point lists. Edge 1 runs along the first row, edge 2 up the last
        /// column, edge 3 back along the last row and edge 4 down the first column. All four index
        /// tables are filled in one loop over nr, so nr must equal ns. For nr = ns = 3 the indices
        /// are [0, 1, 2], [2, 5, 8], [8, 7, 6] and [6, 3, 0].
        /// </summary>
        public static (List<Point3d>, List<Point3d>, List<Point3d>, List<Point3d>) BLM3dQuadGetEdgeCoords(double[] xx, double[] yy, double[] zz, int nr, int ns)
        {
            var pointsEdge1 = new List<Point3d>();
            var pointsEdge2 = new List<Point3d>();
            var pointsEdge3 = new List<Point3d>();
            var pointsEdge4 = new List<Point3d>();
            int[] Indexes1 = new int[nr];
            int[] Indexes2 = new int[ns];
            int[] Indexes3 = new int[nr];
            int[] Indexes4 = new int[ns];
            int pr = nr;
            for (int i = 0; i < nr; i++)
            {
                Indexes1[i] = i;
                Indexes2[i] = pr * (i + 1) - 1;
                int k = nr - 1 - i;
                // Storing at k = nr - 1 - i writes the last row and the first column in reverse,
                // so those edges run from their start corner toward the next corner.
                Indexes3[k] = Indexes1[i] + (ns - 1) * nr;
                Indexes4[k] = Indexes2[i] - nr + 1;
            }
            for (int i1 = 0; i1 < nr; i1++)
            {
                int kk1 = Indexes1[i1];
                int ks = Indexes3[i1];
                Point3d p1 = new Point3d(xx[kk1], yy[kk1], zz[kk1]);
                Point3d p3 = new Point3d(xx[ks], yy[ks], zz[ks]);
                pointsEdge1.Add(p1);
                pointsEdge3.Add(p3);
            }
            for (int i1 = 0; i1 < ns; i1++)
            {
                int kk2 = Indexes2[i1];
                int kk4 = Indexes4[i1];
                Point3d p2 = new Point3d(xx[kk2], yy[kk2], zz[kk2]);
                Point3d p4 = new Point3d(xx[kk4], yy[kk4], zz[kk4]);
                pointsEdge2.Add(p2);
                pointsEdge4.Add(p4);
            }
            return (pointsEdge1, pointsEdge2, pointsEdge3, pointsEdge4);
        }

        /// <summary>
        /// Extracts the three boundary edges of a flattened triangle grid from BLM2dTriNodes. Edge
        /// 1 is the first row, edge 2 is the last node of each row from (1,0) up to (0,1), and edge
        /// 3 is the first node of each row read from the top row down to (0,0). pp tracks the start
        /// index of row k and grows by the row length nn - k. For nn = 3 the rows start at 0, 3 and
        /// 5, giving [0, 1, 2], [2, 4, 5] and [5, 3, 0].
        /// </summary>
        public static (List<Point3d>, List<Point3d>, List<Point3d>) BLM3dTriGetEdgeCoords(double[] xx, double[] yy, double[] zz, int nn)
        {
            var pointsEdge1 = new List<Point3d>();
            var pointsEdge2 = new List<Point3d>();
            var pointsEdge3 = new List<Point3d>();
            int[] Indexes1 = new int[nn];
            int[] Indexes2 = new int[nn];
            int[] Indexes3 = new int[nn];
            int pp = 0;
            for (int k = 0; k < nn; k++)
            {
                int l = nn - 1 - k;
                Indexes1[k] = k;
                Indexes2[k] = pp + (nn - k) - 1;
                Indexes3[l] = pp;
                pp += nn - k;
            }
            for (int i = 0; i < nn; i++)
            {
                int kk1 = Indexes1[i];
                int kk2 = Indexes2[i];
                int kk3 = Indexes3[i];
                Point3d p1 = new Point3d(xx[kk1], yy[kk1], zz[kk1]);
                Point3d p2 = new Point3d(xx[kk2], yy[kk2], zz[kk2]);
                Point3d p3 = new Point3d(xx[kk3], yy[kk3], zz[kk3]);
                pointsEdge1.Add(p1);
                pointsEdge2.Add(p2);
                pointsEdge3.Add(p3);
            }
            return (pointsEdge1, pointsEdge2, pointsEdge3);
        }

        /// <summary>
        /// Takes each edge's first and last point, then lets USM3dQuadEdgesToCornersSub pick the
        /// corners from the starts and, when MakeCheck is set, confirm that each edge ends where
        /// the next begins. The index pair comes from edge 1's length and is reused for every edge,
        /// so all edges need the same count.
        /// </summary>
        public static (double[], double[], double[]) USM3dQuadEdgesToCorners(List<Point3d> CoordEdge1, List<Point3d> CoordEdge2, List<Point3d> CoordEdge3, List<Point3d> CoordEdge4, bool MakeCheck)
        {
            List<int> CoardinateIX = new List<int>{0, CoordEdge1.Count - 1};
            double[] xxEdge1Corners = Point3dListExtractCoord(CoordEdge1, "X", CoardinateIX);
            double[] yyEdge1Corners = Point3dListExtractCoord(CoordEdge1, "Y", CoardinateIX);
            double[] zzEdge1Corners = Point3dListExtractCoord(CoordEdge1, "Z", CoardinateIX);
            double[] xxEdge2Corners = Point3dListExtractCoord(CoordEdge2, "X", CoardinateIX);
            double[] yyEdge2Corners = Point3dListExtractCoord(CoordEdge2, "Y", CoardinateIX);
            double[] zzEdge2Corners = Point3dListExtractCoord(CoordEdge2, "Z", CoardinateIX);
            double[] xxEdge3Corners = Point3dListExtractCoord(CoordEdge3, "X", CoardinateIX);
            double[] yyEdge3Corners = Point3dListExtractCoord(CoordEdge3, "Y", CoardinateIX);
            double[] zzEdge3Corners = Point3dListExtractCoord(CoordEdge3, "Z", CoardinateIX);
            double[] xxEdge4Corners = Point3dListExtractCoord(CoordEdge4, "X", CoardinateIX);
            double[] yyEdge4Corners = Point3dListExtractCoord(CoordEdge4, "Y", CoardinateIX);
            double[] zzEdge4Corners = Point3dListExtractCoord(CoordEdge4, "Z", CoardinateIX);
            var (xx, yy, zz) = USM3dQuadEdgesToCornersSub(xxEdge1Corners, yyEdge1Corners, zzEdge1Corners, xxEdge2Corners, yyEdge2Corners, zzEdge2Corners, xxEdge3Corners, yyEdge3Corners, zzEdge3Corners, xxEdge4Corners, yyEdge4Corners, zzEdge4Corners, MakeCheck);
            return (xx, yy, zz);
        }

        /// <summary>
        /// Triangle counterpart over three edges, with the same equal-length requirement.
        /// </summary>
        public static (double[], double[], double[]) USM3dTriEdgesToCorners(List<Point3d> CoordEdge1, List<Point3d> CoordEdge2, List<Point3d> CoordEdge3, bool MakeCheck)
        {
            List<int> CoardinateIX = new List<int>{0, CoordEdge1.Count - 1};
            double[] xxEdge1Corners = Point3dListExtractCoord(CoordEdge1, "X", CoardinateIX);
            double[] yyEdge1Corners = Point3dListExtractCoord(CoordEdge1, "Y", CoardinateIX);
            double[] zzEdge1Corners = Point3dListExtractCoord(CoordEdge1, "Z", CoardinateIX);
            double[] xxEdge2Corners = Point3dListExtractCoord(CoordEdge2, "X", CoardinateIX);
            double[] yyEdge2Corners = Point3dListExtractCoord(CoordEdge2, "Y", CoardinateIX);
            double[] zzEdge2Corners = Point3dListExtractCoord(CoordEdge2, "Z", CoardinateIX);
            double[] xxEdge3Corners = Point3dListExtractCoord(CoordEdge3, "X", CoardinateIX);
            double[] yyEdge3Corners = Point3dListExtractCoord(CoordEdge3, "Y", CoardinateIX);
            double[] zzEdge3Corners = Point3dListExtractCoord(CoordEdge3, "Z", CoardinateIX);
            var (xx, yy, zz) = USM3dTriEdgesToCornersSub(xxEdge1Corners, yyEdge1Corners, zzEdge1Corners, xxEdge2Corners, yyEdge2Corners, zzEdge2Corners, xxEdge3Corners, yyEdge3Corners, zzEdge3Corners, MakeCheck);
            return (xx, yy, zz);
        }

        /// <summary>
        /// Blends corners and edge points into node coordinates by transfinite interpolation. It
        /// adds the bilinear interpolation of the four corners to each edge's offset from its
        /// straight chord, weighted by a ramp that is 1 on that edge and 0 on the opposite one. On
        /// edge 1 (s = -1) the corner term is the chord point and the edge 1 offset adds the rest.
        /// When the edges meet at the corners, the offsets of edges 2 and 4 vanish there, so the
        /// given edge points are reproduced on the boundary.
        /// </summary>
        public static (double[], double[], double[]) USM3dQuadMainXYZ(double[] xxCorner1, double[] yyCorner1, double[] zzCorner1, double[] xxCorner2, double[] yyCorner2, double[] zzCorner2, double[] xxCorner3, double[] yyCorner3, double[] zzCorner3, double[] xxCorner4, double[] yyCorner4, double[] zzCorner4, double[] cc1, double[] xxEdge1, double[] yyEdge1, double[] zzEdge1, double[] cc2, double[] xxEdge2, double[] yyEdge2, double[] zzEdge2, double[] cc3, double[] xxEdge3, double[] yyEdge3, double[] zzEdge3, double[] cc4, double[] xxEdge4, double[] yyEdge4, double[] zzEdge4, double[] rr, double[] ss)
        {
            // Each edge is measured against the chord from its start corner to the next corner
            // counterclockwise, the fourth edge closing back to corner 1.
            var (xx1be, yy1be, zz1be) = USM3dOneEdgeBubbleFctVec(xxCorner1, yyCorner1, zzCorner1, xxCorner2, yyCorner2, zzCorner2, cc1, xxEdge1, yyEdge1, zzEdge1);
            var (xx2be, yy2be, zz2be) = USM3dOneEdgeBubbleFctVec(xxCorner2, yyCorner2, zzCorner2, xxCorner3, yyCorner3, zzCorner3, cc2, xxEdge2, yyEdge2, zzEdge2);
            var (xx3be, yy3be, zz3be) = USM3dOneEdgeBubbleFctVec(xxCorner3, yyCorner3, zzCorner3, xxCorner4, yyCorner4, zzCorner4, cc3, xxEdge3, yyEdge3, zzEdge3);
            var (xx4be, yy4be, zz4be) = USM3dOneEdgeBubbleFctVec(xxCorner4, yyCorner4, zzCorner4, xxCorner1, yyCorner1, zzCorner1, cc4, xxEdge4, yyEdge4, zzEdge4);
            var (N1, N2, N3, N4) = USM2dQuadShapeFcts(rr, ss);
            var (N1d, N2d, N3d, N4d) = USM2dQuadRampFctsEdges(N1, N2, N3, N4);
            // nq and ne both equal the node count here; every matrix below has one row per node
            // and one column per corner or edge.
            int nq = xxCorner1.Length;
            int ne = xx1be.Length;
            double[,] xxImatCorners = new double[nq, 4];
            double[,] yyImatCorners = new double[nq, 4];
            double[,] zzImatCorners = new double[nq, 4];
            double[,] ShaFImatCorners = new double[N1.Length, 4];
            double[,] xxImatEdges = new double[ne, 4];
            double[,] yyImatEdges = new double[ne, 4];
            double[,] zzImatEdges = new double[ne, 4];
            double[,] RampFImatEdges = new double[N1d.Length, 4];
            // Row qr holds the four corner values for node qr; these are equal in every row
            // because FRJ3dQuadMainNoInterp repeats each corner over all nodes.
            for (int qr = 0; qr < nq; qr++)
            {
                xxImatCorners[qr, 0] = xxCorner1[qr];
                xxImatCorners[qr, 1] = xxCorner2[qr];
                xxImatCorners[qr, 2] = xxCorner3[qr];
                xxImatCorners[qr, 3] = xxCorner4[qr];
                yyImatCorners[qr, 0] = yyCorner1[qr];
                yyImatCorners[qr, 1] = yyCorner2[qr];
                yyImatCorners[qr, 2] = yyCorner3[qr];
                yyImatCorners[qr, 3] = yyCorner4[qr];
                zzImatCorners[qr, 0] = zzCorner1[qr];
                zzImatCorners[qr, 1] = zzCorner2[qr];
                zzImatCorners[qr, 2] = zzCorner3[qr];
                zzImatCorners[qr, 3] = zzCorner4[qr];
            }
            for (int qr = 0; qr < N1.Length; qr++)
            {
                ShaFImatCorners[qr, 0] = N1[qr];
                ShaFImatCorners[qr, 1] = N2[qr];
                ShaFImatCorners[qr, 2] = N3[qr];
                ShaFImatCorners[qr, 3] = N4[qr];
            }
            for (int qr = 0; qr < ne; qr++)
            {
                xxImatEdges[qr, 0] = xx1be[qr];
                xxImatEdges[qr, 1] = xx2be[qr];
                xxImatEdges[qr, 2] = xx3be[qr];
                xxImatEdges[qr, 3] = xx4be[qr];
                yyImatEdges[qr, 0] = yy1be[qr];
                yyImatEdges[qr, 1] = yy2be[qr];
                yyImatEdges[qr, 2] = yy3be[qr];
                yyImatEdges[qr, 3] = yy4be[qr];
                zzImatEdges[qr, 0] = zz1be[qr];
                zzImatEdges[qr, 1] = zz2be[qr];
                zzImatEdges[qr, 2] = zz3be[qr];
                zzImatEdges[qr, 3] = zz4be[qr];
            }
            for (int qr = 0; qr < N1d.Length; qr++)
            {
                RampFImatEdges[qr, 0] = N1d[qr];
                RampFImatEdges[qr, 1] = N2d[qr];
                RampFImatEdges[qr, 2] = N3d[qr];
                RampFImatEdges[qr, 3] = N4d[qr];
            }
            return USM3dGetPointsXYZ(xxImatCorners, yyImatCorners, zzImatCorners, ShaFImatCorners, xxImatEdges, yyImatEdges, zzImatEdges, RampFImatEdges);
        }

        /// <summary>
        /// Triangle transfinite map: each corner's linear shape function, N1 = 1 - r - s, N2 = r or
        /// N3 = s, weights the sum of two edge points minus that corner, taken from the two edges
        /// meeting at it. On edge 1 (s = 0) N3 vanishes. The corner 1 bracket reduces to A when
        /// edge 3 ends at corner 1, since C is then corner 1. The corner 2 bracket also reduces to
        /// A, since D is corner 2 and E coincides with A, and the weights sum to 1.
        /// </summary>
        public static (double[], double[], double[]) FRI3dTriMainXYZ(double[] xxCorner1, double[] yyCorner1, double[] zzCorner1, double[] xxCorner2, double[] yyCorner2, double[] zzCorner2, double[] xxCorner3, double[] yyCorner3, double[] zzCorner3, double[] cc1A, double[] xxEdge1A, double[] yyEdge1A, double[] zzEdge1A, double[] cc1E, double[] xxEdge1E, double[] yyEdge1E, double[] zzEdge1E, double[] cc2D, double[] xxEdge2D, double[] yyEdge2D, double[] zzEdge2D, double[] cc2B, double[] xxEdge2B, double[] yyEdge2B, double[] zzEdge2B, double[] cc3F, double[] xxEdge3F, double[] yyEdge3F, double[] zzEdge3F, double[] cc3C, double[] xxEdge3C, double[] yyEdge3C, double[] zzEdge3C, double[] rr, double[] ss)
        {
            double[] xx = new double[xxEdge1A.Length];
            double[] yy = new double[yyEdge1A.Length];
            double[] zz = new double[zzEdge1A.Length];
            var (N1, N2, N3) = USM2dTriShapeFcts(rr, ss);
            var (xx1be, yy1be, zz1be) = USM3dOneEdgeBubbleFctVec(xxCorner1, yyCorner1, zzCorner1, xxCorner2, yyCorner2, zzCorner2, cc1A, xxEdge1A, yyEdge1A, zzEdge1A);
            var (xx12be, yy12be, zz12be) = USM3dOneEdgeBubbleFctVec(xxCorner1, yyCorner1, zzCorner1, xxCorner2, yyCorner2, zzCorner2, cc1E, xxEdge1E, yyEdge1E, zzEdge1E);
            var (xx21be, yy21be, zz21be) = USM3dOneEdgeBubbleFctVec(xxCorner2, yyCorner2, zzCorner2, xxCorner3, yyCorner3, zzCorner3, cc2D, xxEdge2D, yyEdge2D, zzEdge2D);
            var (xx2be, yy2be, zz2be) = USM3dOneEdgeBubbleFctVec(xxCorner2, yyCorner2, zzCorner2, xxCorner3, yyCorner3, zzCorner3, cc2B, xxEdge2B, yyEdge2B, zzEdge2B);
            var (xx31be, yy31be, zz31be) = USM3dOneEdgeBubbleFctVec(xxCorner3, yyCorner3, zzCorner3, xxCorner1, yyCorner1, zzCorner1, cc3F, xxEdge3F, yyEdge3F, zzEdge3F);
            var (xx3be, yy3be, zz3be) = USM3dOneEdgeBubbleFctVec(xxCorner3, yyCorner3, zzCorner3, xxCorner1, yyCorner1, zzCorner1, cc3C, xxEdge3C, yyEdge3C, zzEdge3C);
            // The loop length is the node count taken from the first projected edge array; every
            // other array must be at least this long.
            for (int i = 0; i < xxEdge1A.Length; i++)
            {
                // Corner 1 pairs A (edge 1, same r) with C (edge 3, same s); corner 2 pairs D
                // (edge 2, same s) with E (edge 1, same r + s); corner 3 pairs B (edge 2, same r)
                // with F (edge 3, same r + s).
                xx[i] = N1[i] * (xxEdge1A[i] + xxEdge3C[i] - xxCorner1[i])
                    + N2[i] * (xxEdge2D[i] + xxEdge1E[i] - xxCorner2[i])
                    + N3[i] * (xxEdge2B[i] + xxEdge3F[i] - xxCorner3[i]);

                yy[i] = N1[i] * (yyEdge1A[i] + yyEdge3C[i] - yyCorner1[i])
                        + N2[i] * (yyEdge2D[i] + yyEdge1E[i] - yyCorner2[i])
                        + N3[i] * (yyEdge2B[i] + yyEdge3F[i] - yyCorner3[i]);

                zz[i] = N1[i] * (zzEdge1A[i] + zzEdge3C[i] - zzCorner1[i])
                        + N2[i] * (zzEdge2D[i] + zzEdge1E[i] - zzCorner2[i])
                        + N3[i] * (zzEdge2B[i] + zzEdge3F[i] - zzCorner3[i]);
            }
            return (xx, yy, zz);
        }

        /// <summary>
        /// Returns, per node, the edge point minus the point at the same parameter c on the
        /// straight chord from corner 1 to corner 2, which is the edge's offset from its chord. The
        /// chord point is (1 - c)/2 * corner1 + (1 + c)/2 * corner2, so c = -1 gives corner 1 and c
        /// = 0 the midpoint. With corners (0,0,0) and (2,0,0), c = 0 and edge point (1,0.5,0), the
        /// result is (0,0.5,0).
        /// </summary>
        public static (double[], double[], double[]) USM3dOneEdgeBubbleFctVec(double[] xxCorner1, double[] yyCorner1, double[] zzCorner1, double[] xxCorner2, double[] yyCorner2, double[] zzCorner2, double[] cc, double[] xxEdge, double[] yyEdge, double[] zzEdge)
        {
            int nq = cc.Length;
            if (nq != xxEdge.Length || nq != yyEdge.Length || nq != zzEdge.Length ||
                nq != xxCorner1.Length || nq != yyCorner1.Length || nq != zzCorner1.Length ||
                nq != xxCorner2.Length || nq != yyCorner2.Length || nq != zzCorner2.Length)
            {
                throw new ArgumentException("Invalid input data for transfinite maps.");
            }
            double[] xx = new double[nq];
            double[] yy = new double[nq];
            double[] zz = new double[nq];
            double[] cc11 = ScalarVectorMult(-0.5, 0.5, cc);
            double[] cc12 = ScalarVectorMult(0.5, 0.5, cc);
            for (int i = 0; i < nq; i++)
            {
                xx[i] = xxEdge[i] - cc11[i] * xxCorner1[i] - cc12[i] * xxCorner2[i];
                yy[i] = yyEdge[i] - cc11[i] * yyCorner1[i] - cc12[i] * yyCorner2[i];
                zz[i] = zzEdge[i] - cc11[i] * zzCorner1[i] - cc12[i] * zzCorner2[i];
            }
            return (xx, yy, zz);
        }

        /// <summary>
        /// Evaluates the four bilinear corner functions on [-1, 1] squared, numbered
        /// counterclockwise from (-1,-1); at (0,0) all four equal 0.25. A point that drives any
        /// function outside [0, 1] by more than 1e-9 throws.
        /// </summary>
        public static (double[], double[], double[], double[]) USM2dQuadShapeFcts(double[] rr, double[] ss)
        {
            double[] N1 = new double[rr.Length];
            double[] N2 = new double[rr.Length];
            double[] N3 = new double[rr.Length];
            double[] N4 = new double[rr.Length];
            double tolOutsideQuad = 1e-09;
            for (int i = 0; i < rr.Length; i++)
            {
                N1[i] = 0.25 * (1.0 - rr[i]) * (1.0 - ss[i]);
                N2[i] = 0.25 * (1.0 + rr[i]) * (1.0 - ss[i]);
                N3[i] = 0.25 * (1.0 + rr[i]) * (1.0 + ss[i]);
                N4[i] = 0.25 * (1.0 - rr[i]) * (1.0 + ss[i]);
                if (N1[i] < -1.0 * tolOutsideQuad || N1[i] > 1.0 + tolOutsideQuad ||
                    N2[i] < -1.0 * tolOutsideQuad || N2[i] > 1.0 + tolOutsideQuad ||
                    N3[i] < -1.0 * tolOutsideQuad || N3[i] > 1.0 + tolOutsideQuad ||
                    N4[i] < -1.0 * tolOutsideQuad || N4[i] > 1.0 + tolOutsideQuad)
                {
                    throw new Exception("(rr, ss) are not in the reference quad.");
                }
            }
            return (N1, N2, N3, N4);
        }

        /// <summary>
        /// Linear functions of the reference triangle with corners (0,0), (1,0), (0,1); a point is
        /// rejected when any value leaves [0, 1] by more than 1e-9, so (0.6, 0.6) throws because N1
        /// = -0.2.
        /// </summary>
        public static (double[], double[], double[]) USM2dTriShapeFcts(double[] rr, double[] ss)
        {
            double tolOutsideTri = 1e-09;
            double[] N1 = new double[rr.Length];
            double[] N2 = new double[rr.Length];
            double[] N3 = new double[ss.Length];
            for (int i = 0; i < rr.Length; i++)
            {
                N1[i] = 1.0 - rr[i] - ss[i];
                N2[i] = rr[i];
                N3[i] = ss[i];
                if (N1[i] < -1.0 * tolOutsideTri || N1[i] > 1.0 + tolOutsideTri ||
                    N2[i] < -1.0 * tolOutsideTri || N2[i] > 1.0 + tolOutsideTri ||
                    N3[i] < -1.0 * tolOutsideTri || N3[i] > 1.0 + tolOutsideTri)
                {
                    throw new Exception("(rr, ss) are not in the reference triangle.");
                }
            }
            return (N1, N2, N3);
        }

        /// <summary>
        /// Sums the corner functions of each edge's two corners, giving linear ramps. N1d = (1 -
        /// s)/2 is 1 on edge 1 (s = -1) and 0 on edge 3. N2d = (1 + r)/2 is 1 on edge 2, N3d = (1 +
        /// s)/2 on edge 3 and N4d = (1 - r)/2 on edge 4.
        /// </summary>
        public static (double[], double[], double[], double[]) USM2dQuadRampFctsEdges(double[] N1, double[] N2, double[] N3, double[] N4)
        {
            double[] N1d = new double[N1.Length];
            double[] N2d = new double[N1.Length];
            double[] N3d = new double[N1.Length];
            double[] N4d = new double[N1.Length];
            for (int i = 0; i < N1.Length; i++)
            {
                N1d[i] = N1[i] + N2[i];
                N2d[i] = N2[i] + N3[i];
                N3d[i] = N3[i] + N4[i];
                N4d[i] = N4[i] + N1[i];
            }
            return (N1d, N2d, N3d, N4d);
        }

        /// <summary>
        /// Runs the same row-wise blend for each coordinate, sharing the shape function and ramp
        /// matrices.
        /// </summary>
        public static (double[], double[], double[]) USM3dGetPointsXYZ(double[,] xxCornersMat, double[,] yyCornersMat, double[,] zzCornersMat, double[,] ShapeFunsMat, double[,] xxEdgeBubbleMat, double[,] yyEdgeBubbleMat, double[,] zzEdgeBubbleMat, double[,] RampEdgeMat)
        {
            double[] xx = USM1dGetPointsX(xxCornersMat, ShapeFunsMat, xxEdgeBubbleMat, RampEdgeMat);
            double[] yy = USM1dGetPointsX(yyCornersMat, ShapeFunsMat, yyEdgeBubbleMat, RampEdgeMat);
            double[] zz = USM1dGetPointsX(zzCornersMat, ShapeFunsMat, zzEdgeBubbleMat, RampEdgeMat);
            return (xx, yy, zz);
        }

        /// <summary>
        /// For each node row i, sums shape function times corner coordinate over the columns, then
        /// offset times ramp over the same columns, and adds the two. The corner matrix's column
        /// count is used for both sums, so the edge matrices need at least as many columns.
        /// </summary>
        public static double[] USM1dGetPointsX(double[,] xxCornersMat, double[,] ShapeFctMat, double[,] xxEdgeBubbleMat, double[,] RampEdgeMat)
        {
            int nq = xxCornersMat.GetLength(0);
            int CornerNum = xxCornersMat.GetLength(1);
            double[] xxCorner = new double[nq];
            for (int i = 0; i < nq; i++)
            {
                xxCorner[i] = 0.0;
                for (int j = 0; j < CornerNum; j++)
                {
                    xxCorner[i] += ShapeFctMat[i, j] * xxCornersMat[i, j];
                }
            }
            double[] xxEdge = new double[nq];
            for (int i = 0; i < nq; i++)
            {
                xxEdge[i] = 0.0;
                for (int j = 0; j < CornerNum; j++)
                {
                    xxEdge[i] += xxEdgeBubbleMat[i, j] * RampEdgeMat[i, j];
                }
            }
            double[] xx = new double[nq];
            for (int i = 0; i < nq; i++)
            {
                xx[i] = xxCorner[i] + xxEdge[i];
            }
            return xx;
        }

        /// <summary>
        /// The corners are the start points of edges 1 to 4. With MakeCheck, corner k is compared
        /// with the end of the edge before it (edge 4 for corner 1, edge 1 for corner 2, and so
        /// on), and any mismatch throws.
        /// </summary>
        public static (double[], double[], double[]) USM3dQuadEdgesToCornersSub(double[] xxEdge1Corners, double[] yyEdge1Corners, double[] zzEdge1Corners, double[] xxEdge2Corners, double[] yyEdge2Corners, double[] zzEdge2Corners, double[] xxEdge3Corners, double[] yyEdge3Corners, double[] zzEdge3Corners, double[] xxEdge4Corners, double[] yyEdge4Corners, double[] zzEdge4Corners, bool MakeCheck)
        {
            double[] xxCorners = new double[] { xxEdge1Corners[0], xxEdge2Corners[0], xxEdge3Corners[0], xxEdge4Corners[0] };
            double[] yyCorners = new double[] { yyEdge1Corners[0], yyEdge2Corners[0], yyEdge3Corners[0], yyEdge4Corners[0] };
            double[] zzCorners = new double[] { zzEdge1Corners[0], zzEdge2Corners[0], zzEdge3Corners[0], zzEdge4Corners[0] };
            if (MakeCheck)
            {
                double[] xxCornersCompare = new double[] { xxEdge4Corners[1], xxEdge1Corners[1], xxEdge2Corners[1], xxEdge3Corners[1] };
                double[] yyCornersCompare = new double[] { yyEdge4Corners[1], yyEdge1Corners[1], yyEdge2Corners[1], yyEdge3Corners[1] };
                double[] zzCornersCompare = new double[] { zzEdge4Corners[1], zzEdge1Corners[1], zzEdge2Corners[1], zzEdge3Corners[1] };
                // ef is the shorter distance from corner 1 to corner 2 or to corner 3, and one
                // percent of it is passed as the tolerance; CheckTwoCoords3dSub replaces that
                // value with 1e-6.
                double ef1 = Math.Sqrt(Math.Pow((xxEdge1Corners[0] - xxEdge2Corners[0]), 2) + Math.Pow((yyEdge1Corners[0] - yyEdge2Corners[0]), 2) + Math.Pow((zzEdge1Corners[0] - zzEdge2Corners[0]), 2));
                double ef2 = Math.Sqrt(Math.Pow((xxEdge1Corners[0] - xxEdge3Corners[0]), 2) + Math.Pow((yyEdge1Corners[0] - yyEdge3Corners[0]), 2) + Math.Pow((zzEdge1Corners[0] - zzEdge3Corners[0]), 2));
                double ef = Math.Min(ef1, ef2);
                if (!CheckTwoCoords3dSub(xxCornersCompare, yyCornersCompare, zzCornersCompare, xxCorners, yyCorners, zzCorners, ef * 0.01))
                {
                    throw new Exception("Invalid data.");
                }
            }

            return (xxCorners, yyCorners, zzCorners);
        }

        /// <summary>
        /// Triangle counterpart with three corners, where corner 1 is compared with the end of edge
        /// 3 and corners 2 and 3 with the ends of edges 1 and 2.
        /// </summary>
        public static (double[], double[], double[]) USM3dTriEdgesToCornersSub(double[] xxEdge1Corners, double[] yyEdge1Corners, double[] zzEdge1Corners, double[] xxEdge2Corners, double[] yyEdge2Corners, double[] zzEdge2Corners, double[] xxEdge3Corners, double[] yyEdge3Corners, double[] zzEdge3Corners, bool MakeCheck)
        {
            double[] xxCorners = new double[] { xxEdge1Corners[0], xxEdge2Corners[0], xxEdge3Corners[0] };
            double[] yyCorners = new double[] { yyEdge1Corners[0], yyEdge2Corners[0], yyEdge3Corners[0] };
            double[] zzCorners = new double[] { zzEdge1Corners[0], zzEdge2Corners[0], zzEdge3Corners[0] };
            if (MakeCheck)
            {
                double[] xxCornersCompare = new double[] { xxEdge3Corners[1], xxEdge1Corners[1], xxEdge2Corners[1] };
                double[] yyCornersCompare = new double[] { yyEdge3Corners[1], yyEdge1Corners[1], yyEdge2Corners[1] };
                double[] zzCornersCompare = new double[] { zzEdge3Corners[1], zzEdge1Corners[1], zzEdge2Corners[1] };
                double ef1 = Math.Sqrt(Math.Pow((xxEdge1Corners[0] - xxEdge2Corners[0]), 2) + Math.Pow((yyEdge1Corners[0] - yyEdge2Corners[0]), 2) + Math.Pow((zzEdge1Corners[0] - zzEdge2Corners[0]), 2));
                double ef2 = Math.Sqrt(Math.Pow((xxEdge1Corners[0] - xxEdge3Corners[0]), 2) + Math.Pow((yyEdge1Corners[0] - yyEdge3Corners[0]), 2) + Math.Pow((zzEdge1Corners[0] - zzEdge3Corners[0]), 2));
                double ef = Math.Min(ef1, ef2);
                if (!CheckTwoCoords3dSub(xxCornersCompare, yyCornersCompare, zzCornersCompare, xxCorners, yyCorners, zzCorners, ef * 0.01))
                {
                    throw new Exception("Edge data does not match, ordering most likely wrong.");
                }
            }

            return (xxCorners, yyCorners, zzCorners);
        }

        /// <summary>
        /// Evaluates the 1D Lagrange shape functions for 2, 3 or 4 equally spaced nodes on [-1, 1]
        /// at each coordinate in Coord1d, returning a node-by-point matrix. Degrees 2 and 3
        /// multiply a fixed coefficient matrix, one row per node, by the monomials 1, r, r^2 (and
        /// r^3) of each point.
        /// </summary>
        public static double[,] ShapeFcts1dRefNoDrv(List<double> Coord1d, int NodeNumPerElem)
        {
            int NodeNum = NodeNumPerElem;
            int GPNum = Coord1d.Count;
            // For NodeNumPerElem 3 or 4 this array is replaced by the matrix product below.
            double[,] ShapeFcts = new double[NodeNum, GPNum];
            if (NodeNumPerElem == 2)
            {
                for (int j = 0; j < GPNum; j++)
                {
                    ShapeFcts[0, j] = 0.5 * (1.0 - Coord1d[j]);
                    ShapeFcts[1, j] = 0.5 * (1.0 + Coord1d[j]);
                }
            }
            else if (NodeNumPerElem == 3)
            {
                double[,] Mat = new double[NodeNum, GPNum];
                for (int j = 0; j < GPNum; j++)
                {
                    double rr = Coord1d[j];
                    Mat[0, j] = 1.0;
                    Mat[1, j] = rr;
                    Mat[2, j] = Math.Pow(rr, 2);
                }
                // The rows give -r/2 + r^2/2, 1 - r^2 and r/2 + r^2/2, which equal 1 at r = -1, 0
                // and 1 respectively and 0 at the other two nodes.
                ShapeFcts = MatrixMult(new double[,] { { 0.0, -0.5, 0.5 }, { 1.0, 0.0, -1.0 }, { 0.0, 0.5, 0.5 } }, Mat);
            }
            else if (NodeNumPerElem == 4)
            {
                double[,] Mat = new double[NodeNum, GPNum];
                for (int j = 0; j < GPNum; j++)
                {
                    double rr = Coord1d[j];
                    Mat[0, j] = 1.0;
                    Mat[1, j] = rr;
                    Mat[2, j] = Math.Pow(rr, 2);
                    Mat[3, j] = Math.Pow(rr, 3);
                }
                // These cubics interpolate at r = -1, -1/3, 1/3, 1. For example the first row at r
                // = -1 is -1/16 - 1/16 + 9/16 + 9/16 = 1, and it is zero at the other three nodes.
                ShapeFcts = MatrixMult(new double[,] { { -1.0 / 16.0, 1.0 / 16.0, 9.0 / 16.0, -9.0 / 16.0 },
                                           { 9.0 / 16.0, -27.0 / 16.0, -9.0 / 16.0, 27.0 / 16.0 },
                                           { 9.0 / 16.0, 27.0 / 16.0, -9.0 / 16.0, -27.0 / 16.0 },
                                           { -1.0 / 16.0, -1.0 / 16.0, 9.0 / 16.0, 9.0 / 16.0 } }, Mat);
            }
            else
            {
                throw new ArgumentException("NodeNumPerElem invalid. ShapeFcts1dRefNoDrv has been implemented to support up to order 3.");
            }

            return ShapeFcts;
        }

        /// <summary>
        /// Triple-loop product; new arrays start zero-filled, which lets each entry accumulate with
        /// +=.
        /// </summary>
        public static double[,] MatrixMult(double[,] matrixA, double[,] matrixB)
        {
            int rowsA = matrixA.GetLength(0);
            int colsA = matrixA.GetLength(1);
            int rowsB = matrixB.GetLength(0);
            int colsB = matrixB.GetLength(1);
            if (colsA != rowsB)
            {
                throw new ArgumentException("Number of columns in the first matrix must match the number of rows in the second matrix.");
            }

            double[,] result = new double[rowsA, colsB];
            for (int i = 0; i < rowsA; i++)
            {
                for (int j = 0; j < colsB; j++)
                {
                    for (int k = 0; k < colsA; k++)
                    {
                        result[i, j] += matrixA[i, k] * matrixB[k, j];
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Checks the sizes first, printing them to the Rhino command line before throwing on a
        /// mismatch, then accumulates each row's dot product into the zero-filled result.
        /// </summary>
        public static double[] MatrixVectorMult(double[,] matrixA, double[] vectorB)
        {
            int rowsA = matrixA.GetLength(0);
            int colsA = matrixA.GetLength(1);
            int sizeB = vectorB.Length;
            double[] vectorR = new double[rowsA];
            if (colsA != sizeB)
            {
                Rhino.RhinoApp.WriteLine($"Here are the sizes: {rowsA}x{colsA} and {sizeB}");
                throw new ArgumentException("Number of columns in the first matrix must match the number of rows in the second matrix.");
            }

            for (int i = 0; i < rowsA; i++)
            {
                for (int j = 0; j < colsA; j++)
                {
                    vectorR[i] += matrixA[i, j] * vectorB[j];
                }
            }
            return vectorR;
        }

        public static double[,] MatrixTranspose(double[,] matrixA)
        {
            int rows = matrixA.GetLength(0);
            int cols = matrixA.GetLength(1);
            double[,] transposed = new double[cols, rows];
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    transposed[j, i] = matrixA[i, j];
                }
            }
            return transposed;
        }

        /// <summary>
        /// Returns NumSteps equally spaced values from Start to End inclusive; Linspace(-1, 1, 5)
        /// gives -1, -0.5, 0, 0.5, 1. NumSteps 1 divides by zero and yields NaN, and NumSteps 0
        /// gives an empty array.
        /// </summary>
        public static double[] Linspace(double Start, double End, int NumSteps)
        {
            double[] result = new double[NumSteps];
            double step = (End - Start) / (NumSteps - 1);

            for (int i = 0; i < NumSteps; i++)
            {
                result[i] = Start + step * i;
            }
            return result;
        }

        /// <summary>
        /// Both outputs are yy.Length by xx.Length, with xOut repeating xx along each row and yOut
        /// repeating yy down each column.
        /// </summary>
        public static (double[,], double[,]) Meshgrid(double[] xx, double[] yy)
        {
            double[,] xOut = new double[yy.Length, xx.Length];
            double[,] yOut = new double[yy.Length, xx.Length];
            for (int j = 0; j < yy.Length; j++)
            {
                for (int i = 0; i < xx.Length; i++)
                {
                    xOut[j, i] = xx[i];
                    yOut[j, i] = yy[j];
                }
            }
            return (xOut, yOut);
        }

        /// <summary>
        /// Flattens column by column, so a 2 by 3 matrix yields X[0,0], X[1,0], X[0,1], X[1,1],
        /// X[0,2], X[1,2].
        /// </summary>
        public static double[] VectorizeMatrix(double[,] X)
        {
            int nr = X.GetLength(0);
            int nc = X.GetLength(1);
            int numels = nr * nc;
            double[] res = new double[numels];
            int s = 0;
            for (int i = 0; i < nc; i++)
            {
                for (int j = 0; j < nr; j++)
                {
                    res[s++] = X[j, i];
                }
            }
            return res;
        }

        /// <summary>
        /// Returns a new scaled array and leaves the input unchanged.
        /// </summary>
        public static double[] ScalarVectorMult(double Scale, double[] xx)
        {
            double[] LocalRes = new double[xx.Length];
            for (int i = 0; i < xx.Length; i++)
            {
                LocalRes[i] = xx[i] * Scale;
            }
            return LocalRes;
        }

        /// <summary>
        /// Computes Scale * x + AffineAdd per entry; ScalarVectorMult(2, -1, rr) maps rr = 0.5 to
        /// 0.
        /// </summary>
        public static double[] ScalarVectorMult(double Scale, double AffineAdd, double[] xx)
        {
            double[] LocalRes = new double[xx.Length];
            for (int i = 0; i < xx.Length; i++)
            {
                LocalRes[i] = xx[i] * Scale + AffineAdd;
            }
            return LocalRes;
        }

        /// <summary>
        /// Entrywise Alpha * x + Beta * y + AffineAdd; with Alpha = Beta = 2 and AffineAdd = -1, r
        /// = 0.25 and s = 0.5 give 0.5.
        /// </summary>
        public static double[] ScalarVectorLinComb(double Alpha, double[] xx, double Beta, double[] yy, double AffineAdd = 0)
        {
            if (xx.Length != yy.Length)
            {
                throw new Exception("Incompatible vector length!");
            }
            double[] LocalRes = new double[xx.Length];
            for (int i = 0; i < xx.Length; i++)
            {
                LocalRes[i] = Alpha * xx[i] + Beta * yy[i] + AffineAdd;
            }
            return LocalRes;
        }

        /// <summary>
        /// Accepts the axis name in either case and throws for anything else.
        /// </summary>
        public static double[] Point3dListExtractCoord(List<Point3d> Points, string XOrYorZ)
        {
            double[] Res = new double[Points.Count];
            if (XOrYorZ == "x" || XOrYorZ == "X")
            {
                for (int i = 0; i < Points.Count; i++)
                {
                    Res[i] = Points[i].X;
                }
            }
            else if (XOrYorZ == "y" || XOrYorZ == "Y")
            {
                for (int i = 0; i < Points.Count; i++)
                {
                    Res[i] = Points[i].Y;
                }
            }
            else if (XOrYorZ == "z" || XOrYorZ == "Z")
            {
                for (int i = 0; i < Points.Count; i++)
                {
                    Res[i] = Points[i].Z;
                }
            }
            else
            {
                throw new ArgumentException("Point3d has x,y,z, coordinates; invalid input!");
            }
            return Res;
        }

        /// <summary>
        /// Collects the chosen coordinate of those points whose index appears in Nodes, in point
        /// order rather than Nodes order, each point at most once. Nodes = {0, Count - 1} therefore
        /// yields [first, last]. For a one-point list both entries name index 0, so only one value
        /// is written and the second stays 0. Nodes.Contains scans the whole list for every point.
        /// </summary>
        public static double[] Point3dListExtractCoord(List<Point3d> Points, string XOrYorZ, List<int> Nodes)
        {
            double[] Res = new double[Nodes.Count];
            int currP = 0;
            if (XOrYorZ == "x" || XOrYorZ == "X")
            {
                for (int i = 0; i < Points.Count; i++)
                {
                    if (Nodes.Contains(i))
                    {
                        Res[currP] = Points[i].X;
                        currP++;
                    }
                }
            }
            else if (XOrYorZ == "y" || XOrYorZ == "Y")
            {
                for (int i = 0; i < Points.Count; i++)
                {
                    if (Nodes.Contains(i))
                    {
                        Res[currP] = Points[i].Y;
                        currP++;
                    }
                }
            }
            else if (XOrYorZ == "z" || XOrYorZ == "Z")
            {
                for (int i = 0; i < Points.Count; i++)
                {
                    if (Nodes.Contains(i))
                    {
                        Res[currP] = Points[i].Z;
                        currP++;
                    }
                }
            }
            else
            {
                throw new ArgumentException("Point3d has x,y,z, coordinates; invalid input!");
            }
            return Res;
        }

        /// <summary>
        /// Uses xx's length, so yy and zz must be at least as long.
        /// </summary>
        public static List<Point3d> ConvertXYZToPoint3dList(double[] xx, double[] yy, double[] zz)
        {
            List<Point3d> Res = new List<Point3d>();
            for (int i = 0; i < xx.Length; i++)
            {
                Point3d p1 = new Point3d(xx[i], yy[i], zz[i]);
                Res.Add(p1);
            }
            return Res;
        }

        /// <summary>
        /// Compares the two coordinate sets entry by entry over xxA's length. The tol argument is
        /// overwritten, so every comparison uses an absolute bound of 1e-6 per coordinate whatever
        /// the caller passes. On the first mismatch it prints that entry and both full sets to the
        /// Rhino command line and returns false.
        /// </summary>
        public static bool CheckTwoCoords3dSub(double[] xxA, double[] yyA, double[] zzA, double[] xxB, double[] yyB, double[] zzB, double tol)
        {
            tol = 0.000001;
            for (int i = 0; i < xxA.Length; i++)
            {
                if (Math.Abs(xxA[i] - xxB[i]) > tol || Math.Abs(yyA[i] - yyB[i]) > tol || Math.Abs(zzA[i] - zzB[i]) > tol)
                {
                    Rhino.RhinoApp.WriteLine($"Comparison: ({xxA[i]} <> {xxB[i]})");
                    Rhino.RhinoApp.WriteLine($"Comparison: ({yyA[i]} <> {yyB[i]})");
                    Rhino.RhinoApp.WriteLine($"Comparison: ({zzA[i]} <> {zzB[i]})");
                    Rhino.RhinoApp.WriteLine("xxA:");
                    for (int j = 0; j < xxA.Length; j++)
                    {
                        Rhino.RhinoApp.WriteLine($"{xxA[j]}");
                    }
                    Rhino.RhinoApp.WriteLine("yyA:");
                    for (int j = 0; j < xxA.Length; j++)
                    {
                        Rhino.RhinoApp.WriteLine($"{yyA[j]}");
                    }
                    Rhino.RhinoApp.WriteLine("zzA:");
                    for (int j = 0; j < xxA.Length; j++)
                    {
                        Rhino.RhinoApp.WriteLine($"{zzA[j]}");
                    }
                    Rhino.RhinoApp.WriteLine("xxB:");
                    for (int j = 0; j < xxA.Length; j++)
                    {
                        Rhino.RhinoApp.WriteLine($"{xxB[j]}");
                    }
                    Rhino.RhinoApp.WriteLine("yyB:");
                    for (int j = 0; j < xxA.Length; j++)
                    {
                        Rhino.RhinoApp.WriteLine($"{yyB[j]}");
                    }
                    Rhino.RhinoApp.WriteLine("zzB:");
                    for (int j = 0; j < xxA.Length; j++)
                    {
                        Rhino.RhinoApp.WriteLine($"{zzB[j]}");
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Samples a fixed smooth surface over the nr by ns reference grid and returns its boundary
        /// as four counterclockwise edges, giving consistent input for FRJ3dQuadElemFromEdges; like
        /// BLM3dQuadGetEdgeCoords it needs nr equal to ns.
        /// </summary>
        public static (List<Point3d>, List<Point3d>, List<Point3d>, List<Point3d>) BLM3dQuadExampleEdges(int nr, int ns)
        {
            var (rr, ss) = BLM2dQuadNodes(nr, ns);
            double[] xx = new double[rr.Length];
            double[] yy = new double[rr.Length];
            double[] zz = new double[rr.Length];
            for (int i = 0; i < xx.Length; i++)
            {
                double r1 = rr[i];
                double s1 = ss[i];
                xx[i] = 2 + r1 - 2 * s1 - 0.2 * r1 * s1 + 0.75 * Math.Sin(2 * r1 + 0.3);
                yy[i] = 1 + r1 + s1 + 0.5 * r1 * s1 + 0.5 * Math.Cos(r1 + 1.5 * s1);
                // The z formula reuses the x value already computed for this node, so x must be
                // assigned first.
                zz[i] = -0.3 + 0.5 * r1 * r1 + 0.75 * s1 + Math.Sin(r1 * s1) + 0.2 * (xx[i] - 2) * (xx[i] - 2);
            }
            var (pointsEdge1, pointsEdge2, pointsEdge3, pointsEdge4) = BLM3dQuadGetEdgeCoords(xx, yy, zz, nr, ns);
            return (pointsEdge1, pointsEdge2, pointsEdge3, pointsEdge4);
        }

        /// <summary>
        /// Samples the same surface formulas on the reference triangle, where r and s lie in [0, 1]
        /// rather than [-1, 1], and returns its three boundary edges.
        /// </summary>
        public static (List<Point3d>, List<Point3d>, List<Point3d>) BLM3dTriExampleEdges(int nn)
        {
            var (rr, ss) = BLM2dTriNodes(nn);
            double[] xx = new double[rr.Length];
            double[] yy = new double[rr.Length];
            double[] zz = new double[rr.Length];
            for (int i = 0; i < xx.Length; i++)
            {
                double r1 = rr[i];
                double s1 = ss[i];
                xx[i] = 2 + r1 - 2 * s1 - 0.2 * r1 * s1 + 0.75 * Math.Sin(2 * r1 + 0.3);
                yy[i] = 1 + r1 + s1 + 0.5 * r1 * s1 + 0.5 * Math.Cos(r1 + 1.5 * s1);
                zz[i] = -0.3 + 0.5 * r1 * r1 + 0.75 * s1 + Math.Sin(r1 * s1) + 0.2 * (xx[i] - 2) * (xx[i] - 2);
            }
            var (pointsEdge1, pointsEdge2, pointsEdge3) = BLM3dTriGetEdgeCoords(xx, yy, zz, nn);
            return (pointsEdge1, pointsEdge2, pointsEdge3);
        }
    }
}
