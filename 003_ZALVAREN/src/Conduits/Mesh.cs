/*
 * Draws one or more meshes as wireframes, and optionally their vertices, in the pass after Rhino's
 * document objects. SetMesh and SetMeshes replace the item list and attach each mesh's colour,
 * thickness and depth mode, which DrawMesh reads back for each item. Adding through Add keeps the
 * inherited bounding box current so the meshes count toward the view extents. The foreground and
 * overlay overrides only call the base class.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Rhino;
using Rhino.Display;
using Rhino.Geometry;

namespace ZALVAREN.Conduits
{
    public class Mesh : ConduitBase
    {
        public override ConduitType Type {get{ return ConduitType.MESH;}}

        /// <summary>
        /// Enables vertices of the mesh to be drawn.
        /// </summary>
        public   bool      EnabledVertices {get; set; } = false;
        /// <summary>
        /// Default colour, used by the one-argument SetMesh and by SetMeshes when the colour list
        /// is missing or has the wrong length.
        /// </summary>
        public   Color     Color           {get; set; } = Color.Black;
        public   bool      EnabledWire     {get; set; } = true;
        public   Mesh()
        {
            Objects.Clear();
        }

        public void SetMesh(Rhino.Geometry.Mesh mesh)
        {
            SetMesh(mesh, Color, 1);
        }

        /// <summary>
        /// The single item always gets index 0, and its description copies the conduit's
        /// Description at call time; later changes to Description do not reach it.
        /// </summary>
        public void SetMesh(Rhino.Geometry.Mesh mesh, Color color, int thickness = 1, DepthMode depthMode = DepthMode.Neutral)
        {
            Objects.Clear();
            int index = 0;

            // Add mesh.
            var item = new ConduitBase.Object(
                new ConduitBase.Properties { 
                    Description = Description,
                    Index = index,
                    Color = color,
                    Thickness = thickness,
                    DepthMode = depthMode
                }, mesh);
            Add(item);
        }

        public void SetMeshes(List<Rhino.Geometry.Mesh> meshes, List<Color>? colors = null, List<int>? thicknesses = null, DepthMode depthMode = DepthMode.Neutral)
        {
            Objects.Clear();

            // A colour list of the wrong length is dropped entirely rather than partly used: 3
            // meshes with 2 colours all get Color.
            if (colors == null || colors.Count != meshes.Count)
            {
                colors = Enumerable.Repeat(Color, meshes.Count).ToList();
            }

            // The same rule applies to thicknesses, which fall back to 1 pixel each.
            if (thicknesses == null || thicknesses.Count != meshes.Count)
            {
                thicknesses = Enumerable.Repeat(1, meshes.Count).ToList();
            }

            int index = 0;
            // index advances in step with the meshes, so each item takes the colour and thickness
            // at its own position.
            foreach (var mesh in meshes)
            {
                var item = new ConduitBase.Object(
                        new ConduitBase.Properties {
                            Description = Description,
                            Index = index,
                            Color = colors[index],
                            Thickness = thicknesses[index],
                            DepthMode = depthMode
                        }, mesh);

                Add(item);
                index++;
            }
        }

        /////////////////////////////////////////////////////////////////

        protected void DrawMesh(DisplayPipeline display)
        {
            foreach (ConduitBase.Object ro in this.Objects)
            {
                var mesh = ro.Geometry as Rhino.Geometry.Mesh;
                // The depth mode is set on the shared pipeline before each item is drawn, so the
                // last item's mode stays in effect after the loop.
                display.DepthMode = ro.Properties.DepthMode;
                if (EnabledWire)
                    display.DrawMeshWires(mesh, ro.Properties.Color, ro.Properties.Thickness);

                if (EnabledVertices)
                    display.DrawMeshVertices(mesh, ro.Properties.Color);
            }
        }

        /////////////////////////////////////////////////////////////////

        // Called when conduit is ready to draw dynamic geometry in 3d scenes.
        protected override void PostDrawObjects(DrawEventArgs dE)
        {
            // Draws the meshes first, then lets the base handler run.
            var display = dE.Display;
            DrawMesh(display);
            base.PostDrawObjects(dE);
        }

        protected override void DrawOverlay(DrawEventArgs dE) {
            base.DrawOverlay(dE);
        }

        protected override void DrawForeground(DrawEventArgs dE)
        {
            base.DrawForeground(dE);
        }
    }
}
