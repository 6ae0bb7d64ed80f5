/*
 * Adds a dielectric material to the plugin data through a Rhino command. It asks for a name until
 * one is not yet used, takes a fresh ID from the data, asks for the relative permittivity and
 * stores the three values. Any non-success answer at a prompt ends the command with that result,
 * and the logged outcome follows the boolean returned by the add call.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ZALVAREN.Extensions;
using ZALVARENPlugin;
using static ZALVAREN.UI.Tools;


namespace ZALVAREN.Commands;

[Guid("5c164a47-7632-4d44-8b9c-0802469c0de9")]
public class
    AddDielectric : Command
{
    public override string EnglishName => Name;
    public static string Name => "ZALVARENAddDielectric";

    protected override string CommandContextHelpUrl => ZALVAREN.Help.LocalHTML(Name);

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        return Run(doc, mode);
    }

    public static Result Run(RhinoDoc doc, RunMode mode)
    {
        ZALVARENPlugin.ZALVARENPlugin p = ZALVARENPlugin.ZALVARENPlugin.Instance;

        string name = "";

        Result result = Result.Cancel;

        {
            bool unique = false;
            // Repeats the name prompt until UniqueName accepts the name; a cancelled prompt
            // returns before the check, so the loop only repeats for names already in use.
            while (!unique || result == Result.Cancel)
            {
                result = RhinoGet.GetString("Name of the dielectric material to add", false, ref name);
                if (!result.ToBool())
                {
                    return Log.Result(result);
                }
                unique = p.Data.UniqueName(name);
                if (!unique)
                {
                    Log.Info("'" + name + "' is already used. Please choose an unique name.", "");
                }
            }
        }

        // The ID is drawn only after a unique name is chosen, so cancelling at the name prompt
        // never calls NextID.
        int nid = p.Data.NextID();

        double eps_r = 1;
        // Passing true allows an empty entry, which keeps the default of 1.
        result = RhinoGet.GetNumber("Relative permittivity eps_r", true, ref eps_r);
        if (!result.ToBool())
        {
            return Log.Result(result);
        }

        bool res = p.Data.AddDielectric(name, nid, eps_r);

        if (res)
        {
            Log.Info("Successfully added dielectric material " + p.Data.AnalysisData.GetDielectric(nid).ToString(), "");
        }
        else
        {
            Log.Info("Adding '" + name + "' failed", "");
        }
        Log.Debug(p.Data.ToString(), "");

        result = res.ToResult();
        return Log.Result(result);
    }
}
