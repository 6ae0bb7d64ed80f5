// Stand-in for LibCpp2IL's Il2CppFieldDefinition: a field of a type in the metadata.
namespace LibCpp2IL.Metadata
{
    public class Il2CppFieldDefinition
    {
        internal Il2CppFieldDefinition(string name, Il2CppTypeReflectionData fieldType)
        {
            Name = name;
            FieldType = fieldType;
        }

        public string Name { get; }
        public Il2CppTypeReflectionData FieldType { get; }
    }
}
