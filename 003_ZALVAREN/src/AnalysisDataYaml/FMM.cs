using VYaml.Annotations;


namespace ZALVAREN.AnalysisDataYaml;

/// <summary>
/// Contains parameters for fast multipole method
/// </summary>
[YamlObject]
public partial class FMM
{
    /// <summary>
    /// Degree of the multipole expansion
    /// </summary>
    public int degree { get; set; }
    
    /// <summary>
    /// Order of quadrature in leaf clusters 
    /// </summary>
    public int leafQuadratureOrder { get; set; }

    /// <summary>
    /// Leaf clusters default to a higher quadrature order (8) than the expansion degree (5).
    /// </summary>
    public FMM()
    {
        degree = 5;
        leafQuadratureOrder = 8;
    }


    /// <summary>
    /// The format is a single line so it can be embedded in BEM.ToString.
    /// </summary>
    public override string ToString()
    {
        return $"degree={degree}, leafQuadratureOrder={leafQuadratureOrder}";
    }
}
