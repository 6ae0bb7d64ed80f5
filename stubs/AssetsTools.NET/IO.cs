// Stand-in for AssetsTools.NET's AssetsFileReader and AssetsFileWriter: little-endian binary reader and writer with 4-byte alignment.
using System.IO;
using System.Text;

namespace AssetsTools.NET
{
    /// <summary>
    /// This stub reads little-endian only, while the library's reader also has a big-endian mode.
    /// </summary>
    public class AssetsFileReader : BinaryReader
    {
        public AssetsFileReader(Stream stream) : base(stream, Encoding.UTF8, false)
        {
        }

        public long Position
        {
            get => BaseStream.Position;
            set => BaseStream.Position = value;
        }

        internal void Align()
        {
            BaseStream.Position = (BaseStream.Position + 3) & ~3L;
        }

        internal string ReadCountString()
        {
            return Encoding.UTF8.GetString(ReadBytes(ReadInt32()));
        }
    }

    public class AssetsFileWriter : BinaryWriter
    {
        public AssetsFileWriter(Stream stream) : base(stream, Encoding.UTF8, false)
        {
        }

        public long Position => BaseStream.Position;

        public void Align()
        {
            while (BaseStream.Position % 4 != 0) Write((byte)0);
        }

        public void WriteCountString(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? "");
            Write(bytes.Length);
            Write(bytes);
        }
    }
}
