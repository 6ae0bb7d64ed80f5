// Stand-in for RhinoCommon's Rhino.DocObjects.Tables.ObjectTable: the objects of a document.
using System.Collections;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        readonly RhinoDoc doc_;
        readonly List<RhinoObject> objects_ = new List<RhinoObject>();

        internal ObjectTable(RhinoDoc doc)
        {
            doc_ = doc;
        }

        /// <summary>Adds a copy of the geometry with a copy of the attributes (the document's defaults if none).</summary>
        internal Guid AddObject(GeometryBase geometry, ObjectAttributes attributes, Guid id)
        {
            if (geometry == null)
                return Guid.Empty;
            attributes = attributes?.Duplicate() ?? doc_.CreateDefaultAttributes();
            if (id == Guid.Empty)
                id = Guid.NewGuid();
            var obj = RhinoObject.Create(doc_, geometry.Duplicate(), attributes, id);
            objects_.Add(obj);
            return id;
        }

        public Guid Add(GeometryBase geometry) => AddObject(geometry, null, Guid.Empty);

        internal Guid AddBrep(Brep brep, ObjectAttributes attributes) => AddObject(brep, attributes, Guid.Empty);

        public Guid AddMesh(Mesh mesh) => AddObject(mesh, null, Guid.Empty);

        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes) => AddObject(mesh, attributes, Guid.Empty);

        public Guid AddLine(Point3d from, Point3d to, ObjectAttributes attributes) => AddObject(new LineCurve(from, to), attributes, Guid.Empty);

        public Guid AddTextDot(string text, Point3d location, ObjectAttributes attributes) => AddObject(new TextDot(text, location), attributes, Guid.Empty);

        public Guid AddTextDot(TextDot dot, ObjectAttributes attributes) => AddObject(dot, attributes, Guid.Empty);

        public RhinoObject FindId(Guid id) => objects_.FirstOrDefault(o => o.Id == id);

        public RhinoObject Find(Guid objectId) => FindId(objectId);

        /// <summary>Puts new geometry in place of an object's, keeping its id and attributes, and tells the subscribers.</summary>
        internal bool Replace(Guid objectId, GeometryBase geometry)
        {
            var old = FindId(objectId);
            if (old == null || old.IsLocked || geometry == null)
                return false;
            var replacement = RhinoObject.Create(doc_, geometry.Duplicate(), old.Attributes, objectId);
            replacement.IsHidden = old.IsHidden;
            objects_[objects_.IndexOf(old)] = replacement;
            old.IsDeleted = true;
            doc_.OnReplaceObject(old);
            return true;
        }

        /// <summary>Locked objects are not deleted.</summary>
        public bool Delete(Guid objectId, bool quiet)
        {
            var obj = FindId(objectId);
            if (obj == null || obj.IsLocked)
                return false;
            objects_.Remove(obj);
            obj.IsDeleted = true;
            foreach (int group in obj.Attributes.Groups)
                doc_.OnGroupTableEvent(group);
            return true;
        }

        public int Delete(IEnumerable<Guid> objectIds, bool quiet)
        {
            return objectIds.ToList().Count(id => Delete(id, quiet));
        }

        /// <summary>
        /// ignoreLayerMode is ignored here because this stub has no layer visibility or locking. In
        /// RhinoCommon, that argument decides whether objects on hidden or locked layers are
        /// changed.
        /// </summary>
        public bool Show(Guid objectId, bool ignoreLayerMode) => SetState(objectId, o => o.IsHidden = false);

        public bool Hide(Guid objectId, bool ignoreLayerMode) => SetState(objectId, o => { o.IsHidden = true; o.IsSelected = false; });

        public bool Lock(Guid objectId, bool ignoreLayerMode) => SetState(objectId, o => { o.IsLocked = true; o.IsSelected = false; });

        public bool Unlock(Guid objectId, bool ignoreLayerMode) => SetState(objectId, o => o.IsLocked = false);

        bool SetState(Guid objectId, Action<RhinoObject> change)
        {
            var obj = FindId(objectId);
            if (obj == null)
                return false;
            change(obj);
            return true;
        }

        public bool Select(ObjRef objref, bool select)
        {
            var obj = objref?.Object();
            if (obj == null)
                return false;
            return obj.Select(select) == (select ? 1 : 0);
        }

        public int Select(IEnumerable<ObjRef> objRefs)
        {
            return objRefs.Count(r => Select(r, true));
        }

        /// <summary>Returns how many objects were selected before.</summary>
        public int UnselectAll()
        {
            int count = 0;
            foreach (var obj in objects_.Where(o => o.IsSelected))
            {
                obj.IsSelected = false;
                count++;
            }
            return count;
        }

        /// <summary>Enumerates a snapshot, so objects may be added or deleted while enumerating.</summary>
        public IEnumerator<RhinoObject> GetEnumerator() => objects_.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
