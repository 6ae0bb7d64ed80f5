/*
 * Holds one electrostatic problem description (esProblem) together with a private map from Brep
 * object IDs to integer region IDs, and saves both into a Rhino 3dm archive. The problem itself
 * goes through YAML, while the region map and CatchExceptions are written as separate archive
 * fields after the YAML string. Region IDs are handed out by CreateRegionId and resolved back by
 * the GetRegionId and GetObjectId lookups. Read must consume fields in exactly the order Write
 * produces them: version, YAML, count, key array, value array, bool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.FileIO;
using Rhino.Commands;
using VYaml.Serialization;
using VYaml.Annotations;
using ZALVAREN.Extensions;
using ZALVAREN.AnalysisDataYaml;

namespace ZALVAREN
{
    [YamlObject(NamingConvention.LowerCamelCase)]
    public partial class AnalysisData
    {
        /// <summary>
        /// Write stores this first and Read requires an exact match, so changing it makes Read
        /// reject every archive written with the previous value.
        /// </summary>
        private static Version ClassVersion { get { return new Version(1, 0); } }
        public ESProblem esProblem { get; set; }
        /// <summary>
        /// Also stored as the trailing bool of the archive record, after the region map.
        /// </summary>
        public bool CatchExceptions { get; set; } = true;

        /// <summary>
        /// Mapping of EBrep ObjectIDs to generated Region IDs
        /// </summary>
        private IDictionary<Guid, int> brepToRegionId_ = new Dictionary<Guid, int>();

        /// <summary>
        /// Constructor for YAML serialization
        /// </summary>
        [YamlConstructor]
        public AnalysisData()
        {
            // Ensures esProblem is never null on a fresh instance, so the lookup methods can
            // search its lists directly.
            esProblem = new ESProblem();
        }

        /// <summary>
        /// Deserialization for RHINO3dm archive. Deserializes yaml.
        /// </summary>
        /// <param name="yaml">A string containg yaml</param>
        public AnalysisData(string yaml)
        {
            if (yaml != null)
            {
                // deserializing
                var analysisData = YamlSerializer.Deserialize<AnalysisData>(System.Text.Encoding.UTF8.GetBytes(yaml));
                // Only esProblem is taken from the temporary instance; this instance keeps its own
                // empty region map and CatchExceptions value.
                this.esProblem = analysisData.esProblem;
            }
            else
            {
                // A null string is not an error for the caller: the instance still ends up with a
                // usable default problem.
                Log.Error("No AnalysisData found in document. Setting to default.");
                esProblem = new ESProblem();
            }
        }

        /// <summary>
        /// Returns a unique region ID or existing region ID for provided EBrep
        /// </summary>
        /// <param name="ebrep"></param>
        /// <returns></returns>
        public int CreateRegionId(EBrep ebrep)
        {
            
            // Repeated calls for the same BrepObjectId return the ID assigned the first time
            // instead of allocating a new one.
            if (brepToRegionId_.TryGetValue(ebrep.BrepObjectId, out var regionId))
            {
                return regionId;
            }
            // IDs are sequential from 1: with an empty map the first new Brep gets 1, the next
            // gets 2, and so on, so returning Count right after the insert returns the value just
            // stored.
            brepToRegionId_[ebrep.BrepObjectId] = brepToRegionId_.Count + 1;
            return brepToRegionId_.Count;
        }

        public int GetRegionId(EBrep ebrep)
        {
            return GetRegionId(ebrep.BrepObjectId);
        }

        public int GetRegionId(Guid objectID)
        {
            if (brepToRegionId_.TryGetValue(objectID, out var regionId))
            {
                return regionId;
            }
            // -1 marks an object that never got a region ID; callers must check for it before
            // using the result.
            return -1;
        }

        public List<int> GetRegionIds()
        {
            var regionIds = brepToRegionId_.Select(kvp => kvp.Value).ToList();
            // Returns a new ascending list; with IDs from CreateRegionId alone this is 1 to n.
            regionIds.Sort();
            return regionIds;
        }

        public Electrode? GetElectrode(int id)
        {
            // If several electrodes share an id, the first in list order wins; null means no
            // match.
            int idx = esProblem.electrodes.FindIndex(obj => obj.id == id);
            if (idx < 0)
            {
                return null;
            }
            return esProblem.electrodes[idx];
        }

        public List<Electrode> GetElectrodesForRegion(int regionID)
        {
            List<Electrode> electrodesForRegion = new List<Electrode>();
            // One electrode may list several regions and a region may appear in several
            // electrodes; the result is a new list, empty when nothing matches.
            foreach (var electrode in esProblem.electrodes)
            {
                if (electrode.regionIds.Contains(regionID))
                {
                    electrodesForRegion.Add(electrode);
                }
            }
            return electrodesForRegion;
        }

        public Dielectric? GetDielectric(int id)
        {
            // Same first-match rule as GetElectrode.
            int idx = esProblem.dielectrics.FindIndex(obj => obj.id == id);
            if (idx < 0)
            {
                return null;
            }
            return esProblem.dielectrics[idx];
        }

        public List<Dielectric> GetDielectricsForRegion(int regionID)
        {
            List<Dielectric> dielectricsForRegion = new List<Dielectric>();
            foreach (var dielectric in esProblem.dielectrics)
            {
                if (dielectric.regionIds.Contains(regionID))
                {
                    dielectricsForRegion.Add(dielectric);
                }
            }
            return dielectricsForRegion;
        }

        /// <summary>
        /// Same first-match rule as GetElectrode, on the floatings list.
        /// </summary>
        public Floating? GetFloating(int id)
        {
            int idx = esProblem.floatings.FindIndex(obj => obj.id == id);
            if (idx < 0)
            {
                return null;
            }
            return esProblem.floatings[idx];
        }

        public List<Floating> GetFloatingsForRegion(int regionID)
        {
            List<Floating> floatingsForRegion = new List<Floating>();
            foreach (var floating in esProblem.floatings)
            {
                if (floating.regionIds.Contains(regionID))
                {
                    floatingsForRegion.Add(floating);
                }
            }
            return floatingsForRegion;
        }

        /// <summary>
        /// Reverse lookup by linear scan over the map, returning the key of the first entry whose
        /// value equals regionId.
        /// </summary>
        public Guid GetObjectId(int regionId)
        {
            // Find the ObjectID associated with the region ID
            return brepToRegionId_.FirstOrDefault(kvp => kvp.Value == regionId).Key;
        }

        /// <summary>
        /// A new list, so callers can change it without touching the map.
        /// </summary>
        public List<Guid> GetBrepObjectIds()
        {
            // Get all ObjectIDs
            return brepToRegionId_.Keys.ToList();
        }

        public override string ToString()
        {
            // Gives the same YAML that Write stores in the archive.
            return this.ToYAML();
        }

        public string ToYAML()
        {
            var options = YamlSerializerOptions.Standard;
            return YamlSerializer.SerializeToString(this, options: options);
        }

        public bool Write(BinaryArchiveWriter archive)
        {
            archive.WriteVersion(ClassVersion);
            archive.WriteString(ToYAML());

            // The count is written explicitly because Read loops over it to pair keys[i] with
            // values[i]; Dictionary Keys and Values enumerate in matching order, so the two arrays
            // line up.
            archive.WriteInt(brepToRegionId_.Count);
            archive.WriteGuidArray(brepToRegionId_.Keys.ToArray());
            archive.WriteIntArray(brepToRegionId_.Values.ToArray());
            archive.WriteBool(CatchExceptions);


            // True unless the writer flagged an error during any of the writes above.
            return !archive.WriteErrorOccured;
        }
        public bool Read(BinaryArchiveReader archive)
        {
            var archiveVersion = archive.ReadVersion();
            // Any version other than ClassVersion stops reading before the YAML and map fields.
            if (archiveVersion != ClassVersion)
            {
                Log.Error($"{GetType().Name} archive format v{archiveVersion} not compatible v{ClassVersion}");
                return archive.ReadErrorOccured;
            }

            // read yaml
            var archivedData = new AnalysisData(archive.ReadString());
            // The YAML constructor falls back to a default problem on a null string, so esProblem
            // is always set here.
            this.esProblem = archivedData.esProblem;
            // prepare dictionary
            int count = archive.ReadInt();
            Guid[] keys = archive.ReadGuidArray();
            int[] values = archive.ReadIntArray();

            // Replaces the whole map, dropping any region IDs assigned before Read was called.
            brepToRegionId_ = new Dictionary<Guid, int>();
            for (int i = 0; i < count; i++)
            {
                brepToRegionId_[keys[i]] = values[i];
            }
            // Read last, matching its position in Write.
            CatchExceptions = archive.ReadBool();
            return !archive.ReadErrorOccured;
        }
    }
}
