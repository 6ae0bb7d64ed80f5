/*
 * Tests how Cpp2IlTempGenerator and ManualTemplateGenerator build AssetsTools.NET template fields
 * for MonoBehaviour assets. Each test writes a metadata text with a small class hierarchy and a
 * 16-byte GameAssembly.dll to its own temp folder. Cpp2IlTempGenerator is then built over them and
 * looked up by assembly, namespace and class name, by type definition index, or by field name;
 * each result is checked as the child names that follow the four MonoBehaviour header fields. The
 * Text and TextMeshPro templates are checked against component bytes written by hand, and reading
 * must use up exactly those bytes. The constructor and Dispose both reset LibCpp2IL's static
 * state, so no test sees types another test loaded.
 */
using AssetsTools.NET;
using AssetsTools.NET.Extra;
using LibCpp2IL;
using Xunit;
using static UniversalPatcherGUI.Tests.TestGame;

namespace UniversalPatcherGUI.Tests
{
    /// <summary>
    /// Cpp2IlTempGenerator keeps its metadata in LibCpp2IL's static state, so its tests run one
    /// after another in this class and each starts from a reset.
    /// </summary>
    public class TemplateGeneratorTests : IDisposable
    {
        /// <summary>
        /// Index tests depend on the type order here. After the four UnityEngine types (0 to 3),
        /// Menu.Label is 4 and Game.TitleText is 8, so 8 is the last valid index and 9 is out of
        /// range. Game.Label also declares a static, a literal and a NotSerialized field, and the
        /// first test expects all three to be left out.
        /// </summary>
        private const string Metadata = MetadataHeader + @"type Menu.Label : UnityEngine.MonoBehaviour
  field System.Boolean m_menu
type Game.Counter : UnityEngine.MonoBehaviour
  field System.String m_caption
type Game.BaseLabel : UnityEngine.MonoBehaviour
  field System.Int32 m_size
  field System.String m_caption
type Game.Label : Game.BaseLabel
  field System.Int32 s_count Public Static
  field System.String Prefix Public Static Literal
  field System.String m_text
  field System.Single m_cache Public NotSerialized
  field System.Single m_scale
  field System.Int16 m_level
type Game.TitleText : Game.BaseLabel
  field System.Int64 m_id
";
        /// <summary>
        /// Every expected template starts with these names. MonoBehaviourBase builds them as int
        /// children, which is enough because the tests compare names only.
        /// </summary>
        private static readonly string[] Header = { "m_GameObject", "m_Enabled", "m_Script", "m_Name" };
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh Guid-named folder
        /// and tests do not share files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "cpp2il-" + Guid.NewGuid().ToString("N"));

