// Stand-in for RhinoCommon's Rhino.Input.GetResult: what a prompt got.
namespace Rhino.Input
{
    public enum GetResult
    {
        NoResult = 0,
        Cancel = 1,
        Nothing = 2,
        Option = 3,
        Number = 4,
        Object = 12,
        String = 13,
    }
}
