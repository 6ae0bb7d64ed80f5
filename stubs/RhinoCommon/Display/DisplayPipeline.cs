// Stand-in for RhinoCommon's Rhino.Display.DisplayPipeline: instead of drawing pixels it records one line per drawn item.
using System.Drawing;
using System.Globalization;
using Rhino.Geometry;

namespace Rhino.Display
{
    public class DisplayPipeline
    {
        /// <summary>Beyond this many items a frame asks its conduits to stop drawing.</summary>
        const int FrameItemLimit = 100000;

        readonly List<string> drawn_ = new List<string>();

        internal DisplayPipeline(RhinoViewport viewport)
        {
            Viewport = viewport;
        }

        internal IReadOnlyList<string> Drawn => drawn_;

        public RhinoViewport Viewport { get; }

        public Size FrameSize => Viewport.Size;

        public DepthMode DepthMode { get; set; }

        static string F(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);

        static string P(Point3d p) => $"({F(p.X)},{F(p.Y)},{F(p.Z)})";

        static string C(Color color) => color.IsNamedColor ? color.Name : $"#{color.R:X2}{color.G:X2}{color.B:X2}";

        static string M(Mesh mesh) => $"{mesh.Vertices.Count} vertices, {mesh.Faces.Count} faces";

        void Record(string item) => drawn_.Add($"{item} [{DepthMode}]");

        /// <summary>
        /// In RhinoCommon this reports that the user interrupted the redraw; here it becomes true
        /// only once a frame has recorded more than 100000 items.
        /// </summary>
        public bool InterruptDrawing() => drawn_.Count > FrameItemLimit;

        public void DrawDot(Point3d worldPosition, string text, Color dotColor, Color textColor)
        {
            Record($"dot '{text}' at {P(worldPosition)}, {C(dotColor)} on {C(textColor)}");
        }

        public void DrawDot(Point3d worldPosition, string text)
        {
            DrawDot(worldPosition, text, Color.Gray, Color.White);
        }

        public void DrawDirectionArrow(Point3d location, Vector3d direction, Color color)
        {
            Record($"arrow at {P(location)} towards ({F(direction.X)},{F(direction.Y)},{F(direction.Z)}), {C(color)}");
        }

        public void DrawMeshWires(Mesh mesh, Color color, int thickness)
        {
            Record($"mesh wires: {M(mesh)}, {C(color)}, thickness {thickness}");
        }

        public void DrawMeshWires(Mesh mesh, Color color)
        {
            DrawMeshWires(mesh, color, 1);
        }

        public void DrawMeshVertices(Mesh mesh, Color color)
        {
            Record($"mesh vertices: {M(mesh)}, {C(color)}");
        }

        public void DrawMeshFalseColors(Mesh mesh)
        {
            Record($"mesh false colours: {M(mesh)}, {mesh.VertexColors.Count} vertex colours");
        }

        /// <summary>Text is measured as if each character were 0.6 of the height wide.</summary>
        public Rectangle Measure2dText(string text, Point2d definitionPoint, bool middleJustified, double rotationRadians, int height, string fontFace)
        {
            // rotationRadians and fontFace are ignored here, whereas RhinoCommon measures the text
            // in that font and rotation; e.g. 5 characters at height 10 give a width of 30.
            int width = (int)Math.Ceiling((text?.Length ?? 0) * height * 0.6);
            int x = (int)definitionPoint.X, y = (int)definitionPoint.Y;
            if (middleJustified)
            {
                x -= width / 2;
                y -= height / 2;
            }
            return new Rectangle(x, y, width, height);
        }

        public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified, int height, string fontface)
        {
            Record($"text '{text}' at ({F(screenCoordinate.X)},{F(screenCoordinate.Y)}), {C(color)}, height {height}{(middleJustified ? ", centred" : "")}");
        }

        public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified)
        {
            Draw2dText(text, color, screenCoordinate, middleJustified, 12, "Arial");
        }

        public void Draw2dLine(Point from, Point to, Color color, float thickness)
        {
            Record($"line ({from.X},{from.Y})-({to.X},{to.Y}), {C(color)}, thickness {F(thickness)}");
        }

        public void Draw2dRectangle(Rectangle rectangle, Color strokeColor, int thickness, Color fillColor)
        {
            Record($"rectangle ({rectangle.X},{rectangle.Y}) {rectangle.Width}x{rectangle.Height}, {C(strokeColor)} filled {C(fillColor)}");
        }
    }
}
