using Rhino.Geometry;

namespace ZALVAREN
{
    /// <summary>
    /// Defines the orientation of a closed Brep.
    /// </summary>
    public enum EBrepOrientation
    {
        /// <summary>
        /// The Brep is oriented inward.
        /// </summary>
        Inward = -1,

        /// <summary>
        /// No orientation.
        /// </summary>
        None = 0,

        /// <summary>
        /// The Brep is oriented towards the outside.
        /// </summary>
        Outward = 1,

        /// <summary>
        /// Unknown orientation.
        /// </summary>
        Unknown = 2
    }

    /// <summary>
    /// Defines the type of an interval.
    /// </summary>
    public enum EIntervalType
    {
        /// <summary>
        /// Interval without type.
        /// </summary>
        None = 0,

        /// <summary>
        /// An interval is naked if it has a start point and no end point, 
        /// no end point and a start point or is circle-type and has only one point twice.
        /// </summary>
        Naked = 1,

        /// <summary>
        /// An interval is in interior if it has a start and and end point from different brep regions.
        /// </summary>
        Interior = 2,

        /// <summary>
        /// An interval is non-manifold if it has more than two brep regions or interior region edges.
        /// </summary>
        NonManifold = 3
    }

    /// <summary>
    /// Defines the type of a brep group.
    /// </summary>
    public enum GroupType
    {
        /// <summary>
        /// The type of the group is unknown Possibly the brep is in a erroneous state.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The type of the group is a closed surface.
        /// </summary>
        ClosedSurface,

        /// <summary>
        /// The type of the group is an open surface.
        /// </summary>
        OpenSurface,

        /// <summary>
        /// The type of the group is an open or closed non manifold body.
        /// </summary>
        NonManifold
    };
}
