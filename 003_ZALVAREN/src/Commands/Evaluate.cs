/*
 * Starts an INDES volume evaluation from the existing analysis and result data. It then polls the
 * evaluation every second, writing results after each poll, until its status is no longer Running.
 */
using Rhino;
using Rhino.Commands;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ZALVAREN.Extensions;
using ZALVARENPlugin;
using static ZALVAREN.UI.Tools;

namespace ZALVAREN.Commands;

[Guid("8616538A-C649-4D38-9DB9-94FDA9C641F3")]
public class
    Evaluate : Command
{
    public override string EnglishName => Name;
    public static string Name => "ZALVARENEvaluate";

    protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        Log.Info("Perform volume evaluation with INDES", "");

        // start the analysis
        ZALVARENPlugin.ZALVARENPlugin p = ZALVARENPlugin.ZALVARENPlugin.Instance;

        // Unlike Analyze, this command exports no mesh and sets no thread count. RunAnalysis
        // returns at its first await, so the command reports success before the evaluation ends.
        RunAnalysis();

        doc.Views.Redraw();

        return Result.Success;
    }

    public static async void RunAnalysis()
    {
        ZALVARENPlugin.ZALVARENPlugin p = ZALVARENPlugin.ZALVARENPlugin.Instance;

        p.Data.AnalysisTask.Evaluate(p.Data.AnalysisData, p.Data.ResultData, p.Data.GridData, p.Data.EvalData);
        TaskStatus s = TaskStatus.Running;
        while (s == TaskStatus.Running)
        {
            await Task.Delay(1000);
            s = await p.Data.AnalysisTask.WaitAndWriteResults(p.Data.ResultData);
        }
    }

}
