/*
 * Removes one dielectric material, chosen by name, from the plugin data, but only while no region
 * ids are assigned to it, and then lists the materials that remain. An empty list ends the command
 * with Result.Nothing before any prompt; assigned regions or an exception from RemoveAt end it
 * with Failure.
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
    /// Represents the <see cref="RemoveDielectric"/> command.
    /// </summary>
    public class RemoveDielectric : Command
    {
        /// <inheritdoc/>
        public override string EnglishName => Name;

        /// <summary>
        /// Gets the name of the command, which is "<see cref="RemoveDielectric"/>".
        /// </summary>
        public static string Name => "ZALVARENRemoveDielectric";

        /// <inheritdoc/>
        protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

        /// <inheritdoc/>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
               => Run(doc, mode);

        /// <summary>
        /// Perform the <see cref="RemoveDielectric"/> command.
        /// </summary>
        /// <param name="doc">Rhino document to set up.</param>
        /// <param name="mode">The <see cref="RunMode"/>.</param>
        public static Result Run(RhinoDoc doc, RunMode mode)
        {
            var plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;
            var list = plugin.Data.Dielectrics;
            // Names are built in list order, so the index from the prompt addresses both the name
            // and the material.
            var names = list.Select(obj => obj.name).ToArray();

            if (names.Count() <= 0)
            {
                Log.Info("No dielectric material in the model.");
                return Result.Nothing;
            }

            // The prompt starts on the first name; a cancelled or failed prompt returns before
            // anything is checked or removed.
            var result = CommandLine.Option("Select dielectrics material to remove", names, null, 0, out var index);
            if (!result.ToBool())
                return Log.Result(result);

            var removeName = names.ElementAt(index);

            // Any assigned region id blocks removal; the error lists the ids joined by commas,
            // such as 3,7 for two regions.
            var ids = plugin.Data.Dielectrics[index].regionIds;
            if (ids.Count != 0)
            {
                Log.Error("Cannot remove dielectric material since it's still assigned to following regions: " + string.Join(",", ids));
                result = Result.Failure;
                return Log.Result(result);
            }

            // An exception from RemoveAt is logged with its message and turns into Failure instead
            // of leaving the command.
            try { plugin.Data.Dielectrics.RemoveAt(index); result = Result.Success; }
            catch (Exception ex) { Log.Error(ex.Message); result = Result.Failure; }

            if (result == Result.Success)
            {
                // removeName was read before the removal, so the message still has the name after
                // the entry leaves the list.
                Log.Info("Successfully removed dielectric material '" + removeName + "' from the model");
            }

            // The remaining materials are logged whether or not the removal succeeded.
            var remainingDielectrics = plugin.Data.Dielectrics.Select(obj => obj.ToString()).ToList();
            if (remainingDielectrics.Count == 0)
            {
                Log.Info("No dielectric materials in the model");
            }
            else
            {
                Log.Info("Dielectric materials left in the model:");
                foreach (var item in remainingDielectrics)
                {
                    Log.Info("- " + item);
                }
            }

            return result;
        }
    }
}
