/*
 * A label shown as a Rhino text dot, placed at a point with main text, secondary remark text and
 * its own color. Create builds the dot and adds it to the document, with the dot's color taken
 * from the object. It records the new object's id in the inherited Objects list and then runs the
 * base Create. Subclasses can fill Location, Text and the rest through the parameterless
 * constructor, as the object-name label does.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Runtime;
using System.Drawing;

#nullable enable

namespace ZALVAREN.Label
{
    public class TextDotLabel : LabelBase
    {
        protected System.Drawing.Color Color { get; set; }
        protected Point3d Location { get; set; }
        protected string Text { get; set; } = "";
        protected string Remark { get; set; } = "";

        public TextDotLabel() { }

        public TextDotLabel(Point3d location, string text, string remark, System.Drawing.Color color)
        {
            Location = location;
            Text = text;
            Remark = remark;
            Color = color;
        }

        public override string ToString()
        {
            return base.ToString() + "Label " + Text;
        }

        public override void Create(RhinoDoc doc)
        {
            TextDot textDot = new TextDot(Text, Location);
            textDot.FontHeight = 8;
            // The dot is scaled by 0.5 about its own location; the overload below takes the factor
            // from the caller.
            textDot.Transform(Transform.Scale(Location, 0.5));
            textDot.SecondaryText = Remark;
            ObjectAttributes textDotAttributes = new Rhino.DocObjects.ObjectAttributes()
            {
                ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject,
                ObjectColor = Color,
            };
            // The returned id goes into Objects before base.Create runs.
            var guid = doc.Objects.AddTextDot(textDot, textDotAttributes);
            Objects.Add(guid);
            base.Create(doc);
        }

        public void Create(RhinoDoc doc, double scale)
        {
            TextDot textDot = new TextDot(Text, Location);
            textDot.FontHeight = 8;
            textDot.Transform(Transform.Scale(Location, scale));
            textDot.SecondaryText = Remark;
            ObjectAttributes textDotAttributes = new Rhino.DocObjects.ObjectAttributes()
            {
                ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject,
                ObjectColor = Color,
            };
            var guid = doc.Objects.AddTextDot(textDot, textDotAttributes);
            Objects.Add(guid);
            base.Create(doc);
        }
    }
}
