// Stand-in for RhinoCommon's Rhino.Display.RhinoView and RhinoViewport: one view whose zoom is a box in model space.
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
    public class RhinoView
    {
        internal RhinoView(RhinoDoc doc)
        {
            ActiveViewport = new RhinoViewport(doc);
        }

        public virtual RhinoViewport ActiveViewport { get; }
    }

    public class RhinoViewport
    {
        readonly RhinoDoc doc_;

        internal RhinoViewport(RhinoDoc doc)
        {
            doc_ = doc;
        }

        public Size Size { get; set; } = new Size(800, 600);

        public Rectangle Bounds => new Rectangle(Point.Empty, Size);

        /// <summary>The model-space box the view shows, invalid until zoomed.</summary>
        internal BoundingBox Extents { get; private set; }

        public bool ZoomBoundingBox(BoundingBox box)
        {
            if (!box.IsValid)
                return false;
            Extents = box;
            return true;
        }

        /// <summary>Zooms to the selected or highlighted objects; false if there are none.</summary>
        public bool ZoomExtentsSelected()
        {
            var box = new BoundingBox();
            bool any = false;
            foreach (var obj in doc_.Objects.Where(o => o.IsSelected || o.IsHighlighted))
            {
                var objectBox = obj.Geometry.GetBoundingBox(true);
                if (any)
                    box.Union(objectBox);
                else
                    box = objectBox;
                any = true;
            }
            return any && ZoomBoundingBox(box);
        }
    }
}
