// Stand-in for RhinoCommon's Rhino.Input.Custom.GetBaseClass: prompt, default and command-line options shared by every getter; answers come from the host's command line.
using System.Drawing;
using System.Globalization;
using Rhino.Commands;
using Rhino.UI;

namespace Rhino.Input.Custom
{
    public abstract class GetBaseClass
    {
        /// <summary>One option shown in brackets after the prompt.</summary>
        internal sealed class OptionItem
        {
            internal int Index;
            internal string Name;
            internal string Value;
            internal OptionDouble Number;
            internal OptionInteger Integer;
            internal OptionToggle Toggle;
            internal OptionColor Color;
            internal List<string> List;
            internal int ListIndex;
            internal string Prompt;

            internal string Shown()
            {
                if (Number != null) return $"{Name}={Number.CurrentValue.ToString(CultureInfo.InvariantCulture)}";
                if (Integer != null) return $"{Name}={Integer.CurrentValue}";
                if (Toggle != null) return $"{Name}={(Toggle.CurrentValue ? Toggle.OnValue : Toggle.OffValue)}";
                if (Color != null) return $"{Name}={Color.CurrentValue.R},{Color.CurrentValue.G},{Color.CurrentValue.B}";
                if (List != null) return $"{Name}={List[ListIndex]}";
                if (Value != null) return $"{Name}={Value}";
                return Name;
            }
        }

        readonly List<OptionItem> options_ = new List<OptionItem>();
        string prompt_ = string.Empty;
        string promptDefault_;
        OptionItem picked_;
        internal bool acceptNothing_;
        internal GetResult result_ = GetResult.NoResult;
        internal string defaultString_;
        internal string stringResult_;

        public void SetCommandPrompt(string prompt)
        {
            prompt_ = prompt;
        }

        public void SetCommandPromptDefault(string defaultValue)
        {
            promptDefault_ = defaultValue;
        }

        public void SetDefaultString(string defaultValue)
        {
            defaultString_ = defaultValue;
        }

        public void AcceptNothing(bool enable)
        {
            acceptNothing_ = enable;
        }

        public void AcceptEnterWhenDone(bool enable)
        {
            acceptNothing_ |= enable;
        }

        public int AddOption(string englishOption) => Add(new OptionItem { Name = englishOption });

        /// <summary>
        /// Only the English name is kept and matched here, while Rhino shows the local name of the
        /// pair and accepts either name.
        /// </summary>
        public int AddOption(LocalizeStringPair optionName) => Add(new OptionItem { Name = optionName.English });

        public int AddOption(string englishOption, string englishOptionValue) => Add(new OptionItem { Name = englishOption, Value = englishOptionValue });

        public int AddOptionDouble(string englishName, ref OptionDouble numberValue, string prompt) => Add(new OptionItem { Name = englishName, Number = numberValue, Prompt = prompt });

        public int AddOptionInteger(string englishName, ref OptionInteger intValue, string prompt) => Add(new OptionItem { Name = englishName, Integer = intValue, Prompt = prompt });

        public int AddOptionToggle(string englishName, ref OptionToggle toggleValue) => Add(new OptionItem { Name = englishName, Toggle = toggleValue });

        public int AddOptionColor(string englishName, ref OptionColor colorValue, string prompt) => Add(new OptionItem { Name = englishName, Color = colorValue, Prompt = prompt });

        public int AddOptionList(string englishOptionName, IEnumerable<string> listValues, int listCurrentIndex)
        {
            var list = listValues.ToList();
            return Add(new OptionItem { Name = englishOptionName, List = list, ListIndex = Math.Clamp(listCurrentIndex, 0, Math.Max(0, list.Count - 1)) });
        }

        int Add(OptionItem item)
        {
            item.Index = options_.Count + 1;
            options_.Add(item);
            return item.Index;
        }

        /// <summary>The option picked by the last get, null if none was.</summary>
        public CommandLineOption Option()
        {
            return picked_ == null ? null : new CommandLineOption(picked_.Index, picked_.ListIndex);
        }

        public int OptionIndex() => picked_?.Index ?? -1;

        public string StringResult() => stringResult_;

        public Commands.Result CommandResult()
        {
            switch (result_)
            {
                case GetResult.Cancel:
                case GetResult.NoResult:
                    return Commands.Result.Cancel;
                default:
                    return Commands.Result.Success;
            }
        }

