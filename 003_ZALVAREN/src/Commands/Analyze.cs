/*
 * Runs the INDES analysis as a Rhino command. It first exports the mesh through ExportEMesh and
 * stops on any non-success result. It then fills in a thread count if none is set, starts the
 * analysis, and polls it once per second, writing results each time, until it leaves the Running
 * state.
 */
using Rhino;
using Rhino.Commands;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ZALVAREN.Extensions;
using ZALVARENPlugin;
using static ZALVAREN.UI.Tools;


namespace ZALVAREN.Commands;

[Guid("8c49c120-c2f6-489d-8cac-fa28c24a8bbd")]
public class
    Analyze : Command
{
    public override string EnglishName => Name;
    public static string Name => "ZALVARENAnalyze";

    protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        Result r = ExportEMesh.Run(doc, mode);
        if (r != Result.Success)
        {
            return r;
        }

        Log.Info("Analyze with INDES", "");

        // start the analysis
        ZALVARENPlugin.ZALVARENPlugin p = ZALVARENPlugin.ZALVARENPlugin.Instance;

        int processorCount = System.Environment.ProcessorCount;

        // A value below 1 means unset; it becomes the core count capped at 8, e.g. 16 cores give 8
        // and 4 cores give 4.
        if (p.Data.AnalysisData.esProblem.numThreads < 1)
        {
            p.Data.AnalysisData.esProblem.numThreads = System.Math.Min(processorCount, 8);
        }

        Log.Info($"Num Threads: {p.Data.AnalysisData.esProblem.numThreads} ({processorCount})", "");

        try
        {
            RunAnalysis();
        }
        catch (System.Exception e)
        {
            Log.Error("Error starting the analysis: " + e.Message, "");
            return Log.Result(Result.Failure);
        }

        doc.Views.Redraw();

        return Result.Success;
    }

    /// <summary>
    /// Being async void, this method returns to its caller at the first await, so RunCommand
    /// reports success while polling continues.
    /// </summary>
    public static async void RunAnalysis()
    {
        ZALVARENPlugin.ZALVARENPlugin p = ZALVARENPlugin.ZALVARENPlugin.Instance;

        p.Data.AnalysisTask.Analyze(p.Data.AnalysisData, p.Data.GridData, p.Data.GlueLineData , p.Data.EvalData);
        TaskStatus s = TaskStatus.Running;
        while (s == TaskStatus.Running)
        {
            await Task.Delay(1000);
            s = await p.Data.AnalysisTask.WaitAndWriteResults(p.Data.ResultData);
        }
    }
}
