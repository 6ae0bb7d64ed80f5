/*
 * Turns one finished analysis result into a colored mesh object in the Rhino document. RunCommand
 * first checks that results exist and that the analysis task completed. It then asks the user
 * which result to bake, defaulting to the type chosen in the result settings, and reads that
 * result's values and the color range held by its AnalysisMesh conduit. Voltage, charge-in and
 * charge-out results are baked as one face-colored mesh per region, consuming the shared value
 * list in region order. Every other result is baked as a single vertex-colored mesh of the
 * evaluation grid. Each baked object gets user strings, a name, ZALVAREN user data and a layer
 * named after the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.DocObjects;

using ZALVAREN.Extensions;
using ZALVAREN.Conduits;
using ZALVARENPlugin;
using System.Drawing;
using System.Threading.Tasks;
using ZALVAREN.Post;
using ZALVAREN.ResultDataYaml;
using ZALVAREN.UserData;
using ZALVAREN.UI;
using Mesh = Rhino.Geometry.Mesh;

namespace ZALVAREN.Commands
{
  public class BakeResults : Command
  {
    public override string EnglishName => Name;
    public static string Name { get { return "ZALVARENBakeResults"; } }
    protected override string CommandContextHelpUrl { get { return ZALVAREN.Help.LocalHTML(Name); } }
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      ZALVARENPlugin.ZALVARENPlugin plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;
      GridData grid = plugin.Data.GridData;
      GridData eval = plugin.Data.EvalData;
      AnalysisData analysis = plugin.Data.AnalysisData;
      ResultData resultData = plugin.Data.ResultData;
      ZALVAREN.Settings.Results settings = plugin.Data.Settings.results;

      Results results = resultData.results;
      // The command cannot bake anything without a results object, field results and a grid. The
      // value returned by Log.Error becomes the command result.
      if (results == null || results.field == null || plugin.Data.GridData == null)
        return Log.Error("No ZALVAREN surface results found");

      // Only a task in the RanToCompletion state counts, so a running, faulted or canceled
      // analysis also stops the command.
      if (plugin.Data.AnalysisTask.Status() != TaskStatus.RanToCompletion)
        return Log.Error("Analysis did not finish. No results available.");

      // resultNames, resultTypes and values are indexed with the same resultIndex below, so entry
      // i of each list must describe the same result.
      var resultNames = ResultData.DataNames();
      var resultTypes = ResultData.DataTypes();
      var values = resultData.Data();


      // find visible result index
      int resultIndex = resultTypes.FindIndex((Post.ResultType e) => { return e == settings.resultType; });

      // let user choose which visible result to bake
      Result rc = CommandLine.Option("Which results do you want to bake to a colored mesh?",
        resultNames.ToArray(), resultIndex, out resultIndex);
      // A canceled or failed option prompt ends the command before any geometry is touched.
      if (!rc.ToBool()) return Log.Result(rc);

      // get list of colors
      var colors = UI.Color.Steps(settings.colorMin, settings.colorMax, settings.colorSteps).ToList();

      var conduits = plugin.Data.Conduits;
      List<AnalysisMesh> analysisMeshConduits = new (resultTypes.Count);
      // This list is built in resultTypes order so that resultIndex selects the matching conduit.
      // The `as` cast gives null for a conduit that is not an AnalysisMesh.
      foreach (var r in resultTypes) analysisMeshConduits.Add(conduits[r.LabelType()] as AnalysisMesh);

      var resultType = resultTypes[resultIndex];
      int dim = resultType.Dim();
      var resultValues = values[resultIndex];
      // The range is taken from the result's conduit rather than recomputed here, so baked colors
      // use the same limits as that conduit.
      var range = analysisMeshConduits[resultIndex].Range;
      Log.Info($"Bake {resultNames[resultIndex]}, {range}", "", RunMode.Scripted);
      if ((resultType == Post.ResultType.VOLTAGE) ||
          (resultType == Post.ResultType.CHARGEIN) ||
          (resultType == Post.ResultType.CHARGEOUT))
      {
        List<int> regionIds = analysis.GetRegionIds();

        double minResult, maxResult;
        // The overall minimum and maximum are computed once over all values and stored on every
        // region object as the "Overall" range.
        Post.Tools.MinMax(resultValues, resultValues.Count, dim, out minResult, out maxResult);

        // When the range is automatic, it is set from the full value list before any region is
        // colored.
        if (range.Auto)
          range.SetRange(resultValues,dim);

        // offset walks through resultValues, which hold values region after region in GetRegionIds
        // order. For example, regions with 10 and 6 faces take entries 0–9 and then 10–15.
        int offset = 0;
        foreach (var regionId in regionIds)
        {
          Log.Trace($"Bake surface {regionId}");
          // The filter keeps only grid elements whose GeomEntity equals this region id, so each
          // region becomes its own mesh.
          Mesh mesh = grid.Mesh(doc, (el) => { return el.GeomEntity == regionId; } );
          mesh.Compact();
          // Compact and CullUnused drop vertices left over from other regions. Unweld with an
          // angle of 0 then splits shared vertices so that every face can carry its own flat
          // color.
          mesh.Vertices.CullUnused();
          mesh.Unweld(0,false);

          // The number of values taken equals the face count, so the face order of this mesh must
          // follow the result order.
          var regionValues = resultValues.GetRange(offset, mesh.Faces.Count);
          offset += mesh.Faces.Count;

          double minRegion, maxRegion;
          Post.Tools.MinMax(regionValues, regionValues.Count, dim, out minRegion, out maxRegion);

          // Faces are colored against the visible range, not the region's own minimum and maximum,
          // so colors stay comparable across regions.
          Post.Tools.ColorizeMeshFaces(range.Min, range.Max,settings.colorMin,settings.colorMax, settings.colorSteps, regionValues, dim, ref mesh);

          Guid guid = doc.Objects.Add(mesh);
          RhinoObject o = doc.Objects.FindId(guid);
          // A failure here returns at once, and any region meshes already added stay in the
          // document.
          if (o == null) return Result.Failure;
          o.Attributes.SetUserString("ZALVAREN Result", resultNames[resultIndex]);
          o.Attributes.SetUserString("ZALVAREN Surface ID", regionId.ToString());
          o.Attributes.SetUserString("ZALVAREN Result Range Region",
            $"min: {minRegion}, max: {maxRegion}");
          o.Attributes.SetUserString("ZALVAREN Result Range Overall",
            $"min: {minResult}, max: {maxResult}");
          o.Attributes.SetUserString("ZALVAREN Result Range Visible",
            $"min: {range.Min}, max: {range.Max}");
          o.Attributes.Name = $"Result: {resultNames[resultIndex]} Surface: {regionId}";

          // Existing ZALVAREN user data is updated in place instead of being added twice.
          if(!o.UserData.HasZALVARENObject())
          {
            o.UserData.Add(new ZALVARENObject(){
                Type=ZALVARENObject.ObjectType.RESULT,
                Name=resultNames[resultIndex]});
          }
          else
          {
            ZALVARENObject vObj = o.UserData.ZALVARENObject();
            vObj.Type=ZALVARENObject.ObjectType.RESULT;
            vObj.Name=resultNames[resultIndex];
          }

          // add layer
          string name = "ZALVARENResults " + resultNames[resultIndex];

          // The layer is found by name, or created in black if missing. doc.Layers.Add returns -1
          // on failure, which leaves the object on its current layer.
          Layer layer = doc.Layers.FindName(name);
          int layerIndex = -1;

          if (layer == null)
          {
            layerIndex = doc.Layers.Add(name, System.Drawing.Color.Black);
            layer = doc.Layers.FindIndex(layerIndex);
          }
          else
          {
            layerIndex = layer.Index;
          }

          if (layerIndex > -1)
          {
            o.Attributes.LayerIndex = layerIndex;
          }

          // CommitChanges writes the edited attributes, name and layer back to the document
          // object.
          o.CommitChanges();
        }
      }
      else
      {
        // A null filter takes the whole evaluation grid, which gives one mesh for the result.
        Mesh mesh = eval.Mesh(doc, null);

        // Here values are mapped to vertex colors, so the evaluation mesh is not unwelded.
        Post.Tools.ColorizeMeshVertices(range.Min, range.Max, settings.colorMin, settings.colorMax, settings.colorSteps, resultValues, dim, ref mesh);

        Guid guid = doc.Objects.Add(mesh);
        RhinoObject o = doc.Objects.FindId(guid);
        // A failed add stops the command with a failure result, as in the surface branch above.
        if (o == null) return Result.Failure;
        o.Attributes.SetUserString("ZALVAREN Result", resultNames[resultIndex]);
        o.Attributes.SetUserString("ZALVAREN Evaluation", "domain");
        o.Attributes.Name = "Result: " + resultNames[resultIndex];

        // add layer
        string name = "ZALVARENResults " + resultNames[resultIndex];

        Layer layer = doc.Layers.FindName(name);
        int layerIndex = -1;

        if (layer == null)
        {
          layerIndex = doc.Layers.Add(name, System.Drawing.Color.Black);
        }
        else
        {
          layerIndex = layer.Index;
        }

        if (layerIndex > -1)
        {
          o.Attributes.LayerIndex = layerIndex;
        }

        ZALVARENObject voi =new ZALVARENObject(){
          Type=ZALVARENObject.ObjectType.RESULT,
          Name=resultNames[resultIndex]
        };
        // Unlike the surface branch, the user data is always written through
        // UserData<ZALVARENObject>.Set without a prior existence check.
        UserData<ZALVARENObject>.Set(o, voi);

        o.CommitChanges();
      }

      // One redraw after all objects are added shows the new meshes.
      doc.Views.Redraw();
      return Result.Success;
    }
  }
}