        /// <summary>The prompt line: text, default in angle brackets, options in round brackets.</summary>
        internal string PromptLine(string defaultShown = null)
        {
            string line = prompt_;
            string shownDefault = defaultShown ?? promptDefault_;
            if (!string.IsNullOrEmpty(shownDefault))
                line += $" <{shownDefault}>";
            if (options_.Count > 0)
                line += " ( " + string.Join("  ", options_.Select(o => o.Shown())) + " )";
            return line;
        }

        internal void BeginGet()
        {
            picked_ = null;
            stringResult_ = null;
            result_ = GetResult.NoResult;
        }

        /// <summary>
        /// Takes a typed word as an option when it names one (`Name` or `Name=Value`); a value option
        /// typed by name alone asks for its value, and the value typed after a plain option answers the
        /// prompt that follows it. Returns false if the word names no option.
        /// </summary>
        internal bool TryOption(string word)
        {
            string text = CommandLineIO.StripPrefix(word);
            string name = text, value = null;
            int eq = text.IndexOf('=');
            if (eq > 0)
            {
                name = text.Substring(0, eq);
                value = text.Substring(eq + 1);
            }
            var item = options_.FirstOrDefault(o => string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase));
            if (item == null)
            {
                var candidates = options_.Where(o => o.Name.StartsWith(name, StringComparison.OrdinalIgnoreCase)).ToList();
                if (candidates.Count != 1)
                    return false;
                item = candidates[0];
            }
            if (!SetValue(item, value))
            {
                result_ = GetResult.Cancel;
                return true;
            }
            picked_ = item;
            result_ = GetResult.Option;
            return true;
        }

        /// <summary>Sets a value option from the typed value, or asks for it; false if that was cancelled.</summary>
        bool SetValue(OptionItem item, string value)
        {
            if (item.Number == null && item.Integer == null && item.Color == null && item.List == null
                && (item.Toggle == null || value == null))
            {
                if (item.Toggle != null)
                    item.Toggle.CurrentValue = !item.Toggle.CurrentValue;
                else if (!string.IsNullOrEmpty(value))
                    CommandLineIO.PutBack(value);
                return true;
            }
            while (true)
            {
                if (value == null)
                {
                    string ask = string.IsNullOrEmpty(item.Prompt) ? item.Name : item.Prompt;
                    string current = item.Shown();
                    ask += $" <{current.Substring(current.IndexOf('=') + 1)}>";
                    if (item.List != null)
                        ask += " ( " + string.Join("  ", item.List) + " )";
                    value = CommandLineIO.Ask(ask);
                    if (CommandLineIO.IsEscape(value))
                        return false;
                    if (CommandLineIO.IsEnter(value))
                        return true;
                }
                // Only the English-name prefix is dropped: a leading - of a value is its sign.
                if (Parse(item, value.TrimStart('_')))
                    return true;
                CommandLineIO.WriteLine($"Invalid value '{value}' for {item.Name}");
                value = null;
            }
        }

        static bool Parse(OptionItem item, string value)
        {
            if (item.Number != null)
            {
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) || d < item.Number.LowerLimit || d > item.Number.UpperLimit)
                    return false;
                item.Number.CurrentValue = d;
                return true;
            }
            if (item.Integer != null)
            {
                if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) || i < item.Integer.LowerLimit || i > item.Integer.UpperLimit)
                    return false;
                item.Integer.CurrentValue = i;
                return true;
            }
            if (item.Toggle != null)
            {
                if (string.Equals(value, item.Toggle.OnValue, StringComparison.OrdinalIgnoreCase))
                    item.Toggle.CurrentValue = true;
                else if (string.Equals(value, item.Toggle.OffValue, StringComparison.OrdinalIgnoreCase))
                    item.Toggle.CurrentValue = false;
                else
                    return false;
                return true;
            }
            if (item.List != null)
            {
                int index = item.List.FindIndex(v => string.Equals(v, value, StringComparison.OrdinalIgnoreCase));
                if (index < 0)
                    return false;
                item.ListIndex = index;
                return true;
            }
            if (item.Color != null)
            {
                var parts = value.Split(',');
                if (parts.Length == 3 && parts.All(p => byte.TryParse(p, out _)))
                {
                    item.Color.CurrentValue = System.Drawing.Color.FromArgb(byte.Parse(parts[0]), byte.Parse(parts[1]), byte.Parse(parts[2]));
                    return true;
                }
                var named = System.Drawing.Color.FromName(value);
                if (!named.IsKnownColor)
                    return false;
                item.Color.CurrentValue = named;
                return true;
            }
            return false;
        }
    }
}
