using VYaml.Annotations;

namespace ZALVAREN.AnalysisDataYaml;



/// <summary>
/// Contains ocTree parameters. Tree refine tolerance is a derived attribute (1/10 of leaf size).
/// </summary>
[YamlObject]
public partial class Tree
{
    
    /// <summary>
    /// if set to true, octree refines adaptively
    /// </summary>
    public bool adaptive { get;  set; }
    
    
    /// <summary>
    /// If the tree adaptivity is true, this is a target number of dofs in a leaf box. Otherwise this is an octree depth level.
    /// </summary>
    public int leafSize { get;  set; }


    public Tree()
    {
        adaptive = true;
        // A value of 100 is a dof target only while adaptive is true. Turning adaptive off without
        // changing it would request an octree depth of 100.
        leafSize = 100;
    }
    


    public override string ToString()
    {
        // The meaning of leafSize depends on adaptive, so the label changes to match.
        if (this.adaptive)
        {
            return $"adaptive={this.adaptive}, leafSize={leafSize}";
        }
        else
        {
            return $"adaptive={adaptive}, tree level={leafSize}";
        }
    }
}
