/*
 * Joins two registered ZALVAREN surface groups along their common edges by extending the edge
 * intervals of the breps on both sides. RunCommand collects the breps of both groups in
 * enhancedBreps, with brepsAllEdges holding each brep's edges at the same index. Group i occupies
 * the range that starts at firstBrepId[i] and has countBreps[i] entries, and breps of other groups
 * that the user accepts are appended after both ranges. The smaller group decides, through
 * Decision.SelectEIntervals, which edges get elongated. Each chosen edge receives new intervals
 * from GetEdgeCurveEIntervals and is checked for overlaps, and UpdateOtherGroupsBrep mirrors the
 * matching intervals onto the touched breps of the opposite group and of the appended groups
 * before the user data is attached.
 */
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVAREN.Extensions;
using ZALVAREN.UI;
using static ZALVAREN.Utilities;
using ConformEdges = ZALVAREN.ConformEdges;

namespace ZALVAREN.Commands
{
    public class JoinGroups : Command
    {
        public override string EnglishName => Name;
        public static string Name => "ZALVARENJoinGroups";
        protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

        /// <summary>
        /// All the logic runs inside RunCommand, and mode is not read.
        /// </summary>
        protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {

            Log.Info("Join two groups of surfaces along their common edges");
            Log.Debug(EnglishName + ": detecting possible joining edges and provide conforming curves for the joining surfaces.");

            /**************************************
             * 1. Preparations
             **************************************/
            Result result = Result.Nothing;
            var model = ZALVARENPlugin.ZALVARENPlugin.Instance;

            var enhancedBreps = new List<EBrep>();
            var brepsAllEdges = new List<List<BrepEdge>>();

            /* *****************************
             *    Get grouped surfaces
             * *****************************/

            // Select two surface groups and get their enhanced breps
            int nGroups = 2;
            // These hold the index layout of enhancedBreps; a first group of 3 breps and a second
            // of 2 give firstBrepId {0, 3} and countBreps {3, 2}.
            int[] firstBrepId = new int[nGroups], countBreps = new int[nGroups];
            List<string> prompts = new()
            {
                "Select first ZALVAREN group to join",
                "Select second ZALVAREN group to join"
            };

            // Registrated surfaces to abide for decision dialogues
            for (int i = 0; i < nGroups; i++)
            {
                var objRefs = new List<ObjRef>();
                var adjoiningSurfaces = new List<ObjRef>();
                var adjoiningSurfacesInGroup = new List<int>();

                // objRefs holds the breps that enter the list, while adjoiningSurfaces holds the
                // full pick; differing counts trigger the warning below.
                result = SelectRegions(
                prompts[i],
                model.Data.AnalysisData,
                out adjoiningSurfaces,
                out adjoiningSurfacesInGroup,
                out objRefs);
                if (!result.ToBool()) return Log.Result(result);

                // The command stops through Log.Error when the pick contains no grouped surface.
                if (adjoiningSurfacesInGroup.Count() == 0)
                    return Log.Error("None of the selected surfaces are in a ZALVAREN group");

                // Taken before this group's breps are appended, so it is the group's start index.
                firstBrepId[i] = enhancedBreps.Count();
                countBreps[i] = objRefs.Count();

                // enhancedBreps and brepsAllEdges are appended together so that the same index
                // refers to the same brep in both lists.
                foreach (ObjRef objRef in objRefs)
                {
                    objRef.Object().Highlight(true);
                    brepsAllEdges.Add(objRef.Brep().Edges.ToList());
                    enhancedBreps.Add(GetEBrep(doc, objRef.ObjectId));
                }
                if (objRefs.Count() != adjoiningSurfaces.Count())
                {
                    Log.Warning("Only the highlighted surfaces are added to the electrode");
                }
                doc.Views.Redraw();

                // Add to selection to be found by findId in InspectEIntervals together with other group
                // This has to happen after adding to enhancedBreps, since Get methods operate on selection.
                foreach (var surf in adjoiningSurfaces)
                {
                    doc.Objects.Select(surf, true);
                }
            }

            /* ********************
             *   Conform groups
             * ******************** */

            // Get edge conformance
            var edgeConformance = ZALVARENPlugin.ZALVARENPlugin.Instance.Data.EdgeConformance;
            if (!edgeConformance.ParametersSet())
            {
                edgeConformance.SetDefaultEdgeConformance(doc);
            }

            var conform = new ConformEdges(edgeConformance);

            // 1. Find GUIDS near most inner loop edges of closed group [from only!]

            // select group-edges to elongate if neccessary
            var elongateGroupEdgeIds = new List<List<int>>(enhancedBreps.Count());

            // all breps: which of its edges should elongate against which breps in the group
            for (int iBrep = 0; iBrep < enhancedBreps.Count(); iBrep++)
            {
                elongateGroupEdgeIds.Add(new List<int>());
            }

            // Picks the group with fewer breps, and the second group on a tie; counts {5, 3} and
            // {3, 3} both give 1, and {2, 4} gives 0.
            int smallGroup = countBreps[0] >= countBreps[1] ? 1 : 0;

            var closedEBreps = enhancedBreps.GetRange(firstBrepId[smallGroup], countBreps[smallGroup]);

            // The intervals chosen through the smaller group are grouped by brep, so each brep's
            // index is looked up once and its edge curve indices are deduplicated by the HashSet.
            foreach (var cComparativeEIntervals in from cComparativeEInterval in Decision.SelectEIntervals(conform, closedEBreps, doc)
                                                   group cComparativeEInterval by cComparativeEInterval.BrepObjectId into cGroup
                                                   select new { cGroup })
            {
                // which brep is not conformed yet
                int iBrepNotConformed = enhancedBreps.FindIndex(x => x.BrepObjectId == cComparativeEIntervals.cGroup.Key);
                HashSet<int> edgeCurveIdsNotConformed = new HashSet<int>(cComparativeEIntervals.cGroup.Select(x => x.eEdge.EdgeCurveIndex));
                // These values are later used as positions in that brep's EEdges.
                elongateGroupEdgeIds[iBrepNotConformed].AddRange(edgeCurveIdsNotConformed.ToList());
            }

            // Appended breps get no entry in elongateGroupEdgeIds; the loop below reads that list
            // only for breps of the two selected groups.
            AddBrepsFromNotSelectedZALVARENGroups(
                doc,
                enhancedBreps,
                brepsAllEdges,
                out int otherGroupsStart,
                out int otherGroupsCount);

            // Indices of the appended breps, offered as join candidates in both passes.
            var eIntervalBrepIds = new List<int>(Enumerable.Range(otherGroupsStart, otherGroupsCount));

            // Two passes: the edges of group 0 against group 1, then the edges of group 1 against
            // group 0, each time together with the appended breps.
            for (int iGroup = 0; iGroup < 2; iGroup++)
            {
                int jGroup = 1 - iGroup;

                var firstBrepIdGroup = Enumerable.Range(firstBrepId[iGroup], countBreps[iGroup]).ToList();
                var firstBrepIdOtherGroup = Enumerable.Range(firstBrepId[jGroup], countBreps[jGroup]).ToList();

                firstBrepIdOtherGroup.AddRange(eIntervalBrepIds);

                // All breps of not-conformed group
                foreach (int iBrep in firstBrepIdGroup)
                {
                    // A tuple of the brep index and the edge, passed to GetEdgeCurveEIntervals;
                    // its edge field is overwritten for each edge.
                    var idUnCon = (iBrep, standard: default(BrepEdge));
                    EBrep eBrep = enhancedBreps[iBrep];

                    // which edges in this brep have to be elongated
                    foreach (var iEdge in elongateGroupEdgeIds[iBrep])
                    {
                        EEdge eEdge = eBrep.EEdges[iEdge];
                        // matching the cuve
                        BrepEdge brepEdge = eEdge.Edge(doc);
                        idUnCon.standard = brepEdge;
                        // Finds intervals on this edge curve that match edges of the candidate
                        // breps, each paired with the edge it lies on.
                        List<(EInterval, BrepEdge)> intervalsWithEdgeCurve = conform.GetEdgeCurveEIntervals(idUnCon, firstBrepIdOtherGroup, enhancedBreps, brepsAllEdges, doc);

                        // collect brep ids
                        var idsJoinedBreps = new HashSet<Guid>(intervalsWithEdgeCurve.SelectMany(i => i.Item1.TargetBrepObjectIds));

                        // add unrelated intervals for duplicate detection in current edge
                        var otherIntervals = eEdge.EIntervals;
                        // The edge's existing intervals are added after the new ones, with the
                        // same edge, so the overlap detection compares old and new intervals
                        // together.
                        intervalsWithEdgeCurve.AddRange(otherIntervals.Select(it => (it, brepEdge)));
                        conform.DetectOverlappingIntervals(eBrep.BrepObjectId, brepEdge.EdgeCurve, intervalsWithEdgeCurve, doc);

                        List<EInterval> results = intervalsWithEdgeCurve.Select(i => i.Item1).ToList();
                        // The edge keeps whatever the combined list holds after the overlap
                        // detection.
                        eEdge.EIntervals = results;

                        // add result interval(s) for other group edges
                        UpdateOtherGroupsBrep(doc, enhancedBreps, brepsAllEdges, conform, idUnCon.Item1, idsJoinedBreps, firstBrepId[jGroup], countBreps[jGroup]);
                        // Mirrors the intervals onto the opposite group and onto the appended
                        // breps, limited to the breps the new intervals target.
                        UpdateOtherGroupsBrep(doc, enhancedBreps, brepsAllEdges, conform, idUnCon.Item1, idsJoinedBreps, otherGroupsStart, otherGroupsCount);

                    }
                }
            }

            // Save all changes to model - But: all objects are in selected-state!
            result = AttachZALVARENUserDataToBreps(enhancedBreps, doc);

            return Log.Result(result);
        }

