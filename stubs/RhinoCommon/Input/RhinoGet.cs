// Stand-in for RhinoCommon's Rhino.Input.RhinoGet: one-call prompts for strings, numbers, objects and meshing parameters, answered on the host's command line.
using System.Globalization;
using System.Text;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Rhino.Input
{
    public static class RhinoGet
    {
        /// <summary>Enter keeps the given string; with an empty one it asks again unless nothing is accepted.</summary>
        public static Result GetString(string prompt, bool acceptNothing, ref string outputString)
        {
            while (true)
            {
                string word = CommandLineIO.Ask(string.IsNullOrEmpty(outputString) ? prompt : $"{prompt} <{outputString}>");
                if (CommandLineIO.IsEscape(word))
                    return Result.Cancel;
                if (!CommandLineIO.IsEnter(word))
                {
                    outputString = word;
                    return Result.Success;
                }
                if (!string.IsNullOrEmpty(outputString) || acceptNothing)
                    return Result.Success;
            }
        }

        /// <summary>Enter keeps the given number.</summary>
        public static Result GetNumber(string prompt, bool acceptNothing, ref double outputNumber) =>
            GetValue(prompt, ref outputNumber, (string word, out double value) => double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value), "Number expected.");

        public static Result GetInteger(string prompt, bool acceptNothing, ref int outputNumber) =>
            GetValue(prompt, ref outputNumber, (string word, out int value) => int.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out value), "Integer expected.");

        delegate bool TryParse<T>(string word, out T value);

        /// <summary>Asks until a value is typed (Enter keeps the given one); a word that does not parse is reported.</summary>
        static Result GetValue<T>(string prompt, ref T outputValue, TryParse<T> parse, string expected) where T : IFormattable
        {
            while (true)
            {
                string word = CommandLineIO.Ask($"{prompt} <{outputValue.ToString(null, CultureInfo.InvariantCulture)}>");
                if (CommandLineIO.IsEscape(word))
                    return Result.Cancel;
                if (CommandLineIO.IsEnter(word))
                    return Result.Success;
                if (parse(word, out T value))
                {
                    outputValue = value;
                    return Result.Success;
                }
                CommandLineIO.WriteLine(expected);
            }
        }

        /// <summary>Enter with nothing picked gives Success and no objects when nothing is accepted.</summary>
        public static Result GetMultipleObjects(string prompt, bool acceptNothing, ObjectType filter, out ObjRef[] rhObjects)
        {
            var go = new GetObject();
            go.SetCommandPrompt(prompt);
            go.GeometryFilter = filter;
            go.AcceptNothing(acceptNothing);
            var result = go.GetMultiple(1, 0);
            rhObjects = result == GetResult.Object ? go.Objects() : null;
            return go.CommandResult();
        }

        /// <summary>
        /// The meshing dialog as command-line options, one per setting, repeated until Enter accepts or Esc
        /// cancels; uiStyle (0 simple, 1 advanced, 2 scripted) is kept.
        /// </summary>
        public static Result GetMeshParameters(RhinoDoc doc, ref MeshingParameters parameters, ref int uiStyle)
        {
            var edit = Copy(parameters);
            while (true)
            {
                var go = new GetOption();
                go.SetCommandPrompt("Mesh options, Enter to accept");
                go.AcceptNothing(true);
                var settings = new (string Name, OptionDouble Number, OptionInteger Integer, OptionToggle Toggle)[]
                {
                    ("MaxEdgeLength", new OptionDouble(edit.MaximumEdgeLength, 0, double.MaxValue), null, null),
                    ("MinEdgeLength", new OptionDouble(edit.MinimumEdgeLength, 0, double.MaxValue), null, null),
                    ("MaxAngle", new OptionDouble(edit.RefineAngle * 180 / Math.PI, 0, 180), null, null),
                    ("AspectRatio", new OptionDouble(edit.GridAspectRatio, 0, double.MaxValue), null, null),
                    ("MinInitialGridQuads", null, new OptionInteger(edit.GridMinCount, 0, int.MaxValue), null),
                    ("MaxInitialGridQuads", null, new OptionInteger(edit.GridMaxCount, 0, int.MaxValue), null),
                    ("MaxDistEdgeToSrf", new OptionDouble(edit.Tolerance, 0, double.MaxValue), null, null),
                    ("Refine", null, null, new OptionToggle(edit.RefineGrid, "No", "Yes")),
                    ("SimplePlanes", null, null, new OptionToggle(edit.SimplePlanes, "No", "Yes")),
                    ("JaggedSeams", null, null, new OptionToggle(edit.JaggedSeams, "No", "Yes")),
                };
                foreach (var setting in settings)
                {
                    var number = setting.Number;
                    var integer = setting.Integer;
                    var toggle = setting.Toggle;
                    if (number != null) go.AddOptionDouble(setting.Name, ref number, setting.Name);
                    if (integer != null) go.AddOptionInteger(setting.Name, ref integer, setting.Name);
                    if (toggle != null) go.AddOptionToggle(setting.Name, ref toggle);
                }
                var result = go.Get();
                if (result == GetResult.Cancel)
                    return Result.Cancel;
                edit.MaximumEdgeLength = settings[0].Number.CurrentValue;
                edit.MinimumEdgeLength = settings[1].Number.CurrentValue;
                edit.RefineAngle = settings[2].Number.CurrentValue * Math.PI / 180;
                edit.GridAspectRatio = settings[3].Number.CurrentValue;
                edit.GridMinCount = settings[4].Integer.CurrentValue;
                edit.GridMaxCount = settings[5].Integer.CurrentValue;
                edit.Tolerance = settings[6].Number.CurrentValue;
                edit.RefineGrid = settings[7].Toggle.CurrentValue;
                edit.SimplePlanes = settings[8].Toggle.CurrentValue;
                edit.JaggedSeams = settings[9].Toggle.CurrentValue;
                if (result == GetResult.Nothing)
                {
                    parameters = edit;
                    return Result.Success;
                }
            }
        }

        static MeshingParameters Copy(MeshingParameters source)
        {
            return new MeshingParameters
            {
                ComputeCurvature = source.ComputeCurvature,
                ClosedObjectPostProcess = source.ClosedObjectPostProcess,
                GridAmplification = source.GridAmplification,
                GridAngle = source.GridAngle,
                GridAspectRatio = source.GridAspectRatio,
                GridMaxCount = source.GridMaxCount,
                GridMinCount = source.GridMinCount,
                JaggedSeams = source.JaggedSeams,
                MaximumEdgeLength = source.MaximumEdgeLength,
                MinimumEdgeLength = source.MinimumEdgeLength,
                MinimumTolerance = source.MinimumTolerance,
                RefineAngle = source.RefineAngle,
                RefineGrid = source.RefineGrid,
                RelativeTolerance = source.RelativeTolerance,
                SimplePlanes = source.SimplePlanes,
                Tolerance = source.Tolerance,
            };
        }

        /// <summary>Keeps the letters, digits and underscores an option name may hold.</summary>
        public static string StringToCommandOptionName(string stringToConvert)
        {
            var name = new StringBuilder();
            foreach (char c in stringToConvert ?? string.Empty)
            {
                if (char.IsLetterOrDigit(c) || c == '_')
                    name.Append(c);
            }
            return name.ToString();
        }

        public static LocalizeStringPair StringToCommandOptionName(string englishString, string localizedString)
        {
            // The localized string is ignored, so the pair holds only the English name, whereas
            // RhinoCommon's pair keeps both the English and the localized name.
            return new LocalizeStringPair(StringToCommandOptionName(englishString));
        }
    }
}
