/*
 * Meshes every brep registered as an electrode, dielectric or floating potential at a mesh order
 * chosen on the command line. It then builds enhanced vertices and hands all meshes to the
 * plugin's mesh display conduit. If any mesh already exists, the user is asked whether to force a
 * remesh; otherwise remeshing is forced. The command stops on a cancelled prompt or failed
 * meshing, and otherwise logs face and vertex totals.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Input;
using ZALVAREN.Conduits;
using ZALVAREN.Extensions;
using ZALVAREN.UI;
using ZALVARENPlugin;
using Result = Rhino.Commands.Result;
using Color = System.Drawing.Color;


namespace ZALVAREN.Commands
{
  public class MeshAll : Command
  {
    public override string EnglishName => Name;
    public static string Name => "ZALVARENMeshAll";
    protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      return Run(doc, mode);
    }

    public static Result Run(RhinoDoc doc, RunMode mode)
    {
      ZALVARENPlugin.ZALVARENPlugin plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;
      Result rc;
      List<int> ZALVAREN_Groups;
      List<EBrep> enhancedBreps;
      rc = ZALVAREN.Utilities.GetAnalysisDataZALVARENGroups(doc, plugin.Data.AnalysisData, out ZALVAREN_Groups, out enhancedBreps);
      if (rc != Result.Success)
      {
        // Result.Nothing (no registered breps) is only reported and the command carries on; any
        // other failure ends it.
        if (rc == Result.Nothing)
          Log.Info($"There are no enhanced BReps defined in the analysis data (see"
            + $" '{ListMaterial.Name}'" + $", '{AddDielectric.Name}'" + $", '{AddElectrode.Name}'" + $", '{AddFloating.Name}')");
        else
          return Log.Result(rc);
      }
      else
      {
        Log.Info("Create mesh for all Breps defined as electrode, dielectric or floating potential. Groups: "
          + string.Join(",", ZALVAREN_Groups));
      }


      // Get mesh order
      List<EMeshParameters.MeshOrder> orderList = Enum.GetValues(typeof(EMeshParameters.MeshOrder)).Cast<EMeshParameters.MeshOrder>().ToList();
      // remove the first one which is for the explicit setting
      string[] meshOrderOptions = orderList.Where(e => e != default(EMeshParameters.MeshOrder)).Select(e => e.ToString()).ToArray();
      int meshOrderIndex = 0;
      // The options omit the enum's default member, so option index 0 is the enum's second member.
      rc = ZALVAREN.UI.CommandLine.Option("Set order of the mesh", meshOrderOptions, 0, out meshOrderIndex);
      if (!ZALVAREN.UI.Tools.ToBool(rc)) return Log.Result(rc);

      // Mapping the choice back by name rather than by index keeps it correct despite the dropped
      // member.
      EMeshParameters.MeshOrder meshOrder = orderList.Find(e => e.ToString() == meshOrderOptions[meshOrderIndex]);

      Log.Info($"Order of the mesh: {meshOrder}");

      // Check for existing mesh
      bool askRegenerateMesh = false;
      foreach (EBrep eBrep in enhancedBreps)
      {
        if (eBrep.EMesh.Mesh != null)
        {
          askRegenerateMesh = true;
          break;
        }
      }

      // Ask if re-create mesh
      bool forceRemesh = true; // Default
      if (askRegenerateMesh)
      {
        rc = ZALVAREN.UI.CommandLine.DialogYesNo("Force remesh of all breps?", "Yes", "No", true, out forceRemesh);
        if (!ZALVAREN.UI.Tools.ToBool(rc)) return Log.Result(rc);
      }


      Log.Prompt("Meshing...");
      // Meshing
      if (Meshing.MeshBreps(doc, enhancedBreps, meshOrder, forceRemesh) == false)
      {
        Log.Error("Not all breps have been meshed");
        return Log.Result(Result.Failure);
      }


      // Generate enhanced vertices
      Log.Prompt("Generate enhaced vertices...");

      Meshing.GenerateEnhancedVertices(doc, enhancedBreps);


      // Report
      int numFaces = 0;
      int numVertices = 0;
      // Zip stops at the shorter of the two lists. Topology vertices merge coincident vertices
      // within one mesh, but a vertex on an edge shared by two breps counts in both.
      foreach (var (I, eBrep) in ZALVAREN_Groups.Zip(enhancedBreps))
      {
        if (eBrep.EMesh.Mesh != null)
        {
          numFaces += eBrep.EMesh.Mesh.Faces.Count;
          numVertices += eBrep.EMesh.Mesh.TopologyVertices.Count;
        }
      }

      // Meshing complete
      var conduit = plugin.Data.Conduits[LabelType.MESH] as ZALVAREN.Conduits.Mesh;

      // Loop through all enhanced brep meshes
      List<Rhino.Geometry.Mesh> meshes = new List<Rhino.Geometry.Mesh>();
      List<Color> colors = new List<Color>();
      // Every mesh gets the same line thickness from the display settings, one entry per brep, so
      // the list lines up with meshes and colors.
      var thickness = Enumerable.Repeat(plugin.Data.Settings.display.meshLineThickness, enhancedBreps.Count).ToList();
      foreach (EBrep eBrep in enhancedBreps)
      {
        // This is the same region-id colour the baked meshes use, so conduit and baked copies
        // match.
        Color c = ZALVAREN.UI.Color.FromIntegerHSL(eBrep.RegionId);
        meshes.Add(eBrep.EMesh.Mesh);
        colors.Add(c);
      }

      conduit.SetMeshes(meshes, colors, thickness, DepthMode.Neutral);

      // Redraw view
      doc.Views.Redraw();

      Log.Info($"Mesh conduit: {plugin.Data.Conduits[LabelType.MESH].Enabled}, {plugin.Data.Conduits[LabelType.MESH].Objects.Count}");

      Log.Info($"Meshed {enhancedBreps.Count} breps with {numVertices} nodes and {numFaces} faces");
      // rc here is the result of the last prompt that passed the ToBool check.
      return Log.Result(rc);
    }
  }
}
