/*
 * Registers a set of picked surfaces as one closed surface group of the electrostatic model. Run
 * turns the selection into enhanced breps through ConformEdges, using the edge conformance
 * settings kept in the plugin data, and classifies the set with GetEnhancedBrepGroupType. A
 * non-manifold set is pruned once automatically. After that the user is asked, brep by brep,
 * whether to drop breps whose edge intervals are not all interior, until the set classifies as
 * closed or a round drops nothing. Each remaining brep then gets an outward or inward orientation,
 * and the breps are added to the document only after every one of these steps succeeds.
 */
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ZALVAREN.Extensions;
using ZALVAREN.Label;
using ZALVAREN.UI;
using static ZALVAREN.Utilities;
using Color = System.Drawing.Color;
using static ZALVAREN.Commands.Utilities;

namespace ZALVAREN.Commands
{
    public class AddClosedGroup : Command
    {
        public override string EnglishName => Name;
        public static string Name => "ZALVARENAddClosedGroup";
        protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

        protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
            => Run(doc, mode);

        /// <summary>
        /// RunCommand only forwards here, and mode is not read in the body.
        /// </summary>
        public static Result Run(
            Rhino.RhinoDoc doc,
            RunMode mode)
        {
            Log.Info("Adding a closed domain as a surface group to the electrostatic model");
            Log.Debug(Name + ": detecting possible joining edges and provide conforming curves for the joining surfaces.");

            /* *****************************
             *     Get multiple surfaces
             * *****************************/
            Result result = GetMultipleSurfaces(out ObjRef[] addingSurfaces);
            // When ToBool rejects the selection result, the command returns it through Log.Result
            // before anything in the document changes.
            if (!UI.Tools.ToBool(result)) return Log.Result(result);

            // The settings object belongs to the shared plugin data, so defaults written here are
            // seen by every later command that reads the same data.
            var edgeConformance = ZALVARENPlugin.ZALVARENPlugin.Instance.Data.EdgeConformance;
            if (!edgeConformance.ParametersSet())
            {
                edgeConformance.SetDefaultEdgeConformance(doc);
            }

            Log.Debug($"ZALVAREN edge conformance: {edgeConformance}");
            var conform = new ConformEdges(edgeConformance);

            // Breps::= preprocessed input
            // There is a corresponding set of Breps with normalized edge parameterization
            // Note: Make sure breps are not joined yet since EdgeConformance..ConformEdges expects Brep face id as object index
            List<EBrep> enhancedBreps = new List<EBrep>();
            GroupType groupType;
            // If CreateEnhancedBreps throws, the out assignment on the next line is skipped,
            // enhancedBreps stays the empty list and the result becomes Failure, so the check
            // after the catch ends the command.
            try
            {
                result = conform.CreateEnhancedBreps(addingSurfaces, doc, out List<EBrep> adjustedEBreps);
                enhancedBreps = adjustedEBreps;
            }
            catch (Exception e)
            {
                Log.Error("Error creating enhanced breps: " + e.Message);
                result = Result.Failure;
            }

            if (!UI.Tools.ToBool(result)) return Log.Result(result);

            /**************************************
             * 1. A closed surface group case
             **************************************/

            groupType = GetEnhancedBrepGroupType(enhancedBreps);
            Log.Trace($"Input objects: {addingSurfaces.Length}, Enhanced breps: {enhancedBreps.Count}, type: {groupType.ToString()}");
            // Non-manifold edges are pruned automatically in a single pass and the set is
            // classified again; any problem left over goes to the interactive loop below.
            if (groupType == GroupType.NonManifold)
            {
                conform.RemoveBrepFromNonManifoldEEdge(enhancedBreps, doc);
                groupType = GetEnhancedBrepGroupType(enhancedBreps);
                Log.Trace($"RemoveBrepFromNonManifoldEEdge call results in Enhanced breps: {enhancedBreps.Count}, type: {groupType.ToString()}");
            }
            // Each round walks every brep, asks about the problematic ones, drops those accepted
            // and classifies again. The loop ends on a closed classification, and a round in which
            // nothing was dropped cancels the command, since repeating it would ask the same
            // questions again.
            while (groupType != GroupType.ClosedSurface)
            {
                var withdraw = new List<EBrep>();
                // Reset every round, so an All answer applies only to the breps that follow it in
                // the same round; from then on they are withdrawn without being asked.
                var onAll = Decision.Result.None;

                foreach (var brep in enhancedBreps)
                {
                    int intervalCount = brep.EIntervalNum();
                    int interiorCount = brep.InteriorEIntervalNum();

                    // A brep is problematic when some of its intervals are not interior; for
                    // example, 6 intervals with 5 interior gives 6 != 5, and the brep is flagged.
                    if (intervalCount != interiorCount)
                    {
                        string question = "This brep has edges not connected to exactly two surfaces. Shall it be removed from the domain?";

                        // visualize their problematic solid edges with resulting finding
                        foreach (var edge in brep.EEdges)
                        {
                            foreach (var interval in edge.EIntervals)
                            {
                                // An interval that is neither naked nor non-manifold still gets a
                                // marker, with empty text.
                                var findings = "";
                                if (!interval.IsInterior())
                                {
                                    if (interval.IsNaked()) findings = "naked";
                                    else if (interval.IsNonManifold()) findings = "non-manifold";
                                    // The marker sits on the edge curve at the middle of the
                                    // interval's parameter range; an interval from 2 to 4 is
                                    // marked at PointAt(3).
                                    Marker.Add(doc, edge.Edge(doc).EdgeCurve.PointAt(interval.I.Mid), Color.BlueViolet, findings);
                                }
                            }
                        }
                        doc.Views.Redraw();

                        // When every interval is naked, the brep shares no edge with any other
                        // brep, so the question text changes.
                        if (intervalCount == brep.NakedEIntervalNum())
                            question = "This brep is not connected to any other breb. Shall it be removed from the domain?";

                        if (onAll != Decision.Result.All)
                            onAll = Decision.RemoveBrep(brep.BrepObjectId, question, doc);

                        // Withdrawals are only collected here and applied after the foreach,
                        // because enhancedBreps cannot be changed while it is being enumerated.
                        if (onAll == Decision.Result.Yes || onAll == Decision.Result.All)
                        {
                            // delete problematic brep from enhancedBreps
                            withdraw.Add(brep);
                        }

                        // Deletes every object that Label.Tools.GetAllLabels returns before the
                        // next brep is handled.
                        List<Guid> ids = Label.Tools.GetAllLabels(doc);
                        doc.Objects.Delete(ids, true);
                        doc.Views.Redraw();
                    }

                }

                // Go down to the enhancedBreps selection by removing the withdrawals of this question-round
                WithdrawBrepsFromEBreps(enhancedBreps, withdraw);

                groupType = GetEnhancedBrepGroupType(enhancedBreps);
                Log.Trace($"Updates Enhanced breps: {enhancedBreps.Count}, type: {groupType.ToString()}");
                // Still open with nothing withdrawn means the user kept every problematic brep,
                // and another round would not change the classification.
                if (groupType != GroupType.ClosedSurface && withdraw.Count == 0)
                {
                    Log.Info("Canceled since the surfaces do not form a closed group. Please select again.");
                    return Result.Cancel;
                }
            }

            /**************************************
             * 2. Orientation query round
             **************************************/
            Log.Info("Set up orientation for closed surface");
            // Only these two choices are offered for a closed group.
            var acceptedOrientations = new List<EBrepOrientation>
                {
                    EBrepOrientation.Outward,
                    EBrepOrientation.Inward,
                };
            foreach (EBrep brep in enhancedBreps)
            {
                result = Orientation.SetOrientation("Set orientation (current: " + brep.orientation.ToString() + ")",
                    brep,
                    doc,
                    acceptedOrientations);
                // A cancelled or failed prompt on any brep stops the command before any brep is
                // added to the document.
                if (!result.ToBool())
                {
                    return Log.Result(result);
                }
            }

            /**************************************
             * 3. Add group to the model
             **************************************/

            result = AddEnhancedBrepsToDoc(enhancedBreps, groupType, doc);

            // The result of AddEnhancedBrepsToDoc is returned as is, without passing through
            // Log.Result.
            return result;
        }
    }
}
