/*
 * Adds the selected surfaces to one of the defined dielectrics and records an orientation for
 * each. Run stops at once if no dielectric exists. Otherwise it gets the picked objects and their
 * region ids from Utilities.SelectRegions and highlights the accepted ones. It then asks for a
 * dielectric by name, and after that for an orientation for each accepted surface. The highlights
 * are cleared before any exit that follows these prompts. Data.AssignRegionsToDielectric receives
 * the region ids, the chosen dielectric id and the orientation list only when every prompt
 * succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.DocObjects;
using Rhino.Geometry;
using ZALVAREN;
using ZALVAREN.Extensions;
using ZALVAREN.UI;
using ZALVARENPlugin;
using System.Linq.Expressions;
using ZALVAREN.AnalysisDataYaml;


namespace ZALVAREN.Commands
{
    public class AssignToDielectric : Command
    {
        /// <summary>
        /// EnglishName returns Name, so the command-line name and the help page lookup in
        /// CommandContextHelpUrl use the same string.
        /// </summary>
        public override string EnglishName => Name;
        public static string Name => "ZALVARENAssignToDielectric";
        protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);
        protected override Result RunCommand(RhinoDoc doc, RunMode mode) => Run(doc, mode);

        /// <summary>
        /// Run is public and static, so it can be called without a command instance; RunCommand
        /// only forwards to it.
        /// </summary>
        public static Result Run(RhinoDoc doc, RunMode mode)
        {
            var zalvarenPlugin = ZALVARENPlugin.ZALVARENPlugin.Instance;

            // Checking first means the user is never asked to select surfaces when there is
            // nothing to assign them to.
            if (zalvarenPlugin.Data.Dielectrics.Count == 0)
            {
                return Log.Error("There are no dielectrics defined");
            }

            List<ObjRef> objRefs = new();
            List<int> regionIds = new();
            List<ObjRef> objRefsValid = new();

            // objRefs receives everything picked, objRefsValid the subset the warning below treats
            // as the surfaces to add, and regionIds the ids shown in the prompts and passed to the
            // assignment.
            var rc = ZALVAREN.Utilities.SelectRegions("Select ZALVAREN surfaces to add to dielectric", zalvarenPlugin.Data.AnalysisData, out objRefs, out regionIds, out objRefsValid);
            if (!rc.ToBool()) return Log.Result(rc);

            foreach (var objRef in objRefsValid)
            {
                objRef.Object().Highlight(true);
            }

            // A count difference means some picked objects were not accepted; only the accepted
            // ones were highlighted above.
            if (objRefsValid.Count != objRefs.Count)
            {
                Log.Warning("Only the highlighted surfaces are added to the dielectric");
            }

            doc.Views.Redraw();

            // Ids and names are projected from the same list in the same order, so the index
            // chosen among the names picks the matching id.
            int[] dielectricIds = zalvarenPlugin.Data.Dielectrics.Select(d => d.id).ToArray();
            string[] dielectricNames = zalvarenPlugin.Data.Dielectrics.Select(d => d.name).ToArray();

            int option = 0;
            // A cancelled dielectric prompt skips the orientation prompts and ends the command
            // after the highlights are cleared.
            rc = CommandLine.Option($"Add ZALVAREN surfaces ({string.Join(", ", regionIds.ToArray())}) to dielectric", dielectricNames, 0, out option);

            // Each orientation prompt is given this list, which holds only Inward and Outward.
            List<EBrepOrientation> allowOrientations = new List<EBrepOrientation> { EBrepOrientation.Inward, EBrepOrientation.Outward };
            var orientations = new List<EBrepOrientation>();

            foreach (var objRef in objRefsValid)
            {
                if (!Tools.ToBool(rc)) break;
                // The brep's ZALVAREN user data carries the EBrep whose current orientation is
                // shown in the prompt text.
                var vBrep = objRef.Brep().UserData.ZALVARENBrep();
                var eBrep = vBrep.EBrep;

                var newOrientation = EBrepOrientation.Unknown;
                rc = Orientation.AskForOrientation($"Define surface orientation (current: {eBrep.orientation.ToString()})", eBrep, doc, allowOrientations, out newOrientation);

                // Cancelling any orientation prompt stops the whole command before anything is
                // assigned, after the highlights are cleared.
                if (!Tools.ToBool(rc)) break;
                // Orientations are collected in objRefsValid order, one per accepted surface, and
                // are passed in that order together with regionIds.
                orientations.Add(newOrientation);
            }

            foreach (var objRef in objRefsValid)
            {
                objRef.Object().Highlight(false);
            }

            doc.Views.Redraw();
            // If the dielectric prompt failed, the loop broke on its first pass, so rc still holds
            // that prompt's result and this return catches it.
            if (!Tools.ToBool(rc)) return Log.Result(rc);
            int id = dielectricIds[option];
            bool ok = zalvarenPlugin.Data.AssignRegionsToDielectric(id, regionIds, orientations);

            // Logs the dielectric at the chosen index through its string form.
            Log.Info($"Dielectric {zalvarenPlugin.Data.Dielectrics[option]}");
            return Log.Result(ok);
        }
    }
}
