/*
 * Runs a repeating command-line prompt for result display. After each round it copies the choices
 * into the plugin's shared result settings, rebuilds a colored mesh for the selected result type,
 * updates that type's analysis-mesh conduit and the color bar, and redraws. The result types,
 * their names, their value lists and their analysis meshes are all looked up by one index, so the
 * lists from ResultData must stay in the same order. The loop ends when the prompt returns Cancel
 * or Failure.
 */
using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Commands;

using ZALVAREN.Conduits;
using ZALVAREN.Post;
using ZALVAREN.UI;
using ZALVAREN.Extensions;

using ZALVARENPlugin;

namespace ZALVAREN.Commands
{
    using Result = Rhino.Commands.Result;
    using ResultType = ZALVAREN.Post.ResultType;

    public class SettingsResults : Command
    {
        public override string EnglishName => Name;
        public static string Name
        {
            get { return "ZALVARENSettingsResults"; }
        }
        protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);
        /// <summary>
        /// The command body lives in the static Run, so other code can start the same prompt
        /// directly.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode) { return Run(doc, mode); }

        public static Result Run(RhinoDoc doc, RunMode mode)
        {
            var data = ZALVARENPlugin.ZALVARENPlugin.Instance.Data;
            var dataConduit = data.Conduits;
            var settings = ZALVARENPlugin.ZALVARENPlugin.Instance.Data.Settings.results;

            var resultData = ZALVARENPlugin.ZALVARENPlugin.Instance.Data.ResultData;
            var results = resultData.results;
            // The entry at values[i] belongs to the i-th result type, and it is later picked out
            // with the same index as the type list and the name list.
            List<List<double>> values = resultData.Data();
            List<string> names = ResultData.DataNames();

            var colorBar = dataConduit[LabelType.COLORBAR] as ColorBar;
            
            List<Option> options = new List<Option>();
            Option showResult = Option.OptionBool("Show results", settings.showResults);
            Option showColorBar = Option.OptionBool("Show color bar", settings.showColorBar);
            Option colorBarSize = Option.OptionList("Color bar size", new List<string>() { "Small", "Medium", "Large" }, (int)settings.colorBarSize);
            Option colorBarPosition = Option.OptionList("Color bar position", new List<string>() { "Top Left", "Top Right", "Bottom Left", "Bottom Right" }, (int)settings.colorBarPosition);

            List<string> dataLabel = ResultData.DataNames();
            List<ResultType> dataType = ResultData.DataTypes();
            int dataIndex = dataType.FindIndex(e => e == settings.resultType);
            Option resultTypeOption = Option.OptionList("Result type", dataLabel, dataIndex);
            // One conduit is added per result type, in type order, so analysisMeshes[dataIndex]
            // always belongs to dataType[dataIndex].
            List<AnalysisMesh> analysisMeshes = new List<AnalysisMesh>(dataLabel.Count);

            foreach (var item in dataType)
            {
                analysisMeshes.Add(dataConduit[item.LabelType()] as AnalysisMesh);
            }

            Option colorMin = Option.OptionColor("Color Min", settings.colorMin, "Color for the minimum value");
            Option colorMax = Option.OptionColor("Color Max", settings.colorMax, "Color for the maximum value");
            Option colorSteps = Option.OptionInt("Colorsteps", settings.colorSteps, 2, 50, "Number of colors for the results");
            // Min and Max only take effect when autorange is off, so they start disabled whenever
            // autorange is on.
            bool autoRangeInitial = settings.range.Auto;
            Option autoRange = Option.OptionBool("Autorange", autoRangeInitial);
            Option minimum = Option.OptionDouble("Min", settings.range.Min, "Minimal value");
            minimum.Enabled = !autoRangeInitial;
            Option maximum = Option.OptionDouble("Max", settings.range.Max, "Maximal value");
            maximum.Enabled = !autoRangeInitial;
            options.Add(showResult);
            options.Add(showColorBar);
            options.Add(colorBarSize);
            options.Add(colorBarPosition);
            options.Add(resultTypeOption);
            options.Add(colorMin);
            options.Add(colorMax);
            options.Add(autoRange);
            options.Add(minimum);
            options.Add(maximum);
            options.Add(colorSteps);

            Result res = Result.Nothing;
            // Each accepted round applies the options and prompts again. A Cancel result still
            // applies the current values once, and the loop condition then ends it.
            while (res != Result.Cancel && res != Result.Failure)
            {
                res = CommandLine.Options("Result options", options);
                if (res == Result.Failure)
                {
                    // On Failure the method returns before anything is applied.
                    return Log.Result(res);
                }

                settings.showResults = showResult.GetBool();
                settings.showColorBar = showColorBar.GetBool();

                settings.colorBarSize = (ColorBarSize)colorBarSize.GetListIndex();
                settings.colorBarPosition = (ColorBarPosition)colorBarPosition.GetListIndex();

                dataIndex = resultTypeOption.GetListIndex();

                var type = dataType[dataIndex];
                // The color bar is switched on here while it is configured, and further down it is
                // set to the user's show-color-bar choice.
                colorBar.Enabled = true;
                int dim = type.Dim();

                settings.resultType = type;

                settings.colorMin = colorMin.GetColor();
                settings.colorMax = colorMax.GetColor();

                settings.colorSteps = colorSteps.GetInt();

                // All analysis meshes are hidden first, so at most the selected one is visible
                // afterwards. The extrema and value flags come from settings that this prompt does
                // not edit.
                foreach (var item in analysisMeshes)
                {
                    item.Enabled = false;
                    item.EnabledExtrema = settings.showExtrema;
                    item.EnabledValues = settings.showResultValues;


                }
                var result = analysisMeshes[dataIndex];
                result.Range.Auto = autoRange.GetBool();
                // The range is computed from the selected values first. When autorange is off, the
                // user's Min and Max then overwrite it.
                result.Range.SetRange(values[dataIndex], dim);
                if (!autoRange.GetBool())
                {
                    result.Range.Min = minimum.GetDouble();
                    result.Range.Max = maximum.GetDouble();
                }

                var mesh = new Rhino.Geometry.Mesh();
                // Voltage and the two charge types color the faces of the grid mesh. All other
                // types color the vertices of the evaluation mesh.
                if (type == ResultType.VOLTAGE
                    || type == ResultType.CHARGEIN
                    || type == ResultType.CHARGEOUT)
                {
                    mesh = ZALVARENPlugin.ZALVARENPlugin.Instance.Data.GridData.Mesh(doc);
                    // An angle tolerance of zero unwelds every edge, so each face gets its own
                    // vertices and can take a single color without mixing with its neighbours.
                    mesh.Unweld(0.0, false);
                    Post.Tools.ColorizeMeshFaces(result.Range.Min, result.Range.Max, settings.colorMin, settings.colorMax, settings.colorSteps,
                        values[dataIndex], dim, ref mesh);
                }
                else
                {
                    mesh = ZALVARENPlugin.ZALVARENPlugin.Instance.Data.EvalData.Mesh(doc);
                    Post.Tools.ColorizeMeshVertices(result.Range.Min, result.Range.Max, settings.colorMin, settings.colorMax, settings.colorSteps,
                        values[dataIndex], dim, ref mesh);
                }
                result.SetMesh(mesh, type.Entity());


                // Min and Max are stored only for a manual range. When autorange is on, the
                // previously saved manual limits stay in the settings.
                settings.range.Auto = result.Range.Auto;
                if (!settings.range.Auto)
                {
                    settings.range.Min = result.Range.Min;
                    settings.range.Max = result.Range.Max;
                }

                result.Enabled = settings.showResults;

                Log.Trace($"Set color bar range {result.Range}");
                colorBar.Range = result.Range;
                colorBar.Marker = settings.marker;
                colorBar.Size = settings.colorBarSize;
                colorBar.Position = settings.colorBarPosition;
                colorBar.Description = names[dataIndex];
                colorBar.SetColors(settings.colorMin, settings.colorMax, settings.colorSteps);

                colorBar.Enabled = settings.showColorBar;

                // The enabled state for the next prompt round follows the autorange choice just
                // made.
                minimum.Enabled = !settings.range.Auto;
                maximum.Enabled = !settings.range.Auto;

                doc.Views.Redraw();

                Log.Info(settings.ToString(), "", RunMode.Scripted);
            }
            // This is reached only after a Cancel, which is logged and returned.
            return Log.Result(res);
        }


    }
}
