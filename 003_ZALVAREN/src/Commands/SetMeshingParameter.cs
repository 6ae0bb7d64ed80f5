/*
 * Edits the meshing parameters of ZALVAREN-enhanced breps while showing a live preview. The
 * selection, or every visible object when nothing is picked, is filtered to enhanced breps, and
 * the first brep's parameters supply the defaults. A temporary mesh conduit draws the combined
 * preview in magenta, rebuilt through GetPreviewMesh after each change. Every chosen value is
 * written to all selected breps. The user then confirms with a yes/no dialog or goes round again,
 * and any cancel goes through Exit, which hides the preview before returning.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;
using ZALVARENPlugin;
using ZALVAREN.UI;
using static ZALVAREN.UI.CommandLine;
using static ZALVAREN.Extensions.BrepExtensions;
using ZALVAREN.Conduits;
using Color = System.Drawing.Color;
using static ZALVAREN.Extensions.RhinoCommandsResult;

namespace ZALVAREN.Commands
{
    public class SetMeshingParameter : Rhino.Commands.Command
    {
        public override string EnglishName => Name;

        public static string Name => "ZALVARENSetMeshingParameter";
        protected override string CommandContextHelpUrl
        {
            get { return ZALVAREN.Help.LocalHTML(Name); }
        }
        protected override Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            ZALVARENPlugin.ZALVARENPlugin plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;

            // get input
            Rhino.Commands.Result res = RhinoGet.GetMultipleObjects("Select ZALVAREN surfaces to specify the meshing parameter, or press return for all ZALVAREN surfaces.", true, ObjectType.Surface | ObjectType.PolysrfFilter, out ObjRef[] objRefs);
            // check input
            if (!res.ToBool())
                return Log.Result(res);

            // An empty selection (pressing return) means every non-hidden object in the document;
            // objects that are not enhanced breps are dropped by the filter below.
            if (objRefs == null || objRefs.Length == 0)
            {
                List<ObjRef> all = new List<ObjRef>();
                foreach (RhinoObject obj in doc.Objects)
                {
                    if (obj.IsHidden)
                        continue;
                    var objRef = new ObjRef(obj);
                    all.Add(objRef);
                }
                objRefs = all.ToArray();
                if (objRefs.Length == 0)
                {
                    Log.Info("No ZALVAREN objects in document");
                    return Log.Result(Result.Failure);
                }

                Log.Info($"Set meshing parameter for all ({objRefs.Length}) ZALVAREN surfaces.");
            }
            // filter enhanced breps only
            objRefs = objRefs.Where(objRef => objRef != null && objRef.Brep() != null && ZALVAREN.Extensions.UserDataList.HasZALVARENBrep(objRef.Brep().UserData)).ToArray();
            if (objRefs.Length == 0)
            {
                Log.Info("Selection does not contain enhanced breps");
                return Log.Result(Result.Failure);
            }

            // The first filtered brep supplies the defaults shown in the prompts, and the other
            // breps receive the same values later.
            EMeshParameters meshParameters = objRefs.First().Brep().EBrep().EMesh.MeshingParameters; // take first meshingparameters

            EMeshParameters.Option meshingType = meshParameters.MeshingOption;

            // generate conduit
            ZALVAREN.Conduits.Mesh previewMesh = new ZALVAREN.Conduits.Mesh();
            Color meshedSurfaceColor = Color.Magenta;
            int thickness = plugin.Data.Settings.display.meshLineThickness;
            // The preview uses the line thickness from the display settings.
            previewMesh.SetMesh(GetPreviewMesh(doc, objRefs), meshedSurfaceColor, thickness, Rhino.Display.DepthMode.Neutral);
            previewMesh.Color = meshedSurfaceColor;
            previewMesh.Enabled = true;
            doc.Views.Redraw();

            // Menu entries are the Algorithm enum names in Enum.GetValues order, which is sorted
            // by value; casting the chosen index back to Algorithm assumes the values run 0, 1, 2
            // and so on in that order.
            var meshOptions = Enum.GetValues(typeof(EMeshParameters.Algorithm)).Cast<EMeshParameters.Algorithm>().Select(e => e.ToString()).ToArray();
            res = Option("Mesh algorithm type", meshOptions, (int)meshParameters.MeshingAlgorithm, out int algorithmIndex);

            EMeshParameters.Algorithm meshingAlgorithm = (EMeshParameters.Algorithm)algorithmIndex;

            // check input
            if (!res.ToBool())
                return Exit(doc, previewMesh, res);

            // The meshing option becomes Custom for every selected brep, whichever algorithm is
            // chosen.
            meshingType = EMeshParameters.Option.Custom; // user defined custom mesh parameters

            foreach (ObjRef objRef in objRefs)
            {
                EMeshParameters eMeshParameters = objRef.Brep().EBrep().EMesh.MeshingParameters;
                eMeshParameters.MeshingOption = meshingType;
                eMeshParameters.MeshingAlgorithm = meshingAlgorithm;
            }


            if (meshingType == EMeshParameters.Option.Custom)
            {
                if (meshingAlgorithm == EMeshParameters.Algorithm.QuadRemesh)
                {
                    // get quad mesh settings
                    bool done = false;
                    // Each pass asks for the quad count and adaptive size, stores them on every
                    // selected brep, rebuilds the preview, and repeats until the user answers Yes.
                    while (!done)
                    {
                        // Defaults for the prompts come from the first brep's QuadRemesh settings.
                        int count = meshParameters.QuadRemesh.TargetQuadCount;
                        double size = meshParameters.QuadRemesh.AdaptiveSize;

                        res = RhinoGet.GetInteger("Number of desired quads", true, ref count);
                        if (!res.ToBool())
                            return Exit(doc, previewMesh, res);

                        res = RhinoGet.GetNumber("Adaptive size", true, ref size);
                        if (!res.ToBool())
                            return Exit(doc, previewMesh, res);

                        // set to all selected meshes
                        foreach (ObjRef objRef in objRefs)
                        {
                            var meshParams = objRef.Brep().EBrep().EMesh.MeshingParameters.QuadRemesh;
                            meshParams.TargetQuadCount = count;
                            meshParams.AdaptiveSize = size;
                        }

                        // update preview mesh
                        previewMesh.SetMesh(GetPreviewMesh(doc, objRefs), meshedSurfaceColor, thickness, Rhino.Display.DepthMode.Neutral);
                        doc.Views.Redraw();

                        // Answering No goes back to the prompts, while cancelling leaves the
                        // values already written on the breps in place.
                        res = DialogYesNo("Apply mesh settings?", "Yes", "No", true, out bool apply);
                        // check input
                        if (!res.ToBool())
                            return Exit(doc, previewMesh, res);

                        done = apply;
                    }
                }
                else
                {
                    // normal meshing parameters
                    bool done = false;
                    while (!done)
                    {
                        string[] options = new string[] { "Simple", "Advanced", "Scripted" };
                        // Advanced is the default style, and uiStyle is passed by ref to
                        // RhinoGet.GetMeshParameters.
                        res = Option("How do you want to set up the custom meshing parameters?", options, 1, out int uiStyle);
                        // check input
                        if (!res.ToBool())
                            return Exit(doc, previewMesh, res);

                        // The first brep's Meshing parameters seed the dialog, and the edited mp
                        // is then Set on every selected brep.
                        MeshingParameters mp = objRefs.First().Brep().EBrep().EMesh.MeshingParameters.Meshing;
                        res = RhinoGet.GetMeshParameters(doc, ref mp, ref uiStyle);

                        // check input
                        if (!res.ToBool())
                            return Exit(doc, previewMesh, res);

                        foreach (ObjRef objRef in objRefs)
                        {
                            objRef.Brep().EBrep().EMesh.MeshingParameters.Set(mp);
                        }

                        // update preview mesh
                        previewMesh.SetMesh(GetPreviewMesh(doc, objRefs), meshedSurfaceColor, thickness, Rhino.Display.DepthMode.Neutral);
                        doc.Views.Redraw();

                        res = DialogYesNo("Apply mesh settings?", "Yes", "No", true, out bool apply);
                        // check input
                        if (!res.ToBool())
                            return Exit(doc, previewMesh, res);

                        done = apply;
                    }
                }
            }
            // The preview is hidden on success too, so the temporary conduit draws nothing after
            // the command ends.
            previewMesh.Enabled = false;
            doc.Views.Redraw();
            return Log.Result(Result.Success);
        }

        /// <summary>
        /// Every early return after the preview appears goes through here, so the conduit is
        /// disabled and the views redrawn before the result is logged and returned.
        /// </summary>
        private Result Exit(RhinoDoc doc, ZALVAREN.Conduits.Mesh conduit, Result res)
        {
            conduit.Enabled = false;
            doc.Views.Redraw();
            return Log.Result(res);
        }

        /// <summary>
        /// Meshes each brep with Meshing.CreateMeshFromBrep and appends the results into one Mesh,
        /// so the conduit needs a single SetMesh call; the work grows with the number of selected
        /// breps.
        /// </summary>
        private Rhino.Geometry.Mesh GetPreviewMesh(RhinoDoc doc, ObjRef[] objRefs)
        {
            var combinedMesh = new Rhino.Geometry.Mesh();
            foreach (ObjRef objRef in objRefs)
            {
                EBrep eBrep = objRef.Brep().EBrep();
                Log.Prompt("Create preview mesh...");
                Meshing.CreateMeshFromBrep(doc, eBrep, out var mesh);
                combinedMesh.Append(mesh);
            }
            return combinedMesh;
        }
    }
}
