/*
 * Holds iterative solver settings as a YAML-mapped object; the constructor gives every property a
 * default, and ToString summarizes them.
 */
using VYaml.Annotations;
using VYaml.Serialization;

namespace ZALVAREN.AnalysisDataYaml
{
    [YamlObject] // must add [YamlObject]
    public partial class Solver
    {
        public string type { get; set; }
        public double rtol { get; set; }
        public double atol { get; set; }
        public int maxIter { get; set; }
        public bool verbose { get; set; }

        public Solver()
        {
            type = "GMRES";
            rtol = 1e-5;
            atol = 1e-14;
            maxIter = 100;
            verbose = true;
        }

        public override string ToString()
        {
            // Omits type, so two solvers differing only in type print the same text.
            return $"rTol={this.rtol}, aTol={this.atol}, maxIter={this.maxIter}, verbose={this.verbose}";
        }
    }

}
