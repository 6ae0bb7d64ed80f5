/*
 * Small helpers for Rhino documents: deleting objects even when hidden or locked, converting
 * between bool and Result, looking up objects by id to read or change their name, and collecting
 * ids from an object array.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Input;
using static Rhino.RhinoDoc;

namespace ZALVAREN.UI
{
    public static class Tools
    {

        /// <summary>
        /// Tries every id, even after a failure, and returns false if any deletion failed.
        /// </summary>
        public static bool DeleteObjects(RhinoDoc doc, IEnumerable<Guid> ids)
        {
            bool state = true;
            foreach (var id in ids)
            {
                if (DeleteObject(doc, id) == false)
                {
                    state = false;
                }
            }

            return state;
        }

        public static bool DeleteObject(RhinoDoc doc, Guid id)
        {
            bool state = true;
            // The first delete can fail for a hidden or locked object, so the object is shown and
            // unlocked before one retry. Only a failed retry reports false.
            if (!doc.Objects.Delete(id, true))
            {
                doc.Objects.Show(id, true);
                doc.Objects.Unlock(id, true);
                if (!doc.Objects.Delete(id, true))
                    state = false;
            }

            return state;
        }

        public static Result ToResult(bool ok)
        {
            if (ok)
                return Result.Success;
            return Result.Failure;
        }

        public static bool ToBool(Result res)
        {
            if (res == Result.Success) return true;
            return false;
        }

        /// <summary>
        /// Goes through an ObjRef built for the id and returns whatever object it resolves to.
        /// </summary>
        public static RhinoObject? GetObject(RhinoDoc doc, Guid id)
        {
            ObjRef objRef = GetObjRef(doc, id);
            if (objRef == null)
                return null;

            return objRef.Object();
        }

        public static ObjRef? GetObjRef(RhinoDoc doc, Guid id)
        {
            return new ObjRef(doc, id);
        }

        public static void RenameObject(RhinoDoc doc, Guid id, string name)
        {
            var o = GetObject(doc, id);
            o.Attributes.Name = name;
            o.CommitChanges();
        }


        public static string GetName(RhinoDoc doc, Guid id)
        {
            var rhinoObject = GetObject(doc, id);
            if (rhinoObject != null)
            {
                return rhinoObject.Attributes.Name;
            }

            return "";
        }
        /// <summary>
        /// Keeps the order of the input array.
        /// </summary>
        public static List<Guid> ConvertToIdList(RhinoObject[] objects)
        {
            List<Guid> ids = new List<Guid>(objects.Length);
            for (int i = 0; i < objects.Length; i++)
            {
                var rhinoObject = objects[i];
                ids.Add(rhinoObject.Id);
            }

            return ids;
        }

    }
}
