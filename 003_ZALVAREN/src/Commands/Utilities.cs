using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using ZALVAREN.Extensions;
using ZALVAREN.UI;
using ZALVARENPlugin;

namespace ZALVAREN.Commands
{
  /// <summary>
  /// Helpers shared by the commands that define ZALVAREN surfaces.
  /// </summary>
  public static class Utilities
  {
    /// <summary>
    /// Gives each brep a new region id, attaches ZALVAREN user data, then asks for a group name until a
    /// new group can be created.
    /// </summary>
    public static Result AddEnhancedBrepsToDoc(List<EBrep> enhancedBreps, GroupType type, RhinoDoc doc)
    {
      ZALVARENPlugin.ZALVARENPlugin plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;

      // Create a new region id for enhanced breps and add it to the analysis data
      foreach (EBrep eBrep in enhancedBreps)
      {
        eBrep.RegionId = plugin.Data.AnalysisData.CreateRegionId(eBrep);
      }

      // Attach userdata to the new Breps
      var rc = ZALVAREN.Utilities.AttachZALVARENUserDataToBreps(enhancedBreps, doc);
      if (!rc.ToBool()) return Log.Result(rc);

      var brepIds = enhancedBreps.Select(x => x.BrepObjectId).ToList();

      // Allow group to be created
      string group = type.ToString();
      int groupIndex = -1;
      while (groupIndex < 0)
      {
        rc = RhinoGet.GetString("Name of group ZALVAREN-", true, ref group);
        if (!rc.ToBool()) return Log.Result(rc);

        // The prefix is added after the prompt, so the user types only the suffix, e.g.
        // "Electrode" becomes "ZALVAREN-Electrode".
        group = "ZALVAREN-" + group.Trim();

        // Groups.Add returns a negative index when the name is taken, which keeps the loop asking;
        // cancelling the prompt is the only other way out.
        groupIndex = doc.Groups.Add(group, brepIds);
        if (groupIndex < 0)
        {
          Log.Info("'" + group + "' already exists. Choose a different name.");
          group = group.Substring("ZALVAREN-".Length);
        }
        else
        {
          Log.Info("Created group '" + group + "'");
          Group g = doc.Groups.FindIndex(groupIndex);
          foreach (RhinoObject ro in doc.Groups.GroupMembers(groupIndex))
          {
            // Members are tagged with the full group name so the group can be found from each
            // object later.
            ro.Attributes.SetUserString("ZALVAREN-Group", group);
            ro.CommitChanges();
          }
        }
        doc.Views.Redraw();
      }

      return rc;
    }
  }
}
