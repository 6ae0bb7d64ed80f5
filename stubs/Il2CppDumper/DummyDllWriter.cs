// Stand-in for Il2CppDumper's dummy assembly output: the metadata's classes and fields as an assembly without code.
using System;
using System.Collections.Generic;
using System.IO;
using LibCpp2IL.Metadata;
using Mono.Cecil;

namespace Il2CppDumper
{
    internal class DummyDllWriter
    {
        public const string FileName = "Assembly-CSharp.dll";

        private readonly ModuleDefinition module;
        private readonly Dictionary<string, TypeDefinition> defined = new Dictionary<string, TypeDefinition>();
        private readonly Dictionary<string, TypeReference> corlibReferences = new Dictionary<string, TypeReference>();

        private DummyDllWriter(ModuleDefinition module)
        {
            this.module = module;
        }

        /// <summary>Writes every type of the metadata into outDir/Assembly-CSharp.dll; returns the number of types.</summary>
        public static int Write(Il2CppMetadata metadata, string outDir)
        {
            var name = new AssemblyNameDefinition(Path.GetFileNameWithoutExtension(FileName), new Version(0, 0, 0, 0));
            using var assembly = AssemblyDefinition.CreateAssembly(name, FileName, ModuleKind.Dll);
            var writer = new DummyDllWriter(assembly.MainModule);

            // All types go into one assembly named Assembly-CSharp. Il2CppDumper instead writes
            // one dummy assembly per image of the metadata, with methods and attributes as well.
            foreach (var t in metadata.typeDefs)
                writer.Define(t.Namespace, t.Name);
            foreach (var t in metadata.typeDefs)
            {
                var def = writer.defined[FullName(t.Namespace, t.Name)];
                if (t.BaseType != null) def.BaseType = writer.Resolve(t.BaseType.ToString());
                // Each field is made Public and the metadata's field attributes are ignored, so
                // static or literal fields become public instance fields. Il2CppDumper keeps each
                // field's attributes.
                foreach (var f in t.Fields)
                    def.Fields.Add(new FieldDefinition(f.Name, FieldAttributes.Public, writer.Resolve(f.FieldType.ToString())));
            }

            Directory.CreateDirectory(outDir);
            assembly.Write(Path.Combine(outDir, FileName));
            return metadata.typeDefs.Length;
        }

        private static string FullName(string ns, string name) => string.IsNullOrEmpty(ns) ? name : ns + "." + name;

        private TypeDefinition Define(string ns, string name)
        {
            string full = FullName(ns, name);
            if (defined.TryGetValue(full, out var existing)) return existing;
            // Each type becomes a public top-level class deriving from Object, whatever its kind
            // or nesting in the metadata.
            var def = new TypeDefinition(ns, name, TypeAttributes.Public | TypeAttributes.Class, module.TypeSystem.Object);
            module.Types.Add(def);
            defined[full] = def;
            return def;
        }

        /// <summary>
        /// A type by its full name: arrays ("T[]"), generic instances ("List`1&lt;T&gt;"), the metadata's own classes,
        /// corlib's types, and an empty placeholder class for any other name, as a dummy assembly holds.
        /// </summary>
        private TypeReference Resolve(string fullName)
        {
            if (fullName.EndsWith("[]")) return new ArrayType(Resolve(fullName.Substring(0, fullName.Length - 2)));

            int lt = fullName.IndexOf('<');
            if (lt > 0 && fullName.EndsWith(">"))
            {
                var args = SplitArguments(fullName.Substring(lt + 1, fullName.Length - lt - 2));
                var open = Resolve(fullName.Substring(0, lt));
                while (open.GenericParameters.Count < args.Count)
                    open.GenericParameters.Add(new GenericParameter("T" + open.GenericParameters.Count, open));
                var instance = new GenericInstanceType(open);
                foreach (var a in args) instance.GenericArguments.Add(Resolve(a));
                return instance;
            }

            if (defined.TryGetValue(fullName, out var def)) return def;
            if (corlibReferences.TryGetValue(fullName, out var known)) return known;
            var corlib = CorlibType(fullName);
            if (corlib != null) return corlib;

            int dot = fullName.LastIndexOf('.');
            string ns = dot < 0 ? "" : fullName.Substring(0, dot);
            string name = fullName.Substring(dot + 1);
            if (ns == "System" || ns.StartsWith("System."))
            {
                var reference = new TypeReference(ns, name, module, module.TypeSystem.CoreLibrary);
                corlibReferences[fullName] = reference;
                return reference;
            }
            return Define(ns, name);
        }

        private TypeReference CorlibType(string fullName)
        {
            var ts = module.TypeSystem;
            switch (fullName)
            {
                case "System.Object": return ts.Object;
                case "System.String": return ts.String;
                case "System.Boolean": return ts.Boolean;
                case "System.Char": return ts.Char;
                case "System.Byte": return ts.Byte;
                case "System.SByte": return ts.SByte;
                case "System.Int16": return ts.Int16;
                case "System.UInt16": return ts.UInt16;
                case "System.Int32": return ts.Int32;
                case "System.UInt32": return ts.UInt32;
                case "System.Int64": return ts.Int64;
                case "System.UInt64": return ts.UInt64;
                case "System.Single": return ts.Single;
                case "System.Double": return ts.Double;
                default: return null;
            }
        }

        private static List<string> SplitArguments(string list)
        {
            var result = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i] == '<') depth++;
                else if (list[i] == '>') depth--;
                else if (list[i] == ',' && depth == 0)
                {
                    result.Add(list.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            result.Add(list.Substring(start).Trim());
            return result;
        }
    }
}
