/*
 * Lets the user pick one floating conductor from the plugin data and edit its name and charge
 * through command-line options. Changed values are written back to the conductor afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVAREN.AnalysisDataYaml;
using ZALVAREN.Extensions;
using ZALVARENPlugin;
using static ZALVAREN.UI.CommandLine;
using static ZALVAREN.UI.Option;

namespace ZALVAREN.Commands
{
    public class EditFloating : Rhino.Commands.Command
    {
        public override string EnglishName => Name;
        public static string Name => "ZALVARENEditFloating";
        protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
            => Run(doc, mode);

        public static Rhino.Commands.Result Run(
            Rhino.RhinoDoc doc,
            Rhino.Commands.RunMode mode)
        {
            var floatings = ZALVARENPlugin.ZALVARENPlugin.Instance.Data.Floatings;
            var floatingNames = floatings.Select(e => e.name).ToList();
            // The names are built from floatings in the same order, so iFloating also indexes
            // floatings.
            var result = Option(
                "Which floating conductor do you want to edit?",
                floatingNames.ToArray(), 0, out int iFloating);
            if (!result.ToBool()) return Log.Result(result);

            var f = floatings[iFloating];
            var charge = new UI.Option("Charge", f.charge, "");
            var name = new UI.Option("Name", f.name, "");
            var options = new List<UI.Option>
            {
                name,
                charge,
            };

            // The options prompt repeats until it returns Cancel or Failure; ending the prompt is
            // how the user finishes, and the edited values are read from the option objects
            // afterwards.
            while (result != Rhino.Commands.Result.Cancel && result != Rhino.Commands.Result.Failure)
            {
                result = Options($"Edit floating contuctor with id={f.id}", options);
            }

            // The result starts as Nothing and becomes Success only when a field differs; keeping
            // the name and changing the charge from 0 to 1 gives Success.
            result = Rhino.Commands.Result.Nothing;
            if (f.name != name.String)
            {
                f.name = name.String;
                result = Rhino.Commands.Result.Success;
            }
            if (f.charge != charge.Double.CurrentValue)
            {
                f.charge = charge.Double.CurrentValue;
                result = Rhino.Commands.Result.Success;
            }
            if (result == Rhino.Commands.Result.Success)
            {
                Log.Info($"Floating conductor {f} edited.");
            }

            // An unchanged conductor returns Nothing through Log.Result and logs no edit.
            return Log.Result(result);
        }
    }
}
