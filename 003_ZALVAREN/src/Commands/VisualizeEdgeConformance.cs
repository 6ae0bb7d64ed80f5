using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Rhino;
using Rhino.Commands;
using ZALVAREN.Conduits;
using ZALVAREN.Extensions;
using ZALVAREN.Label;
using ZALVAREN.UI;
using ZALVARENPlugin;
using Rhino.Geometry;
using static ZALVAREN.Extensions.MeshFace;


namespace ZALVAREN.Commands
{
  /// <summary>
  /// Command that places a cyan marker at the midpoint of every edge interval, one marker per
  /// target brep, labelled with the master and slave region ids.
  /// </summary>
  public class VisualizeEdgeConformance : Command
  {
    public override string EnglishName => Name;
    public static string Name => "ZALVARENVisualizeEdgeConformance";
    protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      ZALVARENPlugin.ZALVARENPlugin plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;
      AnalysisData analysisData = plugin.Data.AnalysisData;

      // ZALVAREN surface
      Result rc;
      List<int> ZALVAREN_Groups;
      List<EBrep> enhancedBreps;
      rc = ZALVAREN.Utilities.GetAnalysisDataZALVARENGroups(doc, plugin.Data.AnalysisData, out ZALVAREN_Groups, out enhancedBreps);
      if (rc != Result.Success)
      {
        // Result.Nothing (no ZALVAREN surfaces) is only reported and the command carries on with
        // whatever list came back; any other failure ends the command here.
        if (rc == Result.Nothing)
          Log.Info($"There are no ZALVAREN surfaces defined in the model data (see"
            + $" '{ListMaterial.Name}'" + $", '{AddDielectric.Name}'" + $", '{AddElectrode.Name}'" + $", '{AddFloating.Name}')");
        else
          return Log.Result(rc);
      }

      // Add to active layer or differen one?
      var layerAttributes = ZALVAREN.Utilities.GetOutputLayerAttributes(doc, "ZALVARENEdgeConformance");
      int zalvarenLabelTextLayer = layerAttributes.LayerIndex;

      Log.Prompt("Creating edge conformance labels...");

      // Loop through all enhanced breps
      foreach (EBrep enhancedBrep in enhancedBreps)
      {
        Guid masterBrepGuid = enhancedBrep.BrepObjectId;
        // Position of this brep in the enhanced brep list, used only for the debug output.
        int masterBrepIndex = enhancedBreps.FindIndex(x => x.BrepObjectId == masterBrepGuid);
        int masterSurface = analysisData.GetRegionId(enhancedBrep);

        Log.Debug($"Brep: {masterBrepIndex}");

        // Set before the edges and incremented after all intervals of each, so the "Slave edge"
        // line shows the edge's position within the master brep, not an index on the slave.
        int edgeIndex = 0;
        // First interval of each edge determines all the remaining ones
        foreach (EEdge eedge in enhancedBrep.EEdges)
        {
          Curve edgeCurve = eedge.Edge(doc).EdgeCurve;


          // Only continous breps have multiple intervals
          foreach (EInterval eint in eedge.EIntervals)
          {
            foreach (Guid slaveBrepGuid in eint.TargetBrepObjectIds)
            {
              // Yields -1 when the target is not among the enhanced breps; it only goes into the
              // debug line.
              int slaveBrepIndex = enhancedBreps.FindIndex(x => x.BrepObjectId == slaveBrepGuid);

              // A target id that no longer exists in the document ends the whole command, leaving
              // the markers already added in place.
              if (doc.Objects.FindId(slaveBrepGuid) == null)
                return Log.Error("Slave Brep does not exist");

              int slaveSurface = analysisData.GetRegionId(slaveBrepGuid);

              Log.Debug($"Interval: {eint.I} Brep: {slaveBrepIndex}");

              var startPt = edgeCurve.PointAt(eint.I.Min);
              var endPt = edgeCurve.PointAt(eint.I.Max);
              var midPt = edgeCurve.PointAt(eint.I.Mid);

              StringBuilder content = new StringBuilder();
              content.AppendLine("ZALVAREN edge conformance mapping:");
              content.AppendLine($"Master surface: {masterSurface}");
              content.AppendLine($"Slave surface: {slaveSurface}");
              // The edge number line is written only when the curve's component index is
              // non-negative.
              if (edgeCurve.ComponentIndex().Index >= 0)
                content.AppendLine($"Master edge: {edgeCurve.ComponentIndex().Index}");
              content.AppendLine($"Slave edge: {edgeIndex}");
              content.AppendLine($"Master edge interval: [{eint.I}]");
              content.AppendLine("Master edge interval coordinates:");
              content.AppendLine($"- start: {startPt}");
              content.AppendLine($"- mid:   {midPt}");
              content.AppendLine($"- end:   {endPt}");

              string labelText = $"S{masterSurface}->S{slaveSurface}";
              Marker.Add(doc, midPt, System.Drawing.Color.Cyan, labelText, content.ToString(), zalvarenLabelTextLayer);
            }
          }

          edgeIndex++;
        }
      }

      // Returns the result of the group lookup, so Result.Nothing comes back even after markers
      // have been made.
      return Log.Result(rc);
    }
  }
}
