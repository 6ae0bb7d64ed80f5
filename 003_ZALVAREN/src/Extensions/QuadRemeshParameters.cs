/*
 * Copies quad remesh settings into a new instance property by property, so the copy can change
 * without affecting the source.
 */
using Rhino.Geometry;

namespace ZALVAREN.Extensions
{
    public static class QuadRemeshParameters
    {
        public static global::Rhino.Geometry.QuadRemeshParameters DeepCopy(this global::Rhino.Geometry.QuadRemeshParameters para)
        {
            return new global::Rhino.Geometry.QuadRemeshParameters()
            {
                // Eight settings are copied here, three more than the archive helpers store.
                AdaptiveQuadCount = para.AdaptiveQuadCount,
                AdaptiveSize = para.AdaptiveSize,
                DetectHardEdges = para.DetectHardEdges,
                GuideCurveInfluence= para.GuideCurveInfluence,
                PreserveMeshArrayEdgesMode = para.PreserveMeshArrayEdgesMode,
                SymmetryAxis = para.SymmetryAxis,
                TargetEdgeLength = para.TargetEdgeLength,
                TargetQuadCount = para.TargetQuadCount
            };
        }
    }
}
