/*
 * Assigns surfaces to the dielectric that forms the exterior domain. The user first picks one of
 * the plugin's dielectrics by name, then selects breps; only ZALVAREN-enhanced breps are kept and
 * reselected in the document. For each brep, a stored Inward or Outward orientation is used as it
 * is; otherwise the user is asked, and the brep's region ID is then looked up in the analysis
 * data. The collected IDs and orientation values reach SetDielectricRegions in a single call, and
 * only after every brep passes. A cancel or an unknown region therefore stores nothing.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Collections.Generic;
using System.Linq;
using ZALVAREN.AnalysisDataYaml;
using ZALVARENPlugin;
using ZALVAREN.UI;
using static ZALVAREN.UI.CommandLine;
using ZALVAREN.Extensions;

namespace ZALVAREN.Commands
{
    public class SetExteriorDomain : Rhino.Commands.Command
    {
        public override string EnglishName => Name;

        public static string Name => "ZALVARENSetExteriorDomain";
        protected override string CommandContextHelpUrl
        {
            get { return ZALVAREN.Help.LocalHTML(Name); }
        }
        protected override Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            // logging
            Log.Debug(Name + " start");

            // select the exterior domain
            Log.Info("Define the exterior domain (air)");
            ZALVARENPlugin.ZALVARENPlugin plugin = ZALVARENPlugin.ZALVARENPlugin.Instance;
            // names and ids are parallel lists built from the same Dielectrics sequence, so the
            // chosen index idx addresses both.
            List<string> names = plugin.Data.Dielectrics.Select(d => d.name).ToList();
            List<int> ids = plugin.Data.Dielectrics.Select(d => d.id).ToList();
            Result res = Option("Select the dielectric that defines the exterior domain.", names.ToArray(), 0, out int idx);
            if (!res.ToBool())
                return Log.Result(res);
            Log.Info($"{names[idx]} (id={ids[idx]}) selected");

            // select ZALVAREN enhanced breps
            GetObject go = new GetObject();
            go.SetCommandPrompt("Select surfaces that define the outer boundary");
            go.GeometryFilter = ObjectType.Brep;
            go.AlreadySelectedObjectSelect = true;
            go.SubObjectSelect = true;
            go.GroupSelect = true;
            // At least one object must be picked, with no upper limit.
            go.GetMultiple(1, 0);
            res = go.CommandResult();
            if (!res.ToBool())
                return Log.Result(res);

            // get selected objRefs
            ObjRef[] objRefs = go.Objects();
            // filter enhanced breps only
            objRefs = objRefs.Where(Predicate.IsZALVARENBrep).ToArray();
            if (objRefs.Length == 0)
            {
                Log.Info("Selection does not contain enhanced breps");
                return Log.Result(Result.Failure);
            }
            // Unselect all and select only filtered objects
            doc.Objects.UnselectAll();
            doc.Views.Redraw();
            doc.Objects.Select(objRefs);
            doc.Views.Redraw();

            // list EBreps for easy access
            List<EBrep> eBreps = objRefs.Select(Select.EBrep).ToList();
            List<int> surfaceIds = new List<int>();
            List<int> surfaceSigns = new List<int>();
            List<EBrepOrientation> orientations = new List<EBrepOrientation>()
            {
                EBrepOrientation.Inward,
                EBrepOrientation.Outward,
            };
            foreach (EBrep eBrep in eBreps)
            {
                EBrepOrientation orientation = EBrepOrientation.Unknown;
                // Unknown or any other stored value leads to a prompt that offers only Inward and
                // Outward.
                if (eBrep.orientation != EBrepOrientation.Inward && eBrep.orientation != EBrepOrientation.Outward)
                {
                    res = Orientation.AskForOrientation($"Define orientation with respect to the exterior domain (current: {eBrep.orientation})", eBrep, doc, orientations, out orientation);
                    if (!res.ToBool())
                        return Log.Result(res);
                }
                else
                {
                    orientation = eBrep.orientation == EBrepOrientation.Inward ? EBrepOrientation.Inward : EBrepOrientation.Outward;
                }

                int id = plugin.Data.AnalysisData.GetRegionId(eBrep.BrepObjectId); // surface ID
                Log.Info($"Surface ID: {id}, Orientation w.r.t. to exterior domain: {orientation}");
                // A negative ID means the brep has no region in the analysis data, and the command
                // stops before any region is stored.
                if (id < 0)
                {
                    Log.Error("Selected brep is not an electrode, dielectric or floating. Please define first.");
                    return Log.Result(Result.Failure);
                }
                surfaceIds.Add(id);
                // The orientation's numeric enum value is stored as that surface's sign, at the
                // same index as its ID in surfaceIds.
                surfaceSigns.Add((int)orientation);
            }

            // set dielectrics
            plugin.Data.SetDielectricRegions(id: ids[idx], regionIds: surfaceIds, orientations: surfaceSigns);

            return Log.Result(Result.Success);
        }
    }
}
