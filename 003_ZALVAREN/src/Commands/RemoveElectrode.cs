/*
 * Removes one electrode, chosen by name, from the plugin data, but only while no region ids are
 * assigned to it, and then logs the electrodes that are left. An empty list returns Result.Nothing
 * without prompting; assigned regions or an exception from RemoveAt return Failure.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using ZALVAREN.Extensions;
using ZALVARENPlugin;
using ZALVAREN.UI;

namespace ZALVAREN.Commands
{
    /// <summary>
    /// Represents the <see cref="RemoveElectrode"/> command.
    /// </summary>
    public class RemoveElectrode : Command
    {
        /// <inheritdoc/>
        public override string EnglishName => Name;

        /// <summary>
        /// Gets the name of the command, which is "<see cref="RemoveElectrode"/>".
        /// </summary>
        public static string Name => "ZALVARENRemoveElectrode";

        /// <inheritdoc/>
        protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

        /// <inheritdoc/>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
               => Run(doc, mode);

        /// <summary>
        /// Perform the <see cref="RemoveElectrode"/> command.
        /// </summary>
        /// <param name="doc">Rhino document to set up.</param>
        /// <param name="mode">The <see cref="RunMode"/>.</param>
        public static Result Run(RhinoDoc doc, RunMode mode)
        {
            var plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;
            var list = plugin.Data.Electrodes;
            // Names follow list order, so the index from the prompt addresses both the name and
            // the electrode.
            var names = list.Select(obj => obj.name).ToArray();

            if (names.Count() <= 0)
            {
                Log.Info("No electrodes in the model.");
                return Result.Nothing;
            }

            // The prompt starts on the first name; a cancelled or failed prompt returns before
            // anything is checked or removed.
            var result = CommandLine.Option("Select electrode to remove", names, null, 0, out var index);
            if (!result.ToBool())
                return Log.Result(result);

            var removeName = names.ElementAt(index);

            // Any assigned region id blocks removal; the error lists the ids joined by commas,
            // such as 2,5 for two regions.
            var ids = plugin.Data.Electrodes[index].regionIds;
            if (ids.Count != 0)
            {
                Log.Error("Cannot remove electrode since it's still assigned to following regions: " + string.Join(",", ids));
                result = Result.Failure;
                return Log.Result(result);
            }

            // An exception from RemoveAt is logged with its message and turns into Failure instead
            // of leaving the command.
            try { plugin.Data.Electrodes.RemoveAt(index); result = Result.Success; }
            catch (Exception ex) { Log.Error(ex.Message); result = Result.Failure; }

            if (result == Result.Success)
            {
                // removeName was taken before the removal, so the name is still available once the
                // entry has left the list.
                Log.Info("Successfully removed electrode '" + removeName + "' from the model");
            }

            // The remaining electrodes are logged whether or not the removal succeeded.
            var remainingElectrodes = plugin.Data.Electrodes.Select(obj => obj.ToString()).ToList();
            if (remainingElectrodes.Count == 0)
            {
                Log.Info("No electrodes in the model");
            }
            else
            {
                Log.Info("Electrodes left in the model:");
                foreach (var item in remainingElectrodes)
                {
                    Log.Info("- " + item);
                }
            }

            return result;
        }
    }
}
