/*
 * Requests cancellation of the INDES analysis task, then checks Cancelled() to log whether the
 * request was accepted; the command returns Success either way.
 */
using System;

using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using ZALVAREN.Extensions;
using ZALVARENPlugin;
using static ZALVAREN.UI.Tools;



namespace ZALVAREN.Commands;

[System.Runtime.InteropServices.Guid("f82897ff-ce83-4237-b2f0-73be73eba8b7")]
public class
    AnalyzeCancel : Command
{
    public override string EnglishName => Name;
    public static string Name => "ZALVARENAnalyzeCancel";

    protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        ZALVARENPlugin.ZALVARENPlugin p = ZALVARENPlugin.ZALVARENPlugin.Instance;
        // The log message depends only on Cancelled() after the call; a cancel that is not
        // accepted is logged but not returned as a failure.
        p.Data.AnalysisTask.Cancel();
        if (p.Data.AnalysisTask.Cancelled())
        {
            Log.Info("Cancel INDES analysis cancelled and stops after next step", "");
        }
        else
        {
            Log.Info("Could not cancel INDES analysis", "");
        }
        return Result.Success;
    }
}
