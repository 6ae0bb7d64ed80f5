/*
 * Gets the EBrep held in a brep's ZALVAREN user data, or null when the brep has none.
 */
namespace ZALVAREN.Extensions
{
    public static class BrepExtensions
    {
        public static EBrep EBrep(this global::Rhino.Geometry.Brep brep)
        {
            if (!brep.UserData.HasZALVARENBrep())
                return null;
            return brep.UserData.ZALVARENBrep().EBrep;
        }
    }
}
