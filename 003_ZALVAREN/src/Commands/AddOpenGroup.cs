/*
 * Registers connected, open surfaces as one open surface group of the electrostatic model.
 * Selection, edge conformance defaults and creation of the enhanced breps follow the same steps as
 * the closed-group command. Pruning differs: breps with non-manifold edges and isolated breps are
 * removed first, and then ConformEdges.InspectEIntervals is run on the interior intervals, again
 * and again, until GetEnhancedBrepGroupType reports an open surface. No orientation is asked, and
 * the surviving breps go straight to AddEnhancedBrepsToDoc.
 */
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using ZALVAREN.Extensions;
using ZALVAREN.UI;
using static ZALVAREN.Utilities;
using static ZALVAREN.Commands.Utilities;

namespace ZALVAREN.Commands
{
    public class AddOpenGroup : Command
    {
        public override string EnglishName => Name;
        public static string Name => "ZALVARENAddOpenGroup";
        protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

        protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
            => Run(doc, mode);

        public static Result Run(
            Rhino.RhinoDoc doc,
            RunMode mode)
        {
            Log.Info("Register connected, open surfaces to the electrostatic model");
            Log.Debug(Name + ": detecting possible joining edges and provide conforming curves for the joining surfaces.");

            /* *****************************
             *     Get multiple surfaces
             * *****************************/
            Result result = GetMultipleSurfaces(out ObjRef[] addingSurfaces);
            // A rejected selection ends the command before any brep is built.
            if (!UI.Tools.ToBool(result)) return Log.Result(result);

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
            // An exception while building the breps is logged as Failure and leaves enhancedBreps
            // empty, and the check after the catch then returns.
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
             * 1. A (closed) surface group case
             **************************************/

            conform.RemoveBrepWithNonManifoldEEdge(enhancedBreps, doc);

            // after this call, enhanced breps could be empty
            Decision.RemoveIsolatedEBreps(enhancedBreps, doc);

            // Classification happens only after both automatic prunings, so the loop starts from
            // the reduced set.
            groupType = GetEnhancedBrepGroupType(enhancedBreps);
            Log.Trace($"Input objects: {addingSurfaces.Length}, Enhanced breps: {enhancedBreps.Count}, type: {groupType.ToString()}");

            // The loop leaves either through an open classification or through the Cancel return
            // below.
            while (groupType != GroupType.OpenSurface)
            {
                // When the inspection returns true, isolated breps are removed again, because the
                // inspection can leave some breps without neighbours; any other outcome ends the
                // command.
                if (conform.InspectEIntervals(enhancedBreps, EIntervalType.Interior, doc))
                {
                    Decision.RemoveIsolatedEBreps(enhancedBreps, doc);
                }
                else
                {
                    // Keep workflow active by returning Cancel
                    return Result.Cancel;
                }
                groupType = GetEnhancedBrepGroupType(enhancedBreps);
            }

            /**************************************
             * 4. Add group to the model
             **************************************/

            result = AddEnhancedBrepsToDoc(enhancedBreps, groupType, doc);

            // The result of AddEnhancedBrepsToDoc is returned without passing through Log.Result.
            return result;
        }
    }
}
