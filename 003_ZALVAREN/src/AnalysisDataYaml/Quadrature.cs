using VYaml.Annotations;

namespace ZALVAREN.AnalysisDataYaml;


/// <summary>
/// Contains quadrature parameters. Singular cub. attributes are valid only for BEM
/// </summary>
[YamlObject]
public partial class Quadrature
{
    /// <summary>
    /// Quadrature order in a smooth (far) integration element
    /// </summary>
    public int regular { get; set; }

    /// <summary>
    /// Quadrature order in the direction of the strongest singularity in a singular (near) integration element
    /// </summary>
    public int singularXi { get; set; }


    /// <summary>
    /// Quadrature order for the remaining direction of a singular (near) integration element
    /// </summary>
    public int singularEta { get; set; }

    /// <summary>
    /// Base order of IGA/NURBS surface sampling 
    /// </summary>
    public int quasiOrder { get; set; } 

    /// <summary>
    /// Correction parameter for sampling density 
    /// </summary>
    public double quasiAdm { get; set; } 

    /// <summary>
    /// Maximum subdivision level for patches 
    /// </summary>
    public int quasiMaxLevel { get; set; }


    /// <summary>
    /// Defaults for a fresh object. Near elements get higher orders (6 along each singular
    /// direction) than far elements (5).
    /// </summary>
    public Quadrature()
    {
        regular = 5;
        singularXi = 6;
        singularEta = 6;
        quasiOrder = 5;
        // A correction factor of 1 combines with base order 5, and patch subdivision stops at
        // level 3.
        quasiAdm = 1;
        quasiMaxLevel = 3;
    }

}
