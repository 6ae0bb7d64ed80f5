/*
 * Carries YAML-mapped matrix output settings for VYaml's generated serializer.
 */
using System.Collections.Generic;
using VYaml.Annotations;
using VYaml.Serialization;

namespace ZALVAREN.AnalysisDataYaml
{
    [YamlObject] // must add [YamlObject]
    public partial class MatOut
    {
        public bool active { get; set; }
        /// <summary>
        /// Starts as an empty list, not null.
        /// </summary>
        public List<int> timeSteps { get; set; } = new List<int>();
        public bool onException { get; set; }
    }
}
