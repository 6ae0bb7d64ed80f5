/*
 * Removes the region ids of the selected surfaces from one or all of the electrodes that contain
 * them. Run gets region ids from Utilities.SelectRegions and keeps the electrodes that hold any of
 * them. It collects which selected ids those electrodes actually contain, for the prompt text. The
 * user then picks "All" or a single electrode, and each chosen electrode gets a rebuilt regionIds
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVAREN.AnalysisDataYaml;
using ZALVAREN.UI;
using ZALVARENPlugin;
using Rhino;
using Rhino.DocObjects;
using Rhino.Commands;
using ZALVAREN.Extensions;

namespace ZALVAREN.Commands
{
    public class RemoveFromElectrode : Command
    {
        public override string EnglishName => Name;
        public static string Name => "ZALVARENRemoveFromElectrode";
        protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);
        protected override Result RunCommand(RhinoDoc doc, RunMode mode) => Run(doc, mode);

        public static Result Run(RhinoDoc doc, RunMode mode)
        {
            var zalvarenPlugin = ZALVARENPlugin.ZALVARENPlugin.Instance;
            var analysisData = zalvarenPlugin.Data.AnalysisData;

            List<ObjRef> objRefs = new();
            List<int> regionIds = new();
            List<ObjRef> objRefsValid = new();

            var result = ZALVAREN.Utilities.SelectRegions("Select ZALVAREN surfaces to remove from an electrode", analysisData, out objRefs, out regionIds, out objRefsValid);
            if (!result.ToBool()) return Log.Result(result);
            // A hash set gives constant-time membership tests in the filters below and drops
            // duplicate ids.
            var regionIdsHash = new HashSet<int>(regionIds.ToArray());

            // Only electrodes sharing at least one selected id are listed, so every choice changes
            // something.
            var electrodes = zalvarenPlugin.Data.Electrodes.Where(e => e.regionIds.Any(ri => regionIdsHash.Contains(ri))).ToList();
            
            var electrodeIds = electrodes.Select(e => e.id).ToArray();
            var electrodeNames = electrodes.Select(e => e.name).ToArray();

            // An empty list means no electrode holds any selected id, so the command ends before
            // prompting.
            if (electrodeIds.Length == 0)
            {
                return Log.Error("Selected ZALVAREN surfaces are not part of an electrode");
            }

            // Used only for the prompt text: for example, selection {4,6} where only 6 belongs to
            // an electrode shows "6".
            var regionsIdsToRemove = new HashSet<int>();
            foreach (var electrode in electrodes)
            {
                foreach (int regionId in electrode.regionIds)
                {
                    if (regionIdsHash.Contains(regionId))
                    {
                        regionsIdsToRemove.Add(regionId);
                    }
                }
            }

            int option = 0;
            List<string> electrodeNamesAll = new List<string>();
            electrodeNamesAll.Add("All");
            electrodeNamesAll.AddRange(electrodeNames);
            // Index 0 is "All"; index k above 0 refers to electrodes[k-1].
            result = CommandLine.Option($"From which electrode to remove ZALVAREN surfaces {string.Join(", ", regionsIdsToRemove)}?", electrodeNamesAll.ToArray(), 0, out option);
            
            if (!result.ToBool()) return Log.Result(result);

            // The default covers every listed electrode; for example, choosing option 1 narrows
            // this to {0}.
            var optionsToProcess = Enumerable.Range(0, electrodeIds.Length).ToArray();
            if (option > 0)
            {
                optionsToProcess = new int[] { option - 1 };
            }

            foreach (var o in optionsToProcess)
            {
                Electrode el = electrodes[o];
                // regIds is the part of the selection this electrode holds.
                HashSet<int> regIds = el.regionIds.Where(ri => regionIdsHash.Contains(ri)).ToHashSet();
                // The list is replaced with a filtered copy that keeps the remaining ids in order
                // and drops every copy of a removed id.
                el.regionIds = el.regionIds.Where(ri => !regIds.Contains(ri)).ToList();
                Log.Info($"Electrode '{el}");
            }

            // The result returned is the prompt's result; the changes are made directly on the
            // electrode objects.
            return Log.Result(result);
        }
    }
}
