// Stands in for RhinoCommon: Rhino.FileIO.BinaryArchiveReader, BinaryArchiveWriter and BinaryArchiveException.
// The stand-in's own format: little-endian values as System.IO.BinaryWriter writes them; strings
// as a present flag and the string; arrays as a count and the items; geometry as a type tag, its
// body and its user data; user data as the type's full name, its Guid and a length-prefixed body.
using System.Text;
using Rhino.DocObjects.Custom;
using Rhino.Geometry;

namespace Rhino.FileIO
{
    public class BinaryArchiveException : IOException
    {
        public BinaryArchiveException(string message) : base(message) { }
    }

    public partial class BinaryArchiveWriter
    {
        readonly BinaryWriter writer;

        /// <summary>Writes to the stream (left open).</summary>
        internal BinaryArchiveWriter(Stream stream)
        {
            writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true);
        }

        public bool WriteErrorOccured { get; set; }

        void Guard(Action write)
        {
            try
            {
                write();
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is NotSupportedException)
            {
                WriteErrorOccured = true;
                throw new BinaryArchiveException(e.Message);
            }
        }

        public void WriteBool(bool value) => Guard(() => writer.Write(value));
        public void WriteInt(int value) => Guard(() => writer.Write(value));
        public void WriteDouble(double value) => Guard(() => writer.Write(value));
        public void WriteGuid(Guid value) => Guard(() => writer.Write(value.ToByteArray()));

        public void WriteString(string value) => Guard(() =>
        {
            writer.Write(value != null);
            if (value != null)
                writer.Write(value);
        });

        public void WriteIntArray(IEnumerable<int> value) => WriteArray(value, WriteInt);

        public void WriteGuidArray(IEnumerable<Guid> value) => WriteArray(value, WriteGuid);

        /// <summary>The count, then each item; null is written as an empty array.</summary>
        void WriteArray<T>(IEnumerable<T> value, Action<T> write)
        {
            var items = value?.ToArray() ?? Array.Empty<T>();
            WriteInt(items.Length);
            foreach (var item in items)
                write(item);
        }

        public void WritePoint3d(Point3d value)
        {
            WriteDouble(value.X);
            WriteDouble(value.Y);
            WriteDouble(value.Z);
        }

        public void WriteInterval(Interval value)
        {
            WriteDouble(value.T0);
            WriteDouble(value.T1);
        }

        public void Write3dmChunkVersion(int major, int minor)
        {
            WriteInt(major);
            WriteInt(minor);
        }

        /// <summary>
        /// Only these sixteen settings are stored, and ReadMeshingParameters reads them back in
        /// this same order. RhinoCommon's writer also stores settings that are not among them, such
        /// as the texture range.
        /// </summary>
        public void WriteMeshingParameters(MeshingParameters value)
        {
            var mp = value ?? new MeshingParameters();
            WriteBool(mp.ComputeCurvature);
            WriteBool(mp.ClosedObjectPostProcess);
            WriteDouble(mp.GridAmplification);
            WriteDouble(mp.GridAngle);
            WriteDouble(mp.GridAspectRatio);
            WriteInt(mp.GridMaxCount);
            WriteInt(mp.GridMinCount);
            WriteBool(mp.JaggedSeams);
            WriteDouble(mp.MaximumEdgeLength);
            WriteDouble(mp.MinimumEdgeLength);
            WriteDouble(mp.MinimumTolerance);
            WriteDouble(mp.RefineAngle);
            WriteBool(mp.RefineGrid);
            WriteDouble(mp.RelativeTolerance);
            WriteBool(mp.SimplePlanes);
            WriteDouble(mp.Tolerance);
        }

        /// <summary>Writes the geometry with its user data; null is written as an empty tag.</summary>
        public void WriteGeometry(GeometryBase value)
        {
            if (value == null)
            {
                WriteString("");
                return;
            }
            WriteString(value.ArchiveTag);
            value.WriteBody(this);
            WriteUserData(value.UserData);
        }

