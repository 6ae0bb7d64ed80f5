/*
 * Tells whether a Rhino object reference points to a Brep carrying ZALVAREN user data.
 */
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using ZALVAREN.Extensions;


namespace ZALVAREN
{
    public static class Predicate
    {
        public static bool IsZALVARENBrep(ObjRef objRef) => objRef?.Brep() is not null && objRef.Brep().UserData.HasZALVARENBrep();
    }
}
