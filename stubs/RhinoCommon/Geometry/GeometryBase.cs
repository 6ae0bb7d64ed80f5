// Stands in for RhinoCommon: Rhino.Geometry.GeometryBase.
using Rhino.FileIO;

namespace Rhino.Geometry
{
    /// <summary>Base of all geometry: bounding box, transforms, duplication with user data.</summary>
    public abstract class GeometryBase : Runtime.CommonObject
    {
        public abstract BoundingBox GetBoundingBox(bool accurate);

        /// <summary>The index of this piece inside its parent (e.g. a brep edge); Unset otherwise.</summary>
        public virtual ComponentIndex ComponentIndex() => Rhino.Geometry.ComponentIndex.Unset;

        public bool Translate(double x, double y, double z) => Transform(Rhino.Geometry.Transform.Translation(x, y, z));

        public bool Translate(Vector3d translationVector) => Transform(Rhino.Geometry.Transform.Translation(translationVector));

        /// <summary>Scales about the world origin.</summary>
        public bool Scale(double scaleFactor) => Transform(Rhino.Geometry.Transform.Scale(Point3d.Origin, scaleFactor));

        /// <summary>Moves every point by the transform, then lets the user data follow.</summary>
        public bool Transform(Transform xform)
        {
            if (!ApplyTransform(xform))
                return false;
            TransformUserData(xform);
            return true;
        }

        /// <summary>A deep copy, user data copied through each item's OnDuplicate.</summary>
        public GeometryBase Duplicate()
        {
            var copy = DuplicateGeometry();
            copy.CopyUserDataFrom(this);
            return copy;
        }

        internal abstract bool ApplyTransform(Transform xform);
        internal abstract GeometryBase DuplicateGeometry();

        /// <summary>Type tag written before the body in archives.</summary>
        internal abstract string ArchiveTag { get; }
        internal abstract void WriteBody(BinaryArchiveWriter archive);
    }
}
