using System.Collections.Generic;
using System.Linq;
using Rhino.FileIO;
using VYaml.Annotations;

namespace ZALVAREN.AnalysisDataYaml
{
    [YamlObject(NamingConvention.Original)]
    public partial class Electrode
    {
        /// <summary>
        /// name of electrode(String)
        ///
        /// Actually, zalvaren-em can distinguish electrode by names or indices.
        /// If you set names "Electrode_1" and "Electrode_2" for the different electrode surfaces, Electrode_1 and Electrode_2 are different settings.
        /// however, in openOnAir, we cannot set indices for each electrode
        /// (by the nature of the regions representing for different dielectrics)
        /// So I did the name-setting function
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// index for electrode(int)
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
        /// "voltage" (indexed, range: [-NOLIMIT, NOLIMIT])
        ///   Indexed voltages for each actuator.
        /// </summary>
        public double voltage { get; set; }

        /// <summary>
        /// Starts regionIds empty so a part loaded from YAML without that key can still be printed
        /// and written.
        /// </summary>
        public Electrode()
        {
            regionIds = new List<int>();
        }

        public override string ToString()
        {
            return $"'{name}': id={id}, voltage={voltage}, surfaces=[{string.Join(", ", regionIds)}]";
        }

        /// <summary>
        /// The order name, id, regionIds, voltage defines the stored layout and must match Read
        /// exactly; unlike the dielectric there is no orientation list between surfaces and
        /// voltage.
        /// </summary>
        public bool Write(BinaryArchiveWriter archive)
        {
            archive.WriteString(name);
            archive.WriteInt(id);
            archive.WriteIntArray(regionIds);
            archive.WriteDouble(voltage);

            return !archive.WriteErrorOccured;
        }

        /// <summary>
        /// Reads in the same order as Write, replacing regionIds with a fresh list; success depends
        /// only on the archive's error flag.
        /// </summary>
        public bool Read(BinaryArchiveReader archive)
        {
            name = archive.ReadString();
            id = archive.ReadInt();
            regionIds = archive.ReadIntArray().ToList();
            voltage = archive.ReadDouble();

            return !archive.ReadErrorOccured;
        }
    }
}
