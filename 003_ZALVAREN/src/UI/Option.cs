/*
 * Holds one command-line option of one kind: double, integer, toggle, string, file path, list or
 * color. Each constructor fills exactly one of the kind fields, and the static factories just call
 * the matching constructor. SetOption registers whichever kind is set on a GetOption or GetObject
 * and returns Rhino's option index. Rhino updates the double, integer, toggle and color kinds
 * directly, while CommandLine.Options writes back string, path and list results after the prompt.
 * The typed getters throw when asked for a kind this instance does not hold.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace ZALVAREN.UI
{
    public class Option
    {
        /// <summary>
        /// These are fields, not properties, so they can be passed by ref to Rhino's AddOption
        /// calls, which update them when the user edits the option.
        /// </summary>
        public OptionDouble? Double;
        public OptionInteger? Int;
        public OptionToggle? Bool;
        public string? String;
        /// <summary>
        /// Item1 is the full file path, Item2 is the dialog filter and Item3 chooses a save dialog
        /// over an open dialog.
        /// </summary>
        public Tuple<string, string, bool>? Path;
        /// <summary>
        /// Item1 holds the entries already converted to option names. Item2 is the current index
        /// into them.
        /// </summary>
        public Tuple<List<string>, int>? List;
        public OptionColor? Color;

        public static Option OptionDouble(string description, double init, string? prompt = "")
        {
            return new Option(description, init, prompt);
        }

        public static Option OptionDouble(string description, double init, double min, double max, string? prompt = "")
        {
            return new Option(description, init, min, max, prompt);
        }

        public static Option OptionInt(string description, int init, string? prompt = "")
        {
            return new Option(description, init, prompt);
        }

        public static Option OptionInt(string description, int init, int min, int max, string? prompt = "")
        {
            return new Option(description, init, min, max, prompt);
        }

        public static Option OptionBool(string description, bool init)
        {
            return new Option(description, init);
        }

        public static Option OptionBool(string description, bool init, string off, string on)
        {
            return new Option(description, init, off, on);
        }

        public static Option OptionString(string description, string init, string? prompt = "")
        {
            return new Option(description, init, prompt);
        }

        public static Option OptionPath(string description, string initFileName, string initDir, string filter,
            string title, bool saveDialog)
        {
            return new Option(description, initFileName, initDir, filter, title, saveDialog);
        }

        public static Option OptionList(string description, List<string> list, int defaultIndex)
        {
            return new Option(description, list, defaultIndex);
        }

        public static Option OptionColor(string description, System.Drawing.Color color, string? prompt = "")
        {
            return new Option(description, color, prompt);
        }

        public string Description { get; set; } = "";
        public string Prompt { get; set; } = "";
        public bool Enabled { get; set; } = true;

        public Option(string description, double init, string? prompt = "")
        {
            Double = new OptionDouble(init);
            Description = description;
            // An empty prompt falls back to the description. A null prompt is not empty, so it
            // stays null.
            Prompt = prompt == "" ? description : prompt;
        }


        public Option(string description, double init, double min, double max, string? prompt = "")
        {
            Double = new OptionDouble(init, min, max);
            Description = description;
            Prompt = prompt == "" ? description : prompt;
        }


        public Option(string description, int init, string? prompt = "")
        {
            Int = new OptionInteger(init);
            Description = description;
            Prompt = prompt == "" ? description : prompt;
        }

        public Option(string description, int init, int min, int max, string? prompt = "")
        {
            Int = new OptionInteger(init, min, max);
            Description = description;
            Prompt = prompt == "" ? description : prompt;
        }

        /// <summary>
        /// Prompt stays empty because AddOptionToggle takes no prompt. The two states are labelled
        /// Off and On.
        /// </summary>
        public Option(string description, bool init)
        {
            Bool = new OptionToggle(init, "Off", "On");
            Description = description;
            Prompt = "";
        }

        public Option(string description, bool init, string off, string on)
        {
            // Custom labels are converted to command option names before Rhino sees them.
            off = Rhino.Input.RhinoGet.StringToCommandOptionName(off.ToString());
            on = Rhino.Input.RhinoGet.StringToCommandOptionName(on.ToString());
            Bool = new OptionToggle(init, off, on);
            Description = description;
            Prompt = "";
        }

        public Option(string description, string init, string? prompt = "")
        {
            String = init;
            Description = description;
            Prompt = prompt == "" ? description : prompt;
        }

        /// <summary>
        /// title becomes Prompt, which CommandLine.Options uses as the dialog title. The stored
        /// path is Path.Combine(initDir, initFileName), so "C:\\data" and "out.csv" give
        /// "C:\\data\\out.csv". A rooted initFileName replaces initDir entirely.
        /// </summary>
        public Option(string description, string initFileName, string initDir, string filter, string title,
            bool saveDialog)
        {
            Description = description;
            Prompt = title;
            string fileName = System.IO.Path.GetFileName(initFileName);
            string dir = "";
            if (initDir != null && initDir.Length > 0)
            {
                dir = System.IO.Path.GetDirectoryName(initDir);
            }

            Path = new Tuple<string, string, bool>(System.IO.Path.Combine(initDir, initFileName), filter, saveDialog);
        }

        public Option(string description, List<string> list, int defaultIndex)
        {
            // Entries are converted to option names once here, so GetListEntry later returns the
            // converted text, not the original.
            list = list.Select((e) => e = Rhino.Input.RhinoGet.StringToCommandOptionName(e)).ToList();
            List = new Tuple<List<string>, int>(list, defaultIndex);
            Description = description;
            Prompt = description;
        }

        public Option(string description, System.Drawing.Color color, string? prompt = "")
        {
            Color = new OptionColor(color);
            Description = description;
            Prompt = prompt == "" ? description : prompt;
        }


        public object? CurrentValue
        {
            get { return Value(); }
        }


        /// <summary>
        /// Kinds are checked in a fixed order and the first one set wins. Number, toggle and path
        /// kinds yield plain values, while List yields the whole tuple and Color yields the
        /// OptionColor object rather than a Color.
        /// </summary>
        public object? Value()
        {
            if (Double != null) return Double.CurrentValue;
            if (Int != null) return Int.CurrentValue;
            if (Bool != null) return Bool.CurrentValue;
            if (String != null) return String;
            if (Path != null) return Path.Item1;
            if (List != null) return List;
            if (Color != null) return Color;
            return null;
        }

        /// <summary>
        /// Returns -1 when the option is disabled or no kind is set, so callers must not treat -1
        /// as a real index. Number, toggle and color kinds are passed by ref so Rhino writes edits
        /// back into this object. String and path are shown as plain options labelled with their
        /// current value, and the path is converted to an option name first.
        /// </summary>
        public int SetOption(ref GetOption go)
        {
            if (!Enabled)
                return -1;
            string description = Rhino.Input.RhinoGet.StringToCommandOptionName(Description);
            if (Double != null)
                return go.AddOptionDouble(description, ref Double, Prompt);
            if (Int != null)
                return go.AddOptionInteger(description, ref Int, Prompt);
            if (Bool != null)
                return go.AddOptionToggle(description, ref Bool);
            if (String != null)
                return go.AddOption(description, String);
            if (Path != null)
                return go.AddOption(description, Rhino.Input.RhinoGet.StringToCommandOptionName(Path.Item1));
            if (List != null)
                return go.AddOptionList(description, List.Item1, List.Item2);
            if (Color != null)
                return go.AddOptionColor(description, ref Color, Prompt);
            return -1;
        }

        /// <summary>
        /// Same registration for object-picking prompts, with the same -1 cases.
        /// </summary>
        public int SetOption(ref GetObject go)
        {
            if (!Enabled)
                return -1;
            string description = Rhino.Input.RhinoGet.StringToCommandOptionName(Description);
            if (Double != null)
                return go.AddOptionDouble(description, ref Double, Prompt);
            if (Int != null)
                return go.AddOptionInteger(description, ref Int, Prompt);
            if (Bool != null)
                return go.AddOptionToggle(description, ref Bool);
            if (String != null)
                return go.AddOption(description, String);
            if (Path != null)
                return go.AddOption(description, Rhino.Input.RhinoGet.StringToCommandOptionName(Path.Item1));
            if (List != null)
                return go.AddOptionList(description, List.Item1, List.Item2);
            if (Color != null)
                return go.AddOptionColor(description, ref Color, Prompt);
            return -1;
        }

        /// <summary>
        /// Each typed getter checks its own kind field and throws a plain Exception on a mismatch
        /// instead of converting the value.
        /// </summary>
        public double GetDouble()
        {
            if (Double == null)
                throw new System.Exception("Option value is not a double");
            return Double.CurrentValue;
        }

        public int GetInt()
        {
            if (Int == null)
                throw new System.Exception("Option value is not an integer");
            return Int.CurrentValue;
        }

        public bool GetBool()
        {
            if (Bool == null)
                throw new System.Exception("Option value is not a boolean");
            return Bool.CurrentValue;
        }

        public string GetString()
        {
            if (String == null)
                throw new System.Exception("Option value is not a string");
            return String;
        }

        public string GetPath()
        {
            if (Path == null)
                throw new System.Exception("Option value is not a path");
            return Path.Item1;
        }

        public string GetListEntry()
        {
            if (List == null)
                throw new System.Exception("Option value is not a list");
            // An index outside the entries throws from the list indexer.
            return List.Item1[List.Item2];
        }
        public int GetListIndex()
        {
            if (List == null)
                throw new System.Exception("Option value is not a list");
            return List.Item2;
        }
        public System.Drawing.Color GetColor()
        {
            if (Color == null)
                throw new System.Exception("Option value is not a color");
            return Color.CurrentValue;
        }
    }
}
