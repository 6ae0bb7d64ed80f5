/*
 * Turns selected Rhino objects into EBrep wrappers and records, for every naked edge, the
 * stretches (EIntervals) it shares with naked edges of other breps, each listing the other breps
 * involved. CreateEnhancedBreps must run first: it validates input, then SetUpEEdges pairs each
 * brep's naked edges with nearby naked edges of the other breps and lets EdgeConformance turn them
 * into intervals. The later methods work in place on that same list. They resolve intervals
 * flagged non-manifold through Decision prompts and rewrite the matching intervals held by partner
 * breps so both sides stay consistent. The model tolerance from EdgeConformance drives every
 * proximity test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using ZALVAREN.UI;

namespace ZALVAREN;

public class ConformEdges
{
    private EdgeConformance EdgeConf { get; set; }

    public ConformEdges(EdgeConformance edgeConf)
    {
        EdgeConf = edgeConf;
    }
    /// <summary>
    /// Every closeness test in this class (edge search and end-point matching) uses this value, so
    /// changing it on EdgeConformance changes both.
    /// </summary>
    public double ModelTolerance()
    {
        return EdgeConf.ModelTolerance;
    }

    /// <summary>
    /// Results are filled in two passes: every object is first validated and wrapped, and only then
    /// are edges compared, because the comparison needs all breps' naked edges at once.
    /// </summary>
    public Result CreateEnhancedBreps(ObjRef[] objRefs, RhinoDoc doc, out List<EBrep> enhancedBreps)
    {
        Log.Trace("Get enhanced breps");
        // The list is reset here, so on failure the caller sees only the breps added before the
        // first bad object.
        enhancedBreps = [];
        var result = InitializeEBrepsAndTheirNakedEdges(objRefs, ref enhancedBreps, out var brepsNakedEdges, doc);
        if (result != Result.Success)
        {
            return result;
        }
        SetUpEEdges(enhancedBreps, brepsNakedEdges, doc);
        return Result.Success;
    }

    /// <summary>
    /// Each EBrep added here gets exactly one matching entry in brepsNakedEdges, so index i in both
    /// lists refers to the same brep; SetUpEEdges relies on that alignment.
    /// </summary>
    private Result InitializeEBrepsAndTheirNakedEdges(ObjRef[] objRefs, ref List<EBrep> enhancedBreps,
        out List<List<BrepEdge>> brepsNakedEdges, RhinoDoc doc)
    {
        brepsNakedEdges = [];
        foreach (var iObj in objRefs)
        {
            Log.Trace("Check if object is a brep");
            var brep = iObj.Brep();
            var result = CheckInput(brep);
            if (result != Result.Success)
            {
                // On invalid input the offending object is selected and highlighted on its own and
                // the view zooms to it, then the method stops at the first bad object.
                doc.Objects.UnselectAll();
                doc.Objects.FindId(iObj.ObjectId).Highlight(true);
                doc.Objects.Select(iObj, true);
                doc.Views.Redraw();
                doc.Views.ActiveView.ActiveViewport.ZoomExtentsSelected();
                return result;
            }

            // A single-face brep with no edge curves is not wrapped; it ends in an exception, and
            // a solid one gets the message asking to explode it.
            if (brep.DuplicateEdgeCurves(true).Length != 0)
            {
                Log.Trace("Construct default EBrep");
                var iBrep = new EBrep(iObj);
                enhancedBreps.Add(iBrep);
                // Only edges used by exactly one face can meet another brep, so interior and
                // non-manifold edges of the brep are left out.
                var nakedEdges = brep.Edges.Where(e => e.Valence == EdgeAdjacency.Naked).ToList();
                brepsNakedEdges.Add(nakedEdges);
            }
            else
            {
                if(brep.IsSolid)
                {
                    if (brep.Faces.Count == 1)
                    {
                        var iBrep = new EBrep(iObj);
                        enhancedBreps.Add(iBrep);
                        Log.Info("If you want to add spheres to ZALVAREN, please 'Split' them into two surfaces.");
                    }
                    throw new Exception("The selected brep is a solid, which is currently not supported. Please 'Explode' the geometry first.");
                }
                Log.Trace("No duplicate edge curve");
                throw new Exception("Brep - No duplicate edge curve");
            }
        }
        return Result.Success;
    }

    /// <summary>
    /// Null means the ObjRef did not resolve to a brep; only single-face breps pass.
    /// </summary>
    private Result CheckInput(Brep brep)
    {
        if (brep == null)
        {
            Log.Error("Object is not a brep");
            return Result.Failure;
        }
        // Breps with multiple faces are not currently supported
        if (brep.Faces.Count() != 1)
        {
            Log.Error(
                "Breps with multiple faces are not supported. 'Explode' or 'Split' them in order to use them with ZALVAREN");
            return Result.Failure;
        }
        return Result.Success;
    }

    /// <summary>
    /// Breps with no naked edges are skipped both as sources and as candidates, since they can't
    /// share an edge.
    /// </summary>
    public void SetUpEEdges(List<EBrep> enhancedBreps, IReadOnlyList<List<BrepEdge>> brepsNakedEdges, RhinoDoc doc)
    {
        var iBrepsWithEdges = new List<int>();

        for (int iBrep = 0; iBrep < brepsNakedEdges.Count; iBrep++)
        {
            if (brepsNakedEdges[iBrep].Count() != 0)
            {
                iBrepsWithEdges.Add(iBrep);
            }
        }

        foreach (var iBrep in iBrepsWithEdges)
        {
            Log.Trace($"Treat brep {iBrep}");
            foreach (var iEBrepCrv in brepsNakedEdges[iBrep].ToList())
            {
                (int, BrepEdge) edgeCurve = (iBrep, iEBrepCrv);
                // A brep's own edges are never compared with each other, so for three breps with
                // naked edges, edges of brep 0 are checked against breps 1 and 2 only.
                var jBrepsToCheck = iBrepsWithEdges.Where(x => x != iBrep).ToList();
                var eIntervals = GetEdgeCurveEIntervals(edgeCurve, jBrepsToCheck, enhancedBreps, brepsNakedEdges, doc)
                    .Select(i => i.Item1).ToList();
                enhancedBreps[iBrep].AddEEdge(doc, iEBrepCrv, eIntervals);
            }
        }
    }

    /// <summary>
    /// The returned tuples come from EdgeConformance; callers such as SetUpEEdges keep only the
    /// EInterval part.
    /// </summary>
    public List<(EInterval, BrepEdge)> GetEdgeCurveEIntervals((int, BrepEdge) edgeCurve, List<int> jBrepsToCheck,
        List<EBrep> enhancedBreps, IReadOnlyList<List<BrepEdge>> brepsNakedEdges, RhinoDoc doc)
    {
        Dictionary<int, List<BrepEdge>> closestEdges = new Dictionary<int, List<BrepEdge>>();
        Dictionary<int, List<Point3d[]>> closestPtsDict = new Dictionary<int, List<Point3d[]>>();

        foreach (var jBrep in jBrepsToCheck)
        {
            GetClosestEdgeData(edgeCurve.Item2, brepsNakedEdges[jBrep], out var closestEdgeCurves,
                out var closestEdgePoints);
            // Entries are keyed by brep index; a repeated index would append to the existing lists
            // instead of throwing on a duplicate key.
            if (!closestEdges.ContainsKey(jBrep))
            {
                closestEdges.Add(jBrep, closestEdgeCurves);
                closestPtsDict.Add(jBrep, closestEdgePoints);
            }
            else
            {
                closestEdges[jBrep].AddRange(closestEdgeCurves);
                closestPtsDict[jBrep].AddRange(closestEdgePoints);
            }
        }
        Log.Trace("Create conforming edges");
        EdgeConf.CreateConformingEdges(edgeCurve, closestEdges, closestPtsDict, enhancedBreps, doc, out var brepCurveConformingIntervals);
        return brepCurveConformingIntervals;
    }

    /// <summary>
    /// Finds, nearest first, every edge in edgesToCheck that lies within model tolerance of edge,
    /// returning the pair of closest points for each.
    /// </summary>
    public void GetClosestEdgeData(BrepEdge edge, List<BrepEdge> edgesToCheck, out List<BrepEdge> closestEdgeCurves,
        out List<Point3d[]> closestPoints)
    {
        closestEdgeCurves = [];
        closestPoints = [];
        var eligibleEdges = edgesToCheck.ToList();
        for (int iEdge = 0; iEdge < edgesToCheck.Count; iEdge++)
        {
            // Each call searches only the edges not yet taken; the hit is removed afterwards so
            // the next call finds the next-closest one. With three candidates of which two are
            // within tolerance, two are collected and the third call fails and ends the loop.
            if (edge.ClosestPoints(eligibleEdges, out Point3d p0In, out Point3d p1In, out int jEdge, ModelTolerance()))
            {
                closestEdgeCurves.Add(eligibleEdges[jEdge]);
                closestPoints.Add([p0In, p1In]);
                eligibleEdges.RemoveAt(jEdge);
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// For every non-manifold interval, Decision picks which breps stay; if any was dropped, the
    /// interval and its twins on the other breps are retargeted or removed.
    /// </summary>
    public void RemoveBrepFromNonManifoldEEdge(List<EBrep> enhancedBreps, RhinoDoc doc)
    {
        foreach (var eBrep in enhancedBreps)
        {
            foreach (var eEdge in eBrep.EEdges)
            {
                var edge = eEdge.Edge(doc);
                // ToList snapshots the matches because UpdateAdjacentEIntervals replaces or
                // removes entries of this same EIntervals list.
                foreach (var eInt in eEdge.EIntervals.Where(x => x.IsNonManifold()).ToList())
                {
                    var remainingBreps = Decision.RemoveWhichBrep(edge.EdgeCurve, eInt, eBrep.BrepObjectId, doc);
                    // All breps remaining means the interval's owner plus all its targets, so
                    // equal counts mean nothing changes.
                    if (remainingBreps.Count != eInt.TargetBrepObjectIds.Count + 1)
                    {
                        var cIntData = SetComparativeEInterval(eBrep.BrepObjectId, eEdge, eInt, doc);
                        UpdateAdjacentEIntervals(cIntData, enhancedBreps, remainingBreps, doc);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Like RemoveBrepFromNonManifoldEEdge, but the user can remove dropped breps from the domain
    /// entirely; removals are collected and applied after the loops so enhancedBreps is not
    /// modified while being enumerated.
    /// </summary>
    public void RemoveBrepWithNonManifoldEEdge(List<EBrep> enhancedBreps, RhinoDoc doc)
    {
        var removeEBrepIds = new HashSet<Guid>();
        foreach (var eBrep in enhancedBreps)
        {
            // A brep already marked for removal is not examined again, and marked ids are filtered
            // from later candidate lists.
            if (!removeEBrepIds.Contains(eBrep.BrepObjectId))
            {
                foreach (var eEdge in eBrep.EEdges)
                {
                    foreach (var eInt in eEdge.EIntervals.Where(x => x.IsNonManifold()).ToList())
                    {
                        var edgeCurve = eEdge.Edge(doc).EdgeCurve;
                        var start = edgeCurve.PointAt(eInt.I.Min);
                        var end = edgeCurve.PointAt(eInt.I.Max);
                        List<Guid> eBrepIds = [.. eInt.TargetBrepObjectIds, eBrep.BrepObjectId];
                        var iBrepIds = eBrepIds.Where(x => !removeEBrepIds.Contains(x)).ToList();
                        var remainingBrepIds = Decision.RemoveWhichBrep(start, end, iBrepIds, doc);
                        if (remainingBrepIds.Count != iBrepIds.Count)
                        {
                            const string prompt = "Shall this brep be removed from the domain entirely?";
                            // The answer restarts at No for each interval; once the user picks
                            // All, every further dropped brep of this interval is marked without
                            // asking.
                            var answer = Decision.Result.No;
                            foreach (var dBrepId in iBrepIds.Where(x => !remainingBrepIds.Contains(x)))
                            {
                                if (answer != Decision.Result.All)
                                {
                                    answer = Decision.RemoveBrep(dBrepId, prompt, doc);
                                }

                                if (answer == Decision.Result.Yes || answer == Decision.Result.All)
                                {
                                    removeEBrepIds.Add(dBrepId);
                                }
                            }
                            var cIntData = SetComparativeEInterval(eBrep.BrepObjectId, eEdge, eInt, doc);
                            UpdateAdjacentEIntervals(cIntData, enhancedBreps, remainingBrepIds, doc);
                        }
                    }
                }
            }
        }

        if (removeEBrepIds.Count > 0)
        {
            var removeEBreps = enhancedBreps.Where(x => removeEBrepIds.Contains(x.BrepObjectId)).ToList();
            Utilities.WithdrawBrepsFromEBreps(enhancedBreps, removeEBreps);
        }
    }

    /// <summary>
    /// Example: an interval shared by A, B and C with A and B remaining becomes A→[B] on A and
    /// B→[A] on B, while C's matching interval is removed.
    /// </summary>
    public void UpdateAdjacentEIntervals(ComparativeEInterval cIntData, List<EBrep> enhancedBreps,
        List<Guid> remainingBrepIds, RhinoDoc doc)
    {
        GetAdjacentEIntervals(cIntData, enhancedBreps, doc, out var adjacentIntervals);
        foreach (var (aBrepId, aEEdge, oldEInterval) in adjacentIntervals)
        {
            var index = aEEdge.EIntervals.FindIndex(x => x.Equals(oldEInterval));
            if (remainingBrepIds.Contains(aBrepId))
            {
                var targets = remainingBrepIds.Where(x => x != aBrepId).ToList();
                aEEdge.EIntervals[index] = new EInterval(oldEInterval.I, targets);
            }
            else
            {
                aEEdge.EIntervals.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// The first entry is the interval itself, so it is updated together with its twins.
    /// </summary>
    private void GetAdjacentEIntervals(ComparativeEInterval cIntData, List<EBrep> enhancedBreps, RhinoDoc doc,
        out List<(Guid, EEdge, EInterval)> adjacentIntervals)
    {
        adjacentIntervals = new List<(Guid, EEdge, EInterval)>()
        {
            (cIntData.BrepObjectId, cIntData.eEdge, cIntData.eInt)
        };
        var brepIds = cIntData.allEBrepIds;

        foreach (var aEBrep in enhancedBreps.Where(x => cIntData.eInt.TargetBrepObjectIds.Contains(x.BrepObjectId)))
        {
            for (int iNbrEEdge = 0; iNbrEEdge < aEBrep.EEdges.Count; iNbrEEdge++)
            {
                var nbrEIntervals = aEBrep.EEdges[iNbrEEdge].EIntervals
                    .Where(x => x.TargetBrepObjectIds.Count == brepIds.Count - 1).ToList();
                for (int iNbrEInt = 0; iNbrEInt < nbrEIntervals.Count; iNbrEInt++)
                {
                    var nbrCintData = SetComparativeEInterval(aEBrep.BrepObjectId,
                        aEBrep.EEdges[iNbrEEdge], nbrEIntervals[iNbrEInt], doc);
                    if (IsAdjacent(cIntData, nbrCintData))
                    {
                        adjacentIntervals.Add((aEBrep.BrepObjectId, aEBrep.EEdges[iNbrEEdge], nbrEIntervals[iNbrEInt]));
                        // Setting both loop counters past their ends stops the search in this
                        // target brep after the first match; the outer foreach then continues with
                        // the next target brep.
                        iNbrEInt = nbrEIntervals.Count;
                        iNbrEEdge = aEBrep.EEdges.Count;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Two intervals are the same shared stretch when they involve the same set of breps and span
    /// the same end points.
    /// </summary>
    public bool IsAdjacent(ComparativeEInterval x, ComparativeEInterval y)
    {
        return x.allEBrepIds.SetEquals(y.allEBrepIds) && EdgeEndsCoincide(x.st, x.ed, y.st, y.ed);
    }

    /// <summary>
    /// The test ignores direction: each end of x only has to lie near either end of y. With
    /// tolerance 0.01, x from (0,0,0) to (1,0,0) and y from (1,0,0.005) to (0,0,0) give endDist
    /// 0.005 and stDist 0, so they coincide; a distance equal to the tolerance fails.
    /// </summary>
    public bool EdgeEndsCoincide(Point3d xStart, Point3d xEnd, Point3d yStart, Point3d yEnd)
    {
        double endDist = Math.Min(xEnd.DistanceTo(yEnd), xEnd.DistanceTo(yStart));
        double stDist = Math.Min(xStart.DistanceTo(yEnd), xStart.DistanceTo(yStart));

        if (endDist < ModelTolerance() && stDist < ModelTolerance())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Creation goes through the private subclass because the base constructor is protected.
    /// </summary>
    private ComparativeEInterval SetComparativeEInterval(Guid eBrepId, EEdge edge, EInterval eInterval, RhinoDoc doc)
    {
        return new ComparativeEIntervalInstance(eBrepId, edge, eInterval, doc);
    }

    public bool InspectEIntervals(List<EBrep> enhancedBreps, EIntervalType type, RhinoDoc doc)
    {
        var comparativeEIntervals = GetComparativeEInterval(doc, enhancedBreps, type);
        return Decision.InspectEIntervals(this, comparativeEIntervals, enhancedBreps, type, doc);
    }

    /// <summary>
    /// A stretch shared by several breps appears once per brep; only the first copy is kept, judged
    /// by IsAdjacent. EIntervalType.None returns intervals of every type.
    /// </summary>
    public List<ComparativeEInterval> GetComparativeEInterval(RhinoDoc doc, List<EBrep> enhancedBreps, EIntervalType type = EIntervalType.None)
    {
        var comparativeEIntervals = new List<ComparativeEInterval>();
        foreach (var eBrep in enhancedBreps)
        {
            foreach (var eEdge in eBrep.EEdges)
            {
                var eIntervals = type == EIntervalType.None ? eEdge.EIntervals.AsEnumerable() : eEdge.EIntervals.Where(x => x.Type() == type);
                foreach (var eInt in eIntervals)
                {
                    var data = SetComparativeEInterval(eBrep.BrepObjectId, eEdge, eInt, doc);
                    if (comparativeEIntervals.FindIndex(x => IsAdjacent(x, data)) == -1)
                    {
                        comparativeEIntervals.Add(data);
                    }
                }
            }
        }
        return comparativeEIntervals;
    }

    private class ComparativeEIntervalInstance : ComparativeEInterval
    {
        public ComparativeEIntervalInstance(Guid eBrepId, EEdge edge, EInterval eInterval, RhinoDoc doc) : base(eBrepId, edge, eInterval, doc)
        {
        }
    }

    /// <summary>
    /// Snapshot of an interval for comparison: its start, mid and end points on the edge curve, and
    /// the set of every brep in the group, owner included.
    /// </summary>
    public class ComparativeEInterval
    {
        public Guid BrepObjectId;
        public EInterval eInt;
        public Point3d st;
        public Point3d mid;
        public Point3d ed;
        public EEdge eEdge;
        public HashSet<Guid> allEBrepIds;

        protected ComparativeEInterval(Guid eBrepId, EEdge edge, EInterval eInterval, RhinoDoc doc)
        {
            BrepObjectId = eBrepId;
            eInt = eInterval;
            eEdge = edge;
            var edgeCurve = edge.Edge(doc).EdgeCurve;
            // Points are taken at the interval's bounds on the edge curve, so later edits to the
            // curve are not reflected here.
            st = edgeCurve.PointAt(eInterval.I.Min);
            mid = edgeCurve.PointAt(eInterval.I.Mid);
            ed = edgeCurve.PointAt(eInterval.I.Max);
            allEBrepIds = eInterval.TargetBrepObjectIds.ToHashSet();
            allEBrepIds.Add(eBrepId);

        }
    }

    /// <summary>
    /// Passes straight through to EdgeConformance, which holds the overlap logic.
    /// </summary>
    public void DetectOverlappingIntervals(Guid iBrepId, Curve curve,
        List<(EInterval, BrepEdge)> brepCurveConformingIntervals, RhinoDoc doc)
    {
        EdgeConf.DetectOverlappingIntervals(iBrepId, curve, brepCurveConformingIntervals, doc);
    }
}
