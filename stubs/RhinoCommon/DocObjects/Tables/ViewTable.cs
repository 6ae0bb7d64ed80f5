// Stand-in for RhinoCommon's Rhino.DocObjects.Tables.ViewTable: the document's view; Redraw runs the enabled display conduits and keeps what they drew.
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables
{
    public class ViewTable
    {
        readonly RhinoDoc doc_;

        internal ViewTable(RhinoDoc doc)
        {
            doc_ = doc;
            ActiveView = new RhinoView(doc);
        }

        public RhinoView ActiveView { get; set; }

        /// <summary>What the conduits drew at the last redraw, one line per item, each under its conduit's name.</summary>
        internal IReadOnlyList<string> LastFrame { get; private set; } = Array.Empty<string>();

        public void Redraw()
        {
            var frame = new List<string>();
            var sceneBox = SceneBox();
            foreach (var conduit in DisplayConduit.EnabledConduits)
            {
                var pipeline = new DisplayPipeline(ActiveView.ActiveViewport);
                conduit.Draw(pipeline, sceneBox);
                frame.Add($"{conduit.GetType().Name}: {pipeline.Drawn.Count} items");
                frame.AddRange(pipeline.Drawn.Select(item => "  " + item));
            }
            LastFrame = frame;
        }

        BoundingBox SceneBox()
        {
            var box = new BoundingBox();
            bool any = false;
            foreach (var obj in doc_.Objects.Where(o => !o.IsHidden))
            {
                var objectBox = obj.Geometry.GetBoundingBox(false);
                if (any)
                    box.Union(objectBox);
                else
                    box = objectBox;
                any = true;
            }
            return box;
        }
    }
}
