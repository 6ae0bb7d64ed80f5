/*
 * Builds throwaway game folders for Packer tests, and static helpers that write and read Unity
 * assets files with AssetsTools.NET. An instance creates a Guid-named temp root with an empty
 * Oyun.exe and, optionally, Oyun_Data and ModData. It can place mod files and runs the Packer's
 * non-public Main by reflection while capturing console output. NewFile sets the version and
 * type-tree flag, Add lays out an asset from the class package's nodes plus extra nodes, and Save
 * writes the file. Read and Manager load a file back with the same class database. Other helpers
 * emit a small assembly with Mono.Cecil, read a string back from it and build a WAV.
 */
using BindingFlags = System.Reflection.BindingFlags;
using AssetsTools.NET;
using AssetsTools.NET.Extra;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace UniversalPatcherGUI.Tests
{
    /// <summary>
    /// A tiny game folder (Oyun.exe, Oyun_Data, ModData) in a temp directory, written with the
    /// AssetsTools.NET stand-in's own writer, and the Packer's entry point run on it.
    /// </summary>
    internal sealed class TestGame : IDisposable
    {
        /// <summary>
        /// The same version is used for NewFile's metadata and for choosing the class database, so
        /// files are read with the layout they were written with.
        /// </summary>
        public const string Version = "2019.4.40f1";
        /// <summary>
        /// classdata.tpk has to be copied next to the test binaries; both Database and Manager load
        /// it from there.
        /// </summary>
        public static readonly string Tpk = Path.Combine(AppContext.BaseDirectory, "classdata.tpk");
        public readonly string Root = Path.Combine(Path.GetTempPath(), "packer-" + Guid.NewGuid().ToString("N"));
        public string Exe => Path.Combine(Root, "Oyun.exe");
        public string Data => Path.Combine(Root, "Oyun_Data");
        public string Managed => Path.Combine(Data, "Managed");

        public TestGame(bool withData = true, bool withMods = true)
        {
            Directory.CreateDirectory(Root);
            // An empty file is enough here, because Run passes only the executable's path to the
            // Packer.
            File.WriteAllBytes(Exe, new byte[0]);
            if (withData) Directory.CreateDirectory(Data);
            if (withMods) Directory.CreateDirectory(Path.Combine(Root, "ModData"));
        }

        public string DataFile(string rel) => Path.Combine(Data, rel);

        /// <summary>
        /// A byte array is written as raw bytes. Anything else is cast to string, so content of any
        /// other type throws InvalidCastException.
        /// </summary>
        public void Mod(string rel, object content)
        {
            string path = Path.Combine(Root, "ModData", rel);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (content is byte[] bytes) File.WriteAllBytes(path, bytes);
            else File.WriteAllText(path, (string)content);
        }

        public (int Code, string Output) Run() => RunPacker(Exe);

        /// <summary>
        /// Runs the Packer with a file of its output folder moved aside.
        /// </summary>
        public (int Code, string Output) RunWithout(string file)
        {
            // The file is renamed to .off and restored in finally, so it comes back even when the
            // Packer throws.
            File.Move(file, file + ".off");
            try { return Run(); }
            finally { File.Move(file + ".off", file); }
        }

        /// <summary>
        /// sharedassets0.assets with TextAsset 7 saying "eski", and a text mod making it "yeni".
        /// </summary>
        public void TextAssetMod()
        {
            var file = NewFile();
            // Class ID 49 is TextAsset, whose text is stored in m_Script.
            Add(file, 7, 49, v => v["m_Script"].AsString = "eski");
            Save(file, DataFile("sharedassets0.assets"));
            // The mod file is named after the target assets file and the asset's path ID (7), with
            // a .txt extension.
            Mod("sharedassets0.assets-7.txt", "yeni");
        }

        /// <summary>
        /// Reads asset 7 back from disk, so it reflects whatever the last Packer run wrote.
        /// </summary>
        public string TextAssetText => Read(DataFile("sharedassets0.assets"), 7)["m_Script"].AsString;

        /// <summary>
        /// The start of an IL2CPP metadata file in the LibCpp2IL stand-in's format: Unity's classes down to MonoBehaviour.
        /// </summary>
        public const string MetadataHeader = @"IL2CPP-METADATA 24
type UnityEngine.Object
type UnityEngine.Component : UnityEngine.Object
type UnityEngine.Behaviour : UnityEngine.Component
type UnityEngine.MonoBehaviour : UnityEngine.Behaviour
";

        public static (int Code, string Output) RunPacker(params string[] args)
        {
            // Main is found by its assembly-qualified type name and must be a non-public static
            // method returning Task<int>. GetAwaiter().GetResult() blocks until the task ends and
            // rethrows its exception without wrapping it in AggregateException.
            var main = Type.GetType("Lanteza.Packer.Program, LantezaPacker").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            var output = new StringWriter();
            var console = Console.Out;
            // Console.Out is process-wide, so output is captured only while Main runs and the old
            // writer is put back in finally.
            Console.SetOut(output);
            try { return (((Task<int>)main.Invoke(null, new object[] { args })).GetAwaiter().GetResult(), output.ToString()); }
            finally { Console.SetOut(console); }
        }

        public void Dispose() => Directory.Delete(Root, true);

        // ---- assets files in the stand-in's format ----

        private static ClassDatabaseFile database;

        /// <summary>
        /// Loads the class package once and reuses its database on later calls.
        /// </summary>
        private static ClassDatabaseFile Database
        {
            get
            {
                if (database != null) return database;
                var am = new AssetsManager();
                am.LoadClassPackage(Tpk);
                return database = am.LoadClassDatabaseFromPackage(Version);
            }
        }

        /// <summary>
        /// Nodes are given by level rather than parent links. Level 1 makes a field a direct child
        /// of the root class.
        /// </summary>
        public static TypeTreeNode Node(int level, string type, string name, bool aligned = false) =>
            new TypeTreeNode { Level = level, Type = type, Name = name, Aligned = aligned };

        public static AssetsFile NewFile(bool typeTree = true)
        {
            var file = new AssetsFile();
            file.Metadata.UnityVersion = Version;
            file.Metadata.TypeTreeEnabled = typeTree;
            return file;
        }

        /// <summary>
        /// Adds an asset laid out as the class package's class plus any extra nodes; the type is
        /// stored with the file (its nodes only when the file has a type tree).
        /// </summary>
        public static void Add(AssetsFile file, long pathId, int classId, Action<AssetTypeValueField> set, ushort script = 0xFFFF, params TypeTreeNode[] extra)
        {
            // Extra nodes go after the class's own nodes. A type is stored only once for each
            // class ID and script index pair, so later Adds with the same pair keep the first
            // nodes and their extras must match.
            var nodes = Database.FindAssetClassByID(classId).Nodes.Concat(extra).ToList();
            if (!file.Metadata.TypeTreeTypes.Any(t => t.TypeId == classId && t.ScriptTypeIndex == script))
                file.Metadata.TypeTreeTypes.Add(new TypeTreeType { TypeId = classId, ScriptTypeIndex = script, Nodes = nodes });
            var template = new AssetTypeTemplateField();
            template.FromTypeTree(new TypeTreeType { Nodes = nodes });
            // The value starts with defaults from the template, the callback sets what the test
            // needs, and the result is serialized into the asset's data.
            var value = ValueBuilder.DefaultValueFieldFromTemplate(template);
            set(value);
            var info = new AssetFileInfo { PathId = pathId, TypeId = classId, ScriptTypeIndex = script };
            info.SetNewData(value.WriteToByteArray());
            file.AssetInfos.Add(info);
        }

        public static void Save(AssetsFile file, string path)
        {
            // Disposing the writer in the using block closes the file before anyone reads it.
            using (var writer = new AssetsFileWriter(File.Create(path))) file.Write(writer, 0);
        }

        public static AssetsManager Manager(string managed = null)
        {
            var am = new AssetsManager();
            am.LoadClassPackage(Tpk);
            am.LoadClassDatabaseFromPackage(Version);
            // With a Managed folder given, MonoBehaviours in files without a type tree are laid
            // out from that folder's assemblies through Mono.Cecil.
            if (managed != null) am.MonoTempGenerator = new MonoCecilTempGenerator(managed);
            return am;
        }

        /// <summary>
        /// Reads one asset of a file back through the stand-in.
        /// </summary>
        public static AssetTypeValueField Read(string path, long pathId, string managed = null)
        {
            var am = Manager(managed);
            try
            {
                var inst = am.LoadAssetsFile(path, false);
                // The field is fully read before UnloadAll runs in finally, so the returned value
                // stays usable after the file is closed.
                return am.GetBaseField(inst, inst.file.GetAssetInfo(pathId));
            }
            finally { am.UnloadAll(); }
        }

        /// <summary>
        /// Assembly-CSharp.dll with Menu.Title() returning "Start" and DialogText, a
        /// MonoBehaviour with one serialized string m_text.
        /// </summary>
        public void WriteAssemblyCSharp()
        {
            Directory.CreateDirectory(Managed);
            var assembly = AssemblyDefinition.CreateAssembly(new AssemblyNameDefinition("Assembly-CSharp", new Version(1, 0)), "Assembly-CSharp.dll", ModuleKind.Dll);
            var module = assembly.MainModule;
            var menu = new TypeDefinition("", "Menu", TypeAttributes.Public | TypeAttributes.Class, module.TypeSystem.Object);
            var title = new MethodDefinition("Title", MethodAttributes.Public | MethodAttributes.Static, module.TypeSystem.String);
            // Title's body is ldstr "Start" followed by ret. TitleString relies on this order when
            // it reads the first instruction's operand.
            title.Body.GetILProcessor().Emit(OpCodes.Ldstr, "Start");
            title.Body.GetILProcessor().Emit(OpCodes.Ret);
            menu.Methods.Add(title);
            module.Types.Add(menu);
            var unity = new AssemblyNameReference("UnityEngine", new Version(0, 0));
            module.AssemblyReferences.Add(unity);
            // DialogText's base type is referenced through a UnityEngine assembly reference with
            // version 0.0. No UnityEngine assembly is written to Managed.
            var dialog = new TypeDefinition("", "DialogText", TypeAttributes.Public | TypeAttributes.Class, new TypeReference("UnityEngine", "MonoBehaviour", module, unity));
            dialog.Fields.Add(new FieldDefinition("m_text", FieldAttributes.Public, module.TypeSystem.String));
            module.Types.Add(dialog);
            assembly.Write(Path.Combine(Managed, "Assembly-CSharp.dll"));
        }

        public static string TitleString(string dll)
        {
            using (var module = ModuleDefinition.ReadModule(dll))
                return (string)module.Types.First(t => t.Name == "Menu").Methods.First(m => m.Name == "Title").Body.Instructions[0].Operand;
        }

        /// <summary>
        /// A 16-bit PCM WAV of the given length in data bytes.
        /// </summary>
        public static byte[] Wav(short channels, int frequency, int dataBytes)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // The RIFF size counts everything after its own field: 4 bytes of "WAVE", 24 of the
            // fmt chunk and 8 of the data header, plus the data. For 100 data bytes it is 136.
            w.Write("RIFF".ToCharArray()); w.Write(36 + dataBytes); w.Write("WAVE".ToCharArray());
            // A 16-byte fmt chunk with format 1 (PCM), then the channel count and sample rate.
            w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write(channels); w.Write(frequency);
            // Byte rate is rate × channels × 2 and block align is channels × 2, for 16-bit
            // samples. At 44100 Hz stereo these are 176400 and 4.
            w.Write(frequency * channels * 2); w.Write((short)(channels * 2)); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(dataBytes);
            // Each sample byte is i × 7 truncated to a byte, so the data is not all one value. An
            // odd dataBytes is written as given.
            for (int i = 0; i < dataBytes; i++) w.Write((byte)(i * 7));
            return ms.ToArray();
        }
    }
}
