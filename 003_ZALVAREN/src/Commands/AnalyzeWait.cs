/*
 * Blocks the command until a running analysis finishes, showing a cancellable progress prompt. It
 * then writes the results and turns their status into the command result.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input.Custom;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ZALVAREN.Extensions;

namespace ZALVAREN.Commands;

[Guid("8AD80F51-FFDD-4CB5-98A0-3E64C8416EF2")]
public class
    AnalyzeWait : Command
{
    public override string EnglishName => Name;
    public static string Name => "ZALVARENAnalyzeWait";

    protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        ZALVARENPlugin.ZALVARENPlugin p = ZALVARENPlugin.ZALVARENPlugin.Instance;

        TaskStatus s = p.Data.AnalysisTask.Status();
        Result result = Result.Cancel;
        // When no analysis is running, nothing is waited for or written, and the command returns
        // Cancel.
        if (s == TaskStatus.Running)
        {
            GetCancel getCancel = new();
            getCancel.SetCommandPrompt("Waiting for the analysis to complete");
            getCancel.ProgressReporting = true;
            result = getCancel.Wait(p.Data.AnalysisTask.Task(), doc);
            // If the user cancels the wait, results are not written and that result is returned.
            if (!result.ToBool())
            {
                return Log.Result(result);
            }
            p.Data.AnalysisTask.WriteResults(p.Data.ResultData);
            result = ResultStatus.Message(p.Data.ResultData.results.info.status, RunMode.Interactive);
        }

        return result;
    }
}
