// Stand-in for AssetsTools.NET.MonoCecil's MonoCecilTempGenerator: MonoBehaviour layouts from the game's managed DLLs, read with Mono.Cecil.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Cecil;

namespace AssetsTools.NET.Extra
{
    /// <summary>
    /// Adds a script's serialized fields (public or [SerializeField], not static, readonly or
    /// [NonSerialized]) to the MonoBehaviour base layout, base classes first. Arrays and List&lt;T&gt;
    /// become "vector" nodes, Unity object references PPtr nodes, enums int, [Serializable] classes
    /// and structs nested nodes. Field types the value model has no type for are left out.
    /// </summary>
    public class MonoCecilTempGenerator : IMonoBehaviourTemplateGenerator
    {
        private const int MaxDepth = 8;
        private readonly string managedPath;
        private readonly Dictionary<string, AssemblyDefinition> assemblies = new Dictionary<string, AssemblyDefinition>(StringComparer.OrdinalIgnoreCase);
        private DefaultAssemblyResolver resolver;

        public MonoCecilTempGenerator(string managedPath)
        {
            this.managedPath = managedPath;
        }

        public AssetTypeTemplateField GetTemplateField(AssetTypeTemplateField baseField, string assemblyName, string nameSpace, string className, UnityVersion unityVersion)
        {
            if (!assemblyName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)) assemblyName += ".dll";
            var assembly = LoadAssembly(assemblyName);
            var type = assembly?.MainModule.GetTypes().FirstOrDefault(t => t.Name == className && t.Namespace == (nameSpace ?? ""));
            if (type == null) return null;

            var root = new AssetTypeTemplateField
            {
                Name = baseField.Name,
                Type = baseField.Type,
                ValueType = AssetValueType.None,
                IsAligned = baseField.IsAligned,
                HasValue = false,
                Children = new List<AssetTypeTemplateField>(baseField.Children)
            };
            AddFields(root.Children, type, 0);
            return root;
        }

        private AssemblyDefinition LoadAssembly(string fileName)
        {
            if (assemblies.TryGetValue(fileName, out var loaded)) return loaded;
            string path = Path.Combine(managedPath, fileName);
            if (!File.Exists(path)) return null;
            if (resolver == null)
            {
                resolver = new DefaultAssemblyResolver();
                resolver.AddSearchDirectory(managedPath);
            }
            var assembly = AssemblyDefinition.ReadAssembly(path, new ReaderParameters { AssemblyResolver = resolver, InMemory = true });
            assemblies[fileName] = assembly;
            return assembly;
        }

        private void AddFields(List<AssetTypeTemplateField> fields, TypeDefinition type, int depth)
        {
            var baseType = Resolve(type.BaseType);
            if (baseType != null && !baseType.Namespace.StartsWith("UnityEngine") && baseType.FullName != "System.Object" && baseType.FullName != "System.ValueType")
                AddFields(fields, baseType, depth);

            foreach (var field in type.Fields)
            {
                if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsNotSerialized) continue;
                if (!field.IsPublic && !field.CustomAttributes.Any(a => a.AttributeType.Name == "SerializeField")) continue;
                var template = FieldTemplate(field.Name, field.FieldType, depth);
                if (template != null) fields.Add(template);
            }
        }

        private AssetTypeTemplateField FieldTemplate(string name, TypeReference type, int depth)
        {
            TypeReference element = null;
            if (type is ArrayType array && array.Rank == 1) element = array.ElementType;
            else if (type is GenericInstanceType generic && generic.ElementType.FullName == "System.Collections.Generic.List`1") element = generic.GenericArguments[0];
            if (element != null)
            {
                var data = FieldTemplate("data", element, depth + 1);
                if (data == null || depth >= MaxDepth) return null;
                var size = Node("size", "int", AssetValueType.Int32, false);
                var inner = Node("Array", "Array", AssetValueType.Array, true, size, data);
                return Node(name, "vector", AssetValueType.None, false, inner);
            }

            // Only these eight primitives get a node here, so double, short, ushort, sbyte and
            // char fields give null and are dropped. The library maps those types, and also lays
            // out Unity's own structs such as Vector3 and Color field by field, which this stub
            // has no case for.
            switch (type.FullName)
            {
                case "System.Boolean": return Node(name, "bool", AssetValueType.Bool, true);
                case "System.Byte": return Node(name, "UInt8", AssetValueType.UInt8, true);
                case "System.Int32": return Node(name, "int", AssetValueType.Int32, false);
                case "System.UInt32": return Node(name, "unsigned int", AssetValueType.UInt32, false);
                case "System.Int64": return Node(name, "SInt64", AssetValueType.Int64, false);
                case "System.UInt64": return Node(name, "UInt64", AssetValueType.UInt64, false);
                case "System.Single": return Node(name, "float", AssetValueType.Float, false);
                case "System.String": return Node(name, "string", AssetValueType.String, true);
            }

            var def = Resolve(type);
            if (def != null && def.IsEnum) return Node(name, "int", AssetValueType.Int32, false);
            if (IsUnityObject(type, def))
                return Node(name, "PPtr<" + type.Name + ">", AssetValueType.None, false,
                    Node("m_FileID", "int", AssetValueType.Int32, false), Node("m_PathID", "SInt64", AssetValueType.Int64, false));
            if (def != null && def.IsSerializable && !def.Namespace.StartsWith("System") && depth < MaxDepth)
            {
                var nested = Node(name, type.Name, AssetValueType.None, false);
                AddFields(nested.Children, def, depth + 1);
                return nested;
            }
            return null;
        }

        private bool IsUnityObject(TypeReference type, TypeDefinition def)
        {
            if (def == null) return type.Namespace.StartsWith("UnityEngine");
            for (int i = 0; def != null && i < 32; i++)
            {
                if (def.FullName == "UnityEngine.Object") return true;
                var next = Resolve(def.BaseType);
                if (next == null) return def.BaseType != null && def.BaseType.Namespace.StartsWith("UnityEngine");
                def = next;
            }
            return false;
        }

        private TypeDefinition Resolve(TypeReference type)
        {
            if (type == null) return null;
            try { return type.Resolve(); }
            catch (AssemblyResolutionException) { return null; }
        }

        private static AssetTypeTemplateField Node(string name, string type, AssetValueType valueType, bool aligned, params AssetTypeTemplateField[] children)
        {
            return new AssetTypeTemplateField
            {
                Name = name,
                Type = type,
                ValueType = valueType,
                IsArray = valueType == AssetValueType.Array,
                IsAligned = aligned,
                HasValue = valueType != AssetValueType.None,
                Children = children.ToList()
            };
        }

        /// <summary>
        /// Releases the assemblies read so far; later calls read them again.
        /// </summary>
        public void Dispose()
        {
            foreach (var assembly in assemblies.Values) assembly.Dispose();
            assemblies.Clear();
            resolver?.Dispose();
            resolver = null;
        }
    }
}
