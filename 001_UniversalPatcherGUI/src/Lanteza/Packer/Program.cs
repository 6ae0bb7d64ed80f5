/*
 * Applies a folder of mod files to an installed Unity game. Main derives the game's Data folder
 * from the executable path, and StartPatching sorts every file under the sibling ModData folder
 * into five groups: physical copies, Assembly-CSharp string patches, numbered text or JSON
 * patches, numbered media files and font JSONs. Physical files are copied over the game tree and
 * IL string literals are rewritten with Mono.Cecil. Each candidate assets or bundle file is then
 * opened with a fresh AssetsManager, passed through ProcessAssets, and rewritten only if something
 * changed. The static am field is shared state: ProcessSingleGameFile replaces it before each
 * file, and ProcessAssets, ApplyMediaPatch and the font code all read through it.
 */
using AssetsTools.NET;
using AssetsTools.NET.Extra;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Mono.Cecil;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace Lanteza.Packer
{
    /// <summary>
    /// All state and helpers are static; one patching pass runs per process, and the current
    /// AssetsManager lives in a static field.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Current AssetsManager. Main creates one and InitializePatcher configures it.
        /// ProcessSingleGameFile unloads it and replaces it with a new per-file manager, so any
        /// read of am during ProcessAssets sees the manager that loaded the file being patched.
        /// </summary>
        static AssetsManager am;
        /// <summary>
        /// Byte threshold for streaming decoded images: 16 * 1024 * 1024 = 16,777,216.
        /// ApplyMediaPatch compares width*height*4 against it. A 2048x2048 image (exactly
        /// 16,777,216) stays inline, while 4096x2048 (33,554,432) goes to the resource file.
        /// </summary>
        const long TEXTURE_STREAMING_THRESHOLD = 16 * 1024 * 1024;

        /// <summary>
        /// Exit code 0 means the pass ran to its end, including the early returns when ModData is
        /// missing or nothing needs asset work. Exit code 1 means bad arguments, a missing Data
        /// folder, or an exception escaping StartPatching, such as a missing classdata.tpk. No call
        /// here is awaited, so the method completes synchronously.
        /// </summary>
        static async Task<int> Main(string[] args)
        {
            Console.WriteLine("=== LANTEZA PACKER CLI v1.0 ===");

            if (args.Length < 1)
            {
                Console.WriteLine("[HATA] Kullanım: LantezaPacker.exe <oyun_exe_yolu>");
                return 1;
            }

            string gameExePath = args[0];
            // Oyun Data klasörü tahmini
            string gameDataPath = Path.Combine(Path.GetDirectoryName(gameExePath), Path.GetFileNameWithoutExtension(gameExePath) + "_Data");

            // The Data folder is expected beside the executable with the same base name:
            // C:\Game\Foo.exe gives C:\Game\Foo_Data. Any other layout stops here with exit code
            // 1.
            if (!Directory.Exists(gameDataPath))
            {
                Console.WriteLine("[HATA] Oyun veri klasörü bulunamadı: " + gameDataPath);
                return 1;
            }

            am = new AssetsManager();
            // Template caching speeds repeated reads of the same type. This manager serves
            // InitializePatcher and the first UnloadAll; ProcessSingleGameFile swaps in a
            // non-caching manager for each file.
            am.UseTemplateFieldCache = true;

            try
            {
                Console.WriteLine("[BAŞLADI] Hedef: " + Path.GetFileName(gameExePath));
                // Only exceptions not caught inside StartPatching land in the catch below.
                // Per-file and per-entry failures are mostly logged and swallowed further down, so
                // reaching the success message does not mean every patch applied.
                StartPatching(gameDataPath);
                Console.WriteLine("[BİTTİ] İşlem başarıyla tamamlandı.");
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("[KRİTİK HATA] Beklenmeyen bir sorun oluştu: " + ex.Message);
                Console.WriteLine(ex.StackTrace);
                return 1;
            }
        }

        /// <summary>
        /// Prepares the shared manager with the class database and, when Managed holds DLLs, a
        /// Cecil-based template generator. A missing classdata.tpk throws, propagates through
        /// StartPatching to Main, and ends the run with exit code 1. An empty Managed folder only
        /// logs a warning.
        /// </summary>
        private static void InitializePatcher(string gameDataPath)
        {
            try
            {
                // 1. Class Database (classdata.tpk)
                string tpkPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "classdata.tpk");
                if (File.Exists(tpkPath)) 
                {
                    am.LoadClassPackage(tpkPath);
                }
                else 
                {
                    Log("[HATA] 'classdata.tpk' bulunamadı! Lütfen Packer ile aynı klasöre koyun.");
                    throw new FileNotFoundException("classdata.tpk missing");
                }

                // 2. MonoBehaviour Generator (Sadece DLL varsa)
                string managedPath = Path.Combine(gameDataPath, "Managed");
                if (Directory.Exists(managedPath))
                {
                    var dlls = Directory.GetFiles(managedPath, "*.dll");
                    if (dlls.Length > 0)
                    {
                        // MonoCecilTempGenerator reads MonoBehaviour field layouts from the game's
                        // managed assemblies, so assets without an embedded type tree can still be
                        // deserialized.
                        am.MonoTempGenerator = new MonoCecilTempGenerator(managedPath);
                        Log("[SİSTEM] DLL Okuyucu (MonoCecil) aktif edildi.");
                    }
                    else
                    {
                        Log("[UYARI] Managed klasörü boş (IL2CPP olabilir).");
                    }
                }
            }
            catch (Exception ex)
            {
                Log("[HATA] Başlatma sorunu: " + ex.Message);
                // Rethrowing after logging keeps the failure visible to Main instead of continuing
                // with a half-configured manager.
                throw;
            }
        }

        /// <summary>
        /// Drives the whole pass in a fixed order: classify mod files, copy physical files, patch
        /// Assembly-CSharp strings, collect the names of game files worth opening, prepare the
        /// asset tooling, then walk every file under the Data folder. Classification order matters:
        /// a JSON under Managed/Assembly-CSharp is a DLL patch even if it also looks numbered, and
        /// a yazitipi_ JSON is a font even if it ends in -N.
        /// </summary>
        static void StartPatching(string gameDataPath)
        {
            // ModData must sit beside the Data folder; for C:\Game\Foo_Data that is
            // C:\Game\ModData. A missing folder ends the pass after a warning, and Main still
            // reports success.
            string modDataPath = Path.Combine(Directory.GetParent(gameDataPath).FullName, "ModData");
            if (!Directory.Exists(modDataPath)) { Log("[UYARI] ModData klasörü bulunamadı: " + modDataPath + ". İşlem durduruldu."); return; }

            var allModFiles = new List<string>();
            var fontJsonMods = new List<string>();
            var textJsonMods = new List<string>();
            var dllJsonMods = new List<string>();
            var physicalFileMods = new List<string>();
            var globalMediaMods = new List<GlobalMediaFile>();

            // Export klasörlerini bul
            var exportFolderMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Collects every file under ModData except the contents of *_export folders. Those
            // folders are recorded in exportFolderMap under the name of the game file they belong
            // to, and ProcessAssets reads them later.
            ScanFilesAndExports(modDataPath, ref allModFiles, ref exportFolderMap);

            // Both patterns split a name into body, numeric ID and extension. The greedy body
            // keeps as much as it can, so sharedassets0.assets-12.json yields body
            // sharedassets0.assets and ID 12, and foo--5.png yields body foo- and ID 5.
            var numberedTextPattern = new Regex(@"^(.*)-(-?\d+)\.(json|txt)$", RegexOptions.IgnoreCase);
            // Only these extensions count as numbered global media. Other numbered files that are
            // not JSON or TXT fall through to the physical copy list.
            var globalMediaPattern = new Regex(@"^(.*)-(-?\d+)\.(png|jpg|jpeg|wav|ogg|mp3|mp4|m4v|webm|ttf|otf|woff)$", RegexOptions.IgnoreCase);

            foreach (var modFile in allModFiles)
            {
                string fileName = Path.GetFileName(modFile);
                string lowerExt = Path.GetExtension(modFile).ToLower();

                // Matching uses the whole path, not just the file name. The JSON must sit in a
                // Managed folder and have a file name starting with Assembly-CSharp, e.g.
                // ModData\Managed\Assembly-CSharp_strings.json.
                if (modFile.IndexOf("Managed" + Path.DirectorySeparatorChar + "Assembly-CSharp", StringComparison.OrdinalIgnoreCase) >= 0 && lowerExt == ".json") dllJsonMods.Add(modFile);
                else if (fileName.StartsWith("yazitipi_", StringComparison.OrdinalIgnoreCase) && lowerExt == ".json") fontJsonMods.Add(modFile);
                else if (numberedTextPattern.IsMatch(fileName)) textJsonMods.Add(modFile);
                else
                {
                    // A file that is neither numbered media nor JSON is copied verbatim into the
                    // game tree. A leftover JSON that matched no rule is ignored entirely.
                    var gMatch = globalMediaPattern.Match(fileName);
                    if (gMatch.Success)
                    {
                        string bodyName = gMatch.Groups[1].Value;
                        long id = long.Parse(gMatch.Groups[2].Value);

                        // Kesme (-3-1.mp4 -> Body Name: "-3", ID: 1) bug'ini düzelt
                        if (bodyName.EndsWith("-"))
                        {
                            // Continuing the foo--5.png case: the body loses its trailing hyphen
                            // and becomes foo, and the ID becomes -5. The doubled hyphen is read
                            // as a negative path ID; Math.Abs keeps the result negative even when
                            // the captured group already carried a minus sign.
                            bodyName = bodyName.Substring(0, bodyName.Length - 1);
                            id = -Math.Abs(id);
                        }

                        // PathID keeps the signed ID so ProcessAssets can look the asset up
                        // directly with GetAssetInfo.
                        var gm = new GlobalMediaFile
                        {
                            FullPath = modFile,
                            FileNameNoExt = Path.GetFileNameWithoutExtension(modFile),
                            BodyName = bodyName,
                            PathID = id // Bunu long olarak tutarız
                        };
                        globalMediaMods.Add(gm);
                    }
                    else if (lowerExt != ".json") physicalFileMods.Add(modFile); // Sonuna rastgele json gelmişse
                }
            }

            Log($"[BİLGİ] ModData Analizi: {globalMediaMods.Count} Global Medya, {physicalFileMods.Count} Fiziksel, {textJsonMods.Count} Metin, {dllJsonMods.Count} DLL Yaması.");

            if (physicalFileMods.Count > 0)
            {
                Log("[ADIM 1] Fiziksel dosyalar yol (path) bazlı kopyalanıyor ve yedekleniyor...");
                foreach (var modFile in physicalFileMods)
                {
                    // Route folder structure (e.g. Assets/StreamingAssets/...)
                    string relativePath = modFile.Substring(modDataPath.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    // The path relative to ModData is replayed under the Data folder:
                    // ModData/StreamingAssets/intro.txt lands at
                    // Foo_Data/StreamingAssets/intro.txt. Files inside *_export folders never
                    // reach this list, because the scan does not descend into them.
                    string targetFilePath = Path.Combine(gameDataPath, relativePath);

                    try
                    {
                        // Dizini garanti altına al
                        string targetDir = Path.GetDirectoryName(targetFilePath);
                        // Creating the directory first lets a mod add files to folders the game
                        // does not have yet.
                        if (!Directory.Exists(targetDir)) Directory.CreateDirectory(targetDir);

                        // Yedek al ve ez (Güvenli)
                        if (File.Exists(targetFilePath))
                        {
                            string backupPath = targetFilePath + ".bak";
                            // The backup is taken only once, so it holds the file as it was on the
                            // first run that touched it. Reruns overwrite the target but leave the
                            // .bak alone.
                            if (!File.Exists(backupPath))
                            {
                                File.Copy(targetFilePath, backupPath);
                                Log("[YEDEK] Orijinal dosya korundu: " + relativePath + ".bak");
                            }
                        }
                        
                        // Each file's failure is logged and the loop moves on, so one unwritable
                        // target does not stop the others.
                        File.Copy(modFile, targetFilePath, true);
                        Log("[FİZİKSEL] Kopyalandı: " + relativePath);
                    }
                    catch (Exception ex) { Log("[HATA] Fiziksel kopya/yedekleme hatası (" + relativePath + "): " + ex.Message); }
                }
            }

            if (dllJsonMods.Count > 0)
            {
                // Only Data/Managed/Assembly-CSharp.dll is patched. A game without that file gets
                // only the warning.
                string dllPath = Path.Combine(gameDataPath, "Managed", "Assembly-CSharp.dll");
                if (File.Exists(dllPath)) PatchDllStrings(dllPath, dllJsonMods);
                else Log("[UYARI] Assembly-CSharp.dll bulunamadı, DLL metin yamaları uygulanamadı!");
            }

            // ASSET YAMALAMA (Müzik, Text, Materyal)
            
            // 1. Sadece modda geçen isimleri/ID'leri topla (Massive Optimization)
            var targetedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // scanAllBundles switches the game-file walk from exact name matching to opening every
            // plausible assets or bundle file. It is set whenever a mod refers to content by a
            // name that may live inside a bundle, where the outer file name cannot be predicted.
            bool scanAllBundles = false;
            
            // Export folders are named after the game file they patch; level1_export targets
            // level1.
            foreach (var k in exportFolderMap.Keys) targetedFiles.Add(k); // Klasör isimleri her zaman dahil

            // JSON mod dosyalarından (musique-CAB-e90c9489...-1.json vb.) dosya isimlerini ayıkla
            foreach (var jsonFile in textJsonMods)
            {
                string fileNameNoExt = Path.GetFileNameWithoutExtension(jsonFile);
                int lastHyphen = fileNameNoExt.LastIndexOf('-');
                
                // Splits at the last hyphen: musique-CAB-abc-1.json gives ID 1 and body
                // musique-CAB-abc. A name with no hyphen, or whose only hyphen comes first, is
                // skipped.
                if (lastHyphen > 0)
                {
                    string idPart = fileNameNoExt.Substring(lastHyphen + 1);
                    string bodyName = fileNameNoExt.Substring(0, lastHyphen);
                    long pathID;

                    // Sadece geçerli ID'leri kabul et. Eğer eksiyse, bodyName'i de temizle!
                    if (long.TryParse(idPart, out pathID)) 
                    {
                        // A doubled hyphen marks a negative ID, and trimming all trailing hyphens
                        // yields the clean body. Only the names feed the target set from here.
                        if (bodyName.EndsWith("-"))
                        {
                            bodyName = bodyName.TrimEnd('-');
                            pathID = -Math.Abs(pathID);
                        }

                        // Both the full body and the part after its last hyphen are added; for
                        // musique-CAB-abc the set gets musique-CAB-abc and abc. Whichever equals a
                        // real file name will pass the exact-name check.
                        targetedFiles.Add(bodyName);
                        // Tire işareti varsa, alt dosya ismini al (CAB-hash0.resource vb.)
                        int lastDash = bodyName.LastIndexOf('-');
                        if (lastDash > 0) 
                        {
                            string lastPart = bodyName.Substring(lastDash + 1);
                            targetedFiles.Add(lastPart);
                        }
                        // Eğer CAB- ile başlıyorsa, direkt CAB'ın arama yapıldığından emin ol (Bundle'lar için ContainsKey)
                        if (bodyName.Contains("CAB-")) scanAllBundles = true;
                    }
                }
            }

            // Materyal / Font olan global JSON'lardaki dosyaları da hedef alma motoruna ekle
            foreach (var gm in globalMediaMods)
            {
                // Global media decide targeting by the shape of the body. A CAB- name lives inside
                // a bundle, a name ending in .assets names a loose file directly, and anything
                // else forces the full scan.
                if (gm.BodyName.Contains("CAB-")) 
                {
                    scanAllBundles = true; // Bundle dosyası içindeki bir hariciyse tüm bundle'ları heptürü tara!
                }
                else if (gm.BodyName.EndsWith(".assets", StringComparison.OrdinalIgnoreCase)) 
                {
                    int lastDash = gm.BodyName.LastIndexOf('-');
                    // For music-sharedassets0.assets, the part after the last hyphen
                    // (sharedassets0.assets) becomes the target. A body with no hyphen, or one
                    // ending in a hyphen, is added whole.
                    if (lastDash != -1 && lastDash < gm.BodyName.Length - 1)
                    {
                        string assetName = gm.BodyName.Substring(lastDash + 1);
                        targetedFiles.Add(assetName);
                    }
                    else
                    {
                        targetedFiles.Add(gm.BodyName);
                    }
                }
                else 
                {
                    // File paths may hide inside bundles
                    scanAllBundles = true;
                }
            }
            // Global font JSONs apply to every scanned file, so they name no single target.
            if (fontJsonMods.Count > 0) scanAllBundles = true;

            // With no export folders, no text patches and nothing forcing a scan, there is nothing
            // to open, so classdata.tpk is not even required on this path.
            if (targetedFiles.Count == 0 && !scanAllBundles)
            {
                Log("[BİLGİ] Asset işlemi gerektirecek mod bulunamadı. İşlem bitti.");
                return;
            }

            // Stage 2 için DLL ayarla
            InitializePatcher(gameDataPath);

            string managedPath = Path.Combine(gameDataPath, "Managed");
            string metadataFile = Path.Combine(gameDataPath, "il2cpp_data", "Metadata", "global-metadata.dat");
            string gameAssemblyFile = Path.Combine(Directory.GetParent(gameDataPath).FullName, "GameAssembly.dll");
            // A game counts as IL2CPP only when both the metadata file and GameAssembly.dll exist.
            // In that case, generated dummy assemblies stand in for Managed so MonoBehaviour
            // layouts can still be resolved.
            bool isIl2Cpp = File.Exists(metadataFile) && File.Exists(gameAssemblyFile);
            string dllFolder = "";

            // RunIl2CppDumper returns null on failure, and dllFolder stays empty when neither
            // layout applies. ProcessSingleGameFile then skips the template generator.
            if (isIl2Cpp) dllFolder = RunIl2CppDumper(gameDataPath);
            else if (Directory.Exists(managedPath)) dllFolder = managedPath;

            if (scanAllBundles) 
                Log("[ADIM 2] Bundle taraması aktif edildi. Tüm uygun dosyalar taranıyor...");
            else 
                Log($"[ADIM 2] Hedef odaklı tarama: {targetedFiles.Count} dosya işlenecek.");

            // Every file under the Data folder is considered, recursively, including content in
            // nested folders such as StreamingAssets.
            var onlyFiles = new DirectoryInfo(gameDataPath).GetFiles("*", SearchOption.AllDirectories);
            foreach (var fileInfo in onlyFiles)
            {
                string fileName = fileInfo.Name;
                // Exact, case-insensitive name matches always qualify. Otherwise a file qualifies
                // only in scan-all mode, and only when its extension suggests serialized asset
                // data.
                bool isTarget = false;

                // 1. Tam eşleşme kontrolü
                if (targetedFiles.Contains(fileName)) 
                {
                    isTarget = true;
                }
                // 2. Bundle sürümü geçici olarak bütün bundle'ları barındırıyorsa tüm viable assetleri regex ile kontrol et
                else if (scanAllBundles)
                {
                    string fileExt = fileInfo.Extension.ToLower();
                    // Extensionless files such as level0 or globalgamemanagers qualify, as do
                    // .assets, .unity3d and .bundle files. Names ending in .resS, .resource,
                    // .config or .manifest are excluded by the inner check.
                    if (string.IsNullOrEmpty(fileExt) || fileExt == ".assets" || fileExt == ".unity3d" || fileExt == ".bundle")
                    {
                        if (!fileName.EndsWith(".resS") && !fileName.EndsWith(".resource") && !fileName.EndsWith(".config") && !fileName.EndsWith(".manifest"))
                        {
                            isTarget = true;
                        }
                    }
                }

                if (isTarget)
                {
                    // Each file is processed and saved independently; a failure in one is logged
                    // inside ProcessSingleGameFile and the walk continues.
                    ProcessSingleGameFile(fileInfo.FullName, exportFolderMap, globalMediaMods, fontJsonMods, textJsonMods, dllFolder, gameDataPath);
                }
                
                if (dllJsonMods.Count > 0)
                {
                    string dllPath = Path.Combine(gameDataPath, "Managed", "Assembly-CSharp.dll");
                    if (File.Exists(dllPath)) PatchDllStrings(dllPath, dllJsonMods);
                    else Log("[UYARI] Assembly-CSharp.dll bulunamadı, DLL metin yamaları uygulanamadı!");
                }
            }
        }

        /// <summary>
        /// Opens one game file, tries it first as a plain assets file and otherwise as a bundle,
        /// and saves it only if ProcessAssets reports a change. A new AssetsManager is built for
        /// every file and published through the static am, because ProcessAssets and
        /// ApplyMediaPatch read am rather than taking a manager parameter. The previous manager is
        /// unloaded first so its file handles are released before this file may be replaced on
        /// disk.
        /// </summary>
        private static void ProcessSingleGameFile(string gameFilePath, Dictionary<string, string> exportFolderMap, 
            List<GlobalMediaFile> globalMediaMods, List<string> fontMods, List<string> textMods, string dllFolder, string gameDataPath)
        {
            // Önceki bellekteki ve açık dosyaları temizleyip jilet gibi dondur
            if (am != null) am.UnloadAll();

            AssetsManager localAm = new AssetsManager();
            // With caching off, templates built while reading one file are not reused for another
            // file whose MonoBehaviour layouts may differ.
            localAm.UseTemplateFieldCache = false; // Bundle içi rehberi sıfırla

            try
            {
                string tpkPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "classdata.tpk");
                // Unlike InitializePatcher, a missing package is not an error here; loading simply
                // proceeds without it.
                if (File.Exists(tpkPath)) localAm.LoadClassPackage(tpkPath);

                if (!string.IsNullOrEmpty(dllFolder) && Directory.Exists(dllFolder))
                    localAm.MonoTempGenerator = new MonoCecilTempGenerator(dllFolder);

                am = localAm; // Global referans güncelleniyor

                string fileName = Path.GetFileName(gameFilePath);
                string gameFileDir = Path.GetDirectoryName(gameFilePath);
                // exportFolderMap is keyed by the outer file name, so an export folder for a
                // bundle applies to all its entries unless a subfolder is named after a specific
                // entry.
                string exportFolder = exportFolderMap.ContainsKey(fileName) ? exportFolderMap[fileName] : null;

                // 1. Göz (Assets) Yamalama
                bool isAssetsFile = false;
                try
                {
                    // If loading throws before isAssetsFile is set, the catch swallows it and the
                    // bundle branch runs next, as it also does on a null result. Any exception
                    // after that point, including one from ProcessAssets or SaveFile, is rethrown
                    // to the outer catch and logged.
                    AssetsFileInstance assetsInst = localAm.LoadAssetsFile(gameFilePath, true);
                    if (assetsInst != null)
                    {
                        isAssetsFile = true;
                        if (ProcessAssets(assetsInst, exportFolder, globalMediaMods, fontMods, textMods, gameDataPath, gameFileDir))
                        {
                            // SaveFile writes, closes and replaces the file on disk; the finally
                            // below then unloads the manager.
                            SaveFile(assetsInst, gameFilePath); Log("[KAYDEDİLDİ] " + fileName);
                        }
                    }
                }
                catch { if (isAssetsFile) throw; }

                // 2. Kutu (Bundle) Yamalama
                if (!isAssetsFile)
                {
                    try
                    {
                        BundleFileInstance bunInst = localAm.LoadBundleFile(gameFilePath, true);
                        if (bunInst != null)
                        {
                            bool bundleChanged = false;
                            // Each directory entry of the bundle is either a serialized file or a
                            // raw data blob. The loop index i is also the entry index that
                            // LoadAssetsFileFromBundle and SetNewData need.
                            int dirCount = bunInst.file.BlockAndDirInfo.DirectoryInfos.Count;
                            for (int i = 0; i < dirCount; i++)
                            {
                                string bundleInternalName = bunInst.file.BlockAndDirInfo.DirectoryInfos[i].Name;
                                if (bundleInternalName.EndsWith(".resource") || bundleInternalName.EndsWith(".resS")) continue; // Ses/Resource'lar asset değildir

                                string bundleExportFolder = null;
                                if (exportFolder != null)
                                {
                                    string nestedBundleExportOpt = Path.Combine(exportFolder, bundleInternalName);
                                    // An export folder for bundle data.unity3d may contain a
                                    // subfolder named after an entry such as CAB-abc. When it
                                    // does, that subfolder is used instead of the bundle-level
                                    // folder for that entry.
                                    bundleExportFolder = Directory.Exists(nestedBundleExportOpt) ? nestedBundleExportOpt : exportFolder;
                                }

                                try
                                {
                                    AssetsFileInstance nestedInst = localAm.LoadAssetsFileFromBundle(bunInst, i, true);
                                    if (nestedInst != null)
                                    {
                                        // Bundle entries have no file system path of their own, so
                                        // the entry name is stored on the instance. ProcessAssets
                                        // falls back on it to name the entry and its
                                        // _media.resource file.
                                        nestedInst.name = bundleInternalName;
                                        if (ProcessAssets(nestedInst, bundleExportFolder, globalMediaMods, fontMods, textMods, gameDataPath, gameFileDir))
                                        {
                                            // SetNewData replaces the entry's bytes with the
                                            // modified in-memory assets file; nothing reaches disk
                                            // until SaveBundle runs after the loop.
                                            bunInst.file.BlockAndDirInfo.DirectoryInfos[i].SetNewData(nestedInst.file); bundleChanged = true; Log("    -> [BUNDLE YAMALANDI] " + bundleInternalName);
                                        }
                                    }
                                }
                                catch(Exception ex) { Log("  -> [HATA] " + bundleInternalName + " okunamadı: " + ex.Message); }
                            }
                            // An unchanged bundle is closed without writing, so the file on disk
                            // and its backup state stay exactly as they were.
                            if (bundleChanged) { SaveBundle(bunInst, gameFilePath); Log("[BUNDLE GÜNCELLENDİ] " + fileName); }
                            else bunInst.file.Close();
                        }
                    }
                    catch (Exception ex) { Log("[HATA] " + fileName + " işlenemedi: " + ex.Message); }
                }
            }
            catch (Exception ex)
            {
                Log("[HATA] " + Path.GetFileName(gameFilePath) + " işlenemedi: " + ex.Message);
            }
            finally
            {
                // Sertifikalı, güvenli temizlik
                localAm.UnloadAll();
            }
        }

        /// <summary>
        /// Rewrites string literals in Assembly-CSharp.dll from JSON files shaped as {ClassName,
        /// Methods:[{MethodName, Strings:[{Offset, Value}]}]}. When overloads share a name, the
        /// first method with that name is used. An entry changes an instruction only when its IL
        /// byte offset lands exactly on an ldstr; anything else in the JSON is skipped without a
        /// message.
        /// </summary>
        private static void PatchDllStrings(string dllPath, List<string> jsonFiles)
        {
            Log("\n[ADIM 3] Assembly-CSharp.dll içerisindeki gömülü metinler (Hardcoded Strings) yamalanıyor...");

            bool dllChanged = false;
            string tempSave = dllPath + ".tmp";

            try
            {
                var resolver = new DefaultAssemblyResolver();
                // Adding the DLL's own folder lets Cecil resolve references to the other game
                // assemblies beside it, which writing the module can require.
                resolver.AddSearchDirectory(Path.GetDirectoryName(dllPath));
                var readerParams = new ReaderParameters { AssemblyResolver = resolver };

                using (ModuleDefinition module = ModuleDefinition.ReadModule(dllPath, readerParams))
                {
                    foreach (string jsonPath in jsonFiles)
                    {
                        try
                        {
                            string jsonStr = File.ReadAllText(jsonPath, Encoding.UTF8);
                            JObject root = JObject.Parse(jsonStr);

                            string className = root["ClassName"]?.ToString();
                            if (string.IsNullOrEmpty(className)) continue;

                            // module.Types holds only top-level types, so a class nested inside
                            // another cannot be targeted by name here.
                            TypeDefinition type = module.Types.FirstOrDefault(t => t.Name == className);
                            if (type == null) continue;

                            var methodsArray = root["Methods"] as JArray;
                            if (methodsArray == null) continue;

                            foreach (JObject methodObj in methodsArray)
                            {
                                string methodName = methodObj["MethodName"]?.ToString();
                                var stringEntries = methodObj["Strings"] as JArray;

                                if (string.IsNullOrEmpty(methodName) || stringEntries == null) continue;

                                MethodDefinition method = type.Methods.FirstOrDefault(m => m.Name == methodName);
                                if (method == null || !method.HasBody) continue;

                                foreach (JObject sEntry in stringEntries)
                                {
                                    // A missing Offset becomes -1 and skips the entry. A
                                    // non-integer Offset throws and abandons the rest of this JSON
                                    // file, which the catch below logs.
                                    int offset = sEntry["Offset"]?.Value<int>() ?? -1;
                                    string targetValue = sEntry["Value"]?.ToString();
                                    if (offset == -1 || targetValue == null) continue;

                                    // Offsets are byte positions inside the method body as Cecil
                                    // computed them on read, e.g. IL_0012 is 18. An offset
                                    // pointing into the middle of an instruction matches nothing.
                                    var instr = method.Body.Instructions.FirstOrDefault(i => i.Offset == offset);
                                    if (instr != null && instr.OpCode.Code == Mono.Cecil.Cil.Code.Ldstr)
                                    {
                                        string original = instr.Operand as string;
                                        // Equal strings do not count as a change, so rerunning the
                                        // same patches does not rewrite the DLL.
                                        if (original != targetValue)
                                        {
                                            instr.Operand = targetValue;
                                            dllChanged = true;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex) { Log("  [HATA] DLL Json dosyası işlenemedi (" + Path.GetFileName(jsonPath) + "): " + ex.Message); }
                    }

                    if (dllChanged)
                    {
                        // The module is written to a .tmp path while it is still open, so the
                        // assembly being read is never overwritten in place. The swap happens only
                        // after the using block disposes the module.
                        module.Write(tempSave);
                    }
                }

                if (dllChanged && File.Exists(tempSave))
                {
                    string bakPath = dllPath + ".bak";
                    // The first run moves the DLL to .bak; later runs delete the current DLL
                    // instead. The backup therefore keeps the assembly from before the first
                    // patch.
                    if (!File.Exists(bakPath)) File.Move(dllPath, bakPath);
                    else File.Delete(dllPath);

                    File.Move(tempSave, dllPath);
                    Log("[BAŞARILI] Assembly-CSharp.dll metinleri güncellendi ve kaydedildi!");
                }
                else
                {
                    Log("[BİLGİ] Assembly-CSharp.dll içinde değiştirilecek yeni bir metin bulunmadı.");
                }
            }
            catch (Exception ex)
            {
                Log("[KRİTİK HATA] DLL yamalama işlemi başarısız: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the modified assets file to path.tmp, closes the instance so the handle on the
        /// original file is released, then swaps the new file in. The close must come before the
        /// moves, because the loaded instance still holds the original file open. The first .bak is
        /// kept and later intermediate versions are discarded.
        /// </summary>
        static void SaveFile(AssetsFileInstance inst, string path)
        {
            string tempPath = path + ".tmp";
            using (FileStream fs = File.Create(tempPath)) using (AssetsFileWriter writer = new AssetsFileWriter(fs)) inst.file.Write(writer, 0);
            inst.file.Close();
            string bakPath = path + ".bak";
            if (!File.Exists(bakPath)) File.Move(path, bakPath); else File.Delete(path);
            File.Move(tempPath, path);
        }

        /// <summary>
        /// Same write, close and swap sequence as SaveFile, applied to a whole bundle after its
        /// changed entries received SetNewData.
        /// </summary>
        static void SaveBundle(BundleFileInstance inst, string path)
        {
            string tempPath = path + ".tmp";
            using (FileStream fs = File.Create(tempPath)) using (AssetsFileWriter writer = new AssetsFileWriter(fs)) inst.file.Write(writer, 0);
            inst.file.Close();
            string bakPath = path + ".bak";
            if (!File.Exists(bakPath)) File.Move(path, bakPath); else File.Delete(path);
            File.Move(tempPath, path);
        }

        /// <summary>
        /// Produces dummy managed assemblies for an IL2CPP game by running Il2CppDumper.exe from
        /// the Il2CppDumper folder beside this program, and returns their folder or null. Results
        /// are cached under &lt;game root&gt;/DumperCache/DummyDll. If any DLL is already there,
        /// the dumper is not run again, so deleting that folder forces a fresh dump.
        /// </summary>
        static string RunIl2CppDumper(string gameDataPath)
        {
            try
            {
                string gameRoot = Directory.GetParent(gameDataPath).FullName;
                string workDir = Path.Combine(gameRoot, "DumperCache");
                string outDir = Path.Combine(workDir, "DummyDll");
                if (Directory.Exists(outDir) && Directory.GetFiles(outDir, "*.dll").Length > 0) { Log("[SİSTEM] Mevcut Dummy DLL'ler kullanılıyor (Oyun Klasörü)."); return outDir; }
                string dumperExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Il2CppDumper", "Il2CppDumper.exe");
                if (!File.Exists(dumperExe)) { Log("[HATA] 'Il2CppDumper.exe' bulunamadı!"); return null; }
                string gameAssemblyPath = Path.Combine(gameRoot, "GameAssembly.dll");
                string metadataPath = Path.Combine(gameDataPath, "il2cpp_data", "Metadata", "global-metadata.dat");

                Log("[SİSTEM] IL2CPP Analizi Başlıyor (Oyun Klasörüne)...");
                if (!Directory.Exists(workDir)) Directory.CreateDirectory(workDir);
                Process p = new Process();
                p.StartInfo.FileName = dumperExe;
                // The arguments are the native assembly, the metadata file and the output folder,
                // each quoted so paths with spaces stay intact.
                p.StartInfo.Arguments = "\"" + gameAssemblyPath + "\" \"" + metadataPath + "\" \"" + workDir + "\"";
                p.StartInfo.UseShellExecute = false; p.StartInfo.CreateNoWindow = true;
                // Output is redirected so progress lines can be watched for the end markers, and
                // input is redirected so the dumper's closing prompt can be answered.
                p.StartInfo.RedirectStandardOutput = true; p.StartInfo.RedirectStandardInput = true; p.StartInfo.RedirectStandardError = true;
                p.Start();

                var startTime = DateTime.Now;
                while (!p.StandardOutput.EndOfStream)
                {
                    // Elapsed time is checked before each ReadLine; after five minutes the process
                    // is killed and reading stops.
                    if ((DateTime.Now - startTime).TotalMinutes > 5) { Log("[ZAMAN AŞIMI] Dumper çok uzun sürdü, işlem iptal ediliyor."); try { p.Kill(); } catch { } break; }
                    string line = p.StandardOutput.ReadLine();
                    if (line == null) break;
                    // Either marker means the dump has finished. A newline is written to answer a
                    // waiting key prompt, and reading stops.
                    if (line.Contains("Press any key") || line.Contains("Done")) { Log("[SİSTEM] Dumper tamamlandı."); p.StandardInput.WriteLine(); break; }
                }
                // The process gets up to five more seconds to exit on its own before it is killed.
                p.WaitForExit(5000); 
                if (!p.HasExited) { try { p.Kill(); } catch { } }

                // Success is judged only by the output folder holding at least one file, not by
                // the exit code.
                if (Directory.Exists(outDir) && Directory.GetFiles(outDir).Length > 0) { Log("[BAŞARILI] Oyunun şifresi çözüldü ve DLL'ler üretildi."); return outDir; }
                else { Log("[HATA] Dumper başarısız oldu (DLL üretilmedi)."); return null; }
            }
            catch (Exception ex) { Log("[KRİTİK HATA] Dumper çalıştırılamadı: " + ex.Message); return null; }
        }

        /// <summary>
        /// Applies every kind of asset-level patch to one loaded assets file and returns true if
        /// any asset received new data, so the caller knows to save. Patches run in this order:
        /// numbered global media; then the file's export folder (ID matches, name matches, font
        /// JSONs); then global font JSONs; then numbered text JSON and TXT files. A later step can
        /// overwrite an asset an earlier step changed. Media payloads stored outside the file are
        /// appended to &lt;name&gt;_media.resource in resourceDir.
        /// </summary>
        static bool ProcessAssets(AssetsFileInstance assetsInst, string exportFolder, List<GlobalMediaFile> globalMediaMods, List<string> fontMods, List<string> textMods, string gameDataPath, string resourceDir)
        {
            string internalFileName = Path.GetFileName(assetsInst.path);
            if (string.IsNullOrEmpty(internalFileName)) internalFileName = assetsInst.name; // Bundle içindeki Stream'ler için fallback

            Log("   -> [TARANIYOR] " + internalFileName);

            // sharedassets0.assets gives sharedassets0_media.resource, and bundle entry CAB-abc
            // gives CAB-abc_media.resource beside the bundle file. The asset fields store only
            // this bare file name.
            string resourceFileName = Path.GetFileNameWithoutExtension(internalFileName) + "_media.resource";
            string resourcePath = Path.Combine(resourceDir, resourceFileName);

            bool changedLocal = false;
            // resStream is shared by every patch of this file through the lambdas below, which
            // assign this local. ApplyMediaPatch receives the same variable by ref, so it sees the
            // stream the lambda opened.
            FileStream resStream = null;

            try
            {
                // globalgamemanagers ve bağımlılıkları yükle
                try
                {
                    // globalgamemanagers and the file's dependencies are loaded so references into
                    // other files can be resolved while reading. Failures are ignored and patching
                    // continues without them.
                    string globalgamemanagersPath = Path.Combine(gameDataPath, "globalgamemanagers");
                    if (File.Exists(globalgamemanagersPath)) am.LoadAssetsFile(globalgamemanagersPath, true);
                    am.LoadDependencies(assetsInst);
                }
                catch { }

                // Sabit varsayılan olmamalı, gerçek versiyon alınmalı
                try
                {
                    // The class database is chosen from the file's own Unity version string. The
                    // fixed 2019.4 version is used only when the metadata has none, and load
                    // failures are ignored.
                    if (assetsInst.file.Metadata.UnityVersion != null)
                        am.LoadClassDatabaseFromPackage(assetsInst.file.Metadata.UnityVersion);
                    else
                        am.LoadClassDatabaseFromPackage("2019.4.0f1"); // Fallback
                }
                catch { }

                // A) Global Numaralı Modlar (Materyal, Font, Atlas vb. Fiziksel Asset Yamaları)
                if (globalMediaMods != null && globalMediaMods.Count > 0)
                {
                    foreach (var gm in globalMediaMods)
                    {
                        // Asset içindeki mevcut wal.assets -> "...CAB-...0.resource" formatındaki dosyaları kontrol et.
                        // BodyName "CAB-48cf40a9-1-48cf40a9.resource" ise, mevcut dosyanın ismi bunu içeriyor olmalı.
                        // Burada olduğumuz mevcut asset dosyasının kendi adı internalFileName. 
                        // Ancak 'wal.assets' bu 'CAB-48cf40a9-1-48cf40a9.resource' dosyasını DEPENDENCY (Resource) olarak kaydedebilir.
                        // Bu yüzden çapraz kontrolümüz:
                        string currentNameNoExt = Path.GetFileNameWithoutExtension(internalFileName);

                        bool isMatch = false;
                        // A global media file matches this file when its body equals the file name
                        // with or without extension, ends with -<name>, or, for CAB- entries,
                        // contains the entry name. So body level1-sharedassets0.assets matches
                        // sharedassets0.assets, and body music-CAB-abc matches bundle entry
                        // CAB-abc.
                        if (gm.BodyName.Equals(internalFileName, StringComparison.OrdinalIgnoreCase) 
                            || gm.BodyName.Equals(currentNameNoExt, StringComparison.OrdinalIgnoreCase)) isMatch = true;
                        else if (gm.BodyName.EndsWith("-" + internalFileName, StringComparison.OrdinalIgnoreCase)
                            || gm.BodyName.EndsWith("-" + currentNameNoExt, StringComparison.OrdinalIgnoreCase)) isMatch = true;
                        else if (internalFileName.StartsWith("CAB-", StringComparison.OrdinalIgnoreCase) && gm.BodyName.Contains(internalFileName)) isMatch = true;

                        if (isMatch)
                        {
                            // The ID from the mod file name is used as the path ID directly. An ID
                            // absent from this file yields null, and the mod is skipped for this
                            // file.
                            AssetFileInfo info = assetsInst.file.GetAssetInfo(gm.PathID);
                            if (info != null)
                            {
                                // The lambda opens the resource file for writing without
                                // truncating it and seeks to its end, so new payloads are appended
                                // after any bytes from earlier runs. Once the stream is open, the
                                // lambda does nothing.
                                if (ApplyMediaPatch(gm.FullPath, info, assetsInst, resourceFileName, ref resStream, () => { if (resStream == null) { resStream = new FileStream(resourcePath, FileMode.OpenOrCreate, FileAccess.Write); resStream.Seek(0, SeekOrigin.End); } }))
                                {
                                    changedLocal = true; Log($"  [GLOBAL MEDYA] {gm.FileNameNoExt} -> {internalFileName} (ID: {gm.PathID})");
                                }
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(exportFolder) && Directory.Exists(exportFolder))
                {
                    // Only files directly inside the export folder are used; subfolders are not
                    // read here.
                    string[] exportedFiles = Directory.GetFiles(exportFolder);

                    var numberedMediaFiles = new List<string>();
                    var jsonFontFiles = new List<string>();
                    foreach (string file in exportedFiles)
                    {
                        string fName = Path.GetFileName(file);
                        // A yazitipi_*.json is a font patch. Every other file, other JSONs
                        // included, is treated as media and routed by extension in
                        // ApplyMediaPatch, which rejects types it does not know.
                        if (fName.StartsWith("yazitipi_", StringComparison.OrdinalIgnoreCase) && fName.EndsWith(".json", StringComparison.OrdinalIgnoreCase)) jsonFontFiles.Add(file);
                        else numberedMediaFiles.Add(file);
                    }

                    var globalMediaModsAssetMatches = new Dictionary<long, string>();
                    var numberedMediaNameMatches = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                    // SES, VİDEO, TEXT vb. (Yeni ID Tabanlı Global)
                    foreach (string mediaFile in numberedMediaFiles)
                    {
                        // UABEA formatı musique-0.png veya CAB-...0.resource_#-48 gibi durablar için ID'yi bulmalı
                        string fileName = Path.GetFileNameWithoutExtension(mediaFile);
                        
                        // The ID is taken after the last '#': tex#47.png gives 47, which the
                        // adjustment below turns into path ID 48. Names without '#' are matched by
                        // asset name instead. When two files map to the same key, the first one
                        // wins.
                        if (fileName.Contains("#"))
                        {
                            string[] parts = fileName.Split('#');
                            string idStr = parts[parts.Length - 1].Trim(); // "48" veya "47"
                            long partId;
                            if (long.TryParse(idStr, out partId))
                            {
                                // SO-UABE anomali düzeltmesi: '#N' formatındaki dosyaların çıkarıldıktan sonra oyun içindeki karşılıkları her zaman (N + 1) olur.
                                partId = partId + 1;
                                if (!globalMediaModsAssetMatches.ContainsKey(partId)) {
                                    globalMediaModsAssetMatches.Add(partId, mediaFile);
                                }
                            }
                        }
                        else
                        {
                            if (!numberedMediaNameMatches.ContainsKey(fileName)) {
                                numberedMediaNameMatches.Add(fileName, mediaFile);
                            }
                        }
                    }

                    // ADIM A.1: ID Bazlı Eşleştirme (PathID)
                    foreach (var assetMatch in globalMediaModsAssetMatches)
                    {
                        var info = assetsInst.file.GetAssetInfo(assetMatch.Key);
                        if (info != null)
                        {
                            if (ApplyMediaPatch(assetMatch.Value, info, assetsInst, resourceFileName, ref resStream, () => { if (resStream == null) { resStream = new FileStream(resourcePath, FileMode.OpenOrCreate, FileAccess.Write); resStream.Seek(0, SeekOrigin.End); } }))
                            {
                                changedLocal = true; Log($"  [ID MEDYA] {Path.GetFileName(assetMatch.Value)} -> ID {assetMatch.Key}");
                            }
                        }
                    }

                    // ADIM A.2: İsim bazlı eşleştirme (Son çare)
                    if (numberedMediaNameMatches.Count > 0)
                    {
                        foreach (var info in assetsInst.file.AssetInfos)
                        {
                            // Only assets with one of these four class IDs are deserialized to
                            // read m_Name. A mod file named MainTheme.ogg patches every such asset
                            // named MainTheme.
                            if (info.TypeId != 28 && info.TypeId != 83 && info.TypeId != 329 && info.TypeId != 128) continue;
                            try
                            {
                                var baseField = am.GetBaseField(assetsInst, info);
                                // Assets without an m_Name field are skipped. Any read or patch
                                // exception for one asset is swallowed so the scan continues.
                                if (baseField["m_Name"].IsDummy) continue;
                                string name = baseField["m_Name"].AsString;
                                if (numberedMediaNameMatches.TryGetValue(name, out string modFile))
                                {
                                    if (ApplyMediaPatch(modFile, info, assetsInst, resourceFileName, ref resStream, () => { if (resStream == null) { resStream = new FileStream(resourcePath, FileMode.OpenOrCreate, FileAccess.Write); resStream.Seek(0, SeekOrigin.End); } }))
                                    {
                                        changedLocal = true; Log($"  [İSİM MEDYA] {name} -> {Path.GetFileName(modFile)}");
                                    }
                                }
                            }
                            catch { }
                        }
                    }

                    // 2. YAZI TİPLERİ (Font JSON + m_Script + m_SourceFontFile)
                    if (jsonFontFiles.Count > 0)
                    {
                        // Font JSON dosyalarını tek tek tara
                        foreach (string jsonFile in jsonFontFiles)
                        {
                            string fileName = Path.GetFileNameWithoutExtension(jsonFile);
                            // The font name is everything after the prefix, compared exactly and
                            // case-sensitively to m_Name; yazitipi_Roboto.json targets an asset
                            // named Roboto.
                            string fontName = fileName.Substring("yazitipi_".Length);
                            
                            // Assets içindeki tüm MonoBehaviour (114) ve Font (128) nesnelerini ara
                            foreach (var fontInfoRaw in assetsInst.file.AssetInfos)
                            {
                                if (fontInfoRaw.TypeId != 114 && fontInfoRaw.TypeId != 128) continue;
                                
                                try
                                {
                                    var baseField = am.GetBaseField(assetsInst, fontInfoRaw);
                                    if (baseField["m_Name"].AsString == fontName)
                                    {
                                        // ------- FONT BULUNDU: JSON'dan m_FaceInfo bilgilerini yüklüyoruz -------
                                        string jsonStr = File.ReadAllText(jsonFile, Encoding.UTF8);
                                        JObject root = JObject.Parse(jsonStr);

                                        // ForceUpdateAssetFields için ignoreList: m_FaceInfo manuel işlenecek
                                        string[] fontIgnoreList = { "m_Name", "m_Script", "m_SourceFontFile", "m_AtlasTextures", "material", "m_FaceInfo", "m_fontInfo" };

                                        // 1. FontInfo (Zırhlı Parametreler - Unity 2019 Uyumlu)
                                        AssetTypeValueField faceInfoField = !baseField["m_FaceInfo"].IsDummy ? baseField["m_FaceInfo"] : baseField["m_fontInfo"];
                                        // Both the field and the JSON token may use either the
                                        // m_FaceInfo or the m_fontInfo spelling. They are paired
                                        // independently, so a JSON written with one layout can
                                        // patch an asset of the other.
                                        var faceInfoToken = root["m_FaceInfo"] ?? root["m_fontInfo"];
                                        if (faceInfoToken != null && !faceInfoField.IsDummy)
                                        {
                                            // Family Name string olabilir ya da başka yerden gelebilir (UABE root export'u için)
                                            if (faceInfoToken["m_FamilyName"] != null) 
                                                faceInfoField[faceInfoField["m_FamilyName"].IsDummy ? "Name" : "m_FamilyName"].AsString = faceInfoToken["m_FamilyName"].ToString();
                                            else if (faceInfoToken["Name"] != null) 
                                                faceInfoField[!faceInfoField["Name"].IsDummy ? "Name" : "m_FamilyName"].AsString = faceInfoToken["Name"].ToString();
                                            
                                            // PointSize, Scale, LineHeight vb. (Unity sürüm uyumluluğu ile)
                                            var pairs = new Dictionary<string, string>
                                            {
                                                {"m_PointSize", "PointSize"},
                                                {"m_Scale", "Scale"},
                                                {"m_LineHeight", "LineHeight"},
                                                {"m_AscentLine", "Ascender"},
                                                {"m_CapLine", "CapHeight"},
                                                {"m_Baseline", "Baseline"},
                                                {"m_DescentLine", "Descender"}
                                            };

                                            foreach(var pair in pairs)
                                            {
                                                // Each pair lists the newer and older names for the
                                                // same metric. Whichever name exists in the JSON
                                                // supplies the value, and whichever exists in the
                                                // asset receives it, so JSON m_AscentLine can set an
                                                // asset's Ascender.
                                                var tokenVal = faceInfoToken[pair.Key] ?? faceInfoToken[pair.Value];
                                                if (tokenVal != null)
                                                {
                                                    var field = !faceInfoField[pair.Key].IsDummy ? faceInfoField[pair.Key] : faceInfoField[pair.Value];
                                                    // The float cast throws for non-numeric tokens,
                                                    // which abandons this asset through the surrounding
                                                    // catch.
                                                    if (!field.IsDummy) field.AsFloat = (float)tokenVal;
                                                }
                                            }
                                        }

                                        // 2. Ana Alanları Gömüyoruz (SourceFontFile, m_Script, Script bilgileri vb.)
                                        ForceUpdateAssetFields(baseField, root, fontIgnoreList);

                                        // 3. Asset'i Diskte Güncelliyoruz
                                        fontInfoRaw.SetNewData(baseField.WriteToByteArray());
                                        
                                        // The asset is marked changed after any name match,
                                        // whether or not the face-info step or
                                        // ForceUpdateAssetFields actually altered a value.
                                        changedLocal = true;
                                        Log($"  [FONT GÜNCELLENDİ] {fontName}");
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }

                // Global yazı tipi JSON'ları (ModData içinden)
                if (fontMods.Count > 0)
                {
                    foreach (string fontJsonFile in fontMods)
                    {
                        string fontFileName = Path.GetFileNameWithoutExtension(fontJsonFile);
                        string fontName = fontFileName.Substring("yazitipi_".Length); // Örn: yazitipi_DejaVu_Sans-1124057362229258637 -> DejaVu_Sans-1124057362229258637 veya yazitipi_VanchoriaHighlight -> VanchoriaHighlight

                        // Modlu JSON'daki GUID versiyonlarını (örn: _VanchoriaHighlight-2291610214285456155 => _VanchoriaHighlight) temizle
                        string cleanFontName = fontName;
                        int lastDashFont = fontName.LastIndexOf('-');
                        // When the part after the last hyphen is numeric and another hyphen comes
                        // before it, everything from that earlier hyphen on is dropped:
                        // Arial-level1-55 becomes Arial. With only one hyphen the name is kept
                        // whole, so DejaVu_Sans-1124057362229258637 must equal m_Name exactly.
                        if (lastDashFont > 0)
                        {
                            string suffixFont = fontName.Substring(lastDashFont + 1);
                            if (long.TryParse(suffixFont, out _))
                            {
                                 int secondDashFont = fontName.LastIndexOf('-', lastDashFont - 1);
                                 if (secondDashFont > 0)
                                 {
                                     cleanFontName = fontName.Substring(0, secondDashFont);
                                 }
                            }
                        }

                        foreach (var fontInfoRaw in assetsInst.file.AssetInfos)
                        {
                            if (fontInfoRaw.TypeId != 114 && fontInfoRaw.TypeId != 128) continue;

                            try
                            {
                                var baseField = am.GetBaseField(assetsInst, fontInfoRaw);
                                if (baseField["m_Name"].AsString == cleanFontName)
                                {
                                    string jsonStr = File.ReadAllText(fontJsonFile, Encoding.UTF8);
                                    JObject root = JObject.Parse(jsonStr);

                                    // This path uses the same ignore list as the export-folder
                                    // path minus m_fontInfo. It reads only the m_FaceInfo spelling
                                    // and m_-prefixed metric names, and it also covers m_MeanLine.
                                    string[] fontIgnoreList = { "m_Name", "m_Script", "m_SourceFontFile", "m_AtlasTextures", "material", "m_FaceInfo" };

                                    AssetTypeValueField faceInfoField = baseField["m_FaceInfo"];
                                    var faceInfoToken = root["m_FaceInfo"];
                                    if (faceInfoToken != null && !faceInfoField.IsDummy)
                                    {
                                        if (faceInfoToken["m_FamilyName"] != null) faceInfoField["m_FamilyName"].AsString = faceInfoToken["m_FamilyName"].ToString();

                                        string[] floatKeys = { "m_PointSize", "m_Scale", "m_LineHeight", "m_AscentLine", "m_CapLine", "m_MeanLine", "m_Baseline", "m_DescentLine" };
                                        foreach (string key in floatKeys)
                                        {
                                            if (faceInfoToken[key] != null) faceInfoField[key].AsFloat = (float)faceInfoToken[key];
                                        }
                                    }

                                    ForceUpdateAssetFields(baseField, root, fontIgnoreList);
                                    fontInfoRaw.SetNewData(baseField.WriteToByteArray());

                                    changedLocal = true;
                                    Log($"  [FONT GÜNCELLENDİ] {cleanFontName}");
                                }
                            }
                            catch { }
                        }
                    }
                }

                // 3. Yerel Metin (TextAsset / Text TypeID: 49)
                foreach (string jsonFile in textMods)
                {
                    string jsonFileName = Path.GetFileNameWithoutExtension(jsonFile);
                    
                    // Text names split as in StartPatching: ui-strings-sharedassets0.assets-7.json
                    // has body ui-strings-sharedassets0.assets and ID 7.
                    int lastHyphen = jsonFileName.LastIndexOf('-');
                    if (lastHyphen > 0)
                    {
                        string idPart = jsonFileName.Substring(lastHyphen + 1);
                        string bodyPart = jsonFileName.Substring(0, lastHyphen);
                        long pathID;

                        if (long.TryParse(idPart, out pathID))
                        {
                            // UABEA Body düzeltmesi: Eğer body'de tire sonlanıyorsa o bir isim devamı ve değeri negatif, bodyden at.
                            if (bodyPart.EndsWith("-"))
                            {
                                bodyPart = bodyPart.TrimEnd('-');
                                pathID = -Math.Abs(pathID);
                            }

                            // Gelişmiş Dosya Eşleşmesi
                            bool isMatch = false;
                            // The body must equal the file name or end with it. So
                            // ui-strings-sharedassets0.assets matches sharedassets0.assets, and
                            // musique-CAB-abc matches bundle entry CAB-abc.
                            if (String.Equals(internalFileName, bodyPart, StringComparison.OrdinalIgnoreCase) || bodyPart.EndsWith(internalFileName, StringComparison.OrdinalIgnoreCase))
                                isMatch = true;

                            if (isMatch)
                            {
                                AssetFileInfo info = assetsInst.file.GetAssetInfo(pathID);
                                if (info != null)
                                {
                                    try
                                    {
                                        // GetBaseFieldSafe reads each MonoBehaviour with its own
                                        // script-specific type tree, so MonoBehaviours with
                                        // different scripts are not read with the same layout.
                                        AssetTypeValueField baseField = GetBaseFieldSafe(am, assetsInst, info);
                                        if (baseField != null && !baseField.IsDummy)
                                        {
                                            string ext = Path.GetExtension(jsonFile).ToLower();
                                            if (ext == ".json")
                                            {
                                                string jsonStr = File.ReadAllText(jsonFile, Encoding.UTF8);
                                                JObject root = JObject.Parse(jsonStr);
                                                
                                                // Zırhlı Belge Yamalaması
                                                string[] textIgnoreList = { "m_Name", "m_Script", "m_GameObject" };
                                                // Name, script and owner references are ignored, so
                                                // a JSON dump of a whole asset cannot redirect them.
                                                // The asset is rewritten only if some value actually
                                                // differed.
                                                if (ForceUpdateAssetFields(baseField, root, textIgnoreList))
                                                {
                                                    info.SetNewData(baseField.WriteToByteArray()); changedLocal = true;
                                                    Log($"    -> [BAŞARILI] {internalFileName} ID {pathID} yamalandı!");
                                                }
                                            }
                                            else if (ext == ".txt")
                                            {
                                                // Eskiye dönük .txt dosyasıysa (sadece script günceller)
                                                AssetTypeValueField scriptField = baseField["m_Script"];
                                                if (!scriptField.IsDummy)
                                                {
                                                    byte[] newScript = File.ReadAllBytes(jsonFile);
                                                    // The replacement keeps the field's storage kind: a
                                                    // byte-array field receives the raw bytes, and a
                                                    // string field receives the file decoded as UTF-8.
                                                    // This branch rewrites whenever m_Script exists,
                                                    // even if the text is the same.
                                                    if (scriptField.Value.ValueType == AssetValueType.ByteArray) scriptField.Value.AsByteArray = newScript;
                                                    else scriptField.Value.AsString = Encoding.UTF8.GetString(newScript);
                                                    info.SetNewData(baseField.WriteToByteArray()); changedLocal = true;
                                                    Log($"    -> [TXT BAŞARILI] {internalFileName} ID {pathID} yamalandı!");
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex) { Log("  [HATA] " + jsonFileName + ": " + ex.Message); }
                                }
                            }
                        }
                    }
                }

                // The finally below runs on every exit. It flushes and closes the resource stream,
                // then deletes the resource file if it is empty, so a run that opened it but wrote
                // nothing leaves no zero-byte file behind.
                return changedLocal;
            }
            catch (Exception ex) { Log("[KRİTİK HATA] " + internalFileName + " işlenirken: " + ex.Message); return false; }
            finally { if (resStream != null) { try { if (resStream.CanWrite) resStream.Flush(); resStream.Close(); resStream.Dispose(); } catch { } resStream = null; } try { if (File.Exists(resourcePath) && new FileInfo(resourcePath).Length == 0) File.Delete(resourcePath); } catch { } }
        }

        /// <summary>
        /// Reads an asset's value tree straight from the file's embedded type tree, picking the
        /// MonoBehaviour type by script index so each script's own field layout is used. A file
        /// without type trees, or any failure along the way, falls back to the manager's normal
        /// GetBaseField.
        /// </summary>
        static AssetTypeValueField GetBaseFieldSafe(AssetsManager am, AssetsFileInstance assetsInst, AssetFileInfo targetInfo)
        {
            // HATA TÜM MONOBEHAVIOUR'LARIN CLASS_ID=114 İLE PAYLAŞILMASI KAYNAKLIDIR! AssetsTools.NET RC9 optimizasyon filtresini (Dependency Invalidation) kırarak:
            if (assetsInst.file.Metadata.TypeTreeEnabled) 
            {
                try 
                {
                    TypeTreeType individualType = null;
                    if (targetInfo.TypeId == 114) 
                    {
                        // Bu asset için index bazlı (ScriptTypeIndex) aradığımız nesneyi bul!
                        var typeTreeTypes = assetsInst.file.Metadata.TypeTreeTypes;
                        // The index points into the script list, not the type list. A script index
                        // that no type carries falls back to a lookup by class ID.
                        if (typeTreeTypes != null && targetInfo.ScriptTypeIndex >= 0) 
                        {
                            individualType = assetsInst.file.Metadata.FindTypeTreeTypeByID(targetInfo.TypeId, targetInfo.ScriptTypeIndex);
                        }
                    }
                    
                    // Non-MonoBehaviour assets, and script indexes no type carries, use the lookup
                    // by class ID alone.
                    if (individualType == null) individualType = assetsInst.file.Metadata.FindTypeTreeTypeByID(targetInfo.TypeId);

                    if (individualType != null && individualType.Nodes != null && individualType.Nodes.Count > 0)
                    {
                        AssetTypeTemplateField uniqueTemplate = new AssetTypeTemplateField();
                        uniqueTemplate.FromTypeTree(individualType);

                        // The shared reader is moved to the asset's absolute offset in the file
                        // before MakeValue deserializes from it, so nothing may move the reader
                        // between these two lines.
                        assetsInst.file.Reader.Position = targetInfo.GetAbsoluteByteOffset(assetsInst.file);
                        return uniqueTemplate.MakeValue(assetsInst.file.Reader, null);
                    }
                } 
                catch { }
            }

            return am.GetBaseField(assetsInst, targetInfo);
        }

        /// <summary>
        /// Writes one media file into an asset, chosen by extension: images into texture fields,
        /// audio into an m_Resource reference, video into m_ExternalResources, and font files into
        /// m_FontData. It returns true only when new data was set on targetInfo; unknown
        /// extensions, missing required fields and any exception return false. openStreamAction
        /// must run before resStream is used, because the caller's lambda opens the stream lazily.
        /// </summary>
        static bool ApplyMediaPatch(string file, AssetFileInfo targetInfo, AssetsFileInstance assetsInst, string resourceFileName, ref FileStream resStream, Action openStreamAction)
        {
            try
            {
                string ext = Path.GetExtension(file).ToLower();
                AssetTypeValueField baseField = am.GetBaseField(assetsInst, targetInfo);

                if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
                {
                    // An asset without both dimension fields is not treated as a texture and is
                    // left alone.
                    if (baseField["m_Width"].IsDummy || baseField["m_Height"].IsDummy) return false;

                    // Identify reads only the image header, so the size check happens before any
                    // pixels are decoded.
                    var imgInfo = Image.Identify(file);
                    int width = imgInfo.Width;
                    int height = imgInfo.Height;
                    // The estimate is four bytes per pixel: 1920x1080 gives 8,294,400 bytes and
                    // stays inline.
                    long estimatedSize = (long)width * height * 4;

                    // Büyük görseller harici resource dosyasına akıtılır
                    if (estimatedSize > TEXTURE_STREAMING_THRESHOLD)
                    {
                        openStreamAction();
                        // The current end of the resource file is where this texture starts; it
                        // becomes m_StreamData.offset below.
                        long baseOffset = resStream.Position;
                        long imgSize = 0;

                        using (var image = Image.Load<Rgba32>(file))
                        {
                            int w = image.Width;
                            int h = image.Height;

                            // Bottom-Up Stream approach
                            byte[] rowBuffer = new byte[w * 4];
                            // Rows are written from the bottom of the image up, one row of w*4
                            // bytes at a time. This produces the same vertically flipped layout
                            // the inline path creates with Flip.
                            for (int y = h - 1; y >= 0; y--)
                            {
                                for (int x = 0; x < w; x++)
                                {
                                    var pixel = image[x, y];
                                    int p = x * 4;
                                    rowBuffer[p] = pixel.R;
                                    rowBuffer[p + 1] = pixel.G;
                                    rowBuffer[p + 2] = pixel.B;
                                    rowBuffer[p + 3] = pixel.A;
                                }
                                // Write directly to stream instead of holding entire image in memory
                                resStream.Write(rowBuffer, 0, rowBuffer.Length);
                                imgSize += rowBuffer.Length;
                            }
                            
                            baseField["m_TextureFormat"].Value.AsInt = 4;
                            baseField["m_Width"].Value.AsInt = w;
                            baseField["m_Height"].Value.AsInt = h;
                            baseField["m_MipCount"].Value.AsInt = 1;
                            // imgSize equals w*h*4 here. The inline pixel array is emptied because
                            // the pixels now live only in the resource file.
                            baseField["m_CompleteImageSize"].Value.AsInt = (int)imgSize;
                            baseField["image data"].Value.AsByteArray = new byte[0];

                            var sd = baseField["m_StreamData"];
                            if (!sd.IsDummy)
                            {
                                // Only the resource file name is stored, with no directory part.
                                sd["path"].Value.AsString = resourceFileName; 
                                sd["offset"].Value.AsULong = (ulong)baseOffset;
                                sd["size"].Value.AsULong = (ulong)imgSize;
                            }
                        }
                        
                        // GC Pressure kontrolü
                        GC.Collect();
                        GC.WaitForPendingFinalizers();

                        Log($"  [BÜYÜK TEXTURE] {Path.GetFileName(file)} ({width}x{height}, {estimatedSize / 1048576}MB) -> resource stream");
                    }
                    else
                    {
                        // KÜÇÜK GÖRSEL: Direkt enjekte sistemi
                        using (var image = Image.Load<Rgba32>(file))
                        {
                            // Flipping reorders the rows bottom-up, matching the streamed path,
                            // before the pixels are copied out as RGBA bytes.
                            image.Mutate(x => x.Flip(FlipMode.Vertical));
                            byte[] rgba = new byte[image.Width * image.Height * 4];
                            image.CopyPixelDataTo(rgba);

                            baseField["m_TextureFormat"].Value.AsInt = 4;
                            baseField["m_Width"].Value.AsInt = image.Width;
                            baseField["m_Height"].Value.AsInt = image.Height;
                            baseField["m_MipCount"].Value.AsInt = 1;
                            baseField["image data"].Value.AsByteArray = rgba;
                            baseField["m_CompleteImageSize"].Value.AsInt = rgba.Length;

                            // StreamData sıfırla (bazen çakışma yapabiliyor slice ile yine de yapalım)
                            var sd = baseField["m_StreamData"];
                            // Clearing the stream reference makes the texture read its pixels from
                            // the inline image data instead of any resource file it pointed to
                            // before.
                            if (!sd.IsDummy)
                            {
                                sd["path"].Value.AsString = "";
                                sd["offset"].Value.AsInt = 0;
                                sd["size"].Value.AsInt = 0;
                            }
                        }
                    }
                }
                else if (ext == ".wav" || ext == ".mp3" || ext == ".ogg" || ext == ".opus" || ext == ".m4a")
                {
                    string sourceFile = file;
                    // The same temp file name is reused for every conversion and deleted after the
                    // bytes are read.
                    string tempWav = Path.Combine(Path.GetTempPath(), "lanteza_temp.wav");

                    // WAV olmayan sesler ffmpeg ile PCM WAV'a çevrilir
                    if (ext != ".wav")
                    {
                        // ffmpeg.exe is looked up relative to the current working directory, not
                        // the program folder. Without it, only .wav input can be applied.
                        // Conversion targets 16-bit little-endian PCM at 44,100 Hz.
                        if (File.Exists("ffmpeg.exe"))
                        {
                            var psi = new ProcessStartInfo
                            {
                                FileName = "ffmpeg.exe",
                                Arguments = "-y -i \"" + file + "\" -acodec pcm_s16le -ar 44100 \"" + tempWav + "\"",
                                CreateNoWindow = true,
                                UseShellExecute = false
                            };
                            using (Process ffmpeg = Process.Start(psi))
                            {
                                ffmpeg.WaitForExit();
                            }
                            sourceFile = tempWav;
                        }
                        else
                        {
                            Log("[HATA] ffmpeg.exe bulunamadı!");
                            return false;
                        }
                    }

                    // The whole file, header included, is what gets written to the resource.
                    // dataSize starts as the full length and is narrowed to the data chunk when
                    // one is found.
                    byte[] fileBytes = File.ReadAllBytes(sourceFile);
                    ushort channels = 1;
                    uint frequency = 44100;
                    int dataSize = fileBytes.Length;

                    // WAV başlığından kanal, frekans ve veri boyutunu oku
                    using (var ms = new MemoryStream(fileBytes))
                    using (var reader = new BinaryReader(ms))
                    {
                        if (ms.Length > 12)
                        {
                            // RIFF chunk walk: bytes 0 to 11 are the RIFF/WAVE header, and each
                            // chunk after that is a 4-character ID plus a 32-bit size. In fmt, the
                            // 2-byte format code is skipped and channels and sample rate are read.
                            // The remaining chunkSize-8 bytes are then skipped, since 8 bytes of
                            // the chunk were consumed.
                            ms.Seek(12, SeekOrigin.Begin);
                            while (ms.Position < ms.Length - 8)
                            {
                                string chunkId = new string(reader.ReadChars(4));
                                int chunkSize = reader.ReadInt32();
                                if (chunkId == "fmt ")
                                {
                                    reader.ReadInt16();
                                    channels = reader.ReadUInt16();
                                    frequency = reader.ReadUInt32();
                                    ms.Seek(chunkSize - 8, SeekOrigin.Current);
                                }
                                else if (chunkId == "data")
                                {
                                    dataSize = chunkSize;
                                    break;
                                }
                                else
                                {
                                    ms.Seek(chunkSize, SeekOrigin.Current);
                                }
                            }
                        }
                    }

                    // Zero values from a malformed header fall back to mono and 44,100 Hz, so the
                    // length division below cannot divide by zero.
                    if (channels == 0) channels = 1;
                    if (frequency == 0) frequency = 44100;
                    // Length assumes 2 bytes per sample: 1,764,000 data bytes at 44,100 Hz stereo
                    // give 1,764,000 / 176,400 = 10 seconds.
                    float length = dataSize / (float)(frequency * channels * 2);

                    openStreamAction();
                    long offset = resStream.Position;
                    // m_Offset records where these bytes start, and m_Size covers the whole file
                    // including its WAV header.
                    resStream.Write(fileBytes, 0, fileBytes.Length);

                    var resData = baseField["m_Resource"];
                    if (!resData.IsDummy)
                    {
                        resData["m_Source"].Value.AsString = resourceFileName;
                        resData["m_Offset"].Value.AsULong = (ulong)offset;
                        resData["m_Size"].Value.AsULong = (ulong)fileBytes.Length;

                        // Each optional field is set only if the asset has it, so clip layouts
                        // lacking some of these fields still patch.
                        if (!baseField["m_Channels"].IsDummy) baseField["m_Channels"].Value.AsInt = channels;
                        if (!baseField["m_Frequency"].IsDummy) baseField["m_Frequency"].Value.AsInt = (int)frequency;
                        if (!baseField["m_Length"].IsDummy) baseField["m_Length"].Value.AsFloat = length;
                        if (!baseField["m_CompressionFormat"].IsDummy) baseField["m_CompressionFormat"].Value.AsInt = 0;
                        if (!baseField["m_LoadType"].IsDummy) baseField["m_LoadType"].Value.AsInt = 1;
                        Log($"  [SES] {Path.GetFileName(file)} -> {frequency}Hz, {channels}Ch, {length:F2}s");
                    }

                    if (File.Exists(tempWav)) File.Delete(tempWav);
                }
                else if (ext == ".mp4" || ext == ".m4v" || ext == ".webm")
                {
                    // Video is copied from disk into the resource stream in 80 KB chunks, so a
                    // large clip is never held whole in memory.
                    openStreamAction();
                    long offset = resStream.Position;
                    long totalWritten = 0;

                    using (var sourceStream = new FileStream(file, FileMode.Open, FileAccess.Read)) 
                    {
                        byte[] buffer = new byte[81920];
                        int bytesRead;
                        while ((bytesRead = sourceStream.Read(buffer, 0, buffer.Length)) > 0) 
                        {
                            resStream.Write(buffer, 0, bytesRead);
                            totalWritten += bytesRead;
                        }
                    }

                    var extRes = baseField["m_ExternalResources"];
                    if (!extRes.IsDummy)
                    {
                        extRes["m_Source"].Value.AsString = resourceFileName;
                        extRes["m_Offset"].Value.AsULong = (ulong)offset;
                        extRes["m_Size"].Value.AsULong = (ulong)totalWritten;
                        Log($"  [VİDEO] {Path.GetFileName(file)} güncellendi. ({totalWritten/1048576}MB)");
                    }
                }
                else if (ext == ".ttf" || ext == ".otf" || ext == ".woff")
                {
                    // The font file replaces the embedded font bytes in full. The Array child is
                    // used when the bytes sit under it; otherwise the field itself holds them.
                    byte[] fontData = File.ReadAllBytes(file);
                    var fontDataField = baseField["m_FontData"];
                    if (!fontDataField.IsDummy)
                    {
                        var arrayField = fontDataField["Array"];
                        if (!arrayField.IsDummy)
                            arrayField.Value.AsByteArray = fontData;
                        else
                            fontDataField.Value.AsByteArray = fontData;
                        Log($"  [FONT (TTF)] {Path.GetFileName(file)} başarıyla gömüldü! ({fontData.Length} byte)");
                    }
                    else
                    {
                        Log($"  [HATA] {Path.GetFileName(file)} gömülemedi: Orijinal dosyada m_FontData bulunamadı!");
                        return false;
                    }
                }
                else return false;

                // Every successful branch ends here: the edited tree is serialized and queued as
                // the asset's new data, which becomes permanent only when the caller saves the
                // file.
                targetInfo.SetNewData(baseField.WriteToByteArray());
                return true;
            }
            catch (Exception ex) { Log($"  [MEDYA HATA] {Path.GetFileName(file)}: {ex.Message}"); return false; }
        }

        /// <summary>
        /// Gelen JSON string struct'ı ile, Unity'deki asset field'ını byte byte jilet gibi sync eder.
        /// Hata fırlatılsa bile çökme durumundan devam eder.
        /// </summary>
        static bool ForceUpdateAssetFields(AssetTypeValueField assetField, JToken jsonToken, string[] ignoreList = null)
        {
            // Walks a JSON value and an asset field tree together, copying matching values, and
            // returns true if anything changed. A field whose name is in ignoreList is skipped
            // together with all its children. Exceptions at any level are swallowed, and the
            // result reflects only changes made before them.
            if (assetField == null) return false;
            // The ignore check runs at every recursion level, so an ignored name is skipped
            // wherever it appears in the tree, not only at the top.
            if (ignoreList != null && !assetField.IsDummy && ignoreList.Contains(assetField.FieldName)) return false;
            bool changed = false;

            try
            {
                if (jsonToken.Type == JTokenType.Object)
                {
                    foreach (var prop in jsonToken.Children<JProperty>())
                    {
                        // Lookup order for a JSON key such as fontSize is fontSize, then
                        // m_fontSize, then FontSize. A case-insensitive scan of the children is
                        // the last resort.
                        var childField = assetField.Get(prop.Name);
                        // Tam eşleşme yoksa m_ öneki denenir
                        if (childField.IsDummy) childField = assetField.Get("m_" + prop.Name);
                        if (childField.IsDummy && prop.Name.Length > 0) childField = assetField.Get(char.ToUpper(prop.Name[0]) + prop.Name.Substring(1));
                        
                        // TypeTree Array Pattern Fixing: Yamalı bozukluk düzeltmesi
                        if (childField.IsDummy && prop.Name == "Array" && assetField.Value != null && assetField.Value.ValueType == AssetValueType.Array)
                        {
                            // A JSON property named Array on a field that is itself an array is
                            // unwrapped, so {"Array":[...]} and a bare [...] fill the same array.
                            if (ForceUpdateAssetFields(assetField, prop.Value, ignoreList)) changed = true;
                        }
                        else
                        {
                            if (childField.IsDummy)
                            {
                                // Son bir deneme daha fuzzy eşleştirme gerekiyorsa
                                foreach (var c in assetField.Children)
                                {
                                    if (String.Equals(c.FieldName, prop.Name, StringComparison.OrdinalIgnoreCase) || String.Equals(c.FieldName, "m_" + prop.Name, StringComparison.OrdinalIgnoreCase))
                                    {
                                        childField = c; break;
                                    }
                                }
                            }

                            if (childField != null && !childField.IsDummy)
                                if (ForceUpdateAssetFields(childField, prop.Value, ignoreList)) changed = true;
                        }
                    }
                }
                else if (jsonToken.Type == JTokenType.Array)
                {
                    JArray jArray = (JArray)jsonToken;
                    if (assetField.Children != null)
                    {
                        AssetTypeTemplateField childTemplate = null;
                        // The second child of an array template describes one element, so it
                        // serves as the element template. Without it, the first existing element's
                        // template is used; an empty array with no template cannot be filled.
                        if (assetField.TemplateField != null && assetField.TemplateField.Children.Count > 1) childTemplate = assetField.TemplateField.Children[1];
                        else if (assetField.Children.Count > 0) childTemplate = assetField.Children[0].TemplateField;

                        if (childTemplate != null)
                        {
                            var newChildren = new List<AssetTypeValueField>();
                            // The array is rebuilt from defaults, not merged. Element fields the
                            // JSON omits return to their defaults, the count becomes exactly the
                            // JSON array's length, and an empty JSON array empties the field.
                            for (int i = 0; i < jArray.Count; i++)
                            {
                                var newNode = ValueBuilder.DefaultValueFieldFromTemplate(childTemplate);
                                ForceUpdateAssetFields(newNode, jArray[i], ignoreList);
                                newChildren.Add(newNode);
                            }
                            assetField.Children = newChildren;

                            // Array sayacı sync edilmeli
                            if (assetField.Value != null && assetField.Value.ValueType == AssetValueType.Array)
                            {
                                var arrayInfo = assetField.Value.AsArray;
                                // The stored array size must match the new child count, or the
                                // written data would disagree with its own length.
                                arrayInfo.size = newChildren.Count;
                                assetField.Value.AsArray = arrayInfo;
                            }
                            // A rebuilt array always reports a change, even when the new elements
                            // equal the old ones.
                            changed = true;
                        }
                    }
                }
                else
                {
                    try
                    {
                        // Only these value kinds are written; other kinds, such as 8- or 16-bit
                        // integers, are left unchanged. A token that cannot convert throws into
                        // the catch and leaves the field as it was.
                        switch (assetField.Value.ValueType)
                        {
                            case AssetValueType.String: 
                                string jsonStr = jsonToken.ToString();
                                if (assetField.AsString != jsonStr) { assetField.AsString = jsonStr; changed = true; }
                                break;
                            case AssetValueType.Int32: 
                                int intTok = (int)jsonToken;
                                if (assetField.AsInt != intTok) { assetField.AsInt = intTok; changed = true; }
                                break;
                            case AssetValueType.UInt32: 
                                uint uintTok = (uint)jsonToken;
                                if (assetField.AsUInt != uintTok) { assetField.AsUInt = uintTok; changed = true; }
                                break;
                            case AssetValueType.Float: 
                                float floatTok = (float)jsonToken;
                                // Floats differing by 0.0001 or less count as equal: 1.50005
                                // against a stored 1.5 does not mark the asset changed.
                                if (Math.Abs(assetField.AsFloat - floatTok) > 0.0001f) { assetField.AsFloat = floatTok; changed = true; }
                                break;
                            case AssetValueType.Bool: 
                                bool boolTok = (bool)jsonToken;
                                if (assetField.AsBool != boolTok) { assetField.AsBool = boolTok; changed = true; }
                                break;
                            case AssetValueType.Int64: 
                                long longTok = (long)jsonToken;
                                if (assetField.AsLong != longTok) { assetField.AsLong = longTok; changed = true; }
                                break;
                            case AssetValueType.UInt64: 
                                ulong ulongTok = (ulong)jsonToken;
                                if (assetField.AsULong != ulongTok) { assetField.AsULong = ulongTok; changed = true; }
                                break;
                        }
                    }
                    catch { }
                }
            }
            catch { }

            return changed;
        }

        /// <summary>
        /// Every message goes to standard output; there is no separate error stream or log file.
        /// </summary>
        static void Log(string msg) { Console.WriteLine(msg); }

        /// <summary>
        /// One numbered global media file from ModData, after its name has been split into a body
        /// and a signed path ID.
        /// </summary>
        public struct GlobalMediaFile
        {
            public string FullPath;
            public string FileNameNoExt;
            /// <summary>
            /// Negative for names with a doubled hyphen; foo--5.png gives -5.
            /// </summary>
            public long PathID;
            public string BodyName; // Sonundaki tire(-) ID ayırıcıları temizlenmiş Body
        }

        /// <summary>
        /// Recursively lists files under currentDir. A subfolder ending in _export is recorded
        /// rather than descended: level1_export maps level1 to its path, matched case-insensitively
        /// through the caller's dictionary. A later folder with the same stripped name replaces an
        /// earlier one.
        /// </summary>
        static void ScanFilesAndExports(string currentDir, ref List<string> allModFiles, ref Dictionary<string, string> exportFolderMap)
        {
            foreach (string file in Directory.GetFiles(currentDir))
            {
                allModFiles.Add(file);
            }

            foreach (string dir in Directory.GetDirectories(currentDir))
            {
                string dirName = Path.GetFileName(dir);
                if (dirName.EndsWith("_export", StringComparison.OrdinalIgnoreCase))
                {
                    string originalName = dirName.Substring(0, dirName.Length - "_export".Length);
                    exportFolderMap[originalName] = dir;
                }
                else
                {
                    ScanFilesAndExports(dir, ref allModFiles, ref exportFolderMap);
                }
            }
        }
    }
}
