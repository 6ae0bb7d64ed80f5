// Stand-in for Il2CppDumper's command line: Il2CppDumper <executable-file> <global-metadata> <output-directory>.
using System;
using System.IO;
using LibCpp2IL;

namespace Il2CppDumper
{
    internal static class Program
    {
        static int Main(string[] args)
        {
            int code = 0;
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: Il2CppDumper <executable-file> <global-metadata> <output-directory>");
                code = 1;
            }
            else
            {
                try
                {
                    Console.WriteLine("Initializing metadata...");
                    LibCpp2IlMain.Reset();
                    // The stand-in's metadata format does not depend on the Unity version, so none is given.
                    LibCpp2IlMain.LoadFromFile(args[0], args[1], Array.Empty<int>());
                    Console.WriteLine("Generate dummy dll...");
                    // Only the DummyDll folder is written here. Il2CppDumper also writes files
                    // such as dump.cs and script.json into the output directory.
                    string outDir = Path.Combine(args[2], "DummyDll");
                    int count = DummyDllWriter.Write(LibCpp2IlMain.TheMetadata, outDir);
                    Console.WriteLine($"{count} types written to {Path.Combine(outDir, DummyDllWriter.FileName)}");
                    Console.WriteLine("Done!");
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    code = 1;
                }
            }
            Console.WriteLine("Press any key to exit...");
            if (Console.IsInputRedirected) Console.In.Read(); else Console.ReadKey(true);
            return code;
        }
    }
}
