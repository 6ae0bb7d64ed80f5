/*
 * Loads the assets file named on the command line and prints the field tree and values of each of
 * its MonoBehaviours. The layouts come from a Cpp2IlTempGenerator built from the metadata and game
 * assembly paths. It then prints the two layouts that ManualTemplateGenerator returns. PrintValue
 * and PrintTemplate walk their trees depth first, indenting two spaces per level.
 */
using System;
using System.IO;
using AssetsTools.NET;
using AssetsTools.NET.Extra;

namespace UniversalPatcherGUI.Example
{
    /// <summary>
    /// Reads the MonoBehaviours of an assets file without a type tree, with their layouts from
    /// IL2CPP metadata, then prints the two hand-made layouts.
    /// </summary>
    internal static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: UniversalPatcherGUI.Example <assets file> <global-metadata.dat> <GameAssembly.dll>");
                return 1;
            }

            var am = new AssetsManager();
            // The class package is read from the executable's folder and must be loaded before the
            // class database is picked from it.
            am.LoadClassPackage(Path.Combine(AppContext.BaseDirectory, "classdata.tpk"));
            // The generator is set before any GetBaseField call, so every MonoBehaviour read below
            // gets its script fields.
            am.MonoTempGenerator = new Cpp2IlTempGenerator(args[1], args[2], new[] { 2019, 4, 0 });
            var inst = am.LoadAssetsFile(args[0], true);
            // The database is chosen only after loading, because the Unity version is read from
            // the file's own metadata.
            am.LoadClassDatabaseFromPackage(inst.file.Metadata.UnityVersion);
            foreach (var info in inst.file.AssetInfos)
            {
                // Class id 114 is MonoBehaviour, so every other asset is skipped.
                if (info.TypeId != 114) continue;
                Console.WriteLine($"== {inst.name}: MonoBehaviour {info.PathId} ==");
                PrintValue(am.GetBaseField(inst, info), 0);
            }
            am.UnloadAll();

            Console.WriteLine("== ManualTemplateGenerator.GetUnityTextTemplate() ==");
            PrintTemplate(ManualTemplateGenerator.GetUnityTextTemplate(), 0);
            Console.WriteLine("== ManualTemplateGenerator.GetTMPTemplate() ==");
            PrintTemplate(ManualTemplateGenerator.GetTMPTemplate(), 0);
            return 0;
        }

        static void PrintValue(AssetTypeValueField field, int depth)
        {
            // Arrays and nodes without a value print no "= value"; an array's elements are printed
            // as its children.
            string value = field.Value == null || field.Value.ValueType == AssetValueType.Array ? "" : " = " + field.Value.AsString;
            Console.WriteLine($"{new string(' ', depth * 2)}{field.FieldName} ({field.TemplateField.Type}){value}");
            foreach (var child in field.Children) PrintValue(child, depth + 1);
        }

        static void PrintTemplate(AssetTypeTemplateField field, int depth)
        {
            Console.WriteLine($"{new string(' ', depth * 2)}{field.Name} ({field.Type})");
            foreach (var child in field.Children) PrintTemplate(child, depth + 1);
        }
    }
}
