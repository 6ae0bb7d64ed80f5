using Rhino;
using ZALVAREN;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ZALVAREN.Tests;

/// <summary>
/// Runs a script through the Rhino stand-in host with the ZALVAREN plug-in, keeping what it printed
/// and the plug-in's data as it was when the document closed (the plug-in resets it then).
/// </summary>
sealed class HostSession
{
    public string Output { get; }
    public PluginData Data { get; private set; }

    public HostSession(params string[] lines)
    {
        RhinoDoc.CloseDocument += Keep;
        var output = new StringWriter();
        RhinoStandIn.Host.Run(typeof(ZALVARENPlugin.ZALVARENPlugin).Assembly.Location, new StringReader(string.Join("\n", lines)), output);
        Output = output.ToString().Replace("\r\n", "\n");
    }

    void Keep(object sender, DocumentEventArgs e)
    {
        Data ??= ZALVARENPlugin.ZALVARENPlugin.Instance.Data;
    }

    /// <summary>The printed result line of the n-th run of the command.</summary>
    public string ResultOf(string command, int n = 0)
    {
        return Output.Split('\n').Where(l => l.StartsWith(command + " result: ")).ElementAt(n)[(command.Length + 9)..];
    }
}
