// Stand-in for AssetsTools.NET's field layouts: AssetTypeTemplateField, TypeTreeType, TypeTreeNode and RefTypeManager.
using System;
using System.Collections.Generic;
using System.Text;

namespace AssetsTools.NET
{
    /// <summary>
    /// One node of a stored layout: its depth, Unity type name, field name and whether the data
    /// is padded to four bytes after it.
    /// </summary>
    public class TypeTreeNode
    {
        public int Level { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public bool Aligned { get; set; }
    }

    /// <summary>
    /// A type of an assets file: the class ID, the script index for MonoBehaviours (0xFFFF otherwise)
    /// and, when the file has a type tree, the field layout in depth-first order.
    /// </summary>
    public class TypeTreeType
    {
        public int TypeId { get; set; }
        public ushort ScriptTypeIndex { get; set; } = 0xFFFF;
        public List<TypeTreeNode> Nodes { get; set; } = new List<TypeTreeNode>();
    }

    /// <summary>
    /// Reference types of managed references. The stand-in's format has none.
    /// </summary>
    public class RefTypeManager
    {
    }

    public class AssetTypeTemplateField
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public AssetValueType ValueType { get; set; }
        public bool IsArray { get; set; }
        public bool IsAligned { get; set; }
        public bool HasValue { get; set; }
        public List<AssetTypeTemplateField> Children { get; set; } = new List<AssetTypeTemplateField>();

        /// <summary>
        /// An array whose element is a single byte is held as one byte array, not as children.
        /// </summary>
        internal bool IsByteArray => ValueType == AssetValueType.Array && Children.Count > 1 && Children[1].ValueType == AssetValueType.UInt8;

        public void FromTypeTree(TypeTreeType type)
        {
            int index = 0;
            FromNodes(type.Nodes, ref index);
        }

        internal void FromNodes(List<TypeTreeNode> nodes, ref int index)
        {
            var node = nodes[index++];
            Name = node.Name;
            Type = node.Type;
            ValueType = ValueTypeOf(node.Type);
            HasValue = ValueType != AssetValueType.None;
            IsArray = ValueType == AssetValueType.Array;
            IsAligned = node.Aligned;
            Children = new List<AssetTypeTemplateField>();
            while (index < nodes.Count && nodes[index].Level > node.Level)
            {
                var child = new AssetTypeTemplateField();
                child.FromNodes(nodes, ref index);
                Children.Add(child);
            }
        }

        /// <summary>
        /// Names outside this list give None and are read as a field with children; this includes
        /// primitives such as "double", "SInt8" and "UInt16", which AssetsTools.NET reads as values
        /// of their own type. In this stub a childless field of such a type reads no bytes at all.
        /// </summary>
        internal static AssetValueType ValueTypeOf(string type)
        {
            switch (type)
            {
                case "bool": return AssetValueType.Bool;
                case "UInt8": return AssetValueType.UInt8;
                case "SInt16": return AssetValueType.Int16;
                case "int": case "SInt32": return AssetValueType.Int32;
                case "unsigned int": case "UInt32": return AssetValueType.UInt32;
                case "SInt64": return AssetValueType.Int64;
                case "UInt64": return AssetValueType.UInt64;
                case "float": return AssetValueType.Float;
                case "string": return AssetValueType.String;
                case "Array": return AssetValueType.Array;
                case "TypelessData": return AssetValueType.ByteArray;
                default: return AssetValueType.None;
            }
        }

        /// <summary>
        /// refMan is only passed down to the children and is never read, so managed references are
        /// not read here, unlike in AssetsTools.NET.
        /// </summary>
        public AssetTypeValueField MakeValue(AssetsFileReader reader, RefTypeManager refMan)
        {
            var field = new AssetTypeValueField { TemplateField = this };
            switch (ValueType)
            {
                case AssetValueType.None:
                    foreach (var child in Children) field.Children.Add(child.MakeValue(reader, refMan));
                    break;
                case AssetValueType.Array:
                    if (!IsArray) throw new Exception("Cannot read value of field with children!");
                    int size = reader.ReadInt32();
                    if (size < 0 || size > reader.BaseStream.Length - reader.BaseStream.Position) throw new Exception("Invalid array size " + size + " in " + Name);
                    if (IsByteArray) field.Value = new AssetTypeValue(AssetValueType.ByteArray, reader.ReadBytes(size));
                    else
                    {
                        for (int i = 0; i < size; i++) field.Children.Add(Children[1].MakeValue(reader, refMan));
                        field.Value = new AssetTypeValue(AssetValueType.Array, new AssetTypeArrayInfo { size = size });
                    }
                    break;
                case AssetValueType.ByteArray:
                    field.Value = new AssetTypeValue(ValueType, ReadBytes(reader));
                    break;
                case AssetValueType.String:
                    field.Value = new AssetTypeValue(ValueType, Encoding.UTF8.GetString(ReadBytes(reader)));
                    break;
                case AssetValueType.Bool: field.Value = new AssetTypeValue(ValueType, reader.ReadBoolean()); break;
                case AssetValueType.UInt8: field.Value = new AssetTypeValue(ValueType, reader.ReadByte()); break;
                case AssetValueType.Int16: field.Value = new AssetTypeValue(ValueType, reader.ReadInt16()); break;
                case AssetValueType.Int32: field.Value = new AssetTypeValue(ValueType, reader.ReadInt32()); break;
                case AssetValueType.UInt32: field.Value = new AssetTypeValue(ValueType, reader.ReadUInt32()); break;
                case AssetValueType.Int64: field.Value = new AssetTypeValue(ValueType, reader.ReadInt64()); break;
                case AssetValueType.UInt64: field.Value = new AssetTypeValue(ValueType, reader.ReadUInt64()); break;
                case AssetValueType.Float: field.Value = new AssetTypeValue(ValueType, reader.ReadSingle()); break;
            }
            if (IsAligned) reader.Align();
            return field;
        }

        private static byte[] ReadBytes(AssetsFileReader reader)
        {
            int length = reader.ReadInt32();
            if (length < 0 || length > reader.BaseStream.Length - reader.BaseStream.Position) throw new Exception("Invalid length " + length);
            return reader.ReadBytes(length);
        }
    }
}
