/*
 * Groups output options for post-processing, each with an initializer default: VTK on, CSV off, a
 * fixed base name, no interior surfaces and an output frequency of 1.
 */
using Rhino.FileIO;
using System.Collections.Generic;
using VYaml.Annotations;
using VYaml.Parser;
using VYaml.Serialization;

namespace ZALVAREN.AnalysisDataYaml
{
    [YamlObject]
    public partial class PostProc
    {
        public bool csv { get; set; } = false;
        public bool vtk { get; set; } = true;
        public VtkHdf vtkhdf { get; set; } = new VtkHdf();
        public MatOut matOut { get; set; } = new MatOut();
        public string outBasename { get; set; } = "ZALVARENPostProcess";
        public List<int> interiorSurfaces { get; set; } = new List<int>();
        public int outputFrequency { get; set; } = 1;
        /// <summary>
        /// Summarizes only the VTK flag and the base name.
        /// </summary>
        public override string ToString()
        {
            return $"vtk={vtk}, basename={outBasename}";
        }
    }
}
