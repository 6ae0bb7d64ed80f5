/*
 * Helper routines that connect Rhino document objects to the EBrep model data stored as Brep user
 * data. GetMultipleSurfaces, SelectRegions and FilterRegions collect ObjRefs from the user and
 * narrow them to Breps that carry ZALVAREN data, each mapped to a region id.
 * GetObjRefsZALVARENData, GetEBrep and GetBrep read the EBrep, and the object's single group
 * index, back out of the document. GetEnhancedBrepGroupType classifies a set of EBreps from summed
 * edge-interval counts. The visualization helpers put text dots, markers and meshes on one debug
 * layer through GetOutputLayerAttributes, and AttachZALVARENUserDataToBreps,
 * WithdrawBrepsFromEBreps and the generic UserData struct keep stored data and cross-references to
 * one entry per object.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Collections.Generic;
using System.Linq;
using ZALVAREN;
using ZALVAREN.Extensions;
using System;

namespace ZALVAREN
{
    /// <summary>
    /// Stateless helpers: every method receives the document, analysis data or EBrep list it works
    /// on as arguments.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Classifies EBreps from their interval counts. A Brep is "fully naked" when all of its
        /// intervals are naked. If every Brep is fully naked the result is OpenSurface. If none is,
        /// the summed totals decide. A mix of fully naked and other Breps stays Unknown.
        /// </summary>
        public static GroupType GetEnhancedBrepGroupType(List<EBrep> enhancedBreps)
        {
            int edge_num_all = 0;
            int edge_num_naked = 0;
            int edge_num_interior = 0;
            int edge_num_non_manifold = 0;
            int count_naked_edge_breps = 0;
            foreach (EBrep b in enhancedBreps)
            {
                // All
                int all = b.EIntervalNum();
                // Naked edges
                int naked = b.NakedEIntervalNum();
                // A Brep with no intervals also satisfies this (0 == 0), so it counts as fully
                // naked.
                if (all == naked)
                {
                    count_naked_edge_breps++;
                }
                // Interior edges
                int interior = b.InteriorEIntervalNum();
                int non_manifold = b.NonManifoldEIntervalNum();
                edge_num_all += all;
                edge_num_naked += naked;
                edge_num_interior += interior;
                edge_num_non_manifold += non_manifold;
            }
            Log.Trace($"ZALVAREN.GroupType intervals all: {edge_num_all}, naked: {edge_num_naked}, interior: {edge_num_interior}, non-manifold: {edge_num_non_manifold}");

            GroupType group_type = GroupType.Unknown;
            // Example: two Breps with 4 of 4 and 3 of 3 naked intervals give 2 == 2, so the result
            // is OpenSurface.
            if (count_naked_edge_breps == enhancedBreps.Count)
            {
                group_type = GroupType.OpenSurface;
            }
            // This check runs after the OpenSurface check and can overwrite it. For an empty list
            // both conditions hold, and the totals 0 == 0 below make the final result
            // ClosedSurface.
            if (count_naked_edge_breps == 0)
            {
                // Example: all 6 and interior 6 give ClosedSurface; all 6, interior 4 and
                // non-manifold 1 give NonManifold.
                if (edge_num_all == edge_num_interior)
                {
                    group_type = GroupType.ClosedSurface;
                }
                else
                {
                    if (edge_num_non_manifold > 0)
                    {
                        group_type = GroupType.NonManifold;
                    }
                    else
                    {
                        // At this point non_manifold is already 0, so only the naked total
                        // matters. For example, all 6, interior 4 and naked 2 give OpenSurface.
                        // When all exceeds interior but neither naked nor non-manifold is
                        // positive, the result is Unknown.
                        if (edge_num_naked > 0 && edge_num_non_manifold == 0)
                        {
                            group_type = GroupType.OpenSurface;
                        }
                        else
                        {
                            group_type = GroupType.Unknown;
                        }
                    }
                }
            }
            return group_type;
        }

        /// <summary>
        /// Returns the largest distance from any given vertex to its closest point on the Brep.
        /// LINQ Max throws InvalidOperationException when the vertex sequence is empty.
        /// </summary>
        public static double GetVertexEdgeTolerance(IEnumerable<Point3f> nakedVertices, Brep brep)
        {
            return nakedVertices
                .Select(v => brep.ClosestPoint(v).DistanceTo(v))
                .Max();
        }

        /// <summary>
        /// Looks up the named layer, creating it in black if it is missing, and returns the
        /// document's default attributes pointed at that layer. Every debug output from this class
        /// goes through this method, so it all lands on one layer.
        /// </summary>
        public static ObjectAttributes GetOutputLayerAttributes(RhinoDoc doc, string layer_name = "ZALVARENDebug")
        {
            Rhino.DocObjects.Layer layer = doc.Layers.FindName(layer_name);
            int layer_index;
            if (layer == null)
            {
                layer_index = doc.Layers.Add(layer_name, System.Drawing.Color.Black);
                // Layers.Add signals failure with a negative index. Here that case is only logged,
                // and the method goes on with the returned index.
                if (layer_index < 0)
                {
                    Log.Error(@"Unable to add layer '" + layer_name + "'");
                }
            }
            else
            {
                layer_index = layer.Index;
            }
            ObjectAttributes attr = doc.CreateDefaultAttributes();
            attr.LayerIndex = layer_index;
            return attr;
        }

        /// <summary>
        /// Adds a dot only when brep.IsSurface is true. Otherwise nothing is added and Guid.Empty
        /// is returned, the same value a caller sees when no dot exists.
        /// </summary>
        public static Guid AddBrepLabel(string label, Brep brep, RhinoDoc doc)
        {
            Guid id = Guid.Empty;
            if (brep.IsSurface)
            {
                ObjectAttributes attr = GetOutputLayerAttributes(doc);
                // GetBoundingBox(false) asks for the fast, possibly loose box, so the label's
                // position is approximate.
                id = doc.Objects.AddTextDot(label, brep.GetBoundingBox(false).Center, attr);
            }
            return id;
        }

        /// <summary>
        /// Always returns true; the id of the added dot is discarded.
        /// </summary>
        public static bool AddPointLabel(string label, Point3d pt, RhinoDoc doc)
        {
            ObjectAttributes attr = GetOutputLayerAttributes(doc);
            doc.Objects.AddTextDot(label, pt, attr);
            return true;
        }

        /// <summary>
        /// For each EBrep, marks both ends of every edge interval with markers, adds the Brep's
        /// mesh, and labels each vertex that has a target EBrep. The label is "V" at its position
        /// on the parent mesh, and "VT" plus its edge coordinate at its position on the target
        /// mesh. The mesh is added without the debug-layer attributes; only the text dots use them.
        /// </summary>
        public static void VisualizeEMeshAndVertices(List<EBrep> enhancedBreps, RhinoDoc doc)
        {
            ObjectAttributes attr = GetOutputLayerAttributes(doc);
            foreach (EBrep enhancedBrep in enhancedBreps)
            {
                foreach (EEdge e in enhancedBrep.EEdges)
                {
                    // The interval ends T0 and T1 are evaluated as parameters of this edge curve.
                    Curve brepEdgeCurve = e.Edge(doc).EdgeCurve;
                    foreach (EInterval interval in e.EIntervals)
                    {
                        ZALVAREN.Label.Marker.Add(doc, brepEdgeCurve.PointAt(interval.I.T0), System.Drawing.Color.SandyBrown, "I0", $"eBrep: {enhancedBrep} \neEdge: {e} \nInterval: {interval.I}");
                        ZALVAREN.Label.Marker.Add(doc, brepEdgeCurve.PointAt(interval.I.T1), System.Drawing.Color.SandyBrown, "I1", $"eBrep: {enhancedBrep} \neEdge: {e} \nInterval: {interval.I}");
                    }
                }
                doc.Objects.AddMesh(enhancedBrep.EMesh.Mesh);
                foreach (EVertex vertex in enhancedBrep.EMesh.EVertices.Where(v => v.HasTargetEBrep()))
                {
                    doc.Objects.AddTextDot($"V", vertex.OnParentMesh, attr);
                    doc.Objects.AddTextDot($"VT{vertex.VertexEdgeRelation.EdgeCoordinate}", vertex.OnTargetMesh, attr);
                }
            }
            Log.Debug($"Number of naked EEdges (without joining intervals): {enhancedBreps.Sum(b => b.NakedEIntervalNum())}");
            Log.Debug($"Number of mesh vertices affected by naked EEdges  : {enhancedBreps.Sum(b => b.InvalidEEdgeEVertices)}");
        }

        /// <summary>
        /// Reads every ObjRef and returns a group id only when all of them yield the same value,
        /// otherwise -1. Examples: ids {3, 3} give 3; {3, -1} give -1; an empty array gives -1.
        /// Failed reads still add -1 and a blank EBrep to the list.
        /// </summary>
        public static (int groupId, List<EBrep> enhancedBreps) CheckZALVARENGroup(ObjRef[] objRefs)
        {
            HashSet<int> groupIds = new HashSet<int>();
            List<EBrep> enhancedBreps = new List<EBrep>();
            foreach (ObjRef objRef in objRefs)
            {
                (int groupIdx, EBrep enhancedBrep) = Utilities.GetObjRefsZALVARENData(objRef);
                groupIds.Add(groupIdx);
                enhancedBreps.Add(enhancedBrep);
            }
            int groupId = -1;
            if (groupIds.Count() == 1)
            {
                groupId = groupIds.First();
            }
            return (groupId, enhancedBreps);
        }

        /// <summary>
        /// Returns Nothing only when the analysis data lists no Brep ids. Failed reads still add a
        /// blank EBrep and -1, so Success does not mean every entry holds model data.
        /// </summary>
        public static Rhino.Commands.Result GetAnalysisDataZALVARENGroups(RhinoDoc doc, AnalysisData ad,
            out List<int> groupIndices, out List<EBrep> enhancedBreps)
        {
            enhancedBreps = new List<EBrep>();
            groupIndices = new List<int>();
            foreach (Guid id in ad.GetBrepObjectIds())
            {
                (int groupIdx, EBrep enhancedBrep) = Utilities.GetObjRefsZALVARENData(new ObjRef(doc, id));
                groupIndices.Add(groupIdx);
                enhancedBreps.Add(enhancedBrep);
            }
            if (enhancedBreps.Count == 0)
            {
                return Rhino.Commands.Result.Nothing;
            }
            return Rhino.Commands.Result.Success;
        }

        /// <summary>
        /// Never returns a null EBrep: a null ref, missing geometry or missing user data yields
        /// (-1, new EBrep()). A group index is taken only when the object belongs to exactly one
        /// group.
        /// </summary>
        public static (int, EBrep) GetObjRefsZALVARENData(ObjRef objRef)
        {
            int groupIdx = -1;
            EBrep enhancedBrep = new EBrep();
            if (objRef == null || objRef.Geometry() == null)
            {
                return (groupIdx, enhancedBrep);
            }
            BrepUserData data = objRef.Geometry().UserData.ZALVARENBrep();
            if (data == null)
            {
                Log.Error("The group does not consist of enhanced BReps. Please add them to the model first!");
                return (groupIdx, enhancedBrep);
            }
            enhancedBrep = data.EBrep;

            // GetGroupList returns null when the object is in no group; that case keeps index -1.
            int[] groups = objRef.Object().Attributes.GetGroupList();
            if (groups == null)
            {
                Log.Debug("Object has not been added to the model. Continuing without a group!");
            }
            else
            {
                // An object in several groups also keeps -1, besides logging the error.
                if (groups.Count() > 1)
                {
                    Log.Error("Objects in multiple groups of the model is not supported yet!");
                }
                else
                {
                    groupIdx = groups[0];
                }
            }

            return (groupIdx, enhancedBrep);
        }

        /// <summary>
        /// Two-step lookup: first the document object as a Brep, then its ZALVAREN user data.
        /// Either failure is logged and gives null.
        /// </summary>
        public static EBrep GetEBrep(RhinoDoc doc, Guid BrepObjectId)
        {
            var brep = GetBrep(doc, BrepObjectId);
            if (brep == null)
            {
                Log.Error("Object is no Brep");
                return null;
            }
            BrepUserData data = brep.UserData.ZALVARENBrep();
            if (data == null)
            {
                Log.Error("Brep does not hold enhanced mapping information for the electrostatic model!");
                return null;
            }
            return data.EBrep;
        }

        /// <summary>
        /// Only a BrepObject's geometry is returned. Any other RhinoObject type logs an error and
        /// gives null, as does an unknown id.
        /// </summary>
        public static Brep GetBrep(RhinoDoc doc, Guid BrepObjectId)
        {
            RhinoObject obj = doc.Objects.FindId(BrepObjectId);
            if (obj == null)
            {
                Log.Error("Object not found.");
                return null;
            }
            if (obj is BrepObject)
            {
                return (Brep)obj.Geometry;
            }
            Log.Error("Object is not a Brep!");
            return null;
        }

        /// <summary>
        /// Skips null refs, non-Breps and Breps without data, counting each kind for the warnings
        /// below, and maps every kept Brep to a region id. rc stays Nothing if everything is
        /// skipped. A null EBrep stops the loop with Failure, a negative region id returns Failure
        /// at once, and otherwise rc is Success.
        /// </summary>
        public static Rhino.Commands.Result FilterRegions(AnalysisData ad, ObjRef[] objRefs, out List<int> regionIds, out List<ObjRef> objRefsFiltered)
        {
            Rhino.Commands.Result rc = Rhino.Commands.Result.Nothing;
            regionIds = new List<int>();
            objRefsFiltered = new List<ObjRef>();
            int selectionsMissingRef = 0;
            int selectionsNotBrepsObject = 0;
            int selectionsNotEnhanced = 0;
            foreach (ObjRef objRef in objRefs)
            {
                if (objRef == null)
                {
                    selectionsMissingRef++;
                    continue;
                }
                Brep brep = objRef.Brep();
                if (brep == null)
                {
                    selectionsNotBrepsObject++;
                    continue;
                }

                BrepUserData data = brep.UserData.ZALVARENBrep();
                if (data == null)
                {
                    selectionsNotEnhanced++;
                    continue;
                }

                EBrep enhancedBrep = data.EBrep;
                if (enhancedBrep == null)
                {
                    rc = Rhino.Commands.Result.Failure;
                    break;
                }

                // The ref is added before the region lookup, so on the early return
                // objRefsFiltered holds one more entry than regionIds.
                objRefsFiltered.Add(objRef);

                int regionId = ad.GetRegionId(enhancedBrep);
                if (regionId < 0)
                {
                    Log.Error($"There is no surface id for the enhanced Brep. {enhancedBrep}. Aborting!");
                    rc = Rhino.Commands.Result.Failure;
                    return rc;
                }
                regionIds.Add(regionId);

                rc = Rhino.Commands.Result.Success;
            }

            // Warnings appear only when some selection was dropped. A stop caused by a null EBrep
            // also makes the counts differ but adds no warning of its own.
            if (objRefs.Count() != objRefsFiltered.Count())
            {
                if (selectionsMissingRef > 0)
                {
                    Log.Warning($"The selection contains {selectionsMissingRef} missing object references.");
                }
                if (selectionsNotBrepsObject > 0)
                {
                    Log.Warning($"The selection contains {selectionsNotBrepsObject} objects that are no Breps.");
                }
                if (selectionsNotEnhanced > 0)
                {
                    Log.Warning($"The selection contains {selectionsNotEnhanced} Breps without ZALVAREN model data. Consider adding them to a group for the electrostatic model first.");
                }
            }
            return rc;
        }

        /// <summary>
        /// Prompts for at least one Brep with no upper limit (GetMultiple(1, 0)), accepting
        /// preselected objects, sub-objects and whole groups. selected receives every pick;
        /// regionIds and filtered receive only the picks that belong to the model.
        /// </summary>
        public static Rhino.Commands.Result SelectRegions(string prompt, AnalysisData ad,
            out List<ObjRef> selected, out List<int> regionIds, out List<ObjRef> filtered)
        {

            selected = new List<ObjRef>();
            regionIds = new List<int>();
            filtered = new List<ObjRef>();
            GetObject go = new GetObject();
            go.SetCommandPrompt(prompt);
            go.GeometryFilter = ObjectType.Brep;
            go.AlreadySelectedObjectSelect = true;
            go.SubObjectSelect = true;
            go.GroupSelect = true;
            go.GetMultiple(1, 0);

            Rhino.Commands.Result rc = go.CommandResult();
            if (!rc.ToBool())
            {
                return Log.Result(rc);
            }

            ObjRef[] objRefs = go.Objects();
            rc = Utilities.FilterRegions(ad, objRefs, out regionIds, out filtered);
            selected = objRefs.ToList();

            // An empty region or filtered list overrides whatever FilterRegions returned; the
            // caller gets the result produced by Log.Error.
            if (regionIds.Count() == 0 || filtered.Count() == 0)
            {
                return Log.Error("None of the selected surfaces are in the electrostatic model");
            }
            return rc;
        }

        /// <summary>
        /// Lets the user pick surfaces and polysurfaces, preselection allowed, and fails as soon as
        /// one pick is not a Brep. If any pick already carries ZALVAREN data, the user must confirm
        /// overwriting. Otherwise the selection result is returned unchanged.
        /// </summary>
        public static Rhino.Commands.Result GetMultipleSurfaces(out ObjRef[] objRefs)
        {
            Rhino.Commands.Result rc = RhinoGet.GetMultipleObjects("Select surfaces or polysurfaces", true,
              ObjectType.Surface | ObjectType.PolysrfFilter, out objRefs);
            if (!UI.Tools.ToBool(rc))
            {
                return Log.Result(rc);
            }
            if (objRefs == null)
            {
                return Log.Result(Rhino.Commands.Result.Nothing);
            }

            bool addBrepsAgain = false;
            foreach (ObjRef objRef in objRefs)
            {
                Brep brep = objRef.Brep();
                if (brep == null)
                {
                    Log.Error("The selected object is not a Brep");
                    return Log.Result(Rhino.Commands.Result.Failure);
                }
                if (brep.UserData.HasZALVARENBrep())
                {
                    addBrepsAgain = true;
                }
            }

            if (addBrepsAgain)
            {
                bool modelReset = false;
                // modelReset serves as the dialog's default answer and receives the user's choice.
                // A cancelled dialog or a "No" both lead to Cancel.
                rc = UI.CommandLine.DialogYesNo("A surface has been already added to the electrostatic model. Do you want to overwrite and recreate the data?", "Yes", "No", modelReset, out modelReset);
                if (!rc.ToBool() || !modelReset)
                {
                    return Log.Result(Rhino.Commands.Result.Cancel);
                }
            }
            return rc;
        }

        /// <summary>
        /// Mutates the caller's list. First it removes each EBrep of removeEBreps from
        /// enhancedBreps, which does nothing for one not in the list. Then it strips the removed
        /// Brep ids from the interval targets of the remaining neighbours. Example: removing B,
        /// whose intervals target A and C, deletes B's id from every interval of A and C, while an
        /// unrelated D is not touched.
        /// </summary>
        public static void WithdrawBrepsFromEBreps(List<EBrep> enhancedBreps, List<EBrep> removeEBreps)
        {
            HashSet<Guid> adjacentBreps = new HashSet<Guid>();
            foreach (EBrep eBrep in removeEBreps)
            {
                enhancedBreps.Remove(eBrep);
                foreach (EEdge eEdge in eBrep.EEdges)
                {
                    foreach (EInterval eInterval in eEdge.EIntervals)
                    {
                        adjacentBreps.UnionWith(eInterval.TargetBrepObjectIds.ToHashSet());
                    }
                }
            }

            // Only Breps named as targets by the removed Breps are visited. A Brep that targets a
            // removed one without being targeted by it keeps its reference.
            foreach (EBrep eBrep in enhancedBreps.Where(x => adjacentBreps.Contains(x.BrepObjectId)))
            {
                foreach (EEdge eEdge in eBrep.EEdges)
                {
                    foreach (EInterval eInterval in eEdge.EIntervals)
                    {
                        foreach (EBrep removed in removeEBreps)
                        {
                            eInterval.TargetBrepObjectIds.Remove(removed.BrepObjectId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each EBrep, fetches its Brep from the document and replaces any existing ZALVAREN
        /// user data with new BrepUserData that wraps the EBrep. Removing before adding keeps one
        /// entry per Brep. The first failure returns Failure, and Breps handled earlier stay
        /// updated.
        /// </summary>
        public static Rhino.Commands.Result AttachZALVARENUserDataToBreps(List<EBrep> enhancedBreps, RhinoDoc doc)
        {
            for (int i = 0; i < enhancedBreps.Count(); i++)
            {
                Brep brep = enhancedBreps[i].GetBrep(doc);
                if (brep.UserData.HasZALVARENBrep())
                {
                    BrepUserData old = brep.UserData.ZALVARENBrep();
                    if (!brep.UserData.Remove(old))
                    {
                        Log.Error("Error overwriting enhanced Brep data");
                        return Log.Result(Rhino.Commands.Result.Failure);
                    }
                }
                BrepUserData data = new BrepUserData(enhancedBreps[i]);
                if (!brep.UserData.Add(data))
                {
                    Log.Error("Error writing enhanced Brep data");
                    return Log.Result(Rhino.Commands.Result.Failure);
                }
            }
            return Rhino.Commands.Result.Success;
        }
    }

    /// <summary>
    /// Static helpers that keep at most one user-data instance of type USERDATA_T on an object's
    /// attributes: Set replaces, Get looks it up by type, Has tests for it and Remove deletes it.
    /// </summary>
    struct UserData<USERDATA_T> where USERDATA_T : Rhino.DocObjects.Custom.UserData
    {
        public static bool Set(RhinoObject obj, USERDATA_T userData)
        {
            var result = false;
            if (userData == null)
                return result;
            // Removing first makes Set replace the entry instead of stacking a second one. Remove
            // throws when deletion fails, and that exception is not caught here.
            Remove(obj);
            // An IndexOutOfRangeException from the attribute user-data table is caught and logged,
            // and Set then returns false.
            try
            {
                result = obj.Attributes.UserData.Add(userData);
                if (!result)
                {
                    Log.Debug("Adding userdata to " + obj.Name + " failed");
                }
            }
            catch (IndexOutOfRangeException)
            {
                Log.Error("Running into user-dictionary bug 'http://mcneel.myjetbrains.com/youtrack/issue/RH-31343' when adding userdata. Fixed in SR13.");
                result = false;
            }

            return result;
        }

        public static USERDATA_T Get(RhinoObject obj)
        {
            try
            {
                // The pattern match returns only an instance of USERDATA_T. Anything else, or a
                // caught exception, ends in null.
                if (obj.Attributes.UserData.Find(typeof(USERDATA_T)) is USERDATA_T udata)
                    return udata;
            }
            catch (IndexOutOfRangeException)
            {
                Log.Error("Running into user-dictionary bug 'http://mcneel.myjetbrains.com/youtrack/issue/RH-31343' getting userdata");
            }
            return null;
        }

        /// <summary>
        /// Because Has relies on Get, an exception caught inside Get reads as "not present".
        /// </summary>
        public static bool Has(RhinoObject obj)
        {
            return Get(obj) != null;
        }

        /// <summary>
        /// Does nothing when no instance is attached. A failed removal throws a plain Exception
        /// that names the object and the data.
        /// </summary>
        public static void Remove(RhinoObject obj)
        {
            USERDATA_T data = Get(obj);
            if (data != null)
            {
                if (!obj.Attributes.UserData.Remove(data))
                    throw new Exception($"Removing user data failed. {obj}, {data}");
            }
        }
    }
}
