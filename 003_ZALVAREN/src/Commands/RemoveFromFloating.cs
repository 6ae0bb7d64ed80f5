/*
 * Removes the region ids of the selected surfaces from one or all of the floating potentials that
 * contain them. Run gets region ids from Utilities.SelectRegions and keeps the floatings that hold
 * any of them. It gathers which selected ids those floatings contain, to show in the prompt. The
 * user picks "All" or one floating, and each chosen floating's regionIds list is replaced with a
 * filtered copy.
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
    public class RemoveFromFloating : Command
    {
        public override string EnglishName => Name;
        public static string Name => "ZALVARENRemoveFromFloating";
        protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);
        protected override Result RunCommand(RhinoDoc doc, RunMode mode) => Run(doc, mode);

        public static Result Run(RhinoDoc doc, RunMode mode)
        {
            var zalvarenPlugin = ZALVARENPlugin.ZALVARENPlugin.Instance;
            var analysisData = zalvarenPlugin.Data.AnalysisData;

            List<ObjRef> objRefs = new();
            List<int> regionIds = new();
            List<ObjRef> objRefsValid = new();

            var result = ZALVAREN.Utilities.SelectRegions("Select ZALVAREN surfaces to remove from a floating potential", analysisData, out objRefs, out regionIds, out objRefsValid);
            if (!result.ToBool()) return Log.Result(result);
            // A hash set makes each membership test below a constant-time lookup and ignores
            // repeated ids.
            var regionIdsHash = new HashSet<int>(regionIds.ToArray());

            // Only floatings sharing at least one selected id are listed, so any choice removes
            // something.
            var floatings = zalvarenPlugin.Data.Floatings.Where(e => e.regionIds.Any(ri => regionIdsHash.Contains(ri))).ToList();
            
            var floatingIds = floatings.Select(e => e.id).ToArray();
            var floatingNames = floatings.Select(e => e.name).ToArray();

            // No matching floating means nothing can be removed, so the command ends before the
            // prompt.
            if (floatingIds.Length == 0)
            {
                return Log.Error("Selected ZALVAREN surfaces are not part of a floating potential");
            }

            // Used only in the prompt text: for example, selection {1,8} where floatings hold only
            // 8 shows "8".
            var regionsIdsToRemove = new HashSet<int>();
            foreach (var floating in floatings)
            {
                foreach (int regionId in floating.regionIds)
                {
                    if (regionIdsHash.Contains(regionId))
                    {
                        regionsIdsToRemove.Add(regionId);
                    }
                }
            }

            int option = 0;
            List<string> floatingNamesAll = new List<string>();
            floatingNamesAll.Add("All");
            floatingNamesAll.AddRange(floatingNames);
            // Index 0 is "All"; index k above 0 refers to floatings[k-1].
            result = CommandLine.Option($"From which floating potential to remove ZALVAREN surfaces {string.Join(", ", regionsIdsToRemove)}?", floatingNamesAll.ToArray(), 0, out option);
            
            if (!result.ToBool()) return Log.Result(result);

            // The default covers every listed floating; for example, option 3 narrows this to {2}.
            var optionsToProcess = Enumerable.Range(0, floatingIds.Length).ToArray();
            if (option > 0)
            {
                optionsToProcess = new int[] { option - 1 };
            }

            foreach (var o in optionsToProcess)
            {
                Floating el = floatings[o];
                // regIds is the part of the selection this floating holds.
                HashSet<int> regIds = el.regionIds.Where(ri => regionIdsHash.Contains(ri)).ToHashSet();
                // Filtering keeps the remaining ids in their order and drops every copy of a
                // removed id.
                el.regionIds = el.regionIds.Where(ri => !regIds.Contains(ri)).ToList();
                Log.Info($"Floating '{el}");
            }

            // The result returned is the prompt's result; the edits are made directly on the
            // floating objects.
            return Log.Result(result);
        }
    }
}
