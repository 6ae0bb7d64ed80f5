// Stands in for RhinoCommon: Rhino.Runtime.CommonObject and Rhino.DocObjects.Custom.UserData/UserDataList.
using System.Collections;
using System.Reflection;
using Rhino.DocObjects.Custom;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Rhino.Runtime
{
    /// <summary>Base of geometry and attributes: carries the user data list.</summary>
    public abstract class CommonObject
    {
        UserDataList userData;

        public UserDataList UserData => userData ??= new UserDataList(this);

        /// <summary>Puts copies of the source's user data (made by their OnDuplicate) on this object.</summary>
        internal void CopyUserDataFrom(CommonObject source)
        {
            if (source?.userData == null)
                return;
            foreach (var data in source.userData)
            {
                var copy = data.MakeCopy();
                if (copy != null)
                    UserData.Add(copy);
            }
        }

        /// <summary>Tells each piece of user data that its owner was transformed.</summary>
        internal void TransformUserData(Transform xform)
        {
            if (userData == null)
                return;
            foreach (var data in userData.ToArray())
                data.CallOnTransform(xform);
        }
    }
}

namespace Rhino.DocObjects.Custom
{
    /// <summary>Data a plug-in attaches to geometry or attributes. A subclass needs a public
    /// parameterless constructor; archives store it by its type's Guid and full name.</summary>
    public abstract class UserData
    {
        internal Runtime.CommonObject Owner { get; set; }

        public virtual bool ShouldWrite => false;

        public virtual string Description => GetType().FullName;

        protected virtual void OnDuplicate(UserData source) { }

        protected virtual void OnTransform(Transform transform) { }

        protected virtual bool Read(BinaryArchiveReader archive) => true;

        protected virtual bool Write(BinaryArchiveWriter archive) => true;

        internal void CallOnTransform(Transform transform) => OnTransform(transform);
        internal bool CallRead(BinaryArchiveReader archive) => Read(archive);
        internal bool CallWrite(BinaryArchiveWriter archive) => Write(archive);

        internal UserData MakeCopy()
        {
            var copy = Create(GetType());
            copy?.OnDuplicate(this);
            return copy;
        }

        static readonly Dictionary<Guid, Type> registry = new Dictionary<Guid, Type>();

        /// <summary>The user data type with the given id (its Guid attribute) or full name, searched
        /// in the loaded assemblies; null when none is loaded.</summary>
        internal static Type FindType(Guid id, string fullName)
        {
            lock (registry)
            {
                if (registry.TryGetValue(id, out var known))
                    return known;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = e.Types.Where(t => t != null).ToArray();
                    }
                    foreach (var t in types)
                    {
                        if (!t.IsAbstract && typeof(UserData).IsAssignableFrom(t) && (t.GUID == id || t.FullName == fullName))
                        {
                            registry[id] = t;
                            return t;
                        }
                    }
                }
            }
            return null;
        }

        internal static UserData Create(Type type)
        {
            if (type == null || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
                return null;
            return (UserData)Activator.CreateInstance(type);
        }
    }

    /// <summary>The user data on one object, at most one per type.</summary>
    public class UserDataList : IEnumerable<UserData>
    {
        readonly Runtime.CommonObject owner;
        readonly List<UserData> items = new List<UserData>();

        internal UserDataList(Runtime.CommonObject owner)
        {
            this.owner = owner;
        }

        /// <summary>Attaches the data; false when it is null or data of its type is already attached.
        /// Data attached elsewhere moves here.</summary>
        public bool Add(UserData userdata)
        {
            if (userdata == null || items.Contains(userdata) || Find(userdata.GetType()) != null)
                return false;
            userdata.Owner?.UserData.Remove(userdata);
            items.Add(userdata);
            userdata.Owner = owner;
            return true;
        }

        public bool Remove(UserData userdata)
        {
            if (userdata == null || !items.Remove(userdata))
                return false;
            userdata.Owner = null;
            return true;
        }

        /// <summary>The attached data of exactly this type, or null.</summary>
        public UserData Find(Type userdataType) => items.FirstOrDefault(u => u.GetType() == userdataType);

        internal void Purge()
        {
            foreach (var u in items)
                u.Owner = null;
            items.Clear();
        }

        public IEnumerator<UserData> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
