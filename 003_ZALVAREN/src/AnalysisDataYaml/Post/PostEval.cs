/*
 * Holds post-processing evaluation settings as YAML-serializable objects: PostEval groups
 * quadrature, FMM and tree settings with an updateInTime flag, and each sub-object is created with
 * its own defaults.
 */
using VYaml.Annotations;
using VYaml.Parser;
using VYaml.Serialization;
using static ZALVAREN.UI.Tools;


namespace ZALVAREN.AnalysisDataYaml.Post;

[YamlObject]
public partial class Quadrature
{
    public int order { get; set; }
    public double minRelDist { get; set; }
    public int maxLevel { get; set; }

    public Quadrature()
    {
        this.order = 5;
        this.minRelDist = 1.0;
        this.maxLevel = 5;
    }
    public override string ToString()
    {
        // Prints minRelDist under the label eta, e.g. "order=5, eta=1, maxLevel=5" for the
        // defaults.
        return $"order={order}, eta={minRelDist}, maxLevel={maxLevel}";
    }
}

[YamlObject]
public partial class PostEval
{
    public Quadrature quad { get; set; } = new();
    public FMM fmm { get; set; } = new();
    public Tree tree { get; set; } = new();
    public bool updateInTime { get; set; } = true;
}
