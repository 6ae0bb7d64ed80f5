/*
 * Lets the user choose an EBrep's orientation from command-line options while the Brep's normals
 * are drawn, and stores the choice on the EBrep. The short overload offers all four orientations
 * and passes them to the full one. The full overload calls AskForOrientation and writes the answer
 * only when that call succeeds.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using System.Collections.Generic;
using System.Linq;
using ZALVAREN.Conduits;
using ZALVAREN.Extensions;
using ZALVAREN.UI;
using ZALVARENPlugin;
using Mesh = Rhino.Geometry.Mesh;
using Point3d = Rhino.Geometry.Point3d;

namespace ZALVAREN
{
    class Orientation
    {
        /// <summary>
        /// Set the Orientation 
        /// </summary>
        public static Result SetOrientation(string prompt, EBrep eBrep, RhinoDoc doc)
        {
            // The list order sets the option order and the fallback, which is Inward.
            var validOrientations = new List<EBrepOrientation>()
                {EBrepOrientation.Inward, EBrepOrientation.None, EBrepOrientation.Outward, EBrepOrientation.Unknown};
            return SetOrientation(prompt, eBrep, doc, validOrientations);
        }

        /// <summary>
        /// Set the Orientation used during the solve along with eBrep and his associated Mesh and NormalDirection. 
        /// </summary>
        public static Result SetOrientation(string prompt, EBrep eBrep, RhinoDoc doc, List<EBrepOrientation> validOrientations)
        {
            var result = AskForOrientation(prompt, eBrep, doc, validOrientations, out var orientation);
            // On failure eBrep.orientation stays unchanged, even though the out value was set to
            // the first option.
            if (!result.ToBool())
            {
                return Log.Result(result);
            }

            eBrep.orientation = orientation;

            return result;
        }

        public static Result AskForOrientation(string prompt, EBrep eBrep, RhinoDoc doc, 
            List<EBrepOrientation> validOrientations, out EBrepOrientation orientation)
        {
            // Get options
            string[] options = validOrientations.
                Select(e => e.ToString()).
                ToArray();

            // Select by default what was the previous setting or select the first one if none.
            int idxDefault = validOrientations.FindIndex(e => e == eBrep.orientation);
            if (idxDefault < 0)
            {
                idxDefault = 0;
            }
            
            // Display normals
            TestNormalDirConduit testNormalDir = new TestNormalDirConduit(eBrep.GetBrep(doc));
            testNormalDir.Enabled = true;
            doc.Views.Redraw();
            
            // Existing Orientation Selection
            Result result = CommandLine.Option(prompt, options, idxDefault, out int answer);

            if (result == Result.Success)
            {
                // The answer indexes validOrientations directly, because the options were built
                // from that list in the same order.
                orientation = validOrientations[answer];
            }
            else
            {
                Log.Error($"Error setting orientation. Set it to {validOrientations.First()}.");
                // The out value must still be assigned, so the first valid orientation is used.
                orientation = validOrientations.First();
            }

            testNormalDir.Enabled = false;
            doc.Views.Redraw();
            
            return result;
        }
    }
}
