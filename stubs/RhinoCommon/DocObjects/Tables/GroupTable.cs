// Stand-in for RhinoCommon's Rhino.DocObjects.Tables.GroupTable and GroupTableEventArgs: named groups of objects; every change raises RhinoDoc.GroupTableEvent.
using Rhino.FileIO;

namespace Rhino.DocObjects.Tables
{
    public class GroupTable
    {
        readonly RhinoDoc doc_;
        readonly List<Group> groups_ = new List<Group>();

        internal GroupTable(RhinoDoc doc)
        {
            doc_ = doc;
        }

        internal IEnumerable<Group> Active => groups_.Where(g => !g.IsDeleted);

        /// <summary>Returns the new group's index, -1 if a group of that name exists.</summary>
        public int Add(string groupName) => Add(groupName, Array.Empty<Guid>());

        public int Add(string groupName, IEnumerable<Guid> objectIds)
        {
            if (string.IsNullOrEmpty(groupName) || Active.Any(g => string.Equals(g.Name, groupName, StringComparison.OrdinalIgnoreCase)))
                return -1;
            var group = new Group { Name = groupName, Index = groups_.Count };
            groups_.Add(group);
            foreach (Guid id in objectIds)
                Join(group.Index, id);
            doc_.OnGroupTableEvent(group.Index);
            return group.Index;
        }

        public bool AddToGroup(int groupIndex, Guid objectId)
        {
            if (!Join(groupIndex, objectId))
                return false;
            doc_.OnGroupTableEvent(groupIndex);
            return true;
        }

        bool Join(int groupIndex, Guid objectId)
        {
            var group = FindIndex(groupIndex);
            var obj = doc_.Objects.FindId(objectId);
            if (group == null || group.IsDeleted || obj == null || obj.Attributes.Groups.Contains(groupIndex))
                return false;
            obj.Attributes.Groups.Add(groupIndex);
            return true;
        }

        public Group FindIndex(int index) => index >= 0 && index < groups_.Count ? groups_[index] : null;

        public string GroupName(int groupIndex) => FindIndex(groupIndex)?.Name;

        public RhinoObject[] GroupMembers(int groupIndex)
        {
            return doc_.Objects.Where(o => o.Attributes.Groups.Contains(groupIndex)).ToArray();
        }

        /// <summary>Removes the group and its members' membership; the index stays taken.</summary>
        public bool Delete(int groupIndex)
        {
            var group = FindIndex(groupIndex);
            if (group == null || group.IsDeleted)
                return false;
            foreach (var obj in GroupMembers(groupIndex))
                obj.Attributes.Groups.Remove(groupIndex);
            group.IsDeleted = true;
            doc_.OnGroupTableEvent(groupIndex);
            return true;
        }

        internal void Write(BinaryArchiveWriter archive)
        {
            archive.WriteInt(groups_.Count);
            foreach (var group in groups_)
            {
                archive.WriteString(group.Name);
                archive.WriteBool(group.IsDeleted);
            }
        }

        internal void Read(BinaryArchiveReader archive)
        {
            groups_.Clear();
            int count = archive.ReadInt();
            for (int i = 0; i < count; i++)
                groups_.Add(new Group { Name = archive.ReadString(), IsDeleted = archive.ReadBool(), Index = i });
        }
    }

    public class GroupTableEventArgs : EventArgs
    {
        internal GroupTableEventArgs(RhinoDoc document, int groupIndex)
        {
            Document = document;
            GroupIndex = groupIndex;
        }

        public RhinoDoc Document { get; }

        public int GroupIndex { get; }
    }
}
