/*
 * Helpers for Rhino meshing settings: a one-line text view of six of them, and a copy into a fresh
 * object.
 */
using Rhino.Geometry;
using System.Text;

namespace ZALVAREN.Extensions
{
    public static class MeshingParameters
    {
        /// <summary>
        /// The text keeps a trailing comma after the last entry and formats numbers in the current
        /// culture.
        /// </summary>
        public static string View(this global::Rhino.Geometry.MeshingParameters para)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"min faces={para.GridMinCount}, ");
            sb.Append($"aspect ratio={para.GridAspectRatio}, ");
            sb.Append($"simple planes={para.SimplePlanes}, ");
            sb.Append($"relative tol={para.RelativeTolerance}, ");
            sb.Append($"tol={para.Tolerance}, ");
            sb.Append($"min tol={para.MinimumTolerance},");
            return sb.ToString();
        }
        /// <summary>
        /// Copies the fifteen settings listed below into a new instance, so later changes to either
        /// object do not touch the other. Any setting not listed keeps the default of a new
        /// MeshingParameters.
        /// </summary>
        public static global::Rhino.Geometry.MeshingParameters DeepCopy(this global::Rhino.Geometry.MeshingParameters para)
        {
            return new global::Rhino.Geometry.MeshingParameters()
            {
                ComputeCurvature = para.ComputeCurvature,
                GridAmplification = para.GridAmplification,
                GridAngle = para.GridAngle,
                GridAspectRatio = para.GridAspectRatio,
                GridMaxCount = para.GridMaxCount,
                GridMinCount = para.GridMinCount,
                JaggedSeams = para.JaggedSeams,
                MaximumEdgeLength = para.MaximumEdgeLength,
                MinimumEdgeLength = para.MinimumEdgeLength,
                MinimumTolerance = para.MinimumTolerance,
                RefineAngle = para.RefineAngle,
                RefineGrid = para.RefineGrid,
                RelativeTolerance = para.RelativeTolerance,
                SimplePlanes = para.SimplePlanes,
                Tolerance = para.Tolerance
            };
        }
    }
}
