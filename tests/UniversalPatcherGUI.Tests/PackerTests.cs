/*
 * Exercises the Packer end to end. Most tests build a game folder with TestGame, write assets
 * files through NewFile, Add and Save, and place mods with game.Mod. They then run the Packer and
 * read objects back with Read, or for bundles with AssetsTools.NET directly. The mod file's name
 * chooses the route: a path mirroring the data folder replaces a file, and Managed json patches
 * DLL strings. File-pathId .txt or .json patches objects, name-file-pathId media replaces
 * textures, audio, video and fonts, yazitipi_ targets font face info, and an _export folder
 * matches by name or number. Replaced files keep their original with .bak appended.
 */
using AssetsTools.NET;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;
using static UniversalPatcherGUI.Tests.TestGame;

namespace UniversalPatcherGUI.Tests
{
    /// <summary>
    /// The Packer keeps its AssetsManager in a static field and the tests swap the console and the
    /// working directory, so every test that runs it belongs to this collection.
    /// </summary>
    [CollectionDefinition("Packer", DisableParallelization = true)]
    public class PackerCollection
    {
    }

    [Collection("Packer")]
    public class PackerTests
    {
        /// <summary>
        /// Fills the image with one colour and gives only the pixel at x 0, y height − 1
        /// (bottom-left in ImageSharp's top-down rows) its own colour. The media tests expect that
        /// colour in the first four texture bytes: a 2 × 2 image with a red bottom-left gives 255,
        /// 0, 0, 255 first, so rows reach the asset bottom row first.
        /// </summary>
        private static byte[] Png(int width, int height, Rgba32 bottomLeft)
        {
            using (var image = new Image<Rgba32>(width, height, new Rgba32(10, 20, 30, 255)))
            using (var ms = new MemoryStream())
            {
                image[0, height - 1] = bottomLeft;
                image.SaveAsPng(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Cuts out the bytes an asset's offset and size fields point at in a resource file, for
        /// comparison with what the mod supplied.
        /// </summary>
        private static byte[] Slice(byte[] bytes, AssetTypeValueField offset, AssetTypeValueField size) =>
            bytes.Skip((int)offset.AsULong).Take((int)size.AsULong).ToArray();

        [Fact]
        public void PhysicalFileIsCopiedAndOriginalKeptAsBak()
        {
            using (var game = new TestGame())
            {
                // config.txt exists and gets replaced; new/extra.txt does not, so its folder has
                // to be created as well.
                Directory.CreateDirectory(game.DataFile("StreamingAssets"));
                File.WriteAllText(game.DataFile("StreamingAssets/config.txt"), "lang=en");
                game.Mod("StreamingAssets/config.txt", "lang=tr");
                game.Mod("StreamingAssets/new/extra.txt", "yeni");

                Assert.Equal(0, game.Run().Code);
                Assert.Equal("lang=tr", File.ReadAllText(game.DataFile("StreamingAssets/config.txt")));
                Assert.Equal("lang=en", File.ReadAllText(game.DataFile("StreamingAssets/config.txt.bak")));
                Assert.Equal("yeni", File.ReadAllText(game.DataFile("StreamingAssets/new/extra.txt")));
            }
        }

        [Fact]
        public void DllStringIsPatchedAtItsOffset()
        {
            using (var game = new TestGame())
            {
                game.WriteAssemblyCSharp();
                // As the .bak assertion shows, WriteAssemblyCSharp gives Menu.Title the string
                // Start; the mod replaces the string at Offset 0 of that method with Başla.
                game.Mod("Managed/Assembly-CSharp/Menu.json", "{\"ClassName\":\"Menu\",\"Methods\":[{\"MethodName\":\"Title\",\"Strings\":[{\"Offset\":0,\"Value\":\"Başla\"}]}]}");

                Assert.Equal(0, game.Run().Code);
                Assert.Equal("Başla", TitleString(Path.Combine(game.Managed, "Assembly-CSharp.dll")));
                Assert.Equal("Start", TitleString(Path.Combine(game.Managed, "Assembly-CSharp.dll.bak")));
            }
        }

        [Fact]
        public void TextModsPatchFilesWithTypeTree()
        {
            using (var game = new TestGame())
            {
                // The MonoBehaviours' types are not the first in the file, and script index 5 lies
                // past the type list: a script index is not a place in the type list.
                var file = NewFile();
                // Class 49 is TextAsset, whose text lives in m_Script; a .txt mod replaces that
                // text.
                Add(file, 7, 49, v => { v["m_Name"].AsString = "Intro"; v["m_Script"].AsString = "eski"; });
                Add(file, 9, 114, v => v["m_Score"].AsInt = 5, 0, Node(1, "int", "m_Score"));
                Add(file, 8, 114, v => v["m_text"].AsString = "Hello", 5, Node(1, "string", "m_text", true));
                Save(file, game.DataFile("sharedassets0.assets"));
                var resources = NewFile();
                // A negative path ID works too: resources.assets--5.txt splits as file name, dash,
                // then -5.
                Add(resources, -5, 49, v => v["m_Script"].AsString = "eski");
                Save(resources, game.DataFile("resources.assets"));
                game.Mod("sharedassets0.assets-7.txt", "Yeni metin");
                // The json's m_Name of x is not expected to reach the object, which reads back
                // with an empty m_Name.
                game.Mod("sharedassets0.assets-8.json", "{\"m_text\":\"Merhaba\",\"m_Name\":\"x\"}");
                // The key Score has no m_ prefix and is still expected to reach m_Score, taking it
                // from 5 to 12.
                game.Mod("sharedassets0.assets-9.json", "{\"Score\":12}");
                game.Mod("resources.assets--5.txt", "eksi");

                Assert.Equal(0, game.Run().Code);
                string assets = game.DataFile("sharedassets0.assets");
                Assert.Equal("Yeni metin", Read(assets, 7)["m_Script"].AsString);
                Assert.Equal("Merhaba", Read(assets, 8)["m_text"].AsString);
                Assert.Equal("", Read(assets, 8)["m_Name"].AsString);
                Assert.Equal(12, Read(assets, 9)["m_Score"].AsInt);
                Assert.Equal("eksi", Read(game.DataFile("resources.assets"), -5)["m_Script"].AsString);
                Assert.Equal("eski", Read(assets + ".bak", 7)["m_Script"].AsString);
            }
        }

        [Fact]
        public void TextModPatchesMonoBehaviourWithoutTypeTreeThroughManagedDll()
        {
            using (var game = new TestGame())
            {
                game.WriteAssemblyCSharp();
                // Without type trees, the MonoBehaviour's fields are only known from DialogText in
                // the Managed Assembly-CSharp.dll, which Read is also given to decode the patched
                // object.
                var level = NewFile(false);
                Add(level, 1, 114, v => { v["m_Script"]["m_PathID"].AsLong = 2; v["m_text"].AsString = "Menu"; }, 0, Node(1, "string", "m_text", true));
                Add(level, 2, 115, v => { v["m_ClassName"].AsString = "DialogText"; v["m_AssemblyName"].AsString = "Assembly-CSharp.dll"; });
                Save(level, game.DataFile("level0"));
                game.Mod("level0-1.json", "{\"text\":\"Menü\"}");

                Assert.Equal(0, game.Run().Code);
                Assert.Equal("Menü", Read(game.DataFile("level0"), 1, game.Managed)["m_text"].AsString);
            }
        }

        /// <summary>
        /// Builds type-tree nodes for one field of type FaceInfo: the first name becomes a string
        /// child and the others float children. So FaceInfo("m_fontInfo", "Name", "PointSize",
        /// "Ascender") gives m_fontInfo with string Name, float PointSize and float Ascender.
        /// </summary>
        private static TypeTreeNode[] FaceInfo(string field, params string[] floats) =>
            new[] { Node(1, "FaceInfo", field), Node(2, "string", floats[0], true) }.Concat(floats.Skip(1).Select(f => Node(2, "float", f))).ToArray();

        [Fact]
        public void GlobalFontJsonUpdatesFaceInfoOfFontsWithThatName()
        {
            using (var game = new TestGame())
            {
                var file = NewFile();
                var face = FaceInfo("m_FaceInfo", "m_FamilyName", "m_PointSize", "m_LineHeight");
                Add(file, 9, 114, v => { v["m_Name"].AsString = "LiberationSans SDF"; v["m_FaceInfo"]["m_PointSize"].AsFloat = 10; }, 0, face);
                Add(file, 10, 114, v => { v["m_Name"].AsString = "Other"; v["m_FaceInfo"]["m_PointSize"].AsFloat = 10; }, 0, face);
                Save(file, game.DataFile("sharedassets0.assets"));
                // The mod names the font LiberationSans SDF, the file and path 9; object 10, named
                // Other with the same layout, must keep its point size of 10.
                game.Mod("yazitipi_LiberationSans SDF-sharedassets0.assets-9.json", "{\"m_FaceInfo\":{\"m_FamilyName\":\"Yeni\",\"m_PointSize\":48,\"m_LineHeight\":60}}");

                Assert.Equal(0, game.Run().Code);
                var face9 = Read(game.DataFile("sharedassets0.assets"), 9)["m_FaceInfo"];
                Assert.Equal(("Yeni", 48f, 60f), (face9["m_FamilyName"].AsString, face9["m_PointSize"].AsFloat, face9["m_LineHeight"].AsFloat));
                Assert.Equal(10f, Read(game.DataFile("sharedassets0.assets"), 10)["m_FaceInfo"]["m_PointSize"].AsFloat);
            }
        }

        [Fact]
        public void GlobalMediaPatchesTexturesAudioVideoAndFontData()
        {
            using (var game = new TestGame())
            {
                var file = NewFile();
                // Class IDs follow Unity's numbering: 28 Texture2D, 83 AudioClip, 329 VideoClip,
                // 128 Font.
                Add(file, 1, 28, v => v["m_Name"].AsString = "Logo");
                Add(file, 2, 28, v => v["m_Name"].AsString = "Poster");
                Add(file, 3, 83, v => v["m_Name"].AsString = "Music");
                Add(file, 5, 329, v => v["m_Name"].AsString = "Intro");
                Add(file, 6, 128, v => v["m_Name"].AsString = "Arial");
                Save(file, game.DataFile("sharedassets0.assets"));
                // The asserted length of 0.1 s fits reading the third Wav argument as data bytes
                // of 16-bit samples: 17640 / (2 channels × 2 bytes) / 44100 Hz = 0.1.
                byte[] wav = Wav(2, 44100, 17640), video = { 1, 2, 3, 4, 5 }, font = { 0, 1, 0, 0, 9 };
                game.Mod("logo-sharedassets0.assets-1.png", Png(2, 2, new Rgba32(255, 0, 0, 255)));
                // At 2049 × 2048 the poster is expected in sharedassets0_media.resource, while the
                // 2 × 2 logo stays inline in its image data.
                game.Mod("poster-sharedassets0.assets-2.png", Png(2049, 2048, new Rgba32(0, 255, 0, 255)));
                game.Mod("music-sharedassets0.assets-3.wav", wav);
                game.Mod("intro-sharedassets0.assets-5.mp4", video);
                game.Mod("arial-sharedassets0.assets-6.ttf", font);

                Assert.Equal(0, game.Run().Code);
                string assets = game.DataFile("sharedassets0.assets");
                byte[] resource = File.ReadAllBytes(game.DataFile("sharedassets0_media.resource"));

                var logo = Read(assets, 1);
                // 16 bytes is 2 × 2 pixels of 4 bytes each.
                Assert.Equal((4, 2, 2, 16), (logo["m_TextureFormat"].AsInt, logo["m_Width"].AsInt, logo["m_Height"].AsInt, logo["m_CompleteImageSize"].AsInt));
                Assert.Equal(new byte[] { 255, 0, 0, 255 }, logo["image data"].Value.AsByteArray.Take(4));

                var poster = Read(assets, 2);
                var stream = poster["m_StreamData"];
                Assert.Equal(("sharedassets0_media.resource", 2049UL * 2048 * 4), (stream["path"].AsString, stream["size"].AsULong));
                Assert.Empty(poster["image data"].Value.AsByteArray);
                // The green pixel leads the poster's block, so the bottom row comes first there
                // too.
                Assert.Equal(new byte[] { 0, 255, 0, 255 }, resource.Skip((int)stream["offset"].AsULong).Take(4));

                var music = Read(assets, 3);
                Assert.Equal(wav, Slice(resource, music["m_Resource"]["m_Offset"], music["m_Resource"]["m_Size"]));
                Assert.Equal((2, 44100, 0.1f, 1), (music["m_Channels"].AsInt, music["m_Frequency"].AsInt, music["m_Length"].AsFloat, music["m_LoadType"].AsInt));

                var clip = Read(assets, 5)["m_ExternalResources"];
                Assert.Equal(video, Slice(resource, clip["m_Offset"], clip["m_Size"]));
                Assert.Equal("sharedassets0_media.resource", clip["m_Source"].AsString);

                // Font data stays inside the asset and adds nothing to the resource file.
                Assert.Equal(font, Read(assets, 6)["m_FontData"]["Array"].Value.AsByteArray);
                // The resource holds exactly the poster's 16,785,408 bytes, the WAV and the five
                // video bytes, with no other bytes added.
                Assert.Equal(2049 * 2048 * 4 + wav.Length + video.Length, resource.Length);
            }
        }

        [Fact]
        public void JpegMediaIsAppliedAndExportFileOfUnhandledTypeChangesNothing()
        {
            using (var game = new TestGame())
            using (var image = new Image<Rgba32>(3, 2))
            using (var jpeg = new MemoryStream())
            {
                var file = NewFile();
                Add(file, 1, 28, v => v["m_Name"].AsString = "Logo");
                Save(file, game.DataFile("sharedassets0.assets"));
                var resources = NewFile();
                Add(resources, 10, 28, v => v["m_Name"].AsString = "Badge");
                Save(resources, game.DataFile("resources.assets"));
                image.SaveAsJpeg(jpeg);
                game.Mod("logo-sharedassets0.assets-1.jpeg", jpeg.ToArray());
                // GIF is not handled, so resources.assets is expected to stay unwritten and
                // without a .bak, and no [İSİM MEDYA] line is expected in the output.
                game.Mod("resources.assets_export/Badge.gif", "GIF89a");

                var result = game.Run();
                Assert.Equal(0, result.Code);
                Assert.Equal(3, Read(game.DataFile("sharedassets0.assets"), 1)["m_Width"].AsInt);
                Assert.DoesNotContain("[İSİM MEDYA]", result.Output);
                Assert.False(File.Exists(game.DataFile("resources.assets.bak")));
            }
        }

        [Fact]
        public void OggIsConvertedThroughFfmpegExeInWorkingDirectory()
        {
            using (var game = new TestGame())
            {
                var file = NewFile();
                Add(file, 4, 83, v => v["m_Name"].AsString = "Voice");
                Save(file, game.DataFile("sharedassets0.assets"));
                // ffmpeg reads the content, not the extension: a 22050 Hz WAV stands for the .ogg.
                game.Mod("voice-sharedassets0.assets-4.ogg", Wav(1, 22050, 4410));
                string ffmpeg = Path.Combine(game.Root, "ffmpeg.exe");
                File.Copy(Path.Combine(AppContext.BaseDirectory, "ffmpeg.exe"), ffmpeg);
                // The Packer is expected to start ffmpeg.exe from the working directory, hence the
                // switch to game.Root, which finally undoes so later tests in the collection see
                // the old directory.
                File.SetUnixFileMode(ffmpeg, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

                string cwd = Directory.GetCurrentDirectory();
                Directory.SetCurrentDirectory(game.Root);
                try { Assert.Equal(0, game.Run().Code); }
                finally { Directory.SetCurrentDirectory(cwd); }
                var voice = Read(game.DataFile("sharedassets0.assets"), 4);
                // The 22050 Hz mono input is expected at 44100 Hz after conversion, keeping its
                // 0.1 s length, with RIFF WAV bytes in the resource.
                Assert.Equal((1, 44100), (voice["m_Channels"].AsInt, voice["m_Frequency"].AsInt));
                Assert.InRange(voice["m_Length"].AsFloat, 0.099f, 0.101f);
                byte[] resource = File.ReadAllBytes(game.DataFile("sharedassets0_media.resource"));
                Assert.Equal("RIFF"u8.ToArray(), Slice(resource, voice["m_Resource"]["m_Offset"], voice["m_Resource"]["m_Size"]).Take(4));
            }
        }

        [Fact]
        public void ExportFolderMatchesByNameByShiftedIdAndFontJson()
        {
            using (var game = new TestGame())
            {
                var file = NewFile();
                Add(file, 10, 28, v => v["m_Name"].AsString = "Badge");
                Add(file, 12, 83, v => v["m_Name"].AsString = "Jingle");
                Add(file, 13, 114, v => v["m_Name"].AsString = "OldFont", 0, FaceInfo("m_fontInfo", "Name", "PointSize", "Ascender"));
                Save(file, game.DataFile("sharedassets0.assets"));
                byte[] wav = Wav(1, 22050, 2205);
                game.Mod("sharedassets0.assets_export/Badge.png", Png(3, 1, new Rgba32(1, 2, 3, 4)));
                // Jingle #11 finds object 12: the number after # is taken as one below the path
                // ID.
                game.Mod("sharedassets0.assets_export/Jingle #11.wav", wav);
                // yazitipi_OldFont.json matches object 13 by its m_Name; its face info sits in
                // m_fontInfo, not m_FaceInfo.
                game.Mod("sharedassets0.assets_export/yazitipi_OldFont.json", "{\"m_fontInfo\":{\"Name\":\"Yeni\",\"PointSize\":30,\"Ascender\":25}}");

                Assert.Equal(0, game.Run().Code);
                string assets = game.DataFile("sharedassets0.assets");
                Assert.Equal(3, Read(assets, 10)["m_Width"].AsInt);
                Assert.Equal(22050, Read(assets, 12)["m_Frequency"].AsInt);
                var info = Read(assets, 13)["m_fontInfo"];
                Assert.Equal(("Yeni", 30f, 25f), (info["Name"].AsString, info["PointSize"].AsFloat, info["Ascender"].AsFloat));
            }
        }

        [Fact]
        public void BundleEntriesArePatchedAndBundleRewritten()
        {
            using (var game = new TestGame())
            {
                var entry = NewFile();
                Add(entry, 1, 28, v => v["m_Name"].AsString = "BundleIcon");
                Add(entry, 3, 28, v => v["m_Name"].AsString = "BundleBg");
                var bundle = new AssetBundleFile();
                bundle.BlockAndDirInfo.DirectoryInfos.Add(new AssetBundleDirectoryInfo { Name = "CAB-0a1b2c" });
                // The bundle holds an assets file entry and a .resS entry of three bytes.
                bundle.BlockAndDirInfo.DirectoryInfos.Add(new AssetBundleDirectoryInfo { Name = "CAB-0a1b2c.resS" });
                bundle.BlockAndDirInfo.DirectoryInfos[0].SetNewData(entry);
                bundle.BlockAndDirInfo.DirectoryInfos[1].SetNewData(new byte[] { 7, 7, 7 });
                string path = game.DataFile("data.bundle");
                using (var writer = new AssetsFileWriter(File.Create(path))) bundle.Write(writer, 0);
                byte[] original = File.ReadAllBytes(path);
                // Mods reach a bundle entry by its name in place of a file name, both in
                // name-file-pathId form and under data.bundle_export/entry/.
                game.Mod("icon-CAB-0a1b2c-1.png", Png(5, 1, new Rgba32(1, 1, 1, 1)));
                game.Mod("data.bundle_export/CAB-0a1b2c/BundleBg.png", Png(6, 1, new Rgba32(2, 2, 2, 2)));

                Assert.Equal(0, game.Run().Code);
                Assert.Equal(original, File.ReadAllBytes(path + ".bak"));
                var am = Manager();
                var bun = am.LoadBundleFile(path, true);
                var inst = am.LoadAssetsFileFromBundle(bun, 0, false);
                Assert.Equal(5, am.GetBaseField(inst, inst.file.GetAssetInfo(1))["m_Width"].AsInt);
                Assert.Equal(6, am.GetBaseField(inst, inst.file.GetAssetInfo(3))["m_Width"].AsInt);
                // The .resS entry keeps its three bytes, so the new textures are not written into
                // it.
                Assert.Equal(3, bun.file.BlockAndDirInfo.DirectoryInfos[1].DecompressedSize);
                // Releases the bundle and assets file opened here.
                am.UnloadAll();
            }
        }

        [Fact]
        public void MissingArgumentOrDataFolderExitsWithOne()
        {
            Assert.Equal(1, RunPacker().Code);
            using (var game = new TestGame(withData: false))
                Assert.Equal(1, game.Run().Code);
        }

        [Fact]
        public void MissingModDataWarnsAndExitsWithZero()
        {
            using (var game = new TestGame(withMods: false))
            {
                var result = game.Run();
                Assert.Equal(0, result.Code);
                Assert.Contains("[UYARI] ModData", result.Output);
            }
        }

        [Fact]
        public void AssetModsWithoutClassPackageExitWithOne()
        {
            using (var game = new TestGame())
            {
                game.TextAssetMod();
                // Without classdata.tpk the run fails with 1 before the TextAsset is written,
                // which therefore still reads eski.
                var result = game.RunWithout(Tpk);
                Assert.Equal(1, result.Code);
                Assert.Contains("classdata.tpk", result.Output);
                Assert.Equal("eski", game.TextAssetText);
            }
        }
    }
}
