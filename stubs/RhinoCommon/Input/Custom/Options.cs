// Stand-in for RhinoCommon's command-line option values (Rhino.Input.Custom OptionDouble, OptionInteger, OptionToggle, OptionColor) and CommandLineOption.
using System.Drawing;

namespace Rhino.Input.Custom
{
    public class OptionDouble
    {
        internal readonly double LowerLimit = double.MinValue, UpperLimit = double.MaxValue;

        public OptionDouble(double initialValue)
        {
            CurrentValue = initialValue;
        }

        public OptionDouble(double initialValue, double lowerLimit, double upperLimit)
        {
            LowerLimit = lowerLimit;
            UpperLimit = upperLimit;
            CurrentValue = initialValue;
        }

        public double CurrentValue { get; set; }
    }

    public class OptionInteger
    {
        internal readonly int LowerLimit = int.MinValue, UpperLimit = int.MaxValue;

        public OptionInteger(int initialValue)
        {
            CurrentValue = initialValue;
        }

        public OptionInteger(int initialValue, int lowerLimit, int upperLimit)
        {
            LowerLimit = lowerLimit;
            UpperLimit = upperLimit;
            CurrentValue = initialValue;
        }

        public int CurrentValue { get; set; }
    }

    public class OptionToggle
    {
        internal readonly string OffValue, OnValue;

        public OptionToggle(bool initialValue, string offValue, string onValue)
        {
            CurrentValue = initialValue;
            OffValue = offValue;
            OnValue = onValue;
        }

        public bool CurrentValue { get; set; }
    }

    public class OptionColor
    {
        public OptionColor(Color initialValue)
        {
            CurrentValue = initialValue;
        }

        public Color CurrentValue { get; set; }
    }

    /// <summary>The option picked at a prompt.</summary>
    public class CommandLineOption
    {
        internal CommandLineOption(int index, int currentListOptionIndex)
        {
            Index = index;
            CurrentListOptionIndex = currentListOptionIndex;
        }

        /// <summary>Options are numbered from 1 in the order they were added.</summary>
        public int Index { get; }

        public int CurrentListOptionIndex { get; }
    }
}
