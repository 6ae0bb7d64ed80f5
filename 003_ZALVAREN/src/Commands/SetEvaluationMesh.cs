/*
 * Lets the user pick one or more meshes, joins them and stores a GridData built from the joined
 * mesh as plugin.Data.EvalData. That evaluation grid is what BakeResults and SetUpConduits color
 * for results that are not surface results. A new selection replaces the previous evaluation data.
 */
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using ZALVAREN.UI;
using ZALVAREN.Extensions;

namespace ZALVAREN.Commands
{
  public class SetEvaluationMesh : Command
  {
    public override string EnglishName => Name;
    public static string Name { get { return "ZALVARENSetEvaluationMesh"; } }
    protected override string CommandContextHelpUrl { get { return ZALVAREN.Help.LocalHTML(Name); } }
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      ZALVARENPlugin.ZALVARENPlugin plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;

      // Choose the objects.
      GetObject go = new GetObject();
      go.SetCommandPrompt("Select meshes that define domain evaluation points");
      go.GeometryFilter = Rhino.DocObjects.ObjectType.Mesh;
      go.AlreadySelectedObjectSelect = true;
      go.SubObjectSelect = false;
      go.GroupSelect = true;
      // GetMultiple(1, 0) requires at least one object and sets no upper limit.
      go.GetMultiple(1, 0);
      Result r = go.CommandResult();
      if (!r.ToBool()) return Log.Result(r);

      // Collect the selected meshes.
      var meshes = go.Objects()
          .Select(objRef => objRef.Mesh())
          .Where(mesh => mesh != null)
          .ToList();

      // Append copies each selected mesh into one new mesh, so the selected document objects are
      // left unchanged.
      Mesh joinedMesh = new Mesh();
      foreach (var mesh in meshes)
      {
          joinedMesh.Append(mesh);
      }

      GridData evalData = new GridData(doc, joinedMesh);
      plugin.Data.EvalData = evalData;

      Log.Info("Set evaluation mesh: " + evalData.Info(), "", RunMode.Scripted);

      // The selection result is returned, so a completed pick reports success.
      return Log.Result(r);
    }
  }
}
