// Stand-in for RhinoCommon's Rhino.Commands (Command, Result, RunMode): the base class of a plug-in's commands.
namespace Rhino.Commands
{
    public enum Result
    {
        Success = 0,
        Cancel = 1,
        Nothing = 2,
        Failure = 3,
    }

    public enum RunMode
    {
        Interactive = 0,
        Scripted = 1,
    }

    public abstract class Command
    {
        public abstract string EnglishName { get; }

        protected virtual string CommandContextHelpUrl => string.Empty;

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        /// <summary>Runs the command typed on the host's command line.</summary>
        internal Result Execute(RhinoDoc doc, RunMode mode) => RunCommand(doc, mode);
    }
}
