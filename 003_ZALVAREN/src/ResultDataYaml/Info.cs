/*
 * Holds version text, log lines and a status code, serialized to and from YAML by VYaml's
 * generated formatter.
 */
using System;
using System.Collections.Generic;
using VYaml.Annotations;

namespace ZALVAREN.ResultDataYaml
{
    [YamlObject]
    public partial class Info
    {
        public string version { get; set; } = String.Empty;

        public List<string> log { get; set; } = new();

        /// <summary>
        /// Starts at -1 unless another value is assigned.
        /// </summary>
        public int status { get; set; } = -1;
    }
}
