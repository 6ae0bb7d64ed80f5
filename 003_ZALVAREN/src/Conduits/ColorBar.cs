/*
 * Draws a 2D colour legend in the viewport foreground: a strip of filled colour cells, tick marks
 * with numeric labels, and a title above them. DrawForeground runs the bar, value and description
 * passes in that order. Each pass works out the bar's screen origin again through GetPosition, so
 * all three stay aligned when the viewport is resized. Bar length, bar thickness, both font sizes
 * and the corner margins all follow from the single ColorBarSize setting. Each tick turns a
 * fraction from Marker into Range.Min + fraction * Range.Delta, and its label takes the colour of
 * the cell that fraction falls in.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Point = System.Drawing.Point;

namespace ZALVAREN.Conduits
{
    public class ColorBar : ConduitBase
    {
        public override ConduitType Type { get { return ConduitType.COLORBAR; } }
        /// <summary>
        /// Position is a public field, not a property like the others; any value other than the
        /// three named corners is placed at the bottom left by GetPosition.
        /// </summary>
        public   ColorBarPosition   Position = ColorBarPosition.BOTTOM_LEFT;
        public   ColorBarSize       Size { get; set; } = ColorBarSize.MEDIUM;
        /// <summary>
        /// Cells of the bar, listed from the minimum value to the maximum; DrawBar draws nothing
        /// when there are fewer than two.
        /// </summary>
        public   List<Color>  Colors     { get; set; } = [Color.Red, Color.Blue];
        public   bool         Vertical   { get; set; } = true;
        /// <summary>
        /// .NET numeric format string applied to each tick value with the invariant culture; the
        /// default gives scientific notation with three decimals, so 12.5 is shown as 1.250e+01.
        /// </summary>
        public   string       Format     { get; set; } = "0.000e+00";
        /// <summary>
        /// Tick positions as fractions of the bar length, with 0 at the minimum end and 1 at the
        /// maximum end; DrawValues draws nothing with fewer than two.
        /// </summary>
        public   List<double> Marker     { get; set; } = [0, 0.5, 1];
        public   Post.Range   Range      { get; set; } = new Post.Range();

        public ColorBar()
        {
            Size = ColorBarSize.MEDIUM;
            Position = ColorBarPosition.BOTTOM_LEFT;
        }

        /// <summary>
        /// Replaces every cell of the bar with the sequence that UI.Color.Steps returns for the two
        /// end colours and the count.
        /// </summary>
        public void SetColors(Color minColor, Color maxColor, int numColors)
        {
            Colors = UI.Color.Steps(minColor, maxColor, numColors).ToList();
        }

        // Main method for drawing color bar.
        protected override void DrawForeground(DrawEventArgs e)
        {
            // Each pass computes its own position, so this order only decides which pass paints on
            // top where their drawings overlap.
            DrawBar(e.Display);
            DrawValues(e.Display);
            DrawDescription(e.Display);
        }

        /// <summary>
        /// Returns the top-left pixel of the bar. The left margin equals the title font size, and
        /// the top margin leaves two title heights plus 12 pixels for the title. The right corners
        /// step back five bar thicknesses from the right edge, or five bar lengths for a horizontal
        /// bar. The bottom corners leave the bar's extent plus 20 pixels. Example: a MEDIUM
        /// vertical bar in an 800x600 viewport at the bottom left starts at (20, 600 - 300 - 20) =
        /// (20, 280).
        /// </summary>
        private Point GetPosition (DisplayPipeline dp)
        {
            // The starting value is replaced by every branch of the switch, because the default
            // branch covers all remaining positions.
            var pos = new Point(0x32, 0x32);
            var dim = dp.Viewport.Size;

            var dtext = GetTitleSize();
            Size szm = GetSize();

            switch (Position)
            {
                case ColorBarPosition.TOP_LEFT: // Top left corner
                    pos = new Point(dtext, 2 * dtext + 12);
                    break;

                case ColorBarPosition.TOP_RIGHT: // Top right corner
                    pos = new Point(dim.Width - 5 * (Vertical ? szm.Height : szm.Width), 2 * dtext + 12);
                    break;

                case ColorBarPosition.BOTTOM_RIGHT: // Bottom right corner
                    pos = new Point(dim.Width - 5 * (Vertical ? szm.Height : szm.Width), dim.Height - (Vertical ? szm.Width : szm.Height) - 20);
                    break;

                default: // Bottom Left corner
                    pos = new Point(dtext, dim.Height - (Vertical ? szm.Width : szm.Height) - 20);
                    break;
            }

            return pos;
        }

        // Defines bar size from ColorBarSize
        private Size GetSize()
        {
            // Width is the bar's length along its axis and Height is its thickness, whichever way
            // the bar is drawn: 200x20, 300x30 or 400x40 pixels.
            int width  = 300;
            int height = 30;

            switch (Size)
            {
                case ColorBarSize.SMALL:
                    width  = 200;
                    height = 20;
                    break;

                case ColorBarSize.LARGE:
                    width = 400;
                    height = 40;
                    break;

                case ColorBarSize.MEDIUM:
                default:
                    width  = 300;
                    height = 30;
                    break;
            }

            return new Size(width, height);
        }

        // Defines tick font size from ColorBarSize
        private int GetMarkerSize()
        {
            int fontMarker = 16;

            switch (Size)
            {
                case ColorBarSize.SMALL:
                    fontMarker = 12;
                    break;

                case ColorBarSize.LARGE:
                    fontMarker = 20;
                    break;

                case ColorBarSize.MEDIUM:
                default:
                    fontMarker = 16;
                    break;
            }

            return fontMarker;
        }

        // Defines title font size from ColorBarSize
        private int GetTitleSize()
        {
            // Besides the title font, this value is the left margin in GetPosition and sets the
            // top margin (2 * size + 12).
            int fontSize = 20;

            switch (Size)
            {
                case ColorBarSize.SMALL:
                    fontSize = 14;
                    break;

                case ColorBarSize.LARGE:
                    fontSize = 26;
                    break;

                case ColorBarSize.MEDIUM:
                default:
                    fontSize = 20;
                    break;
            }

            return fontSize;
        }

        /// <summary>
        /// Measures the text as the pipeline would render it with the given font, anchored at the
        /// frame centre; callers use only the returned width and height.
        /// </summary>
        private static Size MeasureText(DisplayPipeline dp, string text, bool centered, int fontSize, string fontFace)
        {
            var dim = dp.FrameSize;

            var point = new Point2d(dim.Width * 0.5, dim.Height * 0.5);

            var mDim = dp.Measure2dText(text, point, centered, 0, fontSize, fontFace);

            return new Size(mDim.Width, mDim.Height);
        }

        /// <summary>
        ///  Draw colorbar values.
        ///         ....
        ///     ti/     |
        ///    ti+1|.....
        /// </summary>
        private void DrawValues(DisplayPipeline dp)
        {
            // Without at least two ticks no labels are drawn.
            if (Marker == null || Marker.Count < 2)
            {
                return;
            }

            var dim  = GetSize();
            var mdim = 5; // Length of vertical sticks of marks.

            // Horizontal offset of a text string, in bubble size units.
            var toffset = 2;
            var nmarks = Marker.Count;
            _ = dim.Width / (nmarks - 1);

            var pos    = GetPosition(dp);
            var ptemp  = new Point(pos.X, pos.Y);

            if(Vertical)
            {
                ptemp.X += dim.Height;
            }
            else
            {
                ptemp.Y += dim.Width;
            }
            var scale = new Point(ptemp.X, ptemp.Y);

            if( Vertical)
                scale.X += mdim;
            else
                scale.Y += mdim;

            // Origin of the minimum tick: for a vertical bar, the bottom of its right side at
            // (pos.X + thickness, pos.Y + length). Ticks climb from it by fraction * length.
            // Example: a MEDIUM bar at (20, 280) gives an origin of (50, 580), and fraction 0.5
            // draws a tick at y = 430 from x 50 to 55, with its label starting at x 57.
            var zero  = new Point(pos.X + (Vertical ? dim.Height : 0), pos.Y + (Vertical ? dim.Width : dim.Height));

            var min    = Range.Min;
            _ = Range.Max;
            var delta    = Range.Delta;
            var numColors = Colors.Count();
            var fontMarker = GetMarkerSize();

            foreach (var d in Marker)
            {
                double  value  =   min + d * delta;
                // The invariant culture keeps the decimal separator a point, whatever the
                // machine's locale.
                string  number = value.ToString(Format.PadLeft(1, ' '), System.Globalization.CultureInfo.InvariantCulture);

                // Draw left edge of arrow
                var pleft = new Point(zero.X, zero.Y - (int)(dim.Width * d));
                var pright = new Point(pleft.X + mdim, pleft.Y);
                dp.Draw2dLine(pleft, pright, Color.Black, 1);

                // The label takes the colour of the cell its fraction falls in. With 5 colours,
                // fraction 0.5 gives index 2; fraction 1.0 gives 5, which is clamped to the last
                // cell, 4.
                int value_color_index = (int)(d * numColors);
                if(value_color_index >= Colors.Count())
                    value_color_index = Colors.Count() - 1;

                var ptext  = new Point2d(pright.X + toffset, pleft.Y);
                dp.Draw2dText(number, Colors[value_color_index], ptext, false, fontMarker, "Arial");
            }
        }

        /// <summary>
        /// Draw texts
        /// </summary>
        private void DrawDescription(DisplayPipeline dp)
        {
            var text = Description;
            // Only the height of this measurement is used, to lift the title above the bar.
            var dim = MeasureText(dp, text, false, 14, "Arial");

            var pos = GetPosition(dp);
            // Places the description two text heights above the bar origin, measured with a 14 pt
            // font although it is drawn at title size.
            var point = new Point2d(pos.X, pos.Y - 2 * dim.Height);

            var dtext =   GetTitleSize();
            dp.Draw2dText(text, Color.Black, point, false, dtext, "Arial");
        }

        /// <summary>
        /// Draw colorbar bandeau
        /// </summary>
        private void DrawBar(DisplayPipeline dp)
        {
            // Splits the bar length into equal integer cells and hands out the leftover pixels one
            // at a time to the first cells, so the cell starts span the full length. Example:
            // length 300 with 7 colours gives cells of 42 with a remainder of 6, so the first six
            // cells advance by 43 and the seventh by 42, and 6*43 + 42 = 300.
            if (Colors == null || Colors.Count < 2)
            {
                return;
            }

            var dim        = GetSize();
            var numColors  = Colors.Count;
            var colorwidth = dim.Width / numColors;
            var diff       = dim.Width - numColors * colorwidth;
            if (Vertical)
            {
                // A vertical cell becomes one thickness wide and colorwidth tall; a horizontal
                // cell only changes its width to colorwidth and keeps the thickness as its height.
                dim.Width  = dim.Height;
                dim.Height = colorwidth;
            }
            else
            {
                dim.Width = colorwidth;
            }

            // draw colormap
            var pos    = GetPosition(dp);

            // Band items: draw a set of filled rectangles.
            for (var i = 0; i < numColors; i++)
            {
                var rect = new Rectangle(pos, dim);
                // Cells stack downwards on a vertical bar, so it starts with the last colour and
                // the minimum's colour sits at the bottom, where its value is labelled.
                var color = Colors[Vertical ? numColors - 1 - i : i];
                dp.Draw2dRectangle(rect, color, 1, color);

                if (Vertical)
                {
                    pos.Y += colorwidth + (diff > 0 ? 1 : 0);
                }
                else
                {
                    pos.X += colorwidth + (diff > 0 ? 1 : 0);
                }

                // diff counts down the extra pixels still to hand out; once it reaches zero, cells
                // advance by colorwidth alone.
                diff--;
            }
        }
    }
}
