/*
 * Writes the current mesh and analysis results to a VTK file chosen through a save dialog. The
 * default file name is the document name, or "model" for an unnamed document, and the dialog opens
 * in the current working directory. Before exporting, the voltage, charge-out and charge-in
 * surface lists must each have one entry per grid entity. The grid text and the results as YAML
 * are then passed to Indes.indes_results_to_vtk.
 */
using System;
using Rhino;
using Rhino.Commands;
using ZALVARENPlugin;
using ZALVAREN.UI;

namespace ZALVAREN.Commands
{
  public class ExportResultsToVTK : Rhino.Commands.Command
  {
    public override string EnglishName => Name;
    public static string Name { get { return "ZALVARENExportResultsToVTK"; } }
    protected override string CommandContextHelpUrl { get { return ZALVAREN.Help.LocalHTML(Name); } }
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      Log.Info("Exports the mesh and results to a VTK file");

      // get settings
      ZALVARENPlugin.ZALVARENPlugin plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;
      Result r = Result.Nothing;

      // let user choose the file path
      string docName = System.IO.Path.GetFileNameWithoutExtension(doc.Name);
      string folder = System.IO.Directory.GetCurrentDirectory();
      string fileName = "model";
      // An unsaved document has no name, so the "model" default is kept.
      if (docName != null && docName.Length > 0) fileName = docName;
      Rhino.UI.SaveFileDialog dialog = new Rhino.UI.SaveFileDialog()
      {
        FileName = fileName,
        InitialDirectory = folder,
        Title = "Save results to...",
        Filter = "VTK File (.vtk)|*.vtk|All Files (*.*)|*.*||"
      };
      // Closing the dialog without a file ends the command as canceled.
      if (!dialog.ShowSaveDialog()) return Log.Result(Result.Cancel);
      fileName = dialog.FileName;

      GridData gridData = plugin.Data.GridData;
      ResultData resultData = plugin.Data.ResultData;

      if(resultData != null)
      {
        // All three lists must match the grid. For example, a grid with 120 entities and 118
        // voltage values means the results came from another mesh, so the export stops.
        if( resultData.results.surface.voltage.Count != gridData.numEntities ||
            resultData.results.surface.chargeOut.Count != gridData.numEntities ||
            resultData.results.surface.chargeIn.Count != gridData.numEntities)
        {
          Log.Error("Results don't match current mesh. Please re-run the analysis.");
          r = Result.Failure;
        }
        else
        {
          string vtkFilePath = Indes.indes_results_to_vtk(fileName, gridData.ToString(), resultData.ToYAML());
          // The native call reports failure by returning text that contains "[Error]" instead of a
          // path, so the string is checked before it is logged as a file.
          if (vtkFilePath.Contains("[Error]"))
          {
            Log.Error("An error occured: "+vtkFilePath);
            r = Result.Failure;
          }
          else
          {
            Log.Info("Created VTK-file "+vtkFilePath);
            r = Result.Success;
          }
        }
      }
      else
      {
        Log.Error("No results in the model. Please run the analysis first.");
        r = Result.Failure;
      }

      return Log.Result(r);
    }
  }
}
