// Stands in for RhinoCommon: Rhino.Geometry.MeshingParameters, QuadRemeshParameters and QuadRemeshSymmetryAxis.
namespace Rhino.Geometry
{
    /// <summary>Settings for Mesh.CreateFromBrep. On the planar faces of this stand-in only the grid
    /// counts, aspect ratio, edge lengths and SimplePlanes change the result; the chord tolerances and
    /// angles have nothing to refine on a flat face.</summary>
    public class MeshingParameters : IEquatable<MeshingParameters>
    {
        public MeshingParameters() { }

        public bool ComputeCurvature { get; set; }
        public bool ClosedObjectPostProcess { get; set; }
        public double GridAmplification { get; set; } = 1.0;
        public double GridAngle { get; set; } = 20.0 * Math.PI / 180.0;
        public double GridAspectRatio { get; set; } = 6.0;
        public int GridMaxCount { get; set; }
        public int GridMinCount { get; set; } = 16;
        public bool JaggedSeams { get; set; }
        public double MaximumEdgeLength { get; set; }
        public double MinimumEdgeLength { get; set; } = 0.0001;
        public double MinimumTolerance { get; set; }
        public double RefineAngle { get; set; } = 20.0 * Math.PI / 180.0;
        public bool RefineGrid { get; set; } = true;
        public double RelativeTolerance { get; set; }
        public bool SimplePlanes { get; set; }
        public double Tolerance { get; set; }

        public bool Equals(MeshingParameters other) =>
            other is not null &&
            ComputeCurvature == other.ComputeCurvature && ClosedObjectPostProcess == other.ClosedObjectPostProcess &&
            GridAmplification == other.GridAmplification && GridAngle == other.GridAngle &&
            GridAspectRatio == other.GridAspectRatio && GridMaxCount == other.GridMaxCount &&
            GridMinCount == other.GridMinCount && JaggedSeams == other.JaggedSeams &&
            MaximumEdgeLength == other.MaximumEdgeLength && MinimumEdgeLength == other.MinimumEdgeLength &&
            MinimumTolerance == other.MinimumTolerance && RefineAngle == other.RefineAngle &&
            RefineGrid == other.RefineGrid && RelativeTolerance == other.RelativeTolerance &&
            SimplePlanes == other.SimplePlanes && Tolerance == other.Tolerance;

        public override bool Equals(object obj) => obj is MeshingParameters mp && Equals(mp);
        public override int GetHashCode() => HashCode.Combine(GridMinCount, GridMaxCount, MaximumEdgeLength, MinimumEdgeLength, SimplePlanes, Tolerance);

        public static bool operator ==(MeshingParameters mp1, MeshingParameters mp2) => mp1 is null ? mp2 is null : mp1.Equals(mp2);
        public static bool operator !=(MeshingParameters mp1, MeshingParameters mp2) => !(mp1 == mp2);
    }

    [Flags]
    public enum QuadRemeshSymmetryAxis
    {
        None = 0,
        X = 1,
        Y = 2,
        Z = 4,
    }

    /// <summary>Settings for Mesh.QuadRemeshBrep. Here a face gets a regular grid of quads sized by
    /// TargetEdgeLength, or else by TargetQuadCount over the whole area; the adaptive and
    /// hard-edge settings have no effect on flat faces.</summary>
    public class QuadRemeshParameters
    {
        public QuadRemeshParameters() { }

        public bool AdaptiveQuadCount { get; set; } = true;
        public double AdaptiveSize { get; set; } = 50.0;
        public bool DetectHardEdges { get; set; } = true;
        public int GuideCurveInfluence { get; set; }
        public int PreserveMeshArrayEdgesMode { get; set; }
        public QuadRemeshSymmetryAxis SymmetryAxis { get; set; }
        public double TargetEdgeLength { get; set; }
        public int TargetQuadCount { get; set; } = 2000;
    }
}
