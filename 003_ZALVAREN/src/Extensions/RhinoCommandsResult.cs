/*
 * Extension wrappers that convert between Rhino command results and booleans by forwarding to
 * ZALVAREN.UI.Tools.
 */
using Rhino.Commands;
using System.Dynamic;

namespace ZALVAREN.Extensions
{
    public static class RhinoCommandsResult
    {
        public static bool ToBool(this Result res)
        {
            return ZALVAREN.UI.Tools.ToBool(res);
        }
    }
    public static class RhinoCommandsResultFromBoolean
    {
        public static Result ToResult(this bool res)
        {
            return ZALVAREN.UI.Tools.ToResult(res);
        }
    }
}
