// Stand-in for RhinoCommon's Rhino.Display.DisplayConduit, DrawEventArgs, CalculateBoundingBoxEventArgs and DepthMode: enabled conduits draw on every redraw of the views.
using Rhino.Geometry;

namespace Rhino.Display
{
    /// <summary>
    /// RhinoCommon's DepthMode also has AlwaysInBack; only these two values exist here.
    /// </summary>
    public enum DepthMode
    {
        Neutral = 0,
        AlwaysInFront = 1,
    }

    public class DisplayConduit
    {
        static readonly List<DisplayConduit> enabled_ = new List<DisplayConduit>();

        /// <summary>The enabled conduits in the order they were enabled.</summary>
        internal static IReadOnlyList<DisplayConduit> EnabledConduits
        {
            get
            {
                lock (enabled_)
                    return enabled_.ToList();
            }
        }

        internal static void DisableAll()
        {
            lock (enabled_)
                enabled_.Clear();
        }

        public bool Enabled
        {
            get
            {
                lock (enabled_)
                    return enabled_.Contains(this);
            }
            set
            {
                lock (enabled_)
                {
                    enabled_.Remove(this);
                    if (value)
                        enabled_.Add(this);
                }
            }
        }

        protected virtual void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
        }

        protected virtual void PostDrawObjects(DrawEventArgs e)
        {
        }

        protected virtual void DrawForeground(DrawEventArgs e)
        {
        }

        protected virtual void DrawOverlay(DrawEventArgs e)
        {
        }

        /// <summary>One frame: bounding box, then objects, foreground and overlay, as a view draws them.</summary>
        internal void Draw(DisplayPipeline pipeline, BoundingBox sceneBox)
        {
            CalculateBoundingBox(new CalculateBoundingBoxEventArgs(sceneBox));
            var e = new DrawEventArgs(pipeline);
            PostDrawObjects(e);
            DrawForeground(e);
            DrawOverlay(e);
        }
    }

    public class DrawEventArgs : EventArgs
    {
        internal DrawEventArgs(DisplayPipeline display)
        {
            Display = display;
        }

        public DisplayPipeline Display { get; }

        public RhinoViewport Viewport => Display.Viewport;
    }

    public class CalculateBoundingBoxEventArgs : DrawEventArgs
    {
        /// <summary>
        /// Display is null here, so reading Viewport in a CalculateBoundingBox override throws
        /// NullReferenceException; in RhinoCommon these arguments carry the view's pipeline.
        /// </summary>
        internal CalculateBoundingBoxEventArgs(BoundingBox boundingBox)
            : base(null)
        {
            BoundingBox = boundingBox;
        }

        public BoundingBox BoundingBox { get; private set; }

        public void IncludeBoundingBox(BoundingBox box)
        {
            var boundingBox = BoundingBox;
            boundingBox.Union(box);
            BoundingBox = boundingBox;
        }
    }
}
