using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

using ZALVAREN.Extensions;

namespace ZALVAREN
{
    public static class Select
    {
      /// <summary>
      /// Returns null unless the object is a Brep that carries ZALVAREN user data.
      /// </summary>
      public static EBrep? EBrep(ObjRef objRef)
      {
        if (!Predicate.IsZALVARENBrep(objRef))
          return null;

        return objRef.Brep().UserData.ZALVARENBrep().EBrep;
      }
    }
}
