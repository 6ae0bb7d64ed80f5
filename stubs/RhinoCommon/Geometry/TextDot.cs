// Stands in for RhinoCommon: Rhino.Geometry.TextDot.
using Rhino.FileIO;

namespace Rhino.Geometry
{
    /// <summary>A text label at a point.</summary>
    public class TextDot : GeometryBase
    {
        public TextDot(string text, Point3d location)
        {
            Text = text;
            Point = location;
        }

        /// <summary>
        /// Text is internal here, while RhinoCommon's TextDot.Text is public.
        /// </summary>
        internal string Text { get; set; }
        public string SecondaryText { get; set; }
        public int FontHeight { get; set; } = 14;
        public Point3d Point { get; set; }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Point, Point);

        internal override bool ApplyTransform(Transform xform)
        {
            Point = xform * Point;
            return true;
        }

        internal override GeometryBase DuplicateGeometry() =>
            new TextDot(Text, Point) { SecondaryText = SecondaryText, FontHeight = FontHeight };

        internal override string ArchiveTag => "TextDot";

        internal override void WriteBody(BinaryArchiveWriter archive)
        {
            archive.WriteString(Text);
            archive.WriteString(SecondaryText);
            archive.WriteInt(FontHeight);
            archive.WritePoint3d(Point);
        }

        internal static TextDot ReadBody(BinaryArchiveReader archive)
        {
            string text = archive.ReadString();
            string secondary = archive.ReadString();
            int height = archive.ReadInt();
            return new TextDot(text, archive.ReadPoint3d()) { SecondaryText = secondary, FontHeight = height };
        }

        public override string ToString() => $"TextDot \"{Text}\" at {Point}";
    }
}
