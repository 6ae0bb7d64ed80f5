/*
 * A text dot label for a document object, placed at the center of its estimated bounding box and
 * showing its name and a colon.
 */
using Rhino.DocObjects;
using Rhino.Geometry;

namespace ZALVAREN.Label
{
    public class UserData : TextDotLabel
    {
        public UserData(RhinoObject obj)
        {
            ObjRef objRef = new ObjRef(obj);
            bool accurate = false;
            BoundingBox box = objRef.Geometry().GetBoundingBox(accurate);
            Location = box.Center;
            Text = obj.Attributes.Name + ": ";
        }
    }
}
