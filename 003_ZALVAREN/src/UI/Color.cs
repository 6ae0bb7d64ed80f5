/*
 * Builds UI colors from numbers. Interpolate blends across a list of colors by a fraction, and
 * Steps returns evenly spaced RGB colors between two endpoints. FromIntegerHSL spreads integers
 * around the hue wheel and passes the hue to FromHSL, which turns hue, saturation and lightness
 * into an opaque color.
 */
using System;
using System.Drawing;

namespace ZALVAREN.UI
{
    public static class Color
    {
        /// <summary>
        /// Treats the colors as evenly spaced stops over percent 0..1, picks the stops on either
        /// side of percent, and mixes all four channels by the distance between them. With three
        /// colors and percent 0.75, start is 1, end is 2, stepSize is 0.5 and step is 0.5, so the
        /// result is halfway between colors[1] and colors[2].
        /// </summary>
        public static System.Drawing.Color Interpolate(double percent, params System.Drawing.Color[] colors)
        {
            if (colors == null)
                throw new ArgumentNullException("Color array is empty");
            if (colors.Length < 2)
                throw new ArgumentException("Color array must at least of size 2");

            // If percent falls exactly on a stop, as 0.5 of three colors does, start and end are
            // the same index and step is 0, so that stop comes back unchanged.
            int start = (int)Math.Floor(percent * (colors.Length - 1));
            int end = (int)Math.Ceiling(percent * (colors.Length - 1));
            var startColor = colors[start];
            var endColor = colors[end];
            double stepSize = 1.0 / (colors.Length - 1);
            double step = ((percent - start * stepSize) / stepSize);
            double step_ = 1 - step;

            uint a = (uint)(startColor.A * step_ + endColor.A * step);
            uint r = (uint)(startColor.R * step_ + endColor.R * step);
            uint g = (uint)(startColor.G * step_ + endColor.G * step);
            uint b = (uint)(startColor.B * step_ + endColor.B * step);
            return System.Drawing.Color.FromArgb((int)a, (int)r, (int)g, (int)b);
        }


        /// <summary>
        /// Returns numSteps + 1 colors, both endpoints included, all opaque because input alpha is
        /// ignored. For red 0 to 255 in 4 steps, rStep is 63.75 and entry 2 is 127.5, which
        /// Math.Round makes 128.
        /// </summary>
        public static System.Drawing.Color[] Steps(System.Drawing.Color startColor, System.Drawing.Color endColor, int numSteps)
        {
            System.Drawing.Color[] colors = new System.Drawing.Color[numSteps+1];
            int r0 = startColor.R, g0 = startColor.G, b0 = startColor.B;
            byte r1 = endColor.R;
            int g1 = endColor.G;
            int b1 = endColor.B;

            float rStep = (r1 - r0) / (float)numSteps;
            float gStep = (g1 - g0) / (float)numSteps;
            float bStep = (b1 - b0) / (float)numSteps;

            for (int i = 0; i <= numSteps; i++)
            {
                int r = (int)Math.Round(r0 + rStep * i);
                int g = (int)Math.Round(g0 + gStep * i);
                int b = (int)Math.Round(b0 + bStep * i);
                colors[i] = System.Drawing.Color.FromArgb(r, g, b);
            }
            return colors;
        }

        /// <summary>
        /// Consecutive values sit 137.508 degrees apart, so 0, 1, 2 and 3 give hues 0, 137.508,
        /// 275.016 and 52.524.
        /// </summary>
        public static System.Drawing.Color FromIntegerHSL(int value)
        {
            // phi = 2 - 2 / (3 / 2 + sqrt(5) / 2) = 0.38196601126 * 360 = 137.508 deg
            // equidistant angles need darn high saturation and brightness / lightness to be
            // distinguishable
            return FromHSL(value * 137.508 % 360, 0.8, 0.6);
        }

        public static System.Drawing.Color FromHSL(double hue, double sat, double light)
        {
            // find chroma
            double c = (1.0 - Math.Abs(2 * light - 1.0)) * sat;
            // hprime picks one of six 60-degree sectors. Hue 137.508 at 0.8 and 0.6 gives c 0.64,
            // x about 0.187 and m 0.28 in the third sector, which yields roughly (71, 234, 119).
            double hprime = hue / 60.0;
            double x = c * (1.0 - Math.Abs((hprime % 2.0) - 1.0));
            double m = light - c / 2.0;
            double r1 = 0.0, g1 = 0.0, b1 = 0.0;

            if (hprime < 1)
            {
                r1 = c;
                g1 = x;
            }
            else if (hprime < 2)
            {
                r1 = x;
                g1 = c;
            }
            else if (hprime < 3)
            {
                g1 = c;
                b1 = x;
            }
            else if (hprime < 4)
            {
                g1 = x;
                b1 = c;
            }
            else if (hprime < 5)
            {
                r1 = x;
                b1 = c;
            }
            else
            {
                r1 = c;
                b1 = x;
            }

            // Channels are truncated, not rounded. Alpha is fixed at 255.
            return System.Drawing.Color.FromArgb(255, (int)((r1 + m) * 255), (int)((g1 + m) * 255), (int)((b1 + m) * 255));
        }
    }
}
