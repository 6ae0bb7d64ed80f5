// Stand-in for AssetsTools.NET's AssetBundleFile, AssetBundleBlockAndDirInfo and AssetBundleDirectoryInfo, on the stand-in's own "LZBN" bundle format.
using System.Collections.Generic;
using System.IO;

namespace AssetsTools.NET
{
    /// <summary>
    /// Layout of a bundle: "LZBN", format version, entry count, then per entry its name, offset
    /// and size, then the entries' bytes (offsets are relative to the end of the table). An entry
    /// is an assets file or raw bytes such as a .resS.
    /// </summary>
    public class AssetBundleFile
    {
        private const string Magic = "LZBN";
        private const int FormatVersion = 1;

        public AssetBundleBlockAndDirInfo BlockAndDirInfo { get; } = new AssetBundleBlockAndDirInfo();
        internal AssetsFileReader Reader { get; private set; }
        private long dataOffset;

        internal static AssetBundleFile Read(AssetsFileReader reader)
        {
            if (reader.BaseStream.Length < 8 || new string(reader.ReadChars(4)) != Magic || reader.ReadInt32() != FormatVersion)
                throw new InvalidDataException("Not a bundle file");
            var bundle = new AssetBundleFile { Reader = reader };
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                bundle.BlockAndDirInfo.DirectoryInfos.Add(new AssetBundleDirectoryInfo { Name = reader.ReadCountString(), Offset = reader.ReadInt64(), DecompressedSize = reader.ReadInt64() });
            bundle.dataOffset = reader.Position;
            return bundle;
        }

        internal byte[] GetEntryData(AssetBundleDirectoryInfo entry)
        {
            if (entry.NewData != null) return entry.NewData;
            if (entry.NewFile != null)
            {
                using (var ms = new MemoryStream())
                {
                    using (var writer = new AssetsFileWriter(ms)) entry.NewFile.Write(writer, 0);
                    return ms.ToArray();
                }
            }
            Reader.Position = dataOffset + entry.Offset;
            return Reader.ReadBytes((int)entry.DecompressedSize);
        }

        /// <summary>
        /// Writes the bundle uncompressed at filePos, with every entry's new data applied.
        /// </summary>
        public void Write(AssetsFileWriter writer, long filePos)
        {
            writer.BaseStream.Position = filePos;
            var entries = BlockAndDirInfo.DirectoryInfos;
            var datas = entries.ConvertAll(GetEntryData);
            writer.Write(Magic.ToCharArray());
            writer.Write(FormatVersion);
            writer.Write(entries.Count);
            long offset = 0;
            for (int i = 0; i < entries.Count; i++)
            {
                writer.WriteCountString(entries[i].Name);
                writer.Write(offset);
                writer.Write((long)datas[i].Length);
                offset += datas[i].Length;
            }
            foreach (var data in datas) writer.Write(data);
            writer.Flush();
        }

        public void Close()
        {
            Reader?.Dispose();
            Reader = null;
        }
    }

    public class AssetBundleBlockAndDirInfo
    {
        public List<AssetBundleDirectoryInfo> DirectoryInfos { get; } = new List<AssetBundleDirectoryInfo>();
    }

    public class AssetBundleDirectoryInfo
    {
        public string Name { get; set; }
        internal long Offset { get; set; }
        public long DecompressedSize { get; set; }
        internal byte[] NewData { get; private set; }
        internal AssetsFile NewFile { get; private set; }

        public void SetNewData(AssetsFile file)
        {
            NewFile = file;
            NewData = null;
        }

        public void SetNewData(byte[] data)
        {
            NewData = data;
            NewFile = null;
        }
    }
}
