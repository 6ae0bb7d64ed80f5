/*
 * Draws a fixed blue text label in screen space, 100 pixels left of the viewport's right edge and
 * 20 pixels below its top, on every foreground redraw.
 */
using System.Drawing;

using Rhino;
using Rhino.Display;
using Rhino.Geometry;


namespace ZALVAREN.Conduits
{
    class OverlayText : DisplayConduit
    {
        /// <summary>
        /// Draws overlay text, see
        /// http://discourse.mcneel.com/t/rhinocommon-viewport-overlay-text-with-conduit-samples/24322
        /// </summary>
        protected override void DrawForeground(DrawEventArgs e)
        {
            Rectangle bounds = e.Viewport.Bounds;
            Point2d loc = new Point2d(bounds.Right - 100, bounds.Top + 20);
            e.Display.Draw2dText("TailSiT", Color.Blue, loc, false);
        }
    }
}
