// Stand-in for LibCpp2IL's Il2CppMetadata, read from a plain-text stand-in of global-metadata.dat.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LibCpp2IL.Metadata
{
    /// <summary>
    /// The text format: a first line "IL2CPP-METADATA" (optionally followed by a version), then one line per type,
    /// "type Namespace.Name" or "type Namespace.Name : Base.FullName", each followed by its fields, one per line,
    /// "field Type.FullName fieldName", optionally followed by FieldAttributes names (e.g. "Static Literal", "NotSerialized";
    /// none means Public); type names hold no spaces. Blank lines and lines starting with '#' are skipped. The namespace is the
    /// part of the type name before its last dot; a name without a dot has an empty namespace.
    /// </summary>
    public class Il2CppMetadata
    {
        internal const string Magic = "IL2CPP-METADATA";

        public Il2CppTypeDefinition[] typeDefs;

        internal static Il2CppMetadata ReadFrom(string path)
        {
            var lines = File.ReadAllLines(path);
            if (lines.Length == 0 || !lines[0].StartsWith(Magic))
                throw new FormatException("Not a metadata file: " + path);

            var types = new List<Il2CppTypeDefinition>();
            List<Il2CppFieldDefinition> fields = null;
            for (int i = 1; i < lines.Length; i++)
            {
                var line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts[0] == "type" && (parts.Length == 2 || (parts.Length == 4 && parts[2] == ":")))
                {
                    fields = new List<Il2CppFieldDefinition>();
                    types.Add(new Il2CppTypeDefinition(parts[1], parts.Length == 4 ? new Il2CppTypeReflectionData(parts[3]) : null, fields));
                }
                else if (parts[0] == "field" && parts.Length >= 3 && fields != null)
                {
                    var attributes = parts.Length == 3 ? FieldAttributes.Public : parts.Skip(3).Aggregate((FieldAttributes)0, (a, name) => a | Enum.Parse<FieldAttributes>(name));
                    fields.Add(new Il2CppFieldDefinition(parts[2], new Il2CppTypeReflectionData(parts[1]), attributes));
                }
                else throw new FormatException($"{path}:{i + 1}: unreadable line: {line}");
            }
            return new Il2CppMetadata { typeDefs = types.ToArray() };
        }
    }
}
