/*
 * Looks up plugin data attached to Rhino objects through their user data lists. Each lookup finds
 * an entry of the requested type. A null list or no match gives false or null, so callers can test
 * with the Has method or check the result for null.
 */
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using Rhino.Geometry;

namespace ZALVAREN.Extensions
{
    public static class UserDataList
    {
        /// <summary>
        /// True only when a BrepUserData entry is attached; a null list counts as having none.
        /// </summary>
        public static bool HasZALVARENBrep(this global::Rhino.DocObjects.Custom.UserDataList udl)
        {
            if (udl == null)
                return false;
            var data = udl.Find(typeof(BrepUserData));
            if (data is BrepUserData)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the attached BrepUserData, or null for a null list or no entry;
        /// BrepExtensions.EBrep checks HasZALVARENBrep before calling this.
        /// </summary>
        public static BrepUserData ZALVARENBrep(this global::Rhino.DocObjects.Custom.UserDataList udl)
        {
            if (udl == null)
                return null;
            var data = udl.Find(typeof(BrepUserData));
            if (data is BrepUserData)
            {
                return data as BrepUserData;
            }
            return null;
        }

        /// <summary>
        /// Same lookup as HasZALVARENBrep but for ZALVARENObject user data.
        /// </summary>
        public static bool HasZALVARENObject(this global::Rhino.DocObjects.Custom.UserDataList udl)
        {
            if (udl == null)
                return false;
            var data = udl.Find(typeof(ZALVAREN.UserData.ZALVARENObject));
            if (data is ZALVAREN.UserData.ZALVARENObject)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the attached ZALVARENObject or null when absent.
        /// </summary>
        public static ZALVAREN.UserData.ZALVARENObject ZALVARENObject(this global::Rhino.DocObjects.Custom.UserDataList udl)
        {
            if (udl == null)
                return null;
            var data = udl.Find(typeof(ZALVAREN.UserData.ZALVARENObject));
            if (data is ZALVAREN.UserData.ZALVARENObject)
            {
                return data as ZALVAREN.UserData.ZALVARENObject;
            }
            return null;
        }
    }
}
