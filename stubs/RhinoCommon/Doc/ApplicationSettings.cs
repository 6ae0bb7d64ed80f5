// Stand-in for RhinoCommon's Rhino.ApplicationSettings: the appearance settings the display reads.
using System.Drawing;

namespace Rhino.ApplicationSettings
{
    public static class AppearanceSettings
    {
        public static Color TrackingColor { get; set; } = Color.White;
    }
}
