/*
 * Holds five YAML-mapped boolean flags for VTK HDF output, all false unless set.
 */
using VYaml.Annotations;
using VYaml.Serialization;

namespace ZALVAREN.AnalysisDataYaml
{
    [YamlObject] // must add [YamlObject]
    public partial class VtkHdf
    {
        public bool active { get; set; }
        public bool isSinglePrec { get; set; }
        public bool isGZip { get; set; }
        public bool isSZip { get; set; }
        public bool isChecksum { get; set; }

    }
}
