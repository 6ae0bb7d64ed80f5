// Stand-in for LibCpp2IL's LibCpp2IlMain: loads a game's metadata into static state, as the library does.
using System;
using System.IO;
using LibCpp2IL.Metadata;

namespace LibCpp2IL
{
    public static class LibCpp2IlMain
    {
        /// <summary>The loaded metadata; null until LoadFromFile succeeds and again after Reset.</summary>
        public static Il2CppMetadata TheMetadata;

        public static void Reset()
        {
            TheMetadata = null;
        }

        /// <summary>
        /// Reads the metadata file (this stand-in's text format, see Il2CppMetadata). The game binary must exist but its
        /// machine code is not read: every type and field comes from the metadata. The text format does not vary with
        /// the Unity version.
        /// </summary>
        public static void LoadFromFile(string pePath, string metadataPath, int[] unityVersion)
        {
            if (!File.Exists(pePath)) throw new FileNotFoundException("Game binary not found", pePath);
            TheMetadata = Il2CppMetadata.ReadFrom(metadataPath);
        }
    }
}
