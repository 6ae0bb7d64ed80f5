// Stand-in for AssetsTools.NET's value model (AssetValueType, AssetTypeValue, AssetTypeArrayInfo, AssetTypeValueField).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AssetsTools.NET
{
    /// <summary>
    /// This stub's enum lacks the Int8, UInt16, Double and ManagedReferencesRegistry members that
    /// AssetsTools.NET's AssetValueType has.
    /// </summary>
    public enum AssetValueType
    {
        None,
        Bool,
        UInt8,
        Int16,
        Int32,
        UInt32,
        Int64,
        UInt64,
        Float,
        String,
        Array,
        ByteArray
    }

    public struct AssetTypeArrayInfo
    {
        public int size;
    }

    /// <summary>
    /// One leaf value. Setters store the object as given; the writer converts it to the field's
    /// type, so AsInt on a UInt64 field works.
    /// </summary>
    public class AssetTypeValue
    {
        private object value;

        internal AssetTypeValue(AssetValueType valueType, object value)
        {
            ValueType = valueType;
            this.value = value;
        }

        public AssetValueType ValueType { get; }

        internal object Raw => value;

        public bool AsBool { get => Convert.ToBoolean(value); set => this.value = value; }
        public int AsInt { get => Convert.ToInt32(value); set => this.value = value; }
        public uint AsUInt { get => Convert.ToUInt32(value); set => this.value = value; }
        public long AsLong { get => Convert.ToInt64(value); set => this.value = value; }
        public ulong AsULong { get => Convert.ToUInt64(value); set => this.value = value; }
        public float AsFloat { get => Convert.ToSingle(value); set => this.value = value; }
        public string AsString
        {
            get => value is byte[] b ? Encoding.UTF8.GetString(b) : Convert.ToString(value);
            set => this.value = value;
        }
        public byte[] AsByteArray
        {
            get => value as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(value));
            set => this.value = value;
        }
        public AssetTypeArrayInfo AsArray
        {
            get => value is AssetTypeArrayInfo a ? a : new AssetTypeArrayInfo { size = Convert.ToInt32(value) };
            set => this.value = value;
        }
    }

    /// <summary>
    /// A field read through a template. A name that is not found gives a dummy field, whose Value
    /// is null.
    /// </summary>
    public class AssetTypeValueField
    {
        public AssetTypeTemplateField TemplateField { get; internal set; }
        public AssetTypeValue Value { get; internal set; }
        public List<AssetTypeValueField> Children { get; set; } = new List<AssetTypeValueField>();
        public bool IsDummy { get; private set; }

        public string FieldName => TemplateField?.Name;

        internal static AssetTypeValueField Dummy() => new AssetTypeValueField { IsDummy = true };

        public AssetTypeValueField this[string name] => Get(name);

        public AssetTypeValueField Get(string name)
        {
            foreach (var child in Children)
            {
                if (child.FieldName == name) return child;
            }
            return Dummy();
        }

        public bool AsBool { get => Value.AsBool; set => Value.AsBool = value; }
        public int AsInt { get => Value.AsInt; set => Value.AsInt = value; }
        public uint AsUInt { get => Value.AsUInt; set => Value.AsUInt = value; }
        public long AsLong { get => Value.AsLong; set => Value.AsLong = value; }
        public ulong AsULong { get => Value.AsULong; set => Value.AsULong = value; }
        public float AsFloat { get => Value.AsFloat; set => Value.AsFloat = value; }
        public string AsString { get => Value.AsString; set => Value.AsString = value; }

        public byte[] WriteToByteArray()
        {
            using (var ms = new MemoryStream())
            {
                using (var writer = new AssetsFileWriter(ms)) Write(writer);
                return ms.ToArray();
            }
        }

        internal void Write(AssetsFileWriter writer)
        {
            var t = TemplateField;
            switch (t.ValueType)
            {
                case AssetValueType.None:
                    foreach (var child in Children) child.Write(writer);
                    break;
                case AssetValueType.Array:
                    if (t.IsByteArray) WriteBytes(writer, Value.AsByteArray);
                    else
                    {
                        // The element count comes from the children, not from the stored size.
                        writer.Write(Children.Count);
                        foreach (var child in Children) child.Write(writer);
                    }
                    break;
                case AssetValueType.ByteArray: WriteBytes(writer, Value.AsByteArray); break;
                case AssetValueType.String:
                    WriteBytes(writer, Value.Raw is byte[] raw ? raw : Encoding.UTF8.GetBytes(Value.AsString ?? ""));
                    break;
                case AssetValueType.Bool: writer.Write(Value.AsBool); break;
                case AssetValueType.UInt8: writer.Write(Convert.ToByte(Value.Raw)); break;
                case AssetValueType.Int16: writer.Write(Convert.ToInt16(Value.Raw)); break;
                case AssetValueType.Int32: writer.Write(Value.AsInt); break;
                case AssetValueType.UInt32: writer.Write(Value.AsUInt); break;
                case AssetValueType.Int64: writer.Write(Value.AsLong); break;
                case AssetValueType.UInt64: writer.Write(Value.AsULong); break;
                case AssetValueType.Float: writer.Write(Value.AsFloat); break;
            }
            if (t.IsAligned) writer.Align();
        }

        private static void WriteBytes(AssetsFileWriter writer, byte[] bytes)
        {
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }
    }
}
