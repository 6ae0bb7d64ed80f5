using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;

using ZALVAREN.Extensions;
using ZALVAREN.UserData;
using ZALVAREN.UI;

namespace ZALVAREN.Commands
{
  /// <summary>
  /// Clears plugin data, deletes every object carrying ZALVAREN user data, and strips brep user data
  /// from what remains.
  /// </summary>
  public class Reset : Command
  {
    public override string EnglishName => Name;
    public static string Name { get { return "ZALVARENReset"; } }
    protected override string CommandContextHelpUrl { get { return ZALVAREN.Help.LocalHTML(Name); } }
    protected override Result RunCommand(RhinoDoc doc, RunMode mode) { return Run(doc, mode); }
    public static Result Run(RhinoDoc doc, RunMode mode)
    {
      bool confirmed = true;
      // confirmed stays true when the dialog does not set it, so a reset goes ahead by default.
      CommandLine.DialogYesNo("Do you really want to reset ZALVAREN plugin data?", "yes", "no", true, out confirmed);

      if(!confirmed)
        return Result.Cancel;

      Log.Info("Reset ZALVAREN plugin data");

      // delete the analysis
      ZALVARENPlugin.ZALVARENPlugin.Instance.Reset();

      doc.Views.Redraw();

      // remove all analysis-meshes from document
      List<Guid> id_list = new List<Guid>();
      foreach (RhinoObject o in doc.Objects)
      {
        var zalvarenObject = UserData<ZALVARENObject>.Get(o);
        if(zalvarenObject != null)
          id_list.Add(o.Id);
      }
      // Ids are gathered first because objects are deleted only after the enumeration of the table
      // has finished.
      doc.Objects.Delete(id_list, quiet: true);
      doc.Views.Redraw();

      // remove brep user data from all objects
      foreach (RhinoObject o in doc.Objects)
      {
        o.Geometry.UserData.Remove(o.Geometry.UserData.ZALVARENBrep());
        // Removal of the user data only takes effect once the change is committed.
        o.CommitChanges();
      }
      doc.Views.Redraw();

      return Result.Success;
    }
  }
}
