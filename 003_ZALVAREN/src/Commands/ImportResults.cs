/*
 * Brings a completed analysis into the document in three steps, and any unsuccessful step ends the
 * chain. Import waits for a still-running analysis, copies its results into ResultData and lets
 * ResultStatus judge the reported status. ExportFieldResults then stores each dielectric, floating
 * potential and electrode value as user strings on the model objects of its regions. SetUpConduits
 * builds a colored mesh for every result and loads it into the matching display conduit, leaving
 * all of them hidden. SetUpConduits is public, so the conduits can also be rebuilt without
 * importing again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;

using ZALVAREN.Extensions;
using ZALVARENPlugin;
using ZALVAREN.ResultDataYaml;
using System.Linq;
using ZALVAREN.Conduits;
using ZALVAREN.AnalysisDataYaml;
using Mesh = Rhino.Geometry.Mesh;

namespace ZALVAREN.Commands
{
  public class ImportResults : Command
  {
    public override string EnglishName => Name;
    public static string Name { get { return "ZALVARENImportResults"; } }
    protected override string CommandContextHelpUrl { get { return ZALVAREN.Help.LocalHTML(Name); } }
    protected override Result RunCommand(RhinoDoc doc, RunMode mode) { return Import(doc, mode); }

    public static Result Import(RhinoDoc doc, RunMode mode)
    {
      ZALVARENPlugin.ZALVARENPlugin plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;
      TaskStatus status = plugin.Data.AnalysisTask.Status();

      Result rc = Result.Nothing;

      // Only a running task is waited on; in any other state the results already held in
      // ResultData are used.
      if (status == TaskStatus.Running)
      {
        GetCancel gc = new GetCancel();
        gc.SetCommandPrompt("Waiting for the analysis to complete");
        gc.ProgressReporting = true;
        // GetCancel lets the user cancel while the wait shows progress. A canceled wait returns
        // before any results are written.
        rc = gc.Wait(plugin.Data.AnalysisTask.Task(), doc);
        if (!rc.ToBool()) return Log.Result(rc);

        // Results are copied from the task only after it has finished, so ResultData never holds
        // partial output.
        plugin.Data.AnalysisTask.WriteResults(plugin.Data.ResultData);
      }

      // The analysis status reported in the results decides whether import goes on.
      rc = ResultStatus.Message(plugin.Data.ResultData.results.info.status, RunMode.Interactive);
      if (!rc.ToBool()) return Log.Result(rc);

      rc = ExportFieldResults(doc, mode);
      if (!rc.ToBool()) return Log.Result(rc);

      rc = SetUpConduits(doc, mode);
      if (!rc.ToBool()) return Log.Result(rc);

      return Log.Result(rc);
    }

    static Result ExportFieldResults(RhinoDoc doc, RunMode mode)
    {
      ZALVARENPlugin.ZALVARENPlugin plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;
      Results results = plugin.Data.ResultData.results;
      AnalysisData analysisData = plugin.Data.AnalysisData;
      if (results == null || results.field == null)
        return Log.Error("No ZALVAREN analysis-results found");
      Field field = results.field;

      // The object ids and their region ids are only logged here, as a debug aid.
      List<Guid> brepObjectIds = analysisData.GetBrepObjectIds();
      Log.Debug("Guids: \n"+String.Join("\n",brepObjectIds));

      foreach (Guid id in brepObjectIds)
      {
        Log.Debug($"{id}: {analysisData.GetRegionId(id)}");
      }

      {
        // The dielectric, floating and electrode blocks follow one pattern. Each FieldResult keeps
        // ids, names, energy, charge and, except for dielectrics, voltage in parallel lists
        // indexed by i. Every region of one item gets the same values; for example, a dielectric
        // at index 2 with regions 5 and 7 writes energy[2] and charge[2] to both objects.
        var r = field.dielectrics;
        Log.Debug("Dielectrics: "+string.Join(", ", r.names));
        for (int i = 0; i < r.ids.Count; i++)
        {
          Dielectric el = analysisData.GetDielectric(r.ids[i]);
          Log.Debug($"Dielectric {el.id} '{el.name}'");
          foreach (int id in el.regionIds)
          {
            Guid guid = analysisData.GetObjectId(id);
            Log.Debug($"Region {id}: '{guid}'': W={r.energy[i]} Q={r.charge[i]}");
            // FindId returns null for a region whose object was deleted since the analysis; that
            // region is skipped.
            RhinoObject o = doc.Objects.FindId(guid);
            if (o == null) continue;
            // Each object that receives values is selected, so the selection shows which objects
            // received results.
            o.Select(true);
            o.Attributes.SetUserString("ZALVAREN Type", "Dielectric");
            o.Attributes.SetUserString("ZALVAREN ID", el.id.ToString());
            o.Attributes.SetUserString("ZALVAREN Name", el.name);
            o.Attributes.SetUserString("ZALVAREN RegionID", id.ToString());
            o.Attributes.SetUserString("ZALVAREN Energy", r.energy[i].ToString());
            o.Attributes.SetUserString("ZALVAREN Charge", r.charge[i].ToString());
            o.CommitChanges();
            doc.Views.Redraw();
          }
        }
      }
      {
        // Floating potentials add a voltage value to the dielectric set of values.
        FieldResult r = field.floatings;
        Log.Debug("Floating potentials: "+string.Join(", ", r.names));
        for (int i = 0; i < r.ids.Count; i++)
        {
          Floating fp = analysisData.GetFloating(r.ids[i]);
          Log.Debug($"Floating potential {fp.id} '{fp.name}'");
          foreach (int id in fp.regionIds)
          {
            Guid guid = analysisData.GetObjectId(id);
            Log.Debug($"Region {id}: '{guid}'': W={r.energy[i]} V={r.voltage[i]} Q={r.charge[i]}");
            RhinoObject o = doc.Objects.FindId(guid);
            if (o == null) continue;
            o.Select(true);
            o.Attributes.SetUserString("ZALVAREN Type", "Floating");
            o.Attributes.SetUserString("ZALVAREN ID", fp.id.ToString());
            o.Attributes.SetUserString("ZALVAREN Name", fp.name);
            o.Attributes.SetUserString("ZALVAREN RegionID", id.ToString());
            o.Attributes.SetUserString("ZALVAREN Energy", r.energy[i].ToString());
            o.Attributes.SetUserString("ZALVAREN Voltage", r.voltage[i].ToString());
            o.Attributes.SetUserString("ZALVAREN Charge", r.charge[i].ToString());
            o.CommitChanges();
            doc.Views.Redraw();
          }
        }
      }

      {
        // Electrodes store the same keys as floating potentials, with Type set to "Electrode".
        FieldResult r = field.electrodes;
        Log.Debug("Electrodes: "+string.Join(", ", r.names));
        for (int i = 0; i < r.ids.Count; i++)
        {
          Electrode el = analysisData.GetElectrode(r.ids[i]);
          Log.Debug($"Electrode {el.id} '{el.name}'");
          foreach (int id in el.regionIds)
          {
            Guid guid = analysisData.GetObjectId(id);
            Log.Debug($"Region {id}: '{guid}'': W={r.energy[i]} V={r.voltage[i]} Q={r.charge[i]}");
            RhinoObject o = doc.Objects.FindId(guid);
            if (o == null) continue;
            o.Select(true);
            o.Attributes.SetUserString("ZALVAREN Type", "Electrode");
            o.Attributes.SetUserString("ZALVAREN ID", el.id.ToString());
            o.Attributes.SetUserString("ZALVAREN Name", el.name);
            o.Attributes.SetUserString("ZALVAREN RegionID", id.ToString());
            o.Attributes.SetUserString("ZALVAREN Energy", r.energy[i].ToString());
            o.Attributes.SetUserString("ZALVAREN Voltage", r.voltage[i].ToString());
            o.Attributes.SetUserString("ZALVAREN Charge", r.charge[i].ToString());
            o.CommitChanges();
            doc.Views.Redraw();
          }
        }
      }

      // This message is logged only in scripted mode.
      Log.Info("Results exported to Rhino objects. See properties panel.", "", RunMode.Scripted);
      return Result.Success;
    }

    public static Result SetUpConduits(RhinoDoc doc, RunMode mode)
    {
      ZALVARENPlugin.ZALVARENPlugin plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;
      ResultData resultData = plugin.Data.ResultData;
      Results results = resultData.results;
      // The check for GridData is needed because surface results are drawn on the grid mesh.
      if (results == null || results.field == null || plugin.Data.GridData == null)
        return Log.Error("No ZALVAREN volume results found");

      ZALVAREN.Settings.Results sets = plugin.Data.Settings.results;
      var markerRelValues = sets.marker;

      var values = resultData.Data();
      var resultNames = ResultData.DataNames();
      var resultTypes = ResultData.DataTypes();

      // The color bar takes the color settings and marker values but starts disabled.
      ColorBar cBar = plugin.Data.Conduits[LabelType.COLORBAR] as ColorBar;
      cBar.SetColors(sets.colorMin, sets.colorMax, sets.colorSteps);
      cBar.Enabled = false;
      cBar.Marker = markerRelValues;

      // set analysis mesh conduits
      int i = 0;
      // Each pass handles one result, with i kept in step with values.
      foreach (var list in values)
      {
        Post.ResultType resultType = resultTypes[i];
        int dim = resultType.Dim();

        // A fresh range is built from this result's values and dimension, and it becomes the range
        // the conduit uses.
        Post.Range range = new(list, dim, true);
        Log.Debug($"Result {resultNames[i]} range={range}");

        // This empty mesh is replaced in both branches below.
        Mesh mesh = new Mesh();

        if ((resultType == Post.ResultType.VOLTAGE)||
            (resultType == Post.ResultType.CHARGEIN)||
            (resultType == Post.ResultType.CHARGEOUT))
        {
          // Surface results go onto the analysis grid, unwelded so that each face shows its own
          // color. Other results go onto the evaluation mesh with vertex colors.
          mesh = plugin.Data.GridData.Mesh(doc, null);
          mesh.Unweld(0,false);
          Post.Tools.ColorizeMeshFaces(range.Min, range.Max,
            sets.colorMin,
            sets.colorMax,
            sets.colorSteps, list, dim, ref mesh);
        }
        else
        {
          mesh = plugin.Data.EvalData.Mesh(doc, null);
          Post.Tools.ColorizeMeshVertices(range.Min, range.Max,
            sets.colorMin,
            sets.colorMax,
            sets.colorSteps, list, dim, ref mesh);
        }

        LabelType labelType = resultType.LabelType();

        // The conduit is chosen by the result's label type. It is null if that conduit is not an
        // AnalysisMesh.
        AnalysisMesh cond = plugin.Data.Conduits[labelType] as AnalysisMesh;
        cond.SetMesh(mesh,resultType.Entity());
        cond.Range = range;
        cond.EnabledWire = true;
        cond.EnabledValues = true;
        cond.EnabledColor = true;
        // Wire, values and color are switched on, but the conduit itself starts hidden.
        cond.Enabled = false;
        cond.SetValues(list);

        // i stays in step with the foreach over values so that resultTypes and resultNames index the
        // same result.
        i++;
      }

      return Result.Success;
    }
  }
}
