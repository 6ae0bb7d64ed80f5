/*
 * Assigns the selected surfaces to one electrode and can then link that electrode to a dielectric.
 * Run first checks that electrodes exist and that the selection yields region ids. It highlights
 * the accepted surfaces, asks for an electrode and clears the highlights whatever the prompt
 * returned. If the prompt succeeded, it calls Data.AssignRegionsToElectrode. Only when that call
 * returns true does it ask a yes/no question and, on yes, prompt for a dielectric and call
 * Data.AddElectrodeToDielectric with the electrode id and the dielectric id.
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
    public class AssignToElectrode : Command
    {
        public override string EnglishName => Name;
        public static string Name => "ZALVARENAssignToElectrode";
        protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);
        protected override Result RunCommand(RhinoDoc doc, RunMode mode) => Run(doc, mode);

        public static Result Run(RhinoDoc doc, RunMode mode)
        {
            var zalvarenPlugin = ZALVARENPlugin.ZALVARENPlugin.Instance;

            if (zalvarenPlugin.Data.Electrodes.Count == 0)
            {
                return Log.Error("There are no electrodes defined");
            }

            List<ObjRef> objRefs = new();
            List<int> regionIds = new();
            List<ObjRef> objRefsValid = new();

            var rc = ZALVAREN.Utilities.SelectRegions("Select ZALVAREN surfaces to add to an electrode", zalvarenPlugin.Data.AnalysisData, out objRefs, out regionIds, out objRefsValid);
            if (!rc.ToBool()) return Log.Result(rc);
            // An empty id list ends the command before anything is highlighted or prompted.
            if (regionIds.Count() == 0)
            {
                return Log.Error("None of the selected surfaces are in a ZALVAREN group");
            }

            foreach (var objRef in objRefsValid)
            {
                objRef.Object().Highlight(true);
            }

            if (objRefsValid.Count != objRefs.Count)
            {
                Log.Warning("Only the highlighted surfaces are added to the electrode");
            }

            doc.Views.Redraw();

            // Both arrays follow the order of Electrodes, so the option index chosen by name
            // selects the matching id.
            int[] electrodeIds = zalvarenPlugin.Data.Electrodes.Select(e => e.id).ToArray();
            string[] electrodeNames = zalvarenPlugin.Data.Electrodes.Select(e => e.name).ToArray();

            int option = 0;
            // With region ids 3 and 7, for example, the prompt reads "Add ZALVAREN surfaces 3, 7
            // to".
            rc = CommandLine.Option($"Add ZALVAREN surfaces {string.Join(", ", regionIds.ToArray())} to", electrodeNames, 0, out option);
            // Highlights are removed right after the prompt and before its result is checked, so a
            // cancel leaves no surface highlighted.
            foreach (var objRef in objRefsValid)
            {
                objRef.Object().Highlight(false);
            }

            doc.Views.Redraw();

            if (!rc.ToBool()) return Log.Result(rc);

            int id = electrodeIds[option];
            bool ok = zalvarenPlugin.Data.AssignRegionsToElectrode(id, regionIds);

            Log.Info($"Electrode {zalvarenPlugin.Data.Electrodes[option]}");

            if (ok)
            {
                bool isDielectric = true;
                // Cancelling here returns at once, but the regions stay assigned to the electrode
                // because that call has already run.
                rc = CommandLine.DialogYesNo("Is this electrode part of a dielectric?", "Yes", "No", true, out isDielectric);
                if (!rc.ToBool()) return Log.Result(rc);

                if (isDielectric)
                {
                    // The electrode arrays are reused for the dielectric list, so from here they
                    // hold dielectric ids and names, while id still holds the chosen electrode's
                    // id.
                    electrodeIds = zalvarenPlugin.Data.Dielectrics.Select(e => e.id).ToArray();
                    electrodeNames = zalvarenPlugin.Data.Dielectrics.Select(e => e.name).ToArray();

                    option = 0;
                    rc = CommandLine.Option("Pick dielectric ", electrodeNames, 0, out option);
                    if (!rc.ToBool()) return Log.Result(rc);

                    int dId = electrodeIds[option];
                    // ok is overwritten with the link result, so the command reports the outcome
                    // of the last step it attempted.
                    ok = zalvarenPlugin.Data.AddElectrodeToDielectric(id, dId);

                    Log.Info($"Dielectric {electrodeNames[option]} id={dId}");
                }
            }

            rc = ok.ToResult();
            return Log.Result(ok);
        }

    }
}
