using System.Collections.Generic;
using VYaml.Annotations;

namespace ZALVAREN.AnalysisDataYaml
{
    [YamlObject(NamingConvention.Original)]
    public partial class Floating
    {
        /// <summary>
        /// name of floating(String)
        ///
        /// Actually, zalvaren-em can distinguish floating by names or indices.
        /// If you set names "Floating_1" and "Floating_2" for the different floating surfaces, Floating_1 and Floating_2 are different settings.
        /// however, in openOnAir, we cannot set indices for each floating
        /// (by the nature of the regions representing for different dielectrics)
        /// So I did the name-setting function
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// index for floating(int)
        ///
        /// In zalvaren-em, it must be 0 or positive values
        /// For essential function, we do not need to manipulate these index
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// list of surfaces(displayMesh) indices(int) related to this component(required for write & read both)
        ///
        /// we should convert it to the str when rewrite command.cfg
        /// </summary>
        public List<int> regionIds { get; set; }

        /// <summary>
        /// "charge" (inreal, range: (-NOLIMIT, NOLIMIT))
        ///   Charge on floating component.
        /// </summary>
        public double charge { get; set; }

        /// <summary>
        /// Floating parts have no archive Write or Read here, so they are stored only through YAML;
        /// the empty list keeps ToString safe when regionIds is absent.
        /// </summary>
        public Floating()
        {
            regionIds = new List<int>();
            // A new floating conductor carries no net charge until one is set.
            charge = 0.0;
        }

        /// <summary>
        /// Same layout as the other parts, e.g. 'Floating_1': id=0, charge=0, surfaces=[].
        /// </summary>
        public override string ToString()
        {
            return $"'{name}': id={id}, charge={charge}, surfaces=[{string.Join(", ", regionIds)}]";
        }
    }
}
