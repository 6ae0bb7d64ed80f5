/*
 * Holds a copy of a result mesh and its values for a false-colour analysis view. SetMesh stores a
 * duplicate of the input mesh as the only item and records whether the values belong to nodes or
 * to elements; SetValues stores a copy of the values. DrawMesh paints the mesh's false colours in
 * front of other geometry and overlays black wires, each under its own flag. DrawExtrema finds the
 * smallest and largest values with Tools.MinMax and places a dot with the formatted value on the
 * matching vertex or face centre.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Rhino;
using Rhino.Display;
using Rhino.Geometry;

using ZALVAREN.Post;

namespace ZALVAREN.Conduits
{
    public class ResultMesh : ConduitBase
    {
        public override ConduitType Type 
        { 
            get { return ConduitType.ANALYSISMESH;}
        }

        /// <summary>
        /// Flag to enable result color drawing for the mesh.
        /// </summary>
        public bool          EnabledColor   {get; set; } = true;
        /// <summary>
        /// Flag to enable mesh wire drawing.
        /// </summary>
        public bool          EnabledWire    {get; set; } = true;
        /// <summary>
        /// Flag to enable value dots.
        /// </summary>
        public bool          EnabledValues  {get; set; }
        /// <summary>
        /// Flag to enable maximum / minimum drawing.
        /// </summary>
        public bool          EnabledExtrema {get; set; } = false;

        /// <summary>
        /// Five colours and six step values between 0 and 1 by default, passed with Range to
        /// Tools.GetResultColor to choose the colour for a value.
        /// </summary>
        public List<Color>   Colors         {get; set; } = new List<Color>() { Color.Black, Color.Black, Color.Black, Color.Black, Color.Black };
        public List<double>  ColorSteps     {get; set; } = new List<double>() { 0.0, 0.2, 0.4, 0.6, 0.8, 1.0 };

        public Post.Range    Range          {get; set; } = new Post.Range(-1e+10, 1e+10, true);

        protected List<double>   Values          {get; set; }
        protected ResultEntity   Entity          {get; set; } = ResultEntity.ELEMENT;
        /// <summary>
        /// Passed unchanged to Tools.MinMax together with the entity count.
        /// </summary>
        protected int            ValueDim        {get; set; } = 1;


        public ResultMesh() :base()
        {
            // Set before any item exists, so items created later by SetMesh copy this text.
            Description = "Result Mesh";
            Objects.Clear();
        }

        public ResultMesh(List<Color> colors, List<double> colorSteps) : this()
        {
            Colors = colors;
            ColorSteps = colorSteps;
        }

        public void SetMesh( Rhino.Geometry.Mesh mesh, ResultEntity entity)
        {
            // Works on a duplicate, so later edits to the caller's mesh do not change what is
            // drawn.
            var duMesh = mesh.DuplicateMesh();

            Objects.Clear();
            int index = 0;

            // Create result mesh.
            var item = new ConduitBase.Object(
                new ConduitBase.Properties { 
                    Description = Description,
                    Index = index
                }, duMesh);

            Add(item);
            Entity = entity;
        }

        public void SetValues(List<double> values)
        {
            // ToList copies the values, so later changes to the caller's list do not affect the
            // stored ones.
            Values = values.ToList();
        }

        protected void DrawMesh(DisplayPipeline display)
        {
            if(EnabledColor)
            {
                // Set once for all false-colour passes; it is not reset, so the wire pass below
                // also draws in front when colours are on.
                display.DepthMode = DepthMode.AlwaysInFront;
                foreach(ConduitBase.Object ro in this.Objects)
                {
                    var mesh = ro.Geometry as Rhino.Geometry.Mesh;
                    display.DrawMeshFalseColors(mesh);
                }
            }

            if(EnabledWire)
            {
                foreach(ConduitBase.Object ro in this.Objects ) { 
                    var mesh = ro.Geometry as Rhino.Geometry.Mesh;
                    display.DrawMeshWires(mesh, Color.Black);
                }
            }
        }

        // Draws dots at the extremal values.
        protected void DrawExtrema(DisplayPipeline display)
        {
            // The depth mode is reset to Neutral even when extrema drawing is off.
            display.DepthMode = DepthMode.Neutral;
            if(EnabledExtrema)
            {
                if(Entity == ResultEntity.NODE)
                {
                    var mesh = this.Objects.First().Geometry as Rhino.Geometry.Mesh;
                    var vertices = mesh.Vertices;
                    // MinMax returns the smallest and largest values; the maximum's dot goes at
                    // indices.J and the minimum's at indices.I.
                    var indices = Tools.MinMax(Values, mesh.Vertices.Count, ValueDim, out double Min, out double Max);

                    Color color = Tools.GetResultColor(Range.Min, Range.Max, Colors, ColorSteps, Max);
                    var text = string.Format(Culture, FormatShort, Max);
                    // Node dots are filled with the colour that Range maps the value to and use
                    // black text.
                    display.DrawDot(vertices[indices.J], text, color, Color.Black);
                    
                    color = Tools.GetResultColor(Range.Min, Range.Max, Colors, ColorSteps, Min);
                    text = string.Format(Culture, FormatShort, Min);
                    display.DrawDot(vertices[indices.I], text, color, Color.Black);
                }
                else
                {
                    var mesh = this.Objects.First().Geometry as Rhino.Geometry.Mesh;
                    var faces =    mesh.Faces;
                    var indices = Tools.MinMax(Values, faces.Count, ValueDim, out double Min, out double Max);

                    Color color = Tools.GetResultColor(Range.Min, Range.Max, Colors, ColorSteps, Max);
                    var text = string.Format(Culture, FormatShort, Max);
                    // For element results the dot sits at the centre of the face.
                    var center_point = faces.GetFaceCenter(indices.J);
                    display.DrawDot( center_point, text);

                    color = Tools.GetResultColor(Range.Min, Range.Max, Colors, ColorSteps, Min);
                    text = string.Format(Culture, FormatShort, Min);
                    center_point = faces.GetFaceCenter(indices.I);
                    display.DrawDot( center_point, text);
                }
            }
            return;
        }

        protected override void DrawForeground(DrawEventArgs e)
        {
        }
    }
}
