using System.Collections.Generic;

namespace ZALVAREN.ResultDataYaml
{
    [VYaml.Annotations.YamlObject]
    public partial class Surface
    {
        /// <summary>
        /// Gets or sets the list of electrostatic potentials on the conductor surface.
        /// </summary>
        public List<double> phi { get; set; } = new List<double>();
        /// <summary>
        /// Gets or sets the list of electric potentials (voltages) on the surface.
        /// </summary>
        public List<double> voltage { get; set; } = new List<double>();
        /// <summary>
        /// Gets or sets the list of incoming charge values at each surface element.
        /// </summary>
        public List<double> chargeIn { get; set; } = new List<double>();
        /// <summary>
        /// Gets or sets the list of outgoing charge values at each surface element.
        /// </summary>
        public List<double> chargeOut { get; set; } = new List<double>();
    }

    [VYaml.Annotations.YamlObject]
    public partial class Volume
    {
        /// <summary>
        /// Gets or sets the list of voltages at sample points.
        /// </summary>
        public List<double> voltage { get; set; } = new List<double>();
        /// <summary>
        /// Gets or sets the list of electric field values at sample points.
        /// </summary>
        public List<double> electricField { get; set; } = new List<double>();
    }

    [VYaml.Annotations.YamlObject]
    public partial class FieldResult
    {
        /// <summary>
        /// Gets or sets the list of names for the regions.
        /// </summary>
        public List<string> names { get; set; } = new List<string>();
        /// <summary>
        /// Gets or sets the list of corresponding IDs for the regions.
        /// </summary>
        public List<int> ids { get; set; } = new List<int>();
        /// <summary>
        /// Gets or sets the list of electrostatic energy values for each region.
        /// </summary>
        public List<double> energy { get; set; } = new List<double>();
        /// <summary>
        /// Gets or sets the list of total charge values for each region.
        /// </summary>
        public List<double> charge { get; set; } = new List<double>();
        /// <summary>
        /// Gets or sets the list of potentials for each region.
        /// </summary>
        public List<double> voltage { get; set; } = new List<double>();
    }

    [VYaml.Annotations.YamlObject]
    public partial class Field
    {
        /// <summary>
        /// Gets or sets the electrode results.
        /// </summary>
        public FieldResult electrodes { get; set; } = new FieldResult();
        /// <summary>
        /// Gets or sets the floating conductor results.
        /// </summary>
        public FieldResult floatings { get; set; } = new FieldResult();
        /// <summary>
        /// Gets or sets the dielectric region results.
        /// </summary>
        public FieldResult dielectrics { get; set; } = new FieldResult();
    }
}
