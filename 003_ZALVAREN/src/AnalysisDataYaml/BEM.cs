using VYaml.Annotations;

namespace ZALVAREN.AnalysisDataYaml;

/// <summary>
/// Contains parameters for the BEM solver
/// </summary>
[YamlObject]
public partial class BEM
{
    /// <summary>
    /// quadrature
    /// </summary>
    public Quadrature quad { get; set; } = new();

    /// <summary>
    /// fast multipole method
    /// </summary>
    public FMM fmm { get; set; } = new();

    /// <summary>
    /// octree refinement
    /// </summary>
    public Tree tree { get; set; } = new();

    /// <summary>
    /// Type of preconditioner (O for block diagonal preconditioner
    /// with octree block structure)
    /// </summary>
    public char pcType { get; set; } = 'O';

    /// <summary>
    /// Whether cyclic dofs are eliminated or just penalized
    /// </summary>
    public bool eliminateCycleDofs { get; set; } = true;

    /// <summary>
    /// Whether the octree is updated in time
    /// </summary>
    public bool updateInTime { get; set; } = true;

    /// <summary>
    /// Property initializers create every nested group and the flags, so a new BEM already holds a
    /// complete default configuration.
    /// </summary>
    public BEM()
    {
    }

    /// <summary>
    /// The tree summary already names its own fields, so it is appended without a label.
    /// </summary>
    public override string ToString()
    {
        return $"Quadrature: {this.quad}, FMM: {fmm}, {tree}";
    }
}