        /// <summary>
        /// Collects every brep that an interval of the current breps targets and that is not in the
        /// list yet. After the user agrees, it appends that brep and its edges, and it returns
        /// where the appended range starts and how many breps it holds.
        /// </summary>
        void AddBrepsFromNotSelectedZALVARENGroups(
            Rhino.RhinoDoc doc,
            List<EBrep> enhancedBreps,
            List<List<BrepEdge>> brepsAllEdges,
            out int otherGroupsStart,
            out int otherGroupsCount)
        {
            var otherBrepsIds = new HashSet<Guid>();
            foreach (var brep in enhancedBreps)
            {
                foreach (var edge in brep.EEdges)
                {
                    // Gathers the target ids from every interval of every edge.
                    otherBrepsIds.UnionWith(edge.EIntervals.SelectMany(x => x.TargetBrepObjectIds).ToHashSet());
                }
            }
            // The breps already in the list are removed, so only outside breps remain.
            foreach (var brep in enhancedBreps)
            {
                otherBrepsIds.Remove(brep.BrepObjectId);
            }

            string question = "This brep is from another ZALVAREN group. Shall it be removed for this group join?";
            var onAllOtherBreps = Decision.Result.None;

            otherGroupsStart = enhancedBreps.Count();
            foreach (var id in otherBrepsIds)
            {

                // After an All answer, no further questions are asked and every remaining brep is
                // taken.
                if (onAllOtherBreps != Decision.Result.All)
                {
                    onAllOtherBreps = Decision.RemoveBrep(id, question, doc);
                }

                // A Yes or All answer appends the brep; a No answer skips it and the next brep is
                // asked again.
                if (onAllOtherBreps == Decision.Result.Yes || onAllOtherBreps == Decision.Result.All)
                {
                    EBrep enhancedBrep = GetEBrep(doc, id);
                    enhancedBreps.Add(enhancedBrep);
                    brepsAllEdges.Add(enhancedBrep.EEdges.Select(x => x.Edge(doc)).ToList());
                }
            }
            // With 7 breps before the loop and 2 accepted, otherGroupsStart is 7 and
            // otherGroupsCount is 2.
            otherGroupsCount = enhancedBreps.Count() - otherGroupsStart;
        }

