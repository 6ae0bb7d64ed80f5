using Rhino;
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVAREN.Extensions;

namespace ZALVAREN
{
    /// <summary>
    /// NodeIdGenerator is used to generate node IDs unique across a parallel meshed structure,
    /// where each region is meshed independently.
    /// </summary>
    public class NodeIdGenerator
    {
        /// <summary>
        /// Node ID lenght in number of digits. Required for generating node IDs globally unique.
        /// Le.g., if node IDs range from 1 to 20, then vertex IDs will be between 10 and 200.
        /// </summary>
        private int nodeIdLength_ = -1;
        
        /// <summary>
        /// Region factor to generate region IDs with enough spacing to then add the node index
        /// without repeating node IDs.
        /// </summary>
        private int brepFactor_ = 1;

        /// <summary>
        /// List of unique region IDs.
        /// </summary>
        private List<int> regionIds_ = new();
        
        /// <summary>
        /// Digit length is taken from the largest topology vertex count over all registered breps,
        /// so every region shares one factor and IDs cannot overlap between regions.
        /// </summary>
        public NodeIdGenerator(AnalysisData ad, List<EBrep> enhancedBreps)
        {
            foreach (var b in enhancedBreps)
            {
                var regionID = ad.GetRegionId(b.BrepObjectId);
                if (regionID != -1)
                {
                    regionIds_.Add(regionID);
                    // Digit count of the count itself, e.g. 250 topology vertices gives 3. A brep
                    // with no region ID adds no entry, so later brep indices shift against
                    // regionIds_.
                    var nNodeIdLength = $"{b.EMesh.Mesh.TopologyVertices.Count()}".Count();
                    nodeIdLength_ = Math.Max(nodeIdLength_, nNodeIdLength);
                }
                else Log.Error($"Enhanced brep '{b}' has not been added to the analysis data yet.");
            }
            // shift by one digit in real ID, to avoid missing IDs
            nodeIdLength_ += 1;

            // Factor for the brep ID to multiply by, es: brepIdFactor=1000 for 100<nodeIDs<999
            brepFactor_ = 1;
            // Worked example: largest count 250 gives length 3, plus one gives 4, so the factor is
            // 10000 and region 7, node 12 becomes 70012.
            for (var i = 0; i < nodeIdLength_; i++)
                brepFactor_ *= 10;
        }
        
        /// <summary>
        /// Returns the unique node id for the index of the brep, and index of the node 
        /// </summary>
        public string GetUniqueNodeIdString(int indexBrep, int indexNode)
        {
            return GetUniqueNodeId(indexBrep, indexNode).ToString();
        }
        
        /// <summary>
        /// Returns the unique region id for the index of the brep
        /// </summary>
        public string GetUniqueRegionIdString(int indexBrep)
        {
            return GetUniqueRegionId(indexBrep).ToString();
        }
        
        /// <summary>
        /// Returns the unique node id for the index of the brep, and index of the node 
        /// </summary>
        public int GetUniqueNodeId(int indexBrep, int indexNode)
        {
            // Unique only while indexNode stays below brepFactor_; int arithmetic can overflow for
            // large region IDs times the factor.
            return (GetUniqueRegionId(indexBrep) * brepFactor_) + (indexNode);
        }
        
        /// <summary>
        /// Returns the unique region id for the index of the brep
        /// </summary>
        public int GetUniqueRegionId(int indexBrep)
        {
            // indexBrep indexes the list of accepted breps, not the input list, and throws when
            // out of range.
            return regionIds_[indexBrep];
        }
    }
}
