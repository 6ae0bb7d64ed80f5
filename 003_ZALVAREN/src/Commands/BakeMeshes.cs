/*
 * Lets the user pick ZALVAREN surfaces and writes a copy of each stored mesh into the document,
 * coloured by region id, on an output layer named after the surface's own layer. The new object
 * ids are collected while baking. After a yes/no prompt, all of them can then be put into one new
 * group named after the selected region ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using ZALVAREN.Extensions;
using ZALVARENPlugin;
using ZALVAREN.UI;

namespace ZALVAREN.Commands
{
  /// <summary>
  /// Adds copies of the meshes of selected ZALVAREN surfaces to the document, one layer per source
  /// layer, optionally grouped.
  /// </summary>
  public class BakeMeshes : Rhino.Commands.Command
  {
    public override string EnglishName => Name;
    public static string Name => "ZALVARENBakeMeshes";
    protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      return Run(doc, mode);
    }

    public static Result Run(RhinoDoc doc, RunMode mode)
    {
      ZALVARENPlugin.ZALVARENPlugin plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;

      List<ObjRef> zalvarenObjrefs = new List<ObjRef>();
      List<int> selectedZalvarenRegionsId = new List<int>();
      List<ObjRef> selectedBreps = new List<ObjRef>();

      // Besides the picked brep references, SelectRegions returns the region ids of the selection,
      // which later name the joined layer and the group.
      var rc = ZALVAREN.Utilities.SelectRegions("Select ZALVAREN surfaces", plugin.Data.AnalysisData, out zalvarenObjrefs, out selectedZalvarenRegionsId, out selectedBreps);
      if (!rc.ToBool()) return Log.Result(rc);

      if (selectedBreps.Count == 0)
        return Log.Error("No ZALVAREN entities selected");

      var ids = new List<Guid>();

      foreach (var objRef in selectedBreps)
      {
        // Grab the enhancedBrep from Brep UserData
        EBrep ebrep = objRef.Brep().UserData.ZALVARENBrep().EBrep;
        // The brep object is looked up only to read its layer for the output layer name.
        RhinoObject brepObj = doc.Objects.Find(ebrep.BrepObjectId);

        // Surfaces that were never meshed are reported and skipped, so ids can hold fewer entries
        // than the selection.
        if (ebrep.EMesh.Mesh == null)
        {
          Log.Error($"ZALVAREN surface {ebrep.RegionId} does not contain a mesh");
          continue;
        }

        var mesh = ebrep.EMesh.Mesh;


        // Get color and apply it
        var c = ZALVAREN.UI.Color.FromIntegerHSL(ebrep.RegionId);
        mesh.SetColor(c);

        // Attributes
        ObjectAttributes meshAttributes = new ObjectAttributes();

        // Layer
        string meshLayer = "ZALVARENMesh " + doc.Layers.FindIndex(brepObj.Attributes.LayerIndex).Name;
        Log.Info("Create mesh in layer '" + meshLayer + "'");
        meshAttributes = ZALVAREN.Utilities.GetOutputLayerAttributes(doc, meshLayer);

        // Attributes
        meshAttributes.ColorSource = ObjectColorSource.ColorFromObject;

        // The region id is appended with a trailing space: an existing value '3 ' becomes '3 5 '
        // for region 5, and a null old value concatenates as empty, giving '5 '.
        var oldZALVARENMeshID = meshAttributes.GetUserString("ZALVAREN Surface ID");
        meshAttributes.SetUserString("ZALVAREN Surface ID", oldZALVARENMeshID + ebrep.RegionId.ToString() + " ");

        meshAttributes.ColorSource = ObjectColorSource.ColorFromObject;
        meshAttributes.Name = $"Region {ebrep.RegionId} ";

        // Bake to doc
        ids.Add(doc.Objects.AddMesh(mesh, meshAttributes));
        doc.Views.Redraw();
      }

      doc.Views.Redraw();

      bool groupSelection = false;

      rc = ZALVAREN.UI.CommandLine.DialogYesNo("Do you want to join the mesh objects to a group?", "Yes", "No", groupSelection, out groupSelection);

      if (!rc.ToBool()) return Log.Result(rc);

      // Create group for joined meshes
      if (groupSelection && ids.Count > 0)
      {
        // Layer
        string meshLayer = "ZALVARENMesh Joined Regions " + string.Join(" ", selectedZalvarenRegionsId);
        Log.Info("Create mesh in layer '" + meshLayer + "'");
        ObjectAttributes meshAttributes = new ObjectAttributes();


        meshAttributes = ZALVAREN.Utilities.GetOutputLayerAttributes(doc, meshLayer);

        // Attributes
        meshAttributes.ColorSource = ObjectColorSource.ColorFromObject;
        meshAttributes.SetUserString("ZALVAREN RegionID", string.Join(" ", selectedZalvarenRegionsId));
        meshAttributes.Name = $"Regions {string.Join(" ", selectedZalvarenRegionsId)}";

        doc.Views.Redraw();

        // Create the group
        int groupIndex = doc.Groups.Add($"ZALVARENMeshes {string.Join(" ", selectedZalvarenRegionsId)}");

        // Now, add the objects to the group.
        foreach (Guid id in ids)
          doc.Groups.AddToGroup(groupIndex, id);
      }

      return Result.Success;
    }
  }
}
