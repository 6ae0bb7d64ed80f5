/*
 * Removes the region ids of the selected surfaces from one or all of the dielectrics that contain
 * them. Run gets region ids from Utilities.SelectRegions and keeps only the dielectrics that hold
 * at least one of them. It also collects which selected ids those dielectrics actually contain,
 * for the prompt text. The prompt offers "All" first, then the matching dielectrics. The chosen
 * entries have their regionIds and orientations lists rebuilt in place on the Dielectric objects.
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
    public class RemoveFromDielectric : Command
    {
        public override string EnglishName => Name;
        public static string Name => "ZALVARENRemoveFromDielectric";
        protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);
        protected override Result RunCommand(RhinoDoc doc, RunMode mode) => Run(doc, mode);

        public static Result Run(RhinoDoc doc, RunMode mode)
        {
            var zalvarenPlugin = ZALVARENPlugin.ZALVARENPlugin.Instance;
            var analysisData = zalvarenPlugin.Data.AnalysisData;

            List<ObjRef> objRefs = new();
            List<int> regionIds = new();
            List<ObjRef> objRefsValid = new();

            var result = ZALVAREN.Utilities.SelectRegions("Select ZALVAREN surfaces to remove from a dielectric", analysisData, out objRefs, out regionIds, out objRefsValid);
            if (!result.ToBool()) return Log.Result(result);
            // A hash set makes each membership test in the filters below a constant-time lookup
            // and ignores duplicate ids.
            var regionIdsHash = new HashSet<int>(regionIds.ToArray());

            // Only dielectrics sharing an id with the selection are listed, so no offered choice
            // would be left unchanged.
            var dielectrics = zalvarenPlugin.Data.Dielectrics.Where(e => e.regionIds.Any(ri => regionIdsHash.Contains(ri))).ToList();
            
            var dielectricIds = dielectrics.Select(e => e.id).ToArray();
            var dielectricNames = dielectrics.Select(e => e.name).ToArray();

            if (dielectricIds.Length == 0)
            {
                return Log.Error("Selected ZALVAREN surfaces are not part of a dielectric");
            }

            // This narrows the selection to ids some listed dielectric holds; for example,
            // selection {2,5,9} with dielectrics holding 2 and 9 gives {2,9}, which is used only
            // in the prompt text.
            var regionsIdsToRemove = new HashSet<int>();
            foreach (var dielectric in dielectrics)
            {
                foreach (int regionId in dielectric.regionIds)
                {
                    if (regionIdsHash.Contains(regionId))
                    {
                        regionsIdsToRemove.Add(regionId);
                    }
                }
            }

            int option = 0;
            List<string> dielectricNamesAll = new List<string>();
            dielectricNamesAll.Add("All");
            dielectricNamesAll.AddRange(dielectricNames);
            // Index 0 is "All"; any index k above 0 maps to dielectrics[k-1].
            result = CommandLine.Option($"From which dielectric to remove ZALVAREN surfaces {string.Join(", ", regionsIdsToRemove)}?", dielectricNamesAll.ToArray(), 0, out option);
            
            if (!result.ToBool()) return Log.Result(result);

            // By default every listed dielectric is processed; for example, option 2 narrows this
            // to {1}, the second dielectric.
            var optionsToProcess = Enumerable.Range(0, dielectricIds.Length).ToArray();
            if (option > 0)
            {
                optionsToProcess = new int[] { option - 1 };
            }

            foreach (var o in optionsToProcess)
            {
                Dielectric el = dielectrics[o];
                // regIds holds the selected ids this dielectric contains, the set both filters
                // below test against.
                HashSet<int> regIds = el.regionIds.Where(ri => regionIdsHash.Contains(ri)).ToHashSet();
                // Rebuilding the list keeps the remaining order and drops every copy of a removed
                // id, together with its orientation.
                el.orientations = el.orientations.Where((_, k) => !regIds.Contains(el.regionIds[k])).ToList();
                // regionIds must be replaced only after orientations, because the orientation
                // filter reads el.regionIds[k] and needs the unfiltered list for its indices to
                // line up.
                el.regionIds = el.regionIds.Where(ri => !regIds.Contains(ri)).ToList();
                Log.Info($"Dielectric '{el}");
            }

            // At this point result is the prompt's result; the removal itself changes the
            // dielectric objects directly and reports nothing.
            return Log.Result(result);
        }
    }
}
