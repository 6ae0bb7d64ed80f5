/*
 * Rhino command that asks whether surfaces are to be taken out of electrodes, dielectrics or
 * floatings and returns the result of the matching remove-from command's Run. Unlike the sibling
 * commands, it has no static Run of its own.
 */
using Rhino.Commands;
using Command = Rhino.Commands.Command;
using Result = Rhino.Commands.Result;
using ZALVAREN.Extensions;

namespace ZALVAREN.Commands
{
  public class RemoveFromMaterial : Command
  {
    public override string EnglishName => Name;
    public static string Name => "ZALVARENRemoveFromMaterial";
    protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      Log.Info("Removes ZALVAREN surfaces from electrodes, dielectrics or floatings");

      string[] options = { "Electrodes", "Dielectrics", "Floatings" };
      int index = 0;

      var rc = ZALVAREN.UI.CommandLine.Option("Where do you want to remove regions?", options, 0, out index);
      // Cancelling the choice ends the command with the prompt's own result.
      if (!rc.ToBool()) return Log.Result(rc);

      switch (index)
      {
      case 0:  // Electrodes
        return RemoveFromElectrode.Run(doc, mode);
      case 1:  // Dielectrics
        return RemoveFromDielectric.Run(doc, mode);
      case 2:  // Floatings
        return RemoveFromFloating.Run(doc, mode);
      // An index outside the three options yields Result.Nothing.
      default:
        return Log.Result(Result.Nothing);
      }
    }
  }
}