        public TemplateGeneratorTests()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "global-metadata.dat"), Metadata);
            // The binary file only has to exist. Every type and field the tests expect comes from
            // the metadata text above.
            File.WriteAllBytes(Path.Combine(dir, "GameAssembly.dll"), new byte[16]);
            // LibCpp2IlMain holds metadata in static state, so it is cleared before the generator
            // loads this test's files.
            LibCpp2IlMain.Reset();
        }

        public void Dispose()
        {
            LibCpp2IlMain.Reset();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The generator gets the metadata path, the binary path and the Unity version as the three
        /// numbers 2019, 4, 0.
        /// </summary>
        private Cpp2IlTempGenerator Generator() =>
            new Cpp2IlTempGenerator(Path.Combine(dir, "global-metadata.dat"), Path.Combine(dir, "GameAssembly.dll"), new[] { 2019, 4, 0 });

        private static AssetTypeTemplateField MonoBehaviourBase()
        {
            var template = new AssetTypeTemplateField();
            // A level-0 root named Base of type MonoBehaviour with the four header names as
            // level-1 children, the shape the generator extends with script fields.
            var nodes = new[] { Node(0, "MonoBehaviour", "Base") }.Concat(Header.Select(h => Node(1, "int", h))).ToList();
            template.FromTypeTree(new TypeTreeType { Nodes = nodes });
            return template;
        }

        private static string[] Names(AssetTypeTemplateField template) => template.Children.Select(c => c.Name).ToArray();

        [Fact]
        public void AssetsManagerReadsTypelessMonoBehaviourWithBaseThenParentThenOwnFields()
        {
            // With no type tree the loader cannot find the script fields in the file, so reading
            // asset 1 depends on the generator. Add still uses the extra nodes to lay out the
            // bytes it writes.
            var file = NewFile(false);
            // In Unity's class IDs, 114 is MonoBehaviour and 115 is MonoScript. m_Script's path ID
            // 2 points at the MonoScript added next, and script index 0 is the first stored type
            // entry.
            Add(file, 1, 114, v =>
            {
                v["m_Script"]["m_PathID"].AsLong = 2;
                v["m_size"].AsInt = 3;
                v["m_caption"].AsString = "Başlık";
                v["m_text"].AsString = "Merhaba";
                v["m_scale"].AsFloat = 1.5f;
                v["m_level"].AsInt = -2;
            }, 0, Node(1, "int", "m_size"), Node(1, "string", "m_caption", true), Node(1, "string", "m_text", true), Node(1, "float", "m_scale"), Node(1, "SInt16", "m_level", true));
            // The MonoScript names Game.Label in Assembly-CSharp.dll, and this is the class the
            // generator has to resolve to lay out asset 1.
            Add(file, 2, 115, v => { v["m_ClassName"].AsString = "Label"; v["m_Namespace"].AsString = "Game"; v["m_AssemblyName"].AsString = "Assembly-CSharp.dll"; });
            string path = Path.Combine(dir, "level0");
            Save(file, path);

            var am = Manager();
            // The generator must be set before GetBaseField so that the typeless asset is read
            // through it.
            am.MonoTempGenerator = Generator();
            var inst = am.LoadAssetsFile(path, false);
            var field = am.GetBaseField(inst, inst.file.GetAssetInfo(1));
            // The value field has already been read into memory, so unloading before the
            // assertions does not affect them.
            am.UnloadAll();

            // The expected order is the header, then the inherited Game.BaseLabel fields, then
            // Game.Label's own serialized fields.
            Assert.Equal(Header.Concat(new[] { "m_size", "m_caption", "m_text", "m_scale", "m_level" }), field.Children.Select(c => c.FieldName));
            Assert.Equal((3, "Başlık", "Merhaba", 1.5f, -2), (field["m_size"].AsInt, field["m_caption"].AsString, field["m_text"].AsString, field["m_scale"].AsFloat, field["m_level"].AsInt));
        }

        [Fact]
        public void GetTemplateFieldFallsBackToNameAndGivesNullForUnknownClass()
        {
            var generator = Generator();
            var baseField = MonoBehaviourBase();

            // No Label exists in namespace "Other" or in the empty namespace, so the lookup falls
            // back to the name alone. The expected m_menu shows that it picks Menu.Label, which
            // comes before Game.Label in the metadata.
            Assert.Equal(Header.Append("m_menu"), Names(generator.GetTemplateField(baseField, "Assembly-CSharp.dll", "Other", "Label", null)));
            Assert.Equal(Header.Append("m_menu"), Names(generator.GetTemplateField(baseField, "Assembly-CSharp.dll", "", "Label", null)));
            // No type is named Missing, so neither the full lookup nor the fallback matches, and
            // the result is null.
            Assert.Null(generator.GetTemplateField(baseField, "Assembly-CSharp.dll", "Game", "Missing", null));
        }

        [Fact]
        public void GetTemplateByIndexTakesTypeDefIndexAndGivesNullOutOfRange()
        {
            var generator = Generator();
            var baseField = MonoBehaviourBase();

            // Index 8 is Game.TitleText: the inherited m_size and m_caption, then its own m_id.
            Assert.Equal(Header.Concat(new[] { "m_size", "m_caption", "m_id" }), Names(generator.GetTemplateByIndex(baseField, 8)));
            Assert.Null(generator.GetTemplateByIndex(baseField, -1));
            Assert.Null(generator.GetTemplateByIndex(baseField, 9));
        }

        [Fact]
        public void GetTemplateByFieldNamePrefersTextTypesSearchesParentsThenAllTypes()
        {
            var generator = Generator();
            var baseField = MonoBehaviourBase();

            // Game.Counter, Game.BaseLabel, Game.Label and Game.TitleText all have m_caption, yet
            // the expected result is Game.TitleText and not Game.Counter, the first type to
            // declare it.
            var caption = generator.GetTemplateByFieldName(baseField, "m_caption");
            Assert.Equal(Header.Concat(new[] { "m_size", "m_caption", "m_id" }), Names(caption));
            // Skip(4) passes over the header. The rest are typed from the System types in the
            // metadata: Int32, String and Int64.
            Assert.Equal(new[] { AssetValueType.Int32, AssetValueType.String, AssetValueType.Int64 }, caption.Children.Skip(4).Select(c => c.ValueType));
            // Only Menu.Label has m_menu, so the result has to come from outside the text types.
            Assert.Equal(Header.Append("m_menu"), Names(generator.GetTemplateByFieldName(baseField, "m_menu")));
            Assert.Null(generator.GetTemplateByFieldName(baseField, "m_none"));
        }

        /// <summary>
        /// A PPtr is a 4-byte file ID of 0 followed by an 8-byte path ID. Str writes a
        /// length-prefixed string and Flag writes one byte, and both then pad to a 4-byte boundary.
        /// </summary>
        private static void PPtr(AssetsFileWriter w, long pathId) { w.Write(0); w.Write(pathId); }
        private static void Str(AssetsFileWriter w, string s) { w.WriteCountString(s); w.Align(); }
        private static void Flag(AssetsFileWriter w, bool b) { w.Write(b); w.Align(); }

        /// <summary>
        /// A Text or TextMeshProUGUI component as Unity lays it out: header, graphic fields and one
        /// OnCullStateChanged call, then the component's own fields.
        /// </summary>
        private static byte[] Component(Action<AssetsFileWriter> arguments, Action<AssetsFileWriter> own)
        {
            var ms = new MemoryStream();
            var w = new AssetsFileWriter(ms);
            // The MonoBehaviour header: GameObject PPtr 5, enabled, script PPtr 2 and the name
            // "Label", which the TMP test reads back as m_Name.
            PPtr(w, 5); Flag(w, true); PPtr(w, 2); Str(w, "Label");
            // A null PPtr, four colour floats and two aligned flags.
            PPtr(w, 0); foreach (float c in new[] { 1f, 0.5f, 0.25f, 1f }) w.Write(c); Flag(w, true); Flag(w, false);
            // A call count of 1, then one call: target PPtr 9, method name "OnCull", an int, the
            // caller's argument block and a call state of 2. The Text assertions read back the
            // name and the call state.
            w.Write(1); PPtr(w, 9); Str(w, "OnCull"); w.Write(1); arguments(w); w.Write(2);
            own(w);
            w.Flush();
            return ms.ToArray();
        }

        private static AssetTypeValueField ReadAll(AssetTypeTemplateField template, byte[] data)
        {
            var reader = new AssetsFileReader(new MemoryStream(data));
            var value = template.MakeValue(reader, null);
            // The reader must end exactly at the data's end. A field missing from the template or
            // added to it would leave bytes over or read past them.
            Assert.Equal(data.Length, reader.Position);
            return value;
        }

        [Fact]
        public void ManualTemplatesReadTextAndTextMeshProComponents()
        {
            // Argument block: object PPtr, type name string, int 7, float 0.5, string "arg" and an
            // aligned bool. The test reads back the string argument.
            var text = ReadAll(ManualTemplateGenerator.GetUnityTextTemplate(), Component(
                w => { PPtr(w, 0); Str(w, "UnityEngine.Object"); w.Write(7); w.Write(0.5f); Str(w, "arg"); Flag(w, true); },
                w => { PPtr(w, 11); w.Write(14); w.Write(1); Flag(w, false); w.Write(2); w.Write(40); w.Write(4); w.Write(false); Flag(w, true); w.Write(0); w.Write(1); w.Write(1.2f); Str(w, "Merhaba"); }));
            var call = text["m_OnCullStateChanged"]["m_PersistentCalls"]["m_Calls"].Children.Single();
            Assert.Equal(("OnCull", "arg", 2), (call["m_MethodName"].AsString, call["m_Arguments"]["m_StringArgument"].AsString, call["m_CallState"].AsInt));
            Assert.Equal((14, true, 1.2f, "Merhaba"), (text["m_FontData"]["m_FontSize"].AsInt, text["m_FontData"]["m_RichText"].AsBool, text["m_FontData"]["m_LineSpacing"].AsFloat, text["m_Text"].AsString));

            var tmp = ReadAll(ManualTemplateGenerator.GetTMPTemplate(), Component(
                w => { PPtr(w, 0); Str(w, ""); w.Write(7); w.Write(0f); Str(w, ""); Flag(w, false); },
                w => { Str(w, "Merhaba TMP"); PPtr(w, 12); }));
            Assert.Equal(7, tmp["m_OnCullStateChanged"]["m_PersistentCalls"]["m_Calls"].Children.Single()["m_Arguments"]["m_IntArgument"].AsInt);
            Assert.Equal(("Label", "Merhaba TMP", 12L), (tmp["m_Name"].AsString, tmp["m_text"].AsString, tmp["m_fontAsset"]["m_PathID"].AsLong));
        }
    }
}
