/*
 * Lets the user pick one dielectric material from the plugin data by name and change its name and
 * relative permittivity on the command line. The chosen material's current values seed two
 * options, the options prompt repeats until it is cancelled or fails, and only fields that differ
 * afterwards are written back, which also decides the returned result.
 */
namespace ZALVAREN.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Rhino;
    using Rhino.Commands;
    using ZALVAREN.AnalysisDataYaml;
    using ZALVAREN.Extensions;
    using ZALVAREN.UI;

    /// <summary>
    /// Represents the <see cref="EditDielectric"/> command.
    /// </summary>
    public class EditDielectric : Command
    {
        /// <inheritdoc/>
        public override string EnglishName => Name;

        /// <summary>
        /// Gets the name of the command, which is "<see cref="EditDielectric"/>".
        /// </summary>
        public static string Name => "ZALVARENEditDielectric";

        /// <inheritdoc/>
        protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

        /// <inheritdoc/>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
               => Run(doc, mode);

        /// <summary>
        /// Perform the <see cref="EditDielectric"/> command.
        /// </summary>
        /// <param name="doc">Rhino document to set up.</param>
        /// <param name="mode">The <see cref="RunMode"/>.</param>
        public static Result Run(RhinoDoc doc, RunMode mode)
        {
            var data = ZALVARENPlugin.ZALVARENPlugin.Instance.Data;
            var list = data.Dielectrics;

            // Names are built in list order, so the index returned by the prompt addresses the
            // same material in the list.
            var names = list.Select(e => e.name).ToList();

            // The prompt starts on the first name; any result that is not a success ends the
            // command before anything is read from the list.
            var result = CommandLine.Option("Which dielectric material do you want to edit?", names.ToArray(), 0, out int index);
            if (!result.ToBool())
                return Log.Result(result);

            var dielectric = list[index];

            var nameOption = new Option("Name", dielectric.name, "");
            var epsOption = new Option("Relative permittivity eps_r", dielectric.epsR, "");
            var options = new List<Option>
            {
                nameOption,
                epsOption,
            };

            // CommandLine.Options is shown again after every answer, and the loop ends only on
            // Cancel or Failure; values typed in the meantime stay in the Option objects.
            while (result != Result.Cancel && result != Result.Failure)
            {
                result = CommandLine.Options($"Edit dielectric material with id {dielectric.id}", options);
            }

            // Edits are applied after the loop whichever of the two results ended it; any
            // differing field turns the result into Success, otherwise the Cancel or Failure from
            // the loop is returned and nothing is logged.
            if (dielectric.name != nameOption.String)
            {
                dielectric.name = nameOption.String;
                result = Result.Success;
            }
            if (dielectric.epsR != epsOption.Double.CurrentValue)
            {
                dielectric.epsR = epsOption.Double.CurrentValue;
                result = Result.Success;
            }

            if (result == Result.Success)
            {
                Log.Info($"Dielectric material {dielectric} edited.");
            }

            return result;

        }
    }
}
