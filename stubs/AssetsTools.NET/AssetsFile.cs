// Stand-in for AssetsTools.NET's AssetsFile, AssetsFileMetadata and AssetFileInfo, on the stand-in's own "LZAS" file format.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AssetsTools.NET
{
    /// <summary>
    /// Layout of an assets file: "LZAS", format version, Unity version, type-tree flag, the types
    /// (class ID, script index, nodes when the flag is set), the dependency names, the asset table
    /// (path ID, class ID, script index, offset, size), the data offset, then the 8-aligned data.
    /// Integers are little-endian; strings are an int32 byte count and UTF-8 bytes.
    /// </summary>
    public class AssetsFile
    {
        private const string Magic = "LZAS";
        private const int FormatVersion = 1;

        public AssetsFileMetadata Metadata { get; } = new AssetsFileMetadata();
        public List<AssetFileInfo> AssetInfos => Metadata.AssetInfos;
        public AssetsFileReader Reader { get; private set; }
        /// <summary>
        /// Absolute position of the data block, which asset offsets are relative to.
        /// </summary>
        internal long DataOffset { get; private set; }

        public AssetFileInfo GetAssetInfo(long pathId)
        {
            return AssetInfos.FirstOrDefault(i => i.PathId == pathId);
        }

        internal static AssetsFile Read(AssetsFileReader reader)
        {
            if (reader.BaseStream.Length < 8 || new string(reader.ReadChars(4)) != Magic || reader.ReadInt32() != FormatVersion)
                throw new InvalidDataException("Not an assets file");
            var file = new AssetsFile { Reader = reader };
            var meta = file.Metadata;
            meta.UnityVersion = reader.ReadCountString();
            meta.TypeTreeEnabled = reader.ReadBoolean();
            int typeCount = reader.ReadInt32();
            for (int i = 0; i < typeCount; i++)
            {
                var type = new TypeTreeType { TypeId = reader.ReadInt32(), ScriptTypeIndex = reader.ReadUInt16() };
                int nodeCount = reader.ReadInt32();
                for (int n = 0; n < nodeCount; n++)
                    type.Nodes.Add(new TypeTreeNode { Level = reader.ReadInt32(), Type = reader.ReadCountString(), Name = reader.ReadCountString(), Aligned = reader.ReadBoolean() });
                meta.TypeTreeTypes.Add(type);
            }
            int externalCount = reader.ReadInt32();
            for (int i = 0; i < externalCount; i++) meta.Externals.Add(reader.ReadCountString());
            int assetCount = reader.ReadInt32();
            for (int i = 0; i < assetCount; i++)
            {
                meta.AssetInfos.Add(new AssetFileInfo
                {
                    PathId = reader.ReadInt64(),
                    TypeId = reader.ReadInt32(),
                    ScriptTypeIndex = reader.ReadUInt16(),
                    ByteOffset = reader.ReadInt64(),
                    ByteSize = reader.ReadInt32()
                });
            }
            file.DataOffset = reader.ReadInt64();
            return file;
        }

        /// <summary>
        /// Writes the whole file at filePos; assets given new data are written with it.
        /// </summary>
        public void Write(AssetsFileWriter writer, long filePos)
        {
            writer.BaseStream.Position = filePos;
            var datas = AssetInfos.Select(i => i.GetData(this)).ToList();
            writer.Write(Magic.ToCharArray());
            writer.Write(FormatVersion);
            writer.WriteCountString(Metadata.UnityVersion);
            writer.Write(Metadata.TypeTreeEnabled);
            writer.Write(Metadata.TypeTreeTypes.Count);
            foreach (var type in Metadata.TypeTreeTypes)
            {
                writer.Write(type.TypeId);
                writer.Write(type.ScriptTypeIndex);
                var nodes = Metadata.TypeTreeEnabled ? type.Nodes : new List<TypeTreeNode>();
                writer.Write(nodes.Count);
                foreach (var node in nodes)
                {
                    writer.Write(node.Level);
                    writer.WriteCountString(node.Type);
                    writer.WriteCountString(node.Name);
                    writer.Write(node.Aligned);
                }
            }
            writer.Write(Metadata.Externals.Count);
            foreach (var external in Metadata.Externals) writer.WriteCountString(external);
            writer.Write(AssetInfos.Count);
            var offsets = new List<long>();
            long offset = 0;
            for (int i = 0; i < AssetInfos.Count; i++)
            {
                var info = AssetInfos[i];
                writer.Write(info.PathId);
                writer.Write(info.TypeId);
                writer.Write(info.ScriptTypeIndex);
                writer.Write(offset);
                writer.Write(datas[i].Length);
                offsets.Add(offset);
                offset = Align8(offset + datas[i].Length);
            }
            long dataOffset = Align8(writer.Position - filePos + 8);
            writer.Write(dataOffset);
            for (int i = 0; i < datas.Count; i++)
            {
                while (writer.Position - filePos < dataOffset + offsets[i]) writer.Write((byte)0);
                writer.Write(datas[i]);
            }
            writer.Flush();
        }

        private static long Align8(long value) => (value + 7) & ~7L;

        public void Close()
        {
            Reader?.Dispose();
            Reader = null;
        }
    }

    public class AssetsFileMetadata
    {
        public string UnityVersion { get; set; }
        public bool TypeTreeEnabled { get; set; }
        public List<TypeTreeType> TypeTreeTypes { get; } = new List<TypeTreeType>();
        /// <summary>
        /// File names of the other assets files that PPtr file IDs 1, 2, ... point into.
        /// </summary>
        internal List<string> Externals { get; } = new List<string>();
        internal List<AssetFileInfo> AssetInfos { get; } = new List<AssetFileInfo>();

        public TypeTreeType FindTypeTreeTypeByID(int id)
        {
            return TypeTreeTypes.FirstOrDefault(t => t.TypeId == id);
        }

        public TypeTreeType FindTypeTreeTypeByID(int id, ushort scriptIndex)
        {
            return TypeTreeTypes.FirstOrDefault(t => t.TypeId == id && (id != 114 || t.ScriptTypeIndex == scriptIndex));
        }
    }

    public class AssetFileInfo
    {
        public long PathId { get; set; }
        public int TypeId { get; set; }
        /// <summary>
        /// For MonoBehaviours, the script index of the asset's type; 0xFFFF otherwise.
        /// </summary>
        public ushort ScriptTypeIndex { get; set; } = 0xFFFF;
        internal long ByteOffset { get; set; }
        internal int ByteSize { get; set; }
        internal byte[] NewData { get; private set; }

        /// <summary>
        /// This stub only stores replacement bytes, and Write always writes every asset listed in
        /// AssetInfos; AssetsTools.NET can also mark an asset as removed.
        /// </summary>
        public void SetNewData(byte[] data)
        {
            NewData = data;
        }

        public long GetAbsoluteByteOffset(AssetsFile file)
        {
            return file.DataOffset + ByteOffset;
        }

        internal byte[] GetData(AssetsFile file)
        {
            if (NewData != null) return NewData;
            file.Reader.Position = GetAbsoluteByteOffset(file);
            return file.Reader.ReadBytes(ByteSize);
        }
    }
}
