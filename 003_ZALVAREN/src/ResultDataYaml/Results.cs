/*
 * YAML root for result data; the four sections start as empty instances, while debug stays null
 * unless set.
 */
using VYaml.Annotations;

namespace ZALVAREN.ResultDataYaml;

using System.Collections.Generic;

[YamlObject(NamingConvention.LowerCamelCase)]
public partial class Results
{
    public Info info { get; set; } = new();
    public Surface surface { get; set; } = new();
    public Volume volume { get; set; } = new();
    public Field field { get; set; } = new();
    public List<List<double>> debug { get; set; }
}
