/*
 * Draws analysis results on meshes in the Rhino viewport, as a ResultMesh conduit that adds value
 * dots. On each draw it paints the mesh, then a dot per value, then the extrema, and then lets the
 * base class draw. It does this only once Values is set and at least one object is present. Each
 * value is read by entry index through Tools.GetResultAtIndex. It is colored by
 * Tools.GetResultColor over Range, with the Colors and ColorSteps given at construction. Node
 * results index the vertices of the first object's mesh; face results walk the faces of every
 * object in order.
 */
using Eto.Forms;
using Rhino.Display;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZALVAREN.Post;

namespace ZALVAREN.Conduits
{
    public class AnalysisMesh : ResultMesh
    {
        public override ConduitType Type { get => ConduitType.ANALYSISMESH; }
        public AnalysisMesh(List<System.Drawing.Color> colors, List<double> colorSteps) : base(colors, colorSteps)
        {
            Description = "Analysis mesh";
        }

        public AnalysisMesh() : base() { }

        /// <summary>
        /// Drawing is skipped when no values are loaded or no object exists, since the value
        /// drawing reads Objects.First() and Values without further checks.
        /// </summary>
        protected override void PostDrawObjects(DrawEventArgs e)
        {
            if (Values != null && Objects.Count > 0)
            {
                DisplayPipeline display = e.Display;
                DrawMesh(display);
                DrawValues(display);
                DrawExtrema(display);
            }
            base.PostDrawObjects(e);
        }
        protected override void DrawOverlay(DrawEventArgs e)
        {
            base.DrawOverlay(e);
            if (Values != null && Objects.Count > 0)
            {
                DisplayPipeline display = e.Display;
            }
        }
        protected override void DrawForeground(DrawEventArgs e)
        {
            base.DrawForeground(e);
            if (Values != null && Objects.Count > 0)
            {
                DisplayPipeline display = e.Display;
            }
        }

        private void DrawValues(DisplayPipeline display)
        {
            // Dots are drawn in front of all geometry, so labels on the far side of the mesh stay
            // visible.
            display.DepthMode = DepthMode.AlwaysInFront;
            // Only scalar results get labels; with more than one component per entry, nothing is
            // drawn here.
            if (EnabledValues && ValueDim == 1)
            {
                
                if (Entity == ResultEntity.NODE)
                {
                    // Only the first object's vertices are labeled, with vertex i reading entry i,
                    // so node values of any further objects get no dot.
                    var verts = (Objects.First().Geometry as Rhino.Geometry.Mesh).Vertices;
                    for (int i = 0; i < verts.Count; i++)
                    {
                        double[] val = Tools.GetResultAtIndex(Values, ValueDim, i);
                        var col = Tools.GetResultColor(Range.Min, Range.Max, Colors, ColorSteps, val[0]);
                        string text = string.Format(CultureInfo.InvariantCulture, FormatShort, val[0]);
                        // The dot is filled with the value's color and its text is black.
                        display.DrawDot(verts[i], text, col, System.Drawing.Color.Black);
                    }
                }
                else
                {
                    // Values hold the faces of all objects in turn, so each object reads from
                    // after the faces of the objects before it.
                    int offset = 0;
                    foreach (var obj in Objects)
                    {
                        var faces = (obj.Geometry as Rhino.Geometry.Mesh).Faces;
                        for (int i = 0; i < faces.Count; i++)
                        {
                            var val = Tools.GetResultAtIndex(Values, ValueDim, offset + i);
                            var col = Tools.GetResultColor(Range.Min, Range.Max, Colors, ColorSteps, val[0]);
                            string text = string.Format(CultureInfo.InvariantCulture, FormatShort, val[0]);
                            var point = faces.GetFaceCenter(i);
                            display.DrawDot(point, text);
                        }
                        offset += faces.Count;
                    }
                }
            }
        }
    }
}
