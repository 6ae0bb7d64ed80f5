// Stand-in for AssetsTools.NET's class package (classdata.tpk): the layouts of Unity's classes by Unity version, as plain text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AssetsTools.NET.Extra
{
    /// <summary>
    /// Text layout: "version PREFIX" starts the classes of the Unity versions that begin with
    /// PREFIX; "class ID NAME" starts a class; each following line is a node, two spaces of
    /// indent per level, then its type (one word) and name, with " (aligned)" at the end when the data is
    /// padded to four bytes after it. Lines starting with '#' are comments.
    /// </summary>
    public class ClassPackageFile
    {
        internal List<ClassDatabaseFile> Databases { get; } = new List<ClassDatabaseFile>();

        internal static ClassPackageFile Read(string path)
        {
            var package = new ClassPackageFile();
            ClassDatabaseFile database = null;
            ClassDatabaseType current = null;
            int lineNumber = 0;
            foreach (string raw in File.ReadAllLines(path))
            {
                lineNumber++;
                string line = raw.TrimEnd();
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                string[] words = line.Split(' ', 3);
                if (words[0] == "version")
                {
                    database = new ClassDatabaseFile { UnityVersion = words[1] };
                    package.Databases.Add(database);
                }
                else if (words[0] == "class" && database != null)
                {
                    current = new ClassDatabaseType { ClassId = int.Parse(words[1]), Name = words[2] };
                    database.Classes.Add(current);
                }
                else if (current != null)
                {
                    string node = line.TrimStart(' ');
                    bool aligned = node.EndsWith(" (aligned)");
                    if (aligned) node = node.Substring(0, node.Length - " (aligned)".Length);
                    int space = node.IndexOf(' ');
                    if (space < 0) throw new InvalidDataException("classdata line " + lineNumber + ": no field name");
                    current.Nodes.Add(new TypeTreeNode { Level = (line.Length - line.TrimStart(' ').Length) / 2, Type = node.Substring(0, space), Name = node.Substring(space + 1), Aligned = aligned });
                }
                else throw new InvalidDataException("classdata line " + lineNumber + ": unexpected text");
            }
            return package;
        }

        /// <summary>
        /// The database whose version prefix shares the longest start with the version asked for.
        /// </summary>
        internal ClassDatabaseFile GetDatabase(string unityVersion)
        {
            if (Databases.Count == 0) throw new InvalidDataException("The class package holds no class database");
            return Databases.OrderByDescending(d => CommonPrefix(d.UnityVersion, unityVersion)).First();
        }

        private static int CommonPrefix(string a, string b)
        {
            int n = 0;
            while (n < a.Length && n < b.Length && a[n] == b[n]) n++;
            return n;
        }
    }

    public class ClassDatabaseFile
    {
        internal string UnityVersion { get; set; }
        internal List<ClassDatabaseType> Classes { get; } = new List<ClassDatabaseType>();

        public ClassDatabaseType FindAssetClassByID(int id)
        {
            return Classes.FirstOrDefault(c => c.ClassId == id);
        }
    }

    public class ClassDatabaseType
    {
        internal int ClassId { get; set; }
        internal string Name { get; set; }
        public List<TypeTreeNode> Nodes { get; } = new List<TypeTreeNode>();
    }
}