        /// <summary>Writes the items whose ShouldWrite is true.</summary>
        internal void WriteUserData(UserDataList list)
        {
            var items = list.Where(u => u.ShouldWrite).ToList();
            WriteInt(items.Count);
            foreach (var data in items)
            {
                WriteString(data.GetType().FullName);
                WriteGuid(data.GetType().GUID);
                using var body = new MemoryStream();
                var sub = new BinaryArchiveWriter(body);
                bool ok = data.CallWrite(sub);
                WriteBool(ok && !sub.WriteErrorOccured);
                var bytes = body.ToArray();
                WriteInt(bytes.Length);
                Guard(() => writer.Write(bytes));
            }
        }
    }

    public partial class BinaryArchiveReader
    {
        readonly BinaryReader reader;

        /// <summary>Reads from the stream (left open).</summary>
        internal BinaryArchiveReader(Stream stream)
        {
            reader = new BinaryReader(stream, Encoding.UTF8, leaveOpen: true);
        }

        public bool ReadErrorOccured { get; set; }

        T Guard<T>(Func<T> read)
        {
            try
            {
                return read();
            }
            catch (Exception e) when (e is IOException || e is FormatException || e is ObjectDisposedException || e is NotSupportedException)
            {
                ReadErrorOccured = true;
                throw new BinaryArchiveException(e.Message);
            }
        }

        public bool ReadBool() => Guard(reader.ReadBoolean);
        public int ReadInt() => Guard(reader.ReadInt32);
        public double ReadDouble() => Guard(reader.ReadDouble);
        public Guid ReadGuid() => Guard(() => new Guid(reader.ReadBytes(16) is { Length: 16 } b ? b : throw new EndOfStreamException()));

        public string ReadString() => Guard(() => reader.ReadBoolean() ? reader.ReadString() : null);

        int ReadCount()
        {
            int n = ReadInt();
            if (n < 0)
            {
                ReadErrorOccured = true;
                throw new BinaryArchiveException($"Negative count {n} in archive");
            }
            return n;
        }

        public int[] ReadIntArray() => ReadArray(ReadInt);

        public Guid[] ReadGuidArray() => ReadArray(ReadGuid);

        T[] ReadArray<T>(Func<T> read)
        {
            int n = ReadCount();
            var items = new T[n];
            for (int i = 0; i < n; i++)
                items[i] = read();
            return items;
        }

        public Point3d ReadPoint3d() => new Point3d(ReadDouble(), ReadDouble(), ReadDouble());

        public Interval ReadInterval() => new Interval(ReadDouble(), ReadDouble());

        public void Read3dmChunkVersion(out int major, out int minor)
        {
            major = ReadInt();
            minor = ReadInt();
        }

        public MeshingParameters ReadMeshingParameters() => new MeshingParameters
        {
            ComputeCurvature = ReadBool(),
            ClosedObjectPostProcess = ReadBool(),
            GridAmplification = ReadDouble(),
            GridAngle = ReadDouble(),
            GridAspectRatio = ReadDouble(),
            GridMaxCount = ReadInt(),
            GridMinCount = ReadInt(),
            JaggedSeams = ReadBool(),
            MaximumEdgeLength = ReadDouble(),
            MinimumEdgeLength = ReadDouble(),
            MinimumTolerance = ReadDouble(),
            RefineAngle = ReadDouble(),
            RefineGrid = ReadBool(),
            RelativeTolerance = ReadDouble(),
            SimplePlanes = ReadBool(),
            Tolerance = ReadDouble(),
        };

        /// <summary>Reads geometry written by WriteGeometry, with its user data; null for an empty tag.</summary>
        public GeometryBase ReadGeometry()
        {
            string tag = ReadString();
            GeometryBase g;
            switch (tag)
            {
                case "":
                case null:
                    return null;
                case "Curve": g = Curve.ReadBody(this); break;
                case "Surface": g = Surface.ReadBody(this); break;
                case "Brep": g = Brep.ReadBody(this); break;
                case "Mesh": g = Mesh.ReadBody(this); break;
                case "TextDot": g = TextDot.ReadBody(this); break;
                default:
                    ReadErrorOccured = true;
                    throw new BinaryArchiveException($"Unknown geometry type '{tag}' in archive");
            }
            ReadUserData(g.UserData);
            return g;
        }

        /// <summary>Reads user data into the list. Items whose Read fails are dropped and set ReadErrorOccured.</summary>
        internal void ReadUserData(UserDataList list)
        {
            int n = ReadCount();
            for (int i = 0; i < n; i++)
            {
                string name = ReadString();
                Guid id = ReadGuid();
                bool written = ReadBool();
                int length = ReadCount();
                var bytes = Guard(() => reader.ReadBytes(length));
                if (bytes.Length != length)
                {
                    ReadErrorOccured = true;
                    throw new BinaryArchiveException("Archive ends inside user data");
                }
                // Data of a type that is not loaded is skipped, as is data whose Write failed.
                var data = UserData.Create(UserData.FindType(id, name));
                if (data == null || !written)
                    continue;
                var sub = new BinaryArchiveReader(new MemoryStream(bytes));
                bool ok;
                try
                {
                    ok = data.CallRead(sub) && !sub.ReadErrorOccured;
                }
                catch (BinaryArchiveException)
                {
                    ok = false;
                }
                if (ok)
                    list.Add(data);
                else
                    ReadErrorOccured = true;
            }
        }
    }
}
