// Stand-in for AssetsTools.NET.Extra's AssetsManager, AssetsFileInstance, BundleFileInstance, UnityVersion, IMonoBehaviourTemplateGenerator and ValueBuilder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AssetsTools.NET.Extra
{
    public class AssetsFileInstance
    {
        public AssetsFile file;
        /// <summary>
        /// Null for an entry loaded from a bundle.
        /// </summary>
        public string path;
        public string name;
        internal BundleFileInstance parentBundle;
    }

    public class BundleFileInstance
    {
        public AssetBundleFile file;
        internal string path;
    }

    public class UnityVersion
    {
        private readonly string version;

        internal UnityVersion(string version)
        {
            this.version = version;
        }

        public override string ToString() => version;
    }

    public interface IMonoBehaviourTemplateGenerator : IDisposable
    {
        /// <summary>
        /// The layout of a script's MonoBehaviour: baseField's children followed by the script's
        /// serialized fields, or null when the script is not found.
        /// </summary>
        AssetTypeTemplateField GetTemplateField(AssetTypeTemplateField baseField, string assemblyName, string nameSpace, string className, UnityVersion unityVersion);
    }

    public static class ValueBuilder
    {
        /// <summary>
        /// A field tree with zero, empty-string and empty-array values for the template.
        /// </summary>
        public static AssetTypeValueField DefaultValueFieldFromTemplate(AssetTypeTemplateField template)
        {
            var field = new AssetTypeValueField { TemplateField = template };
            switch (template.ValueType)
            {
                case AssetValueType.None:
                    foreach (var child in template.Children) field.Children.Add(DefaultValueFieldFromTemplate(child));
                    break;
                case AssetValueType.Array:
                    field.Value = template.IsByteArray ? new AssetTypeValue(AssetValueType.ByteArray, new byte[0]) : new AssetTypeValue(AssetValueType.Array, new AssetTypeArrayInfo());
                    break;
                case AssetValueType.ByteArray: field.Value = new AssetTypeValue(template.ValueType, new byte[0]); break;
                case AssetValueType.String: field.Value = new AssetTypeValue(template.ValueType, ""); break;
                case AssetValueType.Bool: field.Value = new AssetTypeValue(template.ValueType, false); break;
                default: field.Value = new AssetTypeValue(template.ValueType, 0); break;
            }
            return field;
        }
    }

    public class AssetsManager
    {
        public bool UseTemplateFieldCache { get; set; }
        public IMonoBehaviourTemplateGenerator MonoTempGenerator { get; set; }
        private ClassPackageFile classPackage;
        private ClassDatabaseFile classDatabase;
        private readonly List<AssetsFileInstance> files = new List<AssetsFileInstance>();
        private readonly List<BundleFileInstance> bundles = new List<BundleFileInstance>();
        private readonly Dictionary<int, AssetTypeTemplateField> templateCache = new Dictionary<int, AssetTypeTemplateField>();

        public ClassPackageFile LoadClassPackage(string path)
        {
            classPackage = ClassPackageFile.Read(path);
            return classPackage;
        }

        public ClassDatabaseFile LoadClassDatabaseFromPackage(string version)
        {
            if (classPackage == null) throw new InvalidOperationException("No class package loaded");
            classDatabase = classPackage.GetDatabase(version);
            templateCache.Clear();
            return classDatabase;
        }

        /// <summary>
        /// Reads the file into memory; throws when it is not an assets file. A file already
        /// loaded is returned as it is.
        /// </summary>
        public AssetsFileInstance LoadAssetsFile(string path, bool loadDeps)
        {
            string fullPath = Path.GetFullPath(path);
            var loaded = files.FirstOrDefault(f => f.path != null && string.Equals(f.path, fullPath, StringComparison.OrdinalIgnoreCase));
            if (loaded != null) return loaded;
            // The whole file is copied into a MemoryStream, so the file on disk is not kept open
            // until UnloadAll, as it is when AssetsTools.NET reads through its file stream.
            var file = AssetsFile.Read(new AssetsFileReader(new MemoryStream(File.ReadAllBytes(fullPath))));
            var inst = new AssetsFileInstance { file = file, path = fullPath, name = Path.GetFileName(fullPath) };
            files.Add(inst);
            if (loadDeps) LoadDependencies(inst);
            return inst;
        }

        /// <summary>
        /// Reads the bundle into memory; throws when it is not a bundle. The format is never
        /// packed, so there is nothing to unpack.
        /// </summary>
        public BundleFileInstance LoadBundleFile(string path, bool unpackIfPacked)
        {
            string fullPath = Path.GetFullPath(path);
            var file = AssetBundleFile.Read(new AssetsFileReader(new MemoryStream(File.ReadAllBytes(fullPath))));
            var inst = new BundleFileInstance { file = file, path = fullPath };
            bundles.Add(inst);
            return inst;
        }

        public AssetsFileInstance LoadAssetsFileFromBundle(BundleFileInstance bunInst, int index, bool loadDeps)
        {
            var entry = bunInst.file.BlockAndDirInfo.DirectoryInfos[index];
            var loaded = files.FirstOrDefault(f => f.parentBundle == bunInst && f.name == entry.Name);
            if (loaded != null) return loaded;
            var file = AssetsFile.Read(new AssetsFileReader(new MemoryStream(bunInst.file.GetEntryData(entry))));
            var inst = new AssetsFileInstance { file = file, name = entry.Name, parentBundle = bunInst };
            files.Add(inst);
            if (loadDeps) LoadDependencies(inst);
            return inst;
        }

        /// <summary>
        /// Loads each dependency found beside the file, or in the same bundle.
        /// </summary>
        public void LoadDependencies(AssetsFileInstance inst)
        {
            foreach (string external in inst.file.Metadata.Externals)
                FindDependency(inst, external);
        }

        private AssetsFileInstance FindDependency(AssetsFileInstance inst, string external)
        {
            string name = Path.GetFileName(external);
            var loaded = files.FirstOrDefault(f => string.Equals(f.name, name, StringComparison.OrdinalIgnoreCase));
            if (loaded != null) return loaded;
            if (inst.parentBundle != null)
            {
                var entries = inst.parentBundle.file.BlockAndDirInfo.DirectoryInfos;
                int index = entries.FindIndex(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase));
                if (index >= 0) return LoadAssetsFileFromBundle(inst.parentBundle, index, true);
            }
            string dir = Path.GetDirectoryName(inst.path ?? inst.parentBundle?.path);
            string candidate = dir == null ? null : Path.Combine(dir, name);
            return candidate != null && File.Exists(candidate) ? LoadAssetsFile(candidate, true) : null;
        }

        /// <summary>
        /// Reads an asset, from its new data when it has been given some. The layout comes from
        /// the file's type tree, else from the class database; a MonoBehaviour without a type
        /// tree gets its script's fields from MonoTempGenerator.
        /// </summary>
        public AssetTypeValueField GetBaseField(AssetsFileInstance inst, AssetFileInfo info)
        {
            var template = GetTemplateBaseField(inst, info);
            return template.MakeValue(OpenData(inst, info), null);
        }

        private static AssetsFileReader OpenData(AssetsFileInstance inst, AssetFileInfo info)
        {
            if (info.NewData != null) return new AssetsFileReader(new MemoryStream(info.NewData));
            inst.file.Reader.Position = info.GetAbsoluteByteOffset(inst.file);
            return inst.file.Reader;
        }

        private AssetTypeTemplateField GetTemplateBaseField(AssetsFileInstance inst, AssetFileInfo info)
        {
            var meta = inst.file.Metadata;
            if (meta.TypeTreeEnabled)
            {
                var type = meta.FindTypeTreeTypeByID(info.TypeId, info.ScriptTypeIndex);
                if (type != null && type.Nodes.Count > 0)
                {
                    var fromTree = new AssetTypeTemplateField();
                    fromTree.FromTypeTree(type);
                    return fromTree;
                }
            }

            bool cacheable = UseTemplateFieldCache && info.TypeId != 114;
            if (cacheable && templateCache.TryGetValue(info.TypeId, out var cached)) return cached;
            var cls = classDatabase?.FindAssetClassByID(info.TypeId);
            if (cls == null) throw new InvalidDataException("No layout for class " + info.TypeId);
            var template = new AssetTypeTemplateField();
            int index = 0;
            template.FromNodes(cls.Nodes, ref index);
            if (info.TypeId == 114 && MonoTempGenerator != null) template = GetScriptTemplate(inst, info, template) ?? template;
            if (cacheable) templateCache[info.TypeId] = template;
            return template;
        }

        /// <summary>
        /// Follows the MonoBehaviour's m_Script to its MonoScript and asks the generator for that
        /// script's layout.
        /// </summary>
        private AssetTypeTemplateField GetScriptTemplate(AssetsFileInstance inst, AssetFileInfo info, AssetTypeTemplateField template)
        {
            var script = template.MakeValue(OpenData(inst, info), null)["m_Script"];
            if (script.IsDummy) return null;
            int fileId = script["m_FileID"].AsInt;
            var externals = inst.file.Metadata.Externals;
            var scriptInst = fileId == 0 ? inst : fileId <= externals.Count ? FindDependency(inst, externals[fileId - 1]) : null;
            var scriptInfo = scriptInst?.file.GetAssetInfo(script["m_PathID"].AsLong);
            if (scriptInfo == null) return null;
            var monoScript = GetBaseField(scriptInst, scriptInfo);
            return MonoTempGenerator.GetTemplateField(template, monoScript["m_AssemblyName"].AsString, monoScript["m_Namespace"].AsString,
                monoScript["m_ClassName"].AsString, new UnityVersion(inst.file.Metadata.UnityVersion));
        }

        /// <summary>
        /// Closes every file and bundle and lets the generator release the assemblies it read.
        /// </summary>
        public void UnloadAll()
        {
            foreach (var inst in files) inst.file.Close();
            foreach (var inst in bundles) inst.file.Close();
            files.Clear();
            bundles.Clear();
            templateCache.Clear();
            MonoTempGenerator?.Dispose();
        }
    }
}
