/*
 * Rhino command that asks whether selected ZALVAREN surfaces go to electrodes, dielectrics or
 * floatings and returns the result of the matching assign command's Run. RunCommand only forwards
 * to the static Run.
 */
using Rhino.Commands;
using Command = Rhino.Commands.Command;
using Result = Rhino.Commands.Result;
using ZALVAREN.Extensions;

namespace ZALVAREN.Commands
{
  public class AssignToMaterial : Command
  {
    public override string EnglishName => Name;
    public static string Name => "ZALVARENAssignToMaterial";
    protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      return Run(doc, mode);
    }

    public static Result Run(Rhino.RhinoDoc doc, RunMode mode)
    {
      Log.Info("Assigns ZALVAREN surfaces to electrodes, dielectrics or floatings");

      string[] options = { "Electrodes", "Dielectrics", "Floatings" };
      int index = 0;

      var rc = ZALVAREN.UI.CommandLine.Option("Where do you want to assign the regions?", options, 0, out index);
      // Cancelling the choice ends the command with the prompt's own result.
      if (!rc.ToBool()) return Log.Result(rc);

      switch (index)
      {
      case 0:  // Electrodes
        return AssignToElectrode.Run(doc, mode);
      case 1:  // Dielectrics
        return AssignToDielectric.Run(doc, mode);
      case 2:  // Floatings
        return AssignToFloating.Run(doc, mode);
      // An index outside the three options yields Result.Nothing rather than a failure.
      default:
        return Log.Result(Result.Nothing);
      }
    }
  }
}
