// Stand-in for RhinoCommon's file dialogs (Rhino.UI SaveFileDialog, OpenFileDialog) and LocalizeStringPair: a dialog takes its path from the host's command line.
using Rhino.Input;

namespace Rhino.UI
{
    public class LocalizeStringPair
    {
        internal LocalizeStringPair(string english)
        {
            English = english;
        }

        internal string English { get; }
    }

    public class SaveFileDialog
    {
        public string FileName { get; set; } = string.Empty;
        public string InitialDirectory { get; set; } = string.Empty;
        public string Title { get; set; } = "Save";
        /// <summary>
        /// Stored only: the typed path is never checked against it, whereas RhinoCommon uses it to
        /// limit which file types the dialog shows.
        /// </summary>
        public string Filter { get; set; } = string.Empty;

        public bool ShowSaveDialog()
        {
            string path = FileDialog.AskPath(Title, FileName, InitialDirectory);
            if (path == null)
                return false;
            FileName = path;
            return true;
        }
    }

    public class OpenFileDialog
    {
        public string FileName { get; set; } = string.Empty;
        public string InitialDirectory { get; set; } = string.Empty;
        public string Title { get; set; } = "Open";
        public string Filter { get; set; } = string.Empty;
        /// <summary>
        /// Stored only: one path is ever taken, whereas RhinoCommon lets several files be picked
        /// when this is true.
        /// </summary>
        public bool MultiSelect { get; set; }
        public string DefaultExt { get; set; } = string.Empty;

        /// <summary>Only an existing file is taken; a missing one is reported and asked again.</summary>
        public bool ShowOpenDialog()
        {
            while (true)
            {
                string path = FileDialog.AskPath(Title, FileName, InitialDirectory);
                if (path == null)
                    return false;
                if (!File.Exists(path) && string.IsNullOrEmpty(System.IO.Path.GetExtension(path)) && !string.IsNullOrEmpty(DefaultExt))
                    path += DefaultExt.StartsWith('.') ? DefaultExt : "." + DefaultExt;
                if (File.Exists(path))
                {
                    FileName = path;
                    return true;
                }
                CommandLineIO.WriteLine($"File not found: {path}");
            }
        }
    }

    static class FileDialog
    {
        /// <summary>A typed path, relative ones taken from the initial directory; Enter keeps the given name, Esc gives null.</summary>
        internal static string AskPath(string title, string fileName, string initialDirectory)
        {
            string shown = string.IsNullOrEmpty(fileName) ? title : $"{title} <{fileName}>";
            while (true)
            {
                string word = CommandLineIO.Ask(shown);
                if (CommandLineIO.IsEscape(word))
                    return null;
                string path = CommandLineIO.IsEnter(word) ? fileName : word;
                if (string.IsNullOrEmpty(path))
                    continue;
                if (!System.IO.Path.IsPathRooted(path) && !string.IsNullOrEmpty(initialDirectory))
                    path = System.IO.Path.Combine(initialDirectory, path);
                return path;
            }
        }
    }
}
