using Rhino;
using ZALVAREN.Extensions;

namespace ZALVAREN.Tests;

/// <summary>
/// A host session that also keeps the document open when it ended and the plug-in data of that
/// document (after an Open, HostSession.Data is the data of the first document).
/// </summary>
sealed class ModellingSession
{
    public HostSession Host { get; }
    public RhinoDoc Doc { get; private set; }
    public PluginData Data { get; private set; }
    public string Output => Host.Output;

    public ModellingSession(params string[] lines)
    {
        RhinoDoc.CloseDocument += (sender, e) => (Doc, Data) = (e.Document, ZALVARENPlugin.ZALVARENPlugin.Instance.Data);
        Host = new HostSession(lines);
    }

    /// <summary>The enhanced brep data on the named surface, null if it has none.</summary>
    public EBrep EBrep(string name) => Doc.Objects.Single(o => o.Attributes.Name == name).Geometry.UserData.ZALVARENBrep()?.EBrep;

    /// <summary>Box A (10 mm cube) registered as the closed group BoxA, regions 1-6, every face Outward.</summary>
    public static readonly string[] BoxA =
    {
        "Box A 0,0,0 10,10,10",
        "ZALVARENAddClosedGroup A-* _Enter _Enter _Enter _Enter _Enter _Enter _Enter BoxA",
    };
}
