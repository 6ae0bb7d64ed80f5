/*
 * Rhino command that prints a heading and then the electrostatic model's materials and boundary
 * conditions, as formatted by the plugin data's ToString, and always returns success.
 */
using Rhino.Commands;
using Command = Rhino.Commands.Command;
using Result = Rhino.Commands.Result;

namespace ZALVAREN.Commands
{
  public class ListMaterial : Command
  {
    public override string EnglishName => Name;
    public static string Name => "ZALVARENListMaterial";
    protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      Log.Info($"Materials and boundary conditions for the electrostatic model in this document:");
      Log.Info(ZALVARENPlugin.ZALVARENPlugin.Instance.Data.ToString());
      return Result.Success;
    }
  }
}
