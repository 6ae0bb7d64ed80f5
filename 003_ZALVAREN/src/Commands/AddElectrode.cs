namespace ZALVAREN.Commands
{
    using Rhino;
    using Rhino.Commands;
    using Rhino.Input;
    using ZALVAREN.Extensions;

    /// <summary>
    /// Represents the <see cref="AddElectrode"/> command.
    /// </summary>
    public class AddElectrode : Command
    {
        /// <inheritdoc/>
        public override string EnglishName => Name;

        /// <summary>
        /// Gets the name of the command, which is "<see cref="AddElectrode"/>".
        /// </summary>
        public static string Name => "ZALVARENAddElectrode";

        /// <inheritdoc/>
        protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

        /// <inheritdoc/>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
               => Run(doc, mode);

        /// <summary>
        /// Perform the <see cref="AddElectrode"/> command.
        /// </summary>
        /// <param name="doc">Rhino document to set up.</param>
        /// <param name="mode">The <see cref="RunMode"/>.</param>
        public static Result Run(RhinoDoc doc, RunMode mode)
        {
            var plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;

            var helpName = "";
            Result result = Result.Nothing;
            var unique = false;
            // Loops until the name is unique or the prompt is cancelled, so a repeated name keeps
            // asking instead of aborting.
            while ((!unique && result.ToBool()) || result == Result.Nothing)
            {
                result = RhinoGet.GetString("Name of electrode to add", false, ref helpName);
                unique = plugin.Data.UniqueName(helpName);
                if (!unique)
                    Log.Info("'" + helpName + "' is already used. Please choose an unique name.");
            }
            // Cancelling the name prompt leaves the loop through a non-Nothing result and ends the
            // command here, before any ID is taken.
            if (!result.ToBool())
                return Log.Result(result);
            // The ID is requested only after a valid name is confirmed, so a cancelled command
            // does not consume an ID.
            var id = plugin.Data.NextID();
            unique = plugin.Data.UniqueName(helpName);
            // A voltage of 1.0 is offered as the default; accepting it with an empty input keeps
            // this value.
            var voltage = 1.0;
            result = RhinoGet.GetNumber("Voltage", true, ref voltage);
            if (!result.ToBool())
                return Log.Result(result);
            // AddElectrode reports success as a bool, which is converted to the command result
            // below.
            var valid = plugin.Data.AddElectrode(helpName, id, voltage);
            if (valid)
            {
                Log.Info("Successfully added electrode " + plugin.Data.AnalysisData.GetElectrode(id).ToString());
            }
            else
            {
                Log.Info("Adding '" + helpName + "' failed");
            }
            Log.Debug(plugin.Data.ToString());
            result = valid.ToResult();
            return result;
        }
    }
}
