// Stand-in for RhinoCommon's document objects (Rhino.DocObjects RhinoObject, BrepObject, CurveObject, ObjRef, RhinoReplaceObjectEventArgs, ObjectType).
using Rhino.DocObjects.Custom;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    [Flags]
    public enum ObjectType : uint
    {
        None = 0,
        Curve = 4,
        Surface = 8,
        Brep = 16,
        Mesh = 32,
        PolysrfFilter = 2097152,
        TextDot = 1073741824,
    }

    /// <summary>An object of a document: its geometry and attributes.</summary>
    public class RhinoObject
    {
        GeometryBase geometry_;

        internal RhinoObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes, Guid id)
        {
            Document = doc;
            geometry_ = geometry;
            Attributes = attributes;
            Id = id;
        }

        internal RhinoDoc Document { get; }
        internal bool IsSelected { get; set; }
        internal bool IsHighlighted { get; private set; }
        internal bool IsLocked { get; set; }
        internal bool IsDeleted { get; set; }

        /// <summary>The kind of object a selection filter sees.</summary>
        internal ObjectType ObjectType
        {
            get
            {
                switch (geometry_)
                {
                    case Brep brep:
                        return brep.Faces.Count == 1 ? ObjectType.Brep | ObjectType.Surface : ObjectType.Brep | ObjectType.PolysrfFilter;
                    case Mesh:
                        return ObjectType.Mesh;
                    case Curve:
                        return ObjectType.Curve;
                    case TextDot:
                        return ObjectType.TextDot;
                    default:
                        return ObjectType.None;
                }
            }
        }

        public Guid Id { get; set; }

        public virtual ObjectAttributes Attributes { get; set; }

        public virtual GeometryBase Geometry => geometry_;

        public string Name
        {
            get => Attributes.Name;
            set => Attributes.Name = value;
        }

        /// <summary>Object user data is kept on the object's attributes.</summary>
        public UserDataList UserData => Attributes.UserData;

        public bool IsHidden { get; internal set; }

        public bool Highlight(bool enable)
        {
            if (IsDeleted)
                return false;
            IsHighlighted = enable;
            return true;
        }

        /// <summary>Returns 1 when the object ends selected, 0 when not.</summary>
        public int Select(bool on)
        {
            if (!IsDeleted && !IsHidden && !IsLocked)
                IsSelected = on;
            // This never returns 2, which RhinoCommon uses for an object that is selected
            // persistently.
            return IsSelected ? 1 : 0;
        }

        /// <summary>Attribute changes are made on the document's own attributes, so this only checks the object is still there.</summary>
        public bool CommitChanges()
        {
            return !IsDeleted && Document.Objects.FindId(Id) == this;
        }

        internal static RhinoObject Create(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes, Guid id)
        {
            switch (geometry)
            {
                case Brep:
                    return new BrepObject(doc, geometry, attributes, id);
                case Curve:
                    return new CurveObject(doc, geometry, attributes, id);
                default:
                    return new RhinoObject(doc, geometry, attributes, id);
            }
        }

        public override string ToString() => $"{ObjectType & ~(ObjectType.Surface | ObjectType.PolysrfFilter)} '{Attributes.Name}' {Id}";
    }

    public class BrepObject : RhinoObject
    {
        internal BrepObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes, Guid id)
            : base(doc, geometry, attributes, id)
        {
        }
    }

    public class CurveObject : RhinoObject
    {
        internal CurveObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes, Guid id)
            : base(doc, geometry, attributes, id)
        {
        }

        public Curve CurveGeometry => (Curve)Geometry;
    }

    /// <summary>A reference to a document object.</summary>
    public class ObjRef
    {
        readonly RhinoDoc doc_;
        RhinoObject object_;

        public ObjRef(RhinoDoc doc, Guid id)
        {
            doc_ = doc ?? RhinoDoc.ActiveDoc;
            ObjectId = id;
        }

        public ObjRef(RhinoObject rhinoObject)
        {
            object_ = rhinoObject;
            doc_ = rhinoObject.Document;
            ObjectId = rhinoObject.Id;
        }

        public Guid ObjectId { get; }

        public RhinoObject Object()
        {
            if (object_ == null || object_.IsDeleted)
                object_ = doc_?.Objects.FindId(ObjectId);
            return object_;
        }

        public GeometryBase Geometry() => Object()?.Geometry;

        public Brep Brep() => Geometry() as Brep;

        public Mesh Mesh() => Geometry() as Mesh;
    }

    /// <summary>
    /// The arguments carry only the old object. RhinoCommon's version also gives the new object and
    /// the object id.
    /// </summary>
    public class RhinoReplaceObjectEventArgs : EventArgs
    {
        internal RhinoReplaceObjectEventArgs(RhinoObject oldRhinoObject)
        {
            OldRhinoObject = oldRhinoObject;
        }

        public RhinoObject OldRhinoObject { get; }
    }
}
