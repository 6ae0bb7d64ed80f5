/*
 * Assigns the selected surfaces to one floating potential and can then link that floating
 * potential to a dielectric. Run checks that floatings exist and gets the picked objects and
 * region ids from Utilities.SelectRegions. It highlights the accepted surfaces, asks for a
 * floating, clears the highlights and then calls Data.AssignRegionsToFloating. Only when that
 * assignment succeeds does a yes/no question lead to a dielectric prompt and
 * Data.AddFloatingToDielectric. The last ok value decides the reported result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using ZALVAREN;
using ZALVAREN.UI;
using ZALVARENPlugin;
using ZALVAREN.Extensions;

namespace ZALVAREN.Commands
{
    public class AssignToFloating : Command
    {
        public override string EnglishName => Name;
        public static string Name => "ZALVARENAssignToFloating";
        protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);
        protected override Result RunCommand(RhinoDoc doc, RunMode mode) => Run(doc, mode);

        public static Result Run(RhinoDoc doc, RunMode mode)
        {
            var zalvarenPlugin = ZALVARENPlugin.ZALVARENPlugin.Instance;

            // Checking first means no selection is requested when there is no floating to assign
            // to.
            if (zalvarenPlugin.Data.Floatings.Count == 0)
            {
                return Log.Error("There are no floatings defined");
            }

            List<ObjRef> objRefs = new();
            List<int> regionIds = new();
            List<ObjRef> objRefsValid = new();

            // objRefsValid is the subset of picked objects treated as accepted, and regionIds
            // holds the ids shown in the prompt and passed to the assignment.
            var rc = ZALVAREN.Utilities.SelectRegions("Select ZALVAREN surfaces to add to floating potential", zalvarenPlugin.Data.AnalysisData, out objRefs, out regionIds, out objRefsValid);
            if (!rc.ToBool()) return Log.Result(rc);

            foreach (var objRef in objRefsValid)
            {
                objRef.Object().Highlight(true);
            }

            // A count difference means some picked objects were not accepted; only the highlighted
            // ones are assigned.
            if (objRefsValid.Count != objRefs.Count)
            {
                Log.Warning("Only the highlighted surfaces are added to the electrode");
            }

            doc.Views.Redraw();

            int[] ids = zalvarenPlugin.Data.Floatings.Select(e => e.id).ToArray();
            string[] names = zalvarenPlugin.Data.Floatings.Select(e => e.name).ToArray();

            int option = 0;
            // The option index matches positions in ids and names, both built
            // from Floatings in the same order.
            rc = CommandLine.Option($"Add ZALVAREN surfaces {string.Join(", ", regionIds.ToArray())} to", names, 0, out option);
            // Highlights are cleared before the prompt result is checked, so both a cancel and a
            // success leave the view unhighlighted.
            foreach (var objRef in objRefsValid)
            {
                objRef.Object().Highlight(false);
            }

            doc.Views.Redraw();

            if (!rc.ToBool()) return Log.Result(rc);

            int id = ids[option];
            // The assignment uses the floating's id, not its list position; the position is only
            // used to log the same entry.
            bool ok = zalvarenPlugin.Data.AssignRegionsToFloating(id, regionIds);

            Log.Info($"Floating {zalvarenPlugin.Data.Floatings[option]}");

            if (ok)
            {
                bool isDielectric = true;
                rc = CommandLine.DialogYesNo("Is this floating potential part of a dielectric?", "Yes", "No", true, out isDielectric);
                // Cancelling here returns after the regions have already been assigned to the
                // floating.
                if (!rc.ToBool()) return Log.Result(rc);

                if (isDielectric)
                {
                    // ids and names are reused for dielectrics, while id keeps the chosen
                    // floating's id for the link call.
                    ids = zalvarenPlugin.Data.Dielectrics.Select(e => e.id).ToArray();
                    names = zalvarenPlugin.Data.Dielectrics.Select(e => e.name).ToArray();

                    option = 0;
                    rc = CommandLine.Option("Pick dielectric ", names, 0, out option);
                    if (!rc.ToBool()) return Log.Result(rc);

                    int dId = ids[option];
                    ok = zalvarenPlugin.Data.AddFloatingToDielectric(id, dId);

                    Log.Info($"Dielectric {names[option]} id={dId}");
                    rc = ok.ToResult();
                }
            }

            // The returned result is built from ok, so a failed assignment reports failure.
            return Log.Result(ok);
        }
    }
}