        /// <summary>
        /// For each brep in the given index range that joinedBrepsIds names, matches every one of
        /// its edges against the single brep iBrep. New intervals are merged with the edge's own
        /// intervals and pass through overlap detection before they replace them.
        /// </summary>
        void UpdateOtherGroupsBrep(
            Rhino.RhinoDoc doc,
            List<EBrep> enhancedBreps,
            List<List<BrepEdge>> brepsAllEdges,
            ConformEdges conformEdges,
            int iBrep,
            HashSet<Guid> joinedBrepsIds,
            int groupStart,
            int groupCount)
        {
            // results are assigned to elongated groups
            var eBreps = enhancedBreps.GetRange(groupStart, groupCount).Where(x => joinedBrepsIds.Contains(x.BrepObjectId));
            // A tuple reused for every brep and edge, with both fields overwritten before each
            // query.
            var idBrep = (brepIndex: 0, edgeCurve: default(BrepEdge));
            // Single annotated edge list for GetEdgeCurveEIntervals
            var iBreps = new List<int> { iBrep };

            foreach (var jBrep in eBreps)
            {
                // eIntervals are assigned to elongating group
                idBrep.brepIndex = enhancedBreps.FindIndex(x => x.BrepObjectId == jBrep.BrepObjectId);

                foreach (var jEdge in jBrep.EEdges)
                {
                    BrepEdge brepEdge = jEdge.Edge(doc);
                    idBrep.edgeCurve = brepEdge;
                    var newIntervals =
                        conformEdges.GetEdgeCurveEIntervals(idBrep, iBreps, enhancedBreps, brepsAllEdges, doc);

                    // Edges that get no new interval keep their intervals unchanged.
                    if (newIntervals.Count() > 0)
                    {
                        var otherIntervals = jEdge.EIntervals;
                        // The existing intervals go after the new ones, as in the main loop, so
                        // the overlap detection sees both sets.
                        newIntervals.AddRange(otherIntervals.Select(it => (it, brepEdge)));
                        conformEdges.DetectOverlappingIntervals(
                            jBrep.BrepObjectId,
                            brepEdge.EdgeCurve,
                            newIntervals,
                            doc);

                        List<EInterval> results = newIntervals.Select(i => i.Item1).ToList();
                        jEdge.EIntervals = results;
                    }
                }
            }
        }
    }
}
