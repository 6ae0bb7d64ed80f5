// Stand-in for LibCpp2IL's Il2CppFieldDefinition: a field of a type in the metadata.
using System.Reflection;

namespace LibCpp2IL.Metadata
{
    public class Il2CppFieldDefinition
    {
        internal Il2CppFieldDefinition(string name, Il2CppTypeReflectionData fieldType, FieldAttributes attributes)
        {
            Name = name;
            FieldType = fieldType;
            Attributes = attributes;
        }

        public string Name { get; }
        public Il2CppTypeReflectionData FieldType { get; }
        public FieldAttributes Attributes { get; }
    }
}
