/*
 * Rhino command that asks whether an electrode, a dielectric or a floating potential is to be
 * removed from the electrostatic model, then passes the document and run mode to the matching
 * remove command. RunCommand only forwards to the public static Run.
 */
using Rhino.Commands;
using Command = Rhino.Commands.Command;
using Result = Rhino.Commands.Result;
using ZALVAREN.Extensions;

namespace ZALVAREN.Commands
{
  public class Remove : Command
  {
    public override string EnglishName => Name;
    public static string Name => "ZALVARENRemoveMaterial";
    protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      return Run(doc, mode);
    }

    public static Result Run(Rhino.RhinoDoc doc, RunMode mode)
    {
      string[] options = { "Electrode", "Dielectric", "Floating" };
      int index = 0;

      var rc = ZALVAREN.UI.CommandLine.Option("Remove material/boundary condition from the electrostatic model", options, 0, out index);
      // A cancelled or failed prompt is logged and its result returned unchanged.
      if (!rc.ToBool()) return Log.Result(rc);

      switch (index)
      {
      case 0:  // Electrode
        // The sub-command's result is passed on.
        rc = RemoveElectrode.Run(doc, mode);
        break;
      case 1:  // Dielectric
        rc = RemoveDielectric.Run(doc, mode);
        break;
      case 2:  // Floatings
        rc = RemoveFloating.Run(doc, mode);
        break;
      // An index outside the three options is logged and reported as a failure.
      default:
        rc = Result.Failure;
        Log.Result(rc);
        break;
      }
      return rc;
    }
  }
}
