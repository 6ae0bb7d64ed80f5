using System.Collections.Generic;
using System.Linq;
using Rhino.FileIO;
using VYaml.Annotations;

namespace ZALVAREN.AnalysisDataYaml
{
    [YamlObject(NamingConvention.Original)]
    public partial class Dielectric
    {
        /// <summary>
        /// name of dielectric(String)
        ///
        /// Actually, zalvaren-em can distinguish dielectrics by names or indices.
        /// If you set names "Air_1" and "Air_2" for the different air regions, Air_1 and Air_2 are different settings.
        /// however, in openOnAir, we cannot set indices for each air dielectrics
        /// (by the nature of the regions representing for different dielectrics)
        /// So I did the name-setting function
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// index for dielectric(int)
        ///
        /// In zalvaren-em, it must be 0 or positive values
        /// For essential function, we do not need to manipulate these index
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// list of surfaces(region) indices(int) related to this component
        ///
        /// we should convert it to the str when rewrite command.cfg
        /// </summary>
        public List<int> regionIds { get; set; }

        /// <summary>
        /// "orientations" (informat, fixed dimensions:16)
        ///   Integer-valued list; for each actuator, set up a default
        ///   orientation.  Note that zalvaren-em will assume that all mesh
        ///   components not otherwise referenced in the configuration
        ///   file have a simple 'floating' boundary.  The default
        ///   orientation is 4-bits for each actuator as:
        ///      LSB
        ///        0, 1 : element active state
        ///               
        ///                 0: inactive
        ///                 1: active
        ///               
        ///             2, 3 : reversal state
        ///               
        ///                 0: no reversal
        ///                 1: reverse sense
        ///   
        /// We can just represent orientation as 0 or 1 for reversal-state
        /// </summary>
        public List<int> orientations { get; set; }

        /// <summary>
        /// "s_eps" (inreal, range: (0.0, NOLIMIT))
        ///   Relative permittivity of weak saturated compact dielectric
        ///   component, used in saturated-nonlinear simulation only.
        /// </summary>
        public double epsR { get; set; }

        /// <summary>
        /// The parameterless constructor is what the YAML deserializer and Read start from; both
        /// lists begin empty so ToString and Write never see null even when a file omits regionIds
        /// or orientations.
        /// </summary>
        public Dielectric()
        {
            regionIds = new List<int>();
            orientations = new List<int>();
        }

        /// <summary>
        /// "fill" (instring, fixed dimensions:4)
        /// always: air
        ///
        /// 'ref'(instring, fixed dimensions:4) in my opinion, this is air component
        ///   Component material name:
        /// </summary>
        public static Dielectric Air(string name = "Air", int id = 0)
        {
            // Relative permittivity of air is taken as 1.0, and the part starts with no surfaces
            // or orientations until regions are assigned to it.
            return new Dielectric
            {
                name = name,
                id = id,
                regionIds = new List<int>(),
                orientations = new List<int>(),
                epsR = 1.0
            };
        }

        public override string ToString()
        {
            // Names are quoted so an empty or space-padded name is still visible; lists are joined
            // with commas, e.g. surfaces=[3, 7].
            return $"'{name}': id={id}, epsR={epsR}, surfaces=[{string.Join(", ", regionIds)}], orientations=[{string.Join(", ", orientations)}]";
        }

        /// <summary>
        /// Field order here is the archive format: Read must consume name, id, regionIds,
        /// orientations and epsR in exactly this order, so any new field goes at the end of both
        /// methods together or older documents stop loading.
        /// </summary>
        public bool Write(BinaryArchiveWriter archive)
        {
            archive.WriteString(name);
            archive.WriteInt(id);
            archive.WriteIntArray(regionIds);
            archive.WriteIntArray(orientations);
            archive.WriteDouble(epsR);

            // Returns false rather than throwing when the archive reports a write failure, so the
            // caller decides whether to abort saving.
            return !archive.WriteErrorOccured;
        }

        /// <summary>
        /// Mirrors Write field for field; the lists are replaced with new ones, so anything added
        /// before Read is discarded.
        /// </summary>
        public bool Read(BinaryArchiveReader archive)
        {
            name = archive.ReadString();
            id = archive.ReadInt();
            regionIds = archive.ReadIntArray().ToList();
            orientations = archive.ReadIntArray().ToList();
            epsR = archive.ReadDouble();

            // Only the archive's own error flag is checked, so the values read are not
            // range-checked here.
            return !archive.ReadErrorOccured;
        }
    }
}
