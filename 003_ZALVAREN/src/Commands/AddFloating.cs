using Rhino;
using Rhino.Commands;
using Rhino.Input;
using ZALVAREN.Extensions;
using ZALVARENPlugin;

namespace ZALVAREN.Commands
{
    /// <summary>
    /// Represents the <see cref="AddFloating"/> command.
    /// </summary>
    public class AddFloating : Command
    {
        /// <inheritdoc/>
        public override string EnglishName => Name;

        /// <summary>
        /// Gets the name of the command, which is "<see cref="AddFloating"/>".
        /// </summary>
        public static string Name => "ZALVARENAddFloating";

        /// <inheritdoc/>
        protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

        /// <inheritdoc/>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
               => Run(doc, mode);

        /// <summary>
        /// Perform the <see cref="AddFloating"/> command.
        /// </summary>
        /// <param name="doc">Rhino document to set up.</param>
        /// <param name="mode">The <see cref="RunMode"/>.</param>
        public static Result Run(RhinoDoc doc, RunMode mode)
        {
            var plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;

            var helpName = "";
            Result result = Result.Nothing;
            var unique = false;
            // The name prompt repeats until the name is unique or the prompt is cancelled, so a
            // duplicate name asks again.
            while ((!unique && result.ToBool()) || result == Result.Nothing)
            {
                result = RhinoGet.GetString("Name of floating conductor to add", false, ref helpName);
                unique = plugin.Data.UniqueName(helpName);
                if (!unique)
                    Log.Info("'" + helpName + "' is already used. Please choose an unique name.");
            }
            // A cancelled name prompt ends the command here, before an ID is allocated.
            if (!result.ToBool())
                return Log.Result(result);
            // The ID is taken only after the name is accepted, so an aborted command never uses up
            // an ID.
            var id = plugin.Data.NextID();
            unique = plugin.Data.UniqueName(helpName);
            // The charge defaults to 0, so accepting the prompt without input creates an uncharged
            // conductor.
            double charge = 0;
            result = RhinoGet.GetNumber("Charge", true, ref charge);
            if (!result.ToBool())
                return Log.Result(result);
            // The add reports a bool, which becomes the command result; a rejected add logs a
            // message and returns a non-success result.
            var valid = plugin.Data.AddFloating(helpName, id, charge);
            if (valid)
            {
                Log.Info("Successfully added floating conductor " + plugin.Data.AnalysisData.GetFloating(id).ToString());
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
