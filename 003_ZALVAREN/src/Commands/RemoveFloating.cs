/*
 * Removes one floating conductor from the plugin data after the user picks it by name. A conductor
 * that is still assigned to regions is refused, and in every case where the picker succeeds the
 * conductors that remain are listed.
 */
using System;
using System.Linq;
using ZALVARENPlugin;
using static ZALVAREN.UI.CommandLine;

namespace ZALVAREN.Commands
{
    public class RemoveFloating : Rhino.Commands.Command
    {
        public override string EnglishName => Name;
        public static string Name => "ZALVARENRemoveFloating";
        protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
            => Run(doc, mode);

        public static Rhino.Commands.Result Run(
            Rhino.RhinoDoc doc,
            Rhino.Commands.RunMode mode)
        {
            var zalvaren = ZALVARENPlugin.ZALVARENPlugin.Instance;
            var floatingNames = zalvaren.Data.Floatings.Select(obj => obj.name).ToArray();
            // An empty model returns Nothing without showing the picker.
            if (floatingNames.Count() <= 0)
            {
                Log.Info("No floating conductors in the model.");
                return Rhino.Commands.Result.Nothing;
            }

            // The names come from Floatings in the same order, so iFloating indexes both the names
            // and the list.
            var result = Option(
                message: "Select floating conductor to remove",
                floatingNames,
                null,
                0,
                out int iFloating);
            // Any result other than Success is returned directly, without logging.
            if (result != Rhino.Commands.Result.Success)
            {
                return result;
            }

            var name = floatingNames.ElementAt(iFloating);
            var regionIds = zalvaren.Data.Floatings[iFloating].regionIds;
            // A conductor that is still referenced is kept; regionIds {3, 7} logs an error that
            // lists "3,7" and returns Failure.
            if (regionIds.Count != 0)
            {
                Log.Error("Cannot remove floating conductor since it's still assigned to following regions: " + string.Join(",", regionIds));
                result = Rhino.Commands.Result.Failure;
                return Log.Result(result);
            }

            // Remove
            try
            {
                // An exception from RemoveAt is logged and turned into Failure instead of escaping
                // the command.
                zalvaren.Data.Floatings.RemoveAt(iFloating);
                result = Rhino.Commands.Result.Success;
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                result = Rhino.Commands.Result.Failure;
            }

            // Log output
            if (result == Rhino.Commands.Result.Success)
            {
                Log.Info("Successfully removed floating conductor '" + name + "' from the model");
            }

            // The remaining conductors are listed after a failure as well, so the log then shows
            // the list unchanged.
            var remainingFloatings = zalvaren.Data.Floatings.Select(obj => obj.ToString()).ToList();
            if (remainingFloatings.Count == 0)
            {
                Log.Info("No floating conductors in the model");
            }
            else
            {
                Log.Info("Floating conductors left in the model:");
                foreach (var floating in remainingFloatings)
                {
                    Log.Info("- " + floating);
                }
            }

            return result;
        }
    }
}
