/*
 * Lets the user choose an electrode by name and change its voltage and name through command-line
 * options, writing back only the fields that changed. The chosen electrode's values seed the
 * options, the options prompt runs until it is cancelled or fails, and the final result is Success
 * only when something was edited.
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
    /// Represents the <see cref="EditElectrode"/> command.
    /// </summary>
    public class EditElectrode : Command
    {
        /// <inheritdoc/>
        public override string EnglishName => Name;

        /// <summary>
        /// Gets the name of the command, which is "<see cref="EditElectrode"/>".
        /// </summary>
        public static string Name => "ZALVARENEditElectrode";

        /// <inheritdoc/>
        protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

        /// <inheritdoc/>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
               => Run(doc, mode);

        /// <summary>
        /// Perform the <see cref="EditElectrode"/> command.
        /// </summary>
        /// <param name="doc">Rhino document to set up.</param>
        /// <param name="mode">The <see cref="RunMode"/>.</param>
        public static Result Run(RhinoDoc doc, RunMode mode)
        {
            var data = ZALVARENPlugin.ZALVARENPlugin.Instance.Data;
            var list = data.Electrodes;

            // Names keep list order, so the index returned by the prompt addresses the same
            // electrode.
            var names = list.Select(e => e.name).ToList();

            int index = 0;
            var result = CommandLine.Option("Which electrode do you want to edit?", names.ToArray(), 0, out index);
            if (!result.ToBool())
                return Log.Result(result);

            var edit = list[index];

            var voltage = new Option("Voltage", edit.voltage, "");
            var name = new Option("Name", edit.name, "");
            var options = new List<Option>
            {
                name,
                voltage,
            };

            // Each pass shows the options again; only Cancel or Failure leave the loop, and typed
            // values stay in the Option objects for the comparison below.
            while (result != Result.Cancel && result != Result.Failure)
            {
                result = CommandLine.Options($"Edit electrode with id {edit.id}", options);
            }

            // Comparing against the original fields decides the result: any change makes it
            // Success and is logged, otherwise the Cancel or Failure that ended the loop is
            // returned and the electrode is not reported as edited.
            if (edit.name != name.String)
            {
                edit.name = name.String;
                result = Result.Success;
            }
            if (edit.voltage != voltage.Double.CurrentValue)
            {
                edit.voltage = voltage.Double.CurrentValue;
                result = Result.Success;
            }

            if (result == Result.Success)
            {
                Log.Info($"Electrode {edit} edited.");
            }

            return result;
        }
    }
}
