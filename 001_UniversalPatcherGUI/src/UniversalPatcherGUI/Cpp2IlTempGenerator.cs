/*
 * Builds AssetsTools.NET type templates for serialized script components from IL2CPP metadata
 * loaded through LibCpp2IL. The metadata lives in LibCpp2IL's static state, so the constructor
 * loads it once per process and each lookup method checks it first. The lookups find a type
 * definition by class name, by position in the type table, or by which type declares a given field
 * name. They all end in CreateTemplateRecursive, which keeps the caller's root node and header
 * children and then appends one child per serializable field of the type and its script base
 * classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AssetsTools.NET;
using AssetsTools.NET.Extra;
using LibCpp2IL;
using LibCpp2IL.Metadata;

namespace UniversalPatcherGUI
{
    public class Cpp2IlTempGenerator : IMonoBehaviourTemplateGenerator
    {
        private string metaPath;
        private string asmPath;

        /// <summary>
        /// Loads only when no metadata is present yet, so a second instance reuses whatever the
        /// first one loaded, even if its paths or version differ. Load failures are swallowed here
        /// and only show up later as null results from the lookup methods.
        /// </summary>
        public Cpp2IlTempGenerator(string metaPath, string asmPath, int[] version)
        {
            this.metaPath = metaPath;
            this.asmPath = asmPath;

            // Init LibCpp2IL
            try
            {
                // Check if already loaded to avoid double load
                if (LibCpp2IlMain.TheMetadata == null)
                {
                    // Clears any partial LibCpp2IL state before loading the assembly and metadata
                    // with the given version.
                    LibCpp2IlMain.Reset();
                    LibCpp2IlMain.LoadFromFile(asmPath, metaPath, version);
                }
            }
            catch 
            {
                // Swallow init errors here, defer to find failure
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The first pass needs a namespace match only when a namespace is given. Returns null when
        /// metadata is missing, when no type matches or when building throws.
        /// </summary>
        public AssetTypeTemplateField GetTemplateField(AssetTypeTemplateField baseField, string assemblyName, string nameSpace, string className, UnityVersion unityVersion)
        {
             if (LibCpp2IlMain.TheMetadata == null) return null;

            try
            {
                // Find type in LibCpp2IL metadata
                var typeDef = LibCpp2IlMain.TheMetadata.typeDefs.FirstOrDefault(t => 
                    t.Name == className && (string.IsNullOrEmpty(nameSpace) || t.Namespace == nameSpace));
                
                // Fallback to just name search
                if (typeDef == null)
                {
                    // Matches on the simple name alone, so a type with the same name in another
                    // namespace can be returned when the namespace search finds nothing.
                    typeDef = LibCpp2IlMain.TheMetadata.typeDefs.FirstOrDefault(t => t.Name == className);
                }

                if (typeDef != null)
                {
                    return CreateTemplateRecursive(baseField, typeDef);
                }
            }
            catch { }

            return null;
        }

        public AssetTypeTemplateField GetTemplateByIndex(AssetTypeTemplateField baseField, int scriptIndex)
        {
             if (LibCpp2IlMain.TheMetadata == null) return null;

            try
            {
                // The index is treated as a direct position in the metadata's type definition
                // table; out-of-range values, including negatives, give null.
                if (scriptIndex >= 0 && scriptIndex < LibCpp2IlMain.TheMetadata.typeDefs.Length)
                {
                    return CreateTemplateRecursive(baseField, LibCpp2IlMain.TheMetadata.typeDefs[scriptIndex]);
                }
            }
            catch {}
            return null;
        }

        /// <summary>
        /// Picks the first type that declares the field itself or in up to nine base classes. Types
        /// whose names contain "Text", "TMP" or "Input" (case-sensitive) are tried first, so a
        /// field name shared by many types resolves to a text-like type when one has it.
        /// </summary>
        public AssetTypeTemplateField GetTemplateByFieldName(AssetTypeTemplateField baseField, string fieldName)
        {
            if (LibCpp2IlMain.TheMetadata == null) return null;

            try
            {
                // Priority: text-like types (Text, TMP, Input) are searched first
                var candidates = LibCpp2IlMain.TheMetadata.typeDefs.Where(t => 
                    t.Name.Contains("Text") || t.Name.Contains("TMP") || t.Name.Contains("Input")
                );
                
                foreach(var t in candidates)
                {
                    if (HasFieldRecursive(t, fieldName))
                    {
                        return CreateTemplateRecursive(baseField, t);
                    }
                }
                
                // Fallback: Scan ALL types
                foreach(var t in LibCpp2IlMain.TheMetadata.typeDefs)
                {
                    // This pass checks the preferred candidates again, but they have already
                    // failed, so only the remaining types can match here.
                    if (HasFieldRecursive(t, fieldName))
                        return CreateTemplateRecursive(baseField, t);
                }
            }
            catch {}
            return null;
        }
        
        /// <summary>
        /// Checks every declared field, whatever its attributes, and follows base classes without
        /// stopping at engine types. The depth cap allows at most ten types in the chain.
        /// </summary>
        private bool HasFieldRecursive(Il2CppTypeDefinition typeDef, string fieldName)
        {
            var curr = typeDef;
            int depth = 0;
            while(curr != null && depth < 10)
            {
                if (curr.Fields.Any(f => f.Name == fieldName)) return true;
                curr = GetBaseClass(curr);
                depth++;
            }
            return false;
        }
        
        /// <summary>
        /// The base type reference is turned into a string and cut to its last dotted segment, e.g.
        /// "UnityEngine.UI.Text" becomes "Text". The first type definition with that simple name is
        /// returned, so namespaces play no part; any exception gives null, which ends the caller's
        /// walk.
        /// </summary>
        private Il2CppTypeDefinition GetBaseClass(Il2CppTypeDefinition typeDef)
        {
            if (typeDef.BaseType == null) return null;
            // BaseType is Il2CppTypeReference. Resolve name carefully.
            try 
            {
                var typeName = typeDef.BaseType.ToString();
                // Format is often Namespace.Name or just Name
                // Take the last part of a dotted name
                if (typeName.Contains(".")) typeName = typeName.Split('.').Last();
                
                // Simple name match
                return LibCpp2IlMain.TheMetadata.typeDefs.FirstOrDefault(t => t.Name == typeName);
            }
            catch { return null; }
        }

        /// <summary>
        /// The result keeps the name and type of the given root and its existing children, then
        /// adds the fields of the type and its script base classes.
        /// </summary>
        private AssetTypeTemplateField CreateTemplateRecursive(AssetTypeTemplateField baseField, Il2CppTypeDefinition typeDef)
        {
            var field = new AssetTypeTemplateField();
            field.Name = baseField.Name;
            field.Type = baseField.Type;
            field.ValueType = AssetValueType.None;
            field.IsAligned = true;
            field.HasValue = false;
            // AddRange puts the same child objects into the new list, so the header nodes are
            // shared with baseField rather than copied.
            field.Children = new List<AssetTypeTemplateField>();
            
            // Copy base structural children
            if(baseField.Children.Count > 0) field.Children.AddRange(baseField.Children);

            // We need to accumulate fields from the entire hierarchy (Base -> Derived)
            
            // 1. Build hierarchy chain (Child -> Parent -> ... -> Root)
            var chain = new Stack<Il2CppTypeDefinition>();
            var curr = typeDef;
            int depth = 0;
            while(curr != null && depth < 10)
            {
                // The walk ends at these names, so fields of the engine's native base classes are
                // not added; at most ten types are collected.
                if(curr.Name == "MonoBehaviour" || curr.Name == "Behaviour" || curr.Name == "Component" || curr.Name == "Object") 
                {
                    // Stop at the engine's native base classes
                    break; 
                }
                chain.Push(curr);
                curr = GetBaseClass(curr);
                depth++;
            }

            // 2. Iterate from Root to Derived to build field list
            while(chain.Count > 0)
            {
                // The derived type was pushed first, so popping yields the root script class first
                // and base-class fields come before derived ones.
                var type = chain.Pop();
                foreach(var f in type.Fields)
                {
                    // Unity serializes no static, const or [NonSerialized] field.
                    if ((f.Attributes & (FieldAttributes.Static | FieldAttributes.Literal | FieldAttributes.NotSerialized)) != 0) continue;
                    var sub = new AssetTypeTemplateField();
                    sub.Name = f.Name;
                    sub.Children = new List<AssetTypeTemplateField>();
                    
                    // Resolve Type Name safe
                    string typeName = "Unknown";
                    try { typeName = f.FieldType.ToString(); } catch {}
                    // The checks run in order and the first match wins. For example,
                    // "System.UInt64" lowercased contains "int64" and becomes Int64, and
                    // "System.Boolean" contains "bool" and becomes Bool. Any name containing
                    // "string" becomes String before the other checks run. Names that match
                    // nothing get None and no children.
                    sub.Type = typeName; 
                    
                    // Better Type Detection for Primitives
                    if (typeName.ToLower().Contains("string")) sub.ValueType = AssetValueType.String;
                    else if (typeName == "System.Int16" || typeName == "System.UInt16") sub.ValueType = AssetValueType.Int16;
                    else if (typeName == "System.Int32" || typeName == "System.UInt32") sub.ValueType = AssetValueType.Int32;
                    else if (typeName.ToLower().Contains("single") || typeName.ToLower().Contains("float")) sub.ValueType = AssetValueType.Float;
                    else if (typeName.ToLower().Contains("bool")) sub.ValueType = AssetValueType.Bool;
                    else if (typeName.ToLower().Contains("int64") || typeName.ToLower().Contains("long")) sub.ValueType = AssetValueType.Int64;
                    else if (typeName.ToLower().Contains("byte")) sub.ValueType = AssetValueType.UInt8;
                    else sub.ValueType = AssetValueType.None; 
                    // Only fields given a primitive value type carry a value; None fields are
                    // plain containers with an empty child list.
                    sub.HasValue = sub.ValueType != AssetValueType.None;
                    sub.IsAligned = true;
                    
                    field.Children.Add(sub);
                }
            }

            return field;
        }
    }
}
