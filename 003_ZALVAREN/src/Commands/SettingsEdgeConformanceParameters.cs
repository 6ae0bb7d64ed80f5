/*
 * Runs a command-line prompt for editing the plugin's shared edge-conformance parameters. If those
 * parameters have not been set yet, they are first filled with defaults derived from the document.
 * A second instance, also set to defaults, supplies the default value shown in each prompt
 * description. Accepted values are written back to the shared instance in the same order the
 * options were added.
 */
using System.Collections.Generic;

using Rhino;
using Rhino.Commands;

using ZALVAREN.UI;

namespace ZALVAREN.Commands
{
    using Result = Rhino.Commands.Result;

    public class SettingsEdgeConformanceParameters : Command
    {
        public override string EnglishName => Name;
        public static string Name
        {
            get { return "ZALVARENSettingsEdgeConformanceParameters"; }
        }
        protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            EdgeConformance edgeConformance = ZALVARENPlugin.ZALVARENPlugin.Instance.Data.EdgeConformance;
            // Setting defaults first means the prompt always starts from a complete parameter set
            // instead of unset values.
            if (!edgeConformance.ParametersSet())
            {
                edgeConformance.SetDefaultEdgeConformance(doc);
            }
            // A separate instance supplies the defaults for the descriptions, so showing them
            // never overwrites the user's current values.
            EdgeConformance defaultEConf = new EdgeConformance();
            defaultEConf.SetDefaultEdgeConformance(doc);

            List<Option> options = new List<Option>();
            options.Add(new Option("Search tolerance", edgeConformance.ModelTolerance, $"Model search tolerance (default: {defaultEConf.ModelTolerance})"));
            options.Add(new Option("Join tolerance", edgeConformance.MaxDistance, $"Tolerance for closest point search (default: {defaultEConf.MaxDistance})"));
            options.Add(new Option("Reflection ratio", edgeConformance.MaxReflectionRatio, $"Max. reflection ratio (default: {defaultEConf.MaxReflectionRatio})"));
            // The three integer options are limited to the range 1 to 10; the others are unbounded
            // doubles.
            options.Add(new Option("Reflection limit", edgeConformance.ReflectionLimit, 1, 10, $"Reflection limit (default: {defaultEConf.ReflectionLimit})"));
            options.Add(new Option("Bisection level", edgeConformance.BisectionLevel, 1, 10, $"Bisection level (default: {defaultEConf.BisectionLevel})"));
            options.Add(new Option("Initial bisection level", edgeConformance.InitBisectionLevel, 1, 10, $"Initial bisection level (default: {defaultEConf.InitBisectionLevel})"));
            options.Add(new Option("Vertex tolerance", edgeConformance.VertexIntervalTolerance, $"Tolerance for enhanced vertices (default: {defaultEConf.VertexIntervalTolerance})"));

            var res = CommandLine.Options("Settings for enhanced edge construction (enter to continue)", options);

            // The values are written back for any result other than Failure, and this includes
            // Cancel.
            if (res != Result.Failure)
            {
                // The indices 0 to 6 and their casts follow the order of the Add calls above, so
                // reordering or inserting an option means changing this argument list too.
                edgeConformance.SetEdgeConformance(
                    (double)options[0].Value(), (double)options[1].Value(),
                    (double)options[2].Value(), (int)options[3].Value(),
                    (int)options[4].Value(), (int)options[5].Value(),
                    (double)options[6].Value());
            }


            // The prompt's result is passed back unchanged as the command result.
            return res;
        }

    }
}
