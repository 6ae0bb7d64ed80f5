// Stand-in for RhinoCommon's Rhino.DocObjects.ObjectAttributes and ObjectColorSource: name, layer, colour, groups, user strings and user data of an object.
using System.Drawing;
using Rhino.FileIO;
using Rhino.Runtime;

namespace Rhino.DocObjects
{
    /// <summary>
    /// Only two of RhinoCommon's values; its ColorFromMaterial and ColorFromParent are absent here.
    /// </summary>
    public enum ObjectColorSource
    {
        ColorFromLayer = 0,
        ColorFromObject = 1,
    }

    public class ObjectAttributes : CommonObject
    {
        readonly Dictionary<string, string> userStrings_ = new Dictionary<string, string>();
        internal readonly List<int> Groups = new List<int>();

        public ObjectAttributes()
        {
        }

        public string Name { get; set; } = string.Empty;

        public int LayerIndex { get; set; }

        public ObjectColorSource ColorSource { get; set; }

        public Color ObjectColor { get; set; } = Color.Black;

        /// <summary>The indices of the groups the object is in, null when it is in none.</summary>
        public int[] GetGroupList() => Groups.Count == 0 ? null : Groups.ToArray();

        public string GetUserString(string key) => userStrings_.TryGetValue(key, out string value) ? value : null;

        /// <summary>A null value removes the key.</summary>
        public bool SetUserString(string key, string value)
        {
            if (string.IsNullOrEmpty(key))
                return false;
            if (value == null)
                userStrings_.Remove(key);
            else
                userStrings_[key] = value;
            return true;
        }

        internal IReadOnlyDictionary<string, string> UserStrings => userStrings_;

        public ObjectAttributes Duplicate()
        {
            var copy = new ObjectAttributes
            {
                Name = Name,
                LayerIndex = LayerIndex,
                ColorSource = ColorSource,
                ObjectColor = ObjectColor,
            };
            foreach (var pair in userStrings_)
                copy.userStrings_[pair.Key] = pair.Value;
            copy.Groups.AddRange(Groups);
            copy.CopyUserDataFrom(this);
            return copy;
        }

        internal void Write(BinaryArchiveWriter archive, bool withUserData)
        {
            archive.WriteString(Name ?? string.Empty);
            archive.WriteInt(LayerIndex);
            archive.WriteInt((int)ColorSource);
            archive.WriteInt(ObjectColor.ToArgb());
            archive.WriteInt(userStrings_.Count);
            foreach (var pair in userStrings_)
            {
                archive.WriteString(pair.Key);
                archive.WriteString(pair.Value);
            }
            archive.WriteIntArray(Groups);
            archive.WriteBool(withUserData);
            if (withUserData)
                archive.WriteUserData(UserData);
        }

        internal static ObjectAttributes Read(BinaryArchiveReader archive)
        {
            var attributes = new ObjectAttributes
            {
                Name = archive.ReadString(),
                LayerIndex = archive.ReadInt(),
                ColorSource = (ObjectColorSource)archive.ReadInt(),
                ObjectColor = Color.FromArgb(archive.ReadInt()),
            };
            int count = archive.ReadInt();
            for (int i = 0; i < count; i++)
            {
                string key = archive.ReadString();
                attributes.userStrings_[key] = archive.ReadString();
            }
            attributes.Groups.AddRange(archive.ReadIntArray());
            if (archive.ReadBool())
                archive.ReadUserData(attributes.UserData);
            return attributes;
        }
    }
}
