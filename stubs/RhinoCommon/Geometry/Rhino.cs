// Stands in for RhinoCommon: Rhino.IndexPair, Rhino.RhinoMath and Rhino.UnitSystem.
namespace Rhino
{
    /// <summary>A pair of indices, e.g. the two topology vertices of a mesh edge.</summary>
    public struct IndexPair
    {
        public IndexPair(int i, int j)
        {
            I = i;
            J = j;
        }

        public int I { get; set; }
        public int J { get; set; }

        public override string ToString() => $"{I},{J}";
    }

    /// <summary>
    /// This stub has only part of RhinoCommon's UnitSystem, which also has members such as Yards,
    /// Angstroms, CustomUnits and Unset.
    /// </summary>
    public enum UnitSystem
    {
        None = 0,
        Microns = 1,
        Millimeters = 2,
        Centimeters = 3,
        Meters = 4,
        Kilometers = 5,
        Microinches = 6,
        Mils = 7,
        Inches = 8,
        Feet = 9,
        Miles = 10,
    }

    public static class RhinoMath
    {
        /// <summary>One degree in radians.</summary>
        public const double DefaultAngleTolerance = Math.PI / 180.0;
        public const double UnsetValue = -1.23432101234321e+308;
        public const double ZeroTolerance = 2.3283064365386963e-10;

        /// <summary>Factor that turns a length in <paramref name="from"/> into one in <paramref name="to"/>.</summary>
        public static double UnitScale(UnitSystem from, UnitSystem to)
        {
            double a = MetersPerUnit(from);
            double b = MetersPerUnit(to);
            if (a <= 0.0 || b <= 0.0)
                return 1.0;
            return a / b;
        }

        static double MetersPerUnit(UnitSystem unit)
        {
            switch (unit)
            {
                case UnitSystem.Microns: return 1.0e-6;
                case UnitSystem.Millimeters: return 1.0e-3;
                case UnitSystem.Centimeters: return 1.0e-2;
                case UnitSystem.Meters: return 1.0;
                case UnitSystem.Kilometers: return 1.0e3;
                case UnitSystem.Microinches: return 2.54e-8;
                case UnitSystem.Mils: return 2.54e-5;
                case UnitSystem.Inches: return 0.0254;
                case UnitSystem.Feet: return 0.3048;
                case UnitSystem.Miles: return 1609.344;
                default: return 0.0;
            }
        }

        /// <summary>
        /// This is internal here, while RhinoCommon's RhinoMath.IsValidDouble is public.
        /// </summary>
        internal static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
    }
}
