// Stand-in for LibCpp2IL's Il2CppTypeDefinition: a class of the game with its base class and fields.
using System.Collections.Generic;

namespace LibCpp2IL.Metadata
{
    public class Il2CppTypeDefinition
    {
        private readonly List<Il2CppFieldDefinition> fields;

        internal Il2CppTypeDefinition(string fullName, Il2CppTypeReflectionData baseType, List<Il2CppFieldDefinition> fields)
        {
            int dot = fullName.LastIndexOf('.');
            Namespace = dot < 0 ? "" : fullName.Substring(0, dot);
            Name = fullName.Substring(dot + 1);
            BaseType = baseType;
            this.fields = fields;
        }

        public string Name { get; }
        public string Namespace { get; }

        /// <summary>Null for a type without a base class.</summary>
        public Il2CppTypeReflectionData BaseType { get; }

        public Il2CppFieldDefinition[] Fields => fields.ToArray();
    }
}
