/*
 * Runs the Packer on a TestGame laid out as an IL2CPP build. The game's level0 holds a
 * MonoBehaviour without a type tree, which only the generated DummyDll can describe. The first
 * test runs the Packer twice. The first run must build DummyDll under DumperCache and patch
 * m_text; the second must reuse that DLL untouched and still apply a changed mod. The second test
 * keeps the dumper executable out of reach and expects the run to carry on with the TextAsset mod.
 */
using Xunit;
using static UniversalPatcherGUI.Tests.TestGame;

namespace UniversalPatcherGUI.Tests
{
    /// <summary>
    /// The Packer on an IL2CPP game: no Managed folder, GameAssembly.dll beside the exe and the
    /// metadata under il2cpp_data; MonoBehaviour layouts come from the dumper's DummyDll.
    /// </summary>
    [Collection("Packer")]
    public class Il2CppRouteTests
    {
        /// <summary>
        /// The field list after the header is the layout DummyDll must give Game.DialogText, an int
        /// m_size and a string m_text; object 1 below is decoded through it.
        /// </summary>
        private const string Metadata = MetadataHeader + @"type Game.DialogText : UnityEngine.MonoBehaviour
  field System.Int32 m_size
  field System.String m_text
";

        private static TestGame Il2CppGame()
        {
            var game = new TestGame();
            File.WriteAllBytes(Path.Combine(game.Root, "GameAssembly.dll"), new byte[16]);
            Directory.CreateDirectory(game.DataFile("il2cpp_data/Metadata"));
            File.WriteAllText(game.DataFile("il2cpp_data/Metadata/global-metadata.dat"), Metadata);
            var level = NewFile(false);
            // Object 1 is a MonoBehaviour (class 114) whose m_Script points at object 2, a
            // MonoScript (class 115) naming Game.DialogText in Assembly-CSharp.dll; NewFile(false)
            // leaves the file without type trees.
            Add(level, 1, 114, v => { v["m_Script"]["m_PathID"].AsLong = 2; v["m_size"].AsInt = 3; v["m_text"].AsString = "Menu"; }, 0,
                Node(1, "int", "m_size"), Node(1, "string", "m_text", true));
            Add(level, 2, 115, v => { v["m_ClassName"].AsString = "DialogText"; v["m_Namespace"].AsString = "Game"; v["m_AssemblyName"].AsString = "Assembly-CSharp.dll"; });
            Save(level, game.DataFile("level0"));
            // The key text, without the m_ prefix, is expected to reach m_text.
            game.Mod("level0-1.json", "{\"text\":\"Menü\"}");
            return game;
        }

        [Fact]
        public void TextModReachesTypelessMonoBehaviourThroughDummyDllWhichASecondRunReuses()
        {
            using (var game = Il2CppGame())
            {
                string dummy = Path.Combine(game.Root, "DumperCache", "DummyDll");
                var first = game.Run();
                Assert.Equal(0, first.Code);
                Assert.Contains("[BAŞARILI] Oyunun şifresi çözüldü", first.Output);
                var patched = Read(game.DataFile("level0"), 1, dummy);
                // m_size keeps its 3, so only the field the json names changes.
                Assert.Equal(("Menü", 3), (patched["m_text"].AsString, patched["m_size"].AsInt));

                // The DLL's write time is taken here so the second run can be shown to leave the
                // file alone.
                var written = File.GetLastWriteTimeUtc(Path.Combine(dummy, "Assembly-CSharp.dll"));
                game.Mod("level0-1.json", "{\"text\":\"Menü 2\"}");
                var second = game.Run();
                Assert.Equal(0, second.Code);
                Assert.Contains("Mevcut Dummy DLL", second.Output);
                Assert.DoesNotContain("IL2CPP Analizi", second.Output);
                Assert.Equal(written, File.GetLastWriteTimeUtc(Path.Combine(dummy, "Assembly-CSharp.dll")));
                Assert.Equal("Menü 2", Read(game.DataFile("level0"), 1, dummy)["m_text"].AsString);
            }
        }

        [Fact]
        public void MissingDumperIsReportedAndTheRunGoesOn()
        {
            using (var game = Il2CppGame())
            {
                game.TextAssetMod();
                var result = game.RunWithout(Path.Combine(AppContext.BaseDirectory, "Il2CppDumper", "Il2CppDumper.exe"));
                Assert.Equal(0, result.Code);
                Assert.Contains("'Il2CppDumper.exe' bulunamadı", result.Output);
                Assert.Equal("yeni", game.TextAssetText);
            }
        }
    }
}
